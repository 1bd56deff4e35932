/*
 * Shows one unit choice in the training menu, with portrait, level, cost and resource icon when
 * the unit is available, or a grayscale portrait and a town hall requirement when it is not.
 * Initialize stores the slot index and owning menu; presses and releases are then forwarded to
 * that menu by index, and SetNumUnitsQueued updates the queued count label.
 */
using UnityEngine;

namespace TorviVia
{
    public class UiUnitTrainingMenuButton : ActivatedBehavior
    {

        private const string ASSET_PREFIX_PORTRAIT = "ui_unit_portrait_small_";
        private const string ASSET_ICON_AMMO = "ui_icon_ammo";
        private const string ASSET_ICON_STEEL = "ui_icon_steel";

        public UI2DSprite Portrait;
        public UILabel LevelLabel;
        public UILabel UnitCountLabel;
        public UILabel CostLabel;
        public UI2DSprite CostIcon;
        public UILabel RequirementLabel;
        public UIWidget CostContainer;
        public UiSpriteGrayscaleSwitcher[] PortraitGrayscaleSwitcher;

        private UiUnitTrainingMenu mMenu;
        private int mIndex;
        private UnitDefinition mDefinition;

        /// <summary>
        /// Subscribing here and unsubscribing in OnDeactivated pairs the handler with activation,
        /// so repeated activation does not add duplicate press handlers.
        /// </summary>
        override protected void OnActivated()
        {
            UIEventListener.Get(gameObject).onPress += OnButtonPressed;
        }

        override protected void OnDeactivated()
        {
            UIEventListener.Get(gameObject).onPress -= OnButtonPressed;
        }

        /// <summary>
        /// The index is what the menu receives back on press, so it must match the menu's own
        /// ordering of definitions.
        /// </summary>
        public void Initialize(int index, UnitDefinition definition, UiUnitTrainingMenu menu, bool isAvailable, int requiredTownHallLevel)
        {
            mIndex = index;
            mDefinition = definition;
            mMenu = menu;
            // The portrait asset name is the small portrait prefix followed by the definition's
            // UiAssetId.
            Portrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_PREFIX_PORTRAIT + definition.UiAssetId);

            // The queued count is cleared on every Initialize and only filled again by
            // SetNumUnitsQueued.
            UnitCountLabel.text = "";
            if (isAvailable)
            {
                // Level 1 shows a blank label, so only level 2 and above display a number.
                LevelLabel.text = (definition.Level > 1) ? definition.Level.ToString() : "";
                CostLabel.text = definition.BuildCosts.PrimaryResourceCount.ToString();
                // Only Ammo and Steel have icons here; any other resource type leaves the icon
                // sprite as it was.
                switch(definition.BuildCosts.PrimaryResource)
                {
                    case ResourceType.Ammo:
                        CostIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_AMMO);
                        break;
                    case ResourceType.Steel:
                        CostIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ICON_STEEL);
                        break;
                }
                for(int i = 0; i < PortraitGrayscaleSwitcher.Length; ++i)
                {
                    PortraitGrayscaleSwitcher[i].SetGrayscale(false);
                }
                RequirementLabel.gameObject.SetActive(false);
                LevelLabel.gameObject.SetActive(true);
                CostContainer.gameObject.SetActive(true);
            }
            else
            {
                // The locked view shows the required town hall level through the localized unlock
                // text and hides level and cost.
                RequirementLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_UNLOCKED_AT", requiredTownHallLevel.ToString());
                RequirementLabel.gameObject.SetActive(true);
                LevelLabel.gameObject.SetActive(false);
                CostContainer.gameObject.SetActive(false);
                for(int i = 0; i < PortraitGrayscaleSwitcher.Length; ++i)
                {
                    PortraitGrayscaleSwitcher[i].SetGrayscale(true);
                }
            }
        }

        public void SetNumUnitsQueued(int numUnits)
        {
            // Zero or a negative count shows nothing; 3 is shown through the localized times
            // format.
            if (numUnits <= 0)
            {
                UnitCountLabel.text = "";
            }
            else
            {
                UnitCountLabel.text = LocalizationUtil.LocPrint("TXT_TIMES_NUMBER", numUnits.ToString());
            }
        }

        /// <summary>
        /// A press and its release are both forwarded, so the menu can tell when the press ends.
        /// </summary>
        public void OnButtonPressed(GameObject go, bool isPressed)
        {
            if (isPressed)
            {
                mMenu.OnTrainUnitButtonPressed(mIndex);
            }
            else
            {
                mMenu.OnTrainUnitButtonReleased();
            }
        }

        public void OnInfoButtonPressed()
        {
            mMenu.OnUnitInfoButtonPressed(mIndex);
        }

        public UnitDefinition UnitDefinition
        {
            get { return this.mDefinition; }
        }
    }

}
