/*
 * Runs unit research for a building. It keeps a per-unit level table shared with BuildMode, and it
 * starts, cancels and completes one research at a time through its ResearchInfo, sending each
 * change to the server as a queued transaction along with telemetry. Each UpdateEntity completes
 * research whose time has run out and drives the timer bar from the server clock. It also shows or
 * hides a floating icon when some unit can be researched, which depends on this building's Level
 * and the highest tracked Graveyard-type building level. Setup must run before UpdateEntity,
 * because it creates ResearchInfo, the timer bar and the icon manager reference.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResearchBuilding : BuildingBase
{
    private const string ASSET_ID_RESEARCH_BAR_COLOUR = "ui_bar_solid_teal";
    private const string ASSET_ID_RESEARCH_BAR_BG_COLOUR = "ui_bar_bg_black";
    private const string ASSET_ID_RESEARCH_BAR_DEFAULT_ICON = "ui_icon_unit_100";
    private const string ASSET_ID_RESEARCH_BAR_ICON_PREFIX = "ui_icon_unit_";

    private const string UNIT_RESEARCH_TIMER_BAR_ID = "unitResearch";

    private const string NAME_BARRACKS = "Graveyard";

    private const float MILLISECONDS_PER_SECOND = 1000.0f;

    public Animator ResearchSign;
    public SpriteRenderer ResearchSpriteRenderer;

    private Sprite mInitialSprite;
    private bool mAnimating;

    /// <summary>
    /// This is the same dictionary object as BuildMode.UnitLevels, keyed by unit template name, so
    /// levels raised here are seen there too.
    /// </summary>
    private Dictionary<string, int> mUnitLevel;

    private TorviVia.UiNavigator mUiNavigator = null;
    private TorviVia.UiFloatingIconManager mFloatingIconManager = null;
    private GameObject mFloatingIcon = null;

    private bool mAreResearchesAvailable = false;

    /// <summary>
    /// Set from the building found by NAME_BARRACKS in Setup, with 0 when none exists. After that,
    /// OnBuildingAdded only ever raises it.
    /// </summary>
    private int mHighestBarracksLevel;

    private UiTimerBar mUnitResearchTimerBar = null;

    public ResearchBuilding()
    {
        // UpdateEntity checks this flag before showing either the timer bar or the floating icon.
        FloatingIconsEnabled = true;
    }

    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);

        BuildMode BM = mWorld.ScriptManager.BuildMode;

        // Each Setup replaces any earlier ResearchInfo with an empty one.
        ResearchInfo = new ResearchInfo();

        // Setup Unit Levels
        if (BM.UnitLevels == null)
        {
            BM.UnitLevels = new Dictionary<string, int>();
        }
        mUnitLevel = BM.UnitLevels;
        // Adds level 1 only for template names not yet present, so levels a unit has already
        // reached are kept.
        foreach (UnitTemplate unit in UnitTemplateModel.Instance().Templates.Values)
        {
            if (!mUnitLevel.ContainsKey(unit.Name))
            {
                mUnitLevel.Add(unit.Name, 1);
            }
        }

        mUiNavigator = GameObject.Find("UINavigator").GetComponent<TorviVia.UiNavigator>();
        mFloatingIconManager = GameObject.Find("FloatingIconManager").GetComponent<TorviVia.UiFloatingIconManager>();

        // The bar is registered only once, so a repeated Setup reuses it and does not add a second
        // BuildingMoved handler.
        if (mUnitResearchTimerBar == null)
        {
            mUnitResearchTimerBar = GameObject.Find("UiFaceplateManager").GetComponent<TorviVia.UiFaceplateManager>().
                RegisterForTimerBar(this, UNIT_RESEARCH_TIMER_BAR_ID);
            mUnitResearchTimerBar.Initialize(this, ASSET_ID_RESEARCH_BAR_COLOUR, ASSET_ID_RESEARCH_BAR_BG_COLOUR,
                true, false, 0.0f, 0.0f, 280, true, ASSET_ID_RESEARCH_BAR_DEFAULT_ICON);
            BuildingMoved += new TorviVia.UiWorldPositionHandler(mUnitResearchTimerBar.UpdatePosition);
        }

        // Setup the highest barracks level (used to determine available researches)
        BuildingBase highestLevelBarracks = mWorld.BuildingList.FindHighestLevelBuildingWithName(NAME_BARRACKS);
        if (highestLevelBarracks != null)
        {
            mHighestBarracksLevel = highestLevelBarracks.Level;
        }
        else
        {
            mHighestBarracksLevel = 0;
        }

        // Removing the handler before adding it keeps exactly one OnBuildingAdded subscription,
        // even if Setup runs more than once.
        mWorld.BuildingList.BuildingAdded -= OnBuildingAdded;
        mWorld.BuildingList.BuildingAdded += OnBuildingAdded;

        // The result is cached because the scan walks every unit template. It is refreshed when
        // the barracks level rises or when research completes.
        mAreResearchesAvailable = AreResearchesAvailable();

        // Disable the animator to start
        mAnimating = false;
        ResearchSign.enabled = false;
        // Saved so that UpdateActive can restore the sign's sprite when research stops.
        mInitialSprite = ResearchSpriteRenderer.sprite;

        // Places the sign at the current cell offset by StackAnchor1. UpdatePosition repeats this
        // after a move.
        Vector3 pos = mWorld.GridToWorldPosition(EntityState.CurrentCell.x + EntityDefinition.StackAnchor1.x,
                                                 EntityState.CurrentCell.y + EntityDefinition.StackAnchor1.y);
        ResearchSign.transform.position = pos;
    }

    public override void OnEntityStateSetup()
    {
        base.OnEntityStateSetup();
        // Only the local player's building schedules push notifications.
        if (World.IsLocalPlayer)
        {
            Notification.NotificationManager.Instance.RegisterScheduleNotificationCallback
                (this, new Action(SchedulePushNotification));
        }
    }

    private void OnBuildingAdded(BuildingList sender, BuildingBase building)
    {
        // Only a Graveyard-type building of a higher level changes the cached level and
        // availability; lower levels are ignored.
        if (building.IsOfType(EntityType.Graveyard) && building.EntityDefinition.Level > mHighestBarracksLevel)
        {
            mHighestBarracksLevel = building.EntityDefinition.Level;
            mAreResearchesAvailable = AreResearchesAvailable();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Detaching from the shared building list stops later callbacks into this destroyed
        // building.
        mWorld.BuildingList.BuildingAdded -= OnBuildingAdded;

        if (mUnitResearchTimerBar != null)
        {
            BuildingMoved -= mUnitResearchTimerBar.UpdatePosition;
            GameObject.Find("UiFaceplateManager").GetComponent<TorviVia.UiFaceplateManager>().
                UnregisterForTimerBar(this, UNIT_RESEARCH_TIMER_BAR_ID);
            mUnitResearchTimerBar = null;
        }

        if (mFloatingIcon != null)
        {
            mFloatingIconManager.UnregisterForIcon(this);
            mFloatingIcon = null;
        }
        mFloatingIconManager = null;

        Notification.NotificationManager.Instance.UnregisterScheduleNotificationCallback
            (this, new Action(SchedulePushNotification));
    }

    private void SchedulePushNotification()
    {
        // Converts to whole seconds by truncation: 1,500 ms gives 1 and 999 ms gives 0. Nothing is
        // scheduled when less than a second remains.
        int secondsLeft = (int)(GetResearchTimeRemaining() / MILLISECONDS_PER_SECOND);
        if (secondsLeft > 0)
        {
            string title = LocalizationUtil.LocPrint("TXT_PUSH_SUNDOWN_TITLE");
            string message = LocalizationUtil.LocPrint("TXT_PUSH_UNIT_RESEARCH_COMPLETE",
                    LocalizationUtil.LocPrint(ResearchInfo.NewDefinition.LocName + "_NAME_SINGULAR"),
                    ResearchInfo.NewDefinition.Level.ToString());
            Notification.NotificationManager.Instance.RegisterLocalNotification(secondsLeft,
                title,
                message);
        }
    }

    public override bool OnSelected()
    {
        bool result = base.OnSelected();

        return result;
    }

    public override void OnDeselected()
    {
        base.OnDeselected();
    }

    public override void UpdateEntity()
    {
        base.UpdateEntity();

        // Clear empties the unit name, so this fires once for each finished research rather than
        // on every frame.
        if (ResearchInfo.CurrentResearchUnit != string.Empty &&
            GetResearchTimeRemaining() <= 0)
        {
            CompleteResearch();
        }

        if (FloatingIconsEnabled && ResearchInfo.IsValid())
        {
            // Takes the time left by the server clock. Its whole seconds and the total research
            // seconds feed the bar; for example, a 2-hour research gives a total of 7,200.
            TimeSpan timespan = ResearchInfo.ResearchStartTime + TimeSpan.FromMilliseconds(ResearchInfo.ResearchTime) - ServerClock.Now;
            mUnitResearchTimerBar.UpdateDisplay(LocalizationUtil.TimeSpanToString(timespan), (int)timespan.TotalSeconds, (int)(ResearchInfo.ResearchTime / MILLISECONDS_PER_SECOND));
            mUnitResearchTimerBar.Show();
        }
        else
        {
            mUnitResearchTimerBar.Hide();
        }

        // The icon needs FloatingIconsEnabled, an available research and a finished building.
        // While this building is selected or its timer bar is active, the icon is only
        // deactivated; otherwise it is registered on first need and reactivated afterwards.
        if (FloatingIconsEnabled && mAreResearchesAvailable && EntityState.ConstructionState == ConstructionState.State_Complete)
        {
            if ((SelectBuilding != null && SelectBuilding.CurrentSelection == this) || ((mUnitResearchTimerBar).gameObject.activeSelf))
            {
                if (mFloatingIcon != null && mFloatingIcon.activeSelf)
                {
                    mFloatingIcon.SetActive(false);
                }
            }
            else if (mFloatingIcon == null)
            {
                mFloatingIcon = mFloatingIconManager.RegisterForIcon(this, TorviVia.UiFloatingIconId.EVOLVE);
            }
            else if (!mFloatingIcon.activeSelf)
            {
                mFloatingIcon.SetActive(true);
            }
        }
        else if (mFloatingIcon != null)
        {
            mFloatingIconManager.UnregisterForIcon(this);
            mFloatingIcon = null;
        }
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();
        
        // The sign animates while a research time is set. The flag keeps the animator from being
        // toggled on every frame.
        if (ResearchInfo.ResearchTime > 0 && !mAnimating)
        {
            mAnimating = true;
            ResearchSign.enabled = true;
        }
        else if (ResearchInfo.ResearchTime <= 0 && mAnimating)
        {
            mAnimating = false;
            ResearchSign.enabled = false;
            // Disabling an Animator leaves the last sprite it set, so the sprite saved in Setup is
            // put back.
            ResearchSpriteRenderer.sprite = mInitialSprite;
        }
    }

    public int GetResearchTimeRemaining()
    {
        // Returns the milliseconds left, never below 0. For example, a 3,600,000 ms research
        // started 1,000,000 ms ago gives 2,600,000.
        DateTime timeCurrent = ServerClock.Now;
        double timeSinceResearchStart = (timeCurrent - ResearchInfo.ResearchStartTime).TotalMilliseconds;
        return Mathf.Max((int)(ResearchInfo.ResearchTime - timeSinceResearchStart), 0);
    }

    public int GetUnitLevel(string unitName)
    {
        int level = 1;
        mUnitLevel.TryGetValue(unitName, out level);
        return level;
    }

    /// <summary>
    /// Checks affordability before Initialize, but spends resources only once Initialize has
    /// produced a valid research; an invalid one is cleared and returns false with nothing spent.
    /// When resources fall short, the insufficient premium currency popup is shown. A true result
    /// means resources were spent, the start transaction was queued and the timer bar was given the
    /// unit's icon.
    /// </summary>
    public bool StartResearch(string unitName, UnitDefinition definition)
    {
        // try to spend the resources
        if (World.ResourceManager.CanSpendResources(definition.ResearchCost, 0, true))
        {
            // start the research
            ResearchInfo.Initialize(this, unitName);

            if (ResearchInfo.IsValid())
            {
                // deduct the resources
                SpentResourcesReceipt resourceReceipt = World.ResourceManager.SpendResources(definition.ResearchCost, 0, true);

                // setup the transaction
                Transaction transaction = TransactionFactory.CreateUnitResearchStartTransaction(ID, ResearchInfo, resourceReceipt);

                // queue the transaction
                global::World.GetInstance().ServerSync.EnqueueTransaction(transaction);
                Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
                    SundownTelemetryFactory.CreateRaidUnitResearchStartedEvent(unitName, ResearchInfo.NewDefinition.Level));
                // A separate premium-currency telemetry event is sent only when the receipt shows
                // premium currency was spent.
                if (resourceReceipt.SpentPremiumCurrency > 0)
                {
                    Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
                        SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(resourceReceipt.SpentPremiumCurrency, "ResearchUnitSupplement-" + unitName));
                }

                // Re-initializes the bar so that the prefix plus definition.UiAssetId replaces the
                // default icon set in Setup.
                mUnitResearchTimerBar.Initialize(this, ASSET_ID_RESEARCH_BAR_COLOUR, ASSET_ID_RESEARCH_BAR_BG_COLOUR,
                    true, false, 0.0f, 0.0f, 280, true, ASSET_ID_RESEARCH_BAR_ICON_PREFIX + definition.UiAssetId);

                return true;
            }
            else
            {
                ResearchInfo.Clear();
            }
        }
        else
        {
            mUiNavigator.ShowPopupInsufficientPremiumCurrency(null, null);
        }

        return false;
    }

    /// <summary>
    /// Sets up research from a given start time with no cost check, spending, transaction or
    /// telemetry, and returns whether the research became valid.
    /// </summary>
    public bool StartResearch(string unitName, DateTime startTime)
    {
        return ResearchInfo.Initialize(this, unitName, startTime);
    }

    public void CancelResearch()
    {
        if (ResearchInfo.IsValid())
        {
            UnitDefinition unitDefinition = ResearchInfo.NewDefinition;
            ResourceType resourceType = unitDefinition.ResearchCost.PrimaryResource;
            int resourceCount = unitDefinition.ResearchCost.PrimaryResourceCount;

            // The refund share is clamped to the range 0 to 1 and the refund is floored. A cost of
            // 250 at 0.5 refunds 125, a cost of 3 at 0.5 refunds 1, and a setting of 1.5 refunds
            // the full cost.
            float refundPercent = Mathf.Clamp(TuningVariables.Instance().GetVariableAsFloat(
                "Unit Upgrade Refund Modifier", 0), 0, 1);
            World.ResourceManager.StoreResources(resourceType, Mathf.FloorToInt(resourceCount * refundPercent));

            //  Send transaction
            Transaction transaction = TransactionFactory.CreateUnitResearchCancelTransaction(ID, ResearchInfo, refundPercent);
            global::World.GetInstance().ServerSync.EnqueueTransaction(transaction);
            Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
                    SundownTelemetryFactory.CreateRaidUnitResearchCanceledEvent(ResearchInfo.CurrentResearchUnit, ResearchInfo.NewDefinition.Level));
            // Clear comes last because the transaction and the telemetry both read ResearchInfo.
            ResearchInfo.Clear();
        }
    }

    public void CompleteResearch(bool usedPC = false)
    {
        if (ResearchInfo.IsValid())
        {
            // The unit name must already be a key here; Setup seeds every template name. This
            // raises that unit's level by one.
            mUnitLevel[ResearchInfo.CurrentResearchUnit]++;
            mWorld.ScriptManager.BuildMode.OnUnitLeveledUp(ResearchInfo.NewDefinition);

            // Send Telemetry
            int pcSpent = 0;
            if (usedPC)
            {
                // The price is looked up by the time left in whole minutes, rounded up: 90,000 ms
                // left gives 2. The price is deducted locally and also sent in the complete
                // transaction, which otherwise carries 0.
                pcSpent = PricingVariables.Instance().GetPrice(PricingVariables.Category.Units,
                                                    Mathf.CeilToInt(GetResearchTimeRemaining() / 60000.0f));
                Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent
                    (SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(pcSpent, "CompleteResearch-" + ResearchInfo.CurrentResearchUnit));
                World.ResourceManager.PremiumCurrencyBalance -= pcSpent;
            }

            Transaction transaction = TransactionFactory.CreateUnitResearchCompleteTransaction(ID, pcSpent);
            global::World.GetInstance().ServerSync.EnqueueTransaction(transaction);
            Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
                SundownTelemetryFactory.CreateRaidUnitResearchCompleteEvent(ResearchInfo.CurrentResearchUnit,
                    ResearchInfo.NewDefinition.Level, usedPC));
            // Reserves receive the new level before Clear empties the unit name.
            mWorld.AttackerReserves.SetLevel(ResearchInfo.CurrentResearchUnit, mUnitLevel[ResearchInfo.CurrentResearchUnit]);
            ResearchInfo.Clear();
        }

        // Recomputed even when no research was valid, since a raised level can end availability.
        mAreResearchesAvailable = AreResearchesAvailable();
    }

    protected override void OnEntityUpgraded(BuildingBase newEntity, EventArgs args)
    {
        base.OnEntityUpgraded(newEntity, args);

        //Copy over research settings to the upgraded Building
        ResearchBuilding upgradedResearchBuilding = newEntity as ResearchBuilding;
        // The upgraded building takes the same level dictionary and ResearchInfo objects, so a
        // research in progress carries over to it.
        upgradedResearchBuilding.UnitLevel = UnitLevel;
        upgradedResearchBuilding.ResearchInfo = ResearchInfo;
    }

    /// <summary>
    /// Returns true on the first unit whose next level is researchable and allowed by this
    /// building's Level and the tracked barracks level. A unit at level 2 of 5 tests its level 3
    /// definition. At the top level, the current definition is looked up instead; its Level equals
    /// the current level, so it fails the check below.
    /// </summary>
    private bool AreResearchesAvailable()
    {
        List<UnitTemplate> unitList = UnitTemplateModel.Instance().GetSortedTemplateList(EntityType.All, EntityType.Human, true, EntityType.Graveyard);

        foreach (UnitTemplate template in unitList)
        {
            UnitTemplate currentTemplate = template as UnitTemplate;
            int unitCurrentLevel = GetUnitLevel(currentTemplate.Name);
            UnitDefinition nextUnitLevelDefinition;
            if (currentTemplate.GetHighestLevelDefinition().Level == unitCurrentLevel)
            {
                nextUnitLevelDefinition = currentTemplate.FindDefinitionByLevel(unitCurrentLevel);
            }
            else
            {
                nextUnitLevelDefinition = currentTemplate.FindDefinitionByLevel(unitCurrentLevel + 1);
            }

            bool hasRequiredLabLevel = Level >= nextUnitLevelDefinition.LaboratoryLevel;
            bool hasRequiredBarracksLevel = UiUtil.GetRequiredBarracksLevelForUnit(nextUnitLevelDefinition) <= mHighestBarracksLevel;
            if (nextUnitLevelDefinition.Level > unitCurrentLevel && nextUnitLevelDefinition.IsResearchable && hasRequiredLabLevel && hasRequiredBarracksLevel)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps the sign at the same anchor offset as in Setup after the building moves.
    /// </summary>
    public override void UpdatePosition()
    {
        base.UpdatePosition();
        Vector3 pos = mWorld.GridToWorldPosition(EntityState.CurrentCell.x + EntityDefinition.StackAnchor1.x,
                                                 EntityState.CurrentCell.y + EntityDefinition.StackAnchor1.y);
        ResearchSign.transform.position = pos;
    }

    public int ResearchTime { get { return ResearchInfo.ResearchTime; } }

    public DateTime ResearchStartTime { get { return ResearchInfo.ResearchStartTime; } }

    public string CurrentResearchUnit { get { return ResearchInfo.CurrentResearchUnit; } }

    /// <summary>
    /// Assigning this rebinds only this building's reference; BuildMode.UnitLevels keeps whatever
    /// object it already held.
    /// </summary>
    public Dictionary<string, int> UnitLevel { get { return mUnitLevel; } set { mUnitLevel = value; } }

    public ResearchInfo ResearchInfo { get; set; }

    public bool FloatingIconsEnabled { get; set; }
}
