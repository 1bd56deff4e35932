using UnityEngine;
using System;

/// <summary>
/// A horizontal meter.
/// </summary>
public class UiMeter : MonoBehaviour {

	#region Constants

	public const string ASSET_METER_CAP_SUFFIX = "_cap";
    public const string ASSET_METER_STRETCH_SUFFIX = "_stretch";

    #endregion

    public int FillAnimationNumDelayFrames;
    public int FillAnimationNumDurationFrames;
    
    public int SecondaryFillAnimationNumDelayFrames;
    public int SecondaryFillAnimationNumDurationFrames;

	#region Members
    private bool mInitialized;
	private bool mIsSecondaryBarActive;
	// Primary bar is the one that is always shown, may be smaller than the secondary.
    // Example: Usage for the primary bar may be to show current health of an enemy, while the secondary bar may show max health.
    private float mPrimaryCurrentFillValue;
	private int mPrimaryAnimNumDelayFrames;
	private float mPrimaryAnimStepValue;
	private float mPrimaryAnimTargetValue;
	private bool mIsPrimaryAnimating;
	private float mSecondaryCurrentFillValue;
	private int mSecondaryAnimNumDelayFrames;
	private float mSecondaryAnimStepValue;
	private float mSecondaryAnimTargetValue;
	private bool mIsSecondaryAnimating;
	
	public UI2DSprite BackgroundSprite;
    public UI2DSprite ForegroundSpriteLeft;
    public UI2DSprite ForegroundSpriteRight;
    public UI2DSprite ForegroundSpriteStretch;
    public UI2DSprite SecondaryForegroundSpriteLeft;
    public UI2DSprite SecondaryForegroundSpriteRight;
    public UI2DSprite SecondaryForegroundSpriteStretch;
	
    // Note - ints are used here so we don't have duplicate resized sized.  However, only certain widths will work so that they are divided evenly by 2.  Try to keep sizes to 2->16px
    private int mCapWidth = 2;
    private int mRightCapPos = 292;
    private int mStretchSize = 290;

    public event TorviVia.UiEventHandler PrimaryBarAnimationComplete;

    #endregion
    
    #region Methods

    public int BackgroundWidth = 300;
    public int ForegroundWidth = 294;

