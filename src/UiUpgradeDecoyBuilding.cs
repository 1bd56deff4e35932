/*
 * Fills the upgrade/info popup for a decoy-type building with property bars drawn from its spell
 * template, the spell's spawned unit template and the building definitions. Show defers to the
 * base screen and then runs PopulateUpgradeInfo. That method resolves definitions for level 1 and
 * the current, next and max levels, and adds a bar for each stat whose level-1 and max-level
 * values differ. On the info screen the bars show current against max, with -1 as the upgrade
 * value; in upgrade mode they also show the next level's value. A range row and, on the info
 * screen, the description label are appended after the bars, and Update keeps a capacity bar
 * current while the info screen is open.
 */
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class UiUpgradeDecoyBuilding : UiUpgradeBuildingBase
{
    /// <summary>
    /// Converts per-minute loot rates to per-day figures: a rate of 0.5 becomes RoundToInt(0.5 *
    /// 1440) = 720.
    /// </summary>
    private const int MINUTES_PER_DAY = 1440;
    /// <summary>
    /// Prefixed to the spell template's UiAssetId to form the icon asset id used by every decoy
    /// stat bar.
    /// </summary>
    private const string DECOY_INFO_ASSET_ID_PREFIX = "ui_decoy_info_";
    /// <summary>
    /// Prefixed to the spell template's Name to form the localization key of the decoy's name,
    /// which is inserted into each decoy stat bar's title.
    /// </summary>
    private const string DECOY_SPELL_NAME_PREFIX = "TXT_NAME_SPELL_";

    public UILabel            RangeValueLabel;
    public GameObject         SecondaryInfoContainer;

    /// <summary>
    /// Assigned only when the Gas Station capacity bar is built on the info screen; once it is
    /// non-null, Update refreshes its current value every frame.
    /// </summary>
    private UiPropertyBar     mCapacityBar;

    /// <summary>
    /// Shows the upgrade information for a decoy building.
    /// </summary>
    /// <param name="building">The associated building</param>
    /// <param name="isDisplayingInfoScreen">Application mode</param>
    public override void Show(BuildingBase building, bool isDisplayingInfoScreen)
    {
        base.Show(building, isDisplayingInfoScreen);
        PopulateUpgradeInfo();
        gameObject.SetActive(true);

        // Lays out the rows that PopulateUpgradeInfo appended, after the screen has been
        // activated.
        PropertyGrid.Reposition();
    }

    /// <summary>
    /// Populates all upgrade information.
    /// </summary>
    protected override void PopulateUpgradeInfo()
    {
        base.PopulateUpgradeInfo();

        // New bars and the extra rows below are appended to this list, which the final
        // PropertyGrid.Reposition lays out in order.
        List<Transform> propertyGridList = PropertyGrid.GetChildList();

        SpellTemplate decoyTemplate = SpellTemplateModel.Instance().GetTemplateForBuilding(mCurrBuildingDef.Name);
        SpellDefinition firstDef = decoyTemplate.FindDefinitionByLevel(1);
        SpellDefinition currDef = decoyTemplate.FindDefinitionByLevel(mCurrBuildingDef.Level);
        SpellDefinition maxDef = decoyTemplate.FindDefinitionByLevel(mMaxBuildingDef.Level);
        // At the top building level there is no next definition, so nextDef falls back to maxDef
        // and the upgrade values shown equal the max values.
        SpellDefinition nextDef = (mNextBuildingDef == null) ? maxDef : decoyTemplate.FindDefinitionByLevel(mNextBuildingDef.Level);

        // SpellDefinitions currently have no way of storing aggro radius,
        // so we have to grab them from the associated unit templates
        float rangeNumber = 0f;
        // Health, magazine size and the mobile attractor's range come from the spawned unit's
        // template, looked up by name. An empty SpawnedUnitName skips all of them and leaves
        // rangeNumber at 0.
        if (decoyTemplate.SpawnedUnitName != string.Empty)
        {
            // first definition
            UnitTemplate unitTemplate = UnitTemplateModel.Instance().GetTemplateByName(decoyTemplate.SpawnedUnitName);
            UnitDefinition unitFirstDef = unitTemplate.FindDefinitionByLevel(1);
            UnitDefinition unitCurrDef = unitTemplate.FindDefinitionByLevel(currDef.Level);
            UnitDefinition unitMaxDef = unitTemplate.FindDefinitionByLevel(maxDef.Level);

            // Info-screen bars pass -1 as the upgrade value, so only current and max are shown.
            if (mIsDisplayingInfoScreen)
            {
                // A bar is added only when the stat changes between level 1 and the max level. For
                // example, MaxHealth of 200 at both levels adds no HP bar.
                if (unitFirstDef.MaxHealth != unitMaxDef.MaxHealth)
                {
                    PopulatePropertyBar(
                            propertyGridList,
                            LocalizationUtil.LocPrint("TXT_POPUP_DECOY_BUILDING_UPGRADE_HP", LocalizationUtil.LocPrint(DECOY_SPELL_NAME_PREFIX + decoyTemplate.Name)),
                            unitCurrDef.MaxHealth,
                            -1,
                            unitMaxDef.MaxHealth,
                            DECOY_INFO_ASSET_ID_PREFIX + decoyTemplate.UiAssetId);
                }

                if (firstDef.AmmunitionMagazineSize != maxDef.AmmunitionMagazineSize)
                {
                    PopulatePropertyBar(
                            propertyGridList,
                            LocalizationUtil.LocPrint("TXT_POPUP_DECOY_BUILDING_UPGRADE_NUMBER", LocalizationUtil.LocPrint(DECOY_SPELL_NAME_PREFIX + decoyTemplate.Name)),
                            currDef.AmmunitionMagazineSize,
                            -1,
                            maxDef.AmmunitionMagazineSize,
                            DECOY_INFO_ASSET_ID_PREFIX + decoyTemplate.UiAssetId);
                }

                // Only this spawned unit supplies its own aggro radius. Every other decoy keeps 0
                // here and picks up the building definition's radius further down.
                if (decoyTemplate.SpawnedUnitName == "ZombieAttractorMobile")
                {
                    rangeNumber = unitCurrDef.MaxAggroRadius;
                }
            }
            else
            {
                // next available
                UnitDefinition unitNextDef = unitTemplate.FindDefinitionByLevel(nextDef.Level);

                // Upgrade-mode bars pass the next level's value as the middle argument, taken from
                // unitNextDef, whose level matches nextDef.
                if (unitFirstDef.MaxHealth != unitMaxDef.MaxHealth)
                {
                    PopulatePropertyBar(
                            propertyGridList,
                            LocalizationUtil.LocPrint("TXT_POPUP_DECOY_BUILDING_UPGRADE_HP", LocalizationUtil.LocPrint(DECOY_SPELL_NAME_PREFIX + decoyTemplate.Name)),
                            unitCurrDef.MaxHealth,
                            unitNextDef.MaxHealth,
                            unitMaxDef.MaxHealth,
                            DECOY_INFO_ASSET_ID_PREFIX + decoyTemplate.UiAssetId);
                }

                if (firstDef.AmmunitionMagazineSize != maxDef.AmmunitionMagazineSize)
                {
                    PopulatePropertyBar(
                            propertyGridList,
                            LocalizationUtil.LocPrint("TXT_POPUP_DECOY_BUILDING_UPGRADE_NUMBER", LocalizationUtil.LocPrint(DECOY_SPELL_NAME_PREFIX + decoyTemplate.Name)),
                            currDef.AmmunitionMagazineSize,
                            nextDef.AmmunitionMagazineSize,
                            maxDef.AmmunitionMagazineSize,
                            DECOY_INFO_ASSET_ID_PREFIX + decoyTemplate.UiAssetId);
                }

                if (decoyTemplate.SpawnedUnitName == "ZombieAttractorMobile")
                {
                    rangeNumber = unitNextDef.MaxAggroRadius;
                }
            }
        }

        // A range still at 0 means no unit radius applied, so the building's own MaxAggroRadius is
        // used. That is the current level on the info screen and the next level in upgrade mode.
        if (mIsDisplayingInfoScreen)
        {
            if (rangeNumber == 0f)
            {
                rangeNumber = mCurrBuildingDef.MaxAggroRadius;
            }

            // On the info screen the Gas Station capacity bar compares the stored premium currency
            // with the level's capacity. It is built in capacity mode (last argument true) and
            // kept in mCapacityBar so Update can refresh it.
            if (mCurrBuildingDef.Name == "Gas Station")
            {
                mCapacityBar = PopulatePropertyBar(
                        propertyGridList,
                        LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"),
                        mBuilding.EntityState.CurrentPremiumCurrency,
                        -1,
                        mCurrBuildingDef.PremiumCurrencyCapacity,
                        "ui_icon_oil_capacity",
                        true);

                // Production bar: the current level's rate against the max level's rate, both
                // converted to per-day amounts.
                PopulatePropertyBar(
                        propertyGridList,
                        LocalizationUtil.LocPrint("TXT_POPUP_RESOURCE_BUILDING_UPGRADE_PROD_RATE_PER_DAY"),
                        Mathf.RoundToInt(mCurrBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY),
                        -1,
                        Mathf.RoundToInt(mMaxBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY),
                        "ui_icon_oil_production");
            }

            // Damage and duration are rounded for display, so a Damage1 of 12.4 shows as 12.
            if (firstDef.Damage1 != maxDef.Damage1)
            {
                PopulatePropertyBar(
                        propertyGridList,
                        LocalizationUtil.LocPrint("TXT_POPUP_DECOY_BUILDING_UPGRADE_DAMAGE", LocalizationUtil.LocPrint(DECOY_SPELL_NAME_PREFIX + decoyTemplate.Name)),
                        Mathf.RoundToInt(currDef.Damage1),
                        -1,
                        Mathf.RoundToInt(maxDef.Damage1),
                        DECOY_INFO_ASSET_ID_PREFIX + decoyTemplate.UiAssetId);
            }

            if (firstDef.Duration1 != maxDef.Duration1)
            {
                PopulatePropertyBar(
                        propertyGridList,
                        LocalizationUtil.LocPrint("TXT_POPUP_DECOY_BUILDING_UPGRADE_DURATION", LocalizationUtil.LocPrint(DECOY_SPELL_NAME_PREFIX + decoyTemplate.Name)),
                        Mathf.RoundToInt(currDef.Duration1),
                        -1,
                        Mathf.RoundToInt(maxDef.Duration1),
                        DECOY_INFO_ASSET_ID_PREFIX + decoyTemplate.UiAssetId);
            }
        }
        else
        {
            if (rangeNumber == 0f)
            {
                rangeNumber = mNextBuildingDef.MaxAggroRadius;
            }

            // In upgrade mode the capacity bar compares definition capacities across current, next
            // and max levels rather than the live stored amount. No reference to it is kept, so
            // Update never touches it.
            if (mCurrBuildingDef.Name == "Gas Station")
            {
                PopulatePropertyBar(
                        propertyGridList,
                        LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"),
                        mCurrBuildingDef.PremiumCurrencyCapacity,
                        mNextBuildingDef.PremiumCurrencyCapacity,
                        mMaxBuildingDef.PremiumCurrencyCapacity,
                        "ui_icon_oil_capacity");

                PopulatePropertyBar(
                        propertyGridList,
                        LocalizationUtil.LocPrint("TXT_POPUP_RESOURCE_BUILDING_UPGRADE_PROD_RATE_PER_DAY"),
                        Mathf.RoundToInt(mCurrBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY),
                        Mathf.RoundToInt(mNextBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY),
                        Mathf.RoundToInt(mMaxBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY),
                        "ui_icon_oil_production");
            }

            if (firstDef.Damage1 != maxDef.Damage1)
            {
                PopulatePropertyBar(
                        propertyGridList,
                        LocalizationUtil.LocPrint("TXT_POPUP_DECOY_BUILDING_UPGRADE_DAMAGE", LocalizationUtil.LocPrint(DECOY_SPELL_NAME_PREFIX + decoyTemplate.Name)),
                        Mathf.RoundToInt(currDef.Damage1),
                        Mathf.RoundToInt(nextDef.Damage1),
                        Mathf.RoundToInt(maxDef.Damage1),
                        DECOY_INFO_ASSET_ID_PREFIX + decoyTemplate.UiAssetId);
            }

            if (firstDef.Duration1 != maxDef.Duration1)
            {
                PopulatePropertyBar(
                        propertyGridList,
                        LocalizationUtil.LocPrint("TXT_POPUP_DECOY_BUILDING_UPGRADE_DURATION", LocalizationUtil.LocPrint(DECOY_SPELL_NAME_PREFIX + decoyTemplate.Name)),
                        Mathf.RoundToInt(currDef.Duration1),
                        Mathf.RoundToInt(nextDef.Duration1),
                        Mathf.RoundToInt(maxDef.Duration1),
                        DECOY_INFO_ASSET_ID_PREFIX + decoyTemplate.UiAssetId);
            }
        }

        // The range row appears only for a positive radius; otherwise the container is hidden and
        // adds no grid row.
        if (rangeNumber > 0f)
        {
            RangeValueLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_RANGE_VALUE", rangeNumber.ToString());
            // The container is appended to the child list and reparented under the grid, so
            // Reposition places it after the stat bars.
            propertyGridList.Add(SecondaryInfoContainer.transform);
            SecondaryInfoContainer.transform.parent = PropertyGrid.transform;
            // Setting transform.parent keeps the world transform, so the local scale may change;
            // resetting it to one keeps the row at its authored size.
            SecondaryInfoContainer.transform.localScale = Vector3.one;
            SecondaryInfoContainer.SetActive(true);
        }
        else
        {
            SecondaryInfoContainer.SetActive(false);
        }

        // The description label is only added on the info screen, and it is appended last so it
        // sits below every other row.
        if (mIsDisplayingInfoScreen)
        {
            propertyGridList.Add(DescriptionLabel.transform);
            DescriptionLabel.transform.parent = PropertyGrid.transform;
            DescriptionLabel.transform.localScale = Vector3.one;
        }

        PropertyGrid.Reposition();
    }

    /// <summary>
    /// If currently displaying a Gas Station or PC Generator, update the "Capacity" property bar to reflect what is really going in.
    /// </summary>
    public void Update()
    {
        // Runs every frame but acts only on the info screen once mCapacityBar exists. A
        // PCGenerator reads its stored premium currency; any other building reads its amount of
        // the primary resource named by its ResourceCapacity.
        if (mIsDisplayingInfoScreen && mCapacityBar != null)
        {
            if (mBuilding.IsOfType(EntityType.PCGenerator))
            {
                mCapacityBar.UpdateCurrentValue(mBuilding.EntityState.CurrentPremiumCurrency);
            }
            else
            {
                mCapacityBar.UpdateCurrentValue(mBuilding.EntityState.GetCurrentResources(mCurrBuildingDef.ResourceCapacity.PrimaryResource));
            }
        }
    }
}
