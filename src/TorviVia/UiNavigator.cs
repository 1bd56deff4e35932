/*
 * Runs the game's UI navigation: it opens screens and popups fetched from a content manager, keeps
 * a stack of the screens that have been navigated to, and routes the Escape key to whichever
 * screen is on top. Screens opened through SetNewScreen are pushed onto the stack, and only the
 * top screen has OnEscapePressed attached to its EscapePressed event; when that screen raises the
 * event, the navigator pops it and attaches the handler to the screen underneath. Popups are not
 * shown straight away: the ShowPopup... methods put parameter objects in a queue, and Update shows
 * one at a time, only when no popup is open and the mode-transition overlay is inactive. Awake
 * must create the queue and Start must seed the stack with the build HUD before anything is
 * pushed, because Update and SetNewScreen peek at the stack. Some content, such as the character
 * popup, the under-attack screen, the toolbars and the HUDs, is shown directly and never enters
 * the stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
    /// <summary>
    /// A scene component, so Unity calls Awake, Start and Update on it. Most public methods follow
    /// one pattern: look up a content object by id, get its component, call Show on it, and usually
    /// push it with SetNewScreen.
    /// </summary>
    public class UiNavigator : MonoBehaviour
    {
        /// <summary>
        /// Backing field for BuildMode. While it is null or its game object is inactive, the rescue
        /// mission, play now and unit training screens are not opened.
        /// </summary>
        private BuildMode mBuildMode;

        // These should be set in the editor.
        public UiContentManager ContentManager;
        /// <summary>
        /// While this overlay reports IsActive, Update neither forwards Escape nor takes anything
        /// from the popup queue, so queued popups wait until the transition ends.
        /// </summary>
        public ModeTransitionOverlay mTransitionOverlay;
        /// <summary>
        /// Flipped only by DebugToggleScreenStackDisplay, and the DebugScreenStack label's active
        /// state follows it.
        /// </summary>
        public bool DebugDisplayScreenStack;
        /// <summary>
        /// Cleared and shown or hidden by DebugToggleScreenStackDisplay.
        /// </summary>
        public UILabel DebugScreenStack;

        /// <summary>
        /// Plain get and set with no side effects. Other code assigns it, and the screens that need
        /// build mode check it for null and for an active game object each time they open.
        /// </summary>
        public BuildMode BuildMode 
        { 
            get
            {
                return mBuildMode;
            }

            set
            {
                mBuildMode = value;
            }
        }

        /// <summary>
        /// First in, first out: popups appear in the order their ShowPopup... methods were called.
        /// Created in Awake, filled only by EnqueuePopup and drained by Update.
        /// </summary>
        private Queue<UiPopupParamsBase> mPopupQueue;

        /// <summary>
        /// Taken from the content manager in Start. While its InvisibleCollider object is active,
        /// Update does not pass Escape to the top screen.
        /// </summary>
        private ScrimManagerController mScrimManager;
        /// <summary>
        /// The build HUD, pushed first in Start. OnEscapePressed pops only while the stack holds
        /// more than one screen, so this bottom entry is never popped by Escape.
        /// </summary>
        private UiBuildHud mBaseScreen;
        /// <summary>
        /// Top of the stack is the screen that currently receives Escape. Every push goes through
        /// SetNewScreen and every pop through OnEscapePressed, and both move the EscapePressed
        /// subscription so that only the top screen carries it.
        /// </summary>
        private Stack<UiScreenBase> mScreenStack;

        //Delegates
        public delegate void ScreenStackPoppedDelegate(UiScreenBase poppedScreen);
        /// <summary>
        /// Both delegates receive the screen that moved: the popped delegate gets the screen that
        /// has just been removed from the stack, and the pushed delegate gets the screen that is
        /// now on top.
        /// </summary>
        public delegate void ScreenStackPushedDelegate(UiScreenBase pushedScreen);

        //Events
        public event ScreenStackPoppedDelegate ScreenStackPopped;
		/// <summary>
		/// Raised by SetNewScreen as its last step, after the subscriptions have moved and the
		/// previous top screen has been told it left the top. ScreenStackPopped is likewise raised
		/// last in OnEscapePressed.
		/// </summary>
		public event ScreenStackPushedDelegate ScreenStackPushed;
		
		/// <summary>
		/// Seeds the stack with the build HUD so that later Peek calls have something to return. A
		/// Peek on an empty Stack throws, and both Update and SetNewScreen peek without checking
		/// the count.
		/// </summary>
		public void Start()
		{
			mScreenStack = new Stack<UiScreenBase>();
			// GetUiContent returns a GameObject, so each lookup is followed by GetComponent to
			// reach the script on it.
			mScrimManager = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
			mBaseScreen = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_BUILD).GetComponent<UiBuildHud>();
			// The HUD must be pushed before any SetNewScreen call, because SetNewScreen detaches
			// the handler from whatever screen it peeks at first.
			mScreenStack.Push(mBaseScreen);
			// The pushed HUD can be null if the content object has no UiBuildHud component. In
			// that case no handler is attached, and the stack still holds one entry.
			if (mScreenStack.Peek() != null)
			{
				mScreenStack.Peek().EscapePressed += OnEscapePressed;
			}
			// Adds a UI entry to the debug menu that calls DebugToggleScreenStackDisplay.
			DebugMenu.Instance.RegisterDebugMenuItem("UI", "Toggle Screen Stack Display", DebugToggleScreenStackDisplay, true);
		}

		/// <summary>
		/// Empties the stack, base HUD included. After this, SetNewScreen and the Escape check in
		/// Update have nothing to peek at until Start seeds the stack again.
		/// </summary>
		public void Destroy()
		{
			mScreenStack.Clear();
		}

		/// <summary>
		/// Unity runs every Awake before any Start, so the queue already exists when other objects
		/// call the ShowPopup... methods from their own Start.
		/// </summary>
		public void Awake()
        {
            mPopupQueue = new Queue<UiPopupParamsBase>();
        }

        /// <summary>
        /// Runs every frame in this order: check the transition overlay, check the scrim and
        /// Escape, then check the popup queue. At most one popup is dequeued per frame, and only
        /// while ArePopupsOpen is false. For example, if three popups are enqueued in one frame,
        /// the first shows on the next Update and the other two wait until it closes.
        /// </summary>
        public void Update()
        {
            if (mTransitionOverlay.IsActive == false)
            {
                // Analyze UI Scrim Manager for closing top level UIs.
                if (mScrimManager == null ||
                    mScrimManager.InvisibleCollider == null ||
                    mScrimManager.InvisibleCollider.activeSelf == false)
                {
                    // If the Esc key has been pressed to close menus, send an exit to the top screen.
                    if (Input.GetKeyDown(KeyCode.Escape) && mScreenStack.Peek() != null)
                    {
                        // The top screen decides what Escape means. If it responds by raising
                        // EscapePressed, OnEscapePressed pops it.
                        mScreenStack.Peek().HandleEscapePressed();
                    }
                }

                // Check to see if any popups need to be displayed.
                if (mPopupQueue.Count > 0 && !ArePopupsOpen())
                {
                    // The popup is removed from the queue before it is shown, so a popup that is
                    // closed later is not shown again.
                    ShowPopup(mPopupQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Buildings open the shared building panel in info mode (true). Heroes are recognised by
        /// their definition name rather than by type. Any other entity opens nothing.
        /// </summary>
        public void ShowInfoPopupForEntity(EntityBase entity)
        {
            EntityDefinition def = entity.EntityDefinition;
            if (entity is BuildingBase)
            {
                // Passing true asks the panel for its info screen. ShowUpgradePopupForEntity
                // passes false for the same panel.
                ShowBuildingUpgradeInfoScreen(entity as BuildingBase, true);
            }
            else if (def.Name == "Hero" || def.Name == "Hero Female")
            {
                // The as cast gives null when the entity is not a Hero, and that null reaches
                // ShowHeroInfoScreen unchanged.
                ShowHeroInfoScreen(entity as Hero);
            }
        }

        /// <summary>
        /// Same dispatch as the info version, but only for buildings and with false, so the panel
        /// opens on its upgrade view.
        /// </summary>
        public void ShowUpgradePopupForEntity(EntityBase entity)
        {
            if (entity is BuildingBase)
            {
                ShowBuildingUpgradeInfoScreen(entity as BuildingBase, false);
}
        }

        /// <summary>
        /// Picks one upgrade or info panel for the building, shows it and pushes it. The branches
        /// are tested in order and the first match wins. The bunker is compared by reference before
        /// any type test, so it always gets the town hall panel. A building that is both Armed and
        /// a Trap gets the weapon panel because Armed is tested first. Buildings that are not
        /// Building, Wall or Barricade open nothing.
        /// </summary>
        private void ShowBuildingUpgradeInfoScreen(BuildingBase building, bool shouldGetInfoScreen)
        {
            // Each branch assigns this and upgradeScript before calling Show and SetNewScreen. All
            // branches use the same Show(building, shouldGetInfoScreen) signature through the
            // shared base type.
            GameObject popupInfo = null;

            if (building.IsOfType(EntityType.Building) || building.IsOfType(EntityType.Wall) ||
                building.IsOfType(EntityType.Barricade))
            {
                UiUpgradeBuildingBase upgradeScript = null;

                // Reference equality with the world's Bunker instance, not a type check.
                if (building == World.Instance.Bunker)
                {
                    popupInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_TOWN_HALL);
                    upgradeScript = popupInfo.GetComponent<UiUpgradeTownHall>();
                    upgradeScript.Show(building, shouldGetInfoScreen);
                    SetNewScreen(upgradeScript);
                }
                else if (building.IsOfType(EntityType.Camp) || building.IsOfType(EntityType.Graveyard) ||
                         building.IsOfType(EntityType.ResearchLab))
                {
                    popupInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_RAID_BUILDING);
                    upgradeScript = popupInfo.GetComponent<UiUpgradeRaidBuilding>();
                    upgradeScript.Show(building, shouldGetInfoScreen);
                    SetNewScreen(upgradeScript);
        }
                else if (building.IsOfType(EntityType.Armed))
                {
                    popupInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_WEAPON);
                    upgradeScript = popupInfo.GetComponent<UiUpgradeWeapon>();
                    upgradeScript.Show(building, shouldGetInfoScreen);
                    SetNewScreen(upgradeScript);
                }
                else if (building.IsOfType(EntityType.Trap))
                {
                    popupInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_TRAP);
                    upgradeScript = popupInfo.GetComponent<UiUpgradeTrap>();
                    upgradeScript.Show(building, shouldGetInfoScreen);
                    SetNewScreen(upgradeScript);
                }
                else if (building.IsOfType(EntityType.Factory) || building.IsOfType(EntityType.PCGenerator) ||
                         building.IsOfType(EntityType.Storage))
                {
                    popupInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_RESOURCE_BUILDING);
                    upgradeScript = popupInfo.GetComponent<UiUpgradeResourceBuilding>();
                    upgradeScript.Show(building, shouldGetInfoScreen);
                    SetNewScreen(upgradeScript);
                }
                else
                {
                    // Fallback for every other building. The building's template is looked up by
                    // definition name, and its level-1 definition decides between the trap
                    // building, decoy and support panels.
                    BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName(building.EntityDefinition.Name);
                    // Level 1 is used, not the building's current level. If no level-1 definition
                    // exists, the trap and decoy tests are skipped and the support panel is
                    // chosen.
                    BuildingDefinition thisLevelDef = template.FindDefinitionByLevel(1);

                    bool isTrapBuilding = false;

                    if (thisLevelDef != null)
                    {
                        // The dictionary is keyed by building name and holds the buildings this
                        // one unlocks at its level 1. Only the keys are read here.
                        Dictionary<string, int> unlockedBuildings = BuildModeVariables.Instance().GetUnlockedBuildingsAtGatingBuildingLevel(thisLevelDef.Level, thisLevelDef.Name);

                        if (unlockedBuildings != null)
                        {
                            // determine if this building unlocks any trap buildings
                            foreach (string buildingName in unlockedBuildings.Keys)
                            {
                                // Each unlocked building is judged by its own level-1 definition.
                                // The first Trap found sets the flag and stops the loop.
                                BuildingDefinition buildingLevelDef = BuildingTemplateModel.Instance().GetTemplateByName(buildingName).FindDefinitionByLevel(1);

                                if (buildingLevelDef.IsOfType(EntityType.Trap))
                                {
                                    isTrapBuilding = true;
                                    break;
                                }
                            }
                        }
                    }

                    // A building that unlocks at least one trap takes precedence over the decoy
                    // test below.
                    if (isTrapBuilding)
                    {
                        popupInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_TRAP_BUILDING);
                        upgradeScript = popupInfo.GetComponent<UiUpgradeTrapBuilding>();
                        upgradeScript.Show(building, shouldGetInfoScreen);
                        SetNewScreen(upgradeScript);
                    }
                    else if (thisLevelDef != null && SpellTemplateModel.Instance().GetTemplateForBuilding(thisLevelDef.Name) != null)
                    {
                        popupInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_DECOY_BUILDING);
                        upgradeScript = popupInfo.GetComponent<UiUpgradeDecoyBuilding>();
                        upgradeScript.Show(building, shouldGetInfoScreen);
                        SetNewScreen(upgradeScript);
                    }
                    else
                    {
                        // all other types of buildings fall through to here
                        popupInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_SUPPORT_BUILDING);
                        upgradeScript = popupInfo.GetComponent<UiUpgradeSupportBuilding>();
                        upgradeScript.Show(building, shouldGetInfoScreen);
                        SetNewScreen(upgradeScript);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the world building selection, opens the store on the PC page, pushes it, then
        /// sends a store-visit telemetry event. The three store methods differ only in the page and
        /// the source label they report.
        /// </summary>
        public void ShowStorePC()
        {
            ClearBuildingSelection();
            Store store = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_STORE).GetComponent<Store>();
            store.Show(Store.StorePage.PAGE_PC);
            SetNewScreen(store);
            
            // Telemetry is sent after the store is shown and pushed, so the event goes out only
            // once the screen change has been made.
            Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateStoreVisitEvent("PurchasePCButton"));
        }

        /// <summary>
        /// Opens the store on the resource page and reports the builders button as the source.
        /// </summary>
        public void ShowStoreRes()
        {
            ClearBuildingSelection();
            Store store = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_STORE).GetComponent<Store>();
            store.Show(Store.StorePage.PAGE_RES);
            SetNewScreen(store);
        
            Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateStoreVisitEvent("AddBuildersButton"));
}

        /// <summary>
        /// Opens the store on its home page and reports the store button as the source.
        /// </summary>
        public void ShowStore()
        {
            ClearBuildingSelection();
            Store store = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_STORE).GetComponent<Store>();
            store.Show(Store.StorePage.PAGE_HOME);
            SetNewScreen(store);
            
            Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateStoreVisitEvent("StoreButton"));
        }

        public void ShowPopupRateApp()
        {
            // Queued like every other popup here, so the prompt waits behind any popup that is
            // already open or queued.
            EnqueuePopup(new UiPopupParamsRateApp());
        }

        /// <summary>
        /// The options array is stored in the params object and passed to GenericPopup.Show when
        /// Update dequeues it. Calling with no options gives an empty array.
        /// </summary>
        public void ShowPopupGeneric(string title, string message, bool showAdvisorIcon, bool allowClose = true, params GenericPopup.GenericPopupOption[] options)
        {
            EnqueuePopup(new UiPopupParamsGeneric(title, message, showAdvisorIcon, allowClose, options));
        }

        /// <summary>
        /// Defaults are pose 1, no completion callback, no leave-open, timeout 0 and the scrim
        /// enabled. All of them are copied into the params and passed to AdvisorPopup.Show at
        /// dequeue time.
        /// </summary>
        public void ShowPopupAdvisor(string title, string message, int poseId = 1,
                                    System.Action completeCallback = null, bool leaveOpen = false, int timeout = 0, bool scrimEnabled = true)
        {
            EnqueuePopup(new UiPopupParamsAdvisor(title, message, poseId, completeCallback, leaveOpen, timeout, scrimEnabled));
        }

        /// <summary>
        /// Always uses the Fuel currency type. Whether the player has enough is not decided here;
        /// ShowPopup works that out when the popup is actually displayed.
        /// </summary>
        public void ShowConfirmationPopupSpendPremiumCurrency(string title, string message, int amount, 
                                                              EventDelegate onOk = null, EventDelegate onCancel = null)
        {
            EnqueuePopup(new UiPopupParamsSpendPCConfirmation(title, message, SpendPCConfirmationPopup.CurrencyType.Fuel, 
                                                              amount, onOk, onCancel));
        }

        public void ShowConfirmationPopupSpendResource(string title, string message, int amount, ResourceType resourceType,
                                                       EventDelegate onOk = null, EventDelegate onCancel = null)
        {
            // Ammo maps to the Ammo currency type, and every other resource type maps to Steel.
            if (resourceType == ResourceType.Ammo)
            {
                EnqueuePopup(new UiPopupParamsSpendPCConfirmation(title, message, SpendPCConfirmationPopup.CurrencyType.Ammo,
                                                                  amount, onOk, onCancel));
            }
            else
            {
                EnqueuePopup(new UiPopupParamsSpendPCConfirmation(title, message, SpendPCConfirmationPopup.CurrencyType.Steel,
                                                                  amount, onOk, onCancel));
            }
        }

        public void ShowPopupBuildersBusy(EventDelegate onOk, EventDelegate onCancel = null)
        {
            // onOk is required and onCancel optional. Both go to BuildersBusyPopup.Show unchanged.
            EnqueuePopup(new UiPopupParamsBuildersBusy(onOk, onCancel));
        }

        public void ShowPopupInsufficientPremiumCurrency(EventDelegate onOk = null, EventDelegate onCancel = null)
        {
            // Both callbacks are optional and are passed through to the popup.
            EnqueuePopup(new UiPopupParamsInsufficientPremiumCurrency(onOk, onCancel));
        }

        /// <summary>
        /// This overload names a resource and leads to
        /// InsufficientResourcePopup.Show(resourceType).
        /// </summary>
        public void ShowPopupInsufficientResources(ResourceType resourceType)
        {
            EnqueuePopup(new UiPopupParamsInsufficientResource(resourceType));
        }

        /// <summary>
        /// This overload names no resource and leads to the parameterless Show on the same popup
        /// content.
        /// </summary>
        public void ShowPopupInsufficientResources()
        {
            EnqueuePopup(new UiPopupParamsInsufficientResourceGeneric());
        }

        public void ShowPopupPurchaseConfirmation(string message)
        {
            // The message decides which Show overload ShowPopup uses.
            EnqueuePopup(new UiPopupParamsPurchaseConfirmation(message));
        }

        public void ShowPopupPurchaseConfirmation()
        {
            // A null message makes ShowPopup call the parameterless Show on the purchase popup.
            EnqueuePopup(new UiPopupParamsPurchaseConfirmation(null));
        }

        public void ShowStoreRewardsPopup(StoreReward reward)
        {
            // The reward object is held in the params until the popup is dequeued.
            EnqueuePopup(new UiPopupParamsStoreRewards(reward));
        }
    
        /// <summary>
        /// Shown immediately, neither queued nor pushed, so Escape does not reach it through the
        /// stack. ArePopupsOpen does count it, so queued popups wait while it is active.
        /// </summary>
        public void ShowCharacterPopup(string unitAssetName, string unitLocName, string unitLocDescription, 
                                       System.Action onOk, bool showAdvisorIcon=true)
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_CHARACTER);
            CharacterPopup popup = obj.GetComponent<CharacterPopup>();
            popup.Show(unitAssetName, unitLocName, unitLocDescription, onOk, showAdvisorIcon);
        }

        /// <summary>
        /// Shown directly and not pushed. The countdown is passed straight to the screen.
        /// </summary>
        public void ShowUnderAttackScreen(float countdownSeconds)
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_UNDER_ATTACK);
            UiUnderAttack underAttackScreen = obj.GetComponent<UiUnderAttack>();
            underAttackScreen.Show(countdownSeconds);
        }

        /// <summary>
        /// Hides the same content object that ShowUnderAttackScreen uses. The stack is not touched.
        /// </summary>
        public void HideUnderAttackScreen()
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_UNDER_ATTACK);
            UiUnderAttack underAttackScreen = obj.GetComponent<UiUnderAttack>();
            underAttackScreen.Hide();
        }

        /// <summary>
        /// Shown directly with the list and not pushed. AreScreensOpen still reports it while it is
        /// active.
        /// </summary>
        public void ShowMissedAttacksScreen(List<RaidLogEntry> missedAttacks)
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_MISSED_ATTACKS);
            UiMissedAttacks missedAttacksScreen = obj.GetComponent<UiMissedAttacks>();
            missedAttacksScreen.Show(missedAttacks);
        }

        /// <summary>
        /// Hides the missed-attacks content. The stack is not touched.
        /// </summary>
        public void HideMissedAttacksScreen()
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_MISSED_ATTACKS);
            UiMissedAttacks missedAttacksScreen = obj.GetComponent<UiMissedAttacks>();
            missedAttacksScreen.Hide();
        }

        /// <summary>
        /// Uses the same hero hub as ShowHeroUpgradeScreen; ShowInfo and ShowUpgrade choose the
        /// view. Each call pushes the hub with SetNewScreen.
        /// </summary>
        public void ShowHeroInfoScreen(Hero hero)
        {
            GameObject screenObj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HERO_HUB);
            UiHeroScreen heroSelectionScreen = screenObj.GetComponent<UiHeroScreen>();
            heroSelectionScreen.ShowInfo(hero);
            SetNewScreen(heroSelectionScreen);
        }

        /// <summary>
        /// Same hub and same push as ShowHeroInfoScreen, opened on the upgrade view.
        /// </summary>
        public void ShowHeroUpgradeScreen(Hero hero)
        {
            GameObject screenObj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HERO_HUB);
            UiHeroScreen heroSelectionScreen = screenObj.GetComponent<UiHeroScreen>();
            heroSelectionScreen.ShowUpgrade(hero);
            SetNewScreen(heroSelectionScreen);
        }

        /// <summary>
        /// The building selection is cleared before the build-mode check, so it is cleared even
        /// when the screen does not open. A value of -1 is passed through when no mission should
        /// take focus.
        /// </summary>
        public void ShowRescueMissionScreen(int initialFocusedMissionId = -1)
        {
            ClearBuildingSelection();

            // dont show the rescuemission screen for special buildmode situations
            if (BuildMode != null && BuildMode.gameObject.activeSelf)
            {
                UiRescueMissionSelection rescueMissionSelectionScreen = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_RESCUEMISSION_SELECTION).GetComponent<UiRescueMissionSelection>();
                // The mission manager and active mission come from BuildMode, which is why the
                // screen needs BuildMode to be set and active.
                rescueMissionSelectionScreen.Show(World.GetInstance(), BuildMode.MissionManager, BuildMode.ActiveMission, initialFocusedMissionId);
                SetNewScreen(rescueMissionSelectionScreen);
            }
        }

        /// <summary>
        /// Shown directly and not pushed, so Escape does not close it through the stack.
        /// </summary>
        public void ShowSelectionContextMenu(EntityBase selectedEntity)
        {
            SelectionContextMenu selectMenu = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SELECTION_CONTEXT_MENU).GetComponent<SelectionContextMenu>();
            selectMenu.ShowMenu(World.GetInstance(), selectedEntity);
        }

        /// <summary>
        /// Hides the same context menu. The stack is not touched.
        /// </summary>
        public void HideSelectionContextMenu()
        {
            SelectionContextMenu selectMenu = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SELECTION_CONTEXT_MENU).GetComponent<SelectionContextMenu>();
            selectMenu.HideMenu();
        }

        /// <summary>
        /// The screen receives this navigator, so it can open further screens itself. It opens only
        /// when BuildMode is set and active.
        /// </summary>
        public void ShowPlayNowScreen()
        {
            if (BuildMode != null && BuildMode.gameObject.activeSelf)
            {
                UiPlayNow playNowScreen = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_PLAY_NOW).GetComponent<UiPlayNow>();
                playNowScreen.Show(this);
                SetNewScreen(playNowScreen);
            }
        }

        /// <summary>
        /// Takes stats and a poster asset id. The other overload takes a mission log entry. Both
        /// show the same content and push it.
        /// </summary>
        public void ShowDefenseResults(DefenseStats stats, string missionPosterAssetId, bool shouldShowPlayAgainButton = false)
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_DEFENSE_RESULTS);
            DefenseResults resultsScreen = obj.GetComponent<DefenseResults>() as DefenseResults;
            resultsScreen.Show(stats, missionPosterAssetId, shouldShowPlayAgainButton);
            SetNewScreen(resultsScreen);
        }

        /// <summary>
        /// Shows results from a saved mission log entry instead of live stats.
        /// </summary>
        public void ShowDefenseResults(MissionLogEntry summary, bool shouldShowPlayAgainButton = false)
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_DEFENSE_RESULTS);    
            DefenseResults resultsScreen = obj.GetComponent<DefenseResults>() as DefenseResults;
            resultsScreen.Show(summary, shouldShowPlayAgainButton); // Will set the summary
            SetNewScreen(resultsScreen);
        }

        /// <summary>
        /// Spell HUD calls are skipped when the HUD content or its component is missing, and the
        /// HUD is never pushed.
        /// </summary>
        public void ShowSpellHud(List<Spell> spellList)
        {
            SpellHud spellHud = GetSpellHud();
            if (null != spellHud)
            {
                spellHud.Show(spellList);
            }
        }

        /// <summary>
        /// Hides the HUD when it is present and does nothing otherwise.
        /// </summary>
        public void HideSpellHud()
        {
            SpellHud spellHud = GetSpellHud();
            if (null != spellHud)
            {
                spellHud.Hide();
            }
        }

        /// <summary>
        /// Turns input on the spell HUD on or off when it is present.
        /// </summary>
        public void EnableSpellHudInput(bool enable)
        {
            SpellHud spellHud = GetSpellHud();
            if (null != spellHud)
            {
                spellHud.EnableInput(enable);
            }
        }

        /// <summary>
        /// Returns null both when the content id gives no object and when that object has no
        /// SpellHud component, so callers need only one null check.
        /// </summary>
        private SpellHud GetSpellHud()
        {
            GameObject hudObject = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_SPELLS);
            return (null != hudObject) ? hudObject.GetComponent<SpellHud>() : null;
        }

        /// <summary>
        /// Looks up the world object by name on every call with GameObject.Find. The scene must
        /// contain an object called SelectBuilding that carries the component.
        /// </summary>
        private void ClearBuildingSelection()
        {
            GameObject gameWorldObject = GameObject.Find("SelectBuilding");
            SelectBuilding selBuilding = gameWorldObject.GetComponent<SelectBuilding>();
            selBuilding.ClearSelection();
        }
        
        /// <summary>
        /// The loader is passed through to the inbox screen, which is then pushed.
        /// </summary>
        public void ShowInboxScreen(UiInboxLoader inboxLoader)
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_INBOX);
            UiInboxScreen screen = obj.GetComponent<UiInboxScreen>();
            screen.Show(inboxLoader);
            SetNewScreen(screen);
        }

        // -- Unit Training

        public void ShowUnitTrainingMenu(Barracks barracks)
        {
            // dont show the unit traing menu for special buildmode situations
            if (BuildMode != null && BuildMode.gameObject.activeSelf)
            {
                // Gathers every Barracks instance from the buildings that the filter returns. The
                // list's capacity is the filtered count, and only Barracks instances are kept.
                List<BuildingBase> graveyards = World.Instance.BuildingList.FilterBuildings(EntityType.Graveyard, EntityType.None);

                List<Barracks> barracksList = new List<Barracks>(graveyards.Count);

                foreach (BuildingBase building in graveyards)
                {
                    if (building is Barracks)
                    {
                        barracksList.Add(building as Barracks);
                    }
                }

                UiUnitTrainingMenu unitTrainingMenu = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_UNIT_TRAINING_MENU).GetComponent<UiUnitTrainingMenu>();
                // The menu receives all the collected barracks, the one the player selected, and
                // the current BuildMode.
                unitTrainingMenu.Show(barracksList, barracks, BuildMode);
                SetNewScreen(unitTrainingMenu);
            }
        }


        /// <summary>
        /// Shows the research menu for the given lab and pushes it.
        /// </summary>
        public void ShowUnitResearchMenu(ResearchBuilding researchLab)
        {
            UiUnitResearchMenu unitResearchMenu = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_UNIT_RESEARCH_MENU).GetComponent<UiUnitResearchMenu>();
            unitResearchMenu.Show(researchLab);
            SetNewScreen(unitResearchMenu);
        }

        /// <summary>
        /// researchLab defaults to null. The back-button callback and the info/upgrade flag go to
        /// the panel unchanged.
        /// </summary>
        public void ShowUnitUpgradeInfo(System.Action backButtonCallback, UnitDefinition unitDef, 
                                        bool isDisplayingInfoScreen, ResearchBuilding researchLab = null)
        {
            UiUpgradeInfoUnit unitUpgradeInfo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_UNIT).GetComponent<UiUpgradeInfoUnit>();
            unitUpgradeInfo.Show(backButtonCallback, unitDef, isDisplayingInfoScreen, researchLab);
            SetNewScreen(unitUpgradeInfo);
        }

        /// <summary>
        /// Shown directly and not pushed. The manifest is passed to the toolbar.
        /// </summary>
        public void ShowRaidTroopToolbar(ArmyManifest armyManifest)
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_RAID_TROOP_TOOLBAR);
            TroopToolbar troopToolbar = obj.GetComponent<TroopToolbar>();
            troopToolbar.Show(armyManifest);
        }

        /// <summary>
        /// The play-again button is hidden unless the caller asks for it. The screen is pushed.
        /// </summary>
        public void ShowRaidResults(RaidResultsInfo resultsInfo, bool shouldShowPlayAgainButton=false)
        {
            GameObject obj = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_RAID_RESULTS);
            RaidResults resultsScreen = obj.GetComponent<RaidResults>();
            resultsScreen.Show(resultsInfo, shouldShowPlayAgainButton);
            SetNewScreen(resultsScreen);
        }

        /// <summary>
        /// Uses the typed GetUiContent overload and checks the result for null. Hiding does not pop
        /// the stack.
        /// </summary>
        public void HideRaidResults()
        {
            RaidResults resultsScreen = ContentManager.GetUiContent<RaidResults>(UiContentManager.UiContentId.CONTENT_RAID_RESULTS);
            if (null != resultsScreen)
            {
                resultsScreen.Hide();
            }
        }

        /// <summary>
        /// Same null-checked lookup as HideRaidResults, for the troop toolbar.
        /// </summary>
        public void HideRaidTroopToolbar()
        {
            TroopToolbar troopToolbar = ContentManager.GetUiContent<TroopToolbar>(UiContentManager.UiContentId.CONTENT_RAID_TROOP_TOOLBAR);
            if (null != troopToolbar)
            {
                troopToolbar.Hide();
            }
        }


        /// <summary>
        /// Shown without a push. AreScreensOpen still reports it while it is active.
        /// </summary>
        public void ShowNameYourselfScreen()
        {
            UiNameYourselfScreen screen = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_NAMEYOURSELF).GetComponent<UiNameYourselfScreen>();

            screen.Show();
        }

        /// <summary>
        /// Every argument is passed straight to the HUD. Reload is enabled unless the caller
        /// disables it.
        /// </summary>
        public void ShowBunkerGunHud(int initialAmmo, float initialProgress, DefenseGameplayStatTracker defenseGameplayStatTracker, PowerupManager powerupManager,
                                     bool hitStreaksEnabled, bool enableReload = true)
        {
            UiBunkerAmmoHud bunkerHud = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_BUNKER_AMMO).GetComponent<UiBunkerAmmoHud>();
            bunkerHud.Show(initialAmmo, initialProgress, defenseGameplayStatTracker, powerupManager, hitStreaksEnabled, enableReload);
        }

        /// <summary>
        /// Hides the HUD and leaves the stack unchanged.
        /// </summary>
        public void HideBunkerGunHud()
        {
            UiBunkerAmmoHud bunkerHud = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_BUNKER_AMMO).GetComponent<UiBunkerAmmoHud>();
            bunkerHud.Hide();
        }

        /// <summary>
        /// Opens the objective list and pushes the HUD. AreScreensOpen checks the ObjectiveList
        /// child rather than the HUD object, because that child is what ShowObjectiveList opens.
        /// </summary>
        public void ShowObjectiveHud()
        {
            UIObjectiveHud objectiveHud = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_OBJECTIVE).GetComponent<UIObjectiveHud>();

            objectiveHud.ShowObjectiveList();
            SetNewScreen(objectiveHud);
        }

        /// <summary>
        /// Opened with Open instead of Show. AreScreensOpen tests the settings screen container id
        /// rather than this content id.
        /// </summary>
        public void ShowSettingsHud()
        {
            UiSettingsScreen settingsHud = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SETTINGS).GetComponent<UiSettingsScreen>();
            settingsHud.Open();
            SetNewScreen(settingsHud);
        }

        /// <summary>
        /// AreScreensOpen already ends by returning ArePopupsOpen, so this returns the same result
        /// as AreScreensOpen alone.
        /// </summary>
        public bool AreScreensOrPopupsOpen()
        {
            return AreScreensOpen() || ArePopupsOpen();
        }

        /// <summary>
        /// Checks activeSelf (the object's own flag, regardless of its parents) on a fixed list of
        /// content and returns true at the first active one. If none is active, the popup check
        /// decides. Content left out of this list does not count as an open screen here.
        /// </summary>
        public bool AreScreensOpen()
        {
            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HERO_HUB).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_DEFENSE_RESULTS).activeSelf)
            {
                return true;
            }

            // The mode-transition overlay counts as an open screen while it is active.
            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_OVERLAY_MODETRANSITION).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_PLAY_NOW).activeSelf)
            {
                return true;
            }

            // Here the lower advisor popup counts as open whenever it is active, without the
            // leave-open exception that ArePopupsOpen applies.
            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_LOWER).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_RESCUEMISSION_SELECTION).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_STORE).activeSelf)
            {
                return true;
            }

            // Only the objective list child counts, not the whole objective HUD.
            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_OBJECTIVE).GetComponent<UIObjectiveHud>().ObjectiveList.gameObject.activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_TOWN_HALL).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_SUPPORT_BUILDING).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_WEAPON).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_RESOURCE_BUILDING).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_DECOY_BUILDING).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_TRAP_BUILDING).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_TRAP).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_RAID_BUILDING).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_UPGRADE_INFO_UNIT).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_INFO_BUILDING_STORAGE).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_INFO_BUILDING_BASIC).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_INFO_BUILDING_PUMPJACK).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_NAMEYOURSELF).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_UNIT_RESEARCH_MENU).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_UNIT_TRAINING_MENU).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_INBOX).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SETTINGS_SCREEN_CONTAINER).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_MISSED_ATTACKS).activeSelf)
            {
                return true;
            }

            return ArePopupsOpen();
        }

        /// <summary>
        /// Update uses this to decide whether the next queued popup may appear. Returns true at the
        /// first active popup content, and false when none is active.
        /// </summary>
        public bool ArePopupsOpen()
        {
            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_GENERIC).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_CHARACTER).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_INSUF_PREM_CURRENCY).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_INSUF_RESOURCES).activeSelf)
            {
                return true;
            }

            // The lower advisor popup counts as open unless it is marked to stay open for the next
            // component and its current message has finished. In that state a queued popup may
            // show while the advisor is still on screen. The return happens in both cases, so the
            // checks below are skipped whenever this content is active.
            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_LOWER).activeSelf)
            {
                AdvisorPopup advisorPopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_LOWER).GetComponent<AdvisorPopup>();
                return !(advisorPopup.LeaveOpenForNextComponent && advisorPopup.IsCurrentMessageComplete());
            }            

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_PURCHASE_CONF).activeSelf)
            {
                return true;
            }
            
            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_SPEND_PREMIUM_CURRENCY_CONFIRMATION).activeSelf)
            {
                return true;
            }

            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_BUILDERS_BUSY).activeSelf)
            {
                return true;
            }
            
            if (ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_STORE_REWARDS).activeSelf)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The only way into the queue. Nothing here removes duplicates, so the same kind of popup
        /// can be queued twice.
        /// </summary>
        private void EnqueuePopup(UiPopupParamsBase popupParams)
        {
            mPopupQueue.Enqueue(popupParams);
        }

        /// <summary>
        /// Dispatches on the params' Type and casts with as, so the Type must match the params
        /// class or the cast gives null. A type with no case shows nothing, and the params have
        /// already been dequeued.
        /// </summary>
        private void ShowPopup(UiPopupParamsBase popupParams)
        {
            switch (popupParams.Type)
            {
                case UiPopupType.Generic:
                {
                    UiPopupParamsGeneric genericParams = popupParams as UiPopupParamsGeneric;
                    GenericPopup genericPopup = ContentManager.GetUiContent (UiContentManager.UiContentId.CONTENT_POPUP_GENERIC).GetComponent<GenericPopup>();
                    genericPopup.Show (genericParams.Title, genericParams.Message, genericParams.ShowAdvisor, 
                                       genericParams.AllowClose, genericParams.Options);
                    SetNewScreen(genericPopup);
                    break;
                }

                case UiPopupType.Advisor:
                {
                    UiPopupParamsAdvisor advisorParams = popupParams as UiPopupParamsAdvisor;
                    AdvisorPopup advisorPopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_LOWER).GetComponent<AdvisorPopup>();
                    // Read before Show, because Show can make the popup visible and this value
                    // must say whether it was visible beforehand.
                    bool wasAdvisorPopupShowing = advisorPopup.IsShowing;
                    advisorPopup.Show(advisorParams.Title, advisorParams.Message, advisorParams.CompleteCallback, 
                                      advisorParams.PoseId, advisorParams.LeaveOpen, advisorParams.TimeOut,
                                      advisorParams.ScrimEnabled);

                    // Only open Advisor Screen if is wasnt already open so previous Esc Close Callbacks stay intact
                    if (wasAdvisorPopupShowing == false)
                    {
                        // An advisor that is already showing is updated in place and not pushed
                        // again, so the screen below it keeps its place and the existing Escape
                        // subscription stays.
                        SetNewScreen(advisorPopup);
                    }

                    break;
                }

                case UiPopupType.SpendPCConfirmation:
                {
                    UiPopupParamsSpendPCConfirmation parms = popupParams as UiPopupParamsSpendPCConfirmation;
                    SpendPCConfirmationPopup unlockPopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_SPEND_PREMIUM_CURRENCY_CONFIRMATION).GetComponent<SpendPCConfirmationPopup>();

                    // Compared when the popup is displayed, not when it was queued. For example,
                    // with a balance of 40 and an amount of 50, haveEnough is false and the popup
                    // is shown in that state.
                    bool haveEnough = (World.Instance.ResourceManager.PremiumCurrencyBalance >= parms.Amount);
                    unlockPopup.Show(parms.Title, parms.Message, parms.Amount, haveEnough, parms.CurrencyType, parms.OnOk, parms.OnCancel);
                    SetNewScreen(unlockPopup);
                    break;
                }

                case UiPopupType.BuildersBusy:
                {
                    UiPopupParamsBuildersBusy parms = popupParams as UiPopupParamsBuildersBusy;
                    BuildersBusyPopup buildersBusyPopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_BUILDERS_BUSY).GetComponent<BuildersBusyPopup>();
                    buildersBusyPopup.Show(parms.OnOk, parms.OnCancel);
                    SetNewScreen(buildersBusyPopup);
                    break;
                }

                case UiPopupType.InsufficientPremiumCurrency:
                {
                    UiPopupParamsInsufficientPremiumCurrency parms = popupParams as UiPopupParamsInsufficientPremiumCurrency;
                    InsufficientPremiumCurrencyPopup lowPCPopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_INSUF_PREM_CURRENCY).GetComponent<InsufficientPremiumCurrencyPopup>();
                    lowPCPopup.Show(parms.OnOk, parms.OnCancel);
                    SetNewScreen(lowPCPopup);
                    break;
                }

                case UiPopupType.InsufficientResource:
                {
                    UiPopupParamsInsufficientResource parms = popupParams as UiPopupParamsInsufficientResource;
                    InsufficientResourcePopup insufResourcePopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_INSUF_RESOURCES).GetComponent<InsufficientResourcePopup>();
                    insufResourcePopup.Show(parms.ResourceType);
                    SetNewScreen(insufResourcePopup);
                    break;
                }

                case UiPopupType.InsufficientResourceGeneric:
                {
                    // Uses the same content as the resource-specific case but calls the
                    // parameterless Show.
                    InsufficientResourcePopup insufResourcePopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_INSUF_RESOURCES).GetComponent<InsufficientResourcePopup>();
                    insufResourcePopup.Show();
                    SetNewScreen(insufResourcePopup);
                    break;
                }

                case UiPopupType.PurchaseConfirmation:
                {
                    UiPopupParamsPurchaseConfirmation parms = popupParams as UiPopupParamsPurchaseConfirmation;
                    PurchaseConfirmationPopup purchasePopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_PURCHASE_CONF).GetComponent<PurchaseConfirmationPopup>();

                    // The null message from the no-argument ShowPopupPurchaseConfirmation overload
                    // selects the parameterless Show.
                    if (parms.Message != null)
                    {
                        purchasePopup.Show(parms.Message);
                    }
                    else
                    {
                        purchasePopup.Show();
                    }

                    SetNewScreen(purchasePopup);
                    break;
                }

                case UiPopupType.StoreRewards:
                {
                    UiPopupParamsStoreRewards parms = popupParams as UiPopupParamsStoreRewards;
                    UiStoreRewardsPopup rewardsPopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_STORE_REWARDS).GetComponent<UiStoreRewardsPopup>();
                    rewardsPopup.Show(parms.Reward);
                    SetNewScreen(rewardsPopup);
                    break;
                }

                case UiPopupType.RateApp:
                {
                    // The rate-app content is not among those ArePopupsOpen checks.
                    RateAppPopup ratePopup = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_POPUP_RATE_APP).GetComponent<RateAppPopup>();
                    ratePopup.Show();
                    SetNewScreen(ratePopup);
                    break;
                }
            }
        }

        /// <summary>
        /// Always updates the text, and activates the label only when it is inactive.
        /// </summary>
        public void ShowModeTransitionFeedbackLabel(string text)
        {
            UILabel feedbackLabel = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_LABEL_MODE_TRANSITION_FEEDBACK).GetComponent<UILabel>();
            feedbackLabel.text = text;
            if (feedbackLabel.gameObject.activeSelf == false)
            {
                feedbackLabel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Deactivates the label only when it is active. Its text is left as it was.
        /// </summary>
        public void HideModeTransitionFeedbackLabel()
        {
            UILabel feedbackLabel = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_LABEL_MODE_TRANSITION_FEEDBACK).GetComponent<UILabel>();
            if (feedbackLabel.gameObject.activeSelf)
            {
                feedbackLabel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the label text and shows or hides the label to match the new flag value. The
        /// debug menu supplies buttonInfo, and it is not read.
        /// </summary>
        public void DebugToggleScreenStackDisplay(DebugMenuButtonInfo buttonInfo)
        {
            DebugDisplayScreenStack = !DebugDisplayScreenStack;
            DebugScreenStack.text = string.Empty;
            DebugScreenStack.gameObject.SetActive(DebugDisplayScreenStack);
        }

        /// <summary>
        /// Pops the top screen only when at least two screens are on the stack, so the base HUD
        /// stays. For example, with the stack HUD, Store, Generic and Escape raised by Generic, the
        /// stack becomes HUD, Store; the Store gets the handler and HandleEnteredTopUiScreenStack,
        /// and then ScreenStackPopped is raised with Generic.
        /// </summary>
        private void OnEscapePressed()
        {
            if (mScreenStack.Count > 1)
            {
                UiScreenBase leavingTopScreen = mScreenStack.Peek();
                // Detached before the pop so that a later EscapePressed from the removed screen
                // cannot pop the stack again.
                leavingTopScreen.EscapePressed -= OnEscapePressed;
                mScreenStack.Pop();
                mScreenStack.Peek().EscapePressed += OnEscapePressed;
                // Called after the handler is attached, so the screen returning to the top is
                // already wired for Escape when it reacts.
                mScreenStack.Peek().HandleEnteredTopUiScreenStack();
                if (null != ScreenStackPopped)
                {
                    ScreenStackPopped(leavingTopScreen);
                }
            }
        }

        /// <summary>
        /// The current top is read before the push so it can lose the handler and receive
        /// HandleLeftTopUiScreenStack. The new screen is attached first, so at least one screen
        /// carries the handler throughout. Callers call the new screen's Show before this, and the
        /// new screen gets no entered callback here.
        /// </summary>
        private void SetNewScreen(UiScreenBase newScreen)
        {
            UiScreenBase currentScreen = mScreenStack.Peek();
            mScreenStack.Push(newScreen);
            mScreenStack.Peek().EscapePressed += OnEscapePressed;
            currentScreen.EscapePressed -= OnEscapePressed;
            currentScreen.HandleLeftTopUiScreenStack();
            if (null != ScreenStackPushed)
            {
                ScreenStackPushed(newScreen);
            }
        }
    }

}
