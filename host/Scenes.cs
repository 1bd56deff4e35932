// The scenes the code loads, written as builders: each creates the GameObjects with the game's components,
// named as other code finds them, and sets the inspector fields the code reads (Scene.Fill does the rest).
// Order of loads: 0 (expansion-file check) -> login -> loading (+ spritemanagerday|night, ui) -> town.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TorviVia;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Holds one builder per scene the player loads. Register has to run before the first load,
    /// because it sets sRoot, which BuildLogin reads, and it adds the unit prefab kinds that every
    /// later Scene looks up. Each builder makes a fresh Scene over the shared Kinds table, creates
    /// objects and sets fields, then calls Fill. Some builders keep working after Fill on fields
    /// that only Fill supplies.
    /// </summary>
    static class Scenes
    {
        /// <summary>
        /// These two names serve both as keys in Register and as the NextScene values set on
        /// LoginView and UiLoader. A scene's registration and the transition into it therefore
        /// always use the same string.
        /// </summary>
        public const string Loading = "loading", Town = "town";

        /// <summary>
        /// One array is shared by the Kinds entry ObjectiveListItemPrefab and the pooled item
        /// BuildUi makes under the objective list. That way the prefab and the pool item carry the
        /// same three components.
        /// </summary>
        static readonly Type[] ObjectiveItem = { typeof(UIObjectiveListItem), typeof(UIWidget), typeof(UIDragScrollView) };
        /// <summary>
        /// Static field initializers run in declaration order. If this array were declared below
        /// Kinds, the road entries in Kinds would hold null instead of these four component types.
        /// </summary>
        static readonly Type[] Road = { typeof(Road), typeof(SpriteState), typeof(SpriteRenderer), typeof(SpriteName) };  // (before Kinds, which uses it)
        /// <summary>Components for GameObject fields ("Type.Field" or "Field"): screens, meters and prefabs.</summary>
        static readonly Dictionary<string, Type[]> Kinds = new Dictionary<string, Type[]>
        {
            // UiContentManager's screens
            ["RaidResults"] = T<RaidResults>(), ["DefenseResults"] = T<DefenseResults>(), ["DecoySelectionScreen"] = T<UiDecoySelectionScreen>(),
            ["HeroHub"] = T<UiHeroScreen>(), ["RescueMissionSelection"] = T<UiRescueMissionSelection>(), ["PlayNowScreen"] = T<UiPlayNow>(),
            ["UiContentManager.Store"] = T<Store>(), ["WorldBuildingSelectionUi"] = T<BuildingSelectionUiManager>(), ["WorldPopEatenIndicator"] = T<PopEatenIndicator>(),
            ["WorldFlyTextManager"] = T<UiFlyTextManager>(), ["WorldFlyIconManager"] = T<UiFlyIconManager>(), ["UiContentManager.BuildHud"] = T<UiBuildHud>(),
            ["BunkerAmmoHud"] = T<UiBunkerAmmoHud>(), ["NonInteractiveMessaging"] = T<UiNonInteractiveMessaging>(), ["UiContentManager.SpellHud"] = T<SpellHud>(),
            ["UiContentManager.RaidHud"] = T<RaidHud>(), ["RaidHudSelection"] = T<RaidSelectionHud>(), ["UiContentManager.RaidReplayHud"] = T<RaidReplayHud>(),
            ["UiContentManager.MissionReplayHud"] = T<MissionReplayHud>(), ["UiContentManager.ModeTransitionOverlay"] = T<ModeTransitionOverlay>(),
            ["PopupCharacter"] = T<CharacterPopup>(), ["PopupGeneric"] = T<GenericPopup>(), ["PopupSpendPremiumCurrencyConfirmation"] = T<SpendPCConfirmationPopup>(),
            ["PopupLower"] = T<AdvisorPopup>(), ["PopupInfoBuildingBasic"] = T<UiInfoBuildingBasic>(), ["PopupInfoBuildingStorage"] = T<UiInfoBuildingStorage>(),
            ["PopupInfoBuildingPumpjack"] = T<UiInfoBuildingPumpjack>(), ["PopupUpgradeInfoTownHall"] = T<UiUpgradeTownHall>(),
            ["PopupUpgradeInfoSupportBuilding"] = T<UiUpgradeSupportBuilding>(), ["PopupUpgradeInfoWeapon"] = T<UiUpgradeWeapon>(),
            ["PopupUpgradeInfoResourceBuilding"] = T<UiUpgradeResourceBuilding>(), ["PopupUpgradeInfoDecoyBuilding"] = T<UiUpgradeDecoyBuilding>(),
            ["PopupUpgradeInfoTrapBuilding"] = T<UiUpgradeTrapBuilding>(), ["PopupUpgradeInfoTrap"] = T<UiUpgradeTrap>(),
            ["PopupUpgradeInfoRaidBuilding"] = T<UiUpgradeRaidBuilding>(), ["PopupUpgradeInfoUnit"] = T<UiUpgradeInfoUnit>(),
            ["PopupInsufficientPremiumCurrency"] = T<InsufficientPremiumCurrencyPopup>(), ["PopupInsufficientResources"] = T<InsufficientResourcePopup>(),
            ["PopupPurchaseConfirmation"] = T<PurchaseConfirmationPopup>(), ["PopupBuildersBusy"] = T<BuildersBusyPopup>(),
            ["PopupStoreRewards"] = T<UiStoreRewardsPopup>(), ["PopupRateApp"] = T<RateAppPopup>(), ["UiContentManager.HeroLabelManager"] = T<UiHeroLabelManager>(),
            ["InboxScreen"] = T<UiInboxScreen>(), ["InboxLoader"] = T<UiInboxLoader>(), ["UiContentManager.ObjectiveHud"] = T<UIObjectiveHud>(),
            ["UiContentManager.HeroHud"] = T<UiHeroHud>(), ["UiContentManager.Settings"] = T<UiSettingsScreen>(),
            ["SelectionContextMenuGo"] = T<SelectionContextMenu>(), ["StartScreenCoverGo"] = T<UiStartScreenCover>(),
            ["UnitTrainingMenu"] = T<UiUnitTrainingMenu>(), ["UnitResearchMenu"] = T<UiUnitResearchMenu>(), ["RaidTroopToolbar"] = T<TroopToolbar>(),
            ["UiContentManager.TownHallShield"] = T<UiTownHallShield>(), ["UiContentManager.ScrimManagerController"] = T<ScrimManagerController>(),
            ["ModeTransitionFeedbackLabel"] = T<UILabel>(), ["NameYourself"] = T<UiNameYourselfScreen>(), ["UnderAttack"] = T<UiUnderAttack>(),
            ["ButtonStore"] = T<StoreButton>(), ["Store.ButtonContainer"] = T<UIWidget>(), ["CategoryButtonPrefab"] = new[] { typeof(StoreCategoryButton), typeof(UIDragScrollView) },
            ["BuildingButtonPrefab"] = new[] { typeof(StoreBuildingButton), typeof(UIDragScrollView) },
            ["LockUiNorthWest"] = T<AnimateFadeOut>(), ["LockUiSouthWest"] = T<AnimateFadeOut>(),
            ["UnlockItemPrefab"] = T<UiUnlockItem>(), ["ResourceCollectionAnim.Label"] = new[] { typeof(UILabel), typeof(TweenAlpha), typeof(TweenPosition) }, ["PopulationRescueAnim.Label"] = new[] { typeof(UILabel), typeof(TweenAlpha), typeof(TweenPosition) },
            ["UiUpgradeTownHall.ScrollViewWidget"] = new[] { typeof(UIWidget), typeof(BoxCollider) },
            ["UiUpgradeTownHall.ScrollView"] = new[] { typeof(UIScrollView), typeof(UIPanel) }, ["PcButtonPrefab"] = new[] { typeof(StorePremiumCurrencyButton), typeof(UIDragScrollView) },
            ["MissedAttacks"] = T<UiMissedAttacks>(), ["ObjectivesList"] = T<UIObjectiveList>(), ["UIObjectiveList.ScrollView"] = new[] { typeof(UIScrollView), typeof(UIPanel) },
            // the build HUD's meters
            ["Meter_Ammo"] = T<UiResourceMeter>(), ["Meter_Steel"] = T<UiResourceMeter>(), ["Meter_PremiumCurrency"] = T<UiPremiumCurrencyMeter>(),
            ["Meter_Population"] = T<UiPopulationMeter>(), ["Meter_Builder"] = T<UiBuilderMeter>(),
            // entity prefabs: the building or unit component, its sprite state and renderer
            ["BuildingTemplateObject"] = E<BuildingBase>(), ["BarracksTemplateObject"] = E<Barracks>(), ["WeaponsLabTemplateObject"] = E<ResearchBuilding>(),
            ["ArmyCampTemplateObject"] = E<ArmyCamp>(), ["WallTemplateObject"] = E<Wall>(), ["MachineGunTemplateObject"] = E<MachineGun>(),
            ["DoubleMachineGunTemplateObject"] = E<MachineGun>(), ["HowitzerTemplateObject"] = E<RangeIndicatedBuilding>(), ["SniperChairTemplateObject"] = E<SniperChair>(),
            ["GateTemplateObject"] = E<Gate>(), ["PumpjackTemplateObject"] = E<ScavengerCamp>(), ["RefineryTemplateObject"] = E<ScavengerCamp>(),
            ["OilDerrickTemplateObject"] = E<ScavengerCamp>(), ["PCGeneratorTemplateObject"] = E<PCGeneratorBuilding>(), ["SteelFactoryTemplateObject"] = E<ScavengerCamp>(),
            ["AmmoFactoryTemplateObject"] = E<ScavengerCamp>(), ["RangeIndicatedBuildingTemplateObject"] = E<RangeIndicatedBuilding>(), ["DiscoBuildingTemplate"] = E<DiscoBuilding>(),
            ["IceCreamBuildingTemplate"] = E<IceCreamBuilding>(), ["SteamrollerBuildingTemplate"] = E<SteamrollerBuilding>(), ["StorageTemplateObject"] = E<BuildingBase>(),
            ["IntersectionTemplate"] = E<Intersection>(), ["ConstructionFenceTemplate"] = T<ConstructionFence>(), ["PitTrapTemplate"] = E<PitTrapBuilding>(),
            ["RoadPlaceableBuildingTemplate"] = E<RoadPlaceableBuilding>(), ["BuilderTrailerTemplate"] = E<BuilderTrailerBuilding>(),
            ["IceCreamTruckTemplate"] = U<IceCreamTruck>(), ["RangeIndicatedUnitTemplate"] = U<RangeIndicatedUnit>(), ["SteamrollerTemplate"] = U<Steamroller>(),
            ["HeroTemplate"] = U<Hero>(),
            // pools: what their prefab carries
            ["OffscreenIndicators.ObjectPrefab"] = T<UiIndicator>(), ["ObjectiveIndicatorPool.ObjectPrefab"] = T<UiIndicator>(),
            ["InfoIndicatorPool.ObjectPrefab"] = T<UiIndicator>(), ["UnitIndicatorPool.ObjectPrefab"] = T<UiUnitIndicator>(),
            ["TargetIndicationParticlePool.ObjectPrefab"] = new[] { typeof(TargetIndicationParticle), typeof(AnimateFadeOut), typeof(SpriteRenderer) }, ["ExplosionPool.ObjectPrefab"] = T<Explosion>(),
            ["FlyTextPool.ObjectPrefab"] = T<FlyTextAnim>(), ["PowerupFlyIconPool.ObjectPrefab"] = T<FlyIconAnim>(),
            ["WeaponStackIndicatorPool.ObjectPrefab"] = T<WeaponStackIndicator>(),
            // other prefabs and copied objects
            ["HealthBarPrefab"] = T<UiHealthBar>(), ["TimerBarPrefab"] = T<UiTimerBar>(), ["ConstructionMeterPrefab"] = T<UiConstructionMeter>(),
            ["HeroLabelPrefab"] = T<UiHeroLabel>(), ["PropertyBarPrefab"] = T<UiPropertyBar>(), ["ExpendedUnitPrefab"] = T<UiExpendedUnit>(),
            ["ResultsListItemPrefab"] = T<UiRescueResultsListItem>(), ["KilledUnitItemPrefab"] = new[] { typeof(UI2DSprite), typeof(UILabel) },
            ["DefenseResults.AnimatedResultItemContainer"] = T<UIWidget>(), ["DefenseResults.ResultsListContainer"] = T<UIWidget>(),
            ["VFX.SpeechBubblePrefab"] = T<SpeechBubbleVFX>(), ["GhostPrefab"] = E<GhostVFX>(), ["TombstonePrefab"] = new[] { typeof(SpriteFader), typeof(SpriteState), typeof(SpriteRenderer) }, ["UiFloatingIconManager.SpeechBubblePrefab"] = T<UiFloatingSpeechBubble>(),
            ["FloatingIconPrefab"] = T<UiFloatingIcon>(), ["UiMovementIndicator.Target"] = T<TweenPosition>(), ["UiMovementIndicator.UITarget"] = T<TweenPosition>(), ["SuperTraderVFXPrefab"] = T<EntityParticleLayerSetter>(), ["BunkerGunScorchMarkPrefab"] = T<SpriteFader>(),
            ["TroopToolButtonPrefab"] = T<TroopToolButton>(), ["UnitResearchMenuButtonPrefab"] = T<UiUnitResearchMenuButton>(),
            ["UnitTrainingMenuButtonPrefab"] = T<UiUnitTrainingMenuButton>(), ["UiRaidLogEntryPrefab"] = T<UiRaidLogEntry>(), ["UiInboxEntryPrefab"] = T<UiInboxEntry>(),
            ["UiRaidLogEntryPortraitPrefab"] = T<UiRaidLogEntryPortrait>(), ["TemplateMessage"] = T<UiNonInteractiveMessage>(),
            ["ObjectiveListItemPrefab"] = ObjectiveItem, ["CreditLabel"] = T<UILabel>(), ["IconSprite"] = T<UI2DSprite>(), ["BunkerMinRangeIndicator"] = new[] { typeof(AnimateFadeOut), typeof(SpriteRenderer) }, ["ChargeIndicator"] = T<SpriteRenderer>(),
            // the building context menu's buttons
            ["CancelConstructionButton"] = T<ScmCancelButton>(), ["FinishConstructionButton"] = T<ScmFinishButton>(), ["InfoButton"] = T<ScmInfoButton>(),
            ["SelectionContextMenuButtonPool.UpgradeButton"] = T<ScmUpgradeButton>(), ["BoostButton"] = T<ScmBoostButton>(), ["OpenButton"] = T<ScmOpenButton>(), ["TrainButton"] = T<ScmTrainButton>(),
            ["ResearchButton"] = T<ScmResearchButton>(), ["SelectionContextMenuButtonPool.RestockButton"] = T<ScmRestockButton>(), ["RestockAllButton"] = T<ScmRestockAllButton>(),
            ["UnstackButton"] = T<ScmUnstackButton>(), ["SwitchToStackedBuildingButton"] = T<ScmSwitchToStackedBuildingButton>(),
            // the terrain's roads
            ["Crossroad"] = Road, ["Crossroad2x2"] = Road, ["RoadEW"] = Road, ["RoadNS"] = Road, ["RoadTemplate"] = Road,
            // the terrain's mover (read nowhere) is none of its own: a second mover in the terrain would take the drags too
            ["Terrain.MoveBuilding"] = new Type[0],
            // screens' buttons named like the context menu's
            ["UiHeroScreen.UpgradeButton"] = T<UIButton>(), ["UnitTrainingQueueTilePrefab"] = T<UiUnitTrainingQueueTile>(),
            ["UiRescueMissionSelection.MissionButtonPrefab"] = new[] { typeof(RescueMissionButton), typeof(UIDragScrollView) }, ["UiRescueMissionSelection.ButtonContainer"] = T<UIWidget>(),
            ["UiRescueMissionSelection.ScrollView"] = new[] { typeof(UIScrollView), typeof(UIPanel) },
        };
        /// <summary>
        /// These prefab names are not in the Kinds initializer. Register gives every one of them
        /// the same kind set: UnitBase, UnitSpriteState and SpriteRenderer.
        /// </summary>
        static readonly string[] UnitPrefabs = { "UnitTemplate", "ZombieTemplate", "DogTemplate", "ProjectileTemplate", "StandardBulletTemplate", "FireMortarTemplate",
            "CrateMortarTemplate", "OilMortarTemplate", "ShockMortarTemplate", "RainbowMortarTemplate", "CureMortarTemplate", "BounceMortarTemplate", "HealMortarTemplate",
            "CowMortarTemplate", "BigMortarTemplate", "WaterBalloonMortarTemplate", "RallyProjectileTemplate", "BasketballProjectileTemplate" };

        /// <summary>
        /// Builds a kind list of a single component. It is used for screens, popups and prefabs
        /// that need only their own behaviour.
        /// </summary>
        static Type[] T<C>() => new[] { typeof(C) };
        /// <summary>
        /// Builds an entity kind list: the component plus SpriteState and SpriteRenderer.
        /// BuildTown's layer loop adds sprite layer children only to factory prefabs that have a
        /// SpriteState, so prefabs built from these lists get layers and prefabs built from T do
        /// not.
        /// </summary>
        static Type[] E<C>() => new[] { typeof(C), typeof(SpriteState), typeof(SpriteRenderer) };
        /// <summary>
        /// Builds a unit kind list: the component plus UnitSpriteState and SpriteRenderer. The
        /// template fields for heroes, trucks and the units in UnitPrefabs use it.
        /// </summary>
        static Type[] U<C>() => new[] { typeof(C), typeof(UnitSpriteState), typeof(SpriteRenderer) };

        /// <summary>
        /// The repository root given to Register. BuildLogin reads data/loc/english.txt under it,
        /// so it must be set before the login scene is built.
        /// </summary>
        static string sRoot;

        /// <summary>
        /// Called once per run, before build index 0 is loaded. It registers every scene the loads
        /// go through: obb, login, loading, the two sprite manager scenes, ui and town.
        /// </summary>
        public static void Register(string root)
        {
            sRoot = root;
            // Called before any builder makes a Scene, with the src folder under the root.
            Scene.ReadNeeds(Path.Combine(root, "src"));
            // This uses the indexer rather than Add. A second Register in the same process
            // therefore overwrites these entries instead of throwing on a duplicate key, and it
            // also replaces any Kinds entry with the same name.
            foreach (string u in UnitPrefabs) Kinds[u] = U<UnitBase>();
            // Build index 0, which Program loads first, holds only an AndroidObbDownloadManager on
            // an object of that name.
            Player.RegisterScene("obb", 0, () => new GameObject("AndroidObbDownloadManager").AddComponent<AndroidObbDownloadManager>());
            // Login, loading and town take build indexes 1 to 3. Login's NextScene is Loading, and
            // UiLoader's NextScene is Town.
            Player.RegisterScene("login", 1, BuildLogin);
            Player.RegisterScene(Loading, 2, BuildLoading);
            // The sprite managers and ui are registered with -1 instead of a build index. The same
            // builder serves day and night, and only its flag differs.
            Player.RegisterScene("spritemanagerday", -1, () => BuildSpriteManagers(false));
            Player.RegisterScene("spritemanagernight", -1, () => BuildSpriteManagers(true));
            Player.RegisterScene("ui", -1, BuildUi);
            Player.RegisterScene(Town, 3, BuildTown);
        }

        /// <summary>A UI root with its camera: NGUI's UIRoot scales to 2/manualHeight, so the camera's size is 1.</summary>
        static Transform UiRoot(Scene s, string name)
        {
            // The UIRoot object, active and at the top level. Its name is the first part of paths
            // such as "UI Root/Camera".
            GameObject root = s.Obj(name, null, true, typeof(UIRoot));
            // The camera is a child named "Camera" that carries both Camera and UICamera. Screens
            // are later parented to it.
            GameObject cam = s.Obj("Camera", root.transform, true, typeof(Camera), typeof(UICamera));
            cam.GetComponent<Camera>().orthographicSize = 1f;
            // Callers parent their screens to the returned camera transform. BuildUi reaches the
            // UIRoot object through its parent.
            return cam.transform;
        }

        /// <summary>
        /// Builds the login scene: a UI root, a LoginView with its screens and buttons, and a
        /// CrashlyticsManager. After login it moves on to the loading scene.
        /// </summary>
        static void BuildLogin()
        {
            Scene s = new Scene(Kinds);
            Transform ui = UiRoot(s, "Login UI");
            LoginView login = s.Obj("LoginView", null, true, typeof(LoginView)).GetComponent<LoginView>();
            login.NextScene = Loading;
            // The English loc file is wrapped as a TextAsset named "English". ReadAllBytes throws
            // if the file is absent under data/loc, so the login scene cannot be built without it.
            login.LocFile = Text("English", File.ReadAllBytes(Path.Combine(sRoot, "data", "loc", "english.txt")));
            // This is built through Player.Prefab rather than the scene. It carries the
            // ServerRequestManager type, whose mRequests list Program's WaitForReply inspects
            // before each frame.
            login.EternalRequestManagerPrefab = Player.Prefab("EternalRequestManager").AddComponent<ServerRequestManager>().gameObject;
            login.SplashScreen = s.Obj("SplashScreen", ui);
            // The acceptance, version update and error screens start inactive. The LoginView shows
            // them by activating them.
            login.AcceptanceScreen = s.Obj("AcceptanceScreen", ui, false, typeof(AgreementScreen));
            login.VersionUpdateScreen = s.Obj("VersionUpdateScreen", ui, false, typeof(VersionUpdate));
            login.ErrorMessagingScreen = s.Obj("ErrorMessagingScreen", ui, false);
            // The retry button, new account button and two labels are active children of the error
            // screen. They become visible whenever the error screen is activated.
            login.RetryButton = s.Obj("RetryButton", login.ErrorMessagingScreen.transform, true, typeof(UIButton)).GetComponent<UIButton>();
            login.NewAccountButton = s.Obj("NewAccountButton", login.ErrorMessagingScreen.transform, true, typeof(UIButton)).GetComponent<UIButton>();
            login.ErrorMessage = s.Obj("ErrorMessage", login.ErrorMessagingScreen.transform, true, typeof(UILabel)).GetComponent<UILabel>();
            login.AccountRecoveryId = s.Obj("AccountRecoveryId", login.ErrorMessagingScreen.transform, true, typeof(UILabel)).GetComponent<UILabel>();
            // No field refers to this object. It only puts a CrashlyticsManager into the scene.
            s.Obj("CrashlyticsManager", null, true, typeof(CrashlyticsManager));
            // Fill runs only after every LoginView field above has been set.
            s.Fill();
        }

        /// <summary>
        /// Builds the loading scene: a UI root, the AsyncLoader with its loading screen, and the
        /// start screen controller.
        /// </summary>
        static void BuildLoading()
        {
            Scene s = new Scene(Kinds);
            Transform ui = UiRoot(s, "Loading UI");
            AsyncLoader loader = s.Obj("AsyncLoader", null, true, typeof(AsyncLoader)).GetComponent<AsyncLoader>();
            loader.NextScene = "ui"; // only needs to be set: LoadUi loads "ui"
            loader.LoadingScreen = s.Obj("LoadingScreen"); // kept (DontDestroyOnLoad) until the town has loaded
            // StartScreenController and UiTimeDelayedActionManager share one object, so the
            // controller's GetComponent calls can reach both.
            StartScreenController start = s.Obj("StartScreenController", null, true, typeof(StartScreenController), typeof(UiTimeDelayedActionManager)).GetComponent<StartScreenController>();
            // The start screen sits under the UI camera and starts inactive. No field is set here;
            // Fill does that.
            s.Obj("StartScreen", ui, false, typeof(UiStartScreen));
            // The loading indicator is a child of the loading screen. It therefore stays with the
            // loading screen for as long as that screen is kept across loads.
            start.LoadingIndicator = s.Obj("LoadingIndicator", loader.LoadingScreen.transform);
            s.Fill();
        }

        /// <summary>
        /// Builds one sprite manager scene: a SpriteManager with one sprite list and an
        /// AnimatorManager. Their names and IsNightManager follow the night flag.
        /// </summary>
        static void BuildSpriteManagers(bool night)
        {
            Scene s = new Scene(Kinds);
            SpriteManager sprites = s.Obj(night ? "SpriteManagerNight" : "SpriteManagerDay", null, true, typeof(SpriteManager)).GetComponent<SpriteManager>();
            sprites.IsNightManager = night;
            // A single SpriteList child, in one array, is given to both DaySprites and
            // NightSprites. The two fields therefore hold the same array instance.
            sprites.DaySprites = sprites.NightSprites = new[] { s.Obj("Sprites", sprites.transform, true, typeof(SpriteList)).GetComponent<SpriteList>() };
            // The AnimatorManager is a separate top-level object that carries the same night flag
            // as the sprite manager.
            s.Obj(night ? "AnimatorManagerNight" : "AnimatorManagerDay", null, true, typeof(AnimatorManager)).GetComponent<AnimatorManager>().IsNightManager = night;
            s.Fill();
        }

        /// <summary>
        /// Builds the ui scene in three stages. First it creates the UiLoader's objects and one
        /// object for each GameObject field of UiContentManager. Then it runs Fill. Last it wires
        /// pools, tweens, event delegates and printers onto fields that Fill has set.
        /// </summary>
        static void BuildUi()
        {
            Scene s = new Scene(Kinds);
            Transform ui = UiRoot(s, "UI Root");
            UiLoader loader = s.Obj("UiLoader", null, true, typeof(UiLoader)).GetComponent<UiLoader>();
            loader.NextScene = Town;
            // ui is the camera, so its parent is the UIRoot object made by UiRoot.
            loader.UiRoot = ui.parent.gameObject;
            loader.UiContentManager = s.Obj("UIContentManager", null, true, typeof(UiContentManager));
            loader.UiEventProxy = s.Obj("UIEventProxy", null, true, typeof(UiEventProxy));
            loader.UiInputProxy = s.Obj("UIInputProxy", null, true, typeof(UiInputProxy));
            loader.UiNavigator = s.Obj("UINavigator", null, true, typeof(UiNavigator));
            loader.UiSpriteManager = s.Obj("UISpriteManager", null, true, typeof(UISpriteManager));
            // A bare object with no components. Only its name exists in the scene.
            s.Obj("LocalizationManager");
            // The screens live under the UI camera, hidden until shown; the managers and world overlays among them run from the start.
            UiContentManager content = loader.UiContentManager.GetComponent<UiContentManager>();
            // Each public GameObject field of UiContentManager gets a new object under the UI
            // camera, named after the field. Screen names printed on a push are therefore field
            // names.
            foreach (FieldInfo f in typeof(UiContentManager).GetFields().Where(f => f.FieldType == typeof(GameObject)))
            {
                // The qualified key is tried first, then the bare field name, and a field with
                // neither gets an object with no components. For example, the Store field finds
                // "UiContentManager.Store", while the DefenseResults field falls back to
                // "DefenseResults".
                Type[] kinds = Kinds.TryGetValue("UiContentManager." + f.Name, out Type[] k) || Kinds.TryGetValue(f.Name, out k) ? k : new Type[0];
                // The active objects are fields whose names start with World, end with Manager or
                // Controller, or are NonInteractiveMessaging or RaidHudSelection. So
                // WorldFlyTextManager, HeroLabelManager and ScrimManagerController start active,
                // while HeroHub and InboxLoader start hidden.
                bool running = f.Name.StartsWith("World") || f.Name.EndsWith("Manager") || f.Name.EndsWith("Controller") || f.Name == "NonInteractiveMessaging" || f.Name == "RaidHudSelection";
                f.SetValue(content, s.Obj(f.Name, ui, running, kinds));
            }
            // The transition overlay gets five inactive UI2DSprite frames, named Frame1 to Frame5
            // in array order.
            ModeTransitionOverlay overlay = content.ModeTransitionOverlay.GetComponent<ModeTransitionOverlay>();
            overlay.ImageFrames = Enumerable.Range(1, 5).Select(i => s.Obj("Frame" + i, overlay.transform, false, typeof(UI2DSprite)).GetComponent<UI2DSprite>()).ToArray();
            BuildingSelectionUiManager selection = content.WorldBuildingSelectionUi.GetComponent<BuildingSelectionUiManager>();
            // Two selection UIs, BuildingSelectionUiA and BuildingSelectionUiB, become children of
            // the selection manager.
            selection.BuildingSelectionUis = new[] { "A", "B" }.Select(n => s.Child(selection.transform, "BuildingSelectionUi" + n, typeof(BuildingSelectionUi)).GetComponent<BuildingSelectionUi>()).ToArray();
            // These objects are not UiContentManager fields. They are made active under the UI
            // camera.
            s.Obj("DebugMenu", ui, true, typeof(DebugMenu));
            s.Obj("FloatingIconManager", ui, true, typeof(UiFloatingIconManager));
            s.Obj("ResourceCollectionAnimManager", ui, true, typeof(UiResourceCollectionAnimManager));
            s.Obj("UiFaceplateManager", ui, true, typeof(UiFaceplateManager));
            // This pool's ObjectPrefab is covered by the Kinds entry
            // UnitIndicatorPool.ObjectPrefab, which gives it a UiUnitIndicator.
            s.Obj("UnitIndicatorPool", ui, true, typeof(PrefabGameObjectPool));
            s.Obj("UiScaleController", ui, true, typeof(UiScaleController));
            // Everything below reads fields this builder never sets, such as StartTimer,
            // ScaleTween, ButtonGrid and ButtonPool. Fill must run first, or those reads hit null.
            s.Fill();
            // The browse timer sits under the start button: it stops when StartRaiding hides that button.
            RaidSelectionHud raidSelection = content.RaidHudSelection.GetComponent<RaidSelectionHud>();
            raidSelection.StartTimer.transform.parent = raidSelection.StartButton.transform;
            UIObjectiveList goals = content.ObjectivesList.GetComponent<UIObjectiveList>();
            // The objective list gets a pool of exactly one item, made with the same kinds as its
            // prefab.
            goals.ObjectiveListItemPool = new[] { s.Child(goals.transform, "ObjectiveListItem", ObjectiveItem).GetComponent<UIObjectiveListItem>() };
            // SetOnFinished replaces the tween's finished callbacks. When the list's scale tween
            // ends, it calls OnAnimateComplete.
            goals.ScaleTween.SetOnFinished(goals.OnAnimateComplete);
            AdvisorPopup advisor = content.PopupLower.GetComponent<AdvisorPopup>();
            // The advisor popup has two tweens. The scale tween ends in OnAnimateComplete, and the
            // alpha tween, wired just below, ends in OnAdvisorAlphaComplete.
            advisor.AdvisorScaleTween.SetOnFinished(advisor.OnAnimateComplete);
            // The defence results show one rescued item after another: the item's scale tween ends each step.
            DefenseResults results = content.DefenseResults.GetComponent<DefenseResults>();
            results.AnimatedResultItemScaleTween.SetOnFinished(results.OnAnimateResultListItemComplete);
            advisor.AdvisorAlphaTween.SetOnFinished(advisor.OnAdvisorAlphaComplete);
            UiNameYourselfScreen naming = content.NameYourself.GetComponent<UiNameYourselfScreen>();
            // EventDelegate.Add appends the handler, so every change to the rename box's value
            // reaches OnRenameValueChanged.
            EventDelegate.Add(naming.RenameBox.onChange, naming.OnRenameValueChanged);
            // A generic popup's option buttons (Button0, Button1), under its button grid.
            foreach (GenericPopup popup in new[] { content.PopupGeneric, content.PopupRateApp }.Select(g => g.GetComponent<GenericPopup>()))
                popup.ButtonPool = new[] { 0, 1 }.Select(i => s.Child(popup.ButtonGrid.transform, "Button" + i, typeof(GenericPopupButton), typeof(UI2DSprite)).GetComponent<GenericPopupButton>()).ToArray();
            // The spell HUD's pooled buttons, one per decoy slot (three, as "Slot Unlock Progression" unlocks); its tweens end its show and hide.
            SpellHud spellHud = content.SpellHud.GetComponent<SpellHud>();
            // The buttons are direct children of the HUD, named SpellButton0 to SpellButton2.
            spellHud.ButtonPool = new[] { 0, 1, 2 }.Select(i => s.Child(spellHud.transform, "SpellButton" + i, typeof(SpellHudButton)).GetComponent<SpellHudButton>()).ToArray();
            // Showing and hiding share one completion handler.
            spellHud.IntroPositionAnim.SetOnFinished(spellHud.OnAnimationComplete);
            spellHud.OutroPositionAnim.SetOnFinished(spellHud.OnAnimationComplete);
            // The context menu's pooled buttons are hidden until a populator shows them; each screen shown is printed.
            SelectionContextMenu menu = content.SelectionContextMenuGo.GetComponent<SelectionContextMenu>();
            // The button pool is read after Fill, which has set its GameObject fields.
            SelectionContextMenuButtonPool pool = menu.ButtonPool;
            menu.IntroPositionAnim.SetOnFinished(menu.OnAnimateInComplete);
            menu.OutroPositionAnim.SetOnFinished(menu.OnAnimateOutComplete);
            // Every public field of the pool is cast to GameObject and deactivated. A field of any
            // other type would throw the cast, and an unset field would throw on SetActive.
            foreach (FieldInfo f in typeof(SelectionContextMenuButtonPool).GetFields()) ((GameObject)f.GetValue(pool)).SetActive(false);
            // The printed name is the object name, which for UiContentManager's screens is the
            // field name given above.
            loader.UiNavigator.GetComponent<UiNavigator>().ScreenStackPushed += screen => Console.WriteLine("[Host] screen " + screen.name);
            // The collection animations' pools: one hidden animation each.
            UiResourceCollectionAnimManager anims = ui.GetComponentInChildren<UiResourceCollectionAnimManager>();
            // Makes a named child of the animation manager and deactivates it, so each pool starts
            // with one hidden animation.
            GameObject Anim(string name, Type kind) { GameObject a = s.Child(anims.transform, name, kind); a.SetActive(false); return a; }
            anims.AmmoAnimPool = new[] { Anim("AmmoAnim", typeof(ResourceCollectionAnim)) };
            anims.SteelAnimPool = new[] { Anim("SteelAnim", typeof(ResourceCollectionAnim)) };
            anims.PCAnimPool = new[] { Anim("PCAnim", typeof(ResourceCollectionAnim)) };
            // The population pool uses PopulationRescueAnim, and the other three pools use
            // ResourceCollectionAnim.
            anims.PopAnimPool = new[] { Anim("PopAnim", typeof(PopulationRescueAnim)) };
            // The missed-attacks screen's fixed rows: three (the inbox loader shows at most three).
            UiMissedAttacks missed = content.MissedAttacks.GetComponent<UiMissedAttacks>();
            // The three rows go under the screen's grid and are named MissedAttack0 to
            // MissedAttack2.
            missed.MissedAttacks = Enumerable.Range(0, 3).Select(i => s.Child(missed.MissedAttacksGrid.transform, "MissedAttack" + i, typeof(UiMissedAttack)).GetComponent<UiMissedAttack>()).ToArray();
            // This is a second handler on the same event. On each push the screen name line is
            // printed first, then the popup text.
            loader.UiNavigator.GetComponent<UiNavigator>().ScreenStackPushed += screen =>
            {
                // Only a GenericPopup or a SpendPCConfirmationPopup yields a label. Any other
                // screen gives null and prints nothing.
                UILabel says = (screen as GenericPopup)?.MessageLabel ?? (screen as SpendPCConfirmationPopup)?.MessageLabel;
                if (says != null) Console.WriteLine("[Host] popup says: " + says.text);
            };
            // Each non-interactive message (a notice such as "You need more ammo.") is printed.
            content.NonInteractiveMessaging.GetComponent<UiNonInteractiveMessaging>().TemplateMessage.AddComponent<MessagePrinter>();
            // What the raid results screen shows (its counts finished by then) is printed when it is left.
            content.RaidResults.AddComponent<ResultsPrinter>();
            // A popup window's ScreenContainer is the popup itself (a widget), shown and hidden by PopupWindow.
            foreach (PopupWindow w in ui.GetComponentsInChildren<PopupWindow>(true)) w.ScreenContainer = w.transform.parent.GetComponent<UIWidget>() != null ? w.transform.parent.gameObject : w.transform.parent.gameObject.AddComponent<UIWidget>().gameObject;
            // The play screen's raid button runs its handler (the prefab's click delegate; a greyed button does nothing).
            UiPlayNow play = content.PlayNowScreen.GetComponent<UiPlayNow>();
            // The raid button's click now calls OnRaidButtonPressed.
            EventDelegate.Add(play.RaidButton.onClick, play.OnRaidButtonPressed);
            // The build HUD's inbox button opens the inbox through the inbox loader (the prefab's click delegate).
            EventDelegate.Add(content.BuildHud.GetComponent<UiBuildHud>().Inbox.AddComponent<UIButton>().onClick, content.InboxLoader.GetComponent<UiInboxLoader>().OnOpenInboxButtionPressed);
            // A count-up label's length in frames (a prefab value): one second.
            foreach (AnimTextCount count in ui.GetComponentsInChildren<AnimTextCount>(true)) count.NumDurationFrames = 30;
        }

        /// <summary>
        /// Builds the town scene. It creates the world, camera, troop lists, game modes and input
        /// objects, then runs Fill. After that it adds road pieces, sprite layers and reparenting,
        /// and prints the spell and load events.
        /// </summary>
        static void BuildTown()
        {
            Scene s = new Scene(Kinds);
            World world = s.Obj("World", null, true, typeof(World)).GetComponent<World>();
            // Width and height are the same: 68 cells plus the outside margin on each side.
            world.WidthInTiles = world.HeightInTiles = Terrain.WORLD_CELLS_OUTSIDE_WALL + 68 + Terrain.WORLD_CELLS_OUTSIDE_WALL; // around PerimeterWall's 68 cells
            world.CameraContainer = s.Obj("CameraContainer", null, true, typeof(CameraClickAndDrag));
            // The hierarchy is CameraContainer, then CameraZoom, then Main Camera, with the drag,
            // zoom and shake components on those three levels in that order.
            GameObject camera = s.Obj("Main Camera", s.Obj("CameraZoom", world.CameraContainer.transform, true, typeof(CameraZoom)).transform, true, typeof(Camera), typeof(AnimateShake2D));
            // The MainCamera tag is what lets Camera.main find this camera. Program's pinch
            // command reads and prints Camera.main.orthographicSize.
            camera.tag = "MainCamera";
            world.Camera = camera.GetComponent<Camera>();
            // One list each for the attackers, the defenders and the townsfolk (a field of a list type would otherwise get the first list made).
            world.AttackerTroops = s.Obj("AttackerTroops", world.transform, true, typeof(HumanTroops)).GetComponent<HumanTroops>();
            world.DefenderTroops = s.Obj("DefenderTroops", world.transform, true, typeof(HumanTroops)).GetComponent<HumanTroops>();
            world.Townsfolk = s.Obj("Townsfolk", world.transform, true, typeof(UnitList)).GetComponent<UnitList>();
            // The world is passed to Share after its own fields are set.
            s.Share(world);
            // On an object of its own, active all along (the modes holding its field start switched off): World.Start finds it.
            s.Obj("PauseManager", null, true, typeof(PauseManager));

            // Every mode is on its own top-level object that starts inactive. StartMode and
            // BuildMode refer to the same component.
            CurrentGameMode modes = s.Obj("CurrentGameMode", null, true, typeof(CurrentGameMode)).GetComponent<CurrentGameMode>();
            modes.StartMode = modes.BuildMode = s.Obj("BuildMode", null, false, typeof(BuildMode)).GetComponent<BuildMode>();
            modes.MissionReplayMode = s.Obj("MissionReplayMode", null, false, typeof(MissionReplayMode)).GetComponent<MissionReplayMode>();
            modes.RaidMode = s.Obj("RaidMode", null, false, typeof(RaidMode)).GetComponent<RaidMode>();
            modes.RaidTutorialIntroMode = s.Obj("RaidTutorialIntroMode", null, false, typeof(RaidTutorialIntroMode)).GetComponent<RaidTutorialIntroMode>();
            modes.RaidTutorialMainMode = s.Obj("RaidTutorialMainMode", null, false, typeof(RaidTutorialMainMode)).GetComponent<RaidTutorialMainMode>();
            modes.RaidReplayMode = s.Obj("RaidReplayMode", null, false, typeof(RaidReplayMode)).GetComponent<RaidReplayMode>();
            modes.TestBedMode = s.Obj("TestBedMode", null, false, typeof(TestbedMode)).GetComponent<TestbedMode>();
            // BuildMode and RaidMode are passed to Share before Fill.
            s.Share(modes.BuildMode);
            s.Share(modes.RaidMode);

            // The selector and the mover share the object named SelectBuilding. Both lookups by
            // that name below run before it is moved under the building inputs, because
            // GameObject.Find returns only active objects.
            s.Obj("SelectBuilding", null, true, typeof(SelectBuilding), typeof(MoveBuilding));
            s.Obj("AddBuildingDialog", null, true, typeof(AddBuilding));
            s.Obj("RestockBuilding", null, true, typeof(RestockBuilding));
            s.Obj("FinishConstruction", null, true, typeof(FinishConstruction));
            // A bare SundownMobileAppTracker. No field here refers to it.
            s.Obj("MobileAppTracker", null, true, typeof(SundownMobileAppTracker));
            // Each raid tutorial mode and the raid replay mode place troops with a PlaceRaider of their own, pointing at that mode;
            // the replay places its recorded troops with the replay mode's.
            foreach (RaidModeBase mode in new[] { modes.RaidTutorialIntroMode, modes.RaidTutorialMainMode, modes.RaidReplayMode }.Cast<RaidModeBase>())
                (mode.PlaceRaider = s.Child(mode.transform, "PlaceRaider", typeof(PlaceRaider)).GetComponent<PlaceRaider>()).RaidMode = mode;
            // Fill runs after the PlaceRaider children exist and before the reads below of
            // RaidReplay, TerrainTemplate, MoveFeedback, the factories and BuildMode's inputs.
            s.Fill();
            // The world's replay places troops with the same PlaceRaider that was made under the
            // replay mode.
            world.RaidReplay.PlaceRaider = ((RaidModeBase)modes.RaidReplayMode).PlaceRaider;
            // The 2x2 crossroad's east-west and north-south pieces.
            foreach (string piece in new[] { "RoadEW", "RoadNS" }) s.Child(world.TerrainTemplate.Crossroad2x2.transform, piece, Road);
            // The move skirt's grid sprite (one; it falls back to the first for every size).
            MoveSkirt skirt = GameObject.Find("SelectBuilding").GetComponent<MoveBuilding>().MoveFeedback.MoveSkirt;
            // The grid is a single SpriteRenderer child of the skirt, named Grid.
            s.Child(skirt.transform, "Grid", typeof(SpriteRenderer));
            // The sprite layers of the entity prefabs (SpriteState finds them by name), each with its blank sprite; the "Anim" layer plays.
            foreach (Component factory in new Component[] { world.BuildingFactory, world.UnitFactory })
                foreach (GameObject prefab in factory.GetType().GetFields().Select(f => f.GetValue(factory) as GameObject).Where(p => p != null && p.GetComponent<SpriteState>() != null))
                    foreach (string layer in new[] { "Shadow", "Skirt", "Turret", "Fill", "Anim", "Platform" })
                        s.Child(prefab.transform, layer, layer == "Anim" ? new[] { typeof(SpriteRenderer), typeof(Animator) } : new[] { typeof(SpriteRenderer) })
                            .GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(prefab.name + "_" + layer);
            // Switched on once the town is loaded.
            BuildMode build = (BuildMode)modes.BuildMode;
            // The bunker gun (with the gate opener under it) takes taps only while defending: it sits under the defending inputs;
            // the building selector (with the mover) only while building: under the building inputs.
            build.FireDefense.transform.parent = build.DefendingInputs.transform;
            // This lookup by name has to come before the reparenting on the same line. The
            // dependency on GameObject.Find finding an active object is why the order matters.
            GameObject.Find("SelectBuilding").transform.parent = build.BuildingInputs.transform;
            // Deactivating the whole object also switches off any other component on the script
            // manager's, zombie generator's or tombstone clearer's object.
            foreach (Component c in new Component[] { world.ScriptManager, build.AmbientZombieGenerator, build.TombstoneClearer }) c.gameObject.SetActive(false);

            // Each spell cast (World.OnSpellCast) and the loaded town are printed.
            world.SpellCastEvent += (sender, spell) => Console.WriteLine("[Host] spell cast: " + spell.SpellTemplate.Name);
            // This prints, for example, "WorldLoaded in <mode> mode: 12 buildings by day", with
            // the mode string coming from the current game mode and day or night from the sprite
            // manager's flag.
            world.WorldLoaded += (sender, e) => Console.WriteLine("[Host] WorldLoaded in " + CurrentGameMode.Instance.GameMode.GetGameModeString() + " mode: "
                + World.Instance.BuildingList.Buildings.Count + " buildings" + (SpriteManager.Instance.IsNightManager ? " by night" : " by day"));
        }

        /// <summary>A TextAsset the scene holds (the engine makes them only from files).</summary>
        static TextAsset Text(string name, byte[] bytes)
        {
            // The TextAsset is made through its non-public constructor that takes a byte array. If
            // no such constructor exists, Activator throws MissingMethodException.
            TextAsset t = (TextAsset)Activator.CreateInstance(typeof(TextAsset), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { bytes }, null);
            // The name is set so code that looks the asset up by name finds it as given.
            t.name = name;
            return t;
        }
    }

    /// <summary>Prints the raid results screen's labels when it closes: resources taken and left, and the bonus shown when the shield broke.</summary>
    sealed class ResultsPrinter : MonoBehaviour
    {
        /// <summary>
        /// Unity calls OnDisable when the results object is deactivated or destroyed, so the line
        /// is printed each time the screen is hidden.
        /// </summary>
        void OnDisable()
        {
            // The labels are read at that moment. For example: "me raided them: ammo +500 (1200
            // left), steel +300 (900 left), shield held".
            RaidResults r = GetComponent<RaidResults>();
            Console.WriteLine("[Host] raid results: " + r.UserNameLabel.text + " raided " + r.OpponentNameLabel.text
                + ": ammo +" + r.AmmoObtainedLabel.Label.text + " (" + r.AmmoAvailableLabel.Label.text + " left), steel +" + r.SteelObtainedLabel.Label.text + " (" + r.SteelAvailableLabel.Label.text + " left)"
                + (r.BonusAmmoLabel.gameObject.activeSelf ? ", shield broken, bonus " + r.BonusAmmoLabel.text + " " + r.BonusSteelLabel.text : ", shield held"));
        }
    }

    /// <summary>Prints a non-interactive message's text when it starts (it is set just after the message is made).</summary>
    sealed class MessagePrinter : MonoBehaviour
    {
        /// <summary>
        /// MessagePrinter is added to the template, so each message instantiated from it carries a
        /// copy. Start runs after the creator has set the label, and each message prints once.
        /// </summary>
        void Start() => Console.WriteLine("[Host] message: " + GetComponent<UiNonInteractiveMessage>().Label.text);
    }
}
