/*
 * Builds and runs one building card in the store. Initialize fills the card's labels, cost icon
 * and portrait layers from a PurchaseOptionBuilding, styles the card as locked or unlocked, and
 * routes purchases back to the Store by button index. Initialize also caches two affordability
 * flags and a premium-currency top-up cost, which the press handlers read later, so it must run
 * before a purchase press can act. Awake records the purchase button's starting x, so showing or
 * hiding the discount button can restore or centre it. Discounted and top-up purchases go through
 * a confirmation popup whose callback re-enters through the public Purchase methods.
 */
using UnityEngine;
using TorviVia;

namespace TorviVia
{
    public class StoreBuildingButton : MonoBehaviour 
    {
        /// <summary>
        /// Cost icon sprite names. The oil icon is used whenever the building has a positive
        /// premium-currency build cost.
        /// </summary>
        private const string ASSET_ICON_AMMO = "ui_icon_ammo";
        private const string ASSET_ICON_STEEL = "ui_icon_steel";
        private const string ASSET_ICON_PC = "ui_icon_oil";

        /// <summary>
        /// Suffixes appended to the definition's SpritePrefix in InitializeSprites. The turret and
        /// anim names get an optional "_night" part inserted before their frame suffix.
        /// </summary>
        private const string ASSET_LVL1_MAIN_POSTFIX = "_main_lvl01";
        private const string ASSET_LVL1_BASE_POSTFIX = "_base_lvl01";
        private const string ASSET_LVL1_TURRET_POSTFIX = "_turret_lvl01";
        private const string ASSET_LVL1_TURRET_FRAME = "_0";
        /// <summary>
        /// Frame suffix used instead of "_0" only when the definition's Name is "Machine Gun".
        /// </summary>
        private const string ASSET_LVL1_MG_FRAME = "_5";
        private const string ASSET_LVL1_ANIM_POSTFIX = "_anim_lvl01";
        private const string ASSET_LVL1_ANIM_FRAME = "_1";	

        /// <summary>
        /// Joined with the categoryAssetId passed to Initialize to name the backing sprites of an
        /// unlocked card.
        /// </summary>
        private const string ASSET_STORE_BUILDING_BUTTON_PREFIX = "sbb_";

        //UI SPRITE CONSTANTS
        private const int IMAGE_DEFAULT_WIDTH = 400;
        private const int IMAGE_DEFAULT_HEIGHT = 200;
        /// <summary>
        /// Vertical placement range for the portrait layers. A Height+Width sum of 0 puts them at y
        /// 0, and the largest sum of 12 puts them at y -200.
        /// </summary>
        private const int IMAGE_DEFAULT_DIMENSIONS_OFFSET = 200;
        private const float SPRITE_TO_UI_BUILDING_SCALE = 0.05f;
        /// <summary>
        /// Added to the feature layer's y only for the Machine Gun turret combination.
        /// </summary>
        private const int SPRITE_TO_UI_TURRET_OFFSET = 180;

        //Building size
        private const float LARGEST_BUILDING_DIMENSION_SUM = 12;
        /// <summary>
        /// Multiplies the base portrait scale of 20 when Height+Width is at most 5. BombTrap and
        /// SpinTrap are doubled instead of getting this factor.
        /// </summary>
        private const float IMAGE_SMALL_BUILDING_SCALE_FACTOR = 1.3f;
        private const float IMAGE_FIREWORKS_SCALE_FACTOR = 2;
        private const float IMAGE_SMALL_BUILDING_DIMENSION_SUM = 5;
		
        //Text Colour
        private static readonly Color COLOUR_TEXT_FREE = new Color( 7/255.0f, 221/255.0f, 1/255.0f );
        /// <summary>
        /// Each text colour is paired with an outline colour written to effectColor. Initialize
        /// picks a pair from the lock state and from whether the cost can be afforded.
        /// </summary>
        private static readonly Color COLOUR_TEXT_OUTLINE_FREE = new Color( 0/255.0f, 0/255.0f, 0/255.0f );
        private static readonly Color COLOUR_TEXT_AVAILABLE = new Color( 250/255.0f, 221/255.0f, 24/255.0f );
        private static readonly Color COLOUR_TEXT_OUTLINE_AVAILABLE = new Color( 130/255.0f, 0/255.0f, 60/255.0f );
        private static readonly Color COLOUR_TEXT_UNAVAILABLE = new Color( 175/255.0f, 174/255.0f, 169/255.0f );
		private static readonly Color COLOUR_TEXT_OUTLINE_UNAVAILABLE = new Color( 0/255.0f, 0/255.0f, 0/255.0f );
		private static readonly Color COLOUR_TEXT_UNAFFORDABLE = new Color( 255/255.0f, 50/255.0f, 0/255.0f );