    public void Initialize()
    {
        // Leave room on either size if the foreground is smaller than the background, so we can easily center the foreground.
        if (BackgroundSprite != null)
        {
            // Half the width difference shifts the background left so the narrower foreground sits
            // centred. Example: 300 and 294 give an offset of 3.
            float centeringOffset = (BackgroundWidth - ForegroundWidth) / 2.0f;
            Vector3 pos = BackgroundSprite.gameObject.transform.localPosition;
            pos.x = -centeringOffset;
            BackgroundSprite.gameObject.transform.localPosition = pos;
            BackgroundSprite.width = BackgroundWidth;
        }

        // The cap width comes from the left sprite and is used for both caps, so both cap sprites
        // should share one width.
        mCapWidth = ForegroundSpriteLeft.width;
        ForegroundSpriteStretch.pivot = UIWidget.Pivot.Left;
        Vector3 localLeft = ForegroundSpriteLeft.gameObject.transform.localPosition;
        localLeft.x = mCapWidth;
        ForegroundSpriteLeft.gameObject.transform.localPosition = localLeft;
        Vector3 leftScale = ForegroundSpriteLeft.gameObject.transform.localScale;
        // The left cap is mirrored horizontally, so the same cap asset serves both ends; invert
        // keeps its fill growing from the outer edge inward.
        leftScale.x = -1;
        ForegroundSpriteLeft.gameObject.transform.localScale = leftScale;
        ForegroundSpriteLeft.type = UIBasicSprite.Type.Filled;
        ForegroundSpriteLeft.fillDirection = UIBasicSprite.FillDirection.Horizontal;
        ForegroundSpriteLeft.invert = true;

        ForegroundSpriteStretch.pivot = UIWidget.Pivot.Left;
        Vector3 localRight = ForegroundSpriteRight.gameObject.transform.localPosition;
        // The right cap starts where the foreground width minus its own width ends. Example: 294
        // and 2 give 292.
        localRight.x = mRightCapPos = ForegroundWidth - ForegroundSpriteRight.width;
        ForegroundSpriteRight.gameObject.transform.localPosition = localRight;
        ForegroundSpriteRight.type = UIBasicSprite.Type.Filled;
        ForegroundSpriteRight.fillDirection = UIBasicSprite.FillDirection.Horizontal;

        ForegroundSpriteStretch.pivot = UIWidget.Pivot.Left;
        Vector3 localStretch = ForegroundSpriteStretch.gameObject.transform.localPosition;
        localStretch.x = mCapWidth;
        ForegroundSpriteStretch.gameObject.transform.localPosition = localStretch;
        ForegroundSpriteStretch.type = UIBasicSprite.Type.Simple;

		if (SecondaryForegroundSpriteLeft)
		{
            SecondaryForegroundSpriteLeft.pivot = UIWidget.Pivot.Left;
			SecondaryForegroundSpriteLeft.gameObject.transform.localPosition = localLeft;
			SecondaryForegroundSpriteLeft.gameObject.transform.localScale = leftScale;
			SecondaryForegroundSpriteLeft.type = UIBasicSprite.Type.Filled;
			SecondaryForegroundSpriteLeft.fillDirection = UIBasicSprite.FillDirection.Horizontal;
			SecondaryForegroundSpriteLeft.invert = true;
			// Secondary sprites copy the primary layout but stay hidden until ShowSecondaryBar is
			// called.
			SecondaryForegroundSpriteLeft.gameObject.SetActive(false);
		}

		if (SecondaryForegroundSpriteStretch)
		{
            SecondaryForegroundSpriteStretch.pivot = UIWidget.Pivot.Left;
			SecondaryForegroundSpriteStretch.gameObject.transform.localPosition = ForegroundSpriteStretch.gameObject.transform.localPosition;
			SecondaryForegroundSpriteStretch.type = UIBasicSprite.Type.Simple;
			SecondaryForegroundSpriteStretch.gameObject.SetActive(false);
		}

		if (SecondaryForegroundSpriteRight)
		{
            SecondaryForegroundSpriteRight.pivot = UIWidget.Pivot.Left;
			SecondaryForegroundSpriteRight.gameObject.transform.localPosition = ForegroundSpriteRight.gameObject.transform.localPosition;
			SecondaryForegroundSpriteRight.type = UIBasicSprite.Type.Filled;
			SecondaryForegroundSpriteRight.fillDirection = UIBasicSprite.FillDirection.Horizontal;
			SecondaryForegroundSpriteRight.gameObject.SetActive(false);
		}

		// Bar initialization
		mCapWidth = ForegroundSpriteLeft.width;
		// The stretch covers the foreground between the two caps. Example: 294 minus two caps of 2
		// gives 290.
		mStretchSize = ForegroundWidth - mCapWidth - mCapWidth;

		// Redraws at the current fill values so a re-initialised meter keeps showing what it
		// showed before.
		if (FillAnimationNumDurationFrames > 0)
		{
			SetCurrentValueForSprites(mPrimaryCurrentFillValue, ForegroundSpriteLeft, ForegroundSpriteStretch, ForegroundSpriteRight);
		}

		if (SecondaryFillAnimationNumDurationFrames > 0 && SecondaryForegroundSpriteLeft &&  SecondaryForegroundSpriteStretch && SecondaryForegroundSpriteRight)
		{
			SetCurrentValueForSprites(mSecondaryCurrentFillValue, SecondaryForegroundSpriteLeft, SecondaryForegroundSpriteStretch, SecondaryForegroundSpriteRight);
		}
		
		// Initialize hides the secondary sprites, so the flag is reset to match.
		mIsSecondaryBarActive = false;
        mInitialized = true;
    }    

