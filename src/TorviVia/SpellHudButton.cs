/*
 * A single spell slot on the spell HUD. Initialize binds a spell, picks the icon and backing
 * sprites, decides whether the ammo counter shows, and starts in the available look. Each UpdateUi
 * call syncs the pulse animation to the spell's primed flag, refreshes the ammo label, and
 * switches among the depleted, cooldown and available looks. The three mIsDisplaying flags record
 * the current look, so each Show method runs only on a change, while the cooldown bar width is
 * recomputed on every call. InitializeEmpty hides the slot instead, and OnButtonPressed passes the
 * slot id to the owning hud when IsEnabled is set.
 */
using UnityEngine;

namespace TorviVia
{
	//this class is used by the SpellHud (as a button) for spells individually
    //it handles the UI of a single spell button, and UI changes (Cooldown/primed states, enabled/disabled, etc.)
	public class SpellHudButton : MonoBehaviour
	{
        public UI2DSprite Backing;
        public UI2DSprite Icon;
        public UI2DSprite EmptyBacking;
        public UiSpriteGrayscaleSwitcher BackingGrayscaleSwitcher;
        public UiSpriteGrayscaleSwitcher IconGrayscaleSwitcher;
        public TweenScale PulseAnim;
        public UI2DSprite AmmoContainer;
        public UILabel AmmoLabel;
        public UI2DSprite CooldownBar;
        /// <summary>
        /// Width in UI units of the cooldown bar when the timer is full; UpdateUi scales it in
        /// proportion to the time left.
        /// </summary>
        public float CooldownBarMaxWidth = 100.0f;

        private SpellHud mSpellHudRef;
        /// <summary>
        /// Slot id handed back to SpellHud.OnButtonPressed so the hud can tell which slot was
        /// pressed.
        /// </summary>
        private int mButtonId;
        private bool mIsPulsing;
        /// <summary>
        /// Each Show*State method sets one of these three flags and clears the other two; UpdateUi
        /// checks them so a look is applied once per transition rather than on every call.
        /// </summary>
        private bool mIsDisplayingCooldown;
        private bool mIsDisplayingDepleted;
        private bool mIsDisplayingAvailable;
        private Spell mSpell;
        private Color mDepletedTextColour;
        private Color mRegularTextColour;
        /// <summary>
        /// Last count written to AmmoLabel; UpdateUi compares it with the spell's CurrentAmmo and
        /// rebuilds the label text only when they differ.
        /// </summary>
        private int mDisplayedAmmo;

        private UISpriteManager mUiSpriteManager;


        /// <summary>
        /// Prefix joined to the template's UiAssetId to build the icon sprite name.
        /// </summary>
        private static string ASSET_TYPE = "si_";
        
		//This initializes the HUD button
		public void Initialize(SpellHud spellHud, int id, Spell spell, UISpriteManager uiSpriteManager)
		{
			mSpell = spell;
            mUiSpriteManager = uiSpriteManager;
            Icon.sprite2D = mUiSpriteManager.FindSprite(ASSET_TYPE + mSpell.SpellTemplate.UiAssetId);//set icon
            mSpellHudRef = spellHud;
			mButtonId = id;
			mIsPulsing = false;
            // mIsPulsing was just cleared, and EnablePulseAnim only resets the tween when the flag
            // changes, so the tween is rewound here.
            PulseAnim.ResetToBeginning();
            mDepletedTextColour = Color.red;
            mRegularTextColour = Color.white;
            // Seeds the cached count, so the first UpdateUi rewrites the label only if ammo
            // changed after Initialize.
            mDisplayedAmmo = mSpell.CurrentAmmo;

            //setup ammo visibility/display
            if (mSpell.SpellTemplate.IsAmmunitionUnlimited)
            {
                AmmoContainer.gameObject.SetActive(false);
            }
            else if (mSpell.SpellTemplate.ReloadingType == SpellDefinition.ReloadType.Constant &&
                mSpell.HighestAvailableSpellLevelDefinition.AmmunitionMagazineSize <= 1)
            {
                // Constant-reload spells whose highest available level has a magazine of at most
                // one also hide the counter. UpdateUi checks only IsAmmunitionUnlimited, so it
                // still updates the label text while the counter is hidden.
                AmmoContainer.gameObject.SetActive(false);
            }
            else
            {
                AmmoLabel.text = mDisplayedAmmo.ToString();
                AmmoLabel.color = mRegularTextColour;
                AmmoContainer.gameObject.SetActive(true);
            }

            //initialize display state
            mIsDisplayingDepleted = false;
            // Clears the state cache before the first look is applied; ShowAvailableState then
            // sets mIsDisplayingAvailable.
            mIsDisplayingCooldown = false;
            EmptyBacking.gameObject.SetActive(false);
            // The backing sprite name is UiUtil's prefix for this asset id with "_default"
            // appended.
            Backing.sprite2D = mUiSpriteManager.FindSprite(UiUtil.GetSpritePrefixForDecoyBacking(mSpell.SpellTemplate.UiAssetId) + "_default");//give it default background asset


            ShowAvailableState();
		}//end Initialize

