/*
 * Runs a recorded raid as a game mode. Activation turns on deterministic entity IDs, hooks UI
 * buttons and loads the replay data and world. When the world finishes loading, SetupRaidReplay
 * builds the attacker's reserve and fixes the raider level. When the transition overlay finishes
 * hiding, StartReplay begins playback and subscribes to replay events. Playback events mark the
 * raid start, count placed units and end by showing results. Deactivation undoes the hooks and
 * unloads the replay unless a replay of the same raid was requested.
 */
using UnityEngine;
using TorviVia;
using System;
using System.Collections.Generic;

public class RaidReplayMode : RaidModeBase
{
    public RaidReplay Replay; // Injected
    private RaidReplayHud mReplayHud;

    private ReplayState mReplayState;
    private bool mIsPlayingAgain = false;
    private int mRaiderLevel = -1;

    public override GameModeType GetGameModeType()
    {
        return GameModeType.RaidReplay;
    }

    public override string GetGameModeString()
    {
        return "RaidReplay";
    }

    public override bool IsNightNow()
    {
        return Replay.IsNightReplay();
    }

    /*****************************/
    // MonoBehavior Methods
    protected override void Start()
    {
        // These UI references are assigned before base.Start() runs.
        mUiContentManager = GameObject.Find ("UIContentManager").GetComponent<UiContentManager> ();
        mTransitionOverlay = mUiContentManager.GetUiContent (UiContentManager.UiContentId.CONTENT_OVERLAY_MODETRANSITION).GetComponent<ModeTransitionOverlay> ();
        mPopEatenIndicator = mUiContentManager.GetUiContent (UiContentManager.UiContentId.CONTENT_WORLD_POPULATION_EATEN_INDICATOR).GetComponent<PopEatenIndicator> ();
        mEnragementCones = new Dictionary<Direction, RaidEnragementCone> ();

        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        base.Start();

        // Removes the raid debug menu's "Show Self" item while this mode exists.
        DebugMenu.Instance.UnregisterDebugMenuItem("Raid", "Show Self");
    }

    protected override void OnActivated()
    {
        RaidModeCommon.SetActive(true);
        // Deterministic IDs on all three unit groups are enabled for the whole time the mode is
        // active, and OnDeactivated turns them off again.
        World.Horde.UseDeterministicIds = true;
        World.AttackerTroops.UseDeterministicIds = true;
        World.DefenderTroops.UseDeterministicIds = true;

        mReplayHud = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_RAID_REPLAY).GetComponent<RaidReplayHud>();
     
        mUiEventProxy.ReplayEndButtonPressed += OnReturnHomeButtonPressed;
        mUiEventProxy.ReplayPlayButtonPressed += OnPlayButtonPressed;
        mUiEventProxy.NavigateToRaidReplayRequested += OnPlayAgainButtonPressed;

        mIsPlayingAgain = false;

