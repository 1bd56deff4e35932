/*
 * Shows objective progress as a number of active petal pieces. SetProgress switches pieces at
 * once. SetProgressAnimated switches off pieces beyond the target, then Update switches on one
 * more petal every half second until the target count is reached. mNumPetalsOn is the base all of
 * these count from.
 */
using UnityEngine;

public class UiObjectiveFlowerMeter : MonoBehaviour
{
    #region Constants
    
    /// <summary>
    /// Seconds between successive petals appearing.
    /// </summary>
    private const float PETAL_ANIMATION_DURATION = 0.5f;

	#endregion

    #region Members
	
	public UI2DSprite[] MeterPieces;

	private float mTimer;
	private int mNumPetalsToAnimate;
	/// <summary>
	/// Number of petals already shown; the animated path starts from here, and Update uses it as
	/// the next piece's index.
	/// </summary>
	private int mNumPetalsOn;
	private bool mAnimatePetal;
	
	#endregion

	#region Properties

	public bool IsAnimating
    {
		get
        {
			return mAnimatePetal;
        }
	}
	
	#endregion

    #region Methods

    public void SetProgress(float progress)
    {
		// Ignored while an animation runs, so it cannot disturb the count that Update is
		// advancing.
		if (!mAnimatePetal)
        {
			mNumPetalsOn = CalculateNumPiecesToDisplay(progress, true);
		}
    }
    
    public void SetProgressAnimated(float progress)
    {
		// activateVisible is false here, so pieces past the target are turned off but none are
		// turned on; Update reveals them.
		mNumPetalsToAnimate = CalculateNumPiecesToDisplay(progress, false);
		mNumPetalsToAnimate = mNumPetalsToAnimate - mNumPetalsOn;
		// A target at or below the current count starts no animation and leaves mNumPetalsOn
		// unchanged.
		if (mNumPetalsToAnimate > 0)
        {
			mAnimatePetal = true;
		}
    }

	private int CalculateNumPiecesToDisplay(float progress, bool activateVisible)
    {
        int count = 0;
		int numMeterPieces = MeterPieces.Length;
		for (int i = 0; i < numMeterPieces; ++i)
        {
            // Piece i needs progress above i/n, or equal to it when that is not zero. Example:
            // with 4 pieces and progress 0.5, thresholds 0, 0.25 and 0.5 qualify, giving 3;
            // progress 0 gives 0.
            float meterProgress = i / ((float) numMeterPieces);
			if (meterProgress < progress || (meterProgress == progress && meterProgress != 0))
            {
                count++;
                if (activateVisible)
                {
					MeterPieces[i].gameObject.SetActive(true);
                }
            }
            else
            {
				MeterPieces[i].gameObject.SetActive(false);
            }
        }

        return count;
    }
	
    /// <summary>
    /// Helper function to assist in setting the progress bar.
    /// Will set the progress to 1 if the objective is finished entirely, otherwise
    /// will set the progress position according to the Current Level.
    /// </summary>
    /// <param name="objective"></param>
    /// <param name="animated"></param>
    public void SetProgressForObjectiveLevel(TorviVia.Objective objective, bool animated = false)
    {
        float progress = 0.0f;

		// With no levels, the bar is either empty or full depending on whether the current level
		// is complete.
		if (objective.NumLevels == 0)
		{
			if (objective.IsCurrentLevelComplete)
				progress = 1.0f;
			else
				progress = 0.0f;
		}
		else if (objective.IsLastLevelComplete && objective.IsRewardClaimed)
        {
			progress = 1.0f;
        }
        else
        {
			// Example: level 2 of 4 gives 0.5.
			progress = ((float) objective.CurrentLevel) / ((float) objective.NumLevels);
        }

        if (animated)
        {
            // Finishes any running animation first, so the new difference is taken from the final
            // petal count.
            SkipCurrentAnimation();
			SetProgressAnimated(progress);
        }
        else
        {
			SetProgress(progress);
        }
    }

	public void Update()
    {
		if (mAnimatePetal)
        {
			mTimer += World.DeltaTime;
			if (mTimer >= PETAL_ANIMATION_DURATION)
            {
				int curPetal = mNumPetalsOn;
				MeterPieces[curPetal].gameObject.SetActive(true);
				mNumPetalsOn++;
				mNumPetalsToAnimate--;
				// Subtracting rather than zeroing carries leftover time into the next petal.
				mTimer -= PETAL_ANIMATION_DURATION;
				if (mNumPetalsToAnimate == 0)
                {
					mAnimatePetal = false;
				}
			}
		}
	}

    private void SkipCurrentAnimation()
    {
		if (mAnimatePetal)
        {
			mAnimatePetal = false;
				// Jumps to the count the animation would have reached, then syncs every piece to
				// it.
				mNumPetalsOn += mNumPetalsToAnimate;
				int numMeterPieces = MeterPieces.Length;
            for (int i = 0; i < numMeterPieces; ++i)
                {
				if (i < mNumPetalsOn)
                    {
                    MeterPieces[i].gameObject.SetActive(true);
                    }
                    else
                    {
                    MeterPieces[i].gameObject.SetActive(false);
                    }
                }
            }
        }

    #endregion
}
