/*
 * Fills the upgrade and info popup of resource-producing buildings. A PCGenerator shows
 * premium-currency capacity and a per-day rate. Other buildings show capacity in the primary
 * resource of their ResourceCapacity and, for a Factory, a per-hour rate. The info screen shows
 * stored versus capacity and keeps that bar in mCapacityBar so Update can refresh it every frame.
 * The upgrade screen compares current, next and max definitions.
 */
using UnityEngine;
using System.Collections.Generic;

public class UiUpgradeResourceBuilding : UiUpgradeBuildingBase 
{
	/// <summary>
	/// Multiplying rates by these treats them as per-minute amounts: 2.5 per minute times 1440
	/// gives 3600 per day.
	/// </summary>
	private const int MINUTES_PER_HOUR = 60;
	private const int MINUTES_PER_DAY = MINUTES_PER_HOUR * 24;
	
	public UILabel RangeValueLabel;
	public GameObject SecondaryInfoContainer;
	
	/// <summary>
	/// Assigned only on the info screen and never cleared, so Update also checks
	/// mIsDisplayingInfoScreen.
	/// </summary>
	private UiPropertyBar mCapacityBar;
	
	public override void Show(BuildingBase building, bool isDisplayingInfoScreen)
	{
		base.Show(building, isDisplayingInfoScreen);
		
		PopulateUpgradeInfo();
		
		gameObject.SetActive(true);
		PropertyGrid.Reposition();
	}
	
	protected override void PopulateUpgradeInfo()
	{
		base.PopulateUpgradeInfo();
		
		List<Transform> childList = PropertyGrid.GetChildList();
		
		if (mIsDisplayingInfoScreen)
		{
			if (mBuilding.IsOfType(EntityType.PCGenerator))
			{
				// Shows the currency stored now against the current level's capacity; -1 fills the
				// next-value slot.
				mCapacityBar = PopulatePropertyBar(childList, 
					                                 LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"), 
					                                 mBuilding.EntityState.CurrentPremiumCurrency, 
					                                 -1, 
					                                 mCurrBuildingDef.PremiumCurrencyCapacity,
					                                 "ui_icon_oil_capacity",
					                                 true,
					                                 124);
					
				// The rate is a float and is rounded after scaling; 0.3 times 1440 = 432.
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_RESOURCE_BUILDING_UPGRADE_PROD_RATE_PER_DAY"), 
                                    Mathf.RoundToInt(mCurrBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY), 
				                    -1, 
                                    Mathf.RoundToInt(mMaxBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY),
				                    "ui_icon_oil_production",
				                    false,
				                    124);
			}
			else
			{
				// Ammo picks the weapon icons; any other resource type gets the steel icons.
				ResourceType resType = mCurrBuildingDef.ResourceCapacity.PrimaryResource;
			
				mCapacityBar = PopulatePropertyBar(childList, 
			                                   	 LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"), 
			                                       mBuilding.EntityState.GetCurrentResources(resType), 
			                                       -1, 
			                                       mCurrBuildingDef.ResourceCapacity.PrimaryResourceCount,
			                                       resType == ResourceType.Ammo ? "ui_icon_weapon_capacity" : "ui_icon_steel_capacity",
			                                       true,
			                                       124);
			
				if (mBuilding.IsOfType(EntityType.Factory))
				{
					// Integer product, so no rounding is needed, unlike the per-day float rates.
					PopulatePropertyBar(childList, 
			                            LocalizationUtil.LocPrint("TXT_POPUP_RESOURCE_BUILDING_UPGRADE_PROD_RATE_PER_HOUR"), 
					                    mCurrBuildingDef.LootRate.PrimaryResourceCount * MINUTES_PER_HOUR, 
			                            -1, 
			                            mMaxBuildingDef.LootRate.PrimaryResourceCount * MINUTES_PER_HOUR,
			                            resType == ResourceType.Ammo ? "ui_icon_weapon_reload" : "ui_icon_steel_production",
			                            false,
			                            124);
				}
			}
		}
		else
		{
			if (mBuilding.IsOfType(EntityType.PCGenerator))
			{
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"), 
				                    mCurrBuildingDef.PremiumCurrencyCapacity, 
				                    mNextBuildingDef.PremiumCurrencyCapacity, 
				                    mMaxBuildingDef.PremiumCurrencyCapacity,
				                    "ui_icon_oil_capacity",
				                    false,
				                    124);
				
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_RESOURCE_BUILDING_UPGRADE_PROD_RATE_PER_DAY"), 
				                    Mathf.RoundToInt(mCurrBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY), 
				                    Mathf.RoundToInt(mNextBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY), 
				                    Mathf.RoundToInt(mMaxBuildingDef.PremiumCurrencyLootRate * MINUTES_PER_DAY),
				                    "ui_icon_oil_production",
				                    false,
				                    124);
			}
			else
			{
				// On the upgrade screen the resource type and icon come from the next level's
				// definition.
				ResourceType resType = mNextBuildingDef.ResourceCapacity.PrimaryResource;
				
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"), 
				                    mCurrBuildingDef.ResourceCapacity.PrimaryResourceCount, 
				                    mNextBuildingDef.ResourceCapacity.PrimaryResourceCount, 
				                    mMaxBuildingDef.ResourceCapacity.PrimaryResourceCount,
				                    resType == ResourceType.Ammo ? "ui_icon_weapon_capacity" : "ui_icon_steel_capacity",
				                    false,
				                    124);
				
				if(mBuilding.IsOfType(EntityType.Factory))
				{
					PopulatePropertyBar(childList, 
					                    LocalizationUtil.LocPrint("TXT_POPUP_RESOURCE_BUILDING_UPGRADE_PROD_RATE_PER_HOUR"), 
					                    mCurrBuildingDef.LootRate.PrimaryResourceCount * MINUTES_PER_HOUR, 
					                    mNextBuildingDef.LootRate.PrimaryResourceCount * MINUTES_PER_HOUR, 
					                    mMaxBuildingDef.LootRate.PrimaryResourceCount * MINUTES_PER_HOUR,
					                    resType == ResourceType.Ammo ? "ui_icon_weapon_reload" : "ui_icon_steel_production",
					                    false,
					                    124);
				}
			}
		}
		
		if (mBuilding.IsOfType(EntityType.PCGenerator))
		{
			// Uses the current level's MaxAggroRadius on both screens.
			RangeValueLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_RANGE_VALUE", new string[]{mCurrBuildingDef.MaxAggroRadius.ToString()});
			// The container joins the grid after the bars and gets scale one, since reparenting
			// keeps world scale.
			childList.Add(SecondaryInfoContainer.transform);
			SecondaryInfoContainer.transform.parent = PropertyGrid.transform;
			SecondaryInfoContainer.transform.localScale = Vector3.one;
			SecondaryInfoContainer.SetActive(true);
		}
		else
		{
			// Other buildings keep the container out of sight, and it is never added to the grid.
			SecondaryInfoContainer.SetActive(false);
		}
		
		// because we aren't showing the info screen unlock info, add the description label to the list to make it show properly
		if (mIsDisplayingInfoScreen)
		{
			// The description is added last so it lays out below everything else.
			childList.Add(DescriptionLabel.transform);
			DescriptionLabel.transform.parent = PropertyGrid.transform;
			DescriptionLabel.transform.localScale = Vector3.one;
		}

		PropertyGrid.Reposition();
	}
	
	// Update the fill to match the state of the building
	public void Update() 
	{
		// Pushes the live stored amount into the bar each frame: premium currency for a
		// PCGenerator, the primary resource otherwise.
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
