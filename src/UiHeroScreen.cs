/*
 * Shows one of two heroes, either the world's local hero or the optional raid hero, in an info
 * mode or an upgrade mode. From this screen the player can rename a hero, switch between the two,
 * buy upgrades and buy a stamina refill. ShowInfo or ShowUpgrade must run first: they call
 * Initialize to cache the world, navigator and event proxy, pick the hero, set the mode flag,
 * disable input and call Refresh, which rebuilds every label, meter and button from the hero's
 * stats and unit definitions. After that, Update refreshes only the live stamina readout each
 * frame while in info mode. Purchases go through navigator confirmation popups whose callbacks are
 * private methods named by string, and each completed purchase ends in Hide, which re-enables
 * input and dispatches an escape.
 */
using System;
using TorviVia;
using UnityEngine;

public class UiHeroScreen : UiScreenBase
{
	/// <summary>
	/// Local y positions of the bio label: the first is used when the local hero is shown in info
	/// mode, the second when the other hero is shown.
	/// </summary>
	private const float HERO_BIO_LABEL_Y_POS = 36f;
	private const float HERO_FEMALE_BIO_LABEL_Y_POS = -220f;
	/// <summary>
	/// Initialize uses a null mWorld as its sign that the one-time scene lookups have not run yet.
	/// </summary>
	private World mWorld;
	private UiNavigator mNavigator;
	/// <summary>
	/// mHero and mRaidHero are re-read from the world on every Initialize, so a raid hero that
	/// appears later is picked up on the next show. mCurrentHero is the hero on display; Refresh
	/// and NextHero compare it by reference against these two.
	/// </summary>
	private Hero mHero;
	private Hero mRaidHero;
	private Hero mCurrentHero;
	/// <summary>
	/// True means info mode and false means upgrade mode; Update does nothing while this is false.
	/// </summary>
	private bool mIsDisplayingInfoScreen = true;
	/// <summary>
	/// Set by the first press of the rename button and cleared when Rename commits or rejects the
	/// name.
	/// </summary>
	private bool mRenameActive;
	private UiEventProxy mEventProxy;
	/// <summary>
	/// Premium currency needed to cover the resource deficit of the upgrade. Refresh computes it in
	/// upgrade mode and sets it to 0 when resources suffice. OnUpgradeButtonPressed shows the value
	/// from the last Refresh.
	/// </summary>
	private int mSupplementedPremiumCurrencyCost;
	private ResourceType mCurrentUpgradeResourceType = ResourceType.Steel;
	public UiContentManager ContentManager;

	// This screen can be in INFO or UPGRADE mode
	/// Display Elements
	public UILabel Title;
	
	/// <summary>
	/// The attack and stamina stat rows are active only for the local hero. The four trader rows
	/// below are active only for the other hero, as set at the end of Refresh.
	/// </summary>
	public GameObject AttackStatContainer;
	public UILabel AttackStatValueLabel;
	public UILabel AttackStatIncreaseLabel;
	public UiMeter AttackStatMeter;
	
	public GameObject StaminaStatContainer;
	public UILabel StaminaStatValueLabel;
	public UILabel StaminaStatIncreaseLabel;
	public UiMeter StaminaStatMeter;
	
	/// <summary>
	/// Health is the one stat row shown for both heroes and in both modes.
	/// </summary>
	public UILabel HealthStatValueLabel;
	public UILabel HealthStatIncreaseLabel;
	public UiMeter HealthStatMeter;
	
	public GameObject AmmoTraderAmountStatContainer;
	public UILabel AmmoTraderAmountStatValueLabel;
	public UILabel AmmoTraderAmountStatUpgradeValueLabel;
	
	public GameObject AmmoTraderLevelStatContainer;
	public UILabel AmmoTraderLevelStatValueLabel;
	public UILabel AmmoTraderLevelStatUpgradeValueLabel;
	
	public GameObject SteelTraderAmountStatContainer;
	public UILabel SteelTraderAmountStatValueLabel;
	public UILabel SteelTraderAmountStatUpgradeValueLabel;
	
	public GameObject SteelTraderLevelStatContainer;
	public UILabel SteelTraderLevelStatValueLabel;
	public UILabel SteelTraderLevelStatUpgradeValueLabel;
	
	// This only shows in INFO mode
	public UILabel StaminaValueLabel;
	/// <summary>
	/// StaminaNextPointLabel shows the time until stamina is full, not until the next point, and is
	/// hidden once stamina reaches its maximum.
	/// </summary>
	public UILabel StaminaMaxValueLabel;
	public UILabel StaminaNextPointLabel;
	/// <summary>
	/// Filled with the fraction of stamina recovery completed and updated every frame by Update. It
	/// is hidden in upgrade mode and for any hero whose ID differs from the local hero's.
	/// </summary>
	public UiMeter StaminaMeter;

