/*
 * Manages one decoy slot that is either locked, unlocked and empty, or filled with a spell.
 * SetLocked and SetUnlocked switch which label shows and empty a filled slot; FillSlot unlocks,
 * stores the spell, indices and screen, and shows the equipped backing and portrait; ClearSlot
 * hides those and restores the label for the current lock state. Presses reach the screen only
 * while the slot is filled.
 */
using UnityEngine;

namespace TorviVia
{
    public class DecoySelectionSlot : MonoBehaviour
    {
        // fields
        private bool mIsLocked;
        private bool mIsFilled;
        private UiDecoySelectionScreen mScreenRef;
        private int mButtonIndex;
        private int mSlotIndex;
        private bool mIsBoosted;
        private SpellDefinition mSpellDefinition;

        // references

        public UILabel LockedLabel;
        public UILabel UnlockedLabel;
        public UI2DSprite InnerBacking;
        public UI2DSprite Portrait;

        // properties

        public bool IsLocked
        {
            get { return mIsLocked; }
            private set { mIsLocked = value; }
        }

        public bool IsFilled
        {
            get { return mIsFilled; }
            private set { mIsFilled = value; }
        }

        public int ButtonIndex
        {
            get { return mButtonIndex; }
            private set { mButtonIndex = value; }
        }

        public bool IsBoosted
        {
            get { return mIsBoosted; }
            private set { mIsBoosted = value; }
        }

        public SpellDefinition SpellDefinition
        {
            get { return mSpellDefinition; }
            private set { mSpellDefinition = value; }
        }

        // public members
        // ----------------------------------------------------------------

        public void SetLocked(int unlockTHLevel)
        {
            IsLocked = true;

            // The locked label shows unlockTHLevel through the TXT_DECOY_SLOT_UNLOCKED_AT string.
            LockedLabel.text = LocalizationUtil.LocPrint("TXT_DECOY_SLOT_UNLOCKED_AT", new string[] { unlockTHLevel.ToString() });
            LockedLabel.gameObject.SetActive(true);
            UnlockedLabel.gameObject.SetActive(false);

            // Locking a filled slot empties it, and ClearSlot then shows the locked label because
            // IsLocked is already true.
            if (mIsFilled)
            {
                ClearSlot();
            }
        }

        public void SetUnlocked()
        {
            IsLocked = false;

            LockedLabel.gameObject.SetActive(false);
            UnlockedLabel.gameObject.SetActive(true);

            if (mIsFilled)
            {
                ClearSlot();
            }
        }

        static private string ASSET_TYPE_SPELL_ICON = "si_";

        public void FillSlot(SpellDefinition def, UISpriteManager spriteManager, int buttonIndex, int slotIndex, bool isBoosted, UiDecoySelectionScreen screenRef)
        {
            mSpellDefinition = def;
            // SetUnlocked runs first so a slot that was already filled is cleared before the new
            // spell is drawn; UnlockedLabel is then hidden because the portrait takes its place.
            SetUnlocked();

            UnlockedLabel.gameObject.SetActive(false);
            mScreenRef = screenRef;
            mButtonIndex = buttonIndex;
            mSlotIndex = slotIndex;
            mIsBoosted = isBoosted;

            string backingSpriteName = UiUtil.GetSpritePrefixForDecoyBacking(def.Template.UiAssetId) + "_equipped";

            // The sprite is looked up only when none is set or its name differs, so refilling with
            // the same decoy skips the lookup.
            if (InnerBacking.sprite2D == null || InnerBacking.sprite2D.name != backingSpriteName)
            {
                InnerBacking.sprite2D = spriteManager.FindSprite(backingSpriteName);
            }

            InnerBacking.gameObject.SetActive(true);

            string p = ASSET_TYPE_SPELL_ICON + def.Template.UiAssetId;

            if (Portrait.sprite2D == null || Portrait.sprite2D.name != p)
            {
                Portrait.sprite2D = spriteManager.FindSprite(p);
            }
            Portrait.gameObject.SetActive(true);

            // Set last; OnButtonPressed only forwards while this is true and a screen has been
            // given.
            mIsFilled = true;
        }

        public void ClearSlot()
        {
            // Changes only visibility and mIsFilled; the stored definition, indices and boost flag
            // keep their last values.
            InnerBacking.gameObject.SetActive(false);
            Portrait.gameObject.SetActive(false);

            if (mIsLocked)
            {
                LockedLabel.gameObject.SetActive(true);
                UnlockedLabel.gameObject.SetActive(false);
            }
            else
            {
                LockedLabel.gameObject.SetActive(false);
                UnlockedLabel.gameObject.SetActive(true);
            }

            mIsFilled = false;
        }

        public void OnButtonPressed()
        {
            if (mIsFilled && mScreenRef != null)
            {
                mScreenRef.OnSlottedButtonPressed(mButtonIndex, mSlotIndex);
            }
        }
    }
}
