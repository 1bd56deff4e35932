/*
 * Shows a death count above a building and flashes its backing sprite when the count rises.
 * Initialize resets the count and places the widget. SetDeathCount raises the count and starts a
 * pulse. Update swings the backing's grey level between 0.7 and 1.0 for about one second of
 * World.DeltaTime, then darkens it toward 0.
 */
using TorviVia;
using UnityEngine;

public class PopEatenIndicator : MonoBehaviour
{
    public GameObject ContainerWidget;
    public UILabel Label;
    public UI2DSprite Backing;

    /// <summary>
    /// Gates visibility: while this is false, Initialize and SetDeathCount both keep the object
    /// inactive.
    /// </summary>
    public bool IsEnabled = false;

    private float mAnimationTimer = 0;

    private bool mIsPulsing = false;
    private bool mIsPulsingUp = false;

    private static float PULSE_DURATION = 1.0f;
    private static float PULSE_SPEED = 0.1f;
    private static float PULSE_RANGE_LOW = 0.7f;
    private static float PULSE_RANGE_HIGH = 1.0f;
    private static float DECAY_SPEED = 0.005f;
    private static float COLOR_FULL = 1.0f;

    private Color mCurrentPulseColor;
    private float mCurrentPulseColorComponent;

    private int mDeathCount;

    public void Initialize(BuildingBase building, int initialCount = 0)
    {
        mDeathCount = initialCount;
        Label.text = mDeathCount.ToString();
        gameObject.transform.localPosition = new Vector3(building.transform.position.x, building.transform.position.y + building.EntityDefinition.FloatTextHeight, 0);
        // A zero count stays hidden here until SetDeathCount is called, which shows the object
        // whatever the count.
        gameObject.SetActive(IsEnabled && mDeathCount > 0);
        mCurrentPulseColor = new Color(COLOR_FULL, COLOR_FULL, COLOR_FULL, COLOR_FULL);
        mIsPulsing = false;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        mIsPulsing = false;
    }

    public void SetDeathCount(int newCount)
    {
        gameObject.SetActive(IsEnabled);

        // Only a rise is recorded and pulsed; an equal or lower count is ignored, though the
        // object is still shown above.
        if (newCount > mDeathCount)
        {
            mDeathCount = newCount;
            Label.text = mDeathCount.ToString();
            mIsPulsing = true;
            mIsPulsingUp = false;
            mCurrentPulseColorComponent = COLOR_FULL;
            UpdateCurrentColor();
            mAnimationTimer = 0;
        }
    }

    public void Update()
    {
        if (mIsPulsing)
        {
            if (mIsPulsingUp)
            {
                // Steps are taken per frame and are not scaled by time, so the pulse's speed
                // depends on frame rate while its length does not.
                mCurrentPulseColorComponent = Mathf.Min(PULSE_RANGE_HIGH, mCurrentPulseColorComponent + PULSE_SPEED);
                if (mCurrentPulseColorComponent >= PULSE_RANGE_HIGH)
                {
                    mIsPulsingUp = false;
                }
            }
            else
            {
                mCurrentPulseColorComponent = Mathf.Max(PULSE_RANGE_LOW, mCurrentPulseColorComponent - PULSE_SPEED);
                if (mCurrentPulseColorComponent <= PULSE_RANGE_LOW)
                {
                    mIsPulsingUp = true;
                }
            }
            UpdateCurrentColor();

            // End pulsing
            mAnimationTimer += World.DeltaTime;
            if (mAnimationTimer >= PULSE_DURATION)
            {
                mIsPulsing = false;
            }
        }
        else if (mCurrentPulseColorComponent > 0.0f)
        {
            // After the pulse ends, grey drops 0.005 per frame: from 1.0 it reaches 0 after 200
            // frames, leaving the backing black at full alpha.
            mCurrentPulseColorComponent = Mathf.Max(0, mCurrentPulseColorComponent - DECAY_SPEED);
            UpdateCurrentColor();
        }
    }

    private void UpdateCurrentColor()
    {
        mCurrentPulseColor.r = mCurrentPulseColorComponent;
        mCurrentPulseColor.g = mCurrentPulseColorComponent;
        mCurrentPulseColor.b = mCurrentPulseColorComponent;
        Backing.color = mCurrentPulseColor;
    }
}
