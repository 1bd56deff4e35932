/*
 * Draws a fill bar at a fraction set by SetProgress, between FillBarEmptyWidth and
 * FillBarFullWidth; activation computes the span between those widths and redraws. While
 * mIsAnimating is set, Update counts frames down and redraws on each.
 */
using UnityEngine;
using TorviVia;

public class UiResourcePotentialMeter : ActivatedBehavior
{
    public int FillBarEmptyWidth; // the width of the fill bar when 0%
    public int FillBarFullWidth; // the width of the fill bar when 100%
    public int AnimationFrameDuration;

    public UI2DSprite FillBar;

    private bool mIsAnimating;
    private float mProgress;
    private int mAnimFrameCounter;

    private int mFillBarStretch;

    // public members
    // ----------------------------------------------------------------

    protected override void OnActivated()
    {
        Initialize();
        UpdateDisplay();
    }

    protected override void OnDeactivated()
    {
    }

    public void SetProgress(float progress)
    {
        mProgress = progress;
        UpdateDisplay();
    }

    // private members
    // ----------------------------------------------------------------

    private void Update()
    {
        // tween value animations

        if (mIsAnimating)
        {
            --mAnimFrameCounter;

            if (mAnimFrameCounter <= 0)
            {
                mIsAnimating = false;
            }

            UpdateDisplay();
        }
    }

    /// <summary>
    /// Width is empty plus the floored share of the span: widths 4 and 104 with progress 0.456 give
    /// 4 + 45 = 49. Before activation the span is 0, so the bar stays at the empty width.
    /// </summary>
    private void UpdateDisplay()
    {
        // update fill level

        FillBar.width = FillBarEmptyWidth + Mathf.FloorToInt(mFillBarStretch * mProgress);
    }

    private void Initialize()
    {
        mFillBarStretch = FillBarFullWidth - FillBarEmptyWidth;
    }
}