    /// <summary>
    /// Called once per frame to handle state updates.
    /// </summary>
    public void Update()
    {
        // Primary bar update
		if (mIsPrimaryAnimating)
        {
			if (mPrimaryAnimNumDelayFrames > 0)
            {
				mPrimaryAnimNumDelayFrames--;
            }
			else
            {
				// Primary bar
            float primaryTolerance = 0.001f;
				// Steps by a fixed amount each frame until within 0.001 of the target, then snaps
				// to it.
				if (Mathf.Abs(mPrimaryCurrentFillValue - mPrimaryAnimTargetValue) > primaryTolerance)
                {
					mPrimaryCurrentFillValue += mPrimaryAnimStepValue;
                }
                else
                {
					mPrimaryCurrentFillValue = mPrimaryAnimTargetValue;

					// Important: should set this flag to false BEFORE invoking any external events.  (Somehow I always forget this is important)
					mIsPrimaryAnimating = false;

					// Send out an event if we've finished the primary bar animation
					if (PrimaryBarAnimationComplete != null)
					{
						PrimaryBarAnimationComplete();
					}
				}

				SetCurrentValueForSprites(mPrimaryCurrentFillValue, ForegroundSpriteLeft, ForegroundSpriteStretch, ForegroundSpriteRight);
			}
		}

        // Secondary bar update
		if (mIsSecondaryAnimating)
        {
			if (mSecondaryAnimNumDelayFrames > 0)
            {
				mSecondaryAnimNumDelayFrames--;
            }
			else
            {
                // Secondary bar
                float secondaryTolerance = 0.001f;
				if (Mathf.Abs(mSecondaryCurrentFillValue - mSecondaryAnimTargetValue) > secondaryTolerance)
                {
					mSecondaryCurrentFillValue += mSecondaryAnimStepValue;
                    
                }
                else
                {
					mSecondaryCurrentFillValue = mSecondaryAnimTargetValue;
					mIsSecondaryAnimating = false;
				}

				SetCurrentValueForSprites(mSecondaryCurrentFillValue, SecondaryForegroundSpriteLeft, SecondaryForegroundSpriteStretch, SecondaryForegroundSpriteRight);
			}					
		}
	}

	/// <summary>
	/// Set the current value on the meter and possibly set an animation.  This method will override any existing animations.
	/// </summary>
	/// <param name="value">Numerator of the fraction.</param>
	/// <param name="maximum">Denominator of the fraction.</param>
	/// <param name="animNumDurationFrames"> IMPORTANT NOTE - animNumDurationFrames and animNumDelayFrames should really be set on the meter, but the arguments can be added to the function call if animation should occur.</param>
	/// <param name="animNumDelayFrames"></param>
    public void SetValue(float value, float maximum, int animNumDurationFrames = -1, int animNumDelayFrames = -1)
    {
        // A zero maximum produces a non-finite fill value; callers must pass a non-zero maximum.
        SetValue(value / maximum, animNumDurationFrames, animNumDelayFrames);
    }

	/// <summary>
	/// Set the target value on the meter and possibly set an animation.  This method will override any existing animations.
	/// </summary>
	/// <param name="targetFillPercent">The new fill value for the primary fill bar specificed as a percentage from 0..1</param>
	/// <param name="animNumDurationFrames"> IMPORTANT NOTE - animNumDurationFrames and animNumDelayFrames should really be set on the meter, but the arguments can be added to the function call if animation should occur.</param>
	/// <param name="animNumDelayFrames"></param>
	public void SetValue(float targetFillPercent, int animNumDurationFrames = -1, int animNumDelayFrames = -1)
    {
		if (!mInitialized)
			Initialize();

		// As on the secondary bar, omitting a duration keeps the meter's own setting.
		if (animNumDurationFrames >= 0)
			FillAnimationNumDurationFrames = animNumDurationFrames;

		if (animNumDelayFrames >= 0)
			FillAnimationNumDelayFrames = animNumDelayFrames;

		if (FillAnimationNumDurationFrames > 0)
        {
			// The step is a fixed share of the distance, so the animation lasts the given number
			// of frames. Example: from 0.2 to 0.8 over 30 frames steps 0.02 per frame.
			mPrimaryAnimStepValue = (targetFillPercent - mPrimaryCurrentFillValue) / FillAnimationNumDurationFrames;
			mPrimaryAnimTargetValue = targetFillPercent;
			mPrimaryAnimNumDelayFrames = FillAnimationNumDelayFrames;
			mIsPrimaryAnimating = true;
		}
		else
        {
			mIsPrimaryAnimating = false;
			mPrimaryAnimTargetValue = targetFillPercent;
			mPrimaryCurrentFillValue = targetFillPercent;
			SetCurrentValueForSprites(mPrimaryCurrentFillValue, ForegroundSpriteLeft, ForegroundSpriteStretch, ForegroundSpriteRight);
		}
    }

