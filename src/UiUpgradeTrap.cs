/*
 * Fills the trap upgrade and info popup. After base.Show has loaded the current, next and max
 * definitions, it looks up the trap's level 1 definition. It describes the current definition on
 * the info screen and the next one on the upgrade screen, filling the range, damage type, targets
 * and favourite-target labels. PopulateUpgradeInfo then adds stat bars, showing a stat only when
 * it differs between level 1 and max. It reads mLvl1Def, so it depends on Show having run.
 */
using UnityEngine;
using System.Collections.Generic;

public class UiUpgradeTrap : UiUpgradeBuildingBase
{
    // mLvl1Def is populated by this class
    public BuildingDefinition mLvl1Def;
        
    public UILabel RangeValueLabel;
    public UILabel DMGTypeValueLabel;
    public UILabel TargetsLabel;
    public UILabel FavTargetLabel;
    
    public GameObject SecondaryInfoContainer;
    
    public override void  Show (BuildingBase building, bool isDisplayingInfoScreen)
    {
        base.Show (building, isDisplayingInfoScreen);
        
        mLvl1Def = BuildingTemplateModel.Instance().GetTemplateByName(mCurrBuildingDef.Name).FindDefinitionByLevel(1);
        
        // The info screen describes the current level; the upgrade screen previews the next level.
        BuildingDefinition showDef = mIsDisplayingInfoScreen ? mCurrBuildingDef : mNextBuildingDef;
         
        float range = 0;
        // The four named traps report MaxRange. Any other definition reports MaxAggroRadius.
        switch(showDef.Name) 
        {
            case "SpinTrap":
            case "BombTrap":
            case "AirTrap":
            case "PitTrap":
                range = showDef.MaxRange;
                break;
            default:
                range = showDef.MaxAggroRadius;
                break;
        }
        
        RangeValueLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_RANGE_VALUE", range.ToString());

        // Any SplashSize above 0 counts as area splash; 0 or less counts as single target.
        DMGTypeValueLabel.text = showDef.SplashSize > 0 ? LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_DMG_TYPE_AREA_SPLASH") :
                                                     LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_DMG_TYPE_SINGLE");
        
        // Only Ground and Air get their own text; every other target type shows the "all" text.
        switch(showDef.Targets)
        {
            case EntityTargetType.Ground:
                TargetsLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_TARGETS_GROUND");
                break;
            case EntityTargetType.Air:
                TargetsLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_TARGETS_AIR");
                break;
            default:
                TargetsLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_TARGETS_ALL"); 
                break;
        }
        
        // The key is the UiAssetId text before the first "-", so "trapA-3" gives "trapA". With no
        // hyphen, or a hyphen at index 0, the whole id is used.
        int split = showDef.UiAssetId.IndexOf("-");
        string key = null;
        
        if(split > 0)
        { 
            key = showDef.UiAssetId.Substring(0, split);
        }
        else
        {
            key = showDef.UiAssetId;
        }

        // The key is appended to the text id, so each asset prefix needs a matching localized
        // entry.
        FavTargetLabel.text = LocalizationUtil.LocPrint("TXT_BUILDING_FAVOURITE_TARGET_"+key);

        // Runs after the labels, so the secondary info container already holds its final text when
        // it is added to the grid.
        PopulateUpgradeInfo();
        
        gameObject.SetActive(true);
        PropertyGrid.Reposition();
    }
    
