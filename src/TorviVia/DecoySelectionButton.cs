/*
 * Drives one selectable decoy spell button on the decoy selection screen. Initialize stores the
 * screen, index and spell definition, settles the availability, boost and pressed flags, and fills
 * the requirement and cost labels; UpdateSprites then turns those flags into the backing sprite,
 * checkmark, glow and grayscale. Presses are only reported back to the screen by index, and state
 * changes come back in through SetDepressed and SetBoosted, which redraw at once.
 */
using UnityEngine;

namespace TorviVia
{
    public class DecoySelectionButton : MonoBehaviour
    {
        // fields
        private bool mIsDepressed;
        private bool mIsHighlighted;
        private bool mIsAvailable;
        private bool mIsBoosted;
        private SpellDefinition mDecoyInfo;
        private int mButtonIndex;
        private UiDecoySelectionScreen mDecoySelectionScreenRef;
        private UISpriteManager mUiSpriteManager;

        // references
        public UI2DSprite Backing;
        public UiSpriteGrayscaleSwitcher BackingGrayscaleSwitcher;
        public UI2DSprite BoostedGlow;
        public UILabel CostLabel;
        public UI2DSprite PortraitImage;
        public UiSpriteGrayscaleSwitcher PortraitGrayscaleSwitcher;
        public UI2DSprite CostIcon;
        public BoxCollider ButtonCollider;
        public UI2DSprite Checkmark;
        public UILabel FueledLabel;
        public UILabel RequirementLabel;

        // properties
        public SpellDefinition SpellDefinition
        {
            get { return mDecoyInfo; }
            private set { mDecoyInfo = value; }
        }

        public bool IsDepressed
        {
            get { return mIsDepressed; }
            private set { mIsDepressed = value; }
        }

        public bool IsHighlighted
        {
            get { return mIsHighlighted; }
            private set { mIsHighlighted = value; }
        }

        public bool IsAvailable
        {
            get { return mIsAvailable; }
            private set { mIsAvailable = value; }
        }

        public bool IsBoosted
        {
            get { return mIsBoosted; }
            private set { mIsBoosted = value; }
        }

        // public members
        // ----------------------------------------------------------------

        static private string ASSET_TYPE_SPELL_ICON = "ssi_";

        /// <summary>
        /// Must run before any other method, since UpdateSprites and OnButtonPressed read the
        /// definition, sprite manager and screen stored here.
        /// </summary>
        public void Initialize(UiDecoySelectionScreen screenRef, int buttonIndex, SpellDefinition decoyInfo, ResourceManager resourceManager, bool isDepressed, bool isBoosted, bool isHighlighted, bool isAvailable, UISpriteManager spriteManager)
        {
            mDecoySelectionScreenRef = screenRef;
            mUiSpriteManager = spriteManager;
            
            mButtonIndex = buttonIndex;
            mDecoyInfo = decoyInfo;
            IsAvailable = isAvailable;

            // An unavailable decoy is never shown boosted or pressed, whatever the caller passes,
            // and shows the requirement label instead; FueledLabel is only toggled in the
            // available branch.
            if (isAvailable)
            {
                IsBoosted = isBoosted;
                IsDepressed = isDepressed;

                // visibility
                FueledLabel.gameObject.SetActive(isBoosted);
                RequirementLabel.gameObject.SetActive(false);
            }
            else
            {
                IsBoosted = false;
                IsDepressed = false;

                // update labels
                //   "Requires <building> Level <X>"
                BuildingDefinition building = BuildingTemplateModel.Instance().GetTemplateByName(decoyInfo.Template.RequiredBuildingName).FindDefinitionByLevel(1);
                RequirementLabel.text = LocalizationUtil.LocPrint("TXT_BUILDING_REQUIRED", new string[] { Localization.Get(building.LocName) });

                // visibility
                RequirementLabel.gameObject.SetActive(true);
            }

            SetHighlighted(isHighlighted);

            // update UI assets

            PortraitGrayscaleSwitcher.SetGrayscale(false);
            // Portrait name is the ASSET_TYPE_SPELL_ICON prefix plus the template's UiAssetId,
            // looked up through the UISpriteManager singleton.
            PortraitImage.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_TYPE_SPELL_ICON + decoyInfo.Template.UiAssetId);

            // update cost assets

            if (IsAvailable && decoyInfo.CastCostPremiumCurrency > 0)
            {
                // Cost label and icon appear together only for an available decoy whose premium
                // cast cost is above zero; otherwise both are hidden.
                CostLabel.text = decoyInfo.CastCostPremiumCurrency.ToString();
                CostLabel.gameObject.SetActive(true);
                CostIcon.gameObject.SetActive(true);
            }
            else
            {
                CostLabel.gameObject.SetActive(false);
                CostIcon.gameObject.SetActive(false);
            }

            UpdateSprites();
        }

        public void SetDepressed(bool flag)
        {
            IsDepressed = flag;
            UpdateSprites();
        }

        public void SetBoosted(bool flag)
        {
            IsBoosted = flag;
            UpdateSprites();
        }

        public void SetHighlighted(bool flag)
        {
            // Unlike the other setters this does not call UpdateSprites, so nothing in this class
            // draws the highlight.
            IsHighlighted = flag;
        }

        public void OnButtonPressed()
        {
            // The button changes none of its own state here; it only reports its index to the
            // screen.
            mDecoySelectionScreenRef.OnSelectionButtonPressed(mButtonIndex);
        }

        // private members
        // ----------------------------------------------------------------

        private void UpdateSprites()
        {
            // Grayscale is cleared first and set again at the end from IsAvailable, so backing and
            // portrait end up gray exactly when the decoy is unavailable.
            BackingGrayscaleSwitcher.SetGrayscale(false);

            // update backing
            if (IsDepressed)
            {
                // Backing name is the decoy-specific prefix from UiUtil plus "_check" when pressed
                // or "_default" otherwise.
                Backing.sprite2D = mUiSpriteManager.FindSprite(UiUtil.GetSpritePrefixForDecoyBacking(mDecoyInfo.Template.UiAssetId) + "_check");
            }
            else
            {
                Backing.sprite2D = mUiSpriteManager.FindSprite(UiUtil.GetSpritePrefixForDecoyBacking(mDecoyInfo.Template.UiAssetId) + "_default");
            }

            // update checkmark
            Checkmark.gameObject.SetActive(IsDepressed);
            BoostedGlow.gameObject.SetActive(IsBoosted);

            BackingGrayscaleSwitcher.SetGrayscale(!IsAvailable);
            PortraitGrayscaleSwitcher.SetGrayscale(!IsAvailable);
        }
    }
}