	/// <summary>
	/// Set a numerical value with an offset.  Assumes value of offset..1, where offset is how much of the bar will always be shown.
    /// For example: SetValueWithOffset(50, 100, 0.5f) will display 50 of 100 with a offset of 50.
    /// For example: SetValueWithOffset(100, 100, 0.5f) will display 100 of 100 with a offset of 50.
	/// </summary>
	/// <param name="value">Numerator of the fraction.</param>
	/// <param name="maximum">Denominator of the fraction.</param>
	/// <param name="offset">The amount of the bar that will always be shown (as a percentage from 0..1).<param>
	/// <param name="animNumDurationFrames"> IMPORTANT NOTE - animNumDurationFrames and animNumDelayFrames should really be set on the meter, but the arguments can be added to the function call if animation should occur.</param>
	/// <param name="animNumDelayFrames"></param>
	public void SetValueWithOffset(float value, float maximum, float offset, int animNumDurationFrames = -1, int animNumDelayFrames = -1)
	{
		// Maps 0..1 onto offset..1. Example: 25 of 100 with offset 0.5 gives 0.625.
		SetValue((value / maximum) * (1 - offset) + offset, animNumDurationFrames, animNumDelayFrames);
	}

	/// <summary>
	/// Set the target value using a offset.  Assumes 0 .. 1
	/// For example: SetValueWithOffset(0, 0.5f) will display a half filled bar.
	/// For example: SetValueWithOffset(1.0f, 0.5f) will display a full bar.
	/// </summary>
	/// <param name="targetFillPercent">The new fill value for the primary fill bar specificed as a percentage from 0..1.</param>
	/// <param name="offset">The amount of the bar that will always be shown (as a percentage from 0..1).<param>
	/// <param name="animNumDurationFrames"> IMPORTANT NOTE - animNumDurationFrames and animNumDelayFrames should really be set on the meter, but the arguments can be added to the function call if animation should occur.</param>
	/// <param name="animNumDelayFrames"></param>
	public void SetValueWithOffset(float targetFillPercent, float offset, int animNumDurationFrames = -1, int animNumDelayFrames = -1)
	{
		SetValue(targetFillPercent * (1 - offset) + offset, animNumDurationFrames, animNumDelayFrames);
	}

	/// <summary>
	/// Set the current value on the secondary bar meter and possibly set an animation.  This method will override any existing animations.
	/// </summary>
	/// <param name="value">Numerator of the fraction.</param>
	/// <param name="maximum">Denominator of the fraction.</param>
	/// <param name="animNumDurationFrames"> IMPORTANT NOTE - animNumDurationFrames and animNumDelayFrames should really be set on the meter, but the arguments can be added to the function call if animation should occur.</param>
	/// <param name="animNumDelayFrames"></param>
	public void SetSecondaryValue(float value, float maximum, int animNumDurationFrames = -1, int animNumDelayFrames = -1)
	{
		SetSecondaryValue(value / maximum, animNumDurationFrames, animNumDelayFrames);
	}

