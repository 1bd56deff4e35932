/*
 * Runs the game's text-driven tutorial and advisor scripts and keeps the integer script variables
 * they read and write. Scripts are text assets loaded from Resources, split into named chains,
 * parsed into command lists and turned into ScriptThread queues of components, which Update ticks
 * each frame under the current game mode's control. Variables sit in two dictionaries: volatile
 * ones live only in memory, and persistent ones are serialized and each change is queued to the
 * server as a transaction. The class also owns the script-facing UI: advisor popups, pooled
 * feedback labels, and objective, info and unit indicators. OnActivated must run first: it caches
 * the UI, reads the PlayerPrefs login-skip flags, builds the component map and only then parses
 * scripts, so debug skip flags can stop finished chains from starting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

/// <summary>
/// The scene-assigned handles such as World, BuildMode and BuildingList are set from outside, while
/// the UI properties are filled in OnActivated; script threads and argument objects are handed this
/// instance when they are built.
/// </summary>
public class ScriptManager : ActivatedBehavior
{
    // Script Vars
    private const int MAX_ZOMBIE_INDICATORS = 30;
    private const int MAX_OBJECTIVE_INDICATORS = 20;
    /// <summary>
    /// Sets how many feedback labels are cloned, where the round-robin cursor in GetFeedbackLabel
    /// wraps, and how far its fallback scan goes, so all three always agree.
    /// </summary>
    private const int MAX_SCRIPT_FEEDBACK_LABELS = 3;

    // Scripting System Handles
    public World World = null;
    public BuildMode BuildMode = null;
    public IntroMode IntroMode = null;
    public EditorMode EditorMode = null;
    public BuildingList BuildingList = null;
    public ObjectiveManager ObjectiveManager = null;
    public CurrentGameMode CurrentGameMode = null;

    // Game UI
    public UiBuildHud BuildHud { get; set; }
    public UIObjectiveHud ObjectiveHud { get; set; }
    public UiHeroHud HeroHud { get; set; }
    public UiHeroScreen HeroHubScreen { get; set; }
    public UiNavigator UiNavigator { get; set; }
    public UiTutorialIndicator ScriptIndicator { get; set; }
    public UiMovementIndicator MovementIndicator { get; set; }
    public List<UiTutorialFeedbackLabel> ScriptFeedbackLabels { get; set; }
    /// <summary>
    /// Filled with MAX_ZOMBIE_INDICATORS clones in OnActivated and never added to or removed from
    /// here.
    /// </summary>
    public List<UiUnitIndicator> ZombieIndicators = null;
    /// <summary>
    /// Maps each requesting script component to the pooled indicator it holds; a component can own
    /// only one entry, because GetObjectiveIndicator uses Dictionary.Add.
    /// </summary>
    public Dictionary<ScriptComponent, UiIndicator> ActiveObjectiveIndicators = null;
    public Dictionary<ScriptComponent, UiIndicator> ActiveInfoIndicators = null;
    public UiRescueMissionSelection RescueMission { get; set; }
    public UiPlayNow PlayNow { get; set; }
    public Store Store { get; set; }
    public UiUnitTrainingMenu TrainingHud { get; set; }
    public SpellHud SpellHud { get; set; }
    public GameObject StoreButton { get; set; }
    public GameObject MissionButton { get; set; }
    public DefenseResults DefenseResults { get; set; }

    // Component Implementations
    public ScriptComponentMap ScriptComponentMap { get; set; }

    // Script Collections
    public string DefaultScriptGroup;
    /// <summary>
    /// While this is non-null, Update ticks only this thread; every other primary and manual thread
    /// is paused until it is cleared.
    /// </summary>
    public ScriptThread CurrentScriptMutex { get; set; }
    /// <summary>
    /// Threads built at parse time, keyed by chain name; a chain whose "&lt;name&gt;Complete"
    /// variable was non-zero at parse time never gets an entry.
    /// </summary>
    private Dictionary<string, ScriptThread> mScriptThreads = null;
    /// <summary>
    /// Manual threads currently running; Update drops an entry once its thread reports complete,
    /// which lets RunManualScript start the chain again.
    /// </summary>
    private Dictionary<string, ScriptThread> mManualScriptThreads = null;
    /// <summary>
    /// Parsed command lists for chains in the "Manual" group, kept as templates so RunManualScript
    /// can build fresh threads from them on demand.
    /// </summary>
    private Dictionary<string, ScriptThreadData> mManualScriptThreadData = null;
    /// <summary>
    /// Returns the live dictionary, not a copy; volatile values are never serialized, and
    /// GetScriptVariable checks them before persistent ones.
    /// </summary>
    public Dictionary<string, int> ScriptVolatileVariables
    {
        get { return mScriptVolatileVariables; }
    }
    /// <summary>
    /// Returns the live dictionary; writes made straight into it skip the server transaction that
    /// SetPersistentScriptVariable queues.
    /// </summary>
    public Dictionary<string, int> ScriptPersistentVariables
    {
        get { return mScriptPersistentVariables; }
    }
    private Dictionary<string, int> mScriptVolatileVariables = null;
    private Dictionary<string, int> mScriptPersistentVariables = null;
    private ModeTransitionOverlay mTransitionOverlay = null;

    // UI Elements
    private PrefabGameObjectPool mObjectiveIndicators = null;
    private PrefabGameObjectPool mInfoIndicators = null;
    /// <summary>
    /// Fetched once in OnActivated and held for the whole activation to frame the current priority
    /// objective's list item; released in OnDeactivated.
    /// </summary>
    private UiIndicator PrimaryObjectiveIndicator = null;

    // Login Skip Info Backup
    private int mLoginSkipToLevel = 1;
    private bool mLoginSkipTutorial = false;
    private bool mLoginSkipRaidTutorials = false;
    private bool mLoginSkipAllAdvisorPopups = false;
    private bool mLoginSkipToLevelUpgradeEverything = false;

    /// <summary>
    /// Round-robin cursor into ScriptFeedbackLabels, kept in the range 0 to
    /// MAX_SCRIPT_FEEDBACK_LABELS - 1.
    /// </summary>
    private int mNextFeedbackLabel = 0;

    // Script Parser Objs
    private ScriptThreadParser mScriptThreadParser = null;

    // Debug-Only
    public bool DebugDisplayRunningScripts = false;
    public GUIText DebugHudThread = null;
    public GUIText DebugHudComponent = null;

    //----------------------------------------
    // Interface
    //----------------------------------------
    #region Interface
    // Constructor
    public ScriptManager()
    {
        // All collections are made at construction, so variable reads, writes and
        // DeserializeScriptData work even before OnActivated runs.
        mScriptThreads = new Dictionary<string, ScriptThread>();
        mManualScriptThreads = new Dictionary<string, ScriptThread>();
        mManualScriptThreadData = new Dictionary<string, ScriptThreadData>();
        mScriptVolatileVariables = new Dictionary<string, int>();
        mScriptPersistentVariables = new Dictionary<string, int>();
        mScriptThreadParser = new ScriptThreadParser();
        ActiveObjectiveIndicators = new Dictionary<ScriptComponent, UiIndicator>();
        ActiveInfoIndicators = new Dictionary<ScriptComponent, UiIndicator>();

        mLoginSkipAllAdvisorPopups = false;
    }

    // Activated Behavior messages
    protected override void Start() { base.Start(); }
    protected override void OnActivated()
    {
        // Get and cache UI handles
        UiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
        BuildHud = UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_BUILD).GetComponent<UiBuildHud>();
        ObjectiveHud = UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_OBJECTIVE).GetComponent<UIObjectiveHud>();
        HeroHud = UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_HERO).GetComponent<UiHeroHud>();
        HeroHubScreen = UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HERO_HUB).GetComponent<UiHeroScreen>();
        ScriptIndicator = UiNavigator.ContentManager.GetUiContent<UiBuildHud>(UiContentManager.UiContentId.CONTENT_HUD_BUILD).TutorialIndicator;
        MovementIndicator = UiNavigator.ContentManager.GetUiContent<UiBuildHud>(UiContentManager.UiContentId.CONTENT_HUD_BUILD).MovementIndicator;
        UiTutorialFeedbackLabel feedbackTemplateLabel = UiNavigator.ContentManager.GetUiContent<UiBuildHud>(UiContentManager.UiContentId.CONTENT_HUD_BUILD).TutorialFeedbackLabel;
        ScriptFeedbackLabels = new List<UiTutorialFeedbackLabel>();
        // Clones the build HUD's template label MAX_SCRIPT_FEEDBACK_LABELS times under its
        // feedback container, so several messages can show at once, and resets each clone's scale
        // to 1.
        for ( int index = 0; index < MAX_SCRIPT_FEEDBACK_LABELS; ++index )
        {
            UiTutorialFeedbackLabel feedbackLabel = UnityEngine.Object.Instantiate( feedbackTemplateLabel ) as UiTutorialFeedbackLabel;
            feedbackLabel.name = feedbackTemplateLabel.name + " " + index;
            feedbackLabel.transform.parent = BuildHud.TutorialFeedbackContainer.transform;
            feedbackLabel.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
            ScriptFeedbackLabels.Add(feedbackLabel);
        }
        // Stacks the new labels vertically; see ResetFeedbackLabelPositions for the offsets.
        ResetFeedbackLabelPositions();
        
        // Create all the Zombie indicators
        UiIndicator indicatorTemplate = UiNavigator.ContentManager.GetUiContent<UiBuildHud>(UiContentManager.UiContentId.CONTENT_HUD_BUILD).UnitIndicator;
        ZombieIndicators = new List<UiUnitIndicator>();
        // Clones are parented to the build HUD and copy the template's local position and scale,
        // so they appear where the template sits until something moves them.
        for (int index = 0; index < MAX_ZOMBIE_INDICATORS; index++)
        {
            UiUnitIndicator indicator = UnityEngine.Object.Instantiate(indicatorTemplate) as UiUnitIndicator;
            indicator.name = indicatorTemplate.name + " " + index;
            indicator.transform.parent = BuildHud.gameObject.transform;
            indicator.transform.localPosition = indicatorTemplate.transform.localPosition;
            indicator.transform.localScale = indicatorTemplate.transform.localScale;
            ZombieIndicators.Add(indicator);
        }
        
        // Cache Objective Indicators
        mObjectiveIndicators = UiNavigator.ContentManager.GetUiContent<UiBuildHud>(UiContentManager.UiContentId.CONTENT_HUD_BUILD).ObjectiveIndicatorPool;
        mInfoIndicators = UiNavigator.ContentManager.GetUiContent<UiBuildHud>(UiContentManager.UiContentId.CONTENT_HUD_BUILD).InfoIndicatorPool;
        // Reparented to the build HUD so it draws in the same space as the objective list it
        // frames.
        PrimaryObjectiveIndicator = mObjectiveIndicators.Fetch<UiIndicator>();
        PrimaryObjectiveIndicator.transform.parent = BuildHud.gameObject.transform;

        Store = UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_STORE).GetComponent<Store>();
        StoreButton = UiNavigator.ContentManager.GetUiContent<UiBuildHud>(UiContentManager.UiContentId.CONTENT_HUD_BUILD).ButtonStore;
        MissionButton = UiNavigator.ContentManager.GetUiContent<UiBuildHud>( UiContentManager.UiContentId.CONTENT_HUD_BUILD ).ButtonMission;
        TrainingHud = UiNavigator.ContentManager.GetUiContent( UiContentManager.UiContentId.CONTENT_UNIT_TRAINING_MENU ).GetComponent<UiUnitTrainingMenu>( );
        SpellHud = UiNavigator.ContentManager.GetUiContent( UiContentManager.UiContentId.CONTENT_HUD_SPELLS ).GetComponent<SpellHud>( );
        PlayNow = UiNavigator.ContentManager.GetUiContent( UiContentManager.UiContentId.CONTENT_PLAY_NOW ).GetComponent<UiPlayNow>( );
        RescueMission = UiNavigator.ContentManager.GetUiContent( UiContentManager.UiContentId.CONTENT_RESCUEMISSION_SELECTION ).GetComponent<UiRescueMissionSelection>( );
        DefenseResults = UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_DEFENSE_RESULTS).GetComponent<DefenseResults>();
        mTransitionOverlay = UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_OVERLAY_MODETRANSITION).GetComponent<ModeTransitionOverlay>();
        
        // Subscribe to World Events
        World.Population.PopulationAttrition += new Population.PopulationAttritionEventHandler(Population_PopulationAttrition);

        // Check for early-exit login event
        mLoginSkipTutorial = PlayerPrefs.GetInt("skiptutorial") > 0;
        mLoginSkipToLevel = PlayerPrefs.GetInt("skiptolevel");
        mLoginSkipToLevelUpgradeEverything = PlayerPrefs.GetInt("skiptolevel_upgradeeverything") > 0;
        mLoginSkipRaidTutorials = PlayerPrefs.GetInt("skipraidtuts") > 0;
        mLoginSkipAllAdvisorPopups = PlayerPrefs.GetInt("muteadvisor") > 0;       
        // Copies the sandbox flag into script space; a server transaction is queued only if the
        // value differs from the one already stored.
        SetPersistentScriptVariable("SandboxBuild", PlayerPrefs.GetInt("sandboxbuild"));

        // Must exist before ParseAllScripts, because InitScriptThread resolves every parsed
        // command name through this map.
        this.ScriptComponentMap = new ScriptComponentMap(this);
        // Runs before parsing so the "...Complete" flags it writes make ParseAllScripts skip those
        // chains; "skiptutorial" is cleared at once so the skip applies to one launch only, while
        // mLoginSkipTutorial stays true for Update to finish the upgrade.
        if (mLoginSkipTutorial)
        {
            DEBUG_ProcessSkipLevels();
            PlayerPrefs.SetInt("skiptutorial",0);
        }

        // parse all scripts
        ParseAllScripts(World.Bunker.Level);

        // Initialize common script vars we need on script start
        if (CurrentGameMode.Instance.GameModeType == GameModeType.Build && this.World.IsLocalPlayer)
        { 
            mScriptVolatileVariables["BunkerLevel"] = this.World.Bunker.Level;
            CleanupPersistentVariables(this.World.Bunker.Level);            
        }

        // Store button off at the start
        StoreButton.SetActive( World.Instance.ScriptManager.GetScriptVariable( "UI_EnableStoreButton" ) == 1 );

        // Story 21.17: if using the story mission, turn off the play now button until the mission becomes unlocked
        MissionButton.SetActive( World.Instance.ScriptManager.GetScriptVariable( "UI_EnablePlayButton" ) == 1 );

        // Subscribe to building state change events
        BuildingList.BuildingAdded += new BuildingList.BuildingModifiedEventHandler(BuildingList_Changed);
        BuildingList.BuildingCompleted += new BuildingList.BuildingModifiedEventHandler(BuildingList_Changed);
    }
    protected override void OnDeactivated()
    {
        // Deregister the debug menu item we added
        World.DebugMenu.UnregisterDebugMenuItem("ScriptMan", "Toggle Script Display");
        World.DebugMenu.UnregisterDebugMenuItem( "ScriptMan", "Toggle Advisor Mute" );
        
        // Unsubscribe from building state change events
        BuildingList.BuildingAdded -= new BuildingList.BuildingModifiedEventHandler(BuildingList_Changed);
        BuildingList.BuildingCompleted -= new BuildingList.BuildingModifiedEventHandler(BuildingList_Changed);

        // Release cached objects
        if (PrimaryObjectiveIndicator != null)
        {
            mObjectiveIndicators.Release(PrimaryObjectiveIndicator.gameObject);
        }
    }

    /// <summary>
    /// Each frame: tick script threads if the mode allows, let the mode publish its variables,
    /// drive the login-skip and fresh-account flow in build mode, refresh objective indicators,
    /// then redraw the debug thread list.
    /// </summary>
    protected void Update()
    {
        GameModeBase curMode = CurrentGameMode.Instance.GameMode;

        // Update Scripting if valid to do so
        if( curMode.CanUpdateScripts() )
        {
            // Update Primary script threads
            if( CurrentScriptMutex != null )
            {
                CurrentScriptMutex.Update();
            }
            else
            {
                foreach( KeyValuePair<string, ScriptThread> kvp in mScriptThreads )
                {
                    // The game mode chooses which primary threads run in its state, so threads
                    // outside that selection simply wait.
                    if( curMode.ShouldUpdateScript( kvp.Value ) )
                    {
                        kvp.Value.Update();
                    }
                }

                // Finished manual threads are only collected during the loop and removed
                // afterwards, because a Dictionary cannot be changed while it is being enumerated.
                if( mManualScriptThreads.Count > 0 )
                {
                    List<string> managedScriptQueue = new List<string>();
                    foreach( KeyValuePair<string, ScriptThread> mst in mManualScriptThreads )
                    {
                        if( !mst.Value.IsComplete() )
                        {
                            mst.Value.Update();
                        }
                        else
                        {
                            managedScriptQueue.Add( mst.Key );
                        }
                    }

                    foreach( string scriptKey in managedScriptQueue )
                    {
                        mManualScriptThreads.Remove( scriptKey );
                    }
                }
            }

            // Runs after the threads tick, so values the mode writes here are seen by scripts on
            // the next frame.
            curMode.UpdateScriptVariables(mScriptVolatileVariables);
        }

        // Turn on the build hud if not on and no other conditions exist
        if( BuildMode.gameObject.activeSelf && BuildMode.IsWorldLoaded )
        {
            // If PlayerPrefs say to skip the intro and we haven't upgrade the TownHall yet,
            // do it here (since World is there much earlier in the app windows creation phase)
            if (mLoginSkipTutorial && !World.Instance.IsDebugUpgradeTownHallFinished(mLoginSkipToLevel, mLoginSkipToLevelUpgradeEverything))
            {
                World.Instance.DebugUpgradeTownHall(mLoginSkipToLevel);
            }

            // A fresh account is marked used at once when not skipping; when skipping, it waits
            // until the bunker definition reaches the skip level (e.g. skip level 3 and bunker at
            // 3) and then also places that level's debug buildings.
            if (GetScriptVariable( "FreshAccount" ) == 1)
            {
                if( mLoginSkipTutorial && mLoginSkipToLevel == World.Bunker.EntityDefinition.Level)
                {
                    SetPersistentScriptVariable("FreshAccount", 0);
                    DEBUG_CreateScriptBuildings();
                }
                else if( !mLoginSkipTutorial )
                {
                    SetPersistentScriptVariable( "FreshAccount", 0 );
                }
            }

            if( GetScriptVariable( "IntroForceGameplayState" ) == 1 )
            {
                // While the intro forces gameplay state, the spell HUD is on unless
                // "UI_DisableSpellHud" is non-zero.
                SpellHud.Enabled = (0 == GetScriptVariable( "UI_DisableSpellHud" ));
            }

            // If we're skipping the tutorial, go away as soon as our last build finishes
            // otherwise, let the Intro control the teardown
            if (mLoginSkipTutorial && 
                World.Instance.IsDebugUpgradeTownHallFinished(mLoginSkipToLevel, mLoginSkipToLevelUpgradeEverything))
            {
                mLoginSkipTutorial = false;
            }
        }

        // Runs every frame, even when scripts are not updating, so indicator visibility keeps
        // following build state and objective priority.
        UpdateObjectiveIndicators();

        // Rebuilds two parallel text columns from scratch each frame: thread names in one and the
        // current component with up to its first four non-null arguments in the other, one line
        // per thread.
        if (DebugDisplayRunningScripts && curMode.CanUpdateScripts())
        {
            Dictionary<string, ScriptThread> activeScripts = mScriptThreads;
            DebugHudThread.text = string.Empty;
            DebugHudComponent.text = string.Empty;
            // Without a mutex, the list shows threads that are active and selected by the game
            // mode; with a mutex, only the mutex thread is shown.
            if (CurrentScriptMutex == null )
            {
                foreach (KeyValuePair<string, ScriptThread> kvp in activeScripts)
                {
                    if( kvp.Value.Active && curMode.ShouldUpdateScript( kvp.Value ) )
                    {
                        DebugHudThread.text += kvp.Key;
                        if (kvp.Value.CurrentScriptComponent != null)
                        {
                            DebugHudComponent.text += kvp.Value.CurrentScriptComponent.ToString() + "(";
                            if (kvp.Value.CurrentScriptComponent.Args.Args.Count > 0 && kvp.Value.CurrentScriptComponent.Args.Args[0] != null)
                            {
                                DebugHudComponent.text += kvp.Value.CurrentScriptComponent.Args.Args[0].ToString();
                            }
                            if (kvp.Value.CurrentScriptComponent.Args.Args.Count > 1 && kvp.Value.CurrentScriptComponent.Args.Args[1] != null)
                            {
                                DebugHudComponent.text += ", " + kvp.Value.CurrentScriptComponent.Args.Args[1].ToString();
                            }
                            if (kvp.Value.CurrentScriptComponent.Args.Args.Count > 2 && kvp.Value.CurrentScriptComponent.Args.Args[2] != null)
                            {
                                DebugHudComponent.text += ", " + kvp.Value.CurrentScriptComponent.Args.Args[2].ToString();
                            }
                            if (kvp.Value.CurrentScriptComponent.Args.Args.Count > 3 && kvp.Value.CurrentScriptComponent.Args.Args[3] != null)
                            {
                                DebugHudComponent.text += ", " + kvp.Value.CurrentScriptComponent.Args.Args[3].ToString();
                            }
                            DebugHudComponent.text += ")";
                        }
                        DebugHudThread.text += "\n";
                        DebugHudComponent.text += "\n";
                    }
                }
            }
            else if( CurrentScriptMutex.CurrentScriptComponent != null )
            {
                ScriptThread mutexScript = CurrentScriptMutex;
                DebugHudThread.text += mutexScript.Key;
                if( mutexScript.CurrentScriptComponent != null )
                {
                    DebugHudComponent.text += mutexScript.CurrentScriptComponent.ToString() + "(";
                    if( mutexScript.CurrentScriptComponent.Args.Args.Count > 0 && mutexScript.CurrentScriptComponent.Args.Args[0] != null )
                    {
                        DebugHudComponent.text += mutexScript.CurrentScriptComponent.Args.Args[0].ToString();
                    }
                    if( mutexScript.CurrentScriptComponent.Args.Args.Count > 1 && mutexScript.CurrentScriptComponent.Args.Args[1] != null )
                    {
                        DebugHudComponent.text += ", " + mutexScript.CurrentScriptComponent.Args.Args[1].ToString();
                    }
                    if( mutexScript.CurrentScriptComponent.Args.Args.Count > 2 && mutexScript.CurrentScriptComponent.Args.Args[2] != null )
                    {
                        DebugHudComponent.text += ", " + mutexScript.CurrentScriptComponent.Args.Args[2].ToString();
                    }
                    if( mutexScript.CurrentScriptComponent.Args.Args.Count > 3 && mutexScript.CurrentScriptComponent.Args.Args[3] != null )
                    {
                        DebugHudComponent.text += ", " + mutexScript.CurrentScriptComponent.Args.Args[3].ToString();
                    }
                    DebugHudComponent.text += ")";
                }
                DebugHudThread.text += "\n";
                DebugHudComponent.text += "\n";
            }
        }
    }

    /// <summary>
    /// An empty message, or advisor popups muted by the "muteadvisor" pref or SetAdvisorMute, calls
    /// closeCallback at once so the waiting script carries on without a popup; an empty header is
    /// passed through without localization.
    /// </summary>
    public void ShowAdvisorPopup(string header, string message, bool leaveOpenForNextComponent, int poseId, Action closeCallback , int timeOut = 0, bool scrimEnabled = true)
    {
        if (message.Length > 0 && !mLoginSkipAllAdvisorPopups)
        {
            string headerText = header.Length == 0 ? string.Empty : LocalizationUtil.LocPrint(header);

            UiNavigator.ShowPopupAdvisor( headerText, LocalizationUtil.LocPrint(message), poseId, closeCallback, leaveOpenForNextComponent, timeOut, scrimEnabled );
        }
        else
        {
            closeCallback();
        }
    }

    /// <summary>
    /// Only the description is localized here; the asset name and the name key are passed as given.
    /// </summary>
    public void ShowCharacterPopup(string unitAssetName, string unitLocName, string unitLocDescription, Action closeCallback, bool showAdvisorIcon = true)
    {
        UiNavigator.ShowCharacterPopup(unitAssetName, unitLocName, LocalizationUtil.LocPrint(unitLocDescription), closeCallback, showAdvisorIcon);
    }

    /// <summary>
    /// Re-stacks all labels to their default heights first, then shows the message for a fixed 2
    /// seconds; when no label is free, or the message is empty, the callback runs at once so the
    /// caller is not left waiting.
    /// </summary>
    public void ShowMessage(string message, Action closeCallback)
    {
        ResetFeedbackLabelPositions();

        if (message.Length > 0)
        {
            UiTutorialFeedbackLabel label = GetFeedbackLabel();
            if ( label )
            {
                label.Show(message, 2.0f, closeCallback);
            }
            else
            {
                closeCallback();
            }
        }
        else
        {
            closeCallback();
        }
    }

    /// <summary>
    /// Same flow as the two-second overload, but places the chosen label at yPosition and uses the
    /// given time; it does not re-stack the other labels, though the next call of the other
    /// overload will.
    /// </summary>
    public void ShowMessage(string message, float yPosition, float displayTime, Action closeCallback)
    {
        if (message.Length > 0)
        {
            UiTutorialFeedbackLabel label = GetFeedbackLabel();
            if (label)
            {
                label.transform.localPosition = new Vector3(0.0f, yPosition, 0.0f);
                label.Show(message, displayTime, closeCallback);
            }
            else
            {
                closeCallback();
            }
        }
        else
        {
            closeCallback();
        }
    }

    /// <summary>
    /// Empty callback for callers that need to pass an Action but have nothing to do on close.
    /// </summary>
    public void PopupClosedCallback()
    {
        // Intentionally blank
    }
    /// <summary>
    /// The target is stored even when it is null or inactive, but the indicator is shown, with the
    /// vignette setting applied, only for an active target; otherwise it keeps its previous
    /// visibility.
    /// </summary>
    public void ShowIndicator( GameObject target, bool vignetteEnabled = false )
    {
        if( ScriptIndicator != null )
        {
            ScriptIndicator.TargetObject = target;
            if( target != null && target.activeInHierarchy )
            {
                ScriptIndicator.VignetteEnabled = vignetteEnabled;
                ScriptIndicator.Show( );
            }
        }
    }
    /// <summary>
    /// Hides the indicator first, then clears the target, so it no longer tracks the old object.
    /// </summary>
    public void HideIndicator()
    {
        if(ScriptIndicator != null)
        {
            ScriptIndicator.Hide();
            ScriptIndicator.TargetObject = null;
        }
    }

    /// <summary>
    /// Fetches from the pool and records the component as owner; asking twice for the same
    /// component without releasing first makes Dictionary.Add throw.
    /// </summary>
    public UiIndicator GetObjectiveIndicator( ScriptComponent component )
    {
        UiIndicator indicator = mObjectiveIndicators.Fetch<UiIndicator>();
        ActiveObjectiveIndicators.Add( component, indicator );
        return indicator;
    }

    public UiIndicator GetInfoIndicator( ScriptComponent component )
    {
        UiIndicator indicator = mInfoIndicators.Fetch<UiIndicator>();
        ActiveInfoIndicators.Add( component, indicator );
        return indicator;
    }

    /// <summary>
    /// Prefers the label at the cursor and moves the cursor on: with 3 labels and the cursor at 2,
    /// a free label 2 is returned and the cursor wraps to 0. If that label is busy, the first free
    /// one from index 0 is returned and the cursor stays put; null means all are busy.
    /// </summary>
    private UiTutorialFeedbackLabel GetFeedbackLabel()
    {
        UiTutorialFeedbackLabel availableLabel = null;
        if (ScriptFeedbackLabels[mNextFeedbackLabel].IsActive() == false)
        {
            // If the next one in line is available, use it
            availableLabel = ScriptFeedbackLabels[mNextFeedbackLabel];
            ++mNextFeedbackLabel;
            if (mNextFeedbackLabel == MAX_SCRIPT_FEEDBACK_LABELS)
            {
                mNextFeedbackLabel = 0;
            }
            return availableLabel;
        }

        // otherwise seek an unused one to pass back and display
        for (int index = 0; index < MAX_SCRIPT_FEEDBACK_LABELS; ++index )
        {
            if ( ScriptFeedbackLabels[index].IsActive() == false )
            {
                return ScriptFeedbackLabels[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Places label i at y = -150 * (i - 1), so with three labels they sit at 150, 0 and -150, top
    /// to bottom.
    /// </summary>
    private void ResetFeedbackLabelPositions()
    {
        int labelCount = 0;
        if (ScriptFeedbackLabels.Count > 0)
        {
            foreach (UiTutorialFeedbackLabel label in ScriptFeedbackLabels)
            {
                label.transform.localPosition = new Vector3(0.0f, -150.0f * (labelCount++ - 1), 0.0f);
            }
        }
    }

    /// <summary>
    /// Releasing a component that holds no indicator does nothing, so repeated or stray releases
    /// are harmless.
    /// </summary>
    public void ReleaseObjectiveIndicator( ScriptComponent component )
    {
        if( ActiveObjectiveIndicators.ContainsKey( component ) )
        {
            mObjectiveIndicators.Release( ActiveObjectiveIndicators[component].gameObject );
            ActiveObjectiveIndicators.Remove( component );
        }
    }

    public void ReleaseInfoIndicator( ScriptComponent component )
    {
        if( ActiveInfoIndicators.ContainsKey( component ) )
        {
            mInfoIndicators.Release( ActiveInfoIndicators[component].gameObject );
            ActiveInfoIndicators.Remove( component );
        }
    }

    /// <summary>
    /// Also hides the single tutorial indicator, which ShowAllObjectiveIndicators does not bring
    /// back.
    /// </summary>
    public void HideAllObjectiveIndicators()
    {
        foreach( KeyValuePair<ScriptComponent, UiIndicator> kvp in ActiveObjectiveIndicators )
        {
            kvp.Value.Hide();
        }

        foreach( KeyValuePair<ScriptComponent, UiIndicator> kvp in ActiveInfoIndicators )
        {
            kvp.Value.Hide();
        }

        ScriptIndicator.Hide();
    }

    /// <summary>
    /// Called every frame from Update; while its condition holds it overrides any show or hide done
    /// elsewhere for the objective indicators and the primary indicator.
    /// </summary>
    public void UpdateObjectiveIndicators()
    {
        // Story 22.12: ensure indicators only show during gameplay state
        // in addition to facing the correct part of the screen
        if( ( BuildMode.State == BuildModeBase.BuildState.Building && GetScriptVariable("IntroForceGameplayState") != 1 ) ||
            ( GetScriptVariable("IntroForceGameplayState") == 1 ) )
        {
            foreach( KeyValuePair<ScriptComponent, UiIndicator> kvp in ActiveObjectiveIndicators )
            {
                // An objective indicator shows only when its owner runs in the same thread as the
                // highest-priority objective and that objective has been viewed; all other
                // indicators are hidden.
                if( ObjectiveManager.HighestPriorityObjective != null
                    && kvp.Key.ScriptThread == ObjectiveManager.HighestPriorityObjective.ScriptThread
                    && ObjectiveManager.HighestPriorityObjective.HasBeenViewed )
                {
                    kvp.Value.Show();
                }
                else
                {
                    kvp.Value.Hide();
                }
            }

            if( ObjectiveHud.ObjectiveList.gameObject.activeSelf )
            {
                // Calculate the local and world positions of the indicator that should surround the
                // objective list item of the current priority objective
                if( ( ObjectiveManager.HighestPriorityObjective != null )
                    && ( ObjectiveManager.HighestPriorityObjective.IsValueBased == false ) )
                {
                    UIObjectiveList objectiveList = ObjectiveHud.ObjectiveList.GetComponent<UIObjectiveList>();
                    PrimaryObjectiveIndicator.TargetObject = objectiveList.GetObjectiveListItemFromObjective( ObjectiveManager.HighestPriorityObjective ).gameObject;
                    PrimaryObjectiveIndicator.Show();
                }
                else
                {
                    PrimaryObjectiveIndicator.Hide();
                }
            }
            else
            {
                PrimaryObjectiveIndicator.Hide();
            }
        }
    }

    /// <summary>
    /// Shows every objective and info indicator regardless of owner; during building, the next
    /// UpdateObjectiveIndicators pass hides the ones not tied to the priority objective.
    /// </summary>
    public void ShowAllObjectiveIndicators()
    {
        foreach(KeyValuePair<ScriptComponent, UiIndicator> kvp in ActiveObjectiveIndicators)
        {
           kvp.Value.Show();
        }

        foreach (KeyValuePair<ScriptComponent, UiIndicator> kvp in ActiveInfoIndicators)
        {
            kvp.Value.Show();
        }
    }

    public void SetupBuildState()
    {
        ShowAllObjectiveIndicators();
    }

    public void SetupDefendState()
    {
        HideAllObjectiveIndicators();
    }

    /// <summary>
    /// Turns every script text asset into threads or manual templates. Each asset is split on '['
    /// into chains of the form "[Name, group=A|B] commands"; the header is stripped of spaces and
    /// split on commas, its first token is the chain name, and the text after ']' is handed to the
    /// parser.
    /// </summary>
    private void ParseAllScripts(int bunkerLevel)
    {
        // construct scripting from hierarchical commands to a list of linear commands
        TextAsset[] scripts = Resources.LoadAll<TextAsset>("script");
        foreach (TextAsset script in scripts)
        {
            // If this is a level-defined script, don't parse it if the level is wrong...
            if (script.name.StartsWith("lvl"))
            {
                // We're a level-defined script, get the level
                int scriptLevel = Convert.ToInt32(script.name.Substring(script.name.IndexOf("lvl") + 3, 2));
                if (scriptLevel < (bunkerLevel - 1) || scriptLevel == 99)
                {
                    // This script is for a level we aren't playing, continue on to the next file
                    continue;
                }
            }
 
            string[] schains = script.text.Split('[');
            foreach (string schain in schains)
            {
                // Text before the first '[' becomes an empty first piece when the asset starts
                // with '[', and it is dropped here.
                if (schain.Length > 0)
                {
                    string schainHeader = schain.Substring(0, schain.IndexOf("]")).Replace(" ", string.Empty);
                    string[] schainInfo = schainHeader.Split(',');
                    string schainName = schainInfo[0];
                    string scriptCommands = schain.Substring(schain.IndexOf("]") + 1);

                    List<string> schainGroups = new List<string>();
                    // With options present, only tokens containing "group=" add groups, split on
                    // '|': "group=Manual|Intro" yields Manual and Intro. A header with options but
                    // no group token ends up with no groups at all, not the default.
                    if (schainInfo.Length > 1)
                    {
                        foreach (string token in schainInfo)
                        {
                            if (token.Contains("group="))
                            {
                                string[] groupValues = token.Split('=');
                                string[] groups = groupValues[1].Split('|');
                                foreach (string group in groups)
                                {
                                    schainGroups.Add(group);
                                }
                            }
                        }
                    }
                    else
                    {
                        schainGroups.Add(DefaultScriptGroup);
                    }

                    // A chain that fails to parse, or whose name is already used (Dictionary.Add
                    // throws), is dropped without notice, so the first chain with a given name
                    // wins.
                    try
                    {
                        List<ScriptCommandData> commandData = mScriptThreadParser.Parse(this, scriptCommands, schainName, schainGroups);
                        // Manual chains are only stored here; they start when RunManualScript is
                        // called.
                        if (schainGroups.Contains("Manual"))
                        {
                            mManualScriptThreadData.Add(schainName, new ScriptThreadData(schainName, schainGroups, commandData));
                        }
                        else if (GetScriptVariable(schainName + "Complete") == 0)
                        {
                            mScriptThreads.Add(schainName, InitScriptThread(schainName, schainGroups, commandData));
                        }
                    }
                    catch( Exception )
                    {
                        // Script failed to parse
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a stored manual chain unless it is unknown or already running; it becomes runnable
    /// again once Update has removed the finished thread.
    /// </summary>
    public void RunManualScript(string scriptName)
    {
        if (mManualScriptThreadData.ContainsKey(scriptName) && !mManualScriptThreads.ContainsKey(scriptName))
        {
            ScriptThreadData scriptData = mManualScriptThreadData[scriptName];
            // Setting "<name>Complete" to 0 in volatile storage hides any persistent 1 for the
            // run, because GetScriptVariable checks volatile first.
            SetVolatileScriptVariable(scriptName + "Complete", 0);
            mManualScriptThreads.Add(scriptName, InitScriptThread(scriptData.Name, scriptData.Groups, scriptData.CommandData));
        }
    }

    /// <summary>
    /// Uses Dictionary.Add, so adding a key that is already present throws.
    /// </summary>
    public void AddScriptThread(string threadKey, ScriptThread thread)
    {
        mScriptThreads.Add(threadKey, thread);
    }

    public void RemoveScriptThread(string threadKey)
    {
        if (mScriptThreads.ContainsKey(threadKey))
        {
            mScriptThreads.Remove(threadKey);
        }
    }

    /// <summary>
    /// Checks primary threads before manual ones, so if both use a key, the primary thread is
    /// returned; null when neither has it.
    /// </summary>
    public ScriptThread GetScriptThread(string threadKey)
    {
        if (mScriptThreads.ContainsKey(threadKey))
        {
            return mScriptThreads[threadKey];
        }
        else if (mManualScriptThreads.ContainsKey(threadKey))
        {
            return mManualScriptThreads[threadKey];
        }
        return null;
    }

    private void Population_PopulationAttrition(Population sender, int amount)
    {
        // Keeps only the most recent amount; earlier events are overwritten, not summed.
        mScriptVolatileVariables["PopulationAttrition"] = amount;
    }

    public bool ContainsScriptVariable(string key)
    {
        return (mScriptVolatileVariables.ContainsKey(key) || mScriptPersistentVariables.ContainsKey(key));
    }

    /// <summary>
    /// Volatile values win over persistent ones with the same key; a key in neither store reads as
    /// 0, which scripts treat the same as "not set".
    /// </summary>
    public int GetScriptVariable(string key)
    {
        if( mScriptVolatileVariables.ContainsKey( key ) )
        {
            return mScriptVolatileVariables[ key ];
        }
        else if( mScriptPersistentVariables.ContainsKey( key ) )
        {
            return mScriptPersistentVariables[ key ];
        }

        return 0;
    }

    /// <summary>
    /// The keys "" and "null" are ignored. Volatile writes are never synced or serialized.
    /// </summary>
    public void SetVolatileScriptVariable(string key, int value)
    {
        if (key != string.Empty && key != "null")
        {
            mScriptVolatileVariables[key] = value;
        }
    }

    /// <summary>
    /// Ignores the keys "" and "null", and queues a server transaction only when the key is new or
    /// its value actually changes, so writing the same value again sends nothing.
    /// </summary>
    public void SetPersistentScriptVariable(string key, int value)
    {
        if (key != string.Empty && key != "null")
        {
            if (!mScriptPersistentVariables.ContainsKey(key) || mScriptPersistentVariables[key] != value)
            {
                mScriptPersistentVariables[key] = value;
                
                Transaction updated = TransactionFactory.CreateScriptVariableUpdateTransaction();
                World.ServerSync.EnqueueTransaction(updated);
            }
        }
    }

    /// <summary>
    /// Queues a transaction only when something was actually removed.
    /// </summary>
    public void RemovePersistentScriptVariable(string key)
    {
        if( key != string.Empty && key != "null" && mScriptPersistentVariables.ContainsKey( key ) )
        {
            mScriptPersistentVariables.Remove( key );

            Transaction updated = TransactionFactory.CreateScriptVariableUpdateTransaction( );
            World.ServerSync.EnqueueTransaction( updated );
        }
    }

    /// <summary>
    /// Drops persistent variables tagged with a level more than one below the bunker's. With the
    /// bunker at 4, "L2SteelMissionComplete" (level 2 &lt; 3) is removed, while at bunker level 3
    /// it is kept (2 &lt; 2 is false).
    /// </summary>
    public void CleanupPersistentVariables( int bunkerLevel )
    {
       // Build list of level-prefixed script vars that should be removed
        List<string> removalList = new List<string>();
        foreach( KeyValuePair<string, int> kvp in mScriptPersistentVariables )
        {
            // Only the one character after the first 'L' is read as the level, so a key must start
            // with "L" plus a digit to be considered.
            if( kvp.Key.StartsWith( "L" ) )
            {
                int level = int.MaxValue;
                try
                {
                    // Keys like "L" (no character to read) or "LOL" (a letter, not a digit) throw
                    // here; level then stays int.MaxValue and the key is never removed.
                    level = Convert.ToInt32( kvp.Key.Substring( kvp.Key.IndexOf( "L" ) + 1, 1 ) );
                }
                catch
                {
                    // We ignore an exception here because the key could be 'L' or 'LOL'
                }

                // We want to delete any level prefixed script vars we did not complete on the user's current level
                if( level < ( bunkerLevel - 1 ) )
                {
                    removalList.Add( kvp.Key );
                }
            }
        }
        
         // Remove them all now
        foreach(string key in removalList)
        {
            RemovePersistentScriptVariable( key );
        }
    }

    /// <summary>
    /// Only persistent variables are written, each key passed through ScriptVariableUtil.EncodeKey;
    /// volatile values never leave memory.
    /// </summary>
    public Dictionary<string, object> SerializeScriptData()
    {
        Dictionary<string, object> scriptData = new Dictionary<string,object>();
        foreach (KeyValuePair<string, int> kvp in mScriptPersistentVariables)
        {
            string key = ScriptVariableUtil.EncodeKey( kvp.Key );
            scriptData.Add(key, kvp.Value);
        }
        return scriptData;
    }

    /// <summary>
    /// Merges into the current persistent set rather than replacing it: incoming keys are decoded
    /// and overwrite existing ones, and other keys are kept. Values go through Convert.ToInt32, and
    /// a null dictionary is ignored. No transaction is queued.
    /// </summary>
    public void DeserializeScriptData(Dictionary<string, object> tutorial)
    {
        if (tutorial != null)
        {
            foreach (KeyValuePair<string, object> kvp in tutorial)
            {
                string key = ScriptVariableUtil.DecodeKey(kvp.Key);
                mScriptPersistentVariables[key] = Convert.ToInt32(kvp.Value);
            }
        }
    }

    /// <summary>
    /// Clears both columns so stale text does not stay on screen when the display is turned off.
    /// </summary>
    public void DebugToggleScriptDisplay(DebugMenuButtonInfo buttonInfo)
    {
        DebugDisplayRunningScripts = !DebugDisplayRunningScripts;
        DebugHudThread.text = string.Empty;
        DebugHudComponent.text = string.Empty;
    }

    private void DebugLogScriptState(DebugMenuButtonInfo buttonInfo)
    {
    }

    /// <summary>
    /// Stores the mute in PlayerPrefs as well, so OnActivated restores it on the next launch;
    /// ShowAdvisorPopup reads the field on every call.
    /// </summary>
    public void SetAdvisorMute( bool muted )
    {
        mLoginSkipAllAdvisorPopups = muted;
        if( mLoginSkipAllAdvisorPopups )
        {
            PlayerPrefs.SetInt( "muteadvisor", 1 );
        }
        else
        {
            PlayerPrefs.SetInt( "muteadvisor", 0 );
        }
    }

    /// <summary>
    /// After toggling, the debug button's label is set from the stored pref, reading "(muted)"
    /// while mute is on.
    /// </summary>
    public void DebugToggleAdvisorMute( DebugMenuButtonInfo buttonInfo )
    {
        SetAdvisorMute( !mLoginSkipAllAdvisorPopups );
        
        DebugMenuButtonInfo muteButtonInfo = World.DebugMenu.GetDebugMenuItem("ScriptMan", "Toggle Advisor Mute");
        if (PlayerPrefs.GetInt("muteadvisor") > 0)
        {
            muteButtonInfo.Value = "(muted)";
        }
        else
        {
            muteButtonInfo.Value = string.Empty;
        }
    }

    public void RaidModeActivated( RaidMode raidMode )
    {
    }

    public void RaidModeDeactivated( RaidMode raidMode )
    {
    }
    #endregion

    //----------------------------------------
    // Callbacks
    //----------------------------------------
    #region Callbacks
    private void BuildingList_Changed( BuildingList sender, BuildingBase building )
    {
        if( building.IsOfType( EntityType.Bunker ) && CurrentGameMode.Instance.GameModeType == GameModeType.Build && this.World.IsLocalPlayer)
        {
            BuildingBase bunker = this.BuildingList.FindBunker( );
            mScriptVolatileVariables["BunkerLevel"] = bunker.Level;
            CleanupPersistentVariables( bunker.Level );

            // Story 21.16: unlock story mission flag when the bunker reaches level 2
            if( bunker.Level > 1 )
            {
                PlayerPrefs.SetInt( "nightUnlocked", 1 );
            }
        }
    }
    #endregion

    //----------------------------------------
    // Views/Controllers
    //----------------------------------------
    #region Views/Controllers
    private ScriptThread InitScriptThread( string name, List<string> groups, List<ScriptCommandData> commandData )
    {
        ScriptThread t = new ScriptThread( this, name, groups );
        foreach( ScriptCommandData cmd in commandData )
        {
            if( cmd.Arguments != null )
            {
                t.Enqueue( ScriptComponentMap.GetComponent( cmd.Name, new ScriptArguments( this, t, cmd.Arguments ) ) );
            }
            else
            {
                t.Enqueue( ScriptComponentMap.GetComponent( cmd.Name, null ) );
            }
        }
        return t;
    }
    #endregion

    //----------------------------------------
    // Private Methods
    //----------------------------------------
    #region Private Methods
    private void DEBUG_CreateScriptBuildings()
    {
        if( Debug.isDebugBuild )
        {
            // Create level 2 buildings if we're doing a fast-login to level 2
            if( mLoginSkipToLevel > 1 )
            {
                // Terrain intersections and the navigation grid are refreshed before placing, so
                // placement checks see the current map.
                World.Instance.Terrain.UpdateIntersections();
                World.NavigationGrid.RefreshImmediate();
                
                DEBUG_CreateBuilding( "Howitzer", World.GetInstance().Terrain.MainRoadX + 3, World.GetInstance().Terrain.MainRoadY + 3);
                DEBUG_CreateBuilding( "Donut", 59, 62);
            }
            // Create level 3 buildings if we're doing a fast-login to level 3
            if (mLoginSkipToLevel > 2)
            {
                World.Instance.Terrain.UpdateIntersections();
                World.NavigationGrid.RefreshImmediate();
                
                if( mLoginSkipToLevel == 3)
                {
                    DEBUG_CreateBuilding( "Machine Gun", World.GetInstance().Terrain.MainRoadX + 3, World.GetInstance().Terrain.MainRoadY - 3);
                }
                DEBUG_CreateBuilding( "Ammo Factory", 43, 32);
                DEBUG_CreateBuilding( "Steel Factory", 48, 32);
                DEBUG_CreateBuilding( "Disco", 66, 29);
            }
            // Create level 4 buildings if we're doing a fast-login to level 4
            if( mLoginSkipToLevel > 3 )
            {
                World.Instance.Terrain.UpdateIntersections();
                World.NavigationGrid.RefreshImmediate();

                DEBUG_CreateBuilding( "Cinema", 60, 43);
                DEBUG_CreateBuilding( "Machine Gun", 60, 43); // Needed by scripting
                DEBUG_CreateBuilding( "Barricade", 62, 32);
                DEBUG_CreateBuilding( "PitTrap", 61, 57);
            }
            // Create level 5 buildings if we're doing a fast-login to level 5
            if( mLoginSkipToLevel > 4 || mLoginSkipRaidTutorials )
            {
                World.Instance.Terrain.UpdateIntersections();
                
                DEBUG_CreateBuilding( "Graveyard", ( 30 ), (30) );
            }
        }
    }

    /// <summary>
    /// Needs active objects named "AddBuildingDialog" and "SelectBuilding". Resources are topped
    /// up, a finished reward building is made, and it is moved to the given cell, or to the nearest
    /// free cell when blocked, except for Howitzer and Machine Gun, which keep their cell. The move
    /// is then queued for the server.
    /// </summary>
    private void DEBUG_CreateBuilding( string buildingName, int xPos, int yPos )
    {
        AddBuilding addBuilding = UnityEngine.GameObject.Find( "AddBuildingDialog" ).GetComponent<AddBuilding>();
        SelectBuilding selectBuilding = UnityEngine.GameObject.Find( "SelectBuilding" ).GetComponent<SelectBuilding>();

        BuildingBase building = null;

        World.ResourceManager.DebugAddAmmo();
        World.ResourceManager.DebugAddSteel();

        building = addBuilding.AddRewardBuilding( buildingName );
        building.FinishConstruction( true );

        building.EntityState.CurrentCell = new Vector2( xPos, yPos );
        if( !World.BuildingList.CanPlaceBuilding( building.EntityState.CurrentCell, building.EntityDefinition, building ) &&
            building.EntityDefinition.Name != "Howitzer" &&
            building.EntityDefinition.Name != "Machine Gun" )
        {
            building.EntityState.CurrentCell = World.BuildingList.FindEmptyBuildingLocation( building.EntityState.CurrentCell, building.EntityDefinition, null );
        }

        selectBuilding.ClearSelection();

        // Cell coordinates are stored as floats and rounded to whole cells for the transaction.
        Transaction moveTransaction = TransactionFactory.CreateBuildingMoveTransaction( building.ID,
                                                                                   Mathf.RoundToInt( building.EntityState.CurrentCell.x ),
                                                                                   Mathf.RoundToInt( building.EntityState.CurrentCell.y ) );

        World.ServerSync.EnqueueTransaction( moveTransaction );

        // Refreshed after each placement so the next building's placement and pathing see this
        // one.
        World.NavigationGrid.RefreshImmediate();
    }

    /// <summary>
    /// Debug builds only. Marks tutorial chains finished and UI features unlocked for every level
    /// below the target; the tiers add up, so a target of 4 applies the level 1, 2 and 3 blocks. It
    /// then arranges mission unlocks and puts the build HUD into its building state.
    /// </summary>
    private void DEBUG_ProcessSkipLevels()
    {
        if( Debug.isDebugBuild )
        {
            if (mLoginSkipToLevel > 1)
            {
                // Intro goodness
                SetPersistentScriptVariable("L1IntroductionComplete", 1);
                SetPersistentScriptVariable("L1Introduction2Complete", 1);
                SetPersistentScriptVariable("L1Introduction3Complete", 1);
                
                // First defense
                SetPersistentScriptVariable("IntroDefenseComplete", 1);
                SetPersistentScriptVariable("L1StartDefenseComplete", 1);
                SetPersistentScriptVariable("L1RenameHeroComplete", 1);
                SetPersistentScriptVariable("L1StartDefenseAgainComplete", 1);
                
                 // Build cannon and donut
                SetPersistentScriptVariable("L1IntroBuildCannonComplete", 1);
                SetPersistentScriptVariable("L1IntroBuildDonutComplete", 1);

                // Hero fun
                SetPersistentScriptVariable("L1HeroSelectComplete", 1);

                // Unlock Story Missions, Store, and some new results popup
                SetPersistentScriptVariable( "L1StoreIntroComplete", 1 );
                SetPersistentScriptVariable( "L1MissionSelectIntroComplete", 1 );
                SetPersistentScriptVariable( "L1DefendResultsIntroComplete", 1 );
                SetPersistentScriptVariable("UI_EnableStoreButton", 1);
                SetPersistentScriptVariable("UI_EnablePlayButton", 1);
                SetPersistentScriptVariable("UI_EnableMissionSimText", 1);

                // Finish off the level
                SetPersistentScriptVariable("L1UpgradeTownHallComplete", 1);
            }

            if (mLoginSkipToLevel > 2)
            {
                // Start unlocking UI Stuff
                SetPersistentScriptVariable("UI_EnableObjectiveButton", 1);
                SetPersistentScriptVariable("UI_EnableSettingsButton", 1);
                SetPersistentScriptVariable("UI_EnableInbox", 1);
                SetPersistentScriptVariable("UI_EnableSundownCounter", 1);
                SetPersistentScriptVariable("UI_EnableSocialTab", 1);
                SetPersistentScriptVariable("UI_EnableStoreNotification", 1);
                SetPersistentScriptVariable("UI_EnableAddFuelButton", 1);
                SetPersistentScriptVariable("UI_EnableUserXPMeter", 1);
                SetPersistentScriptVariable("UI_EnableAddBuilderButton", 1);
                
                SetPersistentScriptVariable("L2SundownCounterTutorialComplete", 1);

                // Defense advisor stuff
                SetPersistentScriptVariable("L2AlmostSundownComplete", 1);
                SetPersistentScriptVariable("L2AlmostSunriseComplete", 1);
                SetPersistentScriptVariable("TutorialBunkerLevel2Complete", 1);
                
                // Unlock steel mission
                SetPersistentScriptVariable("L2IntroBuildSteelComplete", 1);
                SetPersistentScriptVariable("L2SteelMissionComplete", 1);
                SetPersistentScriptVariable("L2SteelMissionSelectIntroComplete", 1);
                SetPersistentScriptVariable("L2SteelMissionResultsComplete", 1);
                SetPersistentScriptVariable("L2SteelStorageComplete", 1);

                // Unlock ammo mission
                SetPersistentScriptVariable("L2IntroBuildAmmoComplete", 1);
                SetPersistentScriptVariable("L2AmmoMissionComplete", 1);
                SetPersistentScriptVariable("L2AmmoMissionSelectIntroComplete", 1);
                SetPersistentScriptVariable("L2AmmoMissionResultsComplete", 1);
                SetPersistentScriptVariable("L2AmmoStorageComplete", 1);

                // Upgrade the pop cap
                SetPersistentScriptVariable("L2PopulationComplete", 1);
                SetPersistentScriptVariable("L2PopulationUpgradeComplete", 1);
                
                // Finish out level
                SetPersistentScriptVariable("L2UpgradeTownHallComplete", 1);
                SetPersistentScriptVariable("L2UseACowComplete", 1);
                SetPersistentScriptVariable("L2UseACowClaimComplete", 1);
                SetPersistentScriptVariable("L2BuildDiscoComplete", 1);
                
                SetPersistentScriptVariable("L2DecoyScreenIntroComplete", 1);
                
                SetPersistentScriptVariable("L2HurryConstructionExplanationComplete", 1);
                SetPersistentScriptVariable("L2UseUpgradedCannonInDefense", 1);

                // Cow won the last storyline, but hero defense results still need to be shown
                SetPersistentScriptVariable("L2UseACowDefendComplete", 1);
                SetPersistentScriptVariable("L2UseUpgradedCannonDefendComplete", 1);

                // Unlock new defense vignette spiels
                SetPersistentScriptVariable("DefenseSteelGuyComplete", 1);
                SetPersistentScriptVariable("DefenseAmmoGuyComplete", 1);
                SetPersistentScriptVariable("DefenseFuelGuyComplete", 1);
                
                // Build advisors
                SetPersistentScriptVariable("BuildSteelPopupsComplete", 1);
                SetPersistentScriptVariable("BuildSteelStoragePopupsComplete", 1);
                SetPersistentScriptVariable("BuildAmmoStoragePopupsComplete", 1);

                SetPersistentScriptVariable("UpgradeCannonPopupsComplete", 1);

                SetPersistentScriptVariable( "ReadyForNotificationPermission", 1 );
            }
            if (mLoginSkipToLevel > 3)
            {
                // Finish dem intro scripts
                SetPersistentScriptVariable("NarrativeRoxyLevel3Complete", 1);
                SetPersistentScriptVariable("L3FirstZombieOutsideComplete", 1);
                SetPersistentScriptVariable("DefensePowGiverComplete", 1);
                SetPersistentScriptVariable("L3OpenObjectivesComplete", 1);
                
                // Skip all the raid intros if requested
                if ( mLoginSkipRaidTutorials )
                {
                    DEBUG_SkipRaidTutorials();
                }
            }
            if (mLoginSkipToLevel > 4)
            {
                if ( !mLoginSkipRaidTutorials )
                {
                    DEBUG_SkipRaidTutorials();
                }

                SetPersistentScriptVariable("L4RaidTutorialMain5Complete", 1);
                SetPersistentScriptVariable("EnableValueBasedObjectives", 1);
                
                SetPersistentScriptVariable("L4AlmostSundownComplete", 1);
                SetPersistentScriptVariable("L4SundownInfoComplete", 1);
                
                SetPersistentScriptVariable("BuildBarracksPopupsComplete", 1);
                SetPersistentScriptVariable("BuildCampPopupsComplete", 1);

                SetPersistentScriptVariable("L3NameYourselfComplete", 1);
            }
            if (mLoginSkipToLevel > 6)
            {
                SetPersistentScriptVariable("NarrativeAmmoLevel2Complete", 1);
                SetPersistentScriptVariable("NarrativePopulationLevel1Complete", 1);
            }

            // Mission unlocks wait for the mission manager's info, so only a handler is registered
            // here.
            DEBUG_WaitForMissions();

            BuildHud.SetupBuildingState();
        }
    }

    /// <summary>
    /// Marks every raid tutorial chain finished so none of them start.
    /// </summary>
    private void DEBUG_SkipRaidTutorials()
    {
        // Time to kick off the raid tutorials
        SetPersistentScriptVariable("L4RaidHeroIntroComplete", 1);
        SetPersistentScriptVariable("L4RaidTutorialIntroComplete", 1);
        SetPersistentScriptVariable("L4RaidTutorialIntroFinishComplete", 1);
        SetPersistentScriptVariable("L4RaidTutorialMain1Complete", 1);
        SetPersistentScriptVariable("L4RaidTutorialMain2Complete", 1);
        SetPersistentScriptVariable("L4RaidTutorialMain3Complete", 1);
        SetPersistentScriptVariable("L4RaidTutorialMain4Complete", 1);
        SetPersistentScriptVariable("L4RaidTutorialMainFinishComplete", 1);
        SetPersistentScriptVariable("L4RaidUnitTrainIntroComplete", 1);
    }

    private void DEBUG_WaitForMissions()
    {
        MissionManager mgr = this.BuildMode.MissionManager;
        mgr.MissionInfoUpdated += new MissionManager.MissionInfoUpdatedEventHandler( DEBUG_SkipMissionUnlocks );
    }

    /// <summary>
    /// Detaches itself first so it runs on the first mission update only, then unlocks each rescue
    /// mission whose bunker level is at or below the skip target, e.g. levels 1 to 3 for a target
    /// of 3.
    /// </summary>
    private void DEBUG_SkipMissionUnlocks( MissionManager missionManager, EventArgs e )
    {
        // This only needs to happen once, so release it
        missionManager.MissionInfoUpdated -= new MissionManager.MissionInfoUpdatedEventHandler( DEBUG_SkipMissionUnlocks );

        foreach( MissionInfo mission in missionManager.Missions )
        {
            if( mission.BunkerLevel <= mLoginSkipToLevel )
            {
                World.ScriptManager.SetPersistentScriptVariable( "UI_UnlockedRescueMission_" + mission.Id, 1 );
            }
        }
    }

    /// <summary>
    /// Only while building: reuses the login-skip path, so the next Update frames request a full
    /// town-hall upgrade at the current bunker level, with everything upgraded, until it reports
    /// finished.
    /// </summary>
    public void DEBUG_UpgradeAllBuildingsToMax( DebugMenuButtonInfo buttonInfo )
    {
        if (BuildMode.gameObject.activeSelf && BuildMode.State == BuildModeBase.BuildState.Building)
        {
            mLoginSkipTutorial = true;
            mLoginSkipToLevelUpgradeEverything = true;
            mLoginSkipToLevel = World.Bunker.Level;
        }
    }
    #endregion
}
