
/// <summary>
/// Tracks an account's level and the experience held within that level, turning surplus experience
/// into level-ups. The constructor and AddExperience both go through ProcessXPAddition, which
/// queues transactions on World's ServerSync and raises ExperienceChanged with the level, the
/// experience and that level's capacity. AccountProgressionModel gives each level's capacity, and
/// int.MaxValue marks the top level.
/// </summary>
public class AccountProgressManager {
  private int mExperience = 0;
  private int mLevel = 1;
  public delegate void AccountXPChangedHandler(int currentLevel, int currentXP, int currentXPCapacity);
  public event AccountXPChangedHandler ExperienceChanged;

   public AccountProgressManager(int level, int xpAtCurrentLevel) {
		this.mLevel = level;
		this.mExperience = xpAtCurrentLevel;
		int maxXpForCurrentLevel = this.GetMaxXPForCurrentLevel();

		// Handle level up if applicable.
		if ( this.mExperience >= maxXpForCurrentLevel  ) {
			// Running the level-up loop with zero added settles stored experience that already
			// fills its level; the XP transaction is suppressed, but level-up transactions are
			// still queued.
			ProcessXPAddition( 0, true );
		}
	}

  public void AddExperience( int xp, bool supressXpTransaction = false ) {
    if ( xp > 0 ) {
      ProcessXPAddition(xp, supressXpTransaction);
    }
  }

  private void ProcessXPAddition(int xp, bool supressXpTransaction = false ) {
    this.mExperience += xp;
    int maxXpForCurrentLevel = AccountProgressionModel.Instance().GetXpForLevel( this.mLevel );

		// If we hit the max level, just make sure we send some update to the UI.
    if ( maxXpForCurrentLevel == int.MaxValue ) {
      if ( this.ExperienceChanged != null ) {
        this.ExperienceChanged( this.mLevel, 100, 100 );
      }
      return;
    }

    if ( !supressXpTransaction ) {
		  // Send the experience transactions.
		  Transaction xpTransaction = TransactionFactory.CreateAccountXpTransaction( xp );
		  World.GetInstance().ServerSync.EnqueueTransaction( xpTransaction );
    }

		// Handle level up if applicable.
		if ( this.mExperience >= maxXpForCurrentLevel ) {
			// Surplus carries over: at 90 of 100, adding 130 gives 220, which becomes 120 at the
			// next level and stops there if that level needs 150.
			while( this.mExperience >= maxXpForCurrentLevel ) {
				this.mExperience -= maxXpForCurrentLevel;
				this.mLevel += 1;

				Transaction levelUpTransaction = TransactionFactory.CreateAccountLevelUpTransaction( maxXpForCurrentLevel );
				World.GetInstance().ServerSync.EnqueueTransaction( levelUpTransaction );

				maxXpForCurrentLevel = AccountProgressionModel.Instance().GetXpForLevel( this.mLevel );
			}
		}

    if ( this.ExperienceChanged != null ) {
      this.ExperienceChanged( this.mLevel, this.mExperience, maxXpForCurrentLevel );
    }
  }

  public int GetMaxXPForCurrentLevel() {
    // At the top level the int.MaxValue capacity is reported as 100.
    int maxXpForCurrentLevel = AccountProgressionModel.Instance().GetXpForLevel( this.mLevel );
		//	Max level
		return ( maxXpForCurrentLevel == int.MaxValue ) ? 100 : maxXpForCurrentLevel; 
	}

	public int Level {
		get { return this.mLevel; }
	}

	public int Experience {
		get { return this.mExperience; }
	}
}
