/*
 * Runs the town's build and defend cycle as a state machine over BuildState. Writing State clears
 * building tints and runs the setup for Defending, DefenseResults or Overrun, while Update polls
 * only the Defending and Overrun states each frame. Events push the state forward: world load,
 * generated survivors, mission dispatch and gate openings are subscribed in OnActivated and
 * World_WorldLoaded and removed in UnsubscribeAll. Each defending frame checks how many zombies
 * reached the bunker, widens an enragement cone from the first opened gate, closes gates and turns
 * survivors who reach the bunker into rescues. Ending a defense waits on a timed delay before
 * CompleteMission or OnDefenseFailed runs, and rewards are applied in SetupDefenseResultsState.
 * The mode returns to Building when the results screen reports it is finished.
 */
using System;
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

/// <summary>
/// Abstract, with virtual hooks that a subclass can override: HandleRescuedUnits is empty here, and
/// KillSurvivor, CleanupGameplayZombies and HandleZombieAtBunker supply the default behaviour.
/// </summary>
public abstract class BuildModeBase : GameModeBase
{
	#region Enums
	/// <summary>
	/// Only Defending, DefenseResults and Overrun have setup work in the State setter.
	/// Initializing, PushGameplay and Building are accepted with no extra work, and Update polls
	/// only Defending and Overrun.
	/// </summary>
	public enum BuildState
	{
		Initializing,
		Building,
		Defending,
		/// <summary>
		/// SetupGameplayState slots and initializes the defense spells only if the state already
		/// reads PushGameplay when it runs.
		/// </summary>
		PushGameplay,
		Overrun,
		DefenseResults,
	}
	#endregion //Enums

	#region Constants
	/// <summary>
	/// Key under which UpdateDefendingState applies the survivor move-speed effect and under which
	/// CleanupGameplayState removes it from the hero, so both places must use the same value.
	/// </summary>
	protected const string SURVIVOR_SPEEDUP_SOURCE_ID = "intheclear";
    /// <summary>
    /// Seconds passed to TimeDelayedActionManager before CompleteMission or OnDefenseFailed runs.
    /// It is a static field rather than a const, so it can be reassigned at run time.
    /// </summary>
    protected static float STATE_TRANSITION_DELAY = 3.0f;
    #region Range-Indicated Building Names
    /// <summary>
    /// Display names looked up with FindBuildingsWithName in SetBuildingRangeIndicatorsEnabled, so
    /// each must match a building's name exactly.
    /// </summary>
    protected const String NAME_DISCO = "Disco";
    protected const String NAME_GASSTATION = "Gas Station";
    protected const String NAME_FIREHALL = "FireHall";
    #endregion //Range-Indicated Building Names
    #endregion //Constants

    #region Variables

    #region Public Data
    /// <summary>
    /// None of these public references is assigned in this class. Horde and ActiveMission must be
    /// set before OnActivated runs, because it subscribes to their events at once.
    /// </summary>
    public CurrentGameMode CurrentGameMode;
    public MissionManager MissionManager;
    public ActiveMission ActiveMission;
    public FireDefense FireDefense;
    public PauseManager PauseManager;
    public SpellManager SpellManager;
    /// <summary>
    /// Cleared on activation. Survivors and the hero travel as attacker troops during a mission,
    /// and the hero moves to defender troops when it retreats or reaches the bunker.
    /// </summary>
    public HumanTroops AttackerTroops;
    public HumanTroops DefenderTroops;
    public ZombieHorde Horde;
    public UiTimeDelayedActionManager TimeDelayedActionManager;
    #endregion

    #region Protected Data
    /// <summary>
    /// Backing field of State; compare it directly to avoid the setter's side effects.
    /// </summary>
    protected BuildState mState;
    /// <summary>
    /// Set by the State setter to the state that was just left.
    /// </summary>
    protected BuildState mPreviousState;
    protected World mWorld;
    protected WorldEffectManager mWorldEffectManager;
    protected SimTextDriver mSimTextDriver;
    protected UiContentManager mUiContentManager;
    protected UiNavigator mUiNavigator;
    protected UiEventProxy mUiEventProxy;

    // HUD
    protected UiBuildHud mBuildHud;

    protected UiResourceMeter mAmmoMeter;
    protected UiResourceMeter mSteelMeter;
    protected UiPremiumCurrencyMeter mPCMeter;
    protected UiPopulationMeter mPopulationMeter;

    protected UiMissionSimText mMissionSimText;
    protected UiMissionCountdown mMissionCountdown;
    protected PopEatenIndicator mPopEatenIndicator;
    protected ModeTransitionOverlay mTransitionOverlay;
    protected GameObject mStartScreenCover;

	/// <summary>
	/// Pool of off-screen arrow widgets; each one fetched from it must go back through Release.
	/// </summary>
	protected PrefabGameObjectPool mOffscreenIndicators;
    /// <summary>
    /// At most one indicator per gate. Entries are added and removed in UpdateOffscreenIndicators
    /// and all released in ClearOffscreenIndicators.
    /// </summary>
    protected Dictionary<Gate, UiIndicator> mActiveOffscreenIndicators;

    protected UiResourceCollectionAnimManager mResourceCollectionAnimManager;
	protected UiFloatingIconManager mFloatingIconManager;
    protected UiNonInteractiveMessaging mNonInteractiveMessaging;

    /// <summary>
    /// Created anew in SetupGameplayState for each defense and null before the first one, which is
    /// why the kill handlers and HandleZombieAtBunker check it.
    /// </summary>
    protected DefenseStats mDefenseStats;
    /// <summary>
    /// Recreated by SetupGameplayStatTracker; its hit-streak events drive the fly text and the
    /// default powerup.
    /// </summary>
    protected DefenseGameplayStatTracker mDefenseGameplayStatTracker;
    /// <summary>
    /// Replaced on every world load; the previous instance is shut down first.
    /// </summary>
    protected TownsfolkManager mTownsfolkManager;

    // Gameplay
    protected UiTownHallShield mTownHallShield;
    protected UILabel mTownHallShieldCountLabel;
	protected UiFlyTextManager mFlyTextmanager;
    protected UiFlyIconManager mFlyIconmanager;
    protected PowerupManager mPowerupManager;
    /// <summary>
    /// First gate opened since the last cleanup; while it is set, the enragement cone is updated
    /// each frame.
    /// </summary>
    protected Gate mOpenGate;
    /// <summary>
    /// Every gate opened and not yet culled; UpdateDefendingState closes gates and removes them
    /// from this list.
    /// </summary>
    protected List<Gate> mOpenGates;
	/// <summary>
	/// Axis of the enragement cone: the vector from the world centre cell to the first open gate's
	/// centre cell, set in OnGateOpened.
	/// </summary>
	protected Vector2 mEnragementOrigin = Vector2.zero;
    /// <summary>
    /// Starts as a share of the total population in SetupGameplayState and grows by each rescued
    /// survivor's population support.
    /// </summary>
    protected int mMaxPopulationLoss;
    /// <summary>
    /// Number of zombies allowed to reach the bunker, read from tuning for the bunker's level; it
    /// also seeds the shield UI.
    /// </summary>
    protected int mZombieBunkerThreshold;
    /// <summary>
    /// Frame of the last state change or world load. UpdateDefendingState holds off perimeter work
    /// until at least two frames have passed since then.
    /// </summary>
    protected int mStateSwitchFrame;
    protected bool mAreHitStreaksEnabled;
	/// <summary>
	/// Length of mEnragementOrigin, cached so the cone test does not recompute it for each zombie.
	/// </summary>
	protected float mEnragementOriginMagnitude;
    /// <summary>
    /// Growth rate of the cone's half-angle in radians per second. The default of 12 degrees is
    /// about 0.2094, and Start replaces it with π divided by "Enragement Time" when that value is
    /// positive.
    /// </summary>
    protected float mEnragementRadiansPerSecond = 12.0f / 180.0f * Mathf.PI;
    /// <summary>
    /// Current half-angle of the cone; SetupGameplayState resets it to 0 and UpdateEnragementCone
    /// raises it up to the mission's maximum.
    /// </summary>
    protected float mEnragementTheta;
    /// <summary>
    /// π/4 radians, that is 45 degrees.
    /// </summary>
    protected float mMaxEnragementTheta = (float)Math.PI / 4.0f;
    /// <summary>
    /// Protected, so only this class or a subclass can set it. When true, Update starts the mission
    /// once with mPendingMissionData and then clears the flag.
    /// </summary>
    protected bool mPendingMissionStart;
    protected Dictionary< string, object > mPendingMissionData;

    #endregion Protected Data

    #endregion Variables

    #region Functions