    protected override void PopulateUpgradeInfo()
    {    
        if(mPropertyBarList == null)
            mPropertyBarList = new List<GameObject>();
        
        // position all the property bars into the grid
        List<Transform> bars = PropertyGrid.GetChildList();
        
        // damage
        int lvl1Damage = Mathf.RoundToInt(mLvl1Def.DamagePerShot * mLvl1Def.ShotsPerBurst);
        // Damage per burst is DamagePerShot * ShotsPerBurst, rounded, so 12.5 * 4 gives 50. The
        // damage bar appears only when the level 1 and max values differ.
        int currentDamage = Mathf.RoundToInt(mCurrBuildingDef.DamagePerShot * mCurrBuildingDef.ShotsPerBurst);
        int maxDamage = Mathf.RoundToInt(mMaxBuildingDef.DamagePerShot * mMaxBuildingDef.ShotsPerBurst);
        
        // The info screen passes -1 as the next value; the upgrade screen passes current, next and
        // max.
        if (mIsDisplayingInfoScreen) 
        {
            // max hp
            if (mLvl1Def.MaxHealth != mMaxBuildingDef.MaxHealth) 
            {
                // Shows the live entity's health against the current definition's maximum, and is
                // drawn only when health changes across levels.
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_STAT_HP_ABBREVIATED"), Mathf.RoundToInt(mBuilding.EntityState.CurrentHealth), -1,
                        Mathf.RoundToInt(mCurrBuildingDef.MaxHealth), "ui_icon_shield", true, 124);
            }
            
            if (lvl1Damage != maxDamage) 
            {
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_DAMAGE"), currentDamage, -1,
                        maxDamage, "ui_icon_attack", false, 124);
            }
            
            // The duration bar is skipped for AirTrap and for traps whose burst duration is the
            // same at level 1 and max.
            if (mLvl1Def.BurstDuration != mMaxBuildingDef.BurstDuration && mCurrBuildingDef.Name != "AirTrap") {
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_DURATION"), Mathf.RoundToInt(mCurrBuildingDef.BurstDuration),
                    -1, Mathf.RoundToInt(mMaxBuildingDef.BurstDuration), "ui_icon_clock", false, 100);
            }
            
            // The rearm cost bar appears only for stockable traps and uses the primary resource
            // count of LoadCost.
            if (mCurrBuildingDef.IsStockable)
            {
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_TRAP_UPGRADE_REARM_COST"), mCurrBuildingDef.LoadCost.PrimaryResourceCount,
                    -1, mMaxBuildingDef.LoadCost.PrimaryResourceCount, "ui_icon_rearm_cost", false, 100);
            }
        }
        else
        {
            // max hp
            if (mLvl1Def.MaxHealth != mMaxBuildingDef.MaxHealth) 
            {
                // The upgrade screen passes the MaxHealth values straight through, while the info
                // screen rounds them.
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_STAT_HP_ABBREVIATED"), mCurrBuildingDef.MaxHealth, mNextBuildingDef.MaxHealth,
                                mMaxBuildingDef.MaxHealth, "ui_icon_shield", false, 124);
            }
            
            if (lvl1Damage != maxDamage) 
            {
                int nextDamage = Mathf.RoundToInt(mNextBuildingDef.DamagePerShot
                        * mNextBuildingDef.ShotsPerBurst);
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_DAMAGE"), currentDamage, nextDamage, maxDamage,
                    "ui_icon_attack", false, 124);
            }
            
            // Same duration rule as the info screen, but it checks the next definition's name.
            if (mLvl1Def.BurstDuration != mMaxBuildingDef.BurstDuration && mNextBuildingDef.Name != "AirTrap") {
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_DURATION"), Mathf.RoundToInt(mCurrBuildingDef.BurstDuration),
                        Mathf.RoundToInt(mNextBuildingDef.BurstDuration), Mathf.RoundToInt(mMaxBuildingDef.BurstDuration), 
                            "ui_icon_clock", false, 100);
            }
            
            if (mNextBuildingDef.IsStockable)
            {
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_TRAP_UPGRADE_REARM_COST"), mCurrBuildingDef.LoadCost.PrimaryResourceCount,
                                mNextBuildingDef.LoadCost.PrimaryResourceCount, mMaxBuildingDef.LoadCost.PrimaryResourceCount, "ui_icon_rearm_cost",
                                false, 100);
            }
        }
        
        
        // recalculate grid positioning
        bars.Add(SecondaryInfoContainer.transform);
        // The secondary info container is reparented under the grid after the bars. The
        // description follows only on the info screen, and then Reposition lays them all out.
        SecondaryInfoContainer.transform.parent = PropertyGrid.transform;
        SecondaryInfoContainer.transform.localScale = new Vector3(1,1,1);
        
        if(mIsDisplayingInfoScreen)
        {
            bars.Add(DescriptionLabel.transform);
            DescriptionLabel.transform.parent = PropertyGrid.transform;
            DescriptionLabel.transform.localScale = new Vector3(1,1,1);
        }

        PropertyGrid.Reposition();
    }
}
