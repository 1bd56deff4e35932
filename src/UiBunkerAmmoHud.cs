/*
 * Heads-up display for the bunker gun: the ammo count with a colour-coded bar, the reload prompt,
 * hit-streak messages and the current powerup shot icon. Show resets the display, subscribes to
 * the stat tracker's streak events when hit streaks are enabled, and subscribes to the powerup
 * manager's events; Hide unsubscribes and deactivates. Callers push ammo and reload progress
 * through UpdateCurrentAmmo and UpdateReloadProgress. Acquiring a powerup starts a frame-counted
 * cannon-ball flicker in Update, after which AnimatePowerupIn reveals the fireball or the special
 * shot icon. CanonHudPulseFinish and OnHitStreakAnimationComplete chain the follow-up animations.
 */
using TorviVia;
using System;
using UnityEngine;

public class UiBunkerAmmoHud : MonoBehaviour
{
    /// <summary>
    /// Powerup UiAssetId that selects the separate FireBall widget instead of a sprite-based
    /// special shot icon.
    /// </summary>
    private const string ASSETID_FIREBALL = "1";

    /// <summary>
    /// Joined with a powerup's UiAssetId to name its special shot sprite.
    /// </summary>
    private const string ICON_PREFIX = "bunker_gun_hud_shot";
    /// <summary>
    /// Number of flicker steps before the powerup icon appears. Update checks count &gt; 8, so the
    /// reveal happens on the ninth flicker call.
    /// </summary>
    private const int CANNON_ANIMATION_FRAMES = 8;

	public UILabel AmmoCountLabel;
    public UILabel HitStreakLabel;
    public UiMeter ProgressBar;
    public UI2DSprite BarLeftCap;
    public UI2DSprite BarRightCap;
    public UI2DSprite BarStretch;
	public UI2DSprite SpecialShotIcon;
    public UI2DSprite CannonBall;
    public UIWidget FireBall;
    public TweenScale CanonHudScaleTween;
    public TweenScale FireBallScaleTween;
    public TweenScale ReloadLabelScaleTween;
    public TweenAlpha HitStreakLabelAlphaTween;
    public TweenColor HitStreakLabelColorTween;
    public TweenScale HitStreakLabelScaleTween;
    public TweenRotation HitStreakLabelRotationTween;
    public TweenHeight HitStreakLabelHeightTween;
	public TweenScale SpecialShotScaleTween;
	public TweenAlpha SpecialShotAlphaTween;

    private UiEventProxy mEventProxy;
    private bool mCanonPulsePlaying;
    /// <summary>
    /// Starts at int.MinValue so the first UpdateCurrentAmmo never matches it and always draws.
    /// </summary>
    private int mDisplayedAmmo = int.MinValue;
    /// <summary>
    /// Toggled on each flicker step and written to the cannon ball's visibility.
    /// </summary>
    private bool mCanonFlicker = true;
    /// <summary>
    /// Set for finish and miss messages so OnHitStreakAnimationComplete hides the label once its
    /// tweens end. Cleared for start and increment messages, which stay up.
    /// </summary>
    private bool mShouldAnimateTextOut;
	private int mPowerupAnimationCount;
    /// <summary>
    /// True during the flicker countdown that follows acquiring a powerup.
    /// </summary>
    private bool mIsPowerupPreanimationPlaying;
	private DefenseGameplayStatTracker mDefenseGameplayStatTracker;
	private PowerupManager mPowerupManager;
	/// <summary>
	/// Set when the flicker ends and the icon is revealed; together with mIsFirePowerupDisplayed it
	/// decides which Update branch runs.
	/// </summary>
	private bool mIsPowerupDisplayed;
    private bool mIsFirePowerupDisplayed;
    private bool mIsReloadEnabled;

    public void Start()
    {
		mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
    }

    private void Update()
    {
        // A revealed non-fire powerup keeps the cannon ball hidden and the special icon shown. A
        // revealed fireball fails this test and reaches the last branch, so the cannon ball stays
        // visible alongside it.
        if (mIsPowerupDisplayed && !mIsFirePowerupDisplayed)
        {
            mIsPowerupPreanimationPlaying = false;
            if (CannonBall.gameObject.activeSelf)
            {
                CannonBall.gameObject.SetActive(false);
            }
            if (!SpecialShotIcon.gameObject.activeSelf)
            {
                SpecialShotIcon.gameObject.SetActive(true);
            }
        }
        else if (mIsPowerupPreanimationPlaying)
		{
            // Each call flips the cannon ball's visibility and counts one step.
            mCanonFlicker = !mCanonFlicker;
            CannonBall.gameObject.SetActive(mCanonFlicker);
            mPowerupAnimationCount++;
            // Example: the count goes 1, 2, … 9 over nine calls, and at 9 the icon is animated in
            // and the flicker stops.
            if (mPowerupAnimationCount > CANNON_ANIMATION_FRAMES)
            {
                AnimatePowerupIn();
                mIsPowerupPreanimationPlaying = false;
                mIsPowerupDisplayed = true;
            }
        }
        else if (!CannonBall.gameObject.activeSelf)
        {
            // Outside any powerup display, this re-shows the cannon ball if the flicker left it
            // hidden.
            CannonBall.gameObject.SetActive(true);
        }
    }

