/*
 * Drives the upgrade and info popup for army buildings on top of UiUpgradeBuildingBase. Show picks
 * the widgets by mode and type: the info screen of a Camp gets the army-camp portrait, the reserve
 * army list and troop-removal controls, and the upgrade screen of a Graveyard gets a scrolling
 * strip of units unlocked at the next level. Update polls the world's attacker reserves every
 * frame and redraws the pooled portraits only when something changed. Removals are staged in
 * mUnitsToRemove one unit at a time and are applied only when the confirmation popup's OK is
 * pressed. Hide throws away staged removals and destroys the unlock items.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class UiUpgradeRaidBuilding : UiUpgradeBuildingBase 
{
	/// <summary>
	/// Unlock item i is placed at x = 120 + i * 230, so the third item (i = 2) sits at x = 580.
	/// </summary>
	private const float UNLOCK_ITEM_WIDTH = 220.0f;
	private const float UNLOCK_ITEM_GAP = 10.0f;
	private const float UNLOCK_ITEM_WIDTH_WITH_GAP = UNLOCK_ITEM_WIDTH + UNLOCK_ITEM_GAP;
	private const float UNLOCK_ITEM_LEFT_OFFSET = 120.0f;
	/// <summary>
	/// Joined with a unit definition's UiAssetId to form the sprite name looked up for each unlock
	/// item.
	/// </summary>
	private const string UNIT_ASSET_ID_PREFIX = "ui_unit_portrait_small_";
	
	public UiBuildingPortrait BuildingPortraitArmyCamp;
	
	public UILabel UnlockInfoTitleLabel;
	public UIScrollView ScrollView;
	public UIScrollView ArmyListScrollView;
	public UIPanel ScrollViewPanel;
	public UIWidget ScrollViewWidget;
	public UIWidget RemoveTroopsButtonsContainer;
	
	public UILabel AllTroopsLabel;
	public UI2DSprite WoodPanel;
	public UILabel ArmyDescriptionLabel;
	public GameObject UnlockInfoContainer;
	public GameObject UnlockItemPrefab;
	/// <summary>
	/// Fixed pool that UpdateArmyList fills in order; unit types beyond the pool's length get no
	/// portrait.
	/// </summary>
	public UiArmyStoragePortrait[] ArmyStoragePortraitPool;
	
	/// <summary>
	/// Set in Show and read by Update and the removal handlers, so Show must have run before any of
	/// them.
	/// </summary>
	private World mWorld;
	private List<GameObject> mUnlockItemCache;
	/// <summary>
	/// Units picked for removal but not yet applied; replaced on every Show and emptied on cancel
	/// or confirm.
	/// </summary>
	private ArmyManifest mUnitsToRemove;
	/// <summary>
	/// Forces UpdateArmyList to redraw when staged removals change but the reserve total does not.
	/// </summary>
	private bool mUnitsToRemoveChanged;
	/// <summary>
	/// Starts at -1 so the first UpdateArmyList check differs from any non-negative total and
	/// redraws.
	/// </summary>
	private int mPreviousTotalArmySize = -1;
	
	/// <summary>
	/// Resets removal state on every opening, then toggles widgets by info or upgrade mode and by
	/// building type.
	/// </summary>
	public override void Show(BuildingBase building, bool isDisplayingInfoScreen)
	{
		base.Show(building, isDisplayingInfoScreen);
		
		// The removal buttons stay hidden until the first remove press.
		RemoveTroopsButtonsContainer.gameObject.SetActive(false);
		
		mWorld = World.GetInstance();
		
		mUnitsToRemove = new ArmyManifest();
		
		if (mIsDisplayingInfoScreen)
		{
			UnlockInfoContainer.SetActive(false);
			
			if (mCurrBuildingDef.IsOfType(EntityType.Camp))
			{
				// Called before Update draws the army list from the reserves.
				mWorld.AttackerReserves.ClearEmptyUnitTypes();
				
				BuildingPortrait.gameObject.SetActive(false);
				BuildingPortraitArmyCamp.Initialize(mCurrBuildingDef, true);
				BuildingPortraitArmyCamp.gameObject.SetActive(true);
				
				DescriptionLabel.gameObject.SetActive(false);
				ArmyDescriptionLabel.text = LocalizationUtil.LocPrint(mCurrBuildingDef.LocDesc);
				ArmyDescriptionLabel.gameObject.SetActive(true);
				ArmyListScrollView.gameObject.SetActive(true);
				WoodPanel.gameObject.SetActive(true);
				AllTroopsLabel.gameObject.SetActive(true);
			}
			else
			{
				BuildingPortraitArmyCamp.gameObject.SetActive(false);
				BuildingPortrait.gameObject.SetActive(true);
				
				DescriptionLabel.gameObject.SetActive(true);
				ArmyDescriptionLabel.gameObject.SetActive(false);
				ArmyListScrollView.gameObject.SetActive(false);
				WoodPanel.gameObject.SetActive(false);
				AllTroopsLabel.gameObject.SetActive(false);
			}
		}
		else
		{
			// Only a Graveyard shows the unlock strip on the upgrade screen; all other types hide
			// it.
			if (mCurrBuildingDef.IsOfType(EntityType.Graveyard))
			{
				PopulateUnlockItems();
				// Reset after the items are built so the view starts at the new content.
				ScrollView.ResetPosition();
				UnlockInfoTitleLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_UNLOCK_INFO_TITLE", mNextBuildingDef.Level.ToString());
				
				UnlockInfoContainer.SetActive(true);
			}
			else
			{
				UnlockInfoContainer.SetActive(false);
			}
			
			BuildingPortraitArmyCamp.gameObject.SetActive(false);
			ArmyListScrollView.gameObject.SetActive(false);
			AllTroopsLabel.gameObject.SetActive(false);
			WoodPanel.gameObject.SetActive(false);
			ArmyDescriptionLabel.gameObject.SetActive(false);
		}

		// Runs after the widget toggles; the grid is repositioned once the popup is active.
		PopulateUpgradeInfo();

		gameObject.SetActive(true);
		PropertyGrid.Reposition();
	}
	
	/// <summary>
	/// Staged removals are cancelled so a reopened Camp starts clean. Unlock items are destroyed
	/// only while their container is active, and only PopulateUnlockItems' path activates it, so
	/// the cache list exists whenever this loop runs.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		
		if(mIsDisplayingInfoScreen && mCurrBuildingDef.IsOfType(EntityType.Camp) == true)
		{
			OnRemovalCancelButtonPressed();
		}
		
		if (UnlockInfoContainer.activeSelf == true)
		{
			CleanUpUnlockItems();
		}
	}
	
	
	/// <summary>
	/// On the info screen a Graveyard or Camp gets a current/max capacity bar, with -1 in the
	/// next-value slot. On the upgrade screen it shows current, next and max unit capacity from the
	/// three definitions.
	/// </summary>
	protected override void PopulateUpgradeInfo()
	{
		base.PopulateUpgradeInfo();
		
		List<Transform> childList = PropertyGrid.GetChildList();
		
		if (mIsDisplayingInfoScreen)
		{
			UnlockInfoContainer.SetActive(false);
			
			if(mCurrBuildingDef.IsOfType(EntityType.Graveyard) || mCurrBuildingDef.IsOfType(EntityType.Camp))
			{
				int currCapacity;
				int maxCapacity;
				
				if(mCurrBuildingDef.IsOfType(EntityType.Graveyard))
				{
					// A Graveyard's building must be a Barracks instance, or this cast throws.
					currCapacity = ((Barracks)mBuilding).GetCurrentCapacity();
					maxCapacity = mCurrBuildingDef.UnitCapacity;
				}else
				{
					// A Camp's figure covers the whole world: housing used by all reserves against
					// housing summed over every building.
					World world = World.GetInstance();
					currCapacity = world.CalculateAttackerReservesHousingSpace();
					maxCapacity = world.BuildingList.GetTotalHousingSpace();
				}

				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"), 
				                    currCapacity, 
				                    -1, 
				                    maxCapacity,
				                    "ui_icon_raid_unit_capacity",
				                    true,
				                    124);
			}

			// The description joins the grid after the bars. Its scale is reset because Unity
			// keeps world scale when a parent changes, which alters localScale.
			childList.Add(DescriptionLabel.transform);
			DescriptionLabel.transform.parent = PropertyGrid.transform;
			DescriptionLabel.transform.localScale = Vector3.one;
		}
		else
		{
			if(mNextBuildingDef.IsOfType(EntityType.Graveyard) || mNextBuildingDef.IsOfType(EntityType.Camp))
			{
				PopulatePropertyBar(childList, 
				                    LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_CAPACITY"), 
				                    mCurrBuildingDef.UnitCapacity, 
				                    mNextBuildingDef.UnitCapacity, 
				                    mMaxBuildingDef.UnitCapacity,
				                    "ui_icon_raid_unit_capacity",
				                    false,
				                    124);
			}
		}
		
		PropertyGrid.Reposition();
	}
	
	/// <summary>
	/// Unlock items are shown and hidden together with the base portraits, but only while the strip
	/// is in use.
	/// </summary>
	public override void ShowPortraits()
	{
		base.ShowPortraits();

		if (UnlockInfoContainer.activeSelf == true)
		{
			foreach (GameObject unlockItem in mUnlockItemCache)
			{
				unlockItem.gameObject.SetActive(true);
			}
		}
	}
	
	public override void HidePortraits()
	{
		base.HidePortraits();
		
		if (UnlockInfoContainer.activeSelf == true)
		{
			foreach (GameObject unlockItem in mUnlockItemCache)
			{
				unlockItem.gameObject.SetActive(false);
			}
		}
	}
	
	
	/// <summary>
	/// Items are appended to the cache, so earlier items must already be destroyed by Hide. The
	/// widget and its collider are then sized to the strip.
	/// </summary>
	private void PopulateUnlockItems()
	{
		if (mUnlockItemCache == null)
		{
			mUnlockItemCache = new List<GameObject>();
		}
		
		int loopCount = 0;
		foreach (UnitDefinition unitDef in GetAllUnlockedUnitDefinitions())
		{
			// Each copy is parented under the scroll widget and given scale one before it is
			// placed along the row.
			GameObject unlockItem = (GameObject)Instantiate(UnlockItemPrefab, Vector3.zero, Quaternion.identity);
			unlockItem.transform.parent = ScrollViewWidget.transform;
			unlockItem.transform.localScale = Vector3.one;
			unlockItem.transform.localPosition = new Vector3(UNLOCK_ITEM_LEFT_OFFSET + loopCount * UNLOCK_ITEM_WIDTH_WITH_GAP, 0);
			
			mUnlockItemCache.Add(unlockItem);
			
			unlockItem.SetActive(true);
			
			Sprite sprite = UISpriteManager.Instance.FindSprite(UNIT_ASSET_ID_PREFIX + unitDef.UiAssetId);
			UI2DSprite uiSprite = unlockItem.GetComponent<UI2DSprite>();
			// Aspect from the sprite rect keeps proportions at the fixed height of 180; a 120x180
			// rect gives 0.667.
			uiSprite.aspectRatio = sprite.rect.width / sprite.rect.height;
			uiSprite.height = 180;
			uiSprite.sprite2D = sprite;
			
			++loopCount;
		}
		
		// Set the size of the scroll view widget
		int totalWidth = (int)(loopCount * UNLOCK_ITEM_WIDTH + (loopCount - 1) * UNLOCK_ITEM_GAP + UNLOCK_ITEM_LEFT_OFFSET);
		// With 3 items the width is 3*220 + 2*10 + 120 = 800 and the collider center is 400, so it
		// spans 0 to 800. With no items it is 0 - 10 + 120 = 110.
		BoxCollider scrollItemCollider = ScrollViewWidget.GetComponent<BoxCollider>();
		scrollItemCollider.size = new Vector3(totalWidth, scrollItemCollider.size.y);
		scrollItemCollider.center = new Vector3(totalWidth/2, scrollItemCollider.center.y);
		ScrollViewWidget.width = totalWidth;
	}
	
	private void CleanUpUnlockItems()
	{
		foreach (GameObject unlockItem in mUnlockItemCache)
		{
			Destroy(unlockItem);
		}
		
		mUnlockItemCache.Clear();
	}
	
	/// <summary>
	/// A unit counts as unlocked when its level-1 definition has a LaboratoryLevel equal to this
	/// building's next level and is user-buildable.
	/// </summary>
	private List<UnitDefinition> GetAllUnlockedUnitDefinitions()
	{
		List<UnitDefinition> unitList = new List<UnitDefinition>();
		
		// Find all the units unlocked upon the building's upgrade.
		foreach (UnitTemplate unitTemplate in UnitTemplateModel.Instance().Templates.Values)
		{
			// Uses the level 1 definition of each unit
			UnitDefinition def = unitTemplate.FindDefinitionByLevel(1);
			
			if (def.LaboratoryLevel == mNextBuildingDef.Level && def.UserBuildable)
			{
				unitList.Add(def);
			}
		}
		
		return unitList;
	}
	
	/// <summary>
	/// Runs every frame while the component is enabled.
	/// </summary>
	public void Update()
	{
		UpdateArmyList();
	}
	
	/// <summary>
	/// Walks the sorted reserve list and gives each pooled portrait the next type with units left
	/// after staged removals. With A:3, B:2, C:1 and B:2 staged, portrait 0 gets A, portrait 1
	/// skips B and gets C, and portrait 2 is hidden.
	/// </summary>
	private void UpdateArmyList()
	{
		int attackerReservesCount = mWorld.AttackerReserves.TotalUnitCount;
		
		if(attackerReservesCount != mPreviousTotalArmySize || mUnitsToRemoveChanged == true)
		{
			List<UnitCount> sortedUnitCountList = mWorld.AttackerReserves.GetUnitCountListSortedByType(true);
			
			int listIndex = 0;
			
			foreach(UiArmyStoragePortrait armyStoragePortrait in ArmyStoragePortraitPool)
			{
				UnitCount unitCount = null;
				
				int totalUnitsRemaining = 0;
				
				// Skips types whose remaining count is zero or less, so fully staged types leave
				// no gap in the pool.
				while(listIndex < sortedUnitCountList.Count && totalUnitsRemaining <= 0)
				{
					unitCount = sortedUnitCountList[listIndex];
					
					totalUnitsRemaining = unitCount.Count - mUnitsToRemove.GetTotalUnitsByName(unitCount.UnitType);
					
					++listIndex;
				}
				
				if(totalUnitsRemaining > 0 && unitCount != null)
				{	
					if(armyStoragePortrait.gameObject.activeSelf == false)
					{
						armyStoragePortrait.gameObject.SetActive(true);
					}
					
					// Gets the staged count so the portrait can show it next to the reserve count.
					armyStoragePortrait.Initialize(unitCount, this, mUnitsToRemove.GetTotalUnitsByName(unitCount.UnitType));
				}
				else
				{
					if(armyStoragePortrait.gameObject.activeSelf == true)
					{
						armyStoragePortrait.gameObject.SetActive(false);
					}
				}
			}
			
			// Both markers are updated only after a redraw, so later frames skip the work until
			// one changes.
			mPreviousTotalArmySize = attackerReservesCount;
			mUnitsToRemoveChanged = false;
		}
	}
	
	/// <summary>
	/// Stages one unit, never more than the reserves hold. The level comes from the reserve entry,
	/// defaulting to 1 when none is found. The removal buttons replace the description even when
	/// nothing was added.
	/// </summary>
	public void OnArmyGroupRemoveButtonPressed(string unitTypeName)
	{
		int unitLevel = 1;
		UnitCount unitCount = mWorld.AttackerReserves.GetCountForUnit(unitTypeName);
		
		if(unitCount != null)
		{
			unitLevel = unitCount.Level;
		}
		
		if(mUnitsToRemove != null && mUnitsToRemove.GetTotalUnitsByName(unitTypeName) < mWorld.AttackerReserves.GetTotalUnitsByName(unitTypeName))
		{
			mUnitsToRemove.AddUnits(unitTypeName, 1, unitLevel);
			
			mUnitsToRemoveChanged = true;
		}
		
		ArmyDescriptionLabel.gameObject.SetActive(false);
		RemoveTroopsButtonsContainer.gameObject.SetActive(true);
	}
	
	public void OnRemovalConfirmationButtonPressed()
	{
		// Hidden while the popup is up; both popup callbacks show it again.
		BuildingPortraitArmyCamp.gameObject.SetActive(false);
		
		mNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_CONFIRM_REMOVE_TROOP_TITLE"), LocalizationUtil.LocPrint("TXT_POPUP_CONFIRM_REMOVE_TROOP_MESSAGE"), false, true,
		                            new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_CANCEL"), OnPopupCancelButtonPressed),
		                            new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), OnPopupConfirmButtonPressed));
	}
	
	/// <summary>
	/// Marks the list dirty so portraits hidden by staged removals come back on the next Update.
	/// </summary>
	public void OnRemovalCancelButtonPressed()
	{
		mUnitsToRemove.Clear();
		mUnitsToRemoveChanged = true;
		
		RemoveTroopsButtonsContainer.gameObject.SetActive(false);
		ArmyDescriptionLabel.gameObject.SetActive(true);
	}
	
	private void OnPopupCancelButtonPressed(int index)
	{
		OnRemovalCancelButtonPressed();
		BuildingPortraitArmyCamp.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Units are removed from the reserves first. The transaction is built from the manifest before
	/// it is cleared, and the property bars are rebuilt so the capacity bar reflects the new
	/// reserve housing.
	/// </summary>
	private void OnPopupConfirmButtonPressed(int index)
	{
		if(mUnitsToRemove != null)
		{
			mWorld.AttackerReserves.RemoveFromArmy(mUnitsToRemove);
			mWorld.AttackerReserves.ClearEmptyUnitTypes();
			
			// create and enqueue the unit discarded transaction
			UnitDiscardedTransaction unitDiscardedTransaction = new UnitDiscardedTransaction(mUnitsToRemove, mWorld.AttackerReserves);
			mWorld.ServerSync.EnqueueTransaction(unitDiscardedTransaction);
			
			mUnitsToRemove.Clear();
			
			CleanUpPropertyBars();
			PopulateUpgradeInfo();
		}
		
		RemoveTroopsButtonsContainer.gameObject.SetActive(false);
		ArmyDescriptionLabel.gameObject.SetActive(true);
		BuildingPortraitArmyCamp.gameObject.SetActive(true);
	}
}
