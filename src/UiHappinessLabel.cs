/*
 * Shows a label when happiness falls below zero from exactly zero, fading it in with TweenAlpha.
 * After it has stayed fully opaque for more than three seconds of World.DeltaTime, it fades out
 * and the label is disabled. The HappinessChanged subscription is added on activation and removed
 * on deactivation. Activation also replays the current value as a change from 0, so a negative
 * starting happiness shows the label at once.
 */
using UnityEngine;

public class UiHappinessLabel : ActivatedBehavior
{
    private const float kDisableTime = 3f;

    private Happiness mHappiness;
    private UILabel mLabel;
    private TweenAlpha mTweenAlpha;
    private float mTimer;

    protected override void Start()
    {
        base.Start();
    }


    protected override void OnActivated()
    {
        mHappiness = World.GetInstance().Happiness;
        mHappiness.HappinessChanged += Happiness_HappinessChanged;
        mLabel = GetComponent<UILabel>();
        mTweenAlpha = GetComponent<TweenAlpha>();

        Happiness_HappinessChanged(mHappiness, 0, mHappiness.CurrentHappiness);
    }

    private void Update()
    {
        // The 0.99 alpha test means the timer only counts once the fade-in is complete. Example:
        // at full opacity, mTimer passes 3 after about three seconds, and the reverse fade starts.
        if (mLabel.enabled && mTweenAlpha.value > 0.99f)
        {
            mTimer += World.DeltaTime;
            if (mTimer > kDisableTime)
            {
                mTweenAlpha.PlayReverse();
                EventDelegate.Add(mTweenAlpha.onFinished, DisableLabel);
            }
        }
    }

    protected override void OnDeactivated()
    {
        mHappiness.HappinessChanged -= Happiness_HappinessChanged;
    }


    private void DisableLabel()
    {
        mLabel.enabled = false;
        EventDelegate.Remove(mTweenAlpha.onFinished, DisableLabel);
        mTweenAlpha.enabled = false;
    }

    private void Happiness_HappinessChanged(Happiness sender, int oldValue, int newValue)
    {
        if (gameObject.activeSelf)
        {

            // Only the step from exactly 0 to a negative value shows the label: 0 to -3 shows it,
            // -1 to -2 changes nothing, and any non-negative new value hides it at once.
            if (oldValue == 0 && newValue < 0)
            {
                mLabel.enabled = true;
                mTimer = 0;
                mTweenAlpha.enabled = true;
                mTweenAlpha.PlayForward();
            }
            if (newValue >= 0)
            {
                mLabel.enabled = false;
                mTweenAlpha.enabled = false;
            }
        }
    }
}