	/// <summary>
	/// Set the target (ending) value on the secondary bar meter and possibly set an animation.  This method will override any existing animations.
	/// </summary>
	/// <param name="targetFillPercent">The new fill value for the secondary fill bar specificed as a percentage from 0..1</param>
	/// <param name="animNumDurationFrames"> IMPORTANT NOTE - animNumDurationFrames and animNumDelayFrames should really be set on the meter, but the arguments can be added to the function call if animation should occur.</param>
	/// <param name="animNumDelayFrames"></param>
	public void SetSecondaryValue(float targetFillPercent, int animNumDurationFrames = -1, int animNumDelayFrames = -1)
    {
		// Currently seems like a safeguard is needed otherwise the "Setup Notebook" will get killed.
		if (SecondaryForegroundSpriteLeft &&  SecondaryForegroundSpriteStretch && SecondaryForegroundSpriteRight)
        {
			if (!mInitialized)
				Initialize();

			if (!mIsSecondaryBarActive)
            {
				ShowSecondaryBar();
					}

			// Negative arguments keep the previous secondary animation settings instead of
			// disabling animation.
			if (animNumDurationFrames >= 0)
				SecondaryFillAnimationNumDurationFrames = animNumDurationFrames;

			if (animNumDelayFrames >= 0)
				SecondaryFillAnimationNumDelayFrames = animNumDelayFrames;

			if (SecondaryFillAnimationNumDurationFrames > 0)
            {
				// Starts from the current secondary value, so a call mid-animation continues from
				// where the bar currently is.
				mSecondaryAnimStepValue = (targetFillPercent - mSecondaryCurrentFillValue) / SecondaryFillAnimationNumDurationFrames;
				mSecondaryAnimTargetValue = targetFillPercent;
				mSecondaryAnimNumDelayFrames = SecondaryFillAnimationNumDelayFrames;
				mIsSecondaryAnimating = true;
			}
			else
            {
					mIsSecondaryAnimating = false;
				mSecondaryAnimTargetValue = targetFillPercent;
					mSecondaryCurrentFillValue = targetFillPercent;
				SetCurrentValueForSprites(mSecondaryCurrentFillValue, SecondaryForegroundSpriteLeft, SecondaryForegroundSpriteStretch, SecondaryForegroundSpriteRight);
				}
        }
    }

	/// <summary>
	/// Set the current value on the secondary bar meter with an offset.  Assumes value of offset..1, where offset is how much of the bar will always be shown.
	/// For example: SetSecondaryValueWithOffset(0, 100, 0.5f) will display 50 of 100 with a offset of 50.
	/// For example: SetSecondaryValueWithOffset(100, 100, 0.5f) will display 100 of 100 with a offset of 50.
	/// Note - this method will override any existing animations.
	/// </summary>
	/// <param name="value">Numerator of the fraction.</param>
	/// <param name="maximum">Denominator of the fraction.</param>
	/// <param name="offset">The amount of the bar that will always be shown (as a percentage from 0..1).<param>
	/// <param name="animNumDurationFrames"> IMPORTANT NOTE - animNumDurationFrames and animNumDelayFrames should really be set on the meter, but the arguments can be added to the function call if animation should occur.</param>
	/// <param name="animNumDelayFrames"></param>
	public void SetSecondaryValueWithOffset(float value, float maximum, float offset, int animNumDurationFrames = -1, int animNumDelayFrames = -1)
	{
		// Maps 0..1 onto offset..1. Example: 0 of 100 with offset 0.5 gives 0.5, a half-filled
		// bar.
		SetSecondaryValue((value / maximum) * (1 - offset) + offset, animNumDurationFrames, animNumDelayFrames);
	}
	
	/// <summary>
	/// Set the target value on the secondary bar meter using a offset.  
	/// For example: SetSecondaryValueWithOffset(0, 0.5f) will display a half filled bar.
	/// For example: SetSecondaryValueWithOffset(1.0f, 0.5f) will display a full bar.
	/// Note - this method will override any existing animations.
	/// </summary>
	/// <param name="targetFillPercent">The new fill value for the secondary fill bar specificed as a percentage from 0..1.</param>
	/// <param name="offset">The amount of the bar that will always be shown (as a percentage from 0..1).<param>
	/// <param name="animNumDurationFrames"> IMPORTANT NOTE - animNumDurationFrames and animNumDelayFrames should really be set on the meter, but the arguments can be added to the function call if animation should occur.</param>
	/// <param name="animNumDelayFrames"></param>
	public void SetSecondaryValueWithOffset(float targetFillPercent, float offset, int animNumDurationFrames = -1, int animNumDelayFrames = -1)
	{
		SetSecondaryValue(targetFillPercent * (1-offset) + offset, animNumDurationFrames, animNumDelayFrames);
	}

	/// <summary>
	/// Show the secondary meter.
	/// </summary>
	public void ShowSecondaryBar()
    {
		SecondaryForegroundSpriteLeft.gameObject.SetActive(true);
		SecondaryForegroundSpriteStretch.gameObject.SetActive(true);
		SecondaryForegroundSpriteRight.gameObject.SetActive(true);
		mIsSecondaryBarActive = true;
    }

