using System;
using System.Linq;
using UnityEngine;


/// <summary>
/// This gamemode hooks up gameplay loop, user input, etc for playing a replay.
/// </summary>
public class MissionReplayMode : BuildModeBase
{
    //======================================================================
    #region Member Variables
    
    public MissionReplay Replay;

    private MissionReplayHud mReplayHud;
    private UiSettingsScreen mSettings;

    private bool mIsPlayingAgain;

    #endregion
    
    //======================================================================
    #region Public Methods

    public override GameModeType GetGameModeType()
    {
        return GameModeType.MissionReplay;
    }

    public override string GetGameModeString()
    {
        return "MissionReplay";
    }

    public override bool IsNightNow()
    {
        return Replay.IsNightReplay();
    }
 
    override protected void Update()
    {
        // Gameplay updates run only while playback is active, so the world stays still during
        // loading, the transition and the results screen.
        if (Replay.ReplayActive)
        {
            base.Update();
        }
    }

    #endregion

    //======================================================================
    #region Private Methods
    
    override protected void OnActivated()
    {
        base.OnActivated();

        mReplayHud = mUiContentManager.GetUiContent(TorviVia.UiContentManager.UiContentId.CONTENT_HUD_MISSION_REPLAY).GetComponent<MissionReplayHud>();
        mUiEventProxy.ReplayEndButtonPressed += ExitReplay;
        mUiEventProxy.ReplayPlayButtonPressed += OnPlayButtonPressed;
        mUiEventProxy.NavigateToMissionReplayRequested += OnPlayAgainButtonPressed;

        mIsPlayingAgain = false;

        mSettings = mUiContentManager.GetUiContent(TorviVia.UiContentManager.UiContentId.CONTENT_SETTINGS).GetComponent<UiSettingsScreen>();

        // Playback begins only when the transition overlay finishes hiding; StartReplay runs from
        // that handler, not from here.
        mTransitionOverlay.HideComplete += ModeTransitionOverlay_HideComplete;

        // A failed load sends the player straight back to build mode, before the overlay is shown
        // or the world is loaded.
        if (!Replay.ReplayLoaded)
        {
            if (!Replay.LoadReplay())
            {
                CurrentGameMode.TransitionToBuildMode();
                return;
            }
        }

        mTransitionOverlay.Show(this, false);

        LoadReplayWorld();
    }

    override protected void OnDeactivated()
    {
        mUiEventProxy.ReplayEndButtonPressed -= ExitReplay;
        mUiEventProxy.ReplayPlayButtonPressed -= OnPlayButtonPressed;
        mUiEventProxy.NavigateToMissionReplayRequested -= OnPlayAgainButtonPressed;

        mTransitionOverlay.HideComplete -= ModeTransitionOverlay_HideComplete;

        // Both replay handlers are also removed here in case the mode is left before they fire and
        // unsubscribe themselves.
        Replay.ReplayStarted -= Replay_ReplayStarted;
        Replay.ReplayEnded -= Replay_ReplayEnded;

        // A play-again request has already unloaded and reloaded the recording for the next
        // activation, so unloading here would discard that fresh load.
        if (!mIsPlayingAgain)
        {
            Replay.UnloadReplay();
        }
        mReplayHud.EndReplay();

        mUiNavigator.EnableSpellHudInput(true);

        mWorld.VFX.ClearResidualVFX();
        TimeDelayedActionManager.ClearDelayedAction();
        CompleteMission();

        base.OnDeactivated();
    }

    override protected void CompleteMission() 
    {
        mUiNavigator.HideModeTransitionFeedbackLabel();
        ActiveMission.CompleteMission();
    }

    override protected void SetupGameplayState()
    {
        base.SetupGameplayState();

        // Build replay should set up some state gameplay doesn't have.
        mBuildHud.SetupReplayState();

        // If the replay is going to show Hydra throwing spears, Hydra anims
        // check whether to shoot based on delay time. It doesn't have any delay time
        // if we let them default at the start of replay.
        if (mWorld.Bunker.StackTop != null && FireDefense.BunkerAmmoLimited)
        {
            mUiNavigator.ShowBunkerGunHud(mWorld.Bunker.StackTop.EntityDefinition.BurstCapacity, 1.0f,
                                          mDefenseGameplayStatTracker, mPowerupManager,
                                          mAreHitStreaksEnabled, false);
        }

        // Make sure the settings popup is actually hidden so we
        // don't encounter hard-to-reproduce state issues. The setting
        // button is hidden in replay...
        if (mSettings != null)
        {
            mSettings.gameObject.SetActive(false);
        }
    }

    #endregion

    //======================================================================
    #region Event Handling

