/*
 * Displays a raid's outcome: completion percent, ammo and steel gained, a shield meter and bonus
 * resource labels. Show copies the figures from RaidResultsInfo into fields, resets the labels,
 * meter and bonus tweens, and then AnimateContentsIn starts the count-up animations. The shield
 * meter starts only after both resource animations are done, tracked by two flags and rechecked
 * from each completion handler. When the meter finishes at a break, the shield icon cracks and the
 * bonus labels animate in. The finish button or escape forces the completion handlers, stops the
 * shield sound and blocks any later shield animation.
 */
using UnityEngine;
using TorviVia;

public class RaidResults : UiScreenBase
{
    public AnimTextCount CompletionPercentLabel;
    public AnimTextCount AmmoAvailableLabel;
    public AnimTextCount AmmoObtainedLabel;
    public AnimTextCount SteelAvailableLabel;
    public AnimTextCount SteelObtainedLabel;
    public UILabel UserNameLabel;
    public UILabel OpponentNameLabel;
    public UiMeter ShieldMeter;
    public UI2DSprite ShieldIcon;
    public UILabel BonusAmmoLabel;
    public TweenAlpha BonusAmmoLabelAlphaTween;
    public TweenPosition BonusAmmoLabelPosTween;
    public UILabel BonusSteelLabel;
    public TweenAlpha BonusSteelLabelAlphaTween;
    public TweenPosition BonusSteelLabelPosTween;
    public UIButton PlayAgainButton;
    public UIGrid ButtonGrid;

    private const int NUM_UNIT_ICONS = 10;
    private const string UNIT_ICON_ASSET_TYPE = "unitIconSmall_";
    private int mPercentComplete;
    private int mAmmoAvailable;
    private int mAmmoObtained;
    private int mSteelAvailable;
    private int mSteelObtained;
    private int mShieldMaxValue;
    private int mShieldBreakValue;
    private bool mPlayingSteelSfx;
    private bool mPlayingAmmoSfx;
    private bool mDidAnimateAmmoLabels;
    private bool mDidAnimateSteelLabels;
    private bool mLeavingScreen;

    public void Show( RaidResultsInfo resultsInfo, bool shouldShowPlayAgainButton )
    {
        ResourceStorage rs = resultsInfo.RaidResources;

        // Capacity is shown as the amount on offer and AvailableCapacity as the amount taken; with
        // 500 and 120, the available label counts from 500 down to 380 and the obtained label from
        // 0 up to 120.
        mAmmoAvailable = rs.GetResource( ResourceType.Ammo ).Capacity;
        mAmmoObtained = rs.GetResource( ResourceType.Ammo ).AvailableCapacity;
        mSteelAvailable = rs.GetResource( ResourceType.Steel ).Capacity;
        mSteelObtained = rs.GetResource( ResourceType.Steel ).AvailableCapacity;

        AmmoAvailableLabel.Label.text = mAmmoAvailable.ToString();
        AmmoObtainedLabel.Label.text = "0";
        SteelAvailableLabel.Label.text = mSteelAvailable.ToString();
        SteelObtainedLabel.Label.text = "0";

        // The cast drops any fraction, so 87.9 becomes 87.
        mPercentComplete = (int)resultsInfo.PercentComplete;
        CompletionPercentLabel.gameObject.SetActive( false );

        // The meter animates only when this reaches the maximum; with 12 of 10 it animates and the
        // shield breaks, while with 9 of 10 it stays at zero.
        mShieldBreakValue = resultsInfo.ZombiesEnteredTownHall;
        mShieldMaxValue = resultsInfo.TownHallMaxZombies;

        ShieldMeter.Initialize();
        ShieldMeter.SetValue( 0, -1, -1 );
        ShieldIcon.sprite2D = UISpriteManager.Instance.FindSprite( "ui_icon_shield" );

        OpponentNameLabel.text = resultsInfo.RaideeName;
        UserNameLabel.text = resultsInfo.RaiderName;

        BonusAmmoLabel.text = LocalizationUtil.LocPrint( "TXT_ADDITIVE_VALUE", resultsInfo.BonusAmmo.ToString() );
        // Tweens are rewound and the labels hidden so that a repeated Show replays the bonus
        // reveal from the start.
        BonusAmmoLabelAlphaTween.ResetToBeginning();
        BonusAmmoLabelPosTween.ResetToBeginning();
        BonusAmmoLabel.gameObject.SetActive( false );

        BonusSteelLabel.text = LocalizationUtil.LocPrint( "TXT_ADDITIVE_VALUE", resultsInfo.BonusSteel.ToString() );
        BonusSteelLabelAlphaTween.ResetToBeginning();
        BonusSteelLabelPosTween.ResetToBeginning();
        BonusSteelLabel.gameObject.SetActive( false );

        // Must be cleared before AnimateContentsIn, because AnimateShieldMeter will not start
        // while it is set.
        mLeavingScreen = false;
        this.gameObject.SetActive( true );
        PlayAgainButton.gameObject.SetActive( shouldShowPlayAgainButton );
        // Regridded after toggling the play-again button so the layout matches whether that button
        // is shown.
        ButtonGrid.Reposition();

        AnimateContentsIn();
    }

    public override void Hide()
    {
        this.gameObject.SetActive( false );
        DispatchEscapePressed();
    }