        // Depth Constants
        private const int kSortingLayerId = 0;  // Default Sorting Layer's id
        /// <summary>
        /// Sorting orders on the default layer that draw the base under the main sprite and the
        /// main sprite under the feature.
        /// </summary>
        private const int kSortingLayerDepthBase = 2500;
        private const int kSortingLayerDepthMain = 2501;
        private const int kSortingLayerDepthFeature = 2502;

        /// <summary>
        /// Passed back to Store.OnStoreButtonPressed so the Store knows which option was bought.
        /// </summary>
        private int mButtonIndex;
        private Store mStoreRef;
        /// <summary>
        /// Premium currency needed to cover the resource shortfall. It is assigned only when the
        /// normal resource cost can't be met. A positive value makes OnPurchaseButtonPressed ask
        /// for confirmation instead of buying directly.
        /// </summary>
        private int mSupplementedPremiumCurrencyCost;

        /// <summary>
        /// Local x of the purchase button captured in Awake. It is restored whenever the discount
        /// button is visible.
        /// </summary>
        private float mOriginalButtonX;

        /// <summary>
        /// For premium-currency buildings this is the balance compared with the build cost. For
        /// resource-priced buildings it is true if the building is free or the resources can be
        /// spent.
        /// </summary>
        private bool mCanAffordCost;
        /// <summary>
        /// Assigned only in the resource-priced branch of Initialize. For premium-currency
        /// buildings it keeps its earlier value, which is false on a fresh instance.
        /// </summary>
        private bool mCanAffordDiscountedCost;

        /// <summary>
        /// Lets UpdateDiscountButtonPosition run only after Awake has captured mOriginalButtonX.
        /// </summary>
        private bool mAwoken = false;


        public UIButton ButtonReference;
        public UIButton DiscountButtonReference;
        public UIButton InfoButtonReference;

        public UILabel FrontNameLabel;
        public UILabel BackNameLabel;

        public UILabel CostLabel;
        public UILabel DiscountCostLabel;

        public UILabel DescriptionLabel;
        public UILabel ConstructionTimeLabel;

        public SpriteRenderer PortraitImage;
        public SpriteRenderer PortraitImageBase;
        public SpriteRenderer PortraitImageFeature;

        public UI2DSprite CostIcon;

        public UI2DSprite NotificationIcon;
        public UILabel NotificationLabel;

        public UILabel BuiltLabel;
        public UILabel InstanceCountLabel;
        public UILabel RequirementLabel;

        public UI2DSprite FrontBacking;
        public UI2DSprite FrontBloom;

        public UI2DSprite BackBacking;
        public GameObject CostBacking;
        public GameObject CostBackingWithBloom;

        public AnimCardFlip CardFlipAnimation;

        /// <summary>
        /// All switchers are set to grayscale on a locked card and back to colour on an unlocked
        /// one.
        /// </summary>
        public UiSpriteGrayscaleSwitcher[] GrayScaleSwitchers;

        public UIDragScrollView[] ScrollViewDraggers;

		/// <summary>
		/// Captures the button's x first, so the reposition call right after has a value to
		/// restore. That call then places the button for the discount button's current active
		/// state.
		/// </summary>
		public void Awake() 
		{
            mAwoken = true;
            mOriginalButtonX = ButtonReference.gameObject.transform.localPosition.x;
            UpdateDiscountButtonPosition();
		}
		
