/*
 * Keeps a label over a hero and mirrors its level, name, health and stamina into child widgets.
 * Initialize stores the hero, fills the level and name text, prepares the health bar, lays out the
 * icon and name, then runs Update once so nothing waits for the next frame. Each Update follows
 * the hero's position, pushes health only when it has changed, pushes stamina every time, and
 * re-lays out the row when the name changes. ShowHealth, ShowStamina and HideBars choose the
 * visible bar. Reset hides the label and drops the hero, which sends Update into its full-bar
 * branch.
 */
using UnityEngine;

namespace TorviVia
{
    public class UiHeroLabel : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Horizontal space between the level icon and the name label, in the same units as the
        /// widget widths it is added to.
        /// </summary>
        private const int LEVEL_ICON_NAME_LABEL_GAP = 10;

        #endregion

        #region Members

        public UILabel NameLabel;
        public UILabel LevelLabel;
        public UI2DSprite LevelIcon;
        public UiHealthBar HealthBar;
        public UiFillMeter StaminaBar;
        /// <summary>
        /// Set by ShowHealth and cleared by ShowStamina and HideBars; Update reads it to decide
        /// whether a health change may show the health bar.
        /// </summary>
        private bool mIsHealthBarEnabled;
        private bool mIsStaminaBarEnabled;

        #endregion

        #region Properties

        public Hero CurrentHero
        {
            get;
            set;
        }

        #endregion

        #region Methodsp

        public void Initialize(Hero hero)
        {
            CurrentHero = hero;
            LevelLabel.text = LocalizationUtil.LocalizeNumber(hero.EntityDefinition.Level);
            NameLabel.text = hero.Stats.Name;

            HealthBar.Initialize(hero, true);

            AdjustElementPositions();
            // Called directly so that position and bars match the hero as soon as Initialize
            // returns.
            Update();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Reset()
        {
            Hide();
            CurrentHero = null;
        }

        public void Update()
        {
            if (CurrentHero != null)
            {
                gameObject.transform.position = CurrentHero.gameObject.transform.position;

                float newHealth = CurrentHero.EntityState.CurrentHealth;
                float newMaxHealth = CurrentHero.EntityState.TotalMaxHealth;

                // The 0.001 tolerance keeps float noise from reassigning and re-showing the bar
                // each frame; a change in either current or maximum health is enough.
                if (Mathf.Abs(HealthBar.Health - newHealth) > 0.001f || Mathf.Abs(HealthBar.MaxHealth - newMaxHealth) > 0.001f)
                {
                    HealthBar.Health = newHealth;
                    // Assigns the same TotalMaxHealth value that is compared above.
                    HealthBar.MaxHealth = newMaxHealth;
                    // Skipped after ShowStamina or HideBars, so a health change does not make the
                    // bar reappear in those modes.
                    if (mIsHealthBarEnabled)
                    {
                        HealthBar.Show();
                    }
                }
                StaminaBar.SetValue(CurrentHero.Stats.Stamina, CurrentHero.Stats.MaxStamina);
                // Comparing the text means the layout is only recomputed when the hero's name
                // actually changes.
                if (NameLabel.text != CurrentHero.Stats.Name)
                {
                    NameLabel.text = CurrentHero.Stats.Name;
                    AdjustElementPositions();
                }
                
            }
            else
            {
                // With no hero, both bars are pinned at 1 of 1, which is full.
                HealthBar.Health = 1;
                HealthBar.MaxHealth = 1;
                StaminaBar.SetValue(1, 1);
            }
            // Runs in both branches, so the health bar is refreshed even without a hero.
            HealthBar.UpdateExternal();
        }

		public void ShowHealth () 
        {
			HealthBar.gameObject.SetActive(true); 
			StaminaBar.gameObject.SetActive(false);
			mIsHealthBarEnabled = true;
			mIsStaminaBarEnabled = false;
		}
		public void ShowStamina ()
		{
			HealthBar.gameObject.SetActive(false); 
			StaminaBar.gameObject.SetActive(true);
			mIsHealthBarEnabled = false;
			mIsStaminaBarEnabled = true;
		}
		public void HideBars ()
		{
			HealthBar.gameObject.SetActive(false);
			StaminaBar.gameObject.SetActive(false);
			mIsHealthBarEnabled = false;
			mIsStaminaBarEnabled = false;
		}

        public void AdjustElementPositions()
        {
            // Half the row width; integer division drops an odd pixel. Example: icon 20, gap 10,
            // name 70 gives (20 + 10 + 70) / 2 = 50, so the icon's x is 10 - 50 = -40 and the
            // label's x is 30 - 50 = -20, centring the row around the label's origin.
            int totalWidth = (LevelIcon.width + LEVEL_ICON_NAME_LABEL_GAP + NameLabel.width) / 2;
            LevelIcon.transform.localPosition = new Vector3(LevelIcon.width / 2 - totalWidth, LevelIcon.transform.localPosition.y, LevelIcon.transform.localPosition.z);
            NameLabel.transform.localPosition = new Vector3(LevelIcon.width + LEVEL_ICON_NAME_LABEL_GAP - totalWidth, NameLabel.transform.localPosition.y, NameLabel.transform.localPosition.z);
        }

        #endregion
    }
}
