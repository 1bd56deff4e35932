/*
 * Draws an entity's health meter above it, with a primary value for current health and a secondary
 * value that catches up after a short delay. When fading is enabled, Show makes the meter fully
 * visible, UpdateExternal keeps it so for two seconds after the last health or max health
 * assignment, fades it over half a second, and then hides it. UpdateExternal also moves the meter
 * to the entity's position each call while the object is active.
 */
using UnityEngine;
using System;
using TorviVia;

public class UiHealthBar : MonoBehaviour
{
	private const int FADE_DELAY_IN_MILLISECONDS = 2000;
	private const int FADE_DURATION_IN_MILLISECONDS = 500;
    private const int DAMAGE_ANIM_DELAY_IN_MILLISECONDS = 200;
    private const int DAMAGE_ANIM_DURATION_IN_FRAMES = 10;
    private const string ASSET_METER_ZOMBIE_PREFIX = "ui_bar_solid_yellow";
    private const string ASSET_METER_HUMAN_PREFIX = "ui_bar_solid_green";
    private const string ASSET_METER_BUILDING_PREFIX = "ui_bar_solid_violet";

    public UiMeter Meter;
    public UIWidget MeterWidget;

    /// <summary>
    /// Entity whose position the meter follows; Reset clears it so following stops.
    /// </summary>
    private EntityBase mEntity;
    private float mCurrentHealth;
    private float mMaxHealth;
    /// <summary>
    /// Chosen at Initialize; when false, Show sets the meter once at full alpha and later updates
    /// move only the secondary value.
    /// </summary>
    private bool mShouldFade;
    private bool mShouldUpdateHealth;

    private UiAnimationStateBasic mFadeState;
	private DateTime mFadeStartTime = new DateTime(0);
	private DateTime mLastUpdateTime = new DateTime(0);

    public void Initialize(EntityBase entity, bool shouldFade)
    {
        // The check is Unity's object test, so a null or destroyed entity leaves the meter
        // untouched.
        if (entity)
        {
            this.mEntity = entity;
            // Health starts at the entity's total max health, so a new meter reads full.
            this.mCurrentHealth = entity.EntityState.TotalMaxHealth;
            this.mMaxHealth = entity.EntityState.TotalMaxHealth;
            this.transform.position = entity.transform.position;
            // Offsets the meter left by half its scaled width to centre it; a background width of
            // 100 gives x = -40, and y sits 100 above FloatTextHeight.
            this.Meter.transform.localPosition = new Vector3(-1 * this.Meter.BackgroundWidth / 2 * 0.8f, (this.mEntity.EntityDefinition.FloatTextHeight + 100));
            this.Meter.transform.localScale = new Vector3(0.8f, 0.8f);
            this.mShouldFade = shouldFade;
        
            this.Meter.Initialize();
            this.Meter.SetValue(1.0f,-1,-1);
            this.Meter.SetSecondaryValue(1.0f,-1,-1);

            // Zombies get the yellow bar, buildings the violet bar, and every other entity type
            // the green bar.
            if (entity.IsOfType(EntityType.Zombie))
            {
                this.Meter.SetPrimaryAsset(UiHealthBar.ASSET_METER_ZOMBIE_PREFIX);
            }
            else if (entity.IsOfType(EntityType.Building))
            {
                this.Meter.SetPrimaryAsset(UiHealthBar.ASSET_METER_BUILDING_PREFIX);
            }
            else
            {
                this.Meter.SetPrimaryAsset(UiHealthBar.ASSET_METER_HUMAN_PREFIX);
            }
        }
    }

    public void Reset()
    {
        this.Hide();
        this.mEntity = null;
    }

    public void Show()
    {
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        
        if (this.mShouldFade)
        {
            // Fading mode only arms the state machine here; UpdateExternal does the drawing.
            this.mFadeState = UiAnimationStateBasic.SHOWN;
            this.mShouldUpdateHealth = true;
        }
        else
        {
            this.MeterWidget.alpha = 1.0f;
            this.Meter.SetValue(this.mCurrentHealth, this.mMaxHealth, -1, -1);
        }
    }