        ReplayState = ReplayState.State_Loading;
        // The overlay's HideComplete handler starts playback. BeforeTransition removes this
        // handler.
        mTransitionOverlay.HideComplete += ModeTransitionOverlay_HideComplete;
        // Loads the replay only if it is not already loaded. If loading fails, the mode switches
        // back to build mode before the overlay or world load starts.
        if (!Replay.ReplayLoaded && !Replay.LoadReplay())
        {
            CurrentGameMode.TransitionToBuildMode();
            return;
        }
        mTransitionOverlay.Show(this, false);
        State = RaidState.State_Loading;
        // The world-loaded handler runs SetupRaidReplay once the coroutine started by
        // LoadReplayWorld finishes.
        World.WorldLoaded += this.OnWorldLoaded;
        LoadReplayWorld();
    }

    protected override void OnDeactivated()
    {
        RaidModeCommon.SetActive(false);
        World.Horde.UseDeterministicIds = false;
        World.AttackerTroops.UseDeterministicIds = false;
        World.DefenderTroops.UseDeterministicIds = false;

        mRaiderLevel = -1;
        // After "play again", the replay data has just been re-requested, so it is kept instead of
        // unloaded.
        if (! mIsPlayingAgain)
        {
            Replay.UnloadReplay();
        }
        mReplayHud.EndReplay();

        mUINavigator.HideRaidResults();

        mUiEventProxy.ReplayEndButtonPressed -= OnReturnHomeButtonPressed;
        mUiEventProxy.ReplayPlayButtonPressed -= OnPlayButtonPressed;
        mUiEventProxy.NavigateToRaidReplayRequested -= OnPlayAgainButtonPressed;

        TimeDelayedActionManager.ClearDelayedAction ();
        mUINavigator.HideModeTransitionFeedbackLabel ();

		World.VFX.ClearResidualVFX();
        World.WorldEffectManager.ClearAllEffects();
	}

    public override void UpdateHUD()
    {
        // mRaiderLevel is -1 until SetupRaidReplay has run, so the HUD is not updated before the
        // replay world is set up.
        if (mRaiderLevel != -1)
        {
            ResourceStorage lootable = World.ResourceManager.GetRaidableResources(mRaiderLevel, Replay.World.Bunker.Level);
            // The first value is the number of zombies still allowed to reach the town hall, so 10
            // allowed with 3 reached shows 7.
            mReplayHud.UpdateExternal(mMaxZombiesReachedTownHall - mNumZombiesReachedTownHall, 
                lootable.GetResource(ResourceType.Ammo).Amount, lootable.GetResource(ResourceType.Steel).Amount);
        }
    }

    /***************************************/

    public void OnReturnHomeButtonPressed()
    {
        EndReplay();
        CurrentGameMode.TransitionToBuildMode();
    }

    public void OnPlayButtonPressed(bool isPaused)
    {
        if (isPaused)
        {
            World.Pause();
        }
        else
        {
            World.Unpause();
        }
    }

    private void OnPlayAgainButtonPressed()
    {
        // This flag makes OnDeactivated skip UnloadReplay for the newly requested data.
        mIsPlayingAgain = true;

        // SAVE VALUES BEFORE THEY ARE UNLOADED
        ArmyManifest expendedUnits = Replay.ExpendedUnits;
        ArmyManifest leftoverUnits = Replay.RemainingUnits;
        string sharedReplayId = Replay.RaidId;

        Replay.UnloadReplay();

        // Re-Request replay
        Replay.RequestRaidReplayData(sharedReplayId, expendedUnits, leftoverUnits);
    }

    private void ModeTransitionOverlay_HideComplete(object sender, EventArgs e)
    {
        StartReplay();
    }

    public ReplayState ReplayState { 
        get { return mReplayState; } 
        set { mReplayState = value; } 
    }

    public override void BeforeTransition()
    {
        base.BeforeTransition ();

		ReplayState = ReplayState.State_Transitioning;
        // Unhooked so that a later hide of the overlay no longer starts playback.
        mTransitionOverlay.HideComplete -= ModeTransitionOverlay_HideComplete;
    }

    public void LoadReplayWorld()
    {
        // Random logging stays on until EndReplay turns it off.
        global::World.Instance.AIEngine.RandomLogging = true;
        StartCoroutine(Replay.LoadReplayWorld());
    }

    protected override void OnWorldLoaded(object sender, EventArgs e)
    {
        base.OnWorldLoaded(sender, e);

        SetupRaidReplay();
    }

    protected override void OnShowRaidHud()
    {
    }

    private void SetupRaidReplay()
    {
        GenerateAmbientZombies(Replay.LastZombieGenerationTime, Replay.ZombieGenerationTime);

        mBunkerLevel = Replay.RaiderLevel;

        // The reserve is a clone of the expended units plus the remaining units, so AddUnits does
        // not change the replay's own manifest. Human units are then cleared, and the raid hero
        // and looters are added at the replay's hero level.
        mCurrentReserveTroops = Replay.ExpendedUnits.Clone();
        mCurrentReserveTroops.AddUnits(Replay.RemainingUnits);
        ClearHumanUnits(mCurrentReserveTroops);
        AddRaidHero(mCurrentReserveTroops, Replay.RaidHeroLevel);
        AddLooters(mCurrentReserveTroops, Replay.RaidHeroLevel);
        mUserName = Replay.RaiderName;
        mOpponentName = Replay.RaideeName;

        mEnragementCones.Clear();
        mRaiderLevel = Replay.RaiderLevel;
        // A raider level of zero or less falls back to the replayed world's bunker level. For
        // example, 0 with bunker level 5 gives 5.
        if (Replay.RaiderLevel <= 0)
        {
            mRaiderLevel = Replay.World.Bunker.Level;
        }
    }

    public void StartReplay()
    {
        Replay.StartReplay();

        // Each handler is removed before it is added, so calling StartReplay again does not
        // subscribe it twice.
        Replay.PlaceUnitReplayEvent -= OnPlaceUnitReplayEvent;
        Replay.PlaceUnitReplayEvent += OnPlaceUnitReplayEvent;
        Replay.ReplayStarted -= OnReplayStarted;
        Replay.ReplayStarted += OnReplayStarted;
        Replay.ReplayEnded -= OnReplayEnded;
        Replay.ReplayEnded += OnReplayEnded;

        ResourceStorage lootable = World.ResourceManager.GetRaidableResources(mRaiderLevel, Replay.World.Bunker.Level);
        // The ammo and steel totals start at 0 out of the lootable amount for this raider level
        // and bunker level. The duration is given in whole seconds.
        mReplayHud.StartReplay(Replay.RaideeName, Replay.RaiderName, Replay.ExpendedUnits, DateTime.UtcNow, new TimeSpan(0, 0, Replay.Duration),
          mMaxZombiesReachedTownHall, new ResourceTotal(0, lootable.GetResource(ResourceType.Ammo).Amount), 
           new ResourceTotal(0, lootable.GetResource(ResourceType.Steel).Amount), lootable.GetResource(ResourceType.Ammo).Amount, 
           lootable.GetResource(ResourceType.Steel).Amount);
    }

    public void EndReplay()
    {
        global::World.Instance.AIEngine.RandomLogging = false;
        DebugLog.Instance.ReplayLogEnabled = false;

        Replay.PlaceUnitReplayEvent -= OnPlaceUnitReplayEvent;
        Replay.EndReplay();
    }

    protected override void ShowRaidResults()
    {
        mUINavigator.ShowRaidResults(mRaidResultsInfo, true);
        World.ProjectilePool.DeactivateAllActiveProjectiles();
    }

    /// <summary>
    /// The frame count, AI random state and both ID sequences are reset before units are touched,
    /// so the replayed raid starts from the same counters each time.
    /// </summary>
    public override void StartRaid()
    {
        DebugLog.Instance.ReplayLogEnabled = true;
        global::World.RealFrameCount = 0;
        World.AIEngine.ResetRandom();
        World.IdManager.ResetDeterministicVolatileIds();
        World.IdManager.ResetVolatileIds();

        this.ResetAllEntityAgents();

        foreach (UnitBase u in World.Horde.Units)
        {
            // Every ambient horde unit is hooked for despawn and enragement before SetupRaid runs.
            u.DespawnRequested += OnUnitDespawnRequested;
            u.EntityState.EntityEnraged += OnAmbientZombieEnraged;
        }
        this.SetupRaid();
    }

    private void OnReplayStarted(ReplayActionEvent action)
    {
        // Handles the start only once. Setting mPendingRaidStart marks the raid as ready to begin.
        Replay.ReplayStarted -= OnReplayStarted;
        mPendingRaidStart = true;
    }

    private void OnReplayEnded(ReplayActionEvent action)
    {
        // Unhooks itself, stops playback and logging, then fills in and shows the raid results.
        Replay.ReplayEnded -= OnReplayEnded;
        EndReplay();
        this.UpdateRaidResultsInfo();
        mReplayHud.EndReplay();
        this.ShowRaidResults();
    }

    /*********************************/
    // EVENT HANDLERS
    private void OnPlaceUnitReplayEvent(string unitType)
    {
        mReplayHud.UpdateExpendedUnit(unitType);
    }

}
