/*
 * Shows a localized tutorial message that fades in, stays for a set time measured against the
 * server clock, then fades out and reports completion. Show restarts the fade-in, sets the expiry
 * and stores the callback. Update waits until the fade tween is no longer enabled and the expiry
 * has passed before starting the reverse fade. When that fade finishes, DisableLabel hides the
 * label and runs the callback.
 */
using TorviVia;
using System;
using UnityEngine;

public class UiTutorialFeedbackLabel : ActivatedBehavior
{
	private UILabel mLabel;

	private TweenAlpha mTweenAlpha;

	private const float kDefaultDisplayTime = 2f;

	private Action mCompleteCallback;

	private DateTime mDisplayExpiry;

    protected override void Start()
    {
		base.Start();
    }

    protected override void OnActivated()
    {
        mLabel = GetComponent<UILabel>();
		mTweenAlpha = GetComponent<TweenAlpha>();
    }
	
    private void Update()
	{
		// The fade-out starts only while the label is shown, its tween is not enabled and the
		// server clock has reached the expiry.
		if(mLabel.enabled && !mTweenAlpha.enabled && ServerClock.Now >= mDisplayExpiry)
		{
			mTweenAlpha.PlayReverse();
			EventDelegate.Set(mTweenAlpha.onFinished, DisableLabel);
		}
	}

    protected override void OnDeactivated()
    {

	}

	private void DisableLabel()
	{
		mLabel.enabled = false;
		mTweenAlpha.enabled = false;
		if(mCompleteCallback != null)
		{
			mCompleteCallback();
		}
	}

	public void Show(string message, float displayTime, Action completeCallback)
	{
		// Messages of zero or one character are ignored, leaving any current message and callback
		// as they are.
		if(message.Length > 1)
		{
			// Removes a DisableLabel registered by an earlier fade-out, so a new message started
			// mid-fade is not hidden by it.
			EventDelegate.Remove(mTweenAlpha.onFinished, DisableLabel);
			mLabel.enabled = true;
			mTweenAlpha.enabled = true;
			mTweenAlpha.PlayForward();
			// Zero or negative display times fall back to 2 seconds.
			if(displayTime <= 0f)
			{
				displayTime = kDefaultDisplayTime;
			}
			mDisplayExpiry = ServerClock.Now.AddSeconds(displayTime);
			// The message is passed through LocPrint before it is displayed.
			mLabel.text = LocalizationUtil.LocPrint(message);
			
			mCompleteCallback = completeCallback;
		}
	}

	/// <summary>
	/// True while the label is shown, including during its fade-out.
	/// </summary>
	public bool IsActive()
	{
		return this.mLabel.enabled;
	}
}
