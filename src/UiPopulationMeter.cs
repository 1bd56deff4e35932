/*
 * Shows the world's total population in a label and animates it toward each new value over
 * AnimationFrameDuration frames. The first activation fetches the World and subscribes to
 * PopulationChanged; deactivation or PauseMeterUpdates unsubscribes, and a later activation or
 * ResumeMeterUpdates catches up by animating to any value missed meanwhile. Update steps the shown
 * number each frame until the counter runs out, then snaps to the target.
 */
using UnityEngine;
using TorviVia;

public class UiPopulationMeter : UiFocusableMeter
{
    public ResourceType MeterResourceType;
    public int FillBarEmptyWidth; // the width of the fill bar when 0%
    public int FillBarFullWidth; // the width of the fill bar when 100%
    public int AnimationFrameDuration;

    public UILabel DisplayLabel;
    public UI2DSprite FillBar;

    private World World;

    private int mDisplayedAmount;

    private bool mIsAnimating;
    private int mAnimFrameCounter;
    private int mAnimValueTarget;
    private float mAnimValueStep;
    private float mAnimValueAccumulation;

    // public members
    // ----------------------------------------------------------------

    /// <summary>
    /// Pauses meter update events and value animation.
    /// </summary>
    public void PauseMeterUpdates()
    {
        if (World != null)
        {
            World.Population.PopulationChanged -= Population_PopulationChanged;
        }
    }

    /// <summary>
    /// Resumes meter update events. If the value of the meter is different than the current display value,
    /// it will animate to the new value. Otherwise, nothing will happen.
    /// </summary>
    public void ResumeMeterUpdates()
    {
        // update values
        if (World != null)
        {
            int v = World.Population.TotalPopulation;

            if (v != mDisplayedAmount)
            {
                Population_PopulationChanged(World.Population, mDisplayedAmount, v);
            }

            // Removing before adding keeps a single subscription, since removing a handler that is
            // not attached does nothing in C#.
            World.Population.PopulationChanged -= Population_PopulationChanged;
            World.Population.PopulationChanged += Population_PopulationChanged;
        }
    }

    protected override void OnActivated()
    {
        Initialize();
        UpdateDisplay();
    }

    protected override void OnDeactivated()
    {
        if (World != null)
        {
            World.Population.PopulationChanged -= Population_PopulationChanged;
        }
    }

    // private members
    // ----------------------------------------------------------------

    private void Update()
    {
        // tween value animations
        if (mIsAnimating)
        {
            --mAnimFrameCounter;

            // The last frame snaps to the target, so rounding in the steps never leaves the label
            // off.
            if (mAnimFrameCounter <= 0)
            {
                mIsAnimating = false;
                mDisplayedAmount = mAnimValueTarget;
                UpdateDisplay();
            }
            else
            {
                mAnimValueAccumulation += mAnimValueStep;

                // Flooring carries the fraction over: a step of 2.5 raises the display by 2, then
                // 3, then 2; a step of -2.5 floors to -3 and keeps 0.5, so the remainder stays
                // between 0 and 1.
                int i = Mathf.FloorToInt(mAnimValueAccumulation);

                if (i != 0)
                {
                    mAnimValueAccumulation -= i;
                    mDisplayedAmount += i;
                    UpdateDisplay();
                }
            }
        }
    }

    private void UpdateDisplay()
    {
        // update labels
        DisplayLabel.text = mDisplayedAmount.ToString();
    }

    private void Initialize()
    {
        // The first activation shows the count directly without animating; later ones go through
        // ResumeMeterUpdates.
        if (World == null)
        {
            World = World.GetInstance();
            mDisplayedAmount = World.Population.TotalPopulation;
            World.Population.PopulationChanged += Population_PopulationChanged;
        }
        else
        {
            ResumeMeterUpdates();
        }
    }

    private void Population_PopulationChanged(Population sender, int oldValue, int newValue)
    {
        // tell meter to animate
        mAnimValueAccumulation = 0f;
        // The step is measured from the shown number, not oldValue, so an update mid-animation
        // continues from the label. Example: shown 100, new 130, 10 frames gives 3.0 per frame;
        // nine frames reach 127 and the tenth sets 130.
        mAnimValueStep = (float)(newValue - mDisplayedAmount) / (float)AnimationFrameDuration;
        mAnimValueTarget = newValue;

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
