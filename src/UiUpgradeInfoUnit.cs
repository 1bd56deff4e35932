/*
 * Shows a unit's stats either as an info screen (current level against max level) or as a research
 * upgrade screen (current, next and max level, with cost, research time and upgrade button). Show
 * caches managers, resolves the current, next and max unit definitions and sets labels and button
 * states for the chosen mode. PopulateUnitInfo then builds property bars, which
 * CleanUpPropertyBars destroys when Hide runs. An upgrade either starts research on the lab
 * directly or goes through a premium currency confirmation popup that calls back by method name;
 * the discounted path adds its own confirmation and then rejoins the normal upgrade path. While
 * the screen is not on top, it hides itself if a Store screen is pushed above it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TorviVia;

//-----------------------------------------------------------------------------
//  UiUpgradeInfoUnit, Class
//
//  Holds all unit upgrade information and display logic.
//-----------------------------------------------------------------------------
public class UiUpgradeInfoUnit : UiScreenBase
{
    /// <summary>
    /// Portrait sprites are loaded from Resources at this path plus ASSET_ID_UNIT_PORTRAIT_PREFIX
    /// plus the unit definition's Name.
    /// </summary>
    private const string UNIT_PORTRAIT_PATH                 = "ui/art/characterportraits/";
    private const string ASSET_ID_UNIT_PORTRAIT_PREFIX      = "ui_portrait_";
    /// <summary>
    /// Appended to the unit's LocName to build its description key; the suffix below builds its
    /// name key the same way.
    /// </summary>
    private const string LOC_ID_UNIT_DESC_SUFFIX            = "_INFO_DESCRIPTION";
    private const string LOC_ID_UNIT_NAME_SUFFIX            = "_NAME_SINGULAR";
    /// <summary>
    /// ResearchTime is multiplied by this to get the seconds passed to TimeToString, so a
    /// ResearchTime of 2 becomes 7200 seconds.
    /// </summary>
    private const float SECONDS_PER_HOUR                    = 3600f;

    // Unity public members
    public UILabel                                          TitleLabel;
    public UILabel                                          DescriptionLabel;
    public UILabel                                          UnitNameLabel;
    public UILabel                                          UnitLevelLabel;
    public UILabel                                          FavTargetValueLabel;
    public UILabel                                          DMGTypeValueLabel;
    public UILabel                                          IgnoresTargetLabel;
    public UILabel                                          HousingValueLabel;
    public UILabel                                          TrainingTimeValueLabel;
    public UILabel                                          MovementSpeedValueLabel;
    public UILabel                                          UpgradeTimeLabel;   // Research time for next level
    public UILabel                                          ResourceReqLabel;
    public UILabel                                          DiscountLabel;
    public UILabel                                          UpgradeLabel;
    public UIButton                                         DiscountButton;
    public UIButton                                         UpgradeButton;
    public UI2DSprite                                       UnitPortrait;
    public UI2DSprite                                       UpgradeCostIcon;
    public UIGrid                                           PropertyGrid;
    public GameObject                                       PropertyBarPrefab;
    public GameObject                                       SecondaryInfoContainer;
    public GameObject                                       UpgradeTimeInfoContainer;
    /// <summary>
    /// Switched to grayscale together, and only while research is already running on the lab.
    /// </summary>
    public UiSpriteGrayscaleSwitcher[]                      UpgradeButtonGrayScaleSwitchers;

    /// <summary>
    /// Both are filled lazily by Initialize at the start of every Show.
    /// </summary>
    private ResourceManager                                 mResourceManager;
    private UiUtil                                          mUiUtil;

    /// <summary>
    /// Called after Hide when the back button is pressed, which also happens after research has
    /// been started from this screen.
    /// </summary>
    private Action                                          mBackButtonCallback;

    private UnitDefinition                                  mCurrUnitDef;
    /// <summary>
    /// In upgrade mode this is the level after mCurrUnitDef, or mCurrUnitDef itself at the highest
    /// level; the info screen does not assign it.
    /// </summary>
    private UnitDefinition                                  mNextUnitDef;
    private UnitDefinition                                  mMaxUnitDef;
    private ResearchBuilding                                mResearchLab;
    private List<GameObject>                                mPropertyBarList;

    private bool                                            mIsDisplayingInfoScreen = false;
    private ResourceCount                                   mUpgradeCost;
    /// <summary>
    /// Whether resources cover the full research cost, and whether they cover it after the discount
    /// percentage; both are set only in Show's upgrade branch.
    /// </summary>
    private bool                                            mCanAffordUpgrade;
    private bool                                            mCanAffordDiscountedUpgrade;
    private bool                                            mRequestedDiscount;
    /// <summary>
    /// Premium currency equivalent of the resource shortfall. It is only recomputed when the full
    /// cost is unaffordable, and it is the amount offered in the supplement confirmation popup.
    /// </summary>
    private int                                             mSupplementedPremiumCurrencyCost;

    /// <summary>
    /// Shows the selected unit information.
    /// </summary>
    /// <param name="backButtonCallback">Delegate to be called when the back button is pressed</param>
    /// <param name="currUnitDef">Unit definition</param>
    /// <param name="isDisplayingInfoScreen">Application mode</param>
    /// <param name="researchLab">ResearchLab for the requested Unit</param>
    public void Show(Action backButtonCallback, UnitDefinition currUnitDef, bool isDisplayingInfoScreen, ResearchBuilding researchLab = null)
    {
        // The managers must be cached before the upgrade branch queries mResourceManager.
        Initialize();

        mBackButtonCallback = backButtonCallback;
        mCurrUnitDef = currUnitDef;
        // The max definition comes from the unit's template by name in both modes, so max values
        // always come from the highest level.
        mMaxUnitDef = UnitTemplateModel.Instance().GetTemplateByName(mCurrUnitDef.Name).GetHighestLevelDefinition();
        mResearchLab = researchLab;
        mIsDisplayingInfoScreen = isDisplayingInfoScreen;

        string unitName = LocalizationUtil.LocPrint(mCurrUnitDef.LocName + LOC_ID_UNIT_NAME_SUFFIX);

        if (mIsDisplayingInfoScreen)
        {
            TitleLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_UNIT_INFO_TITLE");
            UnitNameLabel.text = unitName;
            UnitLevelLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_UNIT_INFO_UNIT_LEVEL", mCurrUnitDef.Level.ToString());
            UnitPortrait.sprite2D = Resources.Load(UNIT_PORTRAIT_PATH + ASSET_ID_UNIT_PORTRAIT_PREFIX + currUnitDef.Name, typeof(Sprite)) as Sprite;
            DescriptionLabel.text = LocalizationUtil.LocPrint(mCurrUnitDef.LocName + LOC_ID_UNIT_DESC_SUFFIX);
            DescriptionLabel.gameObject.SetActive(true);
            UpgradeTimeInfoContainer.SetActive(false);
            UpgradeButton.gameObject.SetActive(false);
            DiscountButton.gameObject.SetActive(false);
        }
        else
        {
            // When the current definition equals the highest one, the next definition is the
            // current one, so next-level values repeat the current values.
            if (mCurrUnitDef != mMaxUnitDef)
            {
                mNextUnitDef = UnitTemplateModel.Instance().GetTemplateByName(mCurrUnitDef.Name).FindDefinitionByLevel(mCurrUnitDef.Level + 1);
            }
            else
            {
                mNextUnitDef = mCurrUnitDef;
            }

            mUpgradeCost = mNextUnitDef.ResearchCost;

            mCanAffordUpgrade = mResourceManager.CanSpendResources(mUpgradeCost);
            // The discounted check passes the tuning percentage (with 0 given as the default) and
            // false as its third argument. The later upgrade check passes 0 and true instead.
            mCanAffordDiscountedUpgrade = mResourceManager.CanSpendResources(mUpgradeCost, TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0), false);
            if (!mCanAffordUpgrade)
            {
                ResourceCount resourceDeficit = mResourceManager.GetResourceDeficit(mUpgradeCost);
                // The missing resources are converted into a premium currency amount, so the
                // player can still upgrade by paying the difference.
                mSupplementedPremiumCurrencyCost = mResourceManager.CalculateEquivalentPremiumCurrencyForResources(resourceDeficit);
            }

            TitleLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_TITLE", unitName);
            UnitNameLabel.text = unitName;
            // In upgrade mode the level label and portrait describe the next level, not the
            // current one.
            UnitLevelLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_UNIT_INFO_UNIT_LEVEL", mNextUnitDef.Level.ToString());
            UnitPortrait.sprite2D = Resources.Load(UNIT_PORTRAIT_PATH + ASSET_ID_UNIT_PORTRAIT_PREFIX + mNextUnitDef.Name, typeof(Sprite)) as Sprite;
            DescriptionLabel.gameObject.SetActive(false);

            UpgradeTimeLabel.text = LocalizationUtil.TimeToString((mNextUnitDef.ResearchTime) * SECONDS_PER_HOUR);
            UpgradeTimeInfoContainer.SetActive(true);

            // Set up discounted cost label.  Do for both "can afford" and "can't afford".
            string discountPercentString = LocalizationUtil.LocalizeNumber(TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0));
            DiscountLabel.text = LocalizationUtil.LocPrint("TXT_BTN_DISCOUNT", discountPercentString);

            bool isUpgradingInProgress = false;
            // A valid ResearchInfo on the lab marks research already running. A null lab or a null
            // info counts as not in progress.
            if (mResearchLab != null && mResearchLab.ResearchInfo != null && mResearchLab.ResearchInfo.IsValid())
            {
                isUpgradingInProgress = true;
            }

            ResourceReqLabel.text = mUpgradeCost.PrimaryResourceCount.ToString();
            // Cost label color: standard when affordable and the lab is free; alert whenever the
            // cost is unaffordable, even if research is running; disabled when affordable but the
            // lab is busy.
            if (mCanAffordUpgrade && !isUpgradingInProgress)
            {
                // Can afford, and can also proceed with upgrade
                ResourceReqLabel.color          = mUiUtil.ColorTextStandard;
                ResourceReqLabel.effectColor    = mUiUtil.ColorTextOutlineStandard;
            }
            else if (!mCanAffordUpgrade)
            {
                // Can't afford BUT can upgrade later
                ResourceReqLabel.color          = mUiUtil.ColorTextAlert;
                ResourceReqLabel.effectColor    = mUiUtil.ColorTextOutlineStandard;
            }
            else
            {
                ResourceReqLabel.color = mUiUtil.ColorTextDisabled;
                ResourceReqLabel.effectColor = mUiUtil.ColorTextOutlineDisabled;
            }

            // The Discount upgrade button is enabled if:
            //  - The player has enough resources to upgrade with the resource discount
            //  - This research lab is available for upgrading
            if(mCanAffordDiscountedUpgrade && !isUpgradingInProgress)
            {
                DiscountButton.isEnabled = true;
                DiscountLabel.color = mUiUtil.ColorTextStandard;
                DiscountLabel.effectColor = mUiUtil.ColorTextOutlineStandard;
            }
            else
            {
                DiscountButton.isEnabled = false;
                DiscountLabel.color = mUiUtil.ColorTextDisabled;
                DiscountLabel.effectColor = mUiUtil.ColorTextOutlineDisabled;
            }
            // The discount button's enabled state and colors are set above, but the button is then
            // deactivated in every case.
            DiscountButton.gameObject.SetActive(false);

            // Set up the icon for the research in the upgrade button
            UpgradeCostIcon.sprite2D = UISpriteManager.Instance.FindSprite(mNextUnitDef.BuildCosts.PrimaryResource == ResourceType.Ammo ? "ui_icon_ammo" : "ui_icon_steel");

            // Only research already in progress disables the upgrade button; an unaffordable cost
            // does not, because that case is routed through the premium currency supplement.
            if(!isUpgradingInProgress)
            {
                UpgradeButton.isEnabled = true;
                UpgradeLabel.color = mUiUtil.ColorTextStandard;
                UpgradeLabel.effectColor = mUiUtil.ColorTextOutlineStandard;

                foreach(UiSpriteGrayscaleSwitcher grayscaleSpriteSwitcher in UpgradeButtonGrayScaleSwitchers)
                {
                    grayscaleSpriteSwitcher.SetGrayscale(false);
                }
            }
            else
            {
                UpgradeButton.isEnabled = false;
                UpgradeLabel.color = mUiUtil.ColorTextDisabled;
                UpgradeLabel.effectColor = mUiUtil.ColorTextOutlineDisabled;

                foreach(UiSpriteGrayscaleSwitcher grayscaleSpriteSwitcher in UpgradeButtonGrayScaleSwitchers)
                {
                    grayscaleSpriteSwitcher.SetGrayscale(true);
                }
            }
            UpgradeButton.gameObject.SetActive(true);
        }

        // Bars are built after the labels are set, and the grid is repositioned only once the
        // screen is active.
        PopulateUnitInfo();
        gameObject.SetActive(true);

        PropertyGrid.Reposition();

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIWindowShow);
    }

    /// <summary>
    /// Hide the screen.
    /// </summary>
    public override void Hide()
    {
        // Bars are destroyed after the screen is deactivated, and DispatchEscapePressed runs last.
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIWindowHide);
        gameObject.SetActive(false);
        CleanUpPropertyBars();
        DispatchEscapePressed();
    }

    /// <summary>
    /// This screen has entered the top of the Ui screen stack, do the necessary setup.
    /// </summary>
    public override void HandleEnteredTopUiScreenStack()
    {
        // Stop listening for forward Ui navigation, since we're already here
        mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;

        // Since this is a child screen it'll need to be reactivated
        if(gameObject.activeSelf == false)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Cleanup before this screen leaves the top of the Ui screen stack.
    /// </summary>
    public override void HandleLeftTopUiScreenStack()
    {
        // Hook in so we will know when to navigate forward to this screen
        mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;
        // Removing the handler before adding it leaves exactly one subscription, however often
        // this is called.
        mUiNavigator.ScreenStackPushed += OnUiScreenStackPushed;
    }

    /// <summary>
    /// When this screen is in the background and someone pushes a new screen on, turn this screen off so the new one is visible.
    /// </summary>
    /// <param name="pushedScreen">The screen that was pushed on top.</param>
    private void OnUiScreenStackPushed(UiScreenBase pushedScreen)
    {
        // Screens other than Store leave this screen active underneath.
        if(pushedScreen is Store)
        {
            // Hide, the store will be re-showing this screen once it is done with its work
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Back button was pushed, navigate backwards to the parent UI.
    /// </summary>
    public void OnBackButtonPressed()
    {
        // Hide runs before the callback, so this screen's bars are already destroyed when the
        // parent UI takes over.
        Hide();

        if (mBackButtonCallback != null)
        {
            mBackButtonCallback();
        }

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    /// <summary>
    /// Close button was pressed, navigate all the way back to the game.
    /// </summary>
    public void OnCloseButtonPressed()
    {
        Hide();
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    /// <summary>
    /// Called when the upgrade button is pressed.
    /// </summary>
    public void OnUpgradeButtonPressed()
    {
        // Failing this check shows the insufficient premium currency popup. Passing it with too
        // few resources leads to the supplement confirmation; passing it with enough resources
        // starts research at once.
        if (mResourceManager.CanSpendResources(mUpgradeCost, 0, true))
        {
            if (!mCanAffordUpgrade)
            {
                // EventDelegate resolves the callback by the method name string, so renaming
                // PurchasePCSupplementedResearch requires changing this string too.
                mUiNavigator.ShowConfirmationPopupSpendPremiumCurrency(
                        LocalizationUtil.LocPrint("TXT_POPUP_SUPPLEMENT_RESOURCE_WITH_PC_TITLE"),
                        LocalizationUtil.LocPrint("TXT_POPUP_SUPPLEMENT_RESOURCE_WITH_PC_MSG"),
                        mSupplementedPremiumCurrencyCost,
                        new EventDelegate(this, "PurchasePCSupplementedResearch"));
            }
            else
            {
                // Starting research uses mResearchLab, which is only set when Show was given a
                // lab.
                mResearchLab.StartResearch(mNextUnitDef.Name, mNextUnitDef);
                OnBackButtonPressed();
            }
        }
        else
        {
            mUiNavigator.ShowPopupInsufficientPremiumCurrency();
        }
    }

    /// <summary>
    /// Called when the discounted upgrade button is pressed.
    /// </summary>
    public void OnDiscountUpgradeButtonPressed()
    {
        // Nothing happens when the discounted cost is unaffordable or the premium balance is below
        // the "Discount PC Cost Amount" tuning value, which is read again for the popup.
        if (mCanAffordDiscountedUpgrade)
        {
            int discountCost = TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0);
            if (World.GetInstance().ResourceManager.PremiumCurrencyBalance >= discountCost)
            {
                mUiNavigator.ShowConfirmationPopupSpendPremiumCurrency(
                        LocalizationUtil.LocPrint("TXT_POPUP_PURCHASE_DISCOUNTED_UPGRADE_TITLE"),
                        LocalizationUtil.LocPrint("TXT_POPUP_PURCHASE_DISCOUNTED_UPGRADE_MSG"),
                        TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0),
                        new EventDelegate(this, "PurchaseDiscountedUpgrade"));
            }
        }
    }

    /// <summary>
    /// Successfully purchased the discount upgrade.
    /// </summary>
    public void PurchaseDiscountedUpgrade()
    {
        // The resource manager is getting deducted by the right amount when this has confirmed
        mRequestedDiscount = true;

        // Continue as normal with regards to acquiring the upgrade
        OnUpgradeButtonPressed();
    }

    /// <summary>
    /// Invoked by name through the confirmation popup's EventDelegate once the player agrees to pay
    /// the supplement; it starts the same research as the affordable path and then navigates back.
    /// </summary>
    private void PurchasePCSupplementedResearch()
    {
        mResearchLab.StartResearch(mNextUnitDef.Name, mNextUnitDef);
        OnBackButtonPressed();
    }

    /// <summary>
    /// Initialize.
    /// </summary>
    private void Initialize()
    {
        // Cached once and reused by later Shows.
        if (mResourceManager == null)
        {
            mResourceManager = World.GetInstance().ResourceManager;
        }

        if (mUiUtil == null)
        {
            mUiUtil = UiUtil.Instance();
        }
    }

    /// <summary>
    /// Populates the unit info.
    /// </summary>
    private void PopulateUnitInfo()
    {
        // Created on the first population; bars accumulate here until CleanUpPropertyBars destroys
        // them.
        if (mPropertyBarList == null)
        {
            mPropertyBarList = new List<GameObject>();
        }

        List<Transform> propertyGridList = PropertyGrid.GetChildList();

        // Damage per burst: for example, 12.4 per shot times 3 shots is 37.2, which displays as
        // 37.
        int currDamage = Mathf.RoundToInt(mCurrUnitDef.DamagePerShot * mCurrUnitDef.ShotsPerBurst);
        int maxDamage = Mathf.RoundToInt(mMaxUnitDef.DamagePerShot * mMaxUnitDef.ShotsPerBurst);

        if (mIsDisplayingInfoScreen)
        {
            // BikeZombie gets no HP bar in either mode.
            if (mCurrUnitDef.Name != "BikeZombie")
            {
                PopulatePropertyBar(propertyGridList, LocalizationUtil.LocPrint("TXT_STAT_HP_ABBREVIATED"), mCurrUnitDef.MaxHealth, -1, mMaxUnitDef.MaxHealth, "ui_icon_shield", false);
            }

            // Healers show the same per-burst figure, labeled as healing and drawn with the heal
            // icon.
            if (mCurrUnitDef.IsOfType(EntityType.Healer))
            {
                PopulatePropertyBar(propertyGridList, LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_HEAL"), currDamage, -1, maxDamage, "ui_icon_heal", false);
            }
            else
            {
                PopulatePropertyBar(propertyGridList, LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_DAMAGE"), currDamage, -1, maxDamage, "ui_icon_attack", false);
            }

            // The training cost icon is ammo or steel according to the primary build resource: the
            // current definition's here, the next definition's in upgrade mode.
            PopulatePropertyBar(propertyGridList, LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_TRAINING_COST"), mCurrUnitDef.BuildCosts.PrimaryResourceCount, -1, mMaxUnitDef.BuildCosts.PrimaryResourceCount, mCurrUnitDef.BuildCosts.PrimaryResource == ResourceType.Ammo ? "ui_icon_ammo" : "ui_icon_steel", false);
        }
        else
        {
            if (mCurrUnitDef.Name != "BikeZombie")
            {
                PopulatePropertyBar(propertyGridList, LocalizationUtil.LocPrint("TXT_STAT_HP_ABBREVIATED"), mCurrUnitDef.MaxHealth, mNextUnitDef.MaxHealth, mMaxUnitDef.MaxHealth, "ui_icon_shield", false);
            }

            int nextDamage = Mathf.RoundToInt(mNextUnitDef.DamagePerShot * mNextUnitDef.ShotsPerBurst);
            if (mCurrUnitDef.IsOfType(EntityType.Healer))
            {
                PopulatePropertyBar(propertyGridList, LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_HEAL"), currDamage, nextDamage, maxDamage, "ui_icon_heal", false);
            }
            else
            {
                PopulatePropertyBar(propertyGridList, LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_DAMAGE"), currDamage, nextDamage, maxDamage, "ui_icon_attack", false);
            }

            PopulatePropertyBar(propertyGridList, LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_TRAINING_COST"), mCurrUnitDef.BuildCosts.PrimaryResourceCount, mNextUnitDef.BuildCosts.PrimaryResourceCount, mMaxUnitDef.BuildCosts.PrimaryResourceCount, mNextUnitDef.BuildCosts.PrimaryResource == ResourceType.Ammo ? "ui_icon_ammo" : "ui_icon_steel", false);
        }

        // Secondary information about the unit
        UnitDefinition statDef = mIsDisplayingInfoScreen ? mCurrUnitDef : mNextUnitDef;
        // Secondary labels use the current definition on the info screen and the next one in
        // upgrade mode. The favourite and ignored-target keys are built from UiAssetId.
        FavTargetValueLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_FAVOURITE_TARGET_" + statDef.UiAssetId);
        IgnoresTargetLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_IGNORES_TARGET_" + statDef.UiAssetId);
        // Any positive SplashSize is shown as area splash damage; zero or less is shown as
        // single-target damage.
        DMGTypeValueLabel.text = statDef.SplashSize > 0.0f ? LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_DMG_TYPE_AREA_SPLASH") : LocalizationUtil.LocPrint("TXT_POPUP_UNIT_UPGRADE_DMG_TYPE_SINGLE");
        HousingValueLabel.text = statDef.HousingSpace.ToString();
        TrainingTimeValueLabel.text = LocalizationUtil.TimeToString(statDef.BuildTime);
        MovementSpeedValueLabel.text = statDef.MovementSpeed.ToString();

        // The secondary container is appended last and reparented under the grid, so Reposition
        // places it after all the bars.
        propertyGridList.Add(SecondaryInfoContainer.transform);
        SecondaryInfoContainer.transform.parent = PropertyGrid.transform;
        SecondaryInfoContainer.transform.localScale = Vector3.one;

        PropertyGrid.Reposition();
    }

    /// <summary>
    /// Populate a single UI property bar.
    /// </summary>
    /// <param name="gridList">The list of grid prefabs.</param>
    /// <param name="name">The property bar name.</param>
    /// <param name="currentValue">The current value.</param>
    /// <param name="upgradeValue">The upgrade value.</param>
    /// <param name="maxValue">The maximum value.</param>
    /// <param name="iconAssetId">The icon asset ID.</param>
    /// <param name="shouldShowAsCapacity">Whether the bar shows a capacity instead of an upgrade.</param>
    /// <param name="iconHeight">The icon height.</param>
    private void PopulatePropertyBar(List<Transform> gridList, string name, int currentValue, int upgradeValue, int maxValue, string iconAssetId, bool shouldShowAsCapacity = false, int iconHeight = 124)
    {
        // Each bar is a new instance of the prefab, later destroyed by CleanUpPropertyBars.
        GameObject go = (GameObject)Instantiate(PropertyBarPrefab, Vector3.zero, Quaternion.identity);
        UiPropertyBar pb = go.GetComponent<UiPropertyBar>();

        // Capacity mode uses the shorter Initialize, which takes no upgrade value, so upgradeValue
        // is ignored.
        if (shouldShowAsCapacity)
        {
            pb.Initialize(name, currentValue, maxValue, iconAssetId, iconHeight);
        }
        else
        {
            pb.Initialize(name, currentValue, upgradeValue, maxValue, iconAssetId, iconHeight);
        }

        gridList.Add(pb.transform);
        // Setting transform.parent keeps the world transform, so the local scale is reset to one
        // afterwards to keep the prefab's size.
        go.transform.parent = PropertyGrid.transform;
        go.transform.localScale = Vector3.one;

        // Tracked so that Hide can destroy every bar this screen created.
        mPropertyBarList.Add(go);
    }

    /// <summary>
    /// Cleans up the property bars.
    /// </summary>
    private void CleanUpPropertyBars()
    {
        PropertyGrid.GetChildList().Clear();

        foreach (GameObject go in mPropertyBarList)
        {
            // Destroy takes effect only at the end of the frame, so the bar is deactivated first
            // to vanish immediately.
            go.SetActive(false);
            Destroy(go);
        }

        // Emptied so that the next Show starts with no stale references.
        mPropertyBarList.Clear();
    }
}