    public void Show(int initialAmmo, float initialProgress, DefenseGameplayStatTracker defenseGameplayStatTracker, PowerupManager powerupManager, bool hitStreaksEnabled, bool enableReload)
	{
		// A null tracker skips the streak subscription.
		if (defenseGameplayStatTracker != null)
		{
			mDefenseGameplayStatTracker = defenseGameplayStatTracker;

            if (hitStreaksEnabled)
            {
                // Subscribed only when hitStreaksEnabled. Hide removes these whenever a tracker is
                // stored, and removing a delegate that was never added has no effect in C#.
                mDefenseGameplayStatTracker.BunkerHitStreakIncremented += new DefenseGameplayStatTracker.StreakEventHandler(OnBunkerHitStreakIncremented);
                mDefenseGameplayStatTracker.BunkerHitStreakLost += new DefenseGameplayStatTracker.StreakEventHandler(OnBunkerHitStreakLost);
            }
        }

        // Resets the visuals to white ammo text, no streak text and the plain cannon ball with no
        // powerup icons.
        AmmoCountLabel.color = Color.white;
        HitStreakLabel.text = string.Empty;
        FireBall.gameObject.SetActive(false);
        SpecialShotIcon.gameObject.SetActive(false);
        CannonBall.gameObject.SetActive(true);
        HitStreakLabel.gameObject.SetActive(true);
        mIsPowerupPreanimationPlaying = false;
        mIsPowerupDisplayed = false;
        mIsFirePowerupDisplayed = false;
        // Gates OnReloadButtonPressed until the next Show.
        mIsReloadEnabled = enableReload;
        gameObject.SetActive(true);

        mPowerupManager = powerupManager;
		if (mPowerupManager != null)
		{
            // Each Show adds these handlers, so it has to be paired with Hide, which removes them.
            mPowerupManager.PowerupAcquired += new PowerupManager.PowerupAcquiredEventHandler(OnPowerupAcquired);
            mPowerupManager.PowerupConsumed += new PowerupManager.PowerupConsumedEventHandler(OnPowerupConsumed);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);

        if (mDefenseGameplayStatTracker != null)
        {
            // A new delegate for the same target and method compares equal to the one added, so -=
            // removes the earlier subscription.
            mDefenseGameplayStatTracker.BunkerHitStreakIncremented -= new DefenseGameplayStatTracker.StreakEventHandler(OnBunkerHitStreakIncremented);
            mDefenseGameplayStatTracker.BunkerHitStreakLost -= new DefenseGameplayStatTracker.StreakEventHandler(OnBunkerHitStreakLost);
        }

		if (mPowerupManager != null)
		{
			mPowerupManager.PowerupAcquired -= new PowerupManager.PowerupAcquiredEventHandler(OnPowerupAcquired);
			mPowerupManager.PowerupConsumed -= new PowerupManager.PowerupConsumedEventHandler(OnPowerupConsumed);
		}

        // Clears the powerup state so the next Show starts from the plain cannon ball.
        mIsPowerupPreanimationPlaying = false;
		mIsPowerupDisplayed = false;
        mIsFirePowerupDisplayed = false;
	}

    public void UpdateCurrentAmmo(int ammo, int maxAmmo)
    {
        // Skipped while hidden or when the count is unchanged. A skipped update leaves
        // mDisplayedAmmo as it was, so the next update while shown redraws.
        if (gameObject.activeSelf && mDisplayedAmmo != ammo)
        {
            AmmoCountLabel.text = ammo.ToString();

            // Stops any reload pulse before the new look is chosen; only the 1 and 0 cases restart
            // it.
            ReloadLabelScaleTween.enabled = false;
            // Bands: 2–3 give a yellow bar, 1 turns the text red and pulses it without changing
            // the bar, 0 or below gives a red bar and the reloading text, and 4 or more gives a
            // green bar.
            if (ammo <= 3 && ammo >= 2)
            {
                BarLeftCap.color = Color.yellow;
                BarRightCap.color = Color.yellow;
                BarStretch.color = Color.yellow;
            }
            else if (ammo == 1)
            {
                AmmoCountLabel.color = Color.red;

                ReloadLabelScaleTween.ResetToBeginning();
                ReloadLabelScaleTween.enabled = true;
                ReloadLabelScaleTween.PlayForward();
            }
            else if (ammo < 1)
            {
                BarLeftCap.color = Color.red;
                BarRightCap.color = Color.red;
                BarStretch.color = Color.red;
                OnReloadStarted();
            }
            else
            {

                BarLeftCap.color = Color.green;
                BarRightCap.color = Color.green;
                BarStretch.color = Color.green;
            }

            mDisplayedAmmo = ammo;
            // The bar shows the fraction of the magazine left, e.g. 6 of 12 gives 0.5.
            ProgressBar.SetValue((float)ammo / (float)maxAmmo, -1, -1);
        }
    }