        /// <summary>
        /// The steps run in this order: names and description, portrait sprites, the price block
        /// with the affordability flags, the new-item badge, the prerequisite state, build time,
        /// and finally the locked or unlocked styling, which reads the flags and hasPrerequisite
        /// set earlier.
        /// </summary>
        public void Initialize( Store storeRef, string categoryAssetId, int buttonIndex, PurchaseOptionBuilding purchaseOption, ResourceManager resourceManager )
		{
			mStoreRef = storeRef;
			mButtonIndex = buttonIndex;
			
			// Set Localized Strings
			
			FrontNameLabel.text = purchaseOption.LocName;
			BackNameLabel.text = purchaseOption.LocName;

            DescriptionLabel.text = LocalizationUtil.LocPrint(purchaseOption.Definition.LocDesc);

            // True only for a free option. A free building then counts as affordable at both
            // prices and never shows the discount button.
            bool isAffordable = purchaseOption.IsFree;
			
			// Set Initial Sprites
			
			InitializeSprites( purchaseOption );

            // Re-enables the three portrait layers in case HidePortraits was called on this card
            // earlier.
            ShowPortraits();
			
			// Set Purchase Button
			
			if ( purchaseOption.Definition.PremiumCurrencyBuildCost > 0 )
			{
                // A positive premium-currency build cost takes precedence over resource costs. The
                // card shows only that price, and the discount button is hidden.
                CostIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_PC);

                // For direct Purchase Buildings just show the PC price. No need to check resource costs in their code path
			    CostLabel.text = LocalizationUtil.LocalizeNumber(purchaseOption.Definition.PremiumCurrencyBuildCost);
                mCanAffordCost = resourceManager.PremiumCurrencyBalance >= purchaseOption.Definition.PremiumCurrencyBuildCost;

                HideDiscountButton();
            }
			else
			{
                ResourceCount costResourceCount = purchaseOption.CostResourceCount;
                // Discount percentage comes from tuning, defaulting to 0 when the variable is
                // absent. It feeds both the discount label and the discounted affordability check.
                int discountPercentage = TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0);