    void OnPlayAgainButtonPressed()
    {
        // Set before the transition so OnDeactivated keeps the newly loaded recording instead of
        // unloading it.
        mIsPlayingAgain = true;
        Replay.UnloadReplay();
        // On success the mode transitions to itself, so this mode is deactivated and activated
        // again with a fresh load.
        if (World.Instance.MissionLogManager.LoadReplay(Replay.ID))
        {
            CurrentGameMode.TransitionToMode(GameModeType.MissionReplay);
        }
        else
        {
            // The popup reports that the recording could not be reloaded; the mode itself is left
            // as it is.
            TorviVia.UiNavigator uiNavigator = GameObject.Find("UINavigator").GetComponent<TorviVia.UiNavigator>();
            uiNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_MISSION_REPLAY_UNAVAILABLE_TITLE"),
                LocalizationUtil.LocPrint("TXT_POPUP_MISSION_REPLAY_UNAVAILABLE_MSG"),
                false, true, new GenericPopup.GenericPopupOption[0]);
        }
    }

    #endregion

    //======================================================================
    #region Replay (Game Mechanics) Methods

    private void LoadReplayWorld()
    {
        StartCoroutine(Replay.LoadReplayWorld());
    }

    /// <summary>
    /// Called by Replay once it has been validated and loaded.
    /// </summary>
    public void StartReplay()
    {
        ActiveMission.DispatchMission(Replay.MissionInfo);

        Replay.ReplayStarted += Replay_ReplayStarted;
        Replay.ReplayEnded += Replay_ReplayEnded;
        Replay.StartReplay();
        mPendingMissionData = Replay.MissionData;


        // The HUD timer starts at the current server time and runs for Replay.Duration seconds,
        // e.g. 150 gives 00:02:30.
        mReplayHud.StartReplay(ServerClock.Now, new TimeSpan(0, 0, Replay.Duration));

        // Disable spell HUD interaction while mission will start after battle mode transition.
        mUiNavigator.EnableSpellHudInput(false);
    }

    override protected void BeginMission()
    {
        // Entity states are reconciled before the base mission setup runs.
        Replay.ReconcileEntityStates();
        base.BeginMission();
        mWorld.Horde.Resume();
        
        // Start logging spots after our initialization steps to avoid
        // filling the spot logs with stuff we didn't do in gameplay.
        DebugLog.Instance.ReplayLogEnabled = true;
        World.Instance.AIEngine.RandomLogging = true;

        // The frame counter is reset only after logging is enabled, so logged frames count from
        // the start of the mission.
        World.RealFrameCount = 0;
    }

    void Replay_ReplayStarted(ReplayActionEvent action)
    {
        // One-shot handler: it unsubscribes itself so a later start event cannot set a second
        // pending mission start.
        Replay.ReplayStarted -= Replay_ReplayStarted;
        mPendingMissionStart = true;
    }

    void Replay_ReplayEnded(ReplayActionEvent action)
    {
        Replay.ReplayEnded -= Replay_ReplayEnded;
        // EndReplay turns logging off and completes the mission before the results screen is set
        // up.
        EndReplay();
        mReplayHud.EndReplay();
        
        SetupDefenseResultsState();
    }

    override protected void SetupDefenseResultsState()
    {
        mTownHallShield.gameObject.SetActive(false);
        mUiNavigator.HideBunkerGunHud();
        SpellManager.InitializeForBuild();
        mUiNavigator.EnableSpellHudInput(true);
        
        TorviVia.MissionLogEntry entry = World.Instance.MissionLogManager.GetMissionLogEntry(Replay.ID);
        // Without a log entry there are no results to show, so the player leaves the replay.
        if (entry != null)
        {
            mUiNavigator.ShowDefenseResults(World.Instance.MissionLogManager.GetMissionLogEntry(Replay.ID), true);
        }
        else
        {
            ExitReplay();
        }

        // No projectiles left around...
        mWorld.ProjectilePool.DeactivateAllActiveProjectiles();

        SundownAudioManager.Instance.SetMusicState(SundownAudioManager.MusicState.Build);
    }

    public void EndReplay()
    {
        World.Instance.AIEngine.RandomLogging = false;
        DebugLog.Instance.ReplayLogEnabled = false;

        ActiveMission.CompleteMission();
        Replay.EndReplay();
    }

    void ExitReplay()
    {
        // EndReplay is called only while playback is active, so leaving from the results screen
        // does not end the replay a second time.
        if (Replay.ReplayActive)
        {
            EndReplay();
        }

        // We'll pop back to the menu we came from (Options or Log)
        // Transition to build mode instead of first showing the replay hud because it will 
        // show the login menu before the transition completes
        CurrentGameMode.TransitionToBuildMode();
    }

    void ModeTransitionOverlay_HideComplete(object sender, EventArgs e)
    {
        // Another hide of the overlay later in this mode will not restart playback.
        mTransitionOverlay.HideComplete -= ModeTransitionOverlay_HideComplete;

        StartReplay();
    }

    public void OnPlayButtonPressed(bool isPaused)
    {
        // isPaused is the requested new state: true pauses the world and false resumes it.
        if (isPaused)
        {
            mWorld.Pause();
        }
        else
        {
            mWorld.Unpause();
        }
    }

    #endregion
}