    // this method is called by UIEventTriggers
    public void OnFinishButtonPressed()
    {
        // Set first so the completion handlers called below cannot start the shield animation.
        mLeavingScreen = true;

        // end sfx
        SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
        // Called directly to end the gain sounds and detach the label handlers; removing a handler
        // that was never added does nothing, so this holds even when no count-up ran.
        OnAmmoGainedAnimComplete();
        OnSteelGainedAnimComplete();
        SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIRaidShieldIncreaseStop );
        // Without this, a meter still in motion could later crack the shield and show the bonuses
        // after the player has left.
        ShieldMeter.PrimaryBarAnimationComplete -= OnShieldMeterAnimComplete;
    }

    public override void HandleEscapePressed()
    {
        OnFinishButtonPressed();
    }

    private void AnimateContentsIn()
    {
        // The N0 format prints whole numbers with group separators, such as 1,234 in an en-US
        // culture.
        CompletionPercentLabel.Play( 0, mPercentComplete, "N0" );

        // When nothing was gained the labels stay still and the flag is set at once, so the shield
        // check is not held back.
        if ( mAmmoObtained > 0 )
        {
            AmmoAvailableLabel.Play( mAmmoAvailable, ( mAmmoAvailable - mAmmoObtained ), "N0" );
            // Subscribed before Play so the begin event is not missed.
            AmmoObtainedLabel.AnimationBegin += OnAmmoGainedAnimBegin;
            AmmoObtainedLabel.AnimationComplete += OnAmmoGainedAnimComplete;
            AmmoObtainedLabel.Play( 0, mAmmoObtained, "N0" );
            mDidAnimateAmmoLabels = false;
            mPlayingAmmoSfx = true;
        }
        else
        {
            mDidAnimateAmmoLabels = true;
        }

        if ( mSteelObtained > 0 )
        {
            SteelAvailableLabel.Play( mSteelAvailable, ( mSteelAvailable - mSteelObtained ), "N0" );
            SteelObtainedLabel.AnimationBegin += OnSteelGainedAnimBegin;
            SteelObtainedLabel.AnimationComplete += OnSteelGainedAnimComplete;
            SteelObtainedLabel.Play( 0, mSteelObtained, "N0" );
            mDidAnimateSteelLabels = false;
            mPlayingSteelSfx = true;
        }
        else
        {
            mDidAnimateSteelLabels = true;
        }

        AnimateShieldMeter();
    }

    private void AnimateShieldMeter()
    {
        // I put !mLeavingScreen so that if the user hits the end button while the shield is animating,
        // the shield animation does not leak into the hideup.
        if ( !mLeavingScreen && mDidAnimateAmmoLabels && mDidAnimateSteelLabels && mShieldBreakValue >= mShieldMaxValue )
        {
            // Removing before adding keeps at most one subscription, however many times this
            // passes its check.
            ShieldMeter.PrimaryBarAnimationComplete -= OnShieldMeterAnimComplete;
            ShieldMeter.PrimaryBarAnimationComplete += OnShieldMeterAnimComplete;
            ShieldMeter.SetValue( mShieldBreakValue, mShieldMaxValue, 40 );
            SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIRaidShieldIncreaseStart );        
        }
    }

    private void OnSteelGainedAnimBegin()
    {
        // Unsubscribes itself so the begin sound plays once per count-up.
        SteelObtainedLabel.AnimationBegin -= OnSteelGainedAnimBegin;
        SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIRaidResourcesGainBegin );
    }

    private void OnAmmoGainedAnimBegin()
    {
        AmmoObtainedLabel.AnimationBegin -= OnAmmoGainedAnimBegin;
        SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIRaidResourcesGainBegin );
    }

    private void OnSteelGainedAnimComplete()
    {
        // Both handlers are removed here because this also runs from OnFinishButtonPressed,
        // possibly before the animation has begun.
        SteelObtainedLabel.AnimationBegin -= OnSteelGainedAnimBegin;
        SteelObtainedLabel.AnimationComplete -= OnSteelGainedAnimComplete;

        // make stop the sound if we already didn't do it via the skip button
        if ( mPlayingSteelSfx )
        {        
            SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIRaidResourcesGainComplete );
            mPlayingSteelSfx = false;
        }
        
        // Marks steel done, whether reached by animation end or by the finish button, then retries
        // the shield; the meter starts only when the second resource finishes.
        mDidAnimateSteelLabels = true;
        AnimateShieldMeter();
    }

    private void OnAmmoGainedAnimComplete()
    {
        // Mirrors the steel handler for the ammo labels and sound flag.
        AmmoObtainedLabel.AnimationBegin -= OnAmmoGainedAnimBegin;
        AmmoObtainedLabel.AnimationComplete -= OnAmmoGainedAnimComplete;

        // make sure to stop the sound if we already didn't do it via the skip button
        if ( mPlayingAmmoSfx )
        {
            SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIRaidResourcesGainComplete );
            mPlayingAmmoSfx = false;
        }
        
        mDidAnimateAmmoLabels = true;
        AnimateShieldMeter();
    }

    private void OnShieldMeterAnimComplete()
    {
        ShieldMeter.PrimaryBarAnimationComplete -= OnShieldMeterAnimComplete;

        // On a break the icon becomes the cracked shield and both bonus labels appear, with their
        // tweens played forward from the start set in Show.
        if ( mShieldBreakValue >= mShieldMaxValue )
        {
            SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIRaidShieldBreak );
            ShieldIcon.sprite2D = UISpriteManager.Instance.FindSprite( "ui_icon_cracked_shield" );
            BonusAmmoLabel.gameObject.SetActive( true );
            BonusSteelLabel.gameObject.SetActive( true );
            BonusAmmoLabelAlphaTween.PlayForward();
            BonusAmmoLabelPosTween.PlayForward();
            BonusSteelLabelAlphaTween.PlayForward();
            BonusSteelLabelPosTween.PlayForward();
        }
        else
        {
            SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIRaidShieldIncreaseStop );
        }
    }
}