    public void UpdateReloadProgress(float progress)
    {
        if (gameObject.activeSelf)
        {
            // Clamped to at most 1; there is no lower clamp.
            progress = Mathf.Min(progress, 1.0f);
            ProgressBar.SetValue(progress, -1, -1);
        }
    }

    public void OnReloadStarted()
    {
        AmmoCountLabel.color = Color.white;
        ReloadLabelScaleTween.ResetToBeginning();
        ReloadLabelScaleTween.enabled = true;
        // CanonHudPulseFinish compares the label with this same literal to decide whether to
        // restart the pulse, so the two strings must match.
        AmmoCountLabel.text = "Reloading";
        ReloadLabelScaleTween.PlayForward();
    }

    public void OnReloadButtonPressed()
    {
        // Does nothing before Start has found the proxy, or when reload was disabled in Show.
        if (mEventProxy != null && mIsReloadEnabled)
        {
            mEventProxy.Dispatch_BunkerReloadRequested();
			// Plays the dry-fire cannon pulse after dispatching the request.
			OnDryFire();
        }
    }

    public void OnDryFire()
    {
        ReloadLabelScaleTween.enabled = false;
        ReloadLabelScaleTween.ResetToBeginning();
        // Marks the forward pulse so the next CanonHudPulseFinish plays it back in reverse.
        mCanonPulsePlaying = true;
        CanonHudScaleTween.PlayForward();
    }

    public void CanonHudPulseFinish()
    {
        // The first call after a dry fire reverses the cannon scale. A later call restarts the
        // reload label pulse while the label reads "Reloading".
        if (mCanonPulsePlaying)
        {
            CanonHudScaleTween.PlayReverse();
            mCanonPulsePlaying = false;
        }
        else if (AmmoCountLabel.text == "Reloading")
        {
            ReloadLabelScaleTween.ResetToBeginning();
            ReloadLabelScaleTween.enabled = true;
            ReloadLabelScaleTween.PlayForward();
        }
    }

    private void OnBunkerHitStreakIncremented(int streakValue, Vector3 worldPosition, EventArgs e)
    {
        if (mDefenseGameplayStatTracker != null)
        {
            // A streak of 1 shows the start text, a streak at or above MaxHitStreak shows the
            // finish text, and any other streak shows the count. Each case rewinds all five label
            // tweens, sets the text, and replays them.
            if (streakValue == 1)
            {
                mShouldAnimateTextOut = false;

                HitStreakLabelAlphaTween.ResetToBeginning();
                HitStreakLabelColorTween.ResetToBeginning();
                HitStreakLabelScaleTween.ResetToBeginning();
                HitStreakLabelRotationTween.ResetToBeginning();
                HitStreakLabelHeightTween.ResetToBeginning();

                HitStreakLabel.text = Localization.Get("TXT_FLY_HITSTREAK_START");

                HitStreakLabel.gameObject.SetActive(true);

                HitStreakLabelAlphaTween.PlayForward();
                HitStreakLabelColorTween.PlayForward();
                HitStreakLabelScaleTween.PlayForward();
                HitStreakLabelRotationTween.PlayForward();
                HitStreakLabelHeightTween.PlayForward();
            }
            else if (streakValue >= mDefenseGameplayStatTracker.MaxHitStreak)
            {
                // The finish message is the only increment message hidden after its animation.
                mShouldAnimateTextOut = true;

                HitStreakLabelAlphaTween.ResetToBeginning();
                HitStreakLabelColorTween.ResetToBeginning();
                HitStreakLabelScaleTween.ResetToBeginning();
                HitStreakLabelRotationTween.ResetToBeginning();
                HitStreakLabelHeightTween.ResetToBeginning();

                HitStreakLabel.text = Localization.Get("TXT_FLY_HITSTREAK_FINISH");

                HitStreakLabel.gameObject.SetActive(true);

                HitStreakLabelAlphaTween.PlayForward();
                HitStreakLabelColorTween.PlayForward();
                HitStreakLabelScaleTween.PlayForward();
                HitStreakLabelRotationTween.PlayForward();
                HitStreakLabelHeightTween.PlayForward();
            }
            else
            {
                mShouldAnimateTextOut = false;

                HitStreakLabelAlphaTween.ResetToBeginning();
                HitStreakLabelColorTween.ResetToBeginning();
                HitStreakLabelScaleTween.ResetToBeginning();
                HitStreakLabelRotationTween.ResetToBeginning();
                HitStreakLabelHeightTween.ResetToBeginning();

                HitStreakLabel.text = LocalizationUtil.LocPrint("TXT_FLY_HITSTREAK_INCREMENT", new string[] { streakValue.ToString() });

                HitStreakLabel.gameObject.SetActive(true);

                HitStreakLabelAlphaTween.PlayForward();
                HitStreakLabelColorTween.PlayForward();
                HitStreakLabelScaleTween.PlayForward();
                HitStreakLabelRotationTween.PlayForward();
                HitStreakLabelHeightTween.PlayForward();
            }
        }
    }