        //this initializes the button to display it as empty (regardless of whether it's assigned or not)
        public void InitializeEmpty()
        {
            // Only toggles objects and leaves the spell and display flags as they are; UpdateUi
            // reads mSpell, so it needs Initialize to have run first.
            ShowEmptyState();
        }//end InitializeEmpty

        //this is what handles the cooldown/depleted display code
        public void UpdateUi()
        {
			// Runs on every update; EnablePulseAnim ignores a repeated value, so the tween
			// restarts only when IsPrimed changes.
			EnablePulseAnim(mSpell.IsPrimed);

            //update displayed ammo
            if (!mSpell.SpellTemplate.IsAmmunitionUnlimited && mSpell.CurrentAmmo != mDisplayedAmmo)
            {
                mDisplayedAmmo = mSpell.CurrentAmmo;
                AmmoLabel.text = mDisplayedAmmo.ToString();
            }

            //update cooldown/depleted display
            if (mSpell.IsDepleted || !mSpell.IsAvailable())
            {
                // A depleted or unavailable spell takes precedence over any timer, and the
                // depleted look is applied only on entering this state.
                if (!mIsDisplayingDepleted)
                {
                    ShowDepletedState();
                }
            }
            else
            {
                // The cooldown timer is the default. While the magazine is empty and the reload
                // timer is longer, the bar tracks the reload instead. Example: cooldown 0.5, ammo
                // 0, reload timer 2.0 with ReloadTime 4 gives timer 2 and max 4, so the bar is at
                // half width.
                float timer = mSpell.CooldownTimer;
                float maxTimerState = mSpell.HighestAvailableSpellLevelDefinition.Cooldown;

                if (!mSpell.SpellTemplate.IsAmmunitionUnlimited && mSpell.CurrentAmmo <= 0 && mSpell.ReloadTimer > timer)
                {
                    timer = mSpell.ReloadTimer;
                    maxTimerState = mSpell.HighestAvailableSpellLevelDefinition.ReloadTime;    
                }

                if (timer > 0)
                {
                    if (!mIsDisplayingCooldown)
                    {
                        ShowCooldownState();
                    }

                    // Example: max width 100, timer 1.2 of 3 gives 100 × 0.4 = 40. CeilToInt keeps
                    // any positive remaining time at least 1 unit wide.
                    CooldownBar.width = Mathf.CeilToInt(CooldownBarMaxWidth * (timer / maxTimerState));
                }
                else if (!mIsDisplayingAvailable)
                {
                    // Reached once the timer is zero or below; this restores the normal colours
                    // and hides the bar, once per transition.
                    ShowAvailableState();
                }
            }
        }//end UpdateUi


