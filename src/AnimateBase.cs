/*
 * Runs a timed animation whose visual effect comes from subclasses through Apply, which reads
 * Progress as mTimer divided by Duration. While the animation is running and not paused, Update
 * first uses up any pending delay, then moves mTimer forward or back by World.DeltaTime, clamps
 * it, calls Apply, and handles whichever end was reached. At an end it either turns around for
 * PingPong, or resets and, for Once, stops and may deactivate the object. Activation resets the
 * state and starts playback when PlayOnActivation is set. Pausing freezes both timers without
 * clearing them.
 */
using UnityEngine;

public abstract class AnimateBase : ActivatedBehavior
{
	private enum AnimDirection
	{
		Forward,
		Reverse
	}

	public enum AnimPlayStyle
	{
		Direct,
		PingPong
	}

	public enum AnimRepeatStyle
	{
		Once,
		Loop
	}

	private bool mAnimating = false;
	private bool mPaused = false;
	/// <summary>
	/// mTimer stays within 0..Duration in both directions; mDelayTimer counts Delay down to zero
	/// before mTimer moves at all.
	/// </summary>
	private float mTimer = 0;
    private float mDelayTimer = 0;
	private AnimDirection mDirection = AnimDirection.Forward; 

	public float Duration = 1f;
    public float Delay = 0f;
	public bool PlayOnActivation = true;
	public bool DeactivateOnComplete = false;
	public AnimPlayStyle PlayStyle = AnimPlayStyle.Direct;
	public AnimRepeatStyle RepeatStyle = AnimRepeatStyle.Once;

	public abstract void Apply();

	/// <summary>
	/// Apply runs at once only when no delay is pending, so the current Progress is shown
	/// immediately; with a delay, nothing is applied until Update has run the delay timer down.
	/// </summary>
	public virtual void StartAnimation()
	{
		mAnimating = true;
        if (mDelayTimer <= 0)
        {
            Apply();
        }
	}

	public virtual void StopAnimation()
	{
		mAnimating = false; 
	}

	public virtual void PauseAnimation()
	{
		mPaused = true;
	}

	public virtual void ResumeAnimation()
	{
		mPaused = false;
	}

	/// <summary>
	/// Reloads the delay, so each reset waits Delay seconds again, including the reset at the end
	/// of every Loop cycle.
	/// </summary>
	public virtual void ResetAnimation()
	{
		mTimer = 0;
        mDelayTimer = Delay;
		mDirection = AnimDirection.Forward;
	}

	public void ReverseAnimation()
	{
		if (mDirection == AnimDirection.Forward)
		{
			mDirection = AnimDirection.Reverse;
		}
		else
		{
			mDirection = AnimDirection.Forward;
		}
	}

	public bool IsAnimating			{ get { return mAnimating; } }
	public bool IsPaused			{ get { return mPaused; } }
	/// <summary>
	/// Example: Duration 2 and mTimer 0.5 give 0.25.
	/// </summary>
	protected float Progress		{ get { return mTimer / Duration; } }

	protected virtual void Update () 
	{
		if (mAnimating && !mPaused)
		{
            if (mDelayTimer > 0)
            {
                mDelayTimer -= World.DeltaTime;
            }
            else
            {
                if (mDirection == AnimDirection.Forward)
                {
                    mTimer += World.DeltaTime;
                }
                else
                {
                    mTimer -= World.DeltaTime;
                }

                // Clamping makes the end tests below exact: with Duration 2, a timer at 1.98 plus
                // a 0.05 step lands on exactly 2, so mTimer == Duration holds.
                mTimer = Mathf.Clamp(mTimer, 0, Duration);
                Apply();

                // A forward end turns around for PingPong, whose cycle then finishes at zero in
                // the branch below; otherwise it rewinds to the start.
                if (mDirection == AnimDirection.Forward && mTimer == Duration)
                {
                    if (PlayStyle == AnimPlayStyle.PingPong)
                    {
                        ReverseAnimation();
                    }
                    else
                    {
                        ResetAnimation();
                        if (RepeatStyle == AnimRepeatStyle.Once)
                        {
                            StopAnimation();
                            if (DeactivateOnComplete)
                            {
                                gameObject.SetActive(false);
                            }
                        }
                    }
                }
                else if (mDirection == AnimDirection.Reverse && mTimer == 0)
                {
                    // Reaching zero on the reverse pass completes a PingPong cycle; the reset also
                    // sets the direction back to Forward for the next loop.
                    ResetAnimation();
                    if (RepeatStyle == AnimRepeatStyle.Once)
                    {
                        StopAnimation();
                        if (DeactivateOnComplete)
                        {
                            gameObject.SetActive(false);
                        }
                    }
                }
            }
		}
	}

	/// <summary>
	/// Resetting first means a reactivated object replays from the start, with its delay reloaded.
	/// </summary>
	protected override void OnActivated ()
	{
		ResetAnimation ();
		if (PlayOnActivation)
		{
			StartAnimation();
		}
	}

	/// <summary>
	/// With PlayOnActivation off, deactivation leaves mAnimating as it was.
	/// </summary>
	protected override void OnDeactivated()
	{
		if (PlayOnActivation)
		{
			StopAnimation();
		}
	}
}