    private void OnBunkerHitStreakLost(int prevStreakValue, Vector3 worldPosition, EventArgs e)
    {
		// Losing a streak of 2 or more shows the miss message with the count; a streak of 0 or 1
		// just hides the label at once.
		if (prevStreakValue > 1)
        {
            mShouldAnimateTextOut = true;

            HitStreakLabelAlphaTween.ResetToBeginning();
            HitStreakLabelColorTween.ResetToBeginning();
            HitStreakLabelScaleTween.ResetToBeginning();
            HitStreakLabelRotationTween.ResetToBeginning();
            HitStreakLabelHeightTween.ResetToBeginning();

            HitStreakLabel.text = LocalizationUtil.LocPrint("TXT_FLY_HITSTREAK_MISS", new string[] { prevStreakValue.ToString() });

            HitStreakLabel.gameObject.SetActive(true);

            HitStreakLabelAlphaTween.PlayForward();
            HitStreakLabelColorTween.PlayForward();
            HitStreakLabelScaleTween.PlayForward();
            HitStreakLabelRotationTween.PlayForward();
            HitStreakLabelHeightTween.PlayForward();
        }
        else
        {
            AnimateOutHitStreakLabel();
        }
    }

    private void OnPowerupAcquired(EntityBase entity, PowerupDefinition definition, Vector3 worldPosition, EventArgs e)
    {

        // The fireball id uses the FireBall widget; any other id loads the sprite named
        // ICON_PREFIX + id.
        if (definition.UiAssetId == ASSETID_FIREBALL)
        {
            mIsFirePowerupDisplayed = true;
        }
        else
        {
            SpecialShotIcon.sprite2D = UISpriteManager.Instance.FindSprite(ICON_PREFIX + definition.UiAssetId);
            mIsFirePowerupDisplayed = false;
        }

        // Resets to the plain cannon ball and starts the flicker countdown that Update runs; a
        // powerup acquired mid-flicker restarts the count at 0.
        CannonBall.gameObject.SetActive(true);
        SpecialShotIcon.gameObject.SetActive(false);
        FireBall.gameObject.SetActive(false);
        mPowerupAnimationCount = 0;
        mIsPowerupPreanimationPlaying = true;
        mIsPowerupDisplayed = false;

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIHitStreakBonusGained, null);
    }

    private void OnPowerupConsumed(EntityBase gun, System.EventArgs e)
    {
        // A null gun leaves the powerup display as it is.
        if (gun != null)
        {
            mIsPowerupPreanimationPlaying = false;
            mIsFirePowerupDisplayed = false;
            mIsPowerupDisplayed = false;
            FireBall.gameObject.SetActive(false);
            SpecialShotIcon.gameObject.SetActive(false);
            CannonBall.gameObject.SetActive(true);
        }
    }

	public void AnimateOutHitStreakLabel()
	{
        // Hides the label at once, with no tween.
        HitStreakLabel.gameObject.SetActive(false);
	}
	
    public void OnHitStreakAnimationComplete()
    {
        // Only finish and miss messages are hidden here.
        if (mShouldAnimateTextOut)
        {
            AnimateOutHitStreakLabel();
        }
    }

    private void AnimatePowerupIn()
    {
		// The special shot icon scales and fades in from the start of both tweens; the fireball
		// only becomes visible.
		if( mIsFirePowerupDisplayed )
        {
			FireBall.gameObject.SetActive(true);
		}
		else
		{
            SpecialShotIcon.gameObject.SetActive(true);
            SpecialShotScaleTween.ResetToBeginning();
			SpecialShotScaleTween.PlayForward();
			SpecialShotAlphaTween.ResetToBeginning();
            SpecialShotAlphaTween.PlayForward();
        }
    }
}
