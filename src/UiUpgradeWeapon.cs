/*
 * Fills the weapon upgrade and info popup. After base.Show it fills the range, damage type,
 * targets and favourite-target labels. It describes the current definition on the info screen and
 * the next one on the upgrade screen. PopulateUpgradeInfo adds damage and DPS bars after the base
 * bars, plus capacity and reload bars for the Howitzer. The secondary info container and, on the
 * info screen, the description are appended to the grid before a final Reposition.
 */
using UnityEngine;
using System.Collections.Generic;

public class UiUpgradeWeapon : UiUpgradeBuildingBase
{    
    public UILabel RangeValueLabel;
    public UILabel DMGTypeValueLabel;
    public UILabel TargetsLabel;
    public UILabel FavTargetLabel;
    
    public GameObject SecondaryInfoContainer;
    
    public override void  Show (BuildingBase building, bool isDisplayingInfoScreen)
    {
        base.Show(building, isDisplayingInfoScreen);
                        
        // The damage type, targets and favourite target come from this definition.
        BuildingDefinition showDef = mIsDisplayingInfoScreen ? mCurrBuildingDef : mNextBuildingDef;
        
        // Range comes from the live building's EntityState rather than from showDef, so both
        // screens show the same range.
        RangeValueLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_RANGE_VALUE", building.EntityState.MaxRange.ToString());
        
        DMGTypeValueLabel.text = showDef.SplashSize > 0 ? LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_DMG_TYPE_AREA_SPLASH") :
                                                     LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_DMG_TYPE_SINGLE");
        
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
        
        // The key is the text before the first "-"; with no hyphen, or a hyphen at index 0, the
        // whole UiAssetId is used.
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

        FavTargetLabel.text = LocalizationUtil.LocPrint("TXT_BUILDING_FAVOURITE_TARGET_"+key);

        PopulateUpgradeInfo();
        
        gameObject.SetActive(true);
        PropertyGrid.Reposition();
    }
    
    protected override void PopulateUpgradeInfo()
    {    
        // The base bars come first; the weapon bars are added after them.
        base.PopulateUpgradeInfo();
        
        // position all the property bars into the grid
        List<Transform> bars = PropertyGrid.GetChildList();
        
        // damage
        float currentDamage = mCurrBuildingDef.DamagePerShot * mCurrBuildingDef.ShotsPerBurst;
        // Damage per burst stays a float until display, and DPS is computed from the unrounded
        // value.
        float maxDamage = mMaxBuildingDef.DamagePerShot * mMaxBuildingDef.ShotsPerBurst;
        
        // dps
        int currentDPS = Mathf.RoundToInt(currentDamage / (mCurrBuildingDef.BurstWarmup + mCurrBuildingDef.BurstCooldown));
        // DPS = burst damage / (BurstWarmup + BurstCooldown), rounded, so 40 / (0.5 + 1.5) gives
        // 20.
        int maxDPS = Mathf.RoundToInt(maxDamage / (mMaxBuildingDef.BurstWarmup + mMaxBuildingDef.BurstCooldown));
        
        if (mIsDisplayingInfoScreen) 
        {
            // base damage
            PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_DAMAGE"), Mathf.RoundToInt(currentDamage), -1,
                        Mathf.RoundToInt(maxDamage), "ui_icon_attack", false, 124);
            
            // DPS
            PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_DPS"), currentDPS, -1,
                        maxDPS, "ui_icon_weapon_dps", false, 124);
            
            // Only the Howitzer adds the capacity and reload bars. ShotRechargePeriod is rounded
            // to whole units.
            if (mCurrBuildingDef.Name == "Howitzer") 
            {
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"), mCurrBuildingDef.BurstCapacity, -1,
                    mMaxBuildingDef.BurstCapacity, "ui_icon_weapon_burst", false, 124);
                
                PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_RELOAD"), Mathf.RoundToInt(mCurrBuildingDef.ShotRechargePeriod),
                    -1, Mathf.RoundToInt(mMaxBuildingDef.ShotRechargePeriod), "ui_icon_weapon_reload", false, 124);
            }
        } 
        else 
        {            
            // damage
            float nextDamage = mNextBuildingDef.DamagePerShot * mNextBuildingDef.ShotsPerBurst;
            
            // dps
            int nextDPS = Mathf.RoundToInt(nextDamage / (mNextBuildingDef.BurstWarmup + mNextBuildingDef.BurstCooldown));
            
            // damage
            PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_DAMAGE"), Mathf.RoundToInt(currentDamage), Mathf.RoundToInt(nextDamage),
                Mathf.RoundToInt(maxDamage), "ui_icon_attack", false, 124);
            
            // dps
            PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_DPS"), currentDPS, nextDPS, maxDPS, "ui_icon_weapon_dps", false,
                124);
                            
            // The upgrade screen checks the next definition's name and passes current, next and
            // max values.
            if(mNextBuildingDef.Name == "Howitzer")
            {
                    PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"), mCurrBuildingDef.BurstCapacity, mNextBuildingDef.BurstCapacity,
                        mMaxBuildingDef.BurstCapacity, "ui_icon_weapon_burst", false, 124);
                
                    PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_RELOAD"), Mathf.RoundToInt(mCurrBuildingDef.ShotRechargePeriod),
                        Mathf.RoundToInt(mNextBuildingDef.ShotRechargePeriod), Mathf.RoundToInt(mMaxBuildingDef.ShotRechargePeriod), "ui_icon_weapon_reload",
                        false, 124);
            }
        }
        
        // recalculate grid positioning
        bars.Add(SecondaryInfoContainer.transform);
        // Reparenting the container and resetting its scale puts it after the bars when Reposition
        // lays out the grid.
        SecondaryInfoContainer.transform.parent = PropertyGrid.transform;
        SecondaryInfoContainer.transform.localScale = Vector3.one;
        
        if(mIsDisplayingInfoScreen)
        {
            bars.Add(DescriptionLabel.transform);
            DescriptionLabel.transform.parent = PropertyGrid.transform;
            DescriptionLabel.transform.localScale = Vector3.one;
        }
         

        PropertyGrid.Reposition();
    }
}