                int buildingCost = costResourceCount.PrimaryResourceCount;
                // Only Ammo and Steel have a case. Any other primary resource leaves CostIcon with
                // whatever sprite it already had.
                switch (costResourceCount.PrimaryResource)
                {
                    case ResourceType.Ammo:
                        CostIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_AMMO);
                        break;
                    case ResourceType.Steel:
                        CostIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_STEEL);
                        break;
                }

                if (isAffordable)
				{
                    // The free layout swaps in the bloom backing, shows the localized free text,
                    // and hides the cost icon and the discount button.
                    CostBacking.SetActive(false);
                    CostBackingWithBloom.SetActive(true);

					CostLabel.text = LocalizationUtil.LocPrint("TXT_LABEL_FREE");
                    CostIcon.gameObject.SetActive(false);

                    HideDiscountButton();
                }
				else
				{
                    CostBacking.SetActive(true);
                    CostBackingWithBloom.SetActive(false);

                    CostLabel.text = LocalizationUtil.LocalizeNumber(buildingCost);
                    CostIcon.gameObject.SetActive(true);

                    // The localized percentage is inserted as the single argument of the
                    // TXT_BTN_DISCOUNT string.
                    string[] discountText = new string[1] { LocalizationUtil.LocalizeNumber(discountPercentage) };
                    DiscountCostLabel.text = LocalizationUtil.LocPrint("TXT_BTN_DISCOUNT", discountText);
                    
					ShowDiscountButton();
				}
					
                // The full cost is checked first, then the cost reduced by discountPercentage. A
                // free option short-circuits both checks to true.
                mCanAffordCost = isAffordable || resourceManager.CanSpendResources( costResourceCount );
                mCanAffordDiscountedCost = isAffordable || resourceManager.CanSpendResources(costResourceCount, discountPercentage, false);

				// Inside this branch the premium-currency cost is already at most zero, so only a
				// failed full-cost check leads here. The resource deficit is then priced in
				// premium currency for the top-up offer.
				if ( !mCanAffordCost && purchaseOption.Definition.PremiumCurrencyBuildCost <= 0 )
				{
					ResourceCount resourceDiff = resourceManager.GetResourceDeficit( costResourceCount );
					mSupplementedPremiumCurrencyCost = resourceManager.CalculateEquivalentPremiumCurrencyForResources( resourceDiff );
				}
			}
			
			// Show New Item Notification
			
			if ( purchaseOption.ShowNewItemNotification )
			{
				NotificationIcon.gameObject.SetActive( true );
				// A single option counts as one new item, so the badge text is fixed at "1".
				NotificationLabel.text = "1";
			}
			else
			{
				NotificationIcon.gameObject.SetActive( false );
			}	
			
            // Get cached building info
            BuildModeVariables.BuildingPrerequisite buildingPrerequesite = BuildModeVariables.Instance().GetBuildingPrerequisite( purchaseOption.Definition, World.Instance);

            // Decides the locked or unlocked styling further down. Only the last branch can set it
            // true, when fewer buildings exist than are currently allowed.
            bool hasPrerequisite = false;

            // Nothing is allowed yet and none is built. The label names the required building and
            // level, for example the required building at level 3, or stays empty when
            // nextRequiredBuildingLevel is 0 or less.
            if (buildingPrerequesite.currentAllowedBuildings <= 0 && buildingPrerequesite.currentBuildings == 0)
            {
                hasPrerequisite = false;

                if (buildingPrerequesite.nextRequiredBuildingLevel > 0)
                {
                    RequirementLabel.text = LocalizationUtil.LocPrint(
                        "TXT_STORE_BUILDING_REQUIRED",
                        Localization.Get(BuildingTemplateModel.Instance().GetTemplateByName(buildingPrerequesite.requiredBuildingName).FindDefinitionForMaxLevel().LocName),
                        LocalizationUtil.LocalizeNumber(buildingPrerequesite.nextRequiredBuildingLevel)
                        );
                }
                else
                {
                    RequirementLabel.text = string.Empty;
                }

                RequirementLabel.gameObject.SetActive( true );
                BuiltLabel.gameObject.SetActive( false );
                InstanceCountLabel.gameObject.SetActive( false );
            }
            else if (purchaseOption.Definition.MinPopulation > World.GetInstance().Population.TotalPopulation)
            {
                // The building limits allow this building, but the world's total population is
                // below the definition's MinPopulation, so the card shows that minimum as its
                // requirement.
                hasPrerequisite = false;

                RequirementLabel.text = LocalizationUtil.LocPrint(
                        "TXT_STORE_POPULATION_REQUIRED",
                        LocalizationUtil.LocalizeNumber(purchaseOption.Definition.MinPopulation)
                        );

                RequirementLabel.gameObject.SetActive(true);
                BuiltLabel.gameObject.SetActive(false);
                InstanceCountLabel.gameObject.SetActive(false);
            }
            else
            {
                // For example, 2 built with 3 allowed gives true and the label "2/3". With 3 built
                // and 3 allowed it is false.
                hasPrerequisite = buildingPrerequesite.currentBuildings < buildingPrerequesite.currentAllowedBuildings;
				
                // At the cap, the built count is still shown when the current allowance already
                // equals maxEverBuildings. Otherwise the requirement label below offers the next
                // required building level.
                if ( hasPrerequisite || (buildingPrerequesite.currentAllowedBuildings == buildingPrerequesite.maxEverBuildings ) )
                {
                    if (hasPrerequisite)
                    {
                        InstanceCountLabel.text = LocalizationUtil.LocPrint(
                                "TXT_FRACTION",
                                LocalizationUtil.LocalizeNumber(buildingPrerequesite.currentBuildings),
                                LocalizationUtil.LocalizeNumber(buildingPrerequesite.currentAllowedBuildings)
                                );

                    }
                    else
                    {
                        InstanceCountLabel.text = LocalizationUtil.LocPrint(
                            "TXT_FRACTION_WITH_MAX",
                            LocalizationUtil.LocalizeNumber(buildingPrerequesite.currentBuildings),
                            LocalizationUtil.LocalizeNumber(buildingPrerequesite.currentBuildings)
                            );
                    }

                    RequirementLabel.gameObject.SetActive( false );
                    BuiltLabel.gameObject.SetActive( true );
                    InstanceCountLabel.gameObject.SetActive( true );
                }
                else
                {
                    // The current allowance is used up but more can be unlocked, so the card names
                    // the building and level that raise the limit.
                    RequirementLabel.text = LocalizationUtil.LocPrint(
                        "TXT_STORE_BUILDING_REQUIRED",
                        Localization.Get(BuildingTemplateModel.Instance().GetTemplateByName(buildingPrerequesite.requiredBuildingName).FindDefinitionForMaxLevel().LocName),
                        LocalizationUtil.LocalizeNumber(buildingPrerequesite.nextRequiredBuildingLevel)
                        );

                    RequirementLabel.gameObject.SetActive( true );
                    BuiltLabel.gameObject.SetActive( false );
                    InstanceCountLabel.gameObject.SetActive( false );
                }
            }
			
			// Build time is formatted the same way whether the card ends up locked or unlocked.
			ConstructionTimeLabel.text = LocalizationUtil.TimeToString( purchaseOption.Definition.BuildTime );
			
			// Show Card Front Based on Locked Status
			
			if ( hasPrerequisite )
			{
				// Unlocked styling uses the category backing and enables the purchase button. The
				// discount button is enabled only when the discounted cost is affordable. The cost
				// colour follows the order free, then affordable, then unaffordable.
				FrontBacking.sprite2D = UISpriteManager.Instance.FindSprite( ASSET_STORE_BUILDING_BUTTON_PREFIX + categoryAssetId );
				BackBacking.sprite2D = UISpriteManager.Instance.FindSprite( ASSET_STORE_BUILDING_BUTTON_PREFIX + categoryAssetId );
                ButtonReference.isEnabled = true;
                DiscountButtonReference.isEnabled = mCanAffordDiscountedCost;

                FrontNameLabel.color = COLOUR_TEXT_AVAILABLE;
                FrontNameLabel.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
				
				if( isAffordable )
				{
                    CostLabel.color = COLOUR_TEXT_FREE;
                    CostLabel.effectColor = COLOUR_TEXT_OUTLINE_FREE;
                }
                else if (mCanAffordCost)
				{
                    CostLabel.color = COLOUR_TEXT_AVAILABLE;
                    CostLabel.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
                }
				else
				{
					CostLabel.color = COLOUR_TEXT_UNAFFORDABLE;
					CostLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
				}
				
				if( mCanAffordDiscountedCost )
				{
                    DiscountCostLabel.color = COLOUR_TEXT_AVAILABLE;
                    DiscountCostLabel.effectColor = COLOUR_TEXT_OUTLINE_AVAILABLE;
                }
			    else
				{
					DiscountCostLabel.color = COLOUR_TEXT_UNAFFORDABLE;
					DiscountCostLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
				}
				
                BuiltLabel.color = Color.white;
                InstanceCountLabel.color = Color.white;
                ConstructionTimeLabel.color = Color.white;

                FrontBloom.gameObject.SetActive( true ); 
				
				foreach( UiSpriteGrayscaleSwitcher grayScaleSwither in GrayScaleSwitchers )
				{
					grayScaleSwither.SetGrayscale( false );
				}

                PortraitImage.material = SpriteManager.Instance.DefaultMaterial;
                PortraitImageBase.material = SpriteManager.Instance.DefaultMaterial;
                PortraitImageFeature.material = SpriteManager.Instance.DefaultMaterial;
            }
			else
			{
				// Locked styling uses the "sbb_locked" backing, disables both buttons and greys
				// the text and portraits. The cost labels still turn the unaffordable colour when
				// their price can't be met.
				FrontBacking.sprite2D = UISpriteManager.Instance.FindSprite( "sbb_locked" );
				BackBacking.sprite2D = UISpriteManager.Instance.FindSprite( "sbb_locked" );
				ButtonReference.isEnabled = false;
                DiscountButtonReference.isEnabled = false;

                FrontNameLabel.color = COLOUR_TEXT_UNAVAILABLE;
                FrontNameLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
				
				if( mCanAffordCost )
				{
                    CostLabel.color = COLOUR_TEXT_UNAVAILABLE;
                    CostLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
                }
				else
				{
					CostLabel.color = COLOUR_TEXT_UNAFFORDABLE;
					CostLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
				}
				
				if( mCanAffordDiscountedCost )
				{
					DiscountCostLabel.color = COLOUR_TEXT_UNAVAILABLE;
					DiscountCostLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
				}
			    else
				{
					DiscountCostLabel.color = COLOUR_TEXT_UNAFFORDABLE;
					DiscountCostLabel.effectColor = COLOUR_TEXT_OUTLINE_UNAVAILABLE;
				}
				
                BuiltLabel.color = COLOUR_TEXT_UNAVAILABLE;
                InstanceCountLabel.color = COLOUR_TEXT_UNAFFORDABLE;
                ConstructionTimeLabel.color = COLOUR_TEXT_UNAVAILABLE;

                FrontBloom.gameObject.SetActive( false ); 
				
				foreach( UiSpriteGrayscaleSwitcher grayScaleSwither in GrayScaleSwitchers )
				{
					grayScaleSwither.SetGrayscale( true );
				}

                // Switching to the grayscale material here is why the combine materials are set up
                // again just below, after InitializeSprites already set them up once with the
                // earlier materials.
                PortraitImage.material = SpriteManager.Instance.GrayscaleMaterial;
                PortraitImageBase.material = SpriteManager.Instance.GrayscaleMaterial;
                PortraitImageFeature.material = SpriteManager.Instance.GrayscaleMaterial;
            }

            // force the materials on the combine children based on the new material values
            SpriteManager.Instance.SetupCombineMaterials(PortraitImage, null);
            SpriteManager.Instance.SetupCombineMaterials(PortraitImageBase, null);
            SpriteManager.Instance.SetupCombineMaterials(PortraitImageFeature, null);

            CardFlipAnimation.FrontSide.transform.rotation = new Quaternion();
        }

        /// <summary>
        /// Enables all three portrait layers. HidePortraits below is its counterpart.
        /// </summary>
        public void ShowPortraits()
        {
            PortraitImage.gameObject.SetActive(true);
            PortraitImageBase.gameObject.SetActive(true);
            PortraitImageFeature.gameObject.SetActive(true);
        }

        public void HidePortraits()
        {
            PortraitImage.gameObject.SetActive(false);
            PortraitImageBase.gameObject.SetActive(false);
            PortraitImageFeature.gameObject.SetActive(false);
        }

        /// <summary>
        /// The active state must change before the reposition, because UpdateDiscountButtonPosition
        /// reads activeSelf.
        /// </summary>
        private void HideDiscountButton()
        {
            DiscountButtonReference.gameObject.SetActive(false);

            UpdateDiscountButtonPosition();
        }

        private void ShowDiscountButton()
        {
            DiscountButtonReference.gameObject.SetActive(true);

            UpdateDiscountButtonPosition();
        }
		
        /// <summary>
        /// With the discount button active, the purchase button goes back to its original local x.
        /// With it hidden, the purchase button is moved in world space to FrontBacking's x. Before
        /// Awake this does nothing.
        /// </summary>
        private void UpdateDiscountButtonPosition()
        {
            if (mAwoken)
            {
                if (DiscountButtonReference.gameObject.activeSelf)
                {
                    Vector3 pos = ButtonReference.gameObject.transform.localPosition;
                    pos.x = mOriginalButtonX;
                    ButtonReference.gameObject.transform.localPosition = pos;
                }
                else
                {
                    Vector3 pos = ButtonReference.gameObject.transform.position;

                    // quck and dirty means of moving center to front
                    pos.x = FrontBacking.transform.position.x;

                    ButtonReference.gameObject.transform.position = pos;
                }
            }
        }

        /// <summary>
        /// Tapping the background only flips a card that shows its back. A card showing its front
        /// is left as it is.
        /// </summary>
        public void OnBackgroundPressed()
		{
            if ( CardFlipAnimation.CurrentSide == AnimCardFlip.Side.Back )
            {
			    CardFlipAnimation.Flip();
            }
		}

        /// <summary>
        /// When the resources fall short and the top-up cost is positive, the popup calls
        /// PurchasePCSupplementedBuilding by name on confirmation. In every other case the purchase
        /// goes straight to the Store, which decides whether it succeeds.
        /// </summary>
        public void OnPurchaseButtonPressed()
        {
            if ( !mCanAffordCost && mSupplementedPremiumCurrencyCost > 0 )
            {
                mStoreRef.Navigator.ShowConfirmationPopupSpendPremiumCurrency( LocalizationUtil.LocPrint("TXT_POPUP_SUPPLEMENT_RESOURCE_WITH_PC_TITLE"),
                                                                   LocalizationUtil.LocPrint("TXT_POPUP_SUPPLEMENT_RESOURCE_WITH_PC_MSG"),
                                                                   mSupplementedPremiumCurrencyCost,
                                                                   new EventDelegate(this,"PurchasePCSupplementedBuilding"),
                                                                   null  );
            }
            else
            {
                AttemptPurchase( false );
            }
        }

        public void OnDiscountPurchaseButtonPressed()
        {
            // Premium-currency price of the discounted purchase, taken from tuning with a default
            // of 0.
            int pcCost = TuningVariables.Instance().GetVariableAsInt( "Discount PC Cost Amount", 0 );
            
            // When the discounted resource cost can't be met, the press only plays the click
            // sound.
            if ( mCanAffordDiscountedCost )
            {
                if( World.GetInstance().ResourceManager.PremiumCurrencyBalance >= pcCost )
                {
                    mStoreRef.Navigator.ShowConfirmationPopupSpendPremiumCurrency( LocalizationUtil.LocPrint("TXT_POPUP_PURCHASE_DISCOUNTED_BUILDING_TITLE"),
                                                                        LocalizationUtil.LocPrint("TXT_POPUP_PURCHASE_DISCOUNTED_BUILDING_MSG"),
                                                                        pcCost,
                                                                        new EventDelegate(this,"PurchaseDiscountedBuilding"),
                                                                        null  );
                }
                else
                {
                    // The store is hidden before the insufficient-currency popup is shown.
                    mStoreRef.Hide();
                    // We can afford it but we don't have enough PC
                    mStoreRef.Navigator.ShowPopupInsufficientPremiumCurrency( null, null );
                }
            }

            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick, null);
        }

        /// <summary>
        /// Flips the card whichever side is showing. OnBackgroundPressed flips only from the back.
        /// </summary>
        public void OnInfoButtonPressed()
        {
		    CardFlipAnimation.Flip();

            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick, null);
        }
				
		/// <summary>
		/// The Store receives this card's index and whether the discounted price was requested.
		/// </summary>
		private void AttemptPurchase( bool requestDiscount )
		{	
			mStoreRef.OnStoreButtonPressed( mButtonIndex, requestDiscount );
		}

        /// <summary>
        /// Resolves up to three sprite layers for the level-one building (main, base and one
        /// feature) and gives all three the same scale and anchor. Only the feature layer gets an
        /// extra y offset.
        /// </summary>
        private void InitializeSprites( PurchaseOptionBuilding purchaseOption )
		{
            string prefix = purchaseOption.Definition.SpritePrefix;
            // The night suffix applies only to the turret and anim sprite names.
            string nightFix = SpriteManager.Instance.IsNightManager ? "_night" : string.Empty;
            string turretLevelFrame = ASSET_LVL1_TURRET_FRAME;

            if (purchaseOption.Definition.Name == "Machine Gun")
            {
                turretLevelFrame = ASSET_LVL1_MG_FRAME;
            }

            Sprite mainSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_LVL1_MAIN_POSTFIX);
            Sprite baseSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_LVL1_BASE_POSTFIX);
            Sprite turretSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_LVL1_TURRET_POSTFIX + nightFix + turretLevelFrame);
            Sprite animEmitterSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_LVL1_ANIM_POSTFIX + nightFix + ASSET_LVL1_ANIM_FRAME);

            Sprite featureSprite = null;
            float yOffset = 0;

            // A turret sprite takes precedence over an animation emitter sprite. A sprite named
            // "missing" is treated as not found.
            if (turretSprite != null && turretSprite.name != "missing") // Machinegun turret
            {
                featureSprite = turretSprite;

                if (purchaseOption.Definition.Name == "Machine Gun")	// turret w/ MG body combo
                {
                    yOffset = SPRITE_TO_UI_TURRET_OFFSET;
                }
            }
            else if (animEmitterSprite != null && animEmitterSprite.name != "missing")	// Building body AND animation emitter (Furnace center)
            {
                featureSprite = animEmitterSprite;
            }

            // A base sprite named "missing" is cleared so no placeholder is drawn. The main sprite
            // is not filtered this way.
            if (baseSprite != null && baseSprite.name == "missing")
            {
                baseSprite = null;
            }

            // UI Image Adjustments
            float originXPercent = 1 - (float)purchaseOption.Definition.Width / (float)(purchaseOption.Definition.Height + purchaseOption.Definition.Width);
            // Base scale of 20 on both axes. Traps get 40, and buildings with a Height+Width sum
            // of at most 5 get 26.
            Vector3 uiScale = new Vector3(20f, 20f, 1);

            // Special Considerations for walls and spin.
            float buildingBoundsSum = purchaseOption.Definition.Height + purchaseOption.Definition.Width;
            if (purchaseOption.Definition.Name == "BombTrap" || purchaseOption.Definition.Name == "SpinTrap")
            {
                uiScale *= IMAGE_FIREWORKS_SCALE_FACTOR;
            }
            else if (buildingBoundsSum <= IMAGE_SMALL_BUILDING_DIMENSION_SUM)
            {
                uiScale *= IMAGE_SMALL_BUILDING_SCALE_FACTOR;
            }

            PortraitImage.sprite = mainSprite;
            PortraitImage.transform.localScale = uiScale;
            // For example, a Height+Width sum of 5 gives y = -200 + (1 - 5/12) * 200 ≈ -83.3. A
            // sum of 12 gives -200.
            PortraitImage.transform.localPosition = new Vector3(
                (originXPercent - 0.5f) * IMAGE_DEFAULT_WIDTH,
                -IMAGE_DEFAULT_DIMENSIONS_OFFSET + (1 - buildingBoundsSum / LARGEST_BUILDING_DIMENSION_SUM) * IMAGE_DEFAULT_DIMENSIONS_OFFSET,
                0 );
            PortraitImage.sortingLayerID = kSortingLayerId;
            PortraitImage.sortingOrder = kSortingLayerDepthMain;
            
            // Apply base centered at building center
            PortraitImageBase.sprite = baseSprite;
            PortraitImageBase.transform.localScale = uiScale;
            PortraitImageBase.transform.localPosition = new Vector3(
                (originXPercent - 0.5f) * IMAGE_DEFAULT_WIDTH,
                -IMAGE_DEFAULT_DIMENSIONS_OFFSET + (1 - buildingBoundsSum / LARGEST_BUILDING_DIMENSION_SUM) * IMAGE_DEFAULT_DIMENSIONS_OFFSET,
                0);
            PortraitImageBase.sortingLayerID = kSortingLayerId;
            PortraitImageBase.sortingOrder = kSortingLayerDepthBase;

            // Apply feature such as turrets, animations
            PortraitImageFeature.sprite = featureSprite;
            PortraitImageFeature.transform.localScale = uiScale;
            // Uses the same anchor as the other two layers, plus yOffset, which is 180 only for
            // the Machine Gun turret.
            PortraitImageFeature.transform.localPosition = new Vector3(
                (originXPercent - 0.5f) * IMAGE_DEFAULT_WIDTH,
                -IMAGE_DEFAULT_DIMENSIONS_OFFSET + (1 - buildingBoundsSum / LARGEST_BUILDING_DIMENSION_SUM) * IMAGE_DEFAULT_DIMENSIONS_OFFSET + yOffset,
                0);
            PortraitImageFeature.sortingLayerID = kSortingLayerId;
            PortraitImageFeature.sortingOrder = kSortingLayerDepthFeature;

            // force the materials on the combine children based on the new material values
            SpriteManager.Instance.SetupCombineMaterials(PortraitImage, null);
            SpriteManager.Instance.SetupCombineMaterials(PortraitImageBase, null);
            SpriteManager.Instance.SetupCombineMaterials(PortraitImageFeature, null); 
		}

        /// <summary>
        /// Calls Attempt Purchase with true for Use Discount. Exists for ScreenManager callback
        /// </summary>
        public void PurchaseDiscountedBuilding()
        {
            // Invoked by name through the EventDelegate built in OnDiscountPurchaseButtonPressed,
            // so renaming this method breaks the popup callback.
            AttemptPurchase( true );
        }

        /// <summary>
        /// Calls Attempt Purchase with false for Use Discount. Exists for ScreenManager callback
        /// </summary>
        public void PurchasePCSupplementedBuilding()
        {
            // Invoked by name through the EventDelegate built in OnPurchaseButtonPressed, once the
            // player confirms spending the top-up cost.
            AttemptPurchase( false );
        }
	}
}
