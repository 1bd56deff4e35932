/*
 * Runs the home-base game mode as a state machine over BuildState. The State setter swaps the
 * input roots and runs SetupBuildingState or SetupPushGameplayState. Update dispatches each frame
 * to building upkeep (healing, unhappiness attrition, day/night reload), to the push fight that
 * follows opening a gate, or to the edit-lock wait while initializing. Activation asks the server
 * for an edit lock: a granted payload is deserialized and BuildModeActivated is raised, while a
 * 403 shows an under-attack screen and schedules retries. Mission dispatch and completion, zombie
 * and survivor losses, rescues and sniper placement are reported as transactions queued on
 * ServerSync, with flushes before mode transitions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorviVia;
using MiniJSON;

/// <summary>
/// The edit-lock fields at the bottom are written by the request callbacks and read each frame by
/// UpdateInitializingState, so changes to one side must keep the other consistent; mDefenseStats is
/// shared between the mission handlers, cleanup and SetupBuildingState, which nulls it.
/// </summary>
public class BuildMode : BuildModeBase {

    #region Constants
    /// <summary>
    /// Key under which the unhappiness move-speed effect is applied to defenders and later removed;
    /// the apply and remove calls must use this same value or the slow can never be lifted.
    /// </summary>
    private static string     UNIT_UNHAPPINESS_SLOW_SOURCE         = "hppy";
    /// <summary>
    /// Multiplier handed to ApplyOrRefreshMoveSpeedEffect for each defender while happiness is
    /// below zero in the Building state.
    /// </summary>
    private static float      UNIT_UNHAPPINESS_SLOW_MULTIPLIER     = 0.7f;
    /// <summary>
    /// Seconds between edit-lock retries while the under-attack wait timer is still counting down.
    /// </summary>
    private static float      EDIT_LOCK_RECHECK_PRETIMEREXPIRE     = 30f;
    /// <summary>
    /// Seconds between edit-lock retries once the wait timer has run out.
    /// </summary>
    private static float      EDIT_LOCK_RECHECK_POSTTIMEREXPIRE    = 10f;

    /// <summary>
    /// Turns the hour-based "Default Sniper Duration" tuning value into seconds; for example 1.5
    /// hours becomes 5400 seconds.
    /// </summary>
    private static float      SECONDS_IN_HOUR                      = 3600;
    #endregion
    
    #region Public Members
    public AmbientZombieGenerator         AmbientZombieGenerator;
    public ServerSync                     ServerSync;
    public ResourceManager                ResourceManager;
    public TombstoneClearer               TombstoneClearer;
    /// <summary>
    /// The State setter enables this root only in Building and DefendingInputs in every other
    /// state, so after any real state change exactly one of the two is active.
    /// </summary>
    public GameObject                     BuildingInputs;
    public GameObject                     DefendingInputs;
    #endregion
    
    #region Public Events
    /// <summary>
    /// Each event passes this mode as sender; the On* helpers below raise them only when at least
    /// one handler is attached.
    /// </summary>
    public delegate void                UnitRescuedEventHandler( BuildMode sender, EntityDefinition unit );
    public delegate void                UnitLeveledUpEventHandler( BuildMode sender, EntityDefinition unit );
    public delegate void                BuildModeActivatedEventHandler( BuildMode sender );
    public delegate void                BuildModeDeactivatedEventHandler( BuildMode sender );
    
    public event UnitRescuedEventHandler        UnitRescued;
    public event UnitLeveledUpEventHandler      UnitLeveledUp;
    public event BuildModeActivatedEventHandler BuildModeActivated;
    public event BuildModeDeactivatedEventHandler BuildModeDeactivated;
    
    /// <summary>
    /// Called from HandleRescuedUnits once per rescued unit, after that unit's rescue transaction
    /// is queued; virtual so subclasses can override it.
    /// </summary>
    public virtual void OnUnitRescued(EntityDefinition unit)
    {
        if(this.UnitRescued != null)
            this.UnitRescued(this, unit);
    }

    public void OnUnitLeveledUp( EntityDefinition unit )
    {
        if( this.UnitLeveledUp != null )
            this.UnitLeveledUp( this, unit );
    }

    /// <summary>
    /// Raised only after an edit lock is granted and its payload deserializes, not when the mode is
    /// merely activated.
    /// </summary>
    private void OnBuildModeActivated()
    {
        if(this.BuildModeActivated != null)
            this.BuildModeActivated(this);
    }

    /// <summary>
    /// Raised from OnDeactivated after the ambient zombie generator has been turned off.
    /// </summary>
    private void OnBuildModeDeactivated()
    {
        if(this.BuildModeDeactivated != null)
            this.BuildModeDeactivated(this);
    }
    #endregion
    
    #region BuildModeBase
    public override GameModeType GetGameModeType()
    {
        return GameModeType.Build;
    }
    
    public override string GetGameModeString()
    {
        return "Build";
    }

    /// <summary>
    /// Night requires the "nightUnlocked" pref to be nonzero; the clock's answer can then be
    /// overridden, and "forcenight" is checked last so it wins when both force prefs are set.
    /// </summary>
    public override bool IsNightNow()
    {
        if (PlayerPrefs.GetInt("nightUnlocked") == 0)
            return false;

        bool nightIsNightNow = DayNightUtil.IsNightNow();

        if (PlayerPrefs.GetInt("forceday") > 0)
            nightIsNightNow = false;

        if (PlayerPrefs.GetInt("forcenight") > 0)
            nightIsNightNow = true;

        return nightIsNightNow;
    }
    
    /// <summary>
    /// Scripts pause while this object is inactive, the world is not loaded, defense results are on
    /// screen, or the transition overlay is showing.
    /// </summary>
    public override bool CanUpdateScripts()
    {
        return gameObject.activeSelf &&
               IsWorldLoaded &&
               State != BuildState.DefenseResults &&
               !mTransitionOverlay.IsActive;
    }

    /// <summary>
    /// On top of the base check, a valid mission restricts updates to threads in the "Defending"
    /// group; with no mission every thread the base allows runs.
    /// </summary>
    public override bool ShouldUpdateScript(ScriptThread scriptThread)
    {
        return base.ShouldUpdateScript(scriptThread) && (!ActiveMission.IsValidMission() || scriptThread.Groups.Contains("Defending"));
    }

    /// <summary>
    /// Publishes per-state values to the script system; states other than Building and Defending
    /// write nothing here.
    /// </summary>
    public override void UpdateScriptVariables(Dictionary<string, int> volatileVariables)
    {
        switch (this.State)
        {
            case BuildState.Building:
                volatileVariables["CurrentHappiness"] = mWorld.Happiness.CurrentHappiness;
                volatileVariables["TotalPopulation"] = mWorld.Population.TotalPopulation;
                volatileVariables["Ammo"] = mWorld.ResourceManager.GetStoredResources().GetResource(ResourceType.Ammo).Amount;
                volatileVariables["Steel"] = mWorld.ResourceManager.GetStoredResources().GetResource(ResourceType.Steel).Amount;
                // The "Fuel" variable is fed from the premium currency balance, not from a stored
                // resource.
                volatileVariables["Fuel"] = mWorld.ResourceManager.PremiumCurrencyBalance;
                // Truncated to whole minutes, so 90.9 minutes to the next change is published as
                // 90.
                volatileVariables["MinutesUntilTimeChange"] = (int)DayNightUtil.TimeUntilDayNightChange().TotalMinutes;
                volatileVariables["IsNight"] = IsNightNow() ? 1 : 0;
                break;
            case BuildState.Defending:
                volatileVariables["ActiveMission"] = ActiveMission.CurrentMissionId;
                // Rescue counts are written only while defense stats exist; OnDefenseFailed sets
                // the same four names back to zero.
                if (mDefenseStats != null)
                {
                    volatileVariables["CiviliansRescued"] = mDefenseStats.NumRescuedSurvivors;
                    volatileVariables["AmmoGuysRescued"] = mDefenseStats.AmmoTradersSurvived;
                    volatileVariables["SteelGuysRescued"] = mDefenseStats.SteelTradersSurvived;
                    volatileVariables["FuelGuysRescued"] = mDefenseStats.OilBaronsSurvived;
                }
                break;
        }
    }

    /// <summary>
    /// Works as an exclusive-or: true when the sprite set in use (IsNightManager) disagrees with
    /// IsNightNow. A level 1 bunker never reports a change. UpdateBuildingState uses this to reload
    /// the mode.
    /// </summary>
    public bool HasDayNightChanged()
    {
        if (mWorld.Bunker != null && mWorld.Bunker.Level == 1)
            return false;

        return (SpriteManager.Instance.IsNightManager && !IsNightNow()) ||
               (IsNightNow() && !SpriteManager.Instance.IsNightManager);
    }
    #endregion

    #region Base class overrides
    /// <summary>
    /// Caches the objective HUD, hero HUD, settings screen and inbox loader from the UI content
    /// manager after base setup; later code null-checks the HUDs and settings before touching them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        mObjectiveHud = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_OBJECTIVE).GetComponent<UIObjectiveHud>();
        mHeroHud = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_HERO).GetComponent<UiHeroHud>();
        mSettings = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SETTINGS).GetComponent<UiSettingsScreen>();
        mUiInboxLoader = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_INBOX_LOADER).GetComponent<UiInboxLoader>();
    }
    
    /// <summary>
    /// The navigator is given this mode before base.Start runs. The building factory is found
    /// through the scene object named "BuildingFactory" and is needed later by
    /// CreateSniperOnRandomBuilding.
    /// </summary>
    protected override void Start()
    {
        mUiNavigator.BuildMode = this;
        base.Start();
        
        if(mObjectiveHud != null)
        {
            mObjectiveHud.gameObject.SetActive(true);
        }

        if (mSettings != null)
        {
            mSettings.gameObject.SetActive(true);
        }

        mBuildingFactory = GameObject.Find("BuildingFactory").GetComponent<BuildingFactory>();
    }

    /// <summary>
    /// On resume (pauseStatus false) the edit lock is re-requested, but only if OnEditLockCanceled
    /// flagged the last request as canceled.
    /// </summary>
    private void PauseManager_ApplicationPaused(PauseManager sender, bool pauseStatus)
    {
        if( pauseStatus == false && mEditLockCanceled == true )
        {
            RequestEditLock();
        }
    }

    /// <summary>
    /// Begins replay recording and mission and random logging, and resets the real frame counter to
    /// zero; ActiveMission_MissionCompleted later switches the logging off and ends the recording.
    /// </summary>
    protected override void BeginMission()
    {
        base.BeginMission();
        mWorld.MissionReplay.RecordStart(this);
        DebugLog.Instance.MissionLogEnabled = true;
        mWorld.AIEngine.RandomLogging = true;

        World.RealFrameCount = 0;
    }
    
    /// <summary>
    /// Attached in OnActivated. Counts the dispatch in mission history, then queues a dispatch
    /// transaction that carries the hero's fractional stamina; the outcome arrives through the two
    /// handlers below, each of which detaches both.
    /// </summary>
    private void ActiveMission_MissionDispatchRequested(ActiveMission sender, System.EventArgs e)
    {
        MissionInfo missionInfo = sender.CurrentMissionInfo;
        mWorld.MissionHistory.IncrementMissionDispatchCount(missionInfo);

        Hero hero = mWorld.LocalHero;
        Transaction dispatchTransaction = TransactionFactory.CreateMissionDispatchTransaction(missionInfo, hero.Stats.FractionalStamina);
        dispatchTransaction.TransactionSucceeded += DispatchTransaction_TransactionSucceeded;
        dispatchTransaction.TransactionFailed += DispatchTransaction_TransactionFailed;
        mWorld.ServerSync.EnqueueTransaction(dispatchTransaction);
    }
    
    /// <summary>
    /// Undoes a dispatch: cancels the mission, restores the building HUD, shows the begin-failed
    /// popup and sends a connectivity telemetry event. Also reached from the success handler when
    /// the response did not parse.
    /// </summary>
    private void DispatchTransaction_TransactionFailed(Transaction sender, TransactionResultEventArgs e)
    {
        sender.TransactionSucceeded -= DispatchTransaction_TransactionSucceeded;
        sender.TransactionFailed -= DispatchTransaction_TransactionFailed;

        ActiveMission.CancelMission();
        mBuildHud.SetupBuildingState();
        
        mUiNavigator.ShowPopupGeneric( LocalizationUtil.LocPrint("TXT_POPUP_MISSION_BEGIN_FAILED_TITLE"),
                                       LocalizationUtil.LocPrint("TXT_POPUP_MISSION_BEGIN_FAILED_MESSAGE"),
                                       false,
                                       true );

        Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateConnectivityErrorEvent("Mission dispatch failed"));
    }
    
    /// <summary>
    /// Only a parsed response starts the mission: its data is stored for the pending start, ambient
    /// zombies are disabled, the world is paused and the mission's completion, ambush and phase
    /// events are hooked. An unparsed response goes down the failure path and also queues a
    /// cancelled, non-victory completion with empty replay data.
    /// </summary>
    private void DispatchTransaction_TransactionSucceeded(Transaction sender, TransactionResultEventArgs e)
    {
        sender.TransactionSucceeded -= DispatchTransaction_TransactionSucceeded;
        sender.TransactionFailed -= DispatchTransaction_TransactionFailed;

        if (e.ParsedResponse != null)
        {
            mPendingMissionStart = true;
            mPendingMissionData = e.ParsedResponse;

            AmbientZombieGenerator.gameObject.SetActive(false);

            mWorld.Pause();

            ActiveMission.MissionCompleted += ActiveMission_MissionCompleted;
            ActiveMission.AmbushZombieGenerated += ActiveMission_AmbushZombieGenerated;
            ActiveMission.MissionPhaseChanged += ActiveMission_MissionPhaseChanged;

            MissionInfo missionInfo = ActiveMission.CurrentMissionInfo;
            Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateDefenseMissionStartEvent(missionInfo.Id));
        }
        else
        {
            DispatchTransaction_TransactionFailed(sender, e);
            SendMissionCompleteTransactions(string.Empty, false, true);
        }
    }
    
    /// <summary>
    /// Reports each ambush zombie together with the quadrant it was generated for.
    /// </summary>
    private void ActiveMission_AmbushZombieGenerated(ActiveMission sender, EntityDefinition definition, TorviVia.Direction quadrant)
    {
        Transaction zombieTransaction = TransactionFactory.CreateZombieGeneratedTransaction(definition, quadrant);
        mWorld.ServerSync.EnqueueTransaction(zombieTransaction);
    }

    /// <summary>
    /// The mission handlers are detached first because they are attached again on every successful
    /// dispatch; leaving them would make a later mission fire them twice. Logging is then switched
    /// off, the replay is ended and ambient zombies come back.
    /// </summary>
    private void ActiveMission_MissionCompleted(ActiveMission sender, EventArgs e)
    {
        ActiveMission.MissionCompleted -= ActiveMission_MissionCompleted;
        ActiveMission.AmbushZombieGenerated -= ActiveMission_AmbushZombieGenerated;
        ActiveMission.MissionPhaseChanged -= ActiveMission_MissionPhaseChanged;

        DebugLog.Instance.MissionLogEnabled = false;
        mWorld.AIEngine.RandomLogging = false;

        MissionInfo missionInfo = ActiveMission.CurrentMissionInfo;

        mWorld.MissionReplay.RecordEnd();
        AmbientZombieGenerator.gameObject.SetActive(true);

        if (mDefenseStats != null)
        {
            SundownTelemetryManager telemetryManager = Telemetry.TelemetryManager<SundownTelemetryManager>.Instance;
            // An abandoned mission is reported as a loss even when DefenseWon is set; the resource
            // and premium-currency events are sent only when those earnings are above zero.
            telemetryManager.SendEvent(SundownTelemetryFactory.CreateDefenseMissionResultEvent(missionInfo.Id, 
                                                                                               mDefenseStats.DefenseWon && !ActiveMission.WasMissionAbandoned, 
                                                                                               mDefenseStats.PopulationGain));
            if (mDefenseStats.SteelEarned > 0 || mDefenseStats.AmmoEarned > 0)
                telemetryManager.SendEvent(SundownTelemetryFactory.CreateDefenseMissionResourcesEvent(missionInfo.Id, mDefenseStats.SteelEarned, mDefenseStats.AmmoEarned));

            if (mDefenseStats.PremiumCurrencyEarned > 0)
                telemetryManager.SendEvent(SundownTelemetryFactory.CreateDefenseMissionPCEvent(missionInfo.Id, mDefenseStats.PremiumCurrencyEarned));

            // Rescuing any oil baron sets a persistent script flag to 1; it is never set back
            // here.
            if (mDefenseStats.OilBaronsSurvived > 0)
            {
                mWorld.ScriptManager.SetPersistentScriptVariable("HasRescuedOilBarons", 1);
            }
        }

        // The completion time is stored for every completed mission, whatever its outcome.
        mWorld.MissionHistory.SetLastCompletionTime(missionInfo.Id, ServerClock.Now);

        MissionInfo currentMissionInfo = ActiveMission.CurrentMissionInfo;
        string replayData = mWorld.MissionReplay.SaveReplay();

        // The mission's generated zombies are appended to the defense stats before the log entry
        // is built, so the saved entry lists them along with the replay data.
        foreach (EntityDefinition def in ActiveMission.GeneratedZombies)
            mDefenseStats.SpawnedZombies.Add(def);

        World.Instance.MissionLogManager.SaveReplay(replayData, new MissionLogEntry(currentMissionInfo, ActiveMission.MissionStartTime, mDefenseStats));
        World.Instance.MissionLogManager.WriteEntries();

        // Victory uses the same rule as the telemetry above, DefenseWon and not abandoned; this
        // call is not a cancellation, so mission XP can be granted.
        SendMissionCompleteTransactions(replayData, mDefenseStats.DefenseWon && !ActiveMission.WasMissionAbandoned, false);
    }

    /// <summary>
    /// Shows the hero hurry button while the mission waits for the hero and hides it once it waits
    /// for the gate; every other phase leaves the button as it is.
    /// </summary>
    private void ActiveMission_MissionPhaseChanged(ActiveMission sender, MissionState.Phase currentPhase, EventArgs e)
    {
        switch (currentPhase)
        {
            case MissionState.Phase.WaitingForHero:
                mBuildHud.ButtonHeroHurry.SetActive(true);
                break;
            case MissionState.Phase.WaitingForGate:
                mBuildHud.ButtonHeroHurry.SetActive(false);
                break;
        }
    }
    
    /// <summary>
    /// After base handling, reports the kill with the quadrant of the zombie's spawn cell, not the
    /// cell where it died.
    /// </summary>
    protected override void Zombie_EntityKilled(EntityBase sender, EffectSource killer, bool suppressVFX, EventArgs e)
    {
        base.Zombie_EntityKilled(sender, killer, suppressVFX, e);
        
        Transaction zombieTransaction = TransactionFactory.CreateZombieDestroyedTransaction(sender.EntityDefinition, mWorld.GetQuadrant(sender.EntityState.SpawnCell));
        mWorld.ServerSync.EnqueueTransaction(zombieTransaction);
    }
    
    /// <summary>
    /// Each survivor death is queued as a lost survivor after base handling.
    /// </summary>
    protected override void Survivor_EntityKilled(EntityBase sender, EffectSource killer, bool suppressVFX, EventArgs e)
    {
        base.Survivor_EntityKilled(sender, killer, suppressVFX, e);
        
        Transaction survivorTransaction = TransactionFactory.CreateSurvivorLostTransaction(sender.EntityDefinition);
        mWorld.ServerSync.EnqueueTransaction(survivorTransaction);

        // Force a flush when the last unit is killed (not counting the hero) to ensure that we
        // persist the defense mission result in case they immediately exit the app after losing
        if (AttackerTroops.GetLivingUnitCount() == 0)
            ServerSync.Flush();
    }

    /// <summary>
    /// Each unit listed in a survivor wave of the active mission is queued as lost, whatever the
    /// outcome. XP comes from the "XP For Mission" tuning value (default 0) and is granted only on
    /// an uncancelled victory.
    /// </summary>
    private void SendMissionCompleteTransactions(string replayData, bool victory, bool cancelled = false)
    {
        foreach(MissionWaveEvent evt in ActiveMission.WaveEvents)
        {
            if (evt.Type == MissionWaveEvent.WaveType.Survivor)
            {
                foreach (UnitDefinition unit in evt.Units)
                {
                    Transaction lostTransaction = TransactionFactory.CreateSurvivorLostTransaction(unit);
                    mWorld.ServerSync.EnqueueTransaction(lostTransaction);
                }
            }
        }

        // For example, with a victory, no cancellation and a tuning value of 50, the completion
        // transaction carries 50 XP and 50 is added locally; a cancelled mission sends 0 and skips
        // AddExperience.
        int xpEarned = 0;
        if (victory && !cancelled)
        {
            xpEarned = TuningVariables.Instance().GetVariableAsInt("XP For Mission", 0);
        }

        Transaction completeTransaction = TransactionFactory.CreateMissionCompletedTransaction(replayData, victory, cancelled, xpEarned);
        mWorld.ServerSync.EnqueueTransaction(completeTransaction);

        if (xpEarned > 0 && mWorld.AccountProgressManager != null)
        {
            mWorld.AccountProgressManager.AddExperience(xpEarned, true);
        }
    }
    
    /// <summary>
    /// Maps unhappiness to an interval that shrinks as unhappiness rises: seconds = max - max /
    /// (anarchy - 1)^exp * (unhappiness - 1)^exp, clamped to [0, max] and floored. With a max of
    /// 3600 s, anarchy 11, exponent 1 and unhappiness 6: 3600 - 360 * 5 = 1800 s. Unhappiness 1
    /// gives the full 3600 s, and 11 gives 0.
    /// </summary>
    private TimeSpan GetAttritionInterval(int unhappiness, int anarchyUnhappiness, TimeSpan maxAttritionInterval, float attritionExponent)
    {
        float deltaSeconds = Mathf.Pow(unhappiness - 1.0f, attritionExponent);
        float seconds = (float)maxAttritionInterval.TotalSeconds -
                        ((float)maxAttritionInterval.TotalSeconds / Mathf.Pow(anarchyUnhappiness - 1.0f, attritionExponent)) * deltaSeconds;

        // Only whole seconds survive, so 1799.7 becomes a 1799 second interval.
        return new TimeSpan(0, 0, Mathf.FloorToInt(Mathf.Clamp(seconds, 0f, (float)maxAttritionInterval.TotalSeconds)));
    }
    
    /// <summary>
    /// Per-frame Building upkeep: heals damaged buildings and the hero, applies population
    /// attrition and the defender slow while happiness is negative, and reloads the mode when day
    /// and night flip.
    /// </summary>
    private void UpdateBuildingState()
    {
        // Heal buildings
        foreach (BuildingBase building in mWorld.BuildingList.Buildings)
        {
            // Healing is a fraction of max health per second scaled by frame time: with the 0.1
            // default, 1000 max health and a 0.5 s frame, 50 health is restored. A damaged
            // building is set Active before healing.
            if (building.EntityState.CurrentHealth < building.EntityState.TotalMaxHealth)
            {
                building.EntityState.Active = true;
                float healAmount = TuningVariables.Instance().GetVariableAsFloat("Building Heal Per Second", 0.1f) * building.EntityState.TotalMaxHealth * World.DeltaTime;
                building.EntityState.ApplyHeal(healAmount, new EffectSource());
            }
        }

        // Heal hero
        if ((mWorld.LocalHero != null) && (mWorld.LocalHero.EntityState.CurrentHealth < mWorld.LocalHero.EntityState.TotalMaxHealth))
        {
            // Same rate rule as buildings, using the "Hero Heal Per Second" tuning value.
            float healAmount = TuningVariables.Instance().GetVariableAsFloat("Hero Heal Per Second", 0.1f) * mWorld.LocalHero.EntityState.TotalMaxHealth * World.DeltaTime;
            mWorld.LocalHero.EntityState.ApplyHeal(healAmount, new EffectSource());
        }

        // Handle unhappiness
        if (mWorld.Happiness.HappinessEnabled)
        {
            // Attrition runs only once happiness is initialized and below zero; otherwise the else
            // branch lifts any slow applied earlier.
            if ((mWorld.Happiness.Initialized) && (mWorld.Happiness.CurrentHappiness < 0))
            {
                // Update the attrition interval if necessary
                int maxUnhappiness = -TuningVariables.Instance().GetVariableAsInt("Anarchy Happiness Level", 0);
                // The anarchy tuning level is negated, so a level of -10 makes the cap 10, and
                // current unhappiness is clamped into [0, 10].
                int currentUnhappiness = Mathf.Clamp(-mWorld.Happiness.CurrentHappiness, 0, maxUnhappiness);
                // The "Max Attrition Time" tuning value is read as minutes.
                TimeSpan maxAttritionTime = new TimeSpan(0, TuningVariables.Instance().GetVariableAsInt("Max Attrition Time", 0), 0);
                float attritionExponent = TuningVariables.Instance().GetVariableAsFloat("Attrition Exponent", 0.0f);
                
                DateTime now = ServerClock.Now;
                
                bool anyAttrition = false;
                int numAttrited = 0;
                
                TimeSpan attritionInterval = GetAttritionInterval(currentUnhappiness, maxUnhappiness, maxAttritionTime, attritionExponent);
                // Catches up on elapsed time: each pass removes one population, advances the
                // interval start by exactly one interval rather than to now, and recomputes the
                // interval from the new happiness. With an 1800 s interval and 4000 s elapsed, two
                // units are lost if happiness stays the same, and 400 s count toward the next.
                while ((currentUnhappiness > 0) && (attritionInterval <= now - mWorld.Happiness.AttritionIntervalStart))
                {
                    ++numAttrited;
                    mWorld.Happiness.AttritionIntervalStart += attritionInterval;
                    anyAttrition = true; 
                    
                    // Attrit a unit
                    mWorld.Population.RemovePopulation(1);
                    
                    Transaction popKilledTransaction = TransactionFactory.CreatePopulationKilledTransaction(1);
                    mWorld.ServerSync.EnqueueTransaction(popKilledTransaction);
                    
                    currentUnhappiness = Mathf.Clamp(-mWorld.Happiness.CurrentHappiness, 0, maxUnhappiness);
                    attritionInterval = GetAttritionInterval(currentUnhappiness, maxUnhappiness, maxAttritionTime, attritionExponent);
                }
                
                // One interval-start transaction and one attrition notification cover the whole
                // batch removed this frame.
                if (anyAttrition)
                {
                    Transaction attritionTransaction = TransactionFactory.CreateAttritionIntervalStartedTransaction(mWorld.Happiness.AttritionIntervalStart);
                    mWorld.ServerSync.EnqueueTransaction(attritionTransaction);

                    mWorld.Population.OnPopulationAttrition(numAttrited);
                }

                // Apply unhappiness slow
                if (!mIsUnhappinessSlowApplied && (State == BuildState.Building))
                {
                    mIsUnhappinessSlowApplied = true;

                    foreach (UnitBase target in DefenderTroops.Units)
                    {
                        target.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(UNIT_UNHAPPINESS_SLOW_SOURCE, UNIT_UNHAPPINESS_SLOW_MULTIPLIER, -1f);
                    }
                }
            }
            else if (mIsUnhappinessSlowApplied)
            {
                mIsUnhappinessSlowApplied = false;
                
                // Remove unhappiness slow
                foreach(UnitBase defender in DefenderTroops.Units)
                {
                    defender.EntityState.EntityEffectManager.RemoveEffect(UNIT_UNHAPPINESS_SLOW_SOURCE);
                }
            }
        }


        // The mode reloads on a day/night flip only with no valid mission, no screens open, at
        // least two frames after the last state switch, and the "DisableDayNight" script variable
        // at 0.
        if (HasDayNightChanged() && !ActiveMission.IsValidMission() && !mUiNavigator.AreScreensOpen() && (World.FrameCount > mStateSwitchFrame + 1) && (mWorld.ScriptManager.GetScriptVariable("DisableDayNight") == 0))
            TransitionToBuildMode();
    }
    
    /// <summary>
    /// The loss is queued before base handling runs.
    /// </summary>
    protected override void KillSurvivor(UnitBase unit)
    {
        Transaction survivorTransaction = TransactionFactory.CreateSurvivorLostTransaction(unit.EntityDefinition);
        mWorld.ServerSync.EnqueueTransaction(survivorTransaction);
        
        base.KillSurvivor(unit);
    }
    
    /// <summary>
    /// Resets the push-gameplay flag that SetupPushGameplayState sets, after the base cleanup has
    /// run.
    /// </summary>
    protected override void CleanupGameplayState()
    {
        base.CleanupGameplayState();
        mWasPushGameplay = false;
    }
    
    /// <summary>
    /// The count handed to the ambient generator replaces zombies lost to gameplay. Enraged zombies
    /// count only after push gameplay, and a failed defense after push gameplay also adds the
    /// killed and succeeded counts from the stats. For example, 3 enraged zombies and a failed
    /// defense with 5 killed and 2 succeeded gives 10.
    /// </summary>
    protected override void CleanupGameplayZombies(List<UnitBase> enragedZombies)
    {
        int zombiesKilled = 0;  // how many zombies we successfully killed as we switch into build mode
        
        // Kill all enraged zombies, so they don't carry over to build mode.
        foreach (UnitBase unit in enragedZombies)
        {
            // kill the zombie 
            unit.EntityState.Kill(new EffectSource());
            
            // since we killed the zombie while in gameplay, count it as a kill 
            if(mWasPushGameplay == true)
            {
                zombiesKilled++;
            }
        }
        
        // If defense failed, don't reward those kills
        if((mDefenseStats != null) && (mDefenseStats.DefenseWon == false) && (mWasPushGameplay == true))
        {
            zombiesKilled += mDefenseStats.NumZombiesKilled + mDefenseStats.NumZombiesSucceeded;
        }
        
        // Despawns are processed before the generator is asked for replacements.
        mWorld.Horde.ProcessDespawns();
        AmbientZombieGenerator.GenerateZombies(zombiesKilled, IsNightNow(), false);
    }

    /// <summary>
    /// A zombie reaching the bunker is reported as destroyed, using the quadrant of its spawn cell.
    /// </summary>
    protected override void HandleZombieAtBunker(UnitBase zombie)
    {
        base.HandleZombieAtBunker(zombie);
        
        Transaction zombieTransaction = TransactionFactory.CreateZombieDestroyedTransaction(zombie.EntityDefinition, mWorld.GetQuadrant(zombie.EntityState.SpawnCell));
        mWorld.ServerSync.EnqueueTransaction(zombieTransaction);
    }
    
    /// <summary>
    /// Drives the fight after a gate is opened in Building. A false result from UpdateGameplayState
    /// moves straight to Overrun, and the enragement work waits until two frames after the state
    /// switch.
    /// </summary>
    private void UpdatePushGameplayState()
    {
        bool intact = UpdateGameplayState();
        
        if (!intact)
        {
            State = BuildState.Overrun;
            return;
        }
        
        if (World.FrameCount > mStateSwitchFrame + 1)
        {
            // This is done here because we don't want to try to do it while we are in the overrun state, because our anchor becomes destroyed...
            UpdateEnragementCone(mMaxEnragementTheta);

            bool enragedZombies = UpdateEnragedZombies();

            // The fight ends when the cone has reached its maximum with no enraged zombies left,
            // or when the horde is empty. The stats are then dropped and the mode returns to
            // Building, unless "IntroForceGameplayState" is nonzero, which holds the game in this
            // state.
            if ((!enragedZombies && (mEnragementTheta >= mMaxEnragementTheta)) || (Horde.GetLivingUnitCount() == 0))
            {
                // Are we still trying to start a mission for some reason? Don't leave the game in this mode
                if (mWorld.ScriptManager.GetScriptVariable("IntroForceGameplayState") == 0)
                {
                    mDefenseStats = null;
                    State = BuildState.Building;
                }
            }
            else
            {
                CheckForZombiesAtBunker(mWorld.Bunker);
            }
        }
    }

    /// <summary>
    /// Base update first; Defending, Overrun and DefenseResults have no per-frame work here.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        
        switch(State)
        {
            case BuildState.Building:
                UpdateBuildingState();
                break;
                
            case BuildState.PushGameplay:
                UpdatePushGameplayState();
                break;

            case BuildState.Initializing:
                UpdateInitializingState();
                break;
        }
    }

    /// <summary>
    /// While the lock is being waited on, counts the wait timer down by frame time and asks again,
    /// with at most one request in flight.
    /// </summary>
    private void UpdateInitializingState()
    {
        if (mIsWaitingForEditLock == true)
        {
            // Read before the decrement so that the frame on which the timer crosses zero can be
            // told apart from later frames.
            bool wasInTime = mEditLockWaitTimer <= 0.0f;
            mEditLockWaitTimer -= Time.deltaTime;

            if (mIsWaitingForEditLockResponse == false)
            {
                bool isInTime = mEditLockWaitTimer <= 0.0f;
                TimeSpan currentSpan = ServerClock.Now - mLastEditLockCheckTime;
                // Retries when the timer expired on this very frame, or when the Seconds component
                // of the time since the last check reaches 10 after expiry or 30 before it.
                if (isInTime && !wasInTime || ((isInTime && currentSpan.Seconds >= EDIT_LOCK_RECHECK_POSTTIMEREXPIRE) || (!isInTime && currentSpan.Seconds >= EDIT_LOCK_RECHECK_PRETIMEREXPIRE)))
                {
                    RequestEditLock();
                    mIsWaitingForEditLockResponse = true;
                }
            }
        }
    }
    
    /// <summary>
    /// After base handling, a lost defense shows the failure advisor; a won defense with no rescued
    /// survivors shows the no-survivors advisor instead. Whenever stats exist, the volatile rescue
    /// counters are then zeroed.
    /// </summary>
    protected override void OnDefenseFailed()
    {
        base.OnDefenseFailed();
        if ((mDefenseStats != null) && (mDefenseStats.DefenseWon == false))
        {
            mUiNavigator.ShowPopupAdvisor(string.Empty, LocalizationUtil.LocPrint(("TXT_DEFENSE_FAILED_MESSAGE")), 1, null, false, 0, true);  // just a generic situation, so display a scout. 
        }
        else if ((mDefenseStats != null) && (mDefenseStats.NumRescuedSurvivors == 0))
        {
            mUiNavigator.ShowPopupAdvisor(string.Empty, LocalizationUtil.LocPrint(("TXT_DEFENSE_NO_SURVIVORS_MESSAGE")), 1, null, false, 0, true);  // Telling user why they didn't get any survivors.
        }

        if (mDefenseStats != null)
        {
            ScriptManager scriptManager = mWorld.ScriptManager;
            scriptManager.SetVolatileScriptVariable("CiviliansRescued", 0);
            scriptManager.SetVolatileScriptVariable("AmmoGuysRescued", 0);
            scriptManager.SetVolatileScriptVariable("SteelGuysRescued", 0);
            scriptManager.SetVolatileScriptVariable("FuelGuysRescued", 0);
        }
    }
    
    /// <summary>
    /// The pause and dispatch handlers attached here are detached in UnsubscribeAll, and raid
    /// navigation in OnDeactivated. The overlay stays up until the lock reply arrives;
    /// OnEditLockDenied hides it.
    /// </summary>
    protected override void OnActivated()
    {
        base.OnActivated();
        
        this.PauseManager.ApplicationPaused += PauseManager_ApplicationPaused;
        
        ActiveMission.MissionDispatchRequested += ActiveMission_MissionDispatchRequested;

        mTransitionOverlay.Show(this, false);
        RequestEditLock();
        
        mUiEventProxy.NavigateToRaidModeRequested += TransitionToRaidMode;

        BuildingInputs.SetActive(true);

        // If no object named "SelectBuilding" exists, the field keeps whatever value it held
        // before.
        GameObject obj = GameObject.Find("SelectBuilding");
        if (obj)
            mSelectBuilding = obj.GetComponent<SelectBuilding>();
            
        // Debug items are keyed by category and label, and OnDeactivated removes them by the same
        // pair, so a label changed here must also change there.
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Kill Zombie", DEBUG_KillZombie);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Kill Survivors", DEBUG_KillSurvivors);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Refill Stamina", DEBUG_RefillStamina);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Deplete Stamina", DEBUG_DepleteStamina);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Boost Stamina", DEBUG_BoostStamina);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Start Replay", TransitionToMissionReplayMode);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Ignite Survivors", DEBUG_IgniteSurvivors);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Ignite Zombies", DEBUG_IgniteZombies);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Ignite Buildings", DEBUG_IgniteBuildings);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Ignite Hero", DEBUG_IgniteHero);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Add Sniper", DEBUG_AddSniperUnit);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Rename Account", DEBUG_RenameAccount);
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Unstack Bunker Gun", DEBUG_UnstackBunkerGun);

        mWorld.DebugMenu.RegisterDebugMenuItem("Raid", "Override Raid Opponent", DEBUG_OverrideRaidOpponent);
        mWorld.DebugMenu.RegisterDebugMenuItem("Raid", "Complete all training", DEBUG_CompleteAllTraining);
        mWorld.DebugMenu.RegisterDebugMenuItem("Raid", "Clear army", DEBUG_ClearArmy);
        mWorld.DebugMenu.RegisterDebugMenuItem("Raid", "Complete Research", DEBUG_CompleteResearch);
        mWorld.DebugMenu.RegisterDebugMenuItem("Raid", "Start Replay", TransitionToRaidReplayMode);

        mWorld.DebugMenu.RegisterDebugMenuItem("Testbed", "Enter Testbed", DEBUG_GoToTestbedMode);
        
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Big Mortar", DEBUG_GrantPowerupBig);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Fire", DEBUG_GrantPowerupFire);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Cure", DEBUG_GrantPowerupCure);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Heal", DEBUG_GrantPowerupHeal);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", NAME_DISCO, DEBUG_GrantPowerupDisco);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Crate Drop", DEBUG_GrantPowerupCrate);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Oil Slick", DEBUG_GrantPowerupOil);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Shock", DEBUG_GrantPowerupShock);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Bounce", DEBUG_GrantPowerupBounce);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Cow Drop", DEBUG_GrantPowerupCow);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Water Balloon", DEBUG_GrantPowerupWaterBalloon);
        mWorld.DebugMenu.RegisterDebugMenuItem("Powerup", "Clear", DEBUG_ClearPowerups);
    }

    /// <summary>
    /// A call while a reply is pending does nothing. Clearing mEditLockCanceled here means a later
    /// resume retries only after a new cancellation.
    /// </summary>
    private void RequestEditLock()
    {
        if (mIsWaitingForEditLockResponse == false)
        {
            mEditLockCanceled = false;
            mIsWaitingForEditLockResponse = true;
            EternalRequestGetEditLock editLockRequest = new EternalRequestGetEditLock();
            editLockRequest.RequestSucceeded += OnEditLockAcquired;
            editLockRequest.RequestFailed += OnEditLockDenied;
            editLockRequest.RequestCanceled += OnEditLockCanceled;
            ServerRequestManager.Instance.Enqueue(editLockRequest);
        }
    }

    /// <summary>
    /// Each request gets fresh handlers, so these are detached first. Success needs the payload to
    /// deserialize into the Build entity group; only then are the wait flags cleared, the
    /// under-attack screen hidden and BuildModeActivated raised. A payload that fails to
    /// deserialize is handled as a denial.
    /// </summary>
    private void OnEditLockAcquired(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.RequestSucceeded -= OnEditLockAcquired;
        sender.RequestFailed -= OnEditLockDenied;
        sender.RequestCanceled -= OnEditLockCanceled;

        // The overlay is shown again when this reply ends a wait, since the denial handler hid it.
        if (mIsWaitingForEditLock)
            mTransitionOverlay.Show(this, false);

        if (ServerSync.DeserializeGameData(e.ResponsePayload, EntityGroup.Build) == true)
        {
            mIsWaitingForEditLock = false;
            mIsWaitingForEditLockResponse = false;

            mUiNavigator.HideUnderAttackScreen();

            OnBuildModeActivated();
            if (mObjectiveHud != null)
            {
                mObjectiveHud.gameObject.SetActive(true);
            }
        }
        else
        {
            OnEditLockDenied(sender, e);
        }
    }

    private void OnEditLockDenied(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.RequestSucceeded -= OnEditLockAcquired;
        sender.RequestFailed -= OnEditLockDenied;
        sender.RequestCanceled -= OnEditLockCanceled;
        
        // Want to hide the overlay no matter what.
        mTransitionOverlay.Hide(this);
        mStartScreenCover.SetActive(false);
        
        // A 403 puts the mode into the waiting state with a countdown; any other code is handed to
        // ServerSync.OnServerError.
        if (e.HttpCode == 403)
        {
            // Need to check for null here... possible to get here when entering DEBUG_Pause.
            if (mUiNavigator != null)
            {
                // Built but not passed to anything below.
                string errorHeader = e.HttpCode.ToString() + " " + e.ErrorMessage;
                
                // Only show the UI if this is the first time we encounter the locked state.
                if (mIsWaitingForEditLock == false)
                {
                    // The "lockEnd" value is converted through ServerClock into seconds remaining;
                    // an unlock due 95 s from now sets the timer to 95. The timer can start
                    // negative if that time has already passed.
                    Dictionary<string, object> responseDict = Json.Deserialize(e.ResponsePayload) as Dictionary<string, object>;
                    
                    if (responseDict != null && responseDict.ContainsKey("lockEnd"))
                    {
                        DateTime unlockTime = ServerClock.ToDateTime((long)responseDict["lockEnd"]);
                        mEditLockWaitTimer = (float)(unlockTime - ServerClock.Now).TotalSeconds;
                    }
                    else
                    {
                        // If we can't get the timer from the response, just default to the raid times.
                        float raidTime = TuningVariables.Instance().GetVariableAsFloat("Raid Time", 180.0f);
                        float previewTime = TuningVariables.Instance().GetVariableAsFloat("Raid Preview Time", 30.0f);
                        // With the defaults this is 180 + 30 = 210 seconds.
                        mEditLockWaitTimer = raidTime + previewTime;
                    }

                    mUiNavigator.ShowUnderAttackScreen(mEditLockWaitTimer);
                }
                
                // Later 403s skip the UI and only refresh the last-check time, which
                // UpdateInitializingState uses to space retries.
                mIsWaitingForEditLock = true;
                mLastEditLockCheckTime = ServerClock.Now;
            }
        }
        else
        {
            if (mUiNavigator != null) 
            {
                mWorld.ServerSync.OnServerError(e.HttpCode, e.ErrorMessage);
            }
        }

        // Cleared on every denial path so the next retry can be sent.
        mIsWaitingForEditLockResponse = false;
    }

    /// <summary>
    /// The flag lets PauseManager_ApplicationPaused retry on resume, and clearing the waiting flag
    /// stops the retry loop in UpdateInitializingState.
    /// </summary>
    private void OnEditLockCanceled(ServerRequest sender)
    {
        sender.RequestSucceeded -= OnEditLockAcquired;
        sender.RequestFailed -= OnEditLockDenied;
        sender.RequestCanceled -= OnEditLockCanceled;

        mEditLockCanceled = true;
        mIsWaitingForEditLock = false;
        mIsWaitingForEditLockResponse = false;
    }
    
    /// <summary>
    /// Turns off ambient zombies, raises BuildModeDeactivated and detaches raid navigation before
    /// removing the debug items.
    /// </summary>
    protected override void OnDeactivated()
    {
        base.OnDeactivated();
        AmbientZombieGenerator.gameObject.SetActive(false);
        OnBuildModeDeactivated();

        mUiEventProxy.NavigateToRaidModeRequested -= TransitionToRaidMode;

        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Kill Zombie");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Kill Survivors");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Refill Stamina");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Deplete Stamina");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Ignite Survivors");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Ignite Zombies");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Ignite Hero");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Add Sniper");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Start Replay");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Rename Account");
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Unstack Bunker Gun");

        mWorld.DebugMenu.UnregisterDebugMenuItem("Raid", "Complete all training");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Raid", "Clear army");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Raid", "Complete Research");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Raid", "Start Replay");

        mWorld.DebugMenu.UnregisterDebugMenuItem("Testbed", "Enter Testbed");
        
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Big Mortar");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Fire");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Cure");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Heal");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", NAME_DISCO);
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Crate Drop");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Oil Slick");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Shock");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Bounce");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Cow Drop");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Water Balloon");
        mWorld.DebugMenu.UnregisterDebugMenuItem("Powerup", "Clear");
    }
    
    private void DEBUG_KillZombie(DebugMenuButtonInfo buttonInfo)
    {
        // Kills every horde unit directly, without transactions.
        foreach(UnitBase unit in Horde.Units)
        {
            unit.EntityState.Kill(new EffectSource());
        }
    }
    
    private void DEBUG_KillSurvivors(DebugMenuButtonInfo buttonInfo)
    {
        // Iterates over a copy, so the loop does not depend on whether Kill changes
        // AttackerTroops.Units.
        List<UnitBase> survivors = new List<UnitBase>(AttackerTroops.Units.Count);
        
        foreach(UnitBase unit in AttackerTroops.Units)
        {
            survivors.Add(unit);
        }
        
        foreach(UnitBase unit in survivors)
        {
            unit.EntityState.Kill(new EffectSource());
        }
    }
    
    private void DEBUG_IgniteSurvivors(DebugMenuButtonInfo buttonInfo)
    {
        EffectSource effectSource = new EffectSource();
        
        foreach(UnitBase unit in AttackerTroops.Units)
        {
            EntityEffectGroup.CreateIgnitedHumanEffectGroup("debug", unit.EntityState.EntityEffectManager, effectSource);
        }
        
        // Townsfolk are ignited only when they are active and not hidden.
        foreach(UnitBase unit in mWorld.Townsfolk.Units)
        {
            if (unit.EntityState.Active && !unit.Hidden)
            {
                EntityEffectGroup.CreateIgnitedHumanEffectGroup("debug", unit.EntityState.EntityEffectManager, effectSource);
            }
        }
    }
    
    private void DEBUG_IgniteZombies(DebugMenuButtonInfo buttonInfo)
    {
        foreach(UnitBase unit in Horde.Units)
        {
            EntityEffectGroup.CreateIgnitedZombieEffectGroup("debug", unit.EntityState.EntityEffectManager, new EffectSource());
        }
    }
    
    private void DEBUG_IgniteBuildings(DebugMenuButtonInfo buttonInfo)
    {
        float buildingFireDPS = TuningVariables.Instance().GetVariableAsFloat("Fire DPS Building", 0.0f);
        // The filter takes all types plus a mask of walls, bunker, gate and roads; the -1 duration
        // is passed through as given.
        foreach(BuildingBase building in mWorld.BuildingList.FilterBuildings(EntityType.All, EntityType.Wall | EntityType.Bunker | EntityType.Gate | EntityType.MainRoad | EntityType.SecondaryRoad))
        {
            if (building.StackBase == null)    // Don't ignite links in stacks individually
                building.EntityState.EntityEffectManager.ApplyOrRefreshIgnitedEffect(EntityEffectBase.SOURCE_ID_FIRE, new EffectSource(), buildingFireDPS, -1.0f);
        }
    }
    
    private void DEBUG_IgniteHero(DebugMenuButtonInfo buttonInfo)
    {
        float humanFireDPS = TuningVariables.Instance().GetVariableAsFloat("Fire DPS Human", 0.0f);
        if (null != mWorld.LocalHero)
        {
            mWorld.LocalHero.EntityState.EntityEffectManager.ApplyOrRefreshIgnitedEffect(EntityEffectBase.SOURCE_ID_FIRE, new EffectSource(), humanFireDPS, -1.0f);
        }
    }
    
    private void DEBUG_AddSniperUnit(DebugMenuButtonInfo buttonInfo)
    {
        List<BuildingBase> preferred;
        List<BuildingBase> nonPreferred;
        mWorld.BuildingList.FindAvailableSniperBuildings(out preferred, out nonPreferred);
        // The sniper is created at the bunker's level, and its chair timer is switched on only
        // when a building was found.
        SniperChair chair = CreateSniperOnRandomBuilding(mWorld.Bunker.Level, preferred, nonPreferred) as SniperChair;

        if (chair != null)
            chair.TimerEnabled = true;
    }
    
    private void DEBUG_RefillStamina(DebugMenuButtonInfo buttonInfo)
    {
        // Fills stamina to the maximum, queues a transaction with the "Hero XP Refill Cost", then
        // deducts the same cost from premium currency locally.
        mWorld.LocalHero.Stats.FractionalStamina = mWorld.LocalHero.Stats.MaxStamina;
        Transaction refillTransaction = TransactionFactory.CreateHeroStaminaRefilledTransaction(mWorld.LocalHero.Stats.Stamina, TuningVariables.Instance().GetVariableAsInt("Hero XP Refill Cost", 0));
        mWorld.ServerSync.EnqueueTransaction(refillTransaction);
        mWorld.ResourceManager.PremiumCurrencyBalance -= TuningVariables.Instance().GetVariableAsInt("Hero XP Refill Cost", 0);
    }
    
    private void DEBUG_DepleteStamina(DebugMenuButtonInfo buttonInfo)
    {
        // Sets stamina to zero and reuses the refill transaction with zero cost to sync the new
        // value.
        mWorld.LocalHero.Stats.FractionalStamina = 0f;
        Transaction refillTransaction = TransactionFactory.CreateHeroStaminaRefilledTransaction(mWorld.LocalHero.Stats.Stamina, 0);
        mWorld.ServerSync.EnqueueTransaction(refillTransaction);
    }

    private void DEBUG_BoostStamina(DebugMenuButtonInfo buttonInfo)
    {
        mWorld.LocalHero.Stats.Boost();
    }
    
    /// <summary>
    /// Enrages the living zombie nearest the hero by squared cell distance, centres the enragement
    /// cone on it, and switches to push gameplay; with no living zombie nothing changes.
    /// </summary>
    private void DEBUG_PushGameplay(DebugMenuButtonInfo buttonInfo)
    {
        // Find the closest zombie
        float closestDistance = float.MaxValue;
        UnitBase closestZombie = null;
        foreach(UnitBase zombie in Horde.Units)
        {
            float distance = (mWorld.LocalHero.EntityState.CurrentCell - zombie.EntityState.CurrentCell).sqrMagnitude;
            if((zombie.EntityState.IsAlive == true) && (distance < closestDistance))
            {
                closestZombie = zombie;
                closestDistance = distance;
            }
        }
        
        if(closestZombie != null) 
        {
            closestZombie.EntityState.Enrage();

            // Record info to canter the enragement theta around later
            mEnragementOrigin = closestZombie.EntityState.CenterCell - mWorld.GetCenterCell();
            mEnragementOriginMagnitude = mEnragementOrigin.magnitude;

            State = BuildState.PushGameplay;
        }
    }

    private void DEBUG_OverrideRaidOpponent(DebugMenuButtonInfo buttonInfo)
    {
        // Works only in debug builds.
        if (Debug.isDebugBuild)
        {
            DebugMenu.Instance.DebugUi.DEBUG_RaidOverrideOpponent.GetComponent<DebugOverrideRaidOpponent>().Show();
        }
    }

    private void DEBUG_CompleteAllTraining(DebugMenuButtonInfo buttonInfo)
    {
        List<BuildingBase> barracks = mWorld.BuildingList.FilterBuildings(EntityType.Graveyard);
        foreach (BuildingBase building in barracks)
        {
            Barracks barrack = building as Barracks;
            if (null != barrack)
            {
                // just set the time into the past to force time to start on the next update
                barrack.CurrentUnitStartTime = DateTime.MinValue;
            }
        }
    }

    private void DEBUG_ClearArmy(DebugMenuButtonInfo buttonInfo)
    {
        // Only in Building: replaces the reserves with an empty manifest and syncs it through a
        // debug transaction.
        if (State == BuildState.Building)
        {
            mWorld.AttackerReserves = new ArmyManifest();
         
            Transaction debugTransaction = TransactionFactory.DEBUG_CreateArmyUpdatedTransaction();
            mWorld.ServerSync.EnqueueTransaction(debugTransaction);
        }
    }
    
    private void DEBUG_CompleteResearch(DebugMenuButtonInfo buttonInfo)
    {
        // Only in Building, and only when a research lab exists.
        if (State == BuildState.Building)
        {
            ResearchBuilding building = mWorld.BuildingList.FindResearchLab();
            if (null != building)
            {
                building.CompleteResearch(false);
            }
        }
    }

    private void DEBUG_RenameAccount(DebugMenuButtonInfo buttonInfo)
    {
        if (mUiNavigator != null)
        {
            mUiNavigator.ShowNameYourselfScreen();
        }
    }

    private void DEBUG_UnstackBunkerGun(DebugMenuButtonInfo buttonInfo)
    {
        // Acts only when something is stacked on the bunker.
        if (mWorld.Bunker.StackTop != null)
        {
            mWorld.Bunker.Unstack();
        }
    }
    
    private void DEBUG_GoToTestbedMode(DebugMenuButtonInfo buttonInfo)
    {
        CurrentGameMode.TransitionToMode(GameModeType.Testbed);
    }
    
    public void DEBUG_TransitionToEditorMode()
    {
        CurrentGameMode.TransitionToMode(GameModeType.Editor);
    }
    
    /// <summary>
    /// Each powerup grant looks up a powerup by name and grants it at the origin; some lookup names
    /// differ from the menu labels, such as "Water" for Water Balloon.
    /// </summary>
    public void DEBUG_GrantPowerupBig(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Big"), Vector3.zero, true);
    }

    public void DEBUG_GrantPowerupFire(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Fire"), Vector3.zero, true);
    }

    public void DEBUG_GrantPowerupCure(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Cure"), Vector3.zero, true);
    }
    
    public void DEBUG_GrantPowerupHeal(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Heal"), Vector3.zero, true);
    }

    public void DEBUG_GrantPowerupDisco(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName(NAME_DISCO), Vector3.zero, true);
    }

    public void DEBUG_GrantPowerupCrate(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Crate"), Vector3.zero, true);
    }
    
    public void DEBUG_GrantPowerupOil(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Oil"), Vector3.zero, true);
    }

    public void DEBUG_GrantPowerupShock(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Shock"), Vector3.zero, true);
    }
    
    public void DEBUG_GrantPowerupBounce(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Bounce"), Vector3.zero, true);
    }

    public void DEBUG_GrantPowerupCow(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Cow"), Vector3.zero, true);
    }
    
    public void DEBUG_GrantPowerupWaterBalloon(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.GrantPowerup(PowerupModel.Instance().DEBUG_GetPowerupByName("Water"), Vector3.zero, true);
    }
    
    public void DEBUG_ClearPowerups(DebugMenuButtonInfo buttonInfo)
    {
        mPowerupManager.RemoveAllPowerups();
    }

    /// <summary>
    /// Detaches the pause, dispatch, completion and ambush handlers on top of the base unsubscribe.
    /// </summary>
    protected override void UnsubscribeAll()
    {
        base.UnsubscribeAll();

        this.PauseManager.ApplicationPaused -= PauseManager_ApplicationPaused;
        ActiveMission.MissionDispatchRequested -= ActiveMission_MissionDispatchRequested;
        ActiveMission.MissionCompleted -= ActiveMission_MissionCompleted;
        ActiveMission.AmbushZombieGenerated -= ActiveMission_AmbushZombieGenerated;
    }

    /// <summary>
    /// Clears the selection, stops ambient zombies and unsubscribes, then flushes queued
    /// transactions so they are sent before the mode changes; the objective HUD is hidden last.
    /// </summary>
    public override void BeforeTransition()
    {
        base.BeforeTransition();

        mSelectBuilding.ClearSelection();
        AmbientZombieGenerator.gameObject.SetActive(false);
        UnsubscribeAll();
        mWorld.ServerSync.Flush();

        if (mObjectiveHud != null)
        {
            mObjectiveHud.gameObject.SetActive(false);
        }
    }
    #endregion

    #region World Message Events
    protected override void World_WorldLoaded(object sender, WorldLoadedEventArgs e)
    {
        // Completion for an unfinished mission is queued as cancelled with no replay before the
        // base load handler runs.
        if (e.ActiveMission != null)
        {
            // If the mission is in progress re-init it so it will complete now... but don't re-apply rewards that were
            // stored as a part of the mission in the past.
            ActiveMission.DeserializeMissionOnWorldLoaded(e.ActiveMission);
            SendMissionCompleteTransactions(string.Empty, false, true);
        }

        base.World_WorldLoaded(sender, e);
        // The setter runs SetupBuildingState only when the state actually changes, so the explicit
        // SetupBuildingState call below still runs when the state was already Building.
        State = BuildState.Building;
        
        EnsureArmyLevelsUpToDate();

        if (mWorld.EntityPause)
            mWorld.Unpause();

        AmbientZombieGenerator.gameObject.SetActive(true);
        SetupBuildingState();

        // Tells the inbox whether the player came back from raid mode, then clears the flag that
        // TransitionToRaidMode sets.
        mUiInboxLoader.OnEnteredBuildMode(mWasInRaidMode);
        mWasInRaidMode = false;
        
        if (mHeroHud != null)
        {
            mHeroHud.gameObject.SetActive(true);
        }

        // Checked once per instance; the flag is set even when the user is not authenticated, so
        // there is no later retry.
        if (!mAchievementCheckComplete)
        {
            if (GameServicesManager<SundownGameServicesManager>.Instance.IsAuthenticated())
                GameServicesManager<SundownGameServicesManager>.Instance.UnlockTownHallAchievementsUpTo(World.Instance.Bunker.Level);

            mAchievementCheckComplete = true;
        }
    }

    /// <summary>
    /// The available sniper buildings are looked up once, so several snipers rescued together draw
    /// from shrinking lists and get different buildings. Each rescued unit queues a rescue
    /// transaction and raises UnitRescued, and units named "Sniper" get a nest at their own level.
    /// </summary>
    protected override void HandleRescuedUnits(List<EntityDefinition> units)
    {
        base.HandleRescuedUnits(units);
        
        List<BuildingBase> preferred;
        List<BuildingBase> nonPreferred;
        mWorld.BuildingList.FindAvailableSniperBuildings(out preferred, out nonPreferred);
        foreach (EntityDefinition def in mDefenseStats.RescuedUnits)
        {
            Transaction rescuedTransaction = TransactionFactory.CreateSurvivorRescuedTransaction(def);
            mWorld.ServerSync.EnqueueTransaction(rescuedTransaction);
            
            OnUnitRescued(def);

            if (def.Name.CompareTo("Sniper") == 0)
            {
                CreateSniperOnRandomBuilding(def.Level, preferred, nonPreferred);
            }
        }
    }

    /// <summary>
    /// Picks a random building from the preferred list, falling back to the non-preferred list, and
    /// removes it from the caller's list so later calls with the same lists never reuse it. Returns
    /// null when both lists are empty.
    /// </summary>
    protected virtual BuildingBase CreateSniperOnRandomBuilding(int level, List<BuildingBase> preferredSniperBuildings, List<BuildingBase> nonPreferredSniperBuildings)
    {
        BuildingBase building = null;
        if (preferredSniperBuildings.Count > 0)
        {
            int index = mWorld.AIEngine.RandomRange(0, preferredSniperBuildings.Count);
            building = preferredSniperBuildings[index];
            preferredSniperBuildings.RemoveAt(index);
        }
        else if (nonPreferredSniperBuildings.Count > 0)
        {
            int index = mWorld.AIEngine.RandomRange(0, nonPreferredSniperBuildings.Count);
            building = nonPreferredSniperBuildings[index];
            nonPreferredSniperBuildings.RemoveAt(index);
        }
        
        BuildingBase sniperNest = null;
        if (building != null)
        {
            // The nest is placed on the chosen building's cell and shares the scene's building
            // selection.
            sniperNest = mBuildingFactory.CreateCompletedBuilding("SniperChair", level, building.EntityState.CurrentCell, EntityGroup.Build);
            sniperNest.SelectBuilding = mSelectBuilding;
            // The expiry is now plus the floored duration in seconds; for example, 2 hours gives
            // 7200 seconds.
            sniperNest.EntityState.ActionEndTime = ServerClock.Now + new TimeSpan(0, 0, Mathf.FloorToInt(TuningVariables.Instance().GetVariableAsFloat("Default Sniper Duration", 1.0f) * SECONDS_IN_HOUR));
            mWorld.BuildingList.AddBuilding(sniperNest);
            
            // The construct transaction carries the cell rounded to whole coordinates and the
            // expiry as a server timestamp.
            Transaction transaction = TransactionFactory.CreateBuildingConstructTransaction(sniperNest.ID, sniperNest, 
                                                                                            Mathf.RoundToInt(sniperNest.EntityState.CurrentCell.x), Mathf.RoundToInt(sniperNest.EntityState.CurrentCell.y), 
                                                                                            false, ServerClock.ToTimestamp(sniperNest.EntityState.ActionEndTime));
                                                                                                World.GetInstance().ServerSync.EnqueueTransaction(transaction); 
        }
        return sniperNest;
    }

    protected override void OnGateOpened(Gate sender, System.EventArgs e)
    {
        // Captured before the base call so the start logic runs only on a change from no open gate
        // to an open gate; during defense the replay records every gate opening.
        Gate prevOpenGate = mOpenGate;
        base.OnGateOpened(sender, e);

        if (mState == BuildState.Defending)
            mWorld.MissionReplay.RecordGateOpened(sender.Direction);

        if ((null == prevOpenGate) && (null != mOpenGate))
        {
            if (mState == BuildState.Defending)
            {
                // The mission-started transaction is queued only when the opened gate faces the
                // mission's direction.
                if (sender.Direction == ActiveMission.Direction)
                {
                    // This should be the primary Gate
                    Transaction missionStartedTransaction = TransactionFactory.CreateMissionStartedTransaction();
                    mWorld.ServerSync.EnqueueTransaction(missionStartedTransaction);
                }
            }
            else if (mState == BuildState.Building)
            {
                // A nonzero "TutorialGateOpenEvent" skips both the push fight and the telemetry
                // event.
                if (mWorld.ScriptManager.GetScriptVariable("TutorialGateOpenEvent") == 0)
                {
                    if (Horde.GetLivingUnitCount() > 0)
                    {
                        // The cone size is read in degrees; the 45 degree default becomes about
                        // 0.785 radians.
                        mMaxEnragementTheta = Mathf.Deg2Rad * TuningVariables.Instance().GetVariableAsFloat("Pull Enragement Cone Size", 45.0f);

                        // Record info to canter the enragement theta around later
                        mEnragementOrigin = mOpenGate.EntityState.CenterCell - mWorld.GetCenterCell();
                        mEnragementOriginMagnitude = mEnragementOrigin.magnitude;

                        State = BuildState.PushGameplay;
                    }
                    else
                    {
                        // If the gate is open but there are no zombies out then close the gate and show
                        // a notification for the player
                        mOpenGate.CloseGate();
                        // Cleared here because the gate closed, so IsGateOpen reads false again.
                        mOpenGate = null;

                        mNonInteractiveMessaging.ShowMessage(Localization.Get("TXT_ALERT_NO_ZOMBIES"), UiNonInteractiveMessaging.MessageType.Alert);
                    }

                    Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateGateOpenedEvent());
                }
            }
        }
    }

    /// <summary>
    /// Entered through the State setter. After base gameplay setup, the hero moves into the Defend
    /// group, the push flag is set so cleanup counts kills, and the hero's immortal-defeat event is
    /// hooked before defense music starts.
    /// </summary>
    private void SetupPushGameplayState()
    {
        SetupGameplayState();

        Hero hero = mWorld.LocalHero;
        hero.ChangeEntityGroup(EntityGroup.Defend);

        mWasPushGameplay = true;

        mWorld.LocalHero.EntityState.ImmortalEntityDefeated += Hero_ImmortalEntityDefeated;

        SundownAudioManager.Instance.SetMusicState(SundownAudioManager.MusicState.Defense_Main);
    }
    
    /// <summary>
    /// The tombstone clearer's effects are cleared and it is disabled before base setup; the
    /// settings screen and hero HUD are hidden until SetupBuildingState shows them again.
    /// </summary>
    protected override void SetupGameplayState()
    {
        TombstoneClearer.ClearClearableVFX();
        TombstoneClearer.gameObject.SetActive(false);

        base.SetupGameplayState();
        mSelectBuilding.ClearSelection();
        
        if (mSettings != null)
        {
            mSettings.gameObject.SetActive(false);
        }

        if (mHeroHud != null)
        {
            mHeroHud.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Entered through the State setter and from World_WorldLoaded. Undoes gameplay setup and moves
    /// townsfolk, builders, defenders, the hero and buildings back into the Build group, then
    /// restores HUDs, floating icons, scripts and music.
    /// </summary>
    private void SetupBuildingState()
    {
        CleanupGameplayState();
        mWorld.NavigationGrid.RequestRefresh();
        // Flushes once cleanup and the navigation refresh request are done, before the HUD is
        // rebuilt.
        ServerSync.Flush();
        mBuildHud.SetupBuildingState();
        
        mTownsfolkManager.CurrentEntityGroup = EntityGroup.Build;
        SetBuildersEntityGroup(EntityGroup.Build);

        foreach (UnitBase unit in mWorld.DefenderTroops.Units)
        {
            unit.ChangeEntityGroup(EntityGroup.Build);
            // Reactivated in case they died during the mission.
            unit.SetActive(true);  // in case they died during the mission
            
            // Remove any ignited effects from survivors
            unit.EntityState.EntityEffectManager.ClearAllIgnitedEffects(EffectRemovalSourceType.Default);
        }

        TombstoneClearer.gameObject.SetActive(true);

        Hero hero = mWorld.LocalHero;
        if (hero != null)
        {
            hero.ChangeEntityGroup(EntityGroup.Build);
            hero.ShowStamina();
        }
        
        Hero raidHero = mWorld.LocalRaidHero;
        if (raidHero != null)
        {
            raidHero.HideBars();
        }

        foreach (BuildingBase building in mWorld.BuildingList.Buildings)
        {
            building.ChangeEntityGroup(EntityGroup.Build);
            
            // Every building is set aggressive toward the horde again.
            building.TeamsAggressiveAgainst = EntityTeam.Horde;
            
            // Buildings with a nonzero primary load cost get a SpentTrapAnimator, added only once
            // and reused on later calls.
            if(building.EntityDefinition.LoadCost.PrimaryResourceCount > 0)
            {
                SpentTrapAnimator trapAnimator = building.gameObject.GetComponent<SpentTrapAnimator>();
                if(trapAnimator == null)
                {
                    trapAnimator = building.gameObject.AddComponent<SpentTrapAnimator>();
                    trapAnimator.Initialize(building);
                }
                
                // Set up the trap animator with select building
                trapAnimator.SetSelectBuilding(mSelectBuilding);
                trapAnimator.enabled = true;
            }

            if (building.IsOfType(EntityType.Wall))
            {
                Wall wall = building as Wall;
                if (wall.IsCorner)
                {
                    wall.FloatingIconsEnabled = true;
                }
            }
        }

        if (mSettings != null)
        {
            mSettings.gameObject.SetActive(true);
        }

        if (mHeroHud != null)
        {
            mHeroHud.gameObject.SetActive(true);
        }
        
        // Destroy any ambient zombies over the cap and reset the generator
        if(mDefenseStats != null)
        {
            // Runs only after a defense (stats present) and trims from the end while the count
            // minus those handled exceeds MaxZombies: 12 zombies with a cap of 8 sends indices 11
            // down to 8 out of town, each reported destroyed with its current-cell quadrant. The
            // stats are dropped afterward.
            for (int i=0; ((Horde.Units.Count - i) > this.AmbientZombieGenerator.MaxZombies); ++i)
            {
                UnitBase zombie = Horde.Units[Horde.Units.Count - (i + 1)];
                
                zombie.EntityState.ChangeAgent(StrategyAgent.STRATEGY_LEAVETOWN);
                
                Transaction zombieTransaction = TransactionFactory.CreateZombieDestroyedTransaction(zombie.EntityDefinition, mWorld.GetQuadrant(zombie.EntityState.CurrentCell));
                mWorld.ServerSync.EnqueueTransaction(zombieTransaction);
            }

            mDefenseStats = null;
        }

        // Hide range indicators
        SetBuildingRangeIndicatorsEnabled(false);

        // Set up ice cream truck state
        List<BuildingBase> iceCreamTrucks = mWorld.BuildingList.FindBuildingsWithName("Ice Cream");
        // The name lookups assume every building with that name is of the matching class, since
        // each result is cast and used directly.
        foreach (BuildingBase building in iceCreamTrucks)
        {
            (building as IceCreamBuilding).SetupForBuildMode();
        }

        // Set up steamroller state
        List<BuildingBase> steamrollers = mWorld.BuildingList.FindBuildingsWithName("Garage");
        foreach (BuildingBase building in steamrollers)
        {
            (building as SteamrollerBuilding).SetupForBuildMode();
        }

        SpellManager.InitializeForBuild();

        // Set up the floating icons for training buildings so they show up, since they never leave build mode
        List<BuildingBase> trainingBuildings = mWorld.BuildingList.FindBuildingsWithName("Graveyard");
        foreach (BuildingBase building in trainingBuildings)
        {
            (building as Barracks).FloatingIconsEnabled = true;
        }

        // Set up the floating icons for research buildings so they show up, since they never leave build mode
        List<BuildingBase> researchBuildings = mWorld.BuildingList.FindBuildingsWithName("Pharmacy");
        foreach (BuildingBase building in researchBuildings)
        {
            (building as ResearchBuilding).FloatingIconsEnabled = true;
        }

        // Set up the floating icons for army camp buildings so they show up, since they never leave build mode
        List<BuildingBase> armyCampBuildings = mWorld.BuildingList.FindBuildingsWithName("Motel");
        foreach (BuildingBase building in armyCampBuildings)
        {
            (building as ArmyCamp).FloatingIconsEnabled = true;
        }

        mNonInteractiveMessaging.ClearAllMessages();

        mFloatingIconManager.EnableAllIcons();

        mWorld.ScriptManager.SetupBuildState();

        SundownAudioManager.Instance.SetMusicState(SundownAudioManager.MusicState.Build);
    }

    /// <summary>
    /// Copies every UnitLevels entry into the attacker reserves; UnitLevels must be assigned before
    /// this runs.
    /// </summary>
    private void EnsureArmyLevelsUpToDate()
    {
        // Make sure all units of all levels are all on the current army level
        foreach (KeyValuePair<string, int> entry in UnitLevels)
        {
            mWorld.AttackerReserves.SetLevel(entry.Key, entry.Value);
        }
    }

    /// <summary>
    /// mWasInRaidMode is set even when the transition is refused. The transition needs more than
    /// one defender, and the flush and level sync come before it.
    /// </summary>
    private void TransitionToRaidMode()
    {
        mWasInRaidMode = true;
        
        if (mWorld.DefenderTroops.Units.Count > 1)  // we have more than just the hero
        {
            mWorld.ServerSync.Flush();
            EnsureArmyLevelsUpToDate();
            CurrentGameMode.TransitionToMode(GameModeType.Raid);
        }
        else if(mNonInteractiveMessaging != null)
        {
            mNonInteractiveMessaging.ShowMessage("You need an army to go raiding.", UiNonInteractiveMessaging.MessageType.Alert);
        }
    }

    private void TransitionToMissionReplayMode(DebugMenuButtonInfo buttonInfo)
    {
        // flush the server before starting the replay so that changes to the army show up correctly.
        mWorld.ServerSync.Flush();
        CurrentGameMode.TransitionToMode(GameModeType.MissionReplay);
    }

    private void TransitionToRaidReplayMode(DebugMenuButtonInfo buttonInfo)
    {
        // flush the server before starting the replay so that changes to the army show up correctly.
        mWorld.ServerSync.Flush();
        CurrentGameMode.TransitionToMode(GameModeType.RaidReplay);
    }

    /// <summary>
    /// Reloads build mode by transitioning to this same instance, after a flush; called when day
    /// and night flip.
    /// </summary>
    private void TransitionToBuildMode()
    {
        // flush the server so that previous transactions are complete and don't carry over
        mWorld.ServerSync.Flush();
        CurrentGameMode.TransitionToMode(this);
    }

    #endregion

    #region Public Members
    /// <summary>
    /// Setter only; the getter comes from the base class. Setting the current state again is
    /// ignored, so setup runs only on a real change, and an unknown state throws after the inputs
    /// were already switched.
    /// </summary>
    public override BuildState State
    {
        set
        {
            // ignore sets to the same state.
            if (mState != value)
            {
                base.State = value;
                BuildingInputs.SetActive(mState == BuildState.Building);
                DefendingInputs.SetActive(mState != BuildState.Building);

                switch (mState)
                {
                    case BuildState.Initializing:
                    case BuildState.Defending:
                    case BuildState.Overrun:
                    case BuildState.DefenseResults:
                        // no-op
                        break;

                    case BuildState.Building:
                        SetupBuildingState();
                        break;

                    case BuildState.PushGameplay:
                        SetupPushGameplayState();
                        break;

                    default:
                        throw new System.NotImplementedException("Unknown Build Mode State: " + mState.ToString());
                }
            }
        }
    }

    /// <summary>
    /// True while OnGateOpened is tracking an open gate; it is cleared when a gate opens with no
    /// zombies around.
    /// </summary>
    public bool IsGateOpen
    {
        get
        {
            return null != mOpenGate;
        }
    }

    /// <summary>
    /// Each key is passed with its level to AttackerReserves.SetLevel in EnsureArmyLevelsUpToDate.
    /// </summary>
    public Dictionary<string, int> UnitLevels { get; set; }
    #endregion
    
    #region Private Member Variables
    private UIObjectiveHud                mObjectiveHud;
    private UiHeroHud                     mHeroHud;
    private UiSettingsScreen              mSettings;
    private SelectBuilding                mSelectBuilding;
    /// <summary>
    /// Set by a 403 denial and cleared on grant or cancel; while true, UpdateInitializingState
    /// counts down and retries.
    /// </summary>
    private bool                          mIsWaitingForEditLock;
    /// <summary>
    /// True while a lock request is in flight, which stops RequestEditLock from sending another.
    /// </summary>
    private bool                          mIsWaitingForEditLockResponse;
    /// <summary>
    /// Set on cancellation and read on resume; RequestEditLock clears it.
    /// </summary>
    private bool                          mEditLockCanceled;
    /// <summary>
    /// Seconds until the lock is expected to end; it keeps counting below zero after expiry.
    /// </summary>
    private float                         mEditLockWaitTimer;
    /// <summary>
    /// Server time of the last denial, used to space retries.
    /// </summary>
    private DateTime                      mLastEditLockCheckTime;
    private bool                          mWasInRaidMode;
    /// <summary>
    /// Set on entering push gameplay and cleared in CleanupGameplayState; decides whether cleanup
    /// kills count toward ambient regeneration.
    /// </summary>
    private bool                          mWasPushGameplay;
    /// <summary>
    /// Makes the achievement sync in World_WorldLoaded run at most once per instance.
    /// </summary>
    private bool                          mAchievementCheckComplete;
    /// <summary>
    /// Tracks whether the unhappiness slow is on defenders, so it is applied and removed once per
    /// spell.
    /// </summary>
    private bool                          mIsUnhappinessSlowApplied;
    private UiInboxLoader                 mUiInboxLoader;
    private BuildingFactory               mBuildingFactory;
    #endregion
}