	// Common Elements
	public UI2DSprite HeroIcon;
	public UI2DSprite HeroBackground;
	public UILabel LevelLabel;
	public UILabel BioLabel;
	public UIButton RenameButton;
	/// <summary>
	/// Refresh overwrites the box with the stored name, so text that was typed but not committed is
	/// lost on refresh.
	/// </summary>
	public UIInput RenameBox;
	/// <summary>
	/// Active only while the displayed hero's stamina is below its maximum.
	/// </summary>
	public UIButton AddButton;
	
	// hide if theres no raidhero to switch to, and hide on the upgrade screen if the other hero is not levelable
	public GameObject SwitchHeroControl;

	// These are UPGRADE mode, except for a couple in info mode
	public UIButton UpgradeButton;
	public UILabel UpgradeButtonCost;
	public UI2DSprite UpgradeButtonIcon;
	/// <summary>
	/// The discount button's label shows the tuning discount percentage. The button is enabled when
	/// the hero can afford the upgrade either at full price or at that discount.
	/// </summary>
	public UIButton DiscountUpgradeButton;
	public UILabel DiscountUpgradeButtonLabel;

	/// <summary>
	/// Each label is set to an arrow character in Start. In Refresh they are shown only in upgrade
	/// mode for the other hero's trader rows.
	/// </summary>
	public UILabel[] ArrowLabels;

	/// <summary>
	/// These colours are read from the UiUtil singleton once, when this class is first used, so
	/// UiUtil.Instance() must already work at that point.
	/// </summary>
	private static readonly Color COLOUR_TEXT_AVAILABLE = UiUtil.Instance().ColorTextStandard;
	private static readonly Color COLOUR_TEXT_OUTLINE_AVAILABLE = UiUtil.Instance().ColorTextOutlineStandard;
	private static readonly Color COLOUR_TEXT_UNAVAILABLE = UiUtil.Instance().ColorTextDisabled;
	private static readonly Color COLOUR_TEXT_OUTLINE_UNAVAILABLE = UiUtil.Instance().ColorTextOutlineDisabled;
	private static readonly Color COLOUR_TEXT_INSUFFICIENT_RESOURCE = UiUtil.Instance().ColorTextAlert;
	private static string ASSET_ICON_MALE_HERO = "ui_icon_hero_male";
	private static string ASSET_ICON_FEMALE_HERO = "ui_icon_hero_female";
	private static string ASSET_BACKGROUND_MALE_HERO = "ui_bg_hero_male";
	private static string ASSET_BACKGROUND_FEMALE_HERO = "ui_bg_hero_female";
	private static String ASSET_ICON_AMMO = "ui_icon_ammo";
	private static String ASSET_ICON_STEEL = "ui_icon_steel";
	private static Color BUTTON_TEXT_COLOUR_NORMAL = new Color(0.98f, 0.86700002f, 0.0941f);
	/// <summary>
	/// Horizontal gap, in local units, between a stat's value label and the "+N" increase label
	/// placed after its printed text.
	/// </summary>
	private static int BAR_LABEL_GAP = 20;

