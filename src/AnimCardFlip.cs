/*
 * Flips a card between two faces in two halves of 0.2 s each: the visible face turns edge-on, the
 * faces swap, then the other face turns back flat. OnActivated resets to the front and builds the
 * two finish callbacks that chain the halves. ForceFlip starts the first half,
 * OnHalfwayThroughFlip swaps faces and starts the second, and OnFlipComplete clears the busy flag
 * that Flip checks.
 */
using UnityEngine;

public class AnimCardFlip : ActivatedBehavior
{
	public enum Side
	{
		Front,
		Back
	}

	private const float ANIM_DURATION = 0.4f;

	private const float HALF_DURATION = 0.2f;

	public GameObject FrontSide;

	public GameObject BackSide;

	public TweenRotation TweenFront;

	public TweenRotation TweenBack;

	private Side mCurrentSide;

	private bool mIsAnimating;

	private EventDelegate mTweenHalfCompleteDelegate;

	private EventDelegate mTweenCompleteDelegate;

	public Side CurrentSide
	{
		get
		{
			return mCurrentSide;
		}
	}

	protected override void OnActivated()
	{
		mCurrentSide = Side.Front;
		FrontSide.SetActive(true);
		BackSide.SetActive(false);
		// The two callbacks are built once here and reused by every flip, so OnActivated has to
		// run before the first flip.
		mTweenHalfCompleteDelegate = new EventDelegate(OnHalfwayThroughFlip);
		mTweenCompleteDelegate = new EventDelegate(OnFlipComplete);
	}

	protected override void OnDeactivated()
	{
	}

	/// <summary>
	/// Starts the first half even while a flip is running. From the front, TweenFront turns Y from
	/// 0 to -90; from the back, TweenBack turns 0 to 90. Either way OnHalfwayThroughFlip is set as
	/// the finish callback.
	/// </summary>
	public void ForceFlip()
	{
		mIsAnimating = true;
		TweenRotation tweenRotation;
		float x;
		float y;
		if (mCurrentSide == Side.Front)
		{
			tweenRotation = TweenFront;
			x = 0f;
			y = -90f;
		}
		else
		{
			tweenRotation = TweenBack;
			x = 0f;
			y = 90f;
		}
		tweenRotation.from = new Vector3(0f, x, 0f);
		tweenRotation.to = new Vector3(0f, y, 0f);
		tweenRotation.duration = HALF_DURATION;
		tweenRotation.SetOnFinished(mTweenHalfCompleteDelegate);
		tweenRotation.ResetToBeginning();
		tweenRotation.PlayForward();
	}

	public void Flip()
	{
		if (!mIsAnimating)
		{
			ForceFlip();
		}
	}

	/// <summary>
	/// Runs when the first half ends. The incoming face starts edge-on at the opposite sign and
	/// turns flat: front to back plays TweenBack from 90 to 0, back to front plays TweenFront from
	/// -90 to 0, then OnFlipComplete ends the flip.
	/// </summary>
	public void OnHalfwayThroughFlip()
	{
		TweenRotation tweenRotation;
		float x;
		float y;
		if (mCurrentSide == Side.Front)
		{
			mCurrentSide = Side.Back;
			FrontSide.SetActive(false);
			BackSide.SetActive(true);
			tweenRotation = TweenBack;
			x = 90f;
			y = 0f;
		}
		else
		{
			mCurrentSide = Side.Front;
			FrontSide.SetActive(true);
			BackSide.SetActive(false);
			tweenRotation = TweenFront;
			x = -90f;
			y = 0f;
		}
		tweenRotation.from = new Vector3(0f, x, 0f);
		tweenRotation.to = new Vector3(0f, y, 0f);
		tweenRotation.duration = HALF_DURATION;
		tweenRotation.SetOnFinished(mTweenCompleteDelegate);
		tweenRotation.ResetToBeginning();
		tweenRotation.PlayForward();
	}

	public void OnFlipComplete()
	{
		mIsAnimating = false;
	}
}
