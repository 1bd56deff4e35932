/*
 * Base popup for a building's info or upgrade screen. Show picks the mode: the info screen shows
 * the current level's name, portrait and description, while the upgrade screen shows the next
 * level, build time, bunker requirement, cost and both buttons' states. Affordability, population
 * and top-up cost are cached during Show and read later by the button handlers, so Show must run
 * first. Every upgrade path goes through TryToUpgradeBuilding, which ends by hiding the screen,
 * and Hide destroys the instantiated property bars.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;
using eResource = ResourceType;

public class UiUpgradeBuildingBase : UiScreenBase
{
	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	public UILabel BuildingLevelLabel;
	public UILabel UpgradeTimeLabel;
	public UILabel TownHallLevelReqLabel;
	public UILabel ResourceReqLabel;
	public UILabel DiscountLabel;
	public UILabel UpgradeLabel;
	public UI2DSprite ResourceReqIcon;
	public UIButton UpgradeButton;
	public UIButton DiscountButton;
	public UiBuildingPortrait BuildingPortrait;
	public GameObject UpgradeTimeInfoContainer;
	public GameObject ReqInfoContainer;
	public UIGrid PropertyGrid;
	public GameObject PropertyBarPrefab;

	/// <summary>
	/// Read from UiUtil once, when this class is first initialised.
	/// </summary>
	protected static readonly Color COLOUR_TEXT_SUFFICIENT_RESOURCE = UiUtil.Instance().ColorTextStandard;
	protected static readonly Color COLOUR_TEXT_INSUFFICIENT_RESOURCE = UiUtil.Instance().ColorTextAlert;
	protected static readonly Color COLOUR_TEXT_AVAILABLE = UiUtil.Instance().ColorTextStandard;
	protected static readonly Color COLOUR_TEXT_OUTLINE_AVAILABLE = UiUtil.Instance().ColorTextOutlineStandard;
	protected static readonly Color COLOUR_TEXT_UNAVAILABLE = UiUtil.Instance().ColorTextDisabled;
	protected static readonly Color COLOUR_TEXT_OUTLINE_UNAVAILABLE = UiUtil.Instance().ColorTextOutlineDisabled;

	/// <summary>
	/// Every bar created by PopulatePropertyBar, kept so CleanUpPropertyBars can destroy them on
	/// Hide.
	/// </summary>
	protected List<GameObject> mPropertyBarList;
    protected BuildingBase mBuilding;
	protected bool mIsDisplayingInfoScreen;
	protected ResourceCount mUpgradeCost;
	protected bool mHasMinPop;
	protected ResourceManager mResourceManager;
	protected UiNavigator mNavigator;
	protected BuildingDefinition mCurrBuildingDef;
	protected BuildingDefinition mNextBuildingDef;
	protected BuildingDefinition mMaxBuildingDef;
	/// <summary>
	/// Premium currency covering the resource shortfall; set only in Show when the full cost can't
	/// be paid.
	/// </summary>
	protected int mSupplementedPremiumCurrencyCost;
    
	private bool mCanAffordUpgrade;
	private bool mCanAffordDiscountedUpgrade;
	/// <summary>
	/// Set only by PurchaseDiscountedUpgrade and reset by each Show. TryToUpgradeBuilding reads it
	/// to apply the discount percentage and records it on the building's state.
	/// </summary>
	private bool mRequestedDiscount = false;


	/// <summary>
	/// Initialize runs first so the resource manager and navigator exist before the cost checks use
	/// them.
	/// </summary>
	public virtual void Show(BuildingBase building, bool isDisplayingInfoScreen)
	{
		Initialize();
		mRequestedDiscount = false;

        mBuilding = building;
		mCurrBuildingDef = building.EntityDefinition as BuildingDefinition;
		mNextBuildingDef = building.GetUpgradeDefinition();
		mMaxBuildingDef = building.GetMaxLevelDefinition();
		mIsDisplayingInfoScreen = isDisplayingInfoScreen;

		// Check for info screen or upgrade screen
		if(mIsDisplayingInfoScreen)
		{
			string locBuildingName = LocalizationUtil.LocPrint(mCurrBuildingDef.LocName);

			// Titles for walls and TerrainBlockers that do not have levels
			if(!mBuilding.GetUpgradeable() && mBuilding.Level == 1 || mCurrBuildingDef.PremiumCurrencyBuildCost > 0)
			{
				TitleLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_INFO_TITLE", locBuildingName);
			}
			else
			{
				TitleLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_INFO_BUILDING_LVL", locBuildingName, mCurrBuildingDef.Level.ToString());
			}

			BuildingLevelLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_INFO_BUILDING_LVL", locBuildingName, mCurrBuildingDef.Level.ToString());
			BuildingPortrait.Initialize(mCurrBuildingDef);
			BuildingPortrait.gameObject.SetActive(true);
			DescriptionLabel.text = LocalizationUtil.LocPrint(mCurrBuildingDef.LocDesc);
			DescriptionLabel.gameObject.SetActive(true);
			UpgradeTimeInfoContainer.SetActive(false);
			if(ReqInfoContainer != null)
			{
				ReqInfoContainer.SetActive(false);
			}
			UpgradeButton.gameObject.SetActive(false);
			DiscountButton.gameObject.SetActive(false);
		}
		else
		{
			mUpgradeCost = mBuilding.GetUpgradeResourceCount();
			mCanAffordUpgrade = mResourceManager.CanSpendResources(mUpgradeCost);
			// Affordability is checked both without and with the tuned discount percentage, so the
			// discount button can be offered when only the discounted cost fits.
			mCanAffordDiscountedUpgrade = mResourceManager.CanSpendResources(mUpgradeCost, TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage"));
			// This branch reads the next-level definition without a check, so the upgrade screen
			// needs a building that has a next level.
			mHasMinPop = World.GetInstance().Population.TotalPopulation >= mNextBuildingDef.MinPopulation;
			
			if(!mCanAffordUpgrade)
			{
				ResourceCount resourceDeficit = mResourceManager.GetResourceDeficit(mUpgradeCost);
				mSupplementedPremiumCurrencyCost = mResourceManager.CalculateEquivalentPremiumCurrencyForResources(resourceDeficit);
			}

			string locNextBuildingName = LocalizationUtil.LocPrint(mNextBuildingDef.LocName);

			TitleLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_TITLE", locNextBuildingName, mNextBuildingDef.Level.ToString());
			BuildingLevelLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_INFO_BUILDING_LVL", locNextBuildingName, mNextBuildingDef.Level.ToString());
			BuildingPortrait.Initialize(mNextBuildingDef);
			BuildingPortrait.gameObject.SetActive(true);
			DescriptionLabel.gameObject.SetActive(false);
			// A building whose stack base is the bunker itself shows a zero upgrade time.
			if (ReferenceEquals(building.StackBase, World.Instance.Bunker))
			{
				UpgradeTimeLabel.text = LocalizationUtil.TimeToString(0);
			}
			else
			{
				UpgradeTimeLabel.text = LocalizationUtil.TimeToString(mNextBuildingDef.BuildTime);
			}
			UpgradeTimeInfoContainer.SetActive(true);
			if(ReqInfoContainer != null && TownHallLevelReqLabel != null)
			{
				// The requirement row is shown only when the next level needs a higher bunker
				// level than the current one.
				if(mNextBuildingDef.MinBunkerLevel > World.Instance.Bunker.Level)
				{
					TownHallLevelReqLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_TOWNHALL_REQ", mNextBuildingDef.MinBunkerLevel.ToString());
					ReqInfoContainer.gameObject.SetActive(true);
				}
				else
				{
					ReqInfoContainer.gameObject.SetActive(false);
				}
			}

			ResourceReqLabel.text = mUpgradeCost.PrimaryResourceCount.ToString();
            // The ammo icon is used for an Ammo primary resource and the steel icon for anything
            // else.
            ResourceReqIcon.sprite2D = UISpriteManager.Instance.FindSprite(mUpgradeCost.PrimaryResource == eResource.Ammo ? "ui_icon_ammo" : "ui_icon_steel");

			// The cost turns red when either resources or population fall short, even though the
			// upgrade button below ignores cost.
			if(mCanAffordUpgrade && mHasMinPop)
			{
				ResourceReqLabel.color = COLOUR_TEXT_SUFFICIENT_RESOURCE;
			}
			else
			{
				ResourceReqLabel.color = COLOUR_TEXT_INSUFFICIENT_RESOURCE;
			}

			string discountString = LocalizationUtil.LocalizeNumber(TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage"));
			DiscountLabel.text = LocalizationUtil.LocPrint("TXT_BTN_DISCOUNT", discountString);
			// Three states: enabled when the discounted cost fits and requirements are met; normal
			// colours but disabled when only requirements fail; greyed and disabled when the
			// discounted cost doesn't fit.
			if(mCanAffordDiscountedUpgrade && HasMetAllRequirements())
			{
				DiscountButton.isEnabled = true;
				DiscountLabel.color = COLOUR_TEXT_AVAILABLE;
				DiscountLabel.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
			}
			else if (mCanAffordDiscountedUpgrade && !HasMetAllRequirements())
			{
				DiscountButton.isEnabled = false;
				DiscountLabel.color = COLOUR_TEXT_AVAILABLE;
				DiscountLabel.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;

			}
			else
			{
				DiscountButton.isEnabled = false;
				DiscountLabel.color = COLOUR_TEXT_UNAVAILABLE;
				DiscountLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
			}
			DiscountButton.gameObject.SetActive(true);

			// The upgrade button depends only on population and bunker level; a cost shortfall is
			// handled when pressed by offering a premium top-up.
			if(HasMetAllRequirements())
			{
				UpgradeButton.isEnabled = true;
				UpgradeLabel.color = COLOUR_TEXT_AVAILABLE;
				UpgradeLabel.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
			}
			else
			{
				UpgradeButton.isEnabled = false;
				UpgradeLabel.color = COLOUR_TEXT_UNAVAILABLE;
				UpgradeLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
			}
			UpgradeButton.gameObject.SetActive(true);
		}

		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIWindowShow);
	}

	public virtual void Hide()
	{
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIWindowHide);
		gameObject.SetActive(false);
		CleanUpPropertyBars();
		DispatchEscapePressed();
	}

	public void OnCloseButtonPressed()
	{
		Hide();
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}

	public virtual void ShowPortraits()
	{
		BuildingPortrait.gameObject.SetActive(true);
	}

	public virtual void HidePortraits()
	{
		BuildingPortrait.gameObject.SetActive(false);
	}

	/// <summary>
	/// Uses mCanAffordUpgrade from the last Show. On a shortfall it opens a confirmation for
	/// mSupplementedPremiumCurrencyCost whose confirm delegate calls PurchasePCSupplementedUpgrade
	/// by name; otherwise it tries the upgrade at once.
	/// </summary>
	public void OnUpgradeButtonPressed()
	{
		if (!mCanAffordUpgrade)
		{
			mUiNavigator.ShowConfirmationPopupSpendPremiumCurrency(
				LocalizationUtil.LocPrint("TXT_POPUP_SUPPLEMENT_RESOURCE_WITH_PC_TITLE"),
				LocalizationUtil.LocPrint("TXT_POPUP_SUPPLEMENT_RESOURCE_WITH_PC_MSG"),
				mSupplementedPremiumCurrencyCost,
				new EventDelegate(this, "PurchasePCSupplementedUpgrade"));
		}
		else
		{
			TryToUpgradeBuilding();
		}

		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}

	public override void HandleEscapePressed()
	{
		OnCloseButtonPressed();
	}

	/// <summary>
	/// A non-upgradeable building only closes the screen. Otherwise the checks run in order: if
	/// every builder is busy and at least one exists, the hurry popup opens; if the cost is
	/// payable, the upgrade is requested; anything else opens the insufficient-premium-currency
	/// popup.
	/// </summary>
	protected virtual bool TryToUpgradeBuilding()
	{
		if (!mBuilding.GetUpgradeable())
		{
			Hide();
			return false;
		}
		bool success = false;
        
        int percentageDiscount = 0;
        // The discount percentage stays 0 unless PurchaseDiscountedUpgrade set mRequestedDiscount.
        if (mRequestedDiscount)
        {
            percentageDiscount = TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage");
        }

        if (World.GetInstance().BuildingList.GetAvailableBuilders() == 0 && World.GetInstance().BuildingList.GetTotalNumBuilders() > 0)
		{
			mNavigator.ShowPopupBuildersBusy(new EventDelegate(this, "HurryConstructionCallback"));
			success = false;
		}
		else if (mResourceManager.CanSpendResources(mUpgradeCost, percentageDiscount, true))
		{
			// A scavenger camp has its resources collected before its upgrade is requested.
			if (mBuilding.IsOfType(EntityType.Factory) && mBuilding is ScavengerCamp)
			{
				ScavengerCamp sc = mBuilding as ScavengerCamp;
				sc.CollectResources(false);
			}
			mBuilding.EntityState.ConstructionDiscountApplied = mRequestedDiscount;
			success = mBuilding.RequestUpgrade();
		}
		else
		{
			mNavigator.ShowPopupInsufficientPremiumCurrency();
			success = false;
		}

		// Hide runs on every branch, including right after a popup is opened, so that popup stays
		// up while this screen closes.
		Hide();
        return true;
	}

	public void PurchasePCSupplementedUpgrade()
	{
		TryToUpgradeBuilding();
	}
    
	public void OnDiscountUpgradeButtonPressed()
	{
		// Does nothing, not even the click sound, when the discounted cost wasn't affordable at
		// the last Show.
		if(mCanAffordDiscountedUpgrade)
		{
			int discountPCCost = TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount");
		// Compared with the tuned premium price of the discount. The portraits are hidden while
		// the confirmation shows, and ShowPortraits is passed as its second delegate so the popup
		// can bring them back.
		if(World.GetInstance().ResourceManager.PremiumCurrencyBalance >= discountPCCost)
		{
			HidePortraits();
			mNavigator.ShowConfirmationPopupSpendPremiumCurrency(
					LocalizationUtil.LocPrint("TXT_POPUP_PURCHASE_DISCOUNTED_UPGRADE_TITLE"),
					LocalizationUtil.LocPrint("TXT_POPUP_PURCHASE_DISCOUNTED_UPGRADE_MSG"),
					TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount"),
					new EventDelegate(this, "PurchaseDiscountedUpgrade"),
					new EventDelegate(this, "ShowPortraits"));
			}
			else
			{
				Hide();
				mNavigator.ShowPopupInsufficientPremiumCurrency();
			}
			
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		}
	}

	/// <summary>
	/// Runs from the builders-busy popup and acts only if every builder is still busy when the
	/// delegate fires.
	/// </summary>
	public void HurryConstructionCallback()
	{
        if (World.GetInstance().BuildingList.GetAvailableBuilders() == 0 && World.GetInstance().BuildingList.GetTotalNumBuilders() > 0)
		{
			List<BuildingBase> builderList = World.GetInstance().BuildingList.FindAllBuilders();

			// purchase fastest useful builder
			int buildingHurryCost = builderList[0].EntityState.TargetEntity.GetHurryCost();
			BuildingBase bestBuilder = builderList[0];
			foreach (BuildingBase builder in builderList)
			{
				int thisBuilderHurryCost = builder.EntityState.TargetEntity.GetHurryCost();
				if (thisBuilderHurryCost < buildingHurryCost)
				{
					buildingHurryCost = thisBuilderHurryCost;
					bestBuilder = builder;
				}
			}
			BuildingBase targetBuilding = bestBuilder.EntityState.TargetEntity as BuildingBase;
            // On success the currency is deducted locally, construction is finished and, for a
            // non-zero cost, a telemetry event is sent. The hurry is then queued for server sync
            // before the upgrade is retried with a builder now free.
            if (mResourceManager.PremiumCurrencyBalance >= buildingHurryCost)
			{
				int hurryCost = targetBuilding.GetHurryCost();
				World.GetInstance().ResourceManager.PremiumCurrencyBalance -= hurryCost;
				targetBuilding.FinishConstruction(false);
				if (hurryCost > 0)
				{
					Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(hurryCost, "HurryBuilding-" + targetBuilding.EntityDefinition.Name));
				}
				Transaction t = TransactionFactory.CreateBuildingHurryTransaction(targetBuilding.ID, hurryCost);
				World.GetInstance().ServerSync.EnqueueTransaction(t);

				TryToUpgradeBuilding();
            }
            else
            {
                mNavigator.ShowPopupInsufficientPremiumCurrency();
            }
		}
	}

	public void PurchaseDiscountedUpgrade()
	{
		// The discount flag is set before TryToUpgradeBuilding so it applies
		// the discount percentage.
		mRequestedDiscount = true;
		TryToUpgradeBuilding();
	}

	/// <summary>
	/// Covers only population and bunker level; resource cost is not part of it.
	/// </summary>
	protected virtual bool HasMetAllRequirements()
	{
		bool hasMetAllRequirements = true;
		if(!mHasMinPop || mNextBuildingDef.MinBunkerLevel > World.Instance.Bunker.Level)
		{
			hasMetAllRequirements = false;
		}
		return hasMetAllRequirements;
	}

	/// <summary>
	/// Stats come from the stack base when the building sits on one. The info screen shows one
	/// health capacity bar. The upgrade screen shifts the upgrade and max values by the max-health
	/// gain: health 400 with max 500 now, 650 next and 1000 at max level gives 550 and 900.
	/// </summary>
	protected virtual void PopulateUpgradeInfo()
	{
		if(mPropertyBarList == null)
		{
			mPropertyBarList = new List<GameObject>();
		}
		
		List<Transform> gridList = PropertyGrid.GetChildList();

		BuildingBase entityForStats;
		if (mBuilding.StackBase != null)
		{
			entityForStats = mBuilding.StackBase;
		}
		else
		{
			entityForStats = mBuilding;
		}

		if (mIsDisplayingInfoScreen)
		{
			PopulatePropertyBar(gridList,
				LocalizationUtil.LocPrint("TXT_STAT_HP_ABBREVIATED"),
				Mathf.RoundToInt(entityForStats.EntityState.CurrentHealth),
				-1,
				Mathf.RoundToInt(entityForStats.EntityState.TotalMaxHealth),
				"ui_icon_shield", true);
		}
		else
		{
			PopulatePropertyBar(gridList,
				LocalizationUtil.LocPrint("TXT_STAT_HP_ABBREVIATED"),
				Mathf.RoundToInt(entityForStats.EntityState.CurrentHealth),
				Mathf.RoundToInt(entityForStats.EntityState.CurrentHealth + mNextBuildingDef.MaxHealth - mCurrBuildingDef.MaxHealth),
				Mathf.RoundToInt(entityForStats.EntityState.CurrentHealth + mMaxBuildingDef.MaxHealth - mCurrBuildingDef.MaxHealth),
				"ui_icon_shield");
		}

		PropertyGrid.Reposition();
	}

	/// <summary>
	/// upgradeValue is ignored when shouldShowAsCapacity is true.
	/// </summary>
	protected virtual UiPropertyBar PopulatePropertyBar(List<Transform> gridList,
		string name,
		int currentValue,
		int upgradeValue,
		int maxValue,
		string iconAssetId,
		bool shouldShowAsCapacity = false,
		int iconHeight = UiPropertyBar.DEFAULT_ICON_HEIGHT)
	{
		GameObject propertyBarObject = (GameObject)Instantiate(PropertyBarPrefab, Vector3.zero, Quaternion.identity);
		UiPropertyBar propertyBarScript = propertyBarObject.GetComponent<UiPropertyBar>();
		if(shouldShowAsCapacity)
		{
			propertyBarScript.Initialize(name, currentValue, maxValue, iconAssetId, iconHeight);
		}
		else
		{
			propertyBarScript.Initialize(name, currentValue, upgradeValue, maxValue, iconAssetId, iconHeight);
		}
		gridList.Add(propertyBarScript.transform);
		// Assigning parent keeps the world transform, so the local scale is reset to one
		// afterwards.
		propertyBarObject.transform.parent = PropertyGrid.transform;
		propertyBarObject.transform.localScale = Vector3.one;
		
		mPropertyBarList.Add(propertyBarObject);	// so it can be cleaned up when hidden

		return propertyBarScript;
	}

	protected virtual void CleanUpPropertyBars()
	{
		PropertyGrid.GetChildList().Clear();

		foreach(GameObject propertyBarObject in mPropertyBarList)
		{
			// Destroy takes effect at the end of the frame, so each bar is deactivated first to
			// disappear at once.
			propertyBarObject.SetActive(false);
			Destroy(propertyBarObject);
		}
		mPropertyBarList.Clear();
	}

	/// <summary>
	/// On first use, caches the resource manager and the navigator found by object name
	/// "UINavigator"; later calls keep the cached ones.
	/// </summary>
	private void Initialize()
	{
		if(mResourceManager == null)
		{
			mResourceManager = World.GetInstance().ResourceManager;
		}
		
		if(mNavigator == null)
		{
			mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}
	}
}