	public void Start()
	{
		foreach (UILabel arrowLabel in ArrowLabels)
		{
			arrowLabel.text = '→'.ToString();
		}
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so the objects named "UINavigator" and
	/// "UIEventProxy" must be active in the scene on the first show. The meters are initialized
	/// once, together with these lookups.
	/// </summary>
	private void Initialize()
	{
		if (mWorld == null)
		{
			mWorld = World.GetInstance();
			mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
			mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
			HealthStatMeter.Initialize();
			AttackStatMeter.Initialize();
			StaminaMeter.Initialize();
		}
		mHero = mWorld.LocalHero;
		mRaidHero = mWorld.LocalRaidHero;
		mRenameActive = false;
	}

	// UI Button Response Functions
	public void OnCloseButtonPressed()
	{
		Hide();
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}
	
	/// <summary>
	/// Escape behaves exactly like the close button, click sound included.
	/// </summary>
	public override void HandleEscapePressed()
	{
		OnCloseButtonPressed();
	}

	/// <summary>
	/// An empty box is first replaced with the localized default name, so the filter always tests a
	/// non-empty value. When TestString returns true, the name is stored through SetName. Otherwise
	/// a popup shows and the box reverts to the stored name. Both paths restore the rename button
	/// and end rename mode.
	/// </summary>
	public void Rename()
	{
		RenameBox.value = string.IsNullOrEmpty(RenameBox.value) ? LocalizationUtil.LocPrint("TXT_DEFAULT_HERO_NAME") : RenameBox.value;
		if (KeywordsFilter.Instance().TestString(RenameBox.value))
		{
			mCurrentHero.Stats.SetName(mCurrentHero.Type, RenameBox.value);
			RenameButton.gameObject.SetActive(true);
			RenameBox.isSelected = false;
			mRenameActive = false;
		}
		else
		{
			mNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_HERO_PROFANITY_FAIL_TITLE"), LocalizationUtil.LocPrint("TXT_POPUP_HERO_PROFANITY_FAIL_MESSAGE", RenameBox.value), true, true, new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK")));
			RenameBox.value = mCurrentHero.Stats.Name;
			RenameButton.gameObject.SetActive(true);
			RenameBox.isSelected = false;
			mRenameActive = false;
		}
	}
	
	/// <summary>
	/// Reads mCurrentHero every frame while in info mode. The check is on hero ID rather than
	/// reference, so only the local hero gets the recovery meter.
	/// </summary>
	public void Update()
	{
		if (mIsDisplayingInfoScreen)
		{
			HeroStats hs = mCurrentHero.Stats;
			
			if (mCurrentHero.ID == mWorld.LocalHero.ID)
			{
				if (!this.StaminaMeter.gameObject.activeSelf)
				{
					this.StaminaMeter.gameObject.SetActive(true);
				}
	
				StaminaValueLabel.text = hs.Stamina.ToString();
				float fullRecoverySeconds = hs.SecondsForFullStaminaRecovery;
				float recoveryProgress = 1f;
	
				// Example: 600 seconds for a full recovery with 150 seconds left gives 1 - 150/600
				// = 0.75. When the full recovery time is 0 the meter stays at 1, which avoids
				// dividing by zero.
				if (fullRecoverySeconds > 0f)
				{
					recoveryProgress = Mathf.Clamp(1f - hs.TimeUntilStaminaFull / fullRecoverySeconds, 0f, 1f);
				}
	
				this.StaminaMeter.SetValue(recoveryProgress, -1, -1);
			}
			else
			{
				this.StaminaMeter.gameObject.SetActive(false);
			}
	
			// Unlike the meter, the countdown and add button apply to either hero.
			if (hs.Stamina < hs.MaxStamina)
			{
				if (!this.StaminaNextPointLabel.gameObject.activeSelf)
				{
					this.StaminaNextPointLabel.gameObject.SetActive(true);
				}
	
				this.StaminaNextPointLabel.text = LocalizationUtil.TimeToString(hs.TimeUntilStaminaFull);
				// The button's state is reset to Normal only when it is newly shown, not on every
				// frame.
				if (!this.AddButton.gameObject.activeSelf)
				{
					this.AddButton.SetState(UIButtonColor.State.Normal, true);
					this.AddButton.gameObject.SetActive(true);
				}
			}
			else
			{
				this.StaminaNextPointLabel.gameObject.SetActive(false);
				this.AddButton.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Rebuilds the whole screen for mCurrentHero in the current mode. It is called by OnShow,
	/// NextHero and RefillStaminaCallback.
	/// </summary>
	public void Refresh()
	{
		RenameBox.value = mCurrentHero.Stats.Name;
		LevelLabel.text = LocalizationUtil.LocPrint("TXT_LEVEL_VALUE", mCurrentHero.Stats.Level.ToString());
		if (mIsDisplayingInfoScreen)
		{
			if (mCurrentHero == mHero)
			{
				// Attack is shots per burst times damage per shot, for example 3 × 10 = 30. In
				// info mode the meter is shown full and no increase is displayed.
				AttackStatValueLabel.text = ((mCurrentHero.EntityDefinition.ShotsPerBurst*mCurrentHero.EntityDefinition.DamagePerShot)).ToString();
				AttackStatMeter.SetValue(1, -1, -1);
				AttackStatMeter.SetSecondaryValue(0f, -1, -1);
				AttackStatIncreaseLabel.gameObject.SetActive(false);
	
				StaminaStatValueLabel.text = LocalizationUtil.LocPrint("TXT_FRACTION", mCurrentHero.Stats.Stamina.ToString(), mCurrentHero.Stats.MaxStamina.ToString());
				StaminaStatIncreaseLabel.gameObject.SetActive(false);
				StaminaStatMeter.SetValue(mCurrentHero.Stats.Stamina, mCurrentHero.Stats.MaxStamina, -1, -1);
				StaminaStatMeter.SetSecondaryValue(0, - 1, -1);
				StaminaMaxValueLabel.text = LocalizationUtil.LocPrint("TXT_MAX_RESOURCE", mCurrentHero.Stats.MaxStamina.ToString());
				
				BioLabel.text = LocalizationUtil.LocPrint("TXT_HERO_BIO");
				BioLabel.transform.localPosition = new Vector3(BioLabel.transform.localPosition.x, HERO_BIO_LABEL_Y_POS);
			}
			else
			{
				// With no upgrade value passed, each trader row shows its value for the current
				// level and hides its upgrade label.
				RefreshTraderStatLabels(AmmoTraderAmountStatValueLabel, AmmoTraderAmountStatUpgradeValueLabel, TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Count", mCurrentHero.Stats.Level));
				RefreshTraderStatLabels(AmmoTraderLevelStatValueLabel, AmmoTraderLevelStatUpgradeValueLabel, TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Levels", mCurrentHero.Stats.Level));
				RefreshTraderStatLabels(SteelTraderAmountStatValueLabel, SteelTraderAmountStatUpgradeValueLabel, TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Count", mCurrentHero.Stats.Level));
				RefreshTraderStatLabels(SteelTraderLevelStatValueLabel, SteelTraderLevelStatUpgradeValueLabel, TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Levels", mCurrentHero.Stats.Level));
				
				foreach (UILabel arrowLabel in ArrowLabels)
				{
					arrowLabel.gameObject.SetActive(false);
				}
				BioLabel.text = LocalizationUtil.LocPrint("TXT_HERO_FEMALE_BIO");
				BioLabel.transform.localPosition = new Vector3(BioLabel.transform.localPosition.x, HERO_FEMALE_BIO_LABEL_Y_POS);
			}
			
			HealthStatValueLabel.text = LocalizationUtil.LocPrint("TXT_FRACTION", mCurrentHero.EntityState.CurrentHealth.ToString(), mCurrentHero.EntityDefinition.MaxHealth.ToString());
			HealthStatMeter.SetValue(mCurrentHero.EntityState.CurrentHealth, mCurrentHero.EntityDefinition.MaxHealth, -1, -1);
			HealthStatMeter.SetSecondaryValue(0f, -1, -1);
			HealthStatIncreaseLabel.gameObject.SetActive(false);

			RenameButton.gameObject.SetActive(true);
			Title.text = Localization.Get("TXT_HERO_HUB_TITLE");
			UpgradeButton.gameObject.SetActive(false);
			DiscountUpgradeButton.gameObject.SetActive(false);
			BioLabel.gameObject.SetActive(true);
		}
		else
		{
			// currentDefinition supplies the values after the upgrade, and maxDefinition supplies
			// the maximum-level values that scale each meter.
			UnitDefinition currentDefinition = mCurrentHero.GetUpgradeDefinition();
			UnitDefinition maxDefinition = mCurrentHero.GetMaxLevelDefinition();
			if (mCurrentHero == mHero)
			{
				// Example: currently 3 × 10 = 30, upgrade 3 × 12 = 36, so the increase label reads
				// "+6" in the localized format.
				float currAttack = mCurrentHero.EntityDefinition.ShotsPerBurst*mCurrentHero.EntityDefinition.DamagePerShot;
				float upgradeAttack = currentDefinition.ShotsPerBurst*currentDefinition.DamagePerShot;

				AttackStatValueLabel.text = currAttack.ToString();
				AttackStatIncreaseLabel.text = LocalizationUtil.LocPrint("TXT_ADDITIVE_VALUE", (upgradeAttack - currAttack).ToString());
				// The increase label is placed just after the value label's printed width. For
				// example, a value label at x = 100 with printed width 40 puts the increase label
				// at x = 160.
				AttackStatIncreaseLabel.gameObject.transform.localPosition = new Vector3(AttackStatValueLabel.gameObject.transform.localPosition.x + AttackStatValueLabel.printedSize.x + BAR_LABEL_GAP,
					AttackStatValueLabel.gameObject.transform.localPosition.y, 0);
				AttackStatIncreaseLabel.gameObject.SetActive(true);

				float damagePerShot = mCurrentHero.EntityDefinition.DamagePerShot;
				// The primary meter is the current damage per shot against the maximum-level
				// value, and the secondary meter is the post-upgrade value on the same scale.
				AttackStatMeter.SetValue(damagePerShot, maxDefinition.DamagePerShot, -1, -1);
				AttackStatMeter.SetSecondaryValue(currentDefinition.DamagePerShot, maxDefinition.DamagePerShot, -1, -1);

				// The next level is clamped to MaxLevel, so a hero at the top level looks up
				// MaxLevel rather than a level beyond the table.
				int upgradeStaminaValue = HeroDefinitionsModel.Instance().GetMaxStaminaForLevel(Math.Min(HeroDefinitionsModel.Instance().MaxLevel, mCurrentHero.Stats.Level + 1));
				int maxStaminaValue = HeroDefinitionsModel.Instance().GetMaxStaminaForLevel( HeroDefinitionsModel.Instance().MaxLevel );
				
				StaminaStatValueLabel.text = mCurrentHero.Stats.MaxStamina.ToString();
				StaminaStatIncreaseLabel.text =  LocalizationUtil.LocPrint("TXT_ADDITIVE_VALUE", (upgradeStaminaValue - mCurrentHero.Stats.MaxStamina).ToString()); 
				StaminaStatIncreaseLabel.gameObject.transform.localPosition = new Vector3(StaminaStatValueLabel.gameObject.transform.localPosition.x + StaminaStatValueLabel.printedSize.x + BAR_LABEL_GAP,
					StaminaStatValueLabel.gameObject.transform.localPosition.y, 0);
				StaminaStatIncreaseLabel.gameObject.SetActive(true);

				StaminaStatMeter.SetValue(mCurrentHero.Stats.MaxStamina, maxStaminaValue, -1, -1);
				StaminaStatMeter.SetSecondaryValue(upgradeStaminaValue, maxStaminaValue, -1, -1);
			}
			else
			{
				// Each trader row shows the current-level value and the value at the upgrade
				// definition's level. RefreshTraderStatLabels colours the second one green when
				// they differ.
				RefreshTraderStatLabels(AmmoTraderAmountStatValueLabel, AmmoTraderAmountStatUpgradeValueLabel,
					TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Count", mCurrentHero.Stats.Level),
					TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Count", currentDefinition.Level));
				RefreshTraderStatLabels(AmmoTraderLevelStatValueLabel, AmmoTraderLevelStatUpgradeValueLabel,
					TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Levels", mCurrentHero.Stats.Level),
					TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Levels", currentDefinition.Level));
				RefreshTraderStatLabels(SteelTraderAmountStatValueLabel, SteelTraderAmountStatUpgradeValueLabel,
					TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Count", mCurrentHero.Stats.Level),
					TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Count", currentDefinition.Level));
				RefreshTraderStatLabels(SteelTraderLevelStatValueLabel, SteelTraderLevelStatUpgradeValueLabel,
					TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Levels", mCurrentHero.Stats.Level),
					TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Levels", currentDefinition.Level));
				
				foreach (UILabel arrowLabel in ArrowLabels)
				{
					arrowLabel.gameObject.SetActive(true);
				}
			}
			
			HealthStatValueLabel.text = (mCurrentHero.EntityDefinition.MaxHealth).ToString();
			HealthStatIncreaseLabel.text = LocalizationUtil.LocPrint("TXT_ADDITIVE_VALUE", (currentDefinition.MaxHealth - mCurrentHero.EntityDefinition.MaxHealth).ToString());
			HealthStatIncreaseLabel.gameObject.transform.localPosition = new Vector3(HealthStatValueLabel.gameObject.transform.localPosition.x + HealthStatValueLabel.printedSize.x + BAR_LABEL_GAP,
				HealthStatValueLabel.gameObject.transform.localPosition.y, 0);
			HealthStatIncreaseLabel.gameObject.SetActive(true);
			
			HealthStatMeter.SetValue( mCurrentHero.EntityDefinition.MaxHealth, maxDefinition.MaxHealth, -1, -1);
			HealthStatMeter.SetSecondaryValue(currentDefinition.MaxHealth, maxDefinition.MaxHealth, -1, -1);
			
			StaminaMeter.gameObject.SetActive(false);
			
			
			RenameButton.gameObject.SetActive(false);
			Title.text = LocalizationUtil.LocPrint("TXT_UPGRADE_CONFIRMATION_TITLE", (mCurrentHero.Stats.Level + 1).ToString());
			// At maximum level both upgrade buttons are hidden and the cost and colour logic is
			// skipped.
			if (mCurrentHero.Stats.IsMaxLevel())
			{
				UpgradeButton.gameObject.SetActive(false);
				DiscountUpgradeButton.gameObject.SetActive(false);
			}
			else
			{
				ResourceCount resourceCount = mCurrentHero.GetUpgradeResourceCount();
				UpgradeButtonCost.text = resourceCount.PrimaryResourceCount.ToString();

				// The icon changes only when the upgrade resource differs from
				// mCurrentUpgradeResourceType. That field starts as Steel and records the resource
				// whose icon was last loaded.
				if (resourceCount.PrimaryResource == ResourceType.Steel)
				{
					if (mCurrentUpgradeResourceType != ResourceType.Steel)
					{
						UpgradeButtonIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_STEEL);
						mCurrentUpgradeResourceType = ResourceType.Steel;
					}
				}
				else if (mCurrentUpgradeResourceType != ResourceType.Ammo)
				{
					UpgradeButtonIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_AMMO);
					mCurrentUpgradeResourceType = ResourceType.Ammo;
				}
				
				
				// The same tuning percentage feeds the label, the discounted affordability check
				// and, later, UpgradeWithResources.
				int discountMultiplierPercent = TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage");
				DiscountUpgradeButtonLabel.text = LocalizationUtil.LocPrint("TXT_BTN_DISCOUNT", discountMultiplierPercent.ToString());
				
				UpgradeButton.enabled = true;
				UpgradeButton.gameObject.SetActive(true);
				DiscountUpgradeButton.gameObject.SetActive(true);
				// Passing 0 checks the undiscounted price; when it is affordable, no premium
				// top-up is needed.
				if (mCurrentHero.CanAffordUpgradeWithResources(0, false))
				{
					UpgradeButtonCost.color = COLOUR_TEXT_AVAILABLE;
					UpgradeButtonCost.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
					DiscountUpgradeButtonLabel.color = COLOUR_TEXT_AVAILABLE;
					DiscountUpgradeButtonLabel.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
					DiscountUpgradeButton.isEnabled = true;
					mSupplementedPremiumCurrencyCost = 0;
				}
				else
				{
					// The resource shortfall is converted to premium currency and kept for the
					// popup shown by OnUpgradeButtonPressed.
					ResourceManager rm = World.Instance.ResourceManager;
					ResourceCount resourcesNeeded = rm.GetResourceDeficit(mCurrentHero.GetUpgradeResourceCount());
					mSupplementedPremiumCurrencyCost = rm.CalculateEquivalentPremiumCurrencyForResources(resourcesNeeded);
					
					UpgradeButtonCost.color = COLOUR_TEXT_INSUFFICIENT_RESOURCE;
					UpgradeButtonCost.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
					if (mCurrentHero.CanAffordUpgradeWithResources(discountMultiplierPercent, false))
					{
						DiscountUpgradeButtonLabel.color = COLOUR_TEXT_AVAILABLE;
						DiscountUpgradeButtonLabel.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
						DiscountUpgradeButton.isEnabled = true;
					}
					else
					{
						DiscountUpgradeButtonLabel.color = COLOUR_TEXT_UNAVAILABLE;
						DiscountUpgradeButtonLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
						DiscountUpgradeButton.isEnabled = false;
					}
				}
				UpgradeButton.gameObject.SetActive(true);
				DiscountUpgradeButton.gameObject.SetActive(true);
				// The bio is hidden only on this non-maximum-level branch of upgrade mode.
				BioLabel.gameObject.SetActive(false);
			}
		}
		
		// Generic setups that vary only on viewed hero
		Hero otherHero;
		// otherHero is the hero that switching would show. It is used below to decide whether the
		// switch control is offered.
		if (mCurrentHero == mHero)
		{
			HeroIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_FEMALE_HERO);
			HeroBackground.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_BACKGROUND_MALE_HERO);
			AttackStatContainer.SetActive(true);
			StaminaStatContainer.SetActive(true);

			AmmoTraderAmountStatContainer.SetActive(false);
			AmmoTraderLevelStatContainer.SetActive(false);
			SteelTraderAmountStatContainer.SetActive(false);
			SteelTraderLevelStatContainer.SetActive(false);
			
			otherHero = mRaidHero;
		}
		else
		{
			HeroIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_MALE_HERO);
			HeroBackground.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_BACKGROUND_FEMALE_HERO);
			AttackStatContainer.SetActive(false);
			StaminaStatContainer.SetActive(false);

			AmmoTraderAmountStatContainer.SetActive(true);
			AmmoTraderLevelStatContainer.SetActive(true);
			SteelTraderAmountStatContainer.SetActive(true);
			SteelTraderLevelStatContainer.SetActive(true);
			
			otherHero = mHero;
		}

		//show the switcher if an alt hero exists, and on the upgrade screen only if the other hero isnt at max level
		if (mRaidHero != null && (mIsDisplayingInfoScreen || !otherHero.Stats.IsMaxLevel()))
		{
			SwitchHeroControl.SetActive(true);
		}
		else
		{
			SwitchHeroControl.SetActive(false);
		}
	}
	
	// UI Button Responses
	public void OnRenameButtonPressed()
	{
		// The first press opens the box with the stored name, and a second press commits it
		// through Rename.
		if (!mRenameActive)
		{
			RenameBox.isSelected = true;
			RenameBox.value = mCurrentHero.Stats.Name;
			mRenameActive = true;
		}
		else
		{
			Rename();
		}
		
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}
	
	/// <summary>
	/// An affordable upgrade is applied at once. Otherwise a popup offers the cost stored by the
	/// last Refresh. The popup's callback is bound by method name, so renaming
	/// PurchasePCSupplementedUpgrade must be matched in the string.
	/// </summary>
	public void OnUpgradeButtonPressed()
	{
		// Spend resources to upgrade the hero
		if (mCurrentHero != null && !mCurrentHero.Stats.IsMaxLevel())
		{
			bool canAfford = mCurrentHero.CanAffordUpgradeWithResources(0, false);
			if (canAfford)
			{
				HideContextMenuOfHero();
				mCurrentHero.UpgradeWithResources(0);
				Hide();
			}
			else
			{
				mUiNavigator.ShowConfirmationPopupSpendPremiumCurrency(
					LocalizationUtil.LocPrint("TXT_POPUP_SUPPLEMENT_RESOURCE_WITH_PC_TITLE"),
					LocalizationUtil.LocPrint("TXT_POPUP_SUPPLEMENT_RESOURCE_WITH_PC_MSG"),
					mSupplementedPremiumCurrencyCost,
					new EventDelegate(this, "PurchasePCSupplementedUpgrade"),
					null);
			}
			
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		}
		else
		{
			// A null or maximum-level hero just closes the screen, with no sound.
			Hide();
		}
	}

	/// <summary>
	/// The hero must be able to afford the resources at the discount. Then the premium balance must
	/// cover the tuning cost before the confirmation popup appears; otherwise the
	/// insufficient-currency popup is shown.
	/// </summary>
	public void OnDiscountUpgradeButtonPressed()
	{
		int discountResourceMultiplier = TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage");

		if (mCurrentHero != null && !mCurrentHero.Stats.IsMaxLevel() &&
		    mCurrentHero.CanAffordUpgradeWithResources(discountResourceMultiplier,false))
		{
			int pcCost = TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount");
			if ( World.GetInstance().ResourceManager.PremiumCurrencyBalance >= pcCost )
			{
				mNavigator.ShowConfirmationPopupSpendPremiumCurrency(
					LocalizationUtil.LocPrint("TXT_POPUP_PURCHASE_DISCOUNTED_UPGRADE_TITLE"),
					LocalizationUtil.LocPrint("TXT_POPUP_PURCHASE_DISCOUNTED_UPGRADE_MSG"),
					pcCost,
					new EventDelegate(this, "PurchaseDiscountedUpgrade"),
					null);
			}
			else
			{
				mNavigator.ShowPopupInsufficientPremiumCurrency();
			}
			
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		}
		else
		{
			Hide();
		}
	}

	/// <summary>
	/// Runs after confirmation. It deducts the premium cost from the balance, sends a telemetry
	/// spend event, then upgrades at the discount. Both tuning values are read again here rather
	/// than carried over from the popup.
	/// </summary>
	private void PurchaseDiscountedUpgrade()
	{
		int pcCost = TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount");
		mWorld.ResourceManager.PremiumCurrencyBalance -= pcCost;
		Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(pcCost, "HeroDiscountUpgrade"));
		
		int discountResourceMultiplier = TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage");
		mCurrentHero.UpgradeWithResources(discountResourceMultiplier);
		HideContextMenuOfHero();
		Hide();
	}

	/// <summary>
	/// The screen is hidden before the upgrade is attempted. A false result from
	/// UpgradeWithResources is reported as insufficient premium currency.
	/// </summary>
	private void PurchasePCSupplementedUpgrade()
	{
		HideContextMenuOfHero();
		Hide();
		if (!mCurrentHero.UpgradeWithResources(0))
		{
			mNavigator.ShowPopupInsufficientPremiumCurrency();
		}
	}

	/// <summary>
	/// Hides the selection context menu only when its selected entity has the displayed hero's ID.
	/// </summary>
	private void HideContextMenuOfHero()
	{
		var contextMenuGo = ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SELECTION_CONTEXT_MENU);
		var selectionContextMenu = contextMenuGo.GetComponent<SelectionContextMenu>();
		if (selectionContextMenu.SelectedEntity != null &&
		    selectionContextMenu.SelectedEntity.ID == mCurrentHero.ID)
		{
			selectionContextMenu.HideMenu();
		}
	}

	// Entry Points
	public void ShowInfo( Hero hero )
	{
		// Initialize must run before the hero is chosen, because a null argument falls back to
		// mHero, which Initialize sets.
		Initialize();
		mCurrentHero = (hero == null)?mHero:hero;
		mIsDisplayingInfoScreen = true;
		OnShow();
		gameObject.SetActive(true);
	}

	public void ShowUpgrade( Hero hero )
	{
		Initialize();
		mCurrentHero = ( hero == null )?mHero:hero;
		mIsDisplayingInfoScreen = false;
		OnShow();
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Input is disabled through the event proxy. Refresh is skipped when there is no hero to show,
	/// for example when a null hero is passed and the world has no local hero.
	/// </summary>
	private void OnShow()
	{
		mEventProxy.Dispatch_InputDisabledEvent();
		RenameBox.isSelected = false;
		if(mCurrentHero != null)
		{
			Refresh();
		}
	}

	/// <summary>
	/// mEventProxy is null until the first show, hence the check. The escape dispatch runs on every
	/// call.
	/// </summary>
	public override void Hide()
	{
		RenameBox.isSelected = false;
		gameObject.SetActive(false);
		
		if (mEventProxy != null)
		{
			mEventProxy.Dispatch_InputEnabledEvent();
		}
		
		DispatchEscapePressed();
	}


	/// <summary>
	/// Once the screen is back on top, the store listener is removed and the screen is reactivated
	/// if a Store screen deactivated it.
	/// </summary>
	public override void HandleEnteredTopUiScreenStack()
	{
		mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Removing before adding keeps a single subscription even if this is called repeatedly.
	/// </summary>
	public override void HandleLeftTopUiScreenStack()
	{
		mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;
		mUiNavigator.ScreenStackPushed += OnUiScreenStackPushed;
	}
	
	/// <summary>
	/// Deactivates the GameObject directly rather than calling Hide, so input stays disabled and no
	/// escape is dispatched while the Store screen covers this one.
	/// </summary>
	private void OnUiScreenStackPushed(UiScreenBase pushedScreen)
	{
		if (pushedScreen is Store) 
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The cost comes from the "Hero XP Refill Cost" tuning value, and RefillStaminaCallback is
	/// bound by name.
	/// </summary>
	public void RefillStamina()
	{
		mNavigator.ShowConfirmationPopupSpendPremiumCurrency(LocalizationUtil.LocPrint("TXT_POPUP_REFILL_STAMINA_TITLE"),
			LocalizationUtil.LocPrint("TXT_POPUP_REFILL_STAMINA_MSG"),
			TuningVariables.Instance().GetVariableAsInt("Hero XP Refill Cost"),
		    new EventDelegate(this, "RefillStaminaCallback"),
			null);
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}
	
	/// <summary>
	/// Refills the world's local hero regardless of which hero is displayed, then rebuilds the
	/// screen.
	/// </summary>
	public void RefillStaminaCallback()
	{
		mWorld.LocalHero.Stats.TryPaidRefillStamina();
		Refresh();
	}
	
	/// <summary>
	/// Toggles between the two heroes. With no raid hero, the displayed hero stays unchanged, but
	/// the screen still refreshes and plays the click.
	/// </summary>
	public void NextHero()
	{
		if (mCurrentHero == mRaidHero)
		{
			mCurrentHero = mHero;
		}
		//2nd hero isnt always there
		else if (mRaidHero != null)
		{
			mCurrentHero = mRaidHero;
		}

		Refresh();

		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}

	/// <summary>
	/// Any negative upgrade value, including the default -1 used in info mode, hides the upgrade
	/// label. Otherwise, for example, 2 then 3 shows "3" in green, while 2 then 2 shows it in
	/// white.
	/// </summary>
	private void RefreshTraderStatLabels(UILabel currValueLabel, UILabel upgradeValueLabel, int currValue, int upgradeValue = -1)
	{
		if (upgradeValue < 0)
		{
			currValueLabel.text = currValue.ToString();
			upgradeValueLabel.gameObject.SetActive(false);
		}
		else
		{
			currValueLabel.text = currValue.ToString();
			upgradeValueLabel.text = upgradeValue.ToString();
			upgradeValueLabel.gameObject.SetActive(true);
			if (currValue != upgradeValue)
			{
				upgradeValueLabel.color = Color.green;
			}
			else
			{
				upgradeValueLabel.color = Color.white;
			}
		}
	}
}