    public void Hide()
    {
        this.MeterWidget.alpha = 0.0f;
        this.mShouldUpdateHealth = false;
        this.mFadeState = UiAnimationStateBasic.HIDDEN;
        // Snaps the secondary value to current health so no catch-up animation is still pending
        // when the meter is shown again.
        this.Meter.SetSecondaryValue(this.mCurrentHealth, this.mMaxHealth, -1, -1);
    }

    public void UpdateExternal()
    {
        if (this.mShouldUpdateHealth)
        {
            DateTime serverTime = ServerClock.Now;
            if (this.mFadeState == UiAnimationStateBasic.SHOWN)
            {
                this.MeterWidget.alpha = 1.0f;
                this.Meter.SetValue(this.mCurrentHealth, this.mMaxHealth, -1, -1);
                TimeSpan elapsedSecondaryTime = serverTime.Subtract(this.mLastUpdateTime);
                // The secondary value starts its 10-frame catch-up only after 200 ms without a
                // health or max health assignment.
                if (elapsedSecondaryTime.TotalMilliseconds >= UiHealthBar.DAMAGE_ANIM_DELAY_IN_MILLISECONDS)
                {
                    this.Meter.SetSecondaryValue(this.mCurrentHealth, this.mMaxHealth, UiHealthBar.DAMAGE_ANIM_DURATION_IN_FRAMES, -1);
                }
                TimeSpan elapsedTime = (serverTime.Subtract(this.mLastUpdateTime));

                // Two seconds after the last assignment the fade begins.
                if (elapsedTime.TotalMilliseconds >= UiHealthBar.FADE_DELAY_IN_MILLISECONDS)
                {
                    this.mFadeStartTime = serverTime;
                    this.mFadeState = UiAnimationStateBasic.ANIMATING_OUT;
                }
            }
            else if (this.mFadeState == UiAnimationStateBasic.ANIMATING_OUT)
            {
                TimeSpan elapsedTime = (serverTime.Subtract(this.mFadeStartTime));

                if (elapsedTime.TotalMilliseconds >= UiHealthBar.FADE_DURATION_IN_MILLISECONDS)
                {
                    this.mFadeState = UiAnimationStateBasic.HIDDEN;
                }
                else
                {
                    // Linear fade: 100 ms into the 500 ms fade gives alpha 0.8.
                    float fadePercent = (float)elapsedTime.TotalMilliseconds / UiHealthBar.FADE_DURATION_IN_MILLISECONDS;
                    this.MeterWidget.alpha = 1.0f - fadePercent;
                }
            }
            else
            {
                // Reaching HIDDEN calls Hide, which also turns off further state updates until the
                // next Show.
                this.Hide();
            }
        }
        else
        {
            DateTime serverTime1 = ServerClock.Now;
            TimeSpan elapsedSecondaryTime = serverTime1.Subtract(this.mLastUpdateTime);
            // Even with state updates off, the secondary value still catches up 200 ms after an
            // assignment.
            if (elapsedSecondaryTime.TotalMilliseconds >= UiHealthBar.DAMAGE_ANIM_DELAY_IN_MILLISECONDS)
            {
                this.Meter.SetSecondaryValue(this.mCurrentHealth, this.mMaxHealth, UiHealthBar.DAMAGE_ANIM_DURATION_IN_FRAMES, -1);
            }
        }

        // Following stops once the entity is destroyed or cleared by Reset.
        if (this.gameObject.activeSelf && this.mEntity)
        {
            this.transform.position = this.mEntity.transform.position;
        }
    }

    public float Health
    {
        get { return this.mCurrentHealth; }
        set {
            // Every assignment restamps the timer, even with an unchanged value, so repeated sets
            // keep the meter visible.
            this.mCurrentHealth = value;
			this.mLastUpdateTime = ServerClock.Now;
        }
    }

    public float MaxHealth
    {
        get { return this.mMaxHealth; }
        set {
            this.mMaxHealth = value;
			this.mLastUpdateTime = ServerClock.Now;
        }
    }
}