	/// <summary>
	/// Hide the secondary meter.
	/// </summary>
	public void HideSecondaryBar()
    {
		SecondaryForegroundSpriteLeft.gameObject.SetActive(false);
		SecondaryForegroundSpriteStretch.gameObject.SetActive(false);
		SecondaryForegroundSpriteRight.gameObject.SetActive(false);
		mIsSecondaryBarActive = false;
    }

	/// <summary>
	/// Sets the fill graphics for the primary fill bar.
	/// </summary>
	/// <param name="assetPrefix">The name of the Unity texture asset without the suffix (excluding '_cap' and '_fill' from the name)</param>
	public void SetPrimaryAsset(string assetPrefix)
    {
        ForegroundSpriteLeft.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(assetPrefix + ASSET_METER_CAP_SUFFIX);
        // Both caps use the same cap asset; the left one is mirrored by its negative x scale.
        ForegroundSpriteRight.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(assetPrefix + ASSET_METER_CAP_SUFFIX);
        ForegroundSpriteStretch.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(assetPrefix + ASSET_METER_STRETCH_SUFFIX);
    }

	/// <summary>
	/// Sets the fill graphics for the secondary fill bar.
	/// </summary>
	/// <param name="assetPrefix">The name of the Unity texture asset without the suffix (excluding '_cap' and '_fill' from the name)</param>
	public void SetSecondaryAsset(string assetPrefix)
    {
        SecondaryForegroundSpriteLeft.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(assetPrefix + ASSET_METER_CAP_SUFFIX);
        SecondaryForegroundSpriteRight.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(assetPrefix + ASSET_METER_CAP_SUFFIX);
        SecondaryForegroundSpriteStretch.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(assetPrefix + ASSET_METER_STRETCH_SUFFIX);
    }

	/// <summary>
	/// Sets the background graphics for the fill bar.
	/// </summary>
	/// <param name="assetId">The name of the Unity texture asset.</param>
	public void SetBackgroundAsset(string assetId)
    {
        BackgroundSprite.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(assetId);
    }
    
	/// <summary>
	/// Sets the state of the meter sprites based on it's currently fill value.  Determines whether the left, right or stretch sprites are used.
	/// </summary>
	/// <param name="fillPercent">The current value of fill for the meter (specified as a percentage from 0..1).</param>
	/// <param name="leftSprite">The left sprite (filled sprite that resized during animation).</param>
	/// <param name="stretchSprite">The sprite in the center of the meter that is resized to accommodate the fill value.</param>
	/// <param name="rightSprite">The right sprite (filled sprite that resized during animation).</param>
	private void SetCurrentValueForSprites(float fillPercent, UI2DSprite leftSprite, UI2DSprite stretchSprite, UI2DSprite rightSprite)
    {
		// Converts the fraction to pixels and picks which pieces are visible. Example: width 294,
		// caps of 2, fill 0.5 gives 147, drawn as a full left cap plus a stretch of 145.
		float currentFillWidth = fillPercent * ForegroundWidth;
		if (currentFillWidth <= mCapWidth)
        {
            // Left side
            leftSprite.alpha = 1;
            stretchSprite.alpha = 0;
            rightSprite.alpha = 0;

			// Inside the left cap only that cap is partly filled. Example: 1 pixel of a 2-pixel
			// cap gives a fill amount of 0.5.
			leftSprite.fillAmount = currentFillWidth / mCapWidth;
        }
		else if (currentFillWidth <= mRightCapPos)
        {
            // Middle
            leftSprite.alpha = 1;
            stretchSprite.alpha = 1;
            rightSprite.alpha = 0;
            
            leftSprite.fillAmount = 1;
			// Floored because widget widths are whole pixels.
			stretchSprite.width = Mathf.FloorToInt(currentFillWidth - mCapWidth);
        }
        else
        {
            // Right side
            leftSprite.alpha = 1;
            stretchSprite.alpha = 1;
            rightSprite.alpha = 1;

			leftSprite.fillAmount = 1;
			stretchSprite.width = mStretchSize;
			// Values above 1 give a fill amount over 1 on the right cap; the fraction is not
			// clamped.
			rightSprite.fillAmount = (currentFillWidth - mRightCapPos) / mCapWidth;
        }
    }
	#endregion
}
