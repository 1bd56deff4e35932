/*
 * Counts down from a start number, showing each number with a scale tween and an alpha tween.
 * OnAnimateComplete runs when an animation finishes. It steps the number down and replays until
 * the number reaches 1. It then plays the alpha in reverse and, on the next completion,
 * deactivates the object. Each completion also plays a tick sound.
 */
using UnityEngine;

public class UiMissionCountdown : MonoBehaviour
{
    public UILabel Countdown;
    public TweenAlpha CountdownAlphaTween;
    public TweenScale CountdownScaleTween;
    /// <summary>
    /// -1 means the last number has already started fading, so the next completion hides the panel.
    /// </summary>
    private int mCountdownValue = -1;

    public void Show(int startNumber = 3)
    {
        mCountdownValue = startNumber;
        Countdown.text = LocalizationUtil.LocalizeNumber(mCountdownValue);
        AnimateCountdown();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void AnimateCountdown()
    {
        gameObject.SetActive(true);
        CountdownAlphaTween.ResetToBeginning();
        CountdownScaleTween.ResetToBeginning();
        // Alpha starts at zero so the new number does not show at full opacity before the tween
        // starts.
        Countdown.alpha = 0;
        CountdownScaleTween.PlayForward();
        CountdownAlphaTween.PlayForward();
    }

    public void OnAnimateComplete()
    {
        // With Show(3), completions go 3 to 2, then 2 to 1. At 1 the label fades out in reverse
        // and the value becomes -1. The completion after that deactivates the panel.
        if (mCountdownValue > 1)
        {
            mCountdownValue--;
            Countdown.text = LocalizationUtil.LocalizeNumber(mCountdownValue);
            AnimateCountdown();
        }
        else if (mCountdownValue != -1)
        {
            mCountdownValue = -1;
            CountdownAlphaTween.PlayReverse();
        }
        else
        {
            mCountdownValue = -1;
            gameObject.SetActive(false);
        }
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UICountdownTick, null);
    }

}