        //use this to control whether the button has the bouncing pulse anim (for primed state)
		public void EnablePulseAnim(bool flag)
		{
			// Acts only on a change of state, so repeated calls with the same flag leave a running
			// tween alone.
			if(flag == true && !mIsPulsing)
			{
				PulseAnim.enabled = true;
				// Restarts from the first frame each time the spell becomes primed.
				PulseAnim.ResetToBeginning();
				PulseAnim.PlayForward();
				mIsPulsing = true;
			}
			else if(flag == false && mIsPulsing)
			{
				// Rewinds the tween, then disables it so it stops updating.
				PulseAnim.ResetToBeginning();
				PulseAnim.enabled = false;
				mIsPulsing = false;
			}
		}//end EnablePulseAnim

		//what happens when pressed
		public void OnButtonPressed()
		{
			// IsEnabled defaults to false, so presses are ignored until a caller sets it. A null
			// hud reference, as before Initialize, also drops the press.
			if(IsEnabled && mSpellHudRef != null)
			{
				mSpellHudRef.OnButtonPressed(mButtonId);
			}
		}//end OnButtonPressed

        //DISPLAY-RELATED CODE:

        private void ShowDepletedState()
        {
            //update display for depleted state
            BackingGrayscaleSwitcher.SetGrayscale(true);
            IconGrayscaleSwitcher.SetGrayscale(true);
            // The depleted look shows no timer, so the bar is hidden.
            CooldownBar.gameObject.SetActive(false);
            // Red ammo text marks the depleted state; ShowAvailableState restores white, while
            // ShowCooldownState leaves the colour as it is.
            AmmoLabel.color = mDepletedTextColour;
            mIsDisplayingAvailable = false;
            mIsDisplayingCooldown = false;
            mIsDisplayingDepleted = true;

            // Only ShowEmptyState switches the backing and icon off. Each spell look turns both
            // back on, using the backing's state as the check for both.
            if (!Backing.gameObject.activeSelf)
            {
                Backing.gameObject.SetActive(true);
                Icon.gameObject.SetActive(true);
            }
        }//end ShowDepletedState


        private void ShowCooldownState()
        {
            //update display for cooldown state
            IconGrayscaleSwitcher.SetGrayscale(true);
            // Unlike the depleted look, this keeps the backing's grayscale and the ammo colour
            // unchanged; only the icon is grayed.
            CooldownBar.gameObject.SetActive(true);
            mIsDisplayingAvailable = false;
            mIsDisplayingDepleted = false;
            mIsDisplayingCooldown = true;

            if (!Backing.gameObject.activeSelf)
            {
                Backing.gameObject.SetActive(true);
                Icon.gameObject.SetActive(true);
            }
        }//end ShowCooldownState


        private void ShowAvailableState()
        {
            //update display for available state
            BackingGrayscaleSwitcher.SetGrayscale(false);
            IconGrayscaleSwitcher.SetGrayscale(false);
            // The available look has no timer, so the bar is hidden.
            CooldownBar.gameObject.SetActive(false);
            AmmoLabel.color = mRegularTextColour;
            mIsDisplayingCooldown = false;
            mIsDisplayingDepleted = false;
            mIsDisplayingAvailable = true;

            if (!Backing.gameObject.activeSelf)
            {
                Backing.gameObject.SetActive(true);
                Icon.gameObject.SetActive(true);
            }
        }//end ShowAvailableState


        private void ShowEmptyState()
        {
            // Shows the empty backing, hides the spell visuals and the ammo counter, and blanks
            // the label. The display flags are not touched.
            EmptyBacking.gameObject.SetActive(true);
            Backing.gameObject.SetActive(false);
            Icon.gameObject.SetActive(false);
            AmmoContainer.gameObject.SetActive(false);
            AmmoLabel.text = string.Empty;
        }//end ShowEmptyState




        public Spell Spell
        {
            get { return mSpell; }
        }

        /// <summary>
        /// Defaults to false; it only gates OnButtonPressed.
        /// </summary>
        public bool IsEnabled
        {
            get;
            set;
        }
    }
}