    #region Unity Implementation
    /// <summary>
    /// Scene objects are found by name. GameObject.Find returns null for a missing name, and
    /// calling GetComponent on that result throws, so each named object must exist when Awake runs.
    /// </summary>
    protected virtual void Awake()
    {
		mWorld = World.GetInstance();
        mWorldEffectManager = mWorld.WorldEffectManager;
        mUiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();

        mTransitionOverlay = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_OVERLAY_MODETRANSITION).GetComponent<ModeTransitionOverlay>();
        mStartScreenCover = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_START_SCREEN_COVER);
        mPopEatenIndicator = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_WORLD_POPULATION_EATEN_INDICATOR).GetComponent<PopEatenIndicator>();
        mNonInteractiveMessaging = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING).GetComponent<UiNonInteractiveMessaging>();
        mTownHallShield = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_TOWNHALL_SHIELD).GetComponent<UiTownHallShield>();
        mFlyTextmanager = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_WORLD_FLY_TEXT_MANAGER).GetComponent<UiFlyTextManager>();
        mFlyIconmanager = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_WORLD_FLY_ICON_MANAGER).GetComponent<UiFlyIconManager>();

		// The build HUD must be resolved first, because the lines below read their widgets from
		// it.
		mBuildHud = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_BUILD).GetComponent<UiBuildHud>();
        mMissionSimText = mBuildHud.MissionSimText;
        mMissionCountdown = mBuildHud.MissionCountdown;
        mOffscreenIndicators = mBuildHud.OffscreenIndicators;
        mAmmoMeter = mBuildHud.Meter_Ammo.GetComponent<UiResourceMeter>();
        mSteelMeter = mBuildHud.Meter_Steel.GetComponent<UiResourceMeter>();
        mPCMeter = mBuildHud.Meter_PremiumCurrency.GetComponent<UiPremiumCurrencyMeter>();
        mPopulationMeter = mBuildHud.Meter_Population.GetComponent<UiPopulationMeter>();

        mResourceCollectionAnimManager = GameObject.Find("ResourceCollectionAnimManager").GetComponent<UiResourceCollectionAnimManager>();
        mFloatingIconManager = GameObject.Find("FloatingIconManager").GetComponent<UiFloatingIconManager>();
        // Makes sure the floating icon manager is active, since later calls such as
        // DisableAllIcons go through it.
        mFloatingIconManager.gameObject.SetActive(true);
    }

    protected override void Start()
    {
		// These collections are built here rather than in Awake, before base.Start, and gameplay
		// code that runs afterwards assumes they exist.
		mPowerupManager = new PowerupManager();
        mSimTextDriver = new SimTextDriver();
        mOpenGates = new List<Gate>();
        mActiveOffscreenIndicators = new Dictionary<Gate, UiIndicator>();

        base.Start();

        // Number of seconds the cone should take to open by π radians.
        float timeToBreach = TuningVariables.Instance().GetVariableAsFloat("Enragement Time");
        // A zero or negative tuning value keeps the default rate and avoids dividing by zero. For
        // example, 15 seconds gives π/15, about 0.209 rad/s.
        if ( timeToBreach > 0.0f )
        {
            mEnragementRadiansPerSecond = (float)Math.PI / timeToBreach;
        }
    }

    /// <summary>
    /// Handles per-frame state work first, then any pending mission start, so BeginMission runs at
    /// the end of the frame that saw the flag.
    /// </summary>
    protected virtual void Update()
    {
        switch ( mState )
        {
            case BuildState.Defending:
                UpdateDefendingState();
                break;

            case BuildState.Overrun:
                UpdateOverrunState();
                break;
        }

        if ( mPendingMissionStart )
        {
            // Resets the AI random source before the mission begins, so mission randomness,
            // including random powerup grants, starts from a reset state.
            mWorld.AIEngine.ResetRandom();
            mPendingMissionStart = false;
            BeginMission();
        }
    }

    /// <summary>
    /// Waits while the delay manager reports a pending action, such as the OnDefenseFailed queued
    /// by SetupOverrunFeedbackMessage, then returns to Building.
    /// </summary>
    private void UpdateOverrunState()
    {
        if ( TimeDelayedActionManager.IsDelayingAction )
        {
            return;
        }

        State = BuildState.Building;
    }
    #endregion Unity Implementation

    #region State Management
    /// <summary>
    /// Enters Initializing, where the setter does no setup. Every subscription made here is removed
    /// again in UnsubscribeAll.
    /// </summary>
    protected override void OnActivated()
	{
		State = BuildState.Initializing;

        // Horde membership events attach and detach the zombie kill counter for each unit.
        Horde.UnitAdded += Horde_UnitAdded;
        Horde.UnitRemoved += Horde_UnitRemoved;
        mWorld.WorldLoaded += World_WorldLoaded;

        AttackerTroops.Clear();
        DefenderTroops.Clear();

        // Subscribe to any Mission Events
        ActiveMission.SurvivorsGenerated += ActiveMission_SurvivorsGenerated;
        ActiveMission.MissionDispatched += ActiveMission_MissionDispatched;
        ActiveMission.MissionAbandoned += ActiveMission_MissionAbandoned;
        ActiveMission.PowerupGiverKilled += ActiveMission_PowerupGiverKilled;
	}

	/// <summary>
	/// Undoes activation: spells go back to build setup, icons are disabled, townsfolk are shut
	/// down, events are removed and tints reset.
	/// </summary>
	protected override void OnDeactivated()
	{
        SpellManager.InitializeForBuild();
        mFloatingIconManager.DisableAllIcons();
        
        if (mTownsfolkManager != null)
        {
            mTownsfolkManager.ShutDown();
        }

        // Must run while mWorld and ActiveMission are still valid, because it walks gates, troops
        // and horde units to detach handlers.
        UnsubscribeAll();

        // Turn off the tinting on all buildings
        foreach (BuildingBase entity in mWorld.BuildingList.Buildings)
        {
            if (entity != null)
            {
                entity.SpriteState.SetTint( SpriteLayer.All, Color.white );
            }
        }

        if (mBuildHud != null)
        {
            mBuildHud.gameObject.SetActive(false);
        }

        // Cleared so that OnApplicationPause stops looking for a loading screen while this mode is
        // inactive.
        this.IsWorldLoaded = false;
    }

    /// <summary>
    /// Begins a mission, dispatching it on the world map and beginning zombie generation.
    /// </summary>
    protected virtual void BeginMission()
    {
        // Mission is about to begin, resume sim and clear old data
        mWorld.Unpause();
        // The sim is unpaused and every agent reset before dispatch, so no unit carries movement
        // or targets over from before the mission.
        ResetAllEntityAgents();

        // Hands the pending mission data to the mission, then points the sim text driver at the
        // mission's text and countdown widgets.
        ActiveMission.BeginMission(mPendingMissionData);
        mSimTextDriver.BeginMission(ActiveMission, mMissionSimText, mMissionCountdown);
    }

	/// <summary>
	/// Prepares the whole world for a defense: tuning limits, entity groups, HUD, turret info,
	/// powerups, stats, building flags and modifiers, the bunker tower, visual effects, special
	/// buildings, range indicators and the shield.
	/// </summary>
	protected virtual void SetupGameplayState()
	{
        BuildingBase mBunker = mWorld.Bunker;
        // Hit streaks need the bunker's level to be at least the tuned minimum, which defaults to
        // 1.
        mAreHitStreaksEnabled = mBunker.EntityDefinition.Level >= TuningVariables.Instance().GetVariableAsInt("Min TH Level For Hit Streaks", 1);
        mMissionSimText.Reset();
        // Navigation is refreshed because buildings may have changed while building; the road map
        // is rebuilt only if it is marked dirty.
        mWorld.NavigationGrid.RequestRefresh();
        if (mWorld.Terrain.RoadNavigationMap.IsDirty)
        {
            mWorld.Terrain.RoadNavigationMap.RequestRebuildRoadNavigationPoints();
        }

        // Rounded share of the current population. For example, 200 people with a tuned value of
        // 0.25 gives 50.
        mMaxPopulationLoss = Mathf.RoundToInt(mWorld.Population.TotalPopulation * TuningVariables.Instance().GetVariableAsFloat("Max Population Loss"));
        // The tuning key is the fixed text followed by the bunker level, for example "Failure
        // Zombie Count Level3" for level 3.
        mZombieBunkerThreshold = TuningVariables.Instance().GetVariableAsInt("Failure Zombie Count Level" + mBunker.EntityDefinition.Level);

		// Townsfolk and builders switch to their defend brains before the buildings are configured
		// below.
		mTownsfolkManager.CurrentEntityGroup = EntityGroup.Defend;
		SetBuildersEntityGroup( EntityGroup.Defend );
        // Tells the HUD whether a valid mission is active, so it can lay out the defend state.
        mBuildHud.SetupDefendState( ActiveMission != null && ActiveMission.IsValidMission() );
        mFloatingIconManager.DisableAllIcons();

		FireDefense.InitTurretInfo();

		// Setup the powerup manager to show the the Defense powerup HUD
        mPowerupManager.RemoveAllPowerups();
        // The powerups are bound to the bunker's top stacked building.
        mPowerupManager.Initialize(this.mWorld.Bunker.StackTop);

        // Replaces any previous tracker so its hit-streak events are attached only once.
        SetupGameplayStatTracker();

        // The bunker gun HUD appears only when the bunker has a top building and ammo is limited;
        // it is given the burst capacity and the new tracker.
        if ( mBunker.StackTop != null && FireDefense.BunkerAmmoLimited )
        {
            mUiNavigator.ShowBunkerGunHud(mBunker.StackTop.EntityDefinition.BurstCapacity, 1.0f, mDefenseGameplayStatTracker, mPowerupManager, mAreHitStreaksEnabled, true);
        }

        // Fresh stats and a closed cone for each defense, so counts and angles never carry over
        // from the previous one.
        mDefenseStats = new DefenseStats();
        mEnragementTheta = 0.0f;

        int happiness = mWorld.Happiness.CurrentHappiness;
        // One damage multiplier from current happiness is applied to every building.
        float damageMultiplier = HappinessLevelUtil.GetDamageModifierFromHappiness( happiness );
        foreach ( BuildingBase entity in mWorld.BuildingList.Buildings )
        {
            // Any damaged building is fully healed so that it starts the defense at full health.
            if (entity.EntityState.CurrentHealth < entity.EntityState.TotalMaxHealth)
            {
                // Fully heal anyone who is damaged so they are ready for defense
                entity.EntityState.ResetHealth();
            }

            // Auto-attack and aggro turn on only for buildings whose construction is complete;
            // unfinished ones stay passive.
            entity.EntityState.AutoAttackEnabled = entity.EntityState.ConstructionState == ConstructionState.State_Complete;  // Enable all auto-attackers
            entity.EntityState.IsAggroEnabled = entity.EntityState.ConstructionState == ConstructionState.State_Complete;  // Enable auto aggro for anyone who was outside big walls
            // The aggro radius is zeroed at the start of every defense.
            entity.EntityState.CurrentAggroRadius = 0.0f;

            entity.TeamsAggressiveAgainst = EntityTeam.Horde;   // Enable targeting of zombies

            // Stored under the "Happiness" key, which CleanupGameplayState uses to remove it.
            entity.EntityState.AddDamageModifier( "Happiness", damageMultiplier );  // Add happiness bonus to every buildings damage

            entity.ChangeEntityGroup(EntityGroup.Defend);

			// The sniper chair timer is disabled for the defense and turned back on in
			// CleanupGameplayState.
			if (entity is SniperChair)
			{
				(entity as SniperChair).TimerEnabled = false;
			}

			// Buildings with a positive load cost get a SpentTrapAnimator, which is added and
			// initialized only once and then re-enabled on later defenses.
			if (entity.EntityDefinition.LoadCost.PrimaryResourceCount > 0)
			{
				SpentTrapAnimator trapAnimator = entity.gameObject.GetComponent<SpentTrapAnimator>();
				if (trapAnimator == null)
				{
					trapAnimator = entity.gameObject.AddComponent<SpentTrapAnimator>();
					trapAnimator.Initialize(entity);
				}
				trapAnimator.enabled = true;
			}

			if (entity.IsOfType(EntityType.Wall))
            {
                (entity as Wall).FloatingIconsEnabled = false;
            }
        }

		// Runs after the loop, so it overrides the auto-attack flag the loop just set. The
		// bunker's top building is then driven by the bunker tower strategy with its bursts
		// refilled.
		if( mBunker.StackTop )
        {
			mBunker.StackTop.EntityState.AutoAttackEnabled = false;

			mBunker.StackTop.EntityState.ChangeAgent( StrategyAgent.STRATEGY_BUNKER_TOWER );
            mBunker.StackTop.EntityState.BurstsAvailable = mBunker.StackTop.EntityDefinition.BurstCapacity;
		}

		// Setup Pop Eaten Indicators
        mPopEatenIndicator.Initialize(mBunker, 0);

        // Clear any intro, red, or green line effects
        mWorldEffectManager.ClearAllEffects();
        
        // True only when the state already reads PushGameplay during this call.
        if (this.State == BuildState.PushGameplay)
        {
            this.SpellManager.SlotAllAvailableDefenseSpells();
            this.SpellManager.InitializeForDefense();
        }

        mNonInteractiveMessaging.ClearAllMessages();

        // Leftover visual effects are cleared, and tombstones and cow skeletons are graduated,
        // before the defense starts.
        mWorld.VFX.ClearGarbageVFX();
        mWorld.VFX.GraduateTombstones();
        mWorld.VFX.GraduateCowSkeletons();

        // Process any script markers that should be done now
        mWorld.ScriptManager.SetupDefendState();

        // Show the hero's health
        mWorld.LocalHero.ShowHealth();
        // The raid hero is sent home to hide, while the local hero is set to sprint at the end of
        // this method.
        MakeRaidHeroRetreat();

        // Close the Ice Cream Factory and move the cart off to the side
        List<BuildingBase> icfs = mWorld.BuildingList.FindBuildingsWithName("Ice Cream");
        // Every building found under this name must be an IceCreamBuilding, because the cast
        // result is used without a null check; the same applies to each lookup by name below.
        foreach (BuildingBase icf in icfs)
        {
            (icf as IceCreamBuilding).SetupForDefendMode();
        }

        // Close the Garage door
        List<BuildingBase> garages = mWorld.BuildingList.FindBuildingsWithName("Garage");
        foreach (BuildingBase garage in garages)
        {
            (garage as SteamrollerBuilding).SetupForDefendMode();
        }

        // Hide floating Icons
        List<BuildingBase> barracks = mWorld.BuildingList.FindBuildingsWithName("Graveyard");
        foreach (BuildingBase barrack in barracks)
        {
            (barrack as Barracks).FloatingIconsEnabled = false;
        }
        List<BuildingBase> research = mWorld.BuildingList.FindBuildingsWithName("Pharmacy");
        foreach (BuildingBase building in research)
        {
            (building as ResearchBuilding).FloatingIconsEnabled = false;
        }

        List<BuildingBase> army = mWorld.BuildingList.FindBuildingsWithName("Motel");
        foreach (BuildingBase building in army)
        {
            (building as ArmyCamp).FloatingIconsEnabled = false;
        }

        // Show the range indicators for all range indicated buildings
        SetBuildingRangeIndicatorsEnabled( true );

        // Both shield displays start at the full threshold and count down in HandleZombieAtBunker.
        mTownHallShield.Initialize(mZombieBunkerThreshold);
        mBuildHud.ShieldHud.Initialize(mZombieBunkerThreshold, false);

        // Make the hero sprint
        Hero hero = mWorld.LocalHero;
        hero.EntityState.ChangeAgent(MoveAgent.MOVE_SPRINT);
    }

    /// <summary>
    /// Called by the State setter on entering Defending; the gameplay setup runs before the defense
    /// intro music starts.
    /// </summary>
    protected void SetupDefendState()
    {
		SetupGameplayState();
        SundownAudioManager.Instance.SetMusicState(SundownAudioManager.MusicState.Defense_Intro);
    }

    /// <summary>
    /// Kills each enraged zombie with an empty effect source; a subclass can override this to
    /// handle them differently.
    /// </summary>
    protected virtual void CleanupGameplayZombies(List< UnitBase > enragedZombies)
    {
        for (int i = 0; i < enragedZombies.Count; ++i)
        {
            enragedZombies[ i ].EntityState.Kill(new EffectSource());
        }
    }

    /// <summary>
    /// Reverses SetupGameplayState: gates are forgotten and closed, indicators cleared, temporary
    /// entities and enraged zombies removed, building flags and modifiers restored, and the hero
    /// moved back to the defenders.
    /// </summary>
    protected virtual void CleanupGameplayState()
	{
        // With mOpenGate null, the next OnGateOpened sets a new cone origin.
        mOpenGates.Clear();
        mOpenGate = null;

        ClearOffscreenIndicators();
        mPopEatenIndicator.Hide();

        DestroyTemporaryEntities();
        CleanupGameplayZombies(mWorld.Horde.EnragedZombies);
        mWorld.VFX.ClearAllGhosts();
        mWorld.VFX.ClearAllSquashedUnitVFX();
        mWorld.VFX.ClearAllScorchMarks();

        // Powerups are removed only when the bunker has a top building, which is the building
        // SetupGameplayState bound them to.
        if( mWorld.Bunker.StackTop )
        {
			mPowerupManager.RemoveAllPowerups();
        }

        CleanupGameplayStatTracker();

        // Anyone who may have been auto-attacking and hasn't been defeated yet can stop
		// Also, anything that was highlighted should not be anymore
        foreach ( BuildingBase entity in mWorld.BuildingList.Buildings )
        {
            // Sets auto-attack on and manual attack off for every building, and removes the
            // "Happiness" modifier added at setup.
            entity.EntityState.AutoAttackEnabled = true;
            entity.EntityState.ManualAttackRequested = false;
            entity.EntityState.RemoveDamageModifier( "Happiness" );
            if (entity.EntityState.IsOnFire)
            {
                entity.EntityState.EntityEffectManager.ClearAllIgnitedEffects(EffectRemovalSourceType.Default);
            }

			if (entity is SniperChair)
			{
				(entity as SniperChair).TimerEnabled = true;
			}
        }

        // Just in case the town hall is in attack mode currently
        BuildingBase mBunker = mWorld.Bunker;
        if ( mBunker.StackTop != null )
        {
			// The bunker's top building is then switched back off, overriding the loop above.
			mBunker.StackTop.EntityState.AutoAttackEnabled = false;
		}

        // Close bunker gun hud during exit of defense mode
        mUiNavigator.HideBunkerGunHud();

        // Every gate on the map is closed, whether or not it is in mOpenGates.
        List< BuildingBase > gates = mWorld.BuildingList.FilterBuildings( EntityType.Gate, EntityType.None );
        foreach( BuildingBase building in gates )
        {
            Gate gate = building as Gate;

            if( gate != null )
            {
                gate.CloseGate();
            }
        }

        // Automatically transfer hero to the defender troops when switching modes
        Hero hero = mWorld.LocalHero;
        if( hero != null )
        {
            // The hero returns to the defender troops and its defeat handler, added in
            // ActiveMission_SurvivorsGenerated, is detached.
            mWorld.AttackerTroops.TransferUnit( mWorld.DefenderTroops, hero );

            // Unset build mode (defeat) events
            hero.EntityState.ImmortalEntityDefeated -= Hero_ImmortalEntityDefeated;

			// Clear any gameplay effects
            hero.EntityState.EntityEffectManager.RemoveEffect(SURVIVOR_SPEEDUP_SOURCE_ID);
            hero.EntityState.EntityEffectManager.ClearAllIgnitedEffects(EffectRemovalSourceType.Default);
		}

        mWorldEffectManager.ClearAllEffects();
        mMissionSimText.ClearAllText();
        mMissionCountdown.Hide();
        mTownHallShield.gameObject.SetActive(false);
	}

    /// <summary>
    /// Resets the agents of every horde, townsfolk, attacker and defender unit and every building.
    /// </summary>
    protected void ResetAllEntityAgents()
    {
        List<UnitBase> units = mWorld.Horde.Units;
        foreach (UnitBase unit in units)
        {
            ResetEntityAgents(unit);
        }

        units = mWorld.Townsfolk.Units;
        foreach (UnitBase unit in units)
        {
            ResetEntityAgents(unit);
        }

        units = mWorld.AttackerTroops.Units;
        foreach (UnitBase unit in units)
        {
            ResetEntityAgents(unit);
        }

        units = mWorld.DefenderTroops.Units;
        foreach (UnitBase unit in units)
        {
            ResetEntityAgents(unit);
        }

        List<BuildingBase> buildings = mWorld.BuildingList.Buildings;
        foreach (EntityBase building in buildings)
        {
            ResetEntityAgents(building);
        }
    }

    /// <summary>
    /// Does nothing for null. Units have their cell rounded to two decimals, for example (3.14159,
    /// 7.5) becomes (3.14, 7.5).
    /// </summary>
    protected void ResetEntityAgents(EntityBase entity)
    {
        if (null != entity)
        {
            // Moving entities need to be placed at their current cell local center
            if (entity is UnitBase)
            {
                Vector2 currentPosition = entity.EntityState.CurrentCell;

                currentPosition = new Vector2((float)Math.Round(currentPosition.x, 2), (float)Math.Round(currentPosition.y, 2));

                entity.EntityState.CurrentCell = currentPosition;
                // The waypoint is set to the rounded cell so the unit has no pending move before
                // its agents reset.
                entity.EntityState.CurrentWaypointCell = entity.EntityState.CurrentCell;
            }

            // All seven agents are reset in a fixed order, from strategy through attack.
            entity.EntityState.AgentStrategy.ResetAgent(entity);
            entity.EntityState.AgentTarget.ResetAgent(entity);
            entity.EntityState.AgentDestination.ResetAgent(entity);
            entity.EntityState.AgentNavigation.ResetAgent(entity);
            entity.EntityState.AgentCollision.ResetAgent(entity);
            entity.EntityState.AgentMove.ResetAgent(entity);
            entity.EntityState.AgentAttack.ResetAgent(entity);
        }
    }

	/// <summary>
	/// Applies the rewards if the defense was won, shows the results screen and returns the HUD,
	/// spells and music to build mode.
	/// </summary>
	protected virtual void SetupDefenseResultsState()
	{
        // Clean up all the projectiles
        if (mState != BuildState.PushGameplay)
        {
            mWorld.ProjectilePool.DeactivateAllActiveProjectiles();
        }

        if( mDefenseStats != null )
        {
            if( mDefenseStats.DefenseWon )
            {
                // The meters pause before rewards are added so they do not animate;
                // OnDefenseFinished resumes them after the results screen closes.
                PauseAllMeters();
                mWorld.Population.AddPopulation(mDefenseStats.PopulationGain);
                mWorld.ResourceManager.PremiumCurrencyBalance += mDefenseStats.PremiumCurrencyEarned;
                mWorld.ResourceManager.StoreResources(ResourceType.Ammo, mDefenseStats.AmmoEarned);
                mWorld.ResourceManager.StoreResources(ResourceType.Steel, mDefenseStats.SteelEarned);

                // Only a won defense passes its rescued units to the hook.
                HandleRescuedUnits( mDefenseStats.RescuedUnits );
            }

            // Recorded after any population gain, so the results screen shows the updated total.
            mDefenseStats.NewTotalPopulation = mWorld.Population.TotalPopulation;

            // Subscribed before the results are shown, so closing them can return the mode to
            // Building; the handler removes itself.
            mUiEventProxy.DefenseFinished += OnDefenseFinished;
            mUiNavigator.ShowDefenseResults( mDefenseStats, ActiveMission.CurrentMissionInfo.UiAssetId, false );
        }
		else
		{
			// Without stats the mode goes straight to Building through a nested setter call, and
			// the lines below still run afterwards.
			State = BuildState.Building;
		}

        mTownHallShield.gameObject.SetActive( false );
        mUiNavigator.HideBunkerGunHud();
        SpellManager.InitializeForBuild();
        SundownAudioManager.Instance.SetMusicState(SundownAudioManager.MusicState.Build);
	}

    /// <summary>
    /// Overrun only queues the delayed failure; UpdateOverrunState then waits for that delay before
    /// switching to Building.
    /// </summary>
    private void SetupOverrunState()
    {
        SetupOverrunFeedbackMessage();
    }

    /// <summary>
    /// Receives the definitions of the non-hero units rescued in a won defense; it does nothing
    /// here.
    /// </summary>
    protected virtual void HandleRescuedUnits( List< EntityDefinition > units )
    {
    }

    /// <summary>
    /// Cleans up first, so handlers are never attached twice and an old tracker is always disposed.
    /// </summary>
    protected void SetupGameplayStatTracker()
    {
        CleanupGameplayStatTracker();

        mDefenseGameplayStatTracker = new DefenseGameplayStatTracker( mWorld );
        mDefenseGameplayStatTracker.BunkerHitStreakIncremented += OnBunkerHitStreakIncremented;
        mDefenseGameplayStatTracker.BunkerHitStreakLost += OnBunkerHitStreakLost;
        mDefenseGameplayStatTracker.BunkerMaxHitStreakReached += OnBunkerMaxHitStreakReached;
    }

    /// <summary>
    /// Detaches, disposes and nulls the tracker; the hit-streak handlers check for null afterwards.
    /// </summary>
    protected void CleanupGameplayStatTracker()
    {
        if ( mDefenseGameplayStatTracker != null )
        {
            mDefenseGameplayStatTracker.BunkerHitStreakIncremented -= OnBunkerHitStreakIncremented;
            mDefenseGameplayStatTracker.BunkerHitStreakLost -= OnBunkerHitStreakLost;
            mDefenseGameplayStatTracker.BunkerMaxHitStreakReached -= OnBunkerMaxHitStreakReached;
            mDefenseGameplayStatTracker.Dispose();
            mDefenseGameplayStatTracker = null;
        }
    }

    /// <summary>
    /// Returns false and marks the defense lost once the zombies that reached the bunker meet the
    /// tuned count. With a count of 5, the fifth arrival returns false and UpdateDefendingState
    /// switches to Overrun.
    /// </summary>
    protected bool UpdateGameplayState()
    {
        BuildingBase bunker = mWorld.Bunker;

        #region Check Failure Condition
        if (mDefenseStats.NumZombiesSucceeded >= TuningVariables.Instance().GetVariableAsInt("Failure Zombie Count Level" + bunker.EntityDefinition.Level))
        {
            mDefenseStats.DefenseWon = false;
            return false;
        }
        #endregion //Check Failure Condition

        return true;
    }

    /// <summary>
    /// Reached after the overrun delay or from CompleteMission when nobody was rescued; it kills
    /// each living non-hero attacker unit and then completes the mission if it is still valid.
    /// </summary>
    protected virtual void OnDefenseFailed()
    {
        mUiNavigator.HideModeTransitionFeedbackLabel();

        // Kill off all surviving townspeople
        foreach( UnitBase unit in mWorld.AttackerTroops.Units )
        {
            if( unit.EntityState.IsAlive && !unit.IsHero)
            {
                KillSurvivor( unit );
            }
        }

        if ( ActiveMission.IsValidMission() )
        {
            ActiveMission.CompleteMission();
        }
    }

    /// <summary>
    /// Checks one gate per direction. A closed gate that the mission can still open gets an
    /// indicator, unless the mission was abandoned; otherwise its indicator is released.
    /// </summary>
    protected void UpdateOffscreenIndicators()
    {
        // Update offscreen indicators, which indicate where survivors can enter the fort now, until all gates are cleared
        foreach( Direction direction in EnumUtils< Direction >.GetValues() )
        {
            Gate gate = mWorld.PerimeterWall.GetGate( direction );

            // Gates that are open for survivors should have direction indicators that point off screen to show where survivors can get in
            bool indicatorActive = mActiveOffscreenIndicators.ContainsKey(gate);
            // Adding happens only when the gate has no indicator yet, which keeps the dictionary
            // at one indicator per gate.
            if (gate.IsClosed && !ActiveMission.WasMissionAbandoned && ActiveMission.CanGateBeOpened(gate))
            {
                if (!indicatorActive)
                {
					// Add a new offscreen indicator
					UiIndicator indicator = mOffscreenIndicators.Fetch<UiIndicator>();
					indicator.TargetObject = gate.gameObject;
                    mActiveOffscreenIndicators.Add(gate, indicator);
                }
            }
            else if( indicatorActive )
            {
				// Gate is open, remove it's offscreen indicator
				UiIndicator indicator = mActiveOffscreenIndicators[ gate ];
				indicator.TargetObject = null;
				mOffscreenIndicators.Release( indicator.gameObject );
				mActiveOffscreenIndicators.Remove(gate);
            }
        }
    }

    /// <summary>
    /// Returns every active indicator to the pool and empties the map.
    /// </summary>
    protected void ClearOffscreenIndicators()
    {
        foreach( UiIndicator indicator in mActiveOffscreenIndicators.Values )
        {
            indicator.TargetObject = null;
            mOffscreenIndicators.Release( indicator.gameObject );
        }

        mActiveOffscreenIndicators.Clear();
    }

	/// <summary>
	/// Order matters: it waits on any delay, leaves for Building when the mission is invalid, and
	/// leaves for Overrun when the failure count is met, all before any perimeter work.
	/// </summary>
	private void UpdateDefendingState()
	{
        if (TimeDelayedActionManager.IsDelayingAction)
        {
            return;
        }

        if ( !ActiveMission.IsValidMission() )
        {
            State = BuildState.Building;
            return;
        }

        bool inDefenseMode = UpdateGameplayState();
        if( !inDefenseMode )
        {
            State = BuildState.Overrun;
            return;
        }

        // zombiesAlive is true when the attacker troops have any living unit. survivorsAlive
        // matches it, except that with exactly one living unit it is false when Units[0] is the
        // hero; with only the hero alive, the first is true and the second false.
        bool zombiesAlive = mWorld.AttackerTroops.GetLivingUnitCount() > 0;
        bool survivorsAlive = zombiesAlive;
        if ( mWorld.AttackerTroops.GetLivingUnitCount() == 1 )
        {
            survivorsAlive = !mWorld.AttackerTroops.Units[ 0 ].IsHero;
        }

        mSimTextDriver.Update();

        if( zombiesAlive )
        {
            UpdateOffscreenIndicators();
        }

        Hero hero = mWorld.LocalHero;
        // Retreat is ordered only when the hero is not already running the hide strategy, so it is
        // not issued again every frame.
        if ( hero != null && hero.EntityState.IsDefeated && hero.EntityState.AgentStrategy.CurrentAgentID != (int)StrategyAgent.STRATEGY_HIDE )
        {
            MakeHeroRetreat();
        }

        // Perimeter work starts two frames after the last state change or load; a switch on frame
        // 100 first runs it on frame 102.
        if (World.FrameCount > mStateSwitchFrame + 1)
        {
            #region Update Perimeter
            BuildingBase townHall = mWorld.Bunker;

            bool enragedZombieRemain = false;
            // The cone and enraging start only after the first gate has opened.
            if ( mOpenGate != null )
            {
                UpdateEnragementCone( ActiveMission.MaxEnragementCone );
                enragedZombieRemain = UpdateEnragedZombies();
            }

            // Set when any living attacker unit stands at a point that IsPointOutsideWall reports.
            bool anySurvivorInsideWalls = false;
			foreach ( UnitBase survivor in mWorld.AttackerTroops.Units )
            {
				if ( survivor.EntityState.IsAlive && mWorld.PerimeterWall.IsPointOutsideWall( survivor.EntityState.CurrentCell ) )
				{
					anySurvivorInsideWalls = true;
					break;
				}
			}

			// Gates are culled only after generation is complete. A gate closes when no attacker
			// unit is alive, or when no unit is outside the wall and the gate is not animating.
			if ( mOpenGates.Count > 0 && ActiveMission.GenerationComplete )
			{
                // Cull away all gates which no survivor is near
                List< Gate > gatesToCull = null;
                foreach( Gate gate in mOpenGates )
                {
					if ( !zombiesAlive || ( !anySurvivorInsideWalls && !gate.IsAnimating ) )
					{
						gate.CloseGate();

                        if(gatesToCull == null)
                        {
                            gatesToCull = new List< Gate >();
                        }
                        gatesToCull.Add( gate );
					}
				}

                // Removal is deferred until after the loop, because changing a List while a
                // foreach walks it throws.
                if( gatesToCull != null )
                {
					for(int i = 0; i < gatesToCull.Count; ++i)
					{
						mOpenGates.Remove( gatesToCull[ i ] );
					}
                }
			}
            #endregion Update Perimeter

            // The defense ends once generation is done or a gate is awaited and nothing is left
            // alive. While the delay it queues is pending, the early return at the top keeps this
            // branch from running.
            if ( ( ActiveMission.GenerationComplete || ActiveMission.WaitingForGateToOpen ) && ( !zombiesAlive && !enragedZombieRemain ) )
            {
                SetupEndDefenseFeedbackMessage();
            }
            else if ( ActiveMission.WasMissionAbandoned )
            {
                // An abandoned mission completes at once with no survivors; otherwise, after the
                // tuned wait (default 1 second), every unit is told to leave town.
                if (!survivorsAlive)
                {
                    ActiveMission.CompleteMission();
                }
                else if (ActiveMission.MissionPhaseDuration >= TuningVariables.Instance().GetVariableAsFloat("Abandoned Survivor Wait Time", 1.0f))
                {
                    foreach (UnitBase entity in AttackerTroops.Units)
                    {
                        entity.EntityState.ChangeAgent(StrategyAgent.STRATEGY_LEAVETOWN);
                    }
                }
            }
            else
            {
                #region Check Zombies Against Town Hall
                // The bunker check and the rescue handling below run only while the mission is
                // neither finished nor abandoned.
                CheckForZombiesAtBunker(townHall);
                #endregion //Check Zombies Against Town Hall

                #region Check Survivors At Town Hall
                // The speed-up needs no enraged zombies and complete generation, plus either at
                // least two dispatched missions in history or an active replay.
                bool grantSpeedup = !enragedZombieRemain && ActiveMission.GenerationComplete
					&& (mWorld.MissionHistory.MissionDispatchCount() >= 2 || mWorld.MissionReplay.ReplayActive);
                
                // Multiplier for the speed effect, default 2.0; it is applied with a duration
                // argument of -1.
                float speedupMultiplier = TuningVariables.Instance().GetVariableAsFloat("In The Clear Speedup", 2.0f);

                if (grantSpeedup)
                {
                    // While the speed-up holds, the ice cream and garage buildings are set back to
                    // build mode.
                    List<BuildingBase> icfs = mWorld.BuildingList.FindBuildingsWithName("Ice Cream");
                    foreach (BuildingBase icf in icfs)
                    {
                        (icf as IceCreamBuilding).SetupForBuildMode();
                    }

                    List<BuildingBase> garages = mWorld.BuildingList.FindBuildingsWithName("Garage");
                    foreach (BuildingBase garage in garages)
                    {
                        (garage as SteamrollerBuilding).SetupForBuildMode();
                    }
                }

                // Units at the bunker entrance are collected first and handled after the loop, so
                // the troop list is not changed while it is being walked.
                List<UnitBase> survivorsToRemove = new List<UnitBase>();
                foreach( UnitBase unit in mWorld.AttackerTroops.Units )
                {
                    if (grantSpeedup)
                    {
                        unit.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(SURVIVOR_SPEEDUP_SOURCE_ID, speedupMultiplier, -1);
                    }

                    if ( unit.EntityState.IsAlive && townHall.EntityState.IsAtEntrance( unit.EntityState ) )
                    {
                        survivorsToRemove.Add( unit );

                        if ( !unit.IsHero )
                        {
                            // Only non-hero rescues are recorded for the results and the
                            // HandleRescuedUnits hook.
                            mDefenseStats.RescuedUnits.Add( unit.EntityDefinition );
                        }
                    }
                }

                foreach( UnitBase unit in survivorsToRemove )
                {
                    // The kill handler is detached before the unit leaves play.
                    unit.EntityState.EntityKilled -= Survivor_EntityKilled;

                    // The hero only changes troops and stays in the world. Survivor-type units are
                    // removed and destroyed, and other units are only unsubscribed.
                    if ( unit.IsHero )
                    {
                        mWorld.AttackerTroops.TransferUnit( mWorld.DefenderTroops, unit );
                    }
                    else if( ( unit.EntityDefinition.EntityType & EntityType.Survivor ) != 0)
                    {
                        mWorld.AttackerTroops.RemoveUnit(unit);
                        // Each resource type with positive capacity plays a collection animation.
                        // Ammo uses the ammo sound, and every other type uses the steel sound.
                        foreach (ResourceType type in ResourceTypeUtil.Values)
                        {
                            int amount = unit.EntityDefinition.ResourceCapacity[type];
                            if (amount > 0)
                            {
                                mResourceCollectionAnimManager.RequestPlayAnim(type, amount, unit.gameObject.transform.position.x, unit.gameObject.transform.position.y);
                                if (type == ResourceType.Ammo)
                                {
                                    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UICollectAmmo);
                                }
                                else
                                {
                                    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UICollectSteel);
                                }
                            }
                        }
                        if (unit.EntityDefinition.PremiumCurrencyCapacity > 0)
                        {
                            mResourceCollectionAnimManager.RequestPlayPremiumCurrencyAnim(unit.EntityDefinition.PremiumCurrencyCapacity, unit.gameObject.transform.position.x, unit.gameObject.transform.position.y);
                            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UICollectFuel);
                        }

                        if (unit.EntityDefinition.PopulationSupport > 0)
                        {
                            // Adds the survivor's population support to mMaxPopulationLoss, and
                            // the population animation always shows a count of 1.
                            mMaxPopulationLoss += unit.EntityDefinition.PopulationSupport;
                            mResourceCollectionAnimManager.RequestPlayPopulationAnim(1, unit.gameObject.transform.position.x, unit.gameObject.transform.position.y);
                        }

                        // The unit is deactivated at once, because Unity's Destroy only takes
                        // effect at the end of the frame.
                        unit.SetActive(false);
                        GameObject.Destroy(unit.gameObject);
                    }
                }
                #endregion //Check Survivors At Town Hall
            }
        }
    }

    /// <summary>
    /// Runs after the end-of-defense delay. At least one rescue completes the mission and opens the
    /// results; none counts as a failed defense.
    /// </summary>
    protected virtual void CompleteMission()
    {
        mUiNavigator.HideModeTransitionFeedbackLabel();

        if ( mDefenseStats.NumRescuedSurvivors > 0 )
        {
            // Show Results
            ActiveMission.CompleteMission();
            State = BuildState.DefenseResults;
        }
        else
        {
            // Nobody was rescued, the defense failed
            OnDefenseFailed();
        }
    }

    /// <summary>
    /// Shows the localized end label and queues CompleteMission after the transition delay.
    /// </summary>
    protected void SetupEndDefenseFeedbackMessage()
    {
        mUiNavigator.ShowModeTransitionFeedbackLabel(LocalizationUtil.LocPrint("TXT_FEEDBACK_MSG_END_DEFENSE"));
        TimeDelayedActionManager.AddDelayedAction(CompleteMission, STATE_TRANSITION_DELAY, false);
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIMissionAllClear);
    }

    /// <summary>
    /// Shows the overrun label and queues OnDefenseFailed after the transition delay.
    /// </summary>
    protected void SetupOverrunFeedbackMessage()
    {
        mUiNavigator.ShowModeTransitionFeedbackLabel(LocalizationUtil.LocPrint("TXT_FEEDBACK_MSG_OVERRUN"));
        TimeDelayedActionManager.AddDelayedAction(OnDefenseFailed, STATE_TRANSITION_DELAY, false);
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIMissionAllClear);
    }

    /// <summary>
    /// Uses acos(dot / (|axis| × |offset|)) for the angle between the cone axis and the zombie's
    /// offset from the world centre. Axis (10,0) and offset (5,5) give acos(50/70.71), about 0.785,
    /// so the zombie is inside once theta reaches that.
    /// </summary>
    protected bool IsZombieInEnragementCone( UnitBase zombie )
    {
		Vector2 diff = zombie.EntityState.CenterCell - mWorld.GetCenterCell();
        float zombieDistance = diff.magnitude;
        float dotProduct = Vector2.Dot( mEnragementOrigin, diff );
        // A zombie exactly at the centre gives 0/0, which is NaN, and a NaN angle fails the test
        // below.
        float angle = Mathf.Acos( dotProduct / ( mEnragementOriginMagnitude * zombieDistance ) );

        return angle <= mEnragementTheta;
    }

	/// <summary>
	/// Widens the half-angle by rate × frame time up to the given maximum. For example, 0.2094
	/// rad/s over 0.5 s adds about 0.105.
	/// </summary>
	protected void UpdateEnragementCone(float maxEnragementAngle)
	{
		mEnragementTheta += mEnragementRadiansPerSecond * World.DeltaTime;
		mEnragementTheta = Mathf.Min(mEnragementTheta, maxEnragementAngle);

		if (DebugLineManager.sDefendMode.EnragementTheta)
		{
			Debug.DrawLine(mWorld.GridToWorldPosition(mWorld.GetCenterCell()), mWorld.GridToWorldPosition(mWorld.GetCenterCell() + mEnragementOrigin), Color.green);
			// 57.29578 converts radians to degrees for AngleAxis. The debug lines show the axis in
			// green and both cone edges, rotated by plus and minus theta, in yellow.
			Quaternion rotation = Quaternion.AngleAxis(57.29578f * mEnragementTheta, Vector3.forward);
			Vector3 rotatedVertex = rotation * (Vector3)mEnragementOrigin;
			Debug.DrawLine(mWorld.GridToWorldPosition(mWorld.GetCenterCell()), mWorld.GridToWorldPosition((Vector3)mWorld.GetCenterCell() + rotatedVertex), Color.yellow);
			rotation = Quaternion.AngleAxis(57.29578f * mEnragementTheta, Vector3.back);
			rotatedVertex = rotation * (Vector3)mEnragementOrigin;
			Debug.DrawLine(mWorld.GridToWorldPosition(mWorld.GetCenterCell()), mWorld.GridToWorldPosition((Vector3)mWorld.GetCenterCell() + rotatedVertex), Color.yellow);
		}
	}

    /// <summary>
    /// Returns whether any living zombie is enraged after this pass. A zombie inside the wall or
    /// inside the cone is enraged and gets a unit indicator.
    /// </summary>
    protected bool UpdateEnragedZombies()
    {
        bool enragedZombieRemain = false;
        List< UnitBase > zombies = mWorld.Horde.Units;
        foreach( UnitBase entity in zombies )
        {
            if ( entity.EntityState.IsAlive )
            {
                if ( entity.EntityState.Enraged )
                {
                    enragedZombieRemain = true;
                }
                else if ( mWorld.PerimeterWall.IsPointInsideWall( entity.EntityState.CurrentCell ) || IsZombieInEnragementCone( entity ) )
                {
                    entity.EntityState.Enrage();
                    // Enrage may leave the zombie calm, so its state is checked again before the
                    // zombie counts.
                    if ( entity.EntityState.Enraged )
                    {
                        enragedZombieRemain = true;
                    	if (ActiveMission != null)
                        {
                        	ActiveMission.DisplayGenericUnitIndicator(entity);
                        }
                    }
                }
            }
        }

        return enragedZombieRemain;
    }

    /// <summary>
    /// Counts one more arrival and updates both shields with the remaining margin, clamped at 0. A
    /// threshold of 5 with 6 arrivals shows 0.
    /// </summary>
    protected virtual void HandleZombieAtBunker(UnitBase zombie)
    {
        if (mDefenseStats != null)
        {
            mDefenseStats.NumZombiesSucceeded++;
            int zombiesRemainingToFailGame = Math.Max(0, mZombieBunkerThreshold - mDefenseStats.NumZombiesSucceeded);
            mTownHallShield.UpdateShieldProgress(zombiesRemainingToFailGame);
            mBuildHud.ShieldHud.UpdateShieldProgress(zombiesRemainingToFailGame);
        }
    }

    /// <summary>
    /// Living zombies that are both at the bunker entrance and at their destination are counted,
    /// then despawned after the loop so the horde list stays unchanged while it is walked.
    /// </summary>
    protected void CheckForZombiesAtBunker(BuildingBase bunker)
    {
        List< UnitBase > removalQueue = new List< UnitBase >();
        List< UnitBase > zombies = mWorld.Horde.Units;
        foreach( UnitBase entity in zombies )
        {
            if ( entity.EntityState.IsAlive && bunker.EntityState.IsAtEntrance( entity.EntityState ) && entity.EntityState.AtDestination() )
            {
                HandleZombieAtBunker( entity );

                removalQueue.Add( entity );
            }
        }

        foreach( UnitBase zombie in removalQueue )
        {
            zombie.Despawn(UnitDespawnOptions.None);
        }
    }

    /// <summary>
    /// Kills the unit with an empty effect source; a subclass can override this.
    /// </summary>
    protected virtual void KillSurvivor( UnitBase unit )
    {
        unit.EntityState.Kill(new EffectSource());
    }

    /// <summary>
    /// Moves the hero to the defenders, makes the bunker its home, and sets it to hide at a sprint
    /// with worker collision, no attack and no target.
    /// </summary>
    protected void MakeHeroRetreat()
    {
        Hero hero = mWorld.LocalHero;
        // We un-assert hero because the town might have fallen
        if ( hero != null )
        {
            mWorld.AttackerTroops.TransferUnit( mWorld.DefenderTroops, hero );
            hero.EntityState.Home = mWorld.Bunker;

            hero.EntityState.ChangeAgent(StrategyAgent.STRATEGY_HIDE);
            hero.EntityState.ChangeAgent(MoveAgent.MOVE_SPRINT);
            hero.EntityState.ChangeAgent(CollisionAgent.COLLISION_WORKER);
            hero.EntityState.ChangeAgent(AttackAgent.ATTACK_NULL);
            hero.EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
        }
    }

    /// <summary>
    /// Like MakeHeroRetreat, but the raid hero changes no troops and also gets the head-home
    /// destination agent.
    /// </summary>
    protected void MakeRaidHeroRetreat()
    {
        Hero raidHero = mWorld.LocalRaidHero;
        if ( raidHero != null )
        {
            raidHero.EntityState.Home = mWorld.Bunker;

            raidHero.EntityState.ChangeAgent(StrategyAgent.STRATEGY_HIDE);
            raidHero.EntityState.ChangeAgent(MoveAgent.MOVE_SPRINT);
            raidHero.EntityState.ChangeAgent(DestinationAgent.DESTINATION_HOME);
            raidHero.EntityState.ChangeAgent(CollisionAgent.COLLISION_WORKER);
            raidHero.EntityState.ChangeAgent(AttackAgent.ATTACK_NULL);
            raidHero.EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
        }
    }

    /// <summary>
    /// Each builder among the defender troops gets the initial agents of its brain for the given
    /// group.
    /// </summary>
    protected void SetBuildersEntityGroup( EntityGroup group )
    {
        List< UnitBase > builders = mWorld.DefenderTroops.GetAllUnitsByType( "Builder" );
        foreach( UnitBase builder in builders )
        {
            BrainDefinition brainDefinition = BrainDefinitionsModel.Instance().GetDefinition( group, builder.EntityDefinition.BrainId );
            builder.SetInitialAgents( brainDefinition );
        }
    }

    /// <summary>
    /// Sets every range-indicated building's indicator mode for the defense (true) or for building
    /// (false). Attractors, armed buildings, fire halls, discos and gas stations are each handled
    /// separately.
    /// </summary>
    protected void SetBuildingRangeIndicatorsEnabled( bool flag )
    {
        #region Attractors
        RangeIndicatedBuilding.Mode mode = RangeIndicatedBuilding.Mode.Manual;
        List< BuildingBase > attractors = mWorld.BuildingList.FilterBuildings( EntityType.Attractor, EntityType.None );
        foreach( BuildingBase building in attractors )
        {
            if ( building is RangeIndicatedBuilding )
            {
                RangeIndicatedBuilding rangeIndicatedBuilding = building as RangeIndicatedBuilding;
                // Attractors are always in Manual mode; stocked, finished ones show their
                // attraction range when flag is true and hide it otherwise. Any other attractor is
                // hidden.
                if ( building.EntityState.IsStocked && building.EntityState.ConstructionState == ConstructionState.State_Complete )
                {
                    rangeIndicatedBuilding.CurrentMode = mode;
					rangeIndicatedBuilding.RangeIndicatesAttraction = true;
					rangeIndicatedBuilding.HideMaxRange = false;
					rangeIndicatedBuilding.UpdateIndicatorPosition();

                    if ( !flag )
                    {
                        rangeIndicatedBuilding.HideRangeIndicators();
                    }
                }
                else
                {
                    rangeIndicatedBuilding.CurrentMode = RangeIndicatedBuilding.Mode.Manual;
                    rangeIndicatedBuilding.HideRangeIndicators();
                }
            }
        }
        #endregion // Attractors

        #region Armed
        mode = flag ? RangeIndicatedBuilding.Mode.NearestEnemyTarget : RangeIndicatedBuilding.Mode.Manual;
        List< BuildingBase > armedBuildings = mWorld.BuildingList.FilterBuildings( EntityType.Armed, EntityType.None );
        foreach( BuildingBase building in armedBuildings )
        {
            if ( building is RangeIndicatedBuilding )
            {
                RangeIndicatedBuilding rangeIndicatedBuilding = building as RangeIndicatedBuilding;
                if (rangeIndicatedBuilding.EntityState.IsConstructionComplete)
                {
                    rangeIndicatedBuilding.CurrentMode = mode;
                    rangeIndicatedBuilding.RangeIndicatesAttraction = false;
                    rangeIndicatedBuilding.UpdateIndicatorPosition();
                    if (!flag)
                    {
                        rangeIndicatedBuilding.HideRangeIndicators();
                    }
                    else
                    {
                        // While indicators are on, the maximum range is hidden only for armed
                        // buildings stacked on the bunker.
                        rangeIndicatedBuilding.HideMaxRange = building.StackBase != null && building.StackBase.IsOfType(EntityType.Bunker);
                    }
                }
                else
                {
                    rangeIndicatedBuilding.CurrentMode = RangeIndicatedBuilding.Mode.Manual;
                    rangeIndicatedBuilding.HideRangeIndicators();
                }
            }
        }
        #endregion // Armed

        // Fire halls aim at the nearest ally on fire, while discos and gas stations aim at the
        // nearest enemy. Gas stations also ignore the Endanced effect resistance.
        mode = flag ? RangeIndicatedBuilding.Mode.NearestAllyFire : RangeIndicatedBuilding.Mode.Manual;
        List<BuildingBase> fireHalls = mWorld.BuildingList.FindBuildingsWithName(NAME_FIREHALL);
        SetupRangeIndicatedDecoy(fireHalls, mode, flag);

        mode = flag ? RangeIndicatedBuilding.Mode.NearestEnemyTarget : RangeIndicatedBuilding.Mode.Manual;
        List<BuildingBase> discos = mWorld.BuildingList.FindBuildingsWithName(NAME_DISCO);
        SetupRangeIndicatedDecoy(discos, mode, flag);

        List<BuildingBase> gasStations = mWorld.BuildingList.FindBuildingsWithName(NAME_GASSTATION);
        SetupRangeIndicatedDecoy(gasStations, mode, flag, EntityEffectType.Endanced);
    }

    /// <summary>
    /// Sets mode, attraction flag and the ignored resistances, stored as a uint bit value, on each
    /// range-indicated building in the list; an unfinished building is given Manual mode.
    /// </summary>
    protected void SetupRangeIndicatedDecoy( List< BuildingBase > buildings, RangeIndicatedBuilding.Mode modeToSet, bool flag, EntityEffectType ignoredEffectResistances = EntityEffectType.None )
    {
        foreach( BuildingBase building in buildings )
        {
            if ( building is RangeIndicatedBuilding )
            {
                if ( building.EntityState.ConstructionState != ConstructionState.State_Complete )
                {
                    modeToSet = RangeIndicatedBuilding.Mode.Manual;
                }

                RangeIndicatedBuilding rangeIndicatedBuilding = building as RangeIndicatedBuilding;
                rangeIndicatedBuilding.CurrentMode = modeToSet;
                rangeIndicatedBuilding.RangeIndicatesAttraction = false;
                rangeIndicatedBuilding.IgnoredEffectResistances = (uint)ignoredEffectResistances;

                if ( !flag )
                {
                    rangeIndicatedBuilding.RadiusIndicator.Hide();
                }
            }
        }
    }

    /// <summary>
    /// A streak of 1 shows the start text, and values from 2 up to just below the tracker's maximum
    /// show the count. The maximum itself is handled by OnBunkerMaxHitStreakReached.
    /// </summary>
    protected void OnBunkerHitStreakIncremented( int streakValue, Vector3 worldPosition, EventArgs e )
    {
        if ( mDefenseGameplayStatTracker != null && mAreHitStreaksEnabled )
        {
            if ( streakValue == 1 )
            {
                mFlyTextmanager.ShowFlyText( worldPosition,  Localization.Get( "TXT_FLY_HITSTREAK_START" ), 32 );
            }
            else if ( streakValue < mDefenseGameplayStatTracker.MaxHitStreak )
            {
                mFlyTextmanager.ShowFlyText( worldPosition, LocalizationUtil.LocPrint( "TXT_FLY_HITSTREAK_INCREMENT", streakValue.ToString() ), 32 );
            }
        }
    }

    /// <summary>
    /// Paired with ResumeAllMeters; all four meters pause together so the rewards appear at once
    /// later.
    /// </summary>
    protected void PauseAllMeters()
	{
		mAmmoMeter.PauseMeterUpdates();
		mSteelMeter.PauseMeterUpdates();
		mPCMeter.PauseMeterUpdates();
		mPopulationMeter.PauseMeterUpdates();
	}

	protected void ResumeAllMeters()
	{
		mAmmoMeter.ResumeMeterUpdates();
		mSteelMeter.ResumeMeterUpdates();
		mPCMeter.ResumeMeterUpdates();
		mPopulationMeter.ResumeMeterUpdates();
	}

    /// <summary>
    /// One-shot handler from the results screen: it detaches itself, returns to Building and
    /// resumes the meters paused in SetupDefenseResultsState.
    /// </summary>
    protected void OnDefenseFinished()
    {
        mUiEventProxy.DefenseFinished -= OnDefenseFinished;
        State = BuildState.Building;
		ResumeAllMeters();
    }

    /// <summary>
    /// Clears temporary entities from both troop sets and the building list.
    /// </summary>
    protected void DestroyTemporaryEntities()
    {
        mWorld.DefenderTroops.ClearTemporaryEntities();
        mWorld.AttackerTroops.ClearTemporaryEntities();
        mWorld.BuildingList.ClearTemporaryBuildings();
    }

    /// <summary>
    /// Losing a streak shows the miss text only if the streak was above 1.
    /// </summary>
    protected void OnBunkerHitStreakLost( int prevStreakValue, Vector3 worldPosition, EventArgs e )
    {
        if ( mAreHitStreaksEnabled && prevStreakValue > 1 )
        {
            mFlyTextmanager.ShowFlyText( worldPosition, Localization.Get( "TXT_FLY_HITSTREAK_MISS" ), 32 );
        }
    }

    /// <summary>
    /// Reaching the maximum grants the default powerup and flies its icon, provided hit streaks are
    /// on and the bunker has a top building.
    /// </summary>
    protected void OnBunkerMaxHitStreakReached( int streakValue, Vector3 worldPosition, EventArgs e )
    {
        if ( mAreHitStreaksEnabled && mWorld.Bunker.StackTop != null )
        {
            this.mPowerupManager.GrantDefaultPowerup( worldPosition, false );

            mFlyIconmanager.ShowPowerupFlyIcon( worldPosition, mPowerupManager.CurrentPowerupDefinition.UiAssetId, Localization.Get( "TXT_FLY_HITSTREAK_REWARD" ) );
        }
    }

    /// <summary>
    /// Mirrors each subscription made in OnActivated, World_WorldLoaded,
    /// ActiveMission_SurvivorsGenerated and Horde_UnitAdded. Removing a C# event handler that was
    /// never added does nothing, so handlers that already detached themselves cause no problem.
    /// </summary>
    protected virtual void UnsubscribeAll()
    {
        mWorld.WorldLoaded -= World_WorldLoaded;

        Horde.UnitAdded -= Horde_UnitAdded;
        Horde.UnitRemoved -= Horde_UnitRemoved;
        ActiveMission.SurvivorsGenerated -= ActiveMission_SurvivorsGenerated;
        ActiveMission.MissionDispatched -= ActiveMission_MissionDispatched;
        ActiveMission.MissionAbandoned -= ActiveMission_MissionAbandoned;
        ActiveMission.PowerupGiverKilled -= ActiveMission_PowerupGiverKilled;

        List< BuildingBase > gates = mWorld.BuildingList.FilterBuildings( EntityType.Gate, EntityType.None );
        foreach (BuildingBase building in gates)
        {
            Gate gate = building as Gate;

            if (gate != null)
            {
                gate.GateOpened -= OnGateOpened;
            }
        }

        foreach ( UnitBase survivor in mWorld.AttackerTroops.Units )
        {
            survivor.EntityState.EntityKilled -= Survivor_EntityKilled;
        }

        foreach ( UnitBase zombie in Horde.Units )
        {
            zombie.EntityState.EntityKilled -= Zombie_EntityKilled;
        }
    }

	/// <summary>
	/// Every opening joins mOpenGates, but only the first gate sets mOpenGate. If that happens
	/// while defending, it also sets the cone axis, starts straggler generation and prepares the
	/// defense spells.
	/// </summary>
	protected virtual void OnGateOpened( Gate sender, EventArgs e )
    {
        mOpenGates.Add( sender );
        
        if( mOpenGate == null )
        {
            mOpenGate = sender;

            // If we've already setup the zombies and we need a center, setup their direction indicator and eventual despawn
			if ( mState == BuildState.Defending )
			{
				mEnragementOrigin = mOpenGate.EntityState.CenterCell - mWorld.GetCenterCell();
				mEnragementOriginMagnitude = mEnragementOrigin.magnitude;
				
				ActiveMission.BeginStragglerGeneration();
                SpellManager.SlotAllAvailableDefenseSpells();
                SpellManager.InitializeForDefense();
			} 
        }
	}

    /// <summary>
    /// Runs once per load, since it detaches itself. It resumes the horde, listens to every gate,
    /// rebuilds the townsfolk in the build group, starts the overlay hide, enables the HUD and
    /// scripts, and marks the world loaded.
    /// </summary>
    protected virtual void World_WorldLoaded( object sender, WorldLoadedEventArgs e )
    {
        mWorld.WorldLoaded -= World_WorldLoaded;

        // Hordes have to be paused during state transitions since they're not time-aware
        mWorld.Horde.Resume();

        // Subscribe to any gate opened events
        List< BuildingBase > gates = mWorld.BuildingList.FilterBuildings( EntityType.Gate, EntityType.None );
        foreach( BuildingBase building in gates )
        {
            Gate gate = building as Gate;

            if( gate != null )
            {
                gate.GateOpened += OnGateOpened;
            }
        }

        if ( mTownsfolkManager != null )
        {
            mTownsfolkManager.ShutDown();
        }

        // Setup the current entity group and allocate all survivors so the town can open up and work
        mTownsfolkManager = new TownsfolkManager();
		mTownsfolkManager.Initialize( EntityGroup.Build );

        // Marks the load frame, so perimeter work in UpdateDefendingState waits two frames.
        mStateSwitchFrame = World.FrameCount;

        // Transition to end state
        mTransitionOverlay.HideComplete += ModeTransitionOverlay_HideComplete;
        // The handler is attached before Hide is called, so it is in place however soon the hide
        // completes.
        mTransitionOverlay.Hide( this );

        mBuildHud.gameObject.SetActive( true );
        mWorld.ScriptManager.gameObject.SetActive( true );

        if ( mWorld.LocalRaidHero != null)
        {
            mWorld.LocalRaidHero.HideBars();
        }

        this.IsWorldLoaded = true;
    }

    /// <summary>
    /// One-shot: it removes any loading screen, unloads unused assets and hides the start screen
    /// cover.
    /// </summary>
    private void ModeTransitionOverlay_HideComplete( object sender, EventArgs e )
    {
        mTransitionOverlay.HideComplete -= ModeTransitionOverlay_HideComplete;

        // Destroy the loading overlay now that the sim is loaded and stable
        GameObject loadingScreen = GameObject.Find( "LoadingScreen" );
        if ( loadingScreen != null )
        {
            Destroy( loadingScreen );
            Resources.UnloadUnusedAssets();
        }

        mStartScreenCover.SetActive( false );
    }

    /// <summary>
    /// Sends the hero to hide once it is defeated during a mission.
    /// </summary>
    protected void Hero_ImmortalEntityDefeated( EntityBase sender, EffectSource effectSource, EventArgs e )
    {
        MakeHeroRetreat();
    }

    /// <summary>
    /// Each zombie that joins the horde gets the kill counter, and the counter is removed again
    /// when the zombie leaves the horde.
    /// </summary>
    protected void Horde_UnitAdded( UnitBase unit, EventArgs e )
    {
        unit.EntityState.EntityKilled += Zombie_EntityKilled;
    }

    protected void Horde_UnitRemoved( UnitBase unit, EventArgs e )
    {
        unit.EntityState.EntityKilled -= Zombie_EntityKilled;
    }

    /// <summary>
    /// Detaches itself, so each survivor is recorded as killed at most once.
    /// </summary>
    protected virtual void Survivor_EntityKilled( EntityBase sender, EffectSource killer, bool suppressVFX, EventArgs e )
    {
        sender.EntityState.EntityKilled -= Survivor_EntityKilled;
        
        if (mDefenseStats != null)
        {
            mDefenseStats.KilledUnits.Add( sender.EntityDefinition );
        }
    }

    /// <summary>
    /// Detaches itself, so each zombie is counted as killed at most once.
    /// </summary>
    protected virtual void Zombie_EntityKilled( EntityBase sender, EffectSource killer, bool suppressVFX, EventArgs e )
    {
        sender.EntityState.EntityKilled -= Zombie_EntityKilled;
        
        if ( mDefenseStats != null )
        {
            mDefenseStats.NumZombiesKilled++;
        }
    }

    /// <summary>
    /// Moving into Defending first runs SetupGameplayState, which creates mDefenseStats before the
    /// loop below counts the non-hero survivors.
    /// </summary>
    protected void ActiveMission_SurvivorsGenerated( object sender, List< UnitBase > units, bool isInitialSurvivorGroup )
    {
        // If the survivors were just spawned via the "deploy" slot, switch to Defend mode
        if ( mState == BuildState.Building )
        {
            State = BuildState.Defending;
        }

        // Subscribe to when the first pass of survivors is killed to tell if the hero has died
        if ( isInitialSurvivorGroup )
        {
            mWorld.LocalHero.EntityState.ImmortalEntityDefeated += Hero_ImmortalEntityDefeated;
        }

        foreach ( UnitBase unit in units )
        {
            unit.EntityState.EntityKilled += Survivor_EntityKilled;
            if ( !unit.IsHero )
            {
                mDefenseStats.NumTotalSurvivors++;
            }
        }
    }

    /// <summary>
    /// Dispatch enters Defending; the setter ignores this if the mode is already defending.
    /// </summary>
    protected void ActiveMission_MissionDispatched( ActiveMission sender, EventArgs e )
    {
        State = BuildState.Defending;
    }

    protected void ActiveMission_MissionAbandoned( ActiveMission sender, EventArgs e )
    {
        MakeHeroRetreat();
    }

    /// <summary>
    /// A random powerup is granted only when the killed giver had damaged the bunker's top
    /// building.
    /// </summary>
    protected void ActiveMission_PowerupGiverKilled( ActiveMission sender, EntityBase giver, EffectSource effectSource, EventArgs e )
    {
        // Did the giver attack the Town Hall at any point?
        if ( mWorld.Bunker.StackTop != null )
        {
            if ( giver.EntityState.EntityTrackingHistory.IsEntityRegistered( EntityTrackingType.Damaged, mWorld.Bunker.StackTop ) )
            {
                this.mPowerupManager.GrantRandomPowerup( mWorld.AIEngine, mWorld.GridToWorldPosition( giver.EntityState.CurrentCell ), false );
                mFlyIconmanager.ShowPowerupFlyIcon( giver.transform.localPosition, mPowerupManager.CurrentPowerupDefinition.UiAssetId, Localization.Get( "TXT_FLY_POWERUP_REWARD" ) );
            }
        }
    }

    /// <summary>
    /// Unity calls this on pause and resume. On resume with the world loaded, any leftover loading
    /// screen is destroyed and unused assets are unloaded.
    /// </summary>
    private void OnApplicationPause( bool paused )
    {
        // This hack is to fix a bug with going into surveys and the loading overlay staying around
        // forever. This should do it more gracefully when the app is resumed
        if ( paused == false && this.IsWorldLoaded )
        {
            GameObject loadingScreen = GameObject.Find( "LoadingScreen" );
            if ( loadingScreen != null )
            {
                Destroy( loadingScreen );
                Resources.UnloadUnusedAssets();
            }
        }
    }

    #endregion State Management

    #endregion //Functions

    #region Properties
    /// <summary>
    /// Ignores writes of the current value. Otherwise it records the previous state and the switch
    /// frame, clears all building tints and runs the new state's setup, which may itself write
    /// State again.
    /// </summary>
    public virtual BuildState State
    {
        get
        {
            return mState;
        }
        set
        {
            if ( mState != value )
            {
                mPreviousState = mState;
                mState = value;
                mStateSwitchFrame = World.FrameCount;

                // Any buildings who may have had their sprites tinted due to invalid placement now clear
                foreach ( BuildingBase entity in mWorld.BuildingList.Buildings )
                {
                    entity.SpriteState.SetTint( SpriteLayer.All, Color.white );
                }

                switch ( mState )
                {
                    case BuildState.Defending:
                        SetupDefendState();
                        break;
                    case BuildState.DefenseResults:
                        SetupDefenseResultsState();
                        break;
                    case BuildState.Overrun:
                        SetupOverrunState();
                        break;
                    case BuildState.Initializing:
                    case BuildState.PushGameplay:
                    case BuildState.Building:
                        break;
                    default:
                        // Reached only by a BuildState value outside the declared members.
                        throw new NotImplementedException( "Unknown Build Mode State: " + mState );
                }
            }
        }
    }

    /// <summary>
    /// True from the end of World_WorldLoaded until OnDeactivated; OnApplicationPause reads it.
    /// </summary>
    public bool IsWorldLoaded { get; set; }

    #endregion //Properties

}
