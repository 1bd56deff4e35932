/*
 * Shows one resource type's stored amount and capacity, animating the amount and stretching a fill
 * bar in proportion. With ShouldAutoUpdate set, activation reads the stored totals and subscribes
 * to ResourceUpdated, whose events are filtered by MeterResourceType; without it, the owner feeds
 * values through Initialize(int, int) and OnResourceUpdated. Update steps the animation and also
 * redraws when the widget's width changes, since the bar's span comes from that width.
 */
using UnityEngine;

public class UiResourceMeter : UiFocusableMeter
{
    public ResourceType MeterResourceType;
    public int FillBarEmptyWidth; // the width of the fill bar when 0%

    public int AnimationFrameDuration;

    public UILabel DisplayLabel;
    public UILabel MaxLabel;
    public UI2DSprite FillBar;

    private World WorldRef;

    private int mDisplayedAmount;
    private int mMaximumAmount;

    private bool mIsAnimating;
    private int mAnimFrameCounter;
    private int mAnimValueTarget;
    private float mAnimValueStep;
    private float mAnimValueAccumulation;

    /// <summary>
    /// Pixel span between an empty and a full bar: the widget width minus FillBarEmptyWidth.
    /// </summary>
    private int mFillBarStretch;

    private UIWidget mWidgetRef;

    public bool ShouldAutoUpdate = true;

    // public members
    // ----------------------------------------------------------------

    /// <summary>
    /// Pauses meter update events and value animation.
    /// </summary>
    public void PauseMeterUpdates()
    {
        if (WorldRef != null && ShouldAutoUpdate)
        {
            WorldRef.ResourceManager.ResourceUpdated -= OnResourceUpdated;
        }
    }

    /// <summary>
    /// Resumes meter update events. If the value of the meter is different than the current display value,
    /// it will animate to the new value. Otherwise, nothing will happen.
    /// </summary>
    public void ResumeMeterUpdates()
    {
        // update values
        if (WorldRef != null)
        {
            // the resource manager only informs us when there is a change. so we need to manually set the meter's display value immediately
            ResourceTotal rt = WorldRef.ResourceManager.GetStoredResources(true).GetResource(MeterResourceType);

            // A change in capacity alone also triggers an update, so the max label and bar ratio
            // follow it.
            if (rt.Amount != mDisplayedAmount || rt.Capacity != mMaximumAmount)
            {
                OnResourceUpdated(MeterResourceType, rt.Amount, rt.Capacity);
            }

            if (ShouldAutoUpdate)
            {
                WorldRef.ResourceManager.ResourceUpdated -= OnResourceUpdated;
                WorldRef.ResourceManager.ResourceUpdated += OnResourceUpdated;
            }
        }
    }

    protected override void OnActivated()
    {
        if (ShouldAutoUpdate)
        {
            Initialize();

            UpdateDisplay();
        }
    }

    /// <summary>
    /// Unsubscribes whatever ShouldAutoUpdate is; removing an unattached handler does nothing.
    /// </summary>
    protected override void OnDeactivated()
    {
        if (WorldRef != null)
        {
            WorldRef.ResourceManager.ResourceUpdated -= OnResourceUpdated;
        }
    }

    public void OnResourceUpdated(ResourceType type, int newValue, int capacity)
    {
        if (type == MeterResourceType)
        {
            // tell resource meter to animate

            mAnimValueAccumulation = 0f;
            // Capacity takes effect at once while the amount animates from the shown value.
            mAnimValueStep = (float)(newValue - mDisplayedAmount) / (float)AnimationFrameDuration;
            mAnimValueTarget = newValue;
            mMaximumAmount = capacity;

            mAnimFrameCounter = AnimationFrameDuration;
            mIsAnimating = true;

            UpdateDisplay();

            if (ScaleTween != null)
            {
                ScaleTween.ResetToBeginning();
                ScaleTween.PlayForward();
            }
        }
    }

    public void Update()
    {
        // tween value animations

        if (mIsAnimating)
        {
            --mAnimFrameCounter;

            if (mAnimFrameCounter <= 0)
            {
                mIsAnimating = false;
                mDisplayedAmount = mAnimValueTarget;
                UpdateDisplay();
            }
            else
            {
                mAnimValueAccumulation += mAnimValueStep;

                // The step does not redraw here; the check below redraws on every animating frame,
                // and the snapping frame redraws directly.
                int i = Mathf.FloorToInt(mAnimValueAccumulation);

                if (i != 0)
                {
                    mAnimValueAccumulation -= i;
                    mDisplayedAmount += i;
                }
            }
        }

        // check if fill bar needs immediate update due to resize

        int newStretchValue = mWidgetRef.width - FillBarEmptyWidth;

        // mWidgetRef is only assigned by the two Initialize overloads, so one of them must run
        // before the first Update.
        if (newStretchValue != mFillBarStretch || mIsAnimating)
        {
            mFillBarStretch = newStretchValue;
            UpdateDisplay();
        }
    }


    private void UpdateDisplay()
    {
        // update labels

        DisplayLabel.text = LocalizationUtil.LocalizeNumber(mDisplayedAmount);
        MaxLabel.text = LocalizationUtil.LocPrint("TXT_MAX_RESOURCE", new string[] { LocalizationUtil.LocalizeNumber(mMaximumAmount) });

        // update fill level

        if (mMaximumAmount > 0)
        {
            // Integer division truncates: widget width 210 and FillBarEmptyWidth 10 give a stretch
            // of 200, so 250 of 1000 draws 10 + 200*250/1000 = 60 pixels. A capacity of 0 leaves
            // the bar width as it was.
            FillBar.width = FillBarEmptyWidth + Mathf.FloorToInt((mFillBarStretch * mDisplayedAmount) / mMaximumAmount);
        }
    }

    /// <summary>
    /// Sets the widget and stretch and shows the given values without subscribing to any event.
    /// </summary>
    public void Initialize(int startDisplayAmount, int startMaxAmount)
    {
        mWidgetRef = gameObject.GetComponent<UIWidget>();
        mFillBarStretch = mWidgetRef.width - FillBarEmptyWidth;

        mDisplayedAmount = startDisplayAmount;
        mMaximumAmount = startMaxAmount;

        UpdateDisplay();
    }

    private void Initialize()
    {
        mWidgetRef = gameObject.GetComponent<UIWidget>();
        mFillBarStretch = mWidgetRef.width - FillBarEmptyWidth;

        if (WorldRef == null)
        {
            WorldRef = World.GetInstance();
        }

        // Reads the stored totals directly, so the first display after activation is not animated.
        ResourceTotal rt = WorldRef.ResourceManager.GetStoredResources(true).GetResource(MeterResourceType);
        mDisplayedAmount = rt.Amount;
        mMaximumAmount = rt.Capacity;

        WorldRef.ResourceManager.ResourceUpdated += OnResourceUpdated;
    }
}
