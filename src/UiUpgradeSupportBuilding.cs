/*
 * Fills the upgrade and info popup of support buildings. Show first picks the portrait width, then
 * lets the base populate, then sets the range line for Attractors. PopulateUpgradeInfo adds stat
 * bars chosen by building name: refill time from the Extinguish spell, a sniper duration from
 * tuning variables, or a sniper reload from the SniperChair building. Stockable buildings also get
 * a rearm-cost bar. The secondary container and, on the info screen, the description are then
 * appended to the grid.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class UiUpgradeSupportBuilding : UiUpgradeBuildingBase 
{
	private const float SECONDS_IN_HOUR = 3600.0f;
	/// <summary>
	/// Portrait widths: 400 for walls and the "Builder Trailer", 700 for everything else.
	/// </summary>
	private const int SMALL_BUILDING_PORTRAIT_SIZE = 400;
	private const int DEFAULT_BUILDING_PORTRAIT_SIZE = 700;
	
	public UILabel RangeValueLabel;
	public GameObject SecondaryInfoContainer;
	
	/// <summary>
	/// The width is chosen before base.Show runs.
	/// </summary>
	public override void Show(BuildingBase building, bool isDisplayingInfoScreen)
	{
		// Resize the portrait based on the building
		if(building.IsOfType(EntityType.Wall) || building.EntityDefinition.Name == "Builder Trailer")
		{
			BuildingPortrait.PortraitWidth = SMALL_BUILDING_PORTRAIT_SIZE;
		}
		else
		{
			BuildingPortrait.PortraitWidth = DEFAULT_BUILDING_PORTRAIT_SIZE;
		}
		
		base.Show(building, isDisplayingInfoScreen);
		
		// Populate unique fields here
		BuildingDefinition displayedBuildingDef = mIsDisplayingInfoScreen ? mCurrBuildingDef : mNextBuildingDef;
		
		// Range
		if (displayedBuildingDef.IsOfType(EntityType.Attractor))
		{
			RangeValueLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_WEAPON_UPGRADE_RANGE_VALUE", new string[]{displayedBuildingDef.MaxAggroRadius.ToString()});
			// Visible only for Attractors, but added to the grid below in every case.
			SecondaryInfoContainer.SetActive(true);
		}
		else
		{
			SecondaryInfoContainer.SetActive(false);
		}
		
		PopulateUpgradeInfo();
		
		gameObject.SetActive(true);
		PropertyGrid.Reposition();
	}
	
	protected override void PopulateUpgradeInfo()
	{
		base.PopulateUpgradeInfo();
		
		List<Transform> childList = PropertyGrid.GetChildList();
		
		// Buildings are matched by exact name, so a renamed definition falls through to the
		// generic rearm-cost logic.
		if (mCurrBuildingDef.Name == "Water Tower")
		{
			SpellTemplate extinguishTemplate = SpellTemplateModel.Instance().GetTemplateByName("Extinguish");
			SpellDefinition extinguishFirstDef = extinguishTemplate.FindDefinitionByLevel(1);
			// The Extinguish spell is looked up at the tower's level, so the spell needs a
			// definition for every tower level.
			SpellDefinition extinguishCurrLevelDef = extinguishTemplate.FindDefinitionByLevel(mCurrBuildingDef.Level);
			
			// Refill time is Duration3 minus Duration2, rounded: 10.4 - 4.0 = 6.4 gives 6. The
			// level-1 value fills the max slot.
			int minRefillDuration = Mathf.RoundToInt(extinguishFirstDef.Duration3 - extinguishFirstDef.Duration2);
			int currRefillDuration = Mathf.RoundToInt(extinguishCurrLevelDef.Duration3 - extinguishCurrLevelDef.Duration2);

			if (mIsDisplayingInfoScreen)
			{
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_WATER_TOWER_UPGRADE_WATER_REFILL"), 
				                    currRefillDuration, 
				                    -1, 
				                    minRefillDuration,
				                    "ui_icon_weapon_reload",
				                    false,
				                    124);
			}
			else
			{
				SpellDefinition extinguishNextLevelDef = extinguishTemplate.FindDefinitionByLevel(mNextBuildingDef.Level);
				int nextRefillDuration = Mathf.RoundToInt(extinguishNextLevelDef.Duration3 - extinguishNextLevelDef.Duration2);
				
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_WATER_TOWER_UPGRADE_WATER_REFILL"), 
				                    currRefillDuration, 
				                    nextRefillDuration, 
				                    minRefillDuration,
				                    "ui_icon_weapon_reload",
				                    false,
				                    124);
			}
		}
		else if (mCurrBuildingDef.Name == "Bingo Hall")
		{
			// "Sniper Durations" is indexed by building level and rounded; the max uses the max
			// definition's level.
			int currGrannyDuration = Mathf.RoundToInt(TuningVariables.Instance().GetIndexedVariableAsFloat("Sniper Durations", mCurrBuildingDef.Level, 1.0f));
			int maxGrannyDuration = Mathf.RoundToInt(TuningVariables.Instance().GetIndexedVariableAsFloat("Sniper Durations", mMaxBuildingDef.Level, 1.0f));
			
			if (mIsDisplayingInfoScreen)
			{
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_BINGO_HALL_UPGRADE_GRANNY_DURATION"), 
				                    currGrannyDuration, 
				                    -1, 
				                    maxGrannyDuration,
				                    "ui_icon_clock",
				                    true,
				                    100);
			}
			else
			{
				int nextGrannyDuration = Mathf.RoundToInt(TuningVariables.Instance().GetIndexedVariableAsFloat("Sniper Durations", mNextBuildingDef.Level, 1.0f));
				
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_BINGO_HALL_UPGRADE_GRANNY_DURATION"), 
				                    currGrannyDuration, 
				                    nextGrannyDuration, 
				                    maxGrannyDuration,
				                    "ui_icon_clock",
				                    false,
				                    100);
			}
		}
		else if (mCurrBuildingDef.Name == "House" || mCurrBuildingDef.IsOfType(EntityType.Wall) && mCurrBuildingDef.IsOfType(EntityType.StackBase))
		{
			BuildingDefinition firstGrannyDef = BuildingTemplateModel.Instance().GetTemplateByName("SniperChair").FindDefinitionByLevel(1);
			// Despite its name, this holds the SniperChair cooldown at the current building level
			// and fills the current slot; the level-1 cooldown goes in the max slot.
			BuildingDefinition maxGrannyDef = BuildingTemplateModel.Instance().GetTemplateByName("SniperChair").FindDefinitionByLevel(mCurrBuildingDef.Level);
			
			if (mIsDisplayingInfoScreen)
			{
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_HOUSE_UPGRADE_GRANNY_RELOAD"), 
				                    Mathf.RoundToInt(maxGrannyDef.BurstCooldown), 
				                    -1, 
				                    Mathf.RoundToInt(firstGrannyDef.BurstCooldown),
				                    "ui_icon_weapon_reload",
				                    false,
				                    124);
			}
			else
			{
				// The upgrade screen adds the cooldown at the next building level between the two.
				BuildingDefinition nextGrannyDef = BuildingTemplateModel.Instance().GetTemplateByName("SniperChair").FindDefinitionByLevel(mNextBuildingDef.Level);
				
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_HOUSE_UPGRADE_GRANNY_RELOAD"), 
				                    Mathf.RoundToInt(maxGrannyDef.BurstCooldown), 
				                    Mathf.RoundToInt(nextGrannyDef.BurstCooldown), 
				                    Mathf.RoundToInt(firstGrannyDef.BurstCooldown),
				                    "ui_icon_weapon_reload",
				                    false,
				                    124);
			}
		}
		
		if (mIsDisplayingInfoScreen)
		{
			if (mCurrBuildingDef.IsStockable)
			{
				// The info screen shows current against max rearm cost; the upgrade screen below
				// also passes the next level's cost.
				PopulatePropertyBar(childList,
				                    LocalizationUtil.LocPrint("TXT_POPUP_TRAP_UPGRADE_REARM_COST"), 
				                    mCurrBuildingDef.LoadCost.PrimaryResourceCount, 
				                    -1,
				                    mMaxBuildingDef.LoadCost.PrimaryResourceCount,
				                    "ui_icon_rearm_cost",
				                    false,
				                    100);
			}
		}
		else if (mNextBuildingDef.IsStockable)
		{
			// Show the next stats for the upgrade screen
			PopulatePropertyBar(childList, 
			                    LocalizationUtil.LocPrint("TXT_POPUP_TRAP_UPGRADE_REARM_COST"), 
			                    mCurrBuildingDef.LoadCost.PrimaryResourceCount, 
			                    mNextBuildingDef.LoadCost.PrimaryResourceCount, 
			                    mMaxBuildingDef.LoadCost.PrimaryResourceCount,
			                    "ui_icon_rearm_cost",
			                    false,
			                    100);
			
		}
		
		// Always add the secondary info container
		childList.Add(SecondaryInfoContainer.transform);
		// Reparented and scaled every time, even when the container is inactive.
		SecondaryInfoContainer.transform.parent = PropertyGrid.transform;
		SecondaryInfoContainer.transform.localScale = Vector3.one;

		// because we aren't showing the info screen unlock info, add the description label to the list to make it show properly
		if (mIsDisplayingInfoScreen)
		{
			// Appended after the container so the description sits last in the grid.
			childList.Add(DescriptionLabel.transform);
			DescriptionLabel.transform.parent = PropertyGrid.transform;
			DescriptionLabel.transform.localScale = Vector3.one;
		}
		
		PropertyGrid.Reposition();
	}
}
