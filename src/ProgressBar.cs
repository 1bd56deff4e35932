/*
 * Animated bar that scales its transform on X toward a target value each time UpdateExternal is
 * called from outside. Value is the clamped target, CurrentValue is the displayed value, and
 * MaxValue is the value of a full bar.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    // ---- Private member variables --------------
    private float mValue = 1f;
    private float mCurrentValue = 1f;
    private float mMaxValue = 1f;
    private float mSpeed = 40f;
    private float mWidth;

    private void Awake()
    {
        // UpdateExternal divides the 16 back out, so a full value restores the starting X scale;
        // for example, a starting scale of 2 at half value gives 1.
        mWidth = transform.localScale.x * 16f;
    }

    protected virtual void Start()
    {
    }

    public virtual void UpdateExternal()
    {
        if (mCurrentValue > Value)
        {
            // Moves by MaxValue / Speed per call without passing the target; for example, MaxValue
            // 100 and Speed 40 move 2.5 per call, so empty to full takes 40 calls.
            mCurrentValue = Mathf.Max(Value, mCurrentValue - MaxValue / Speed);
        }
        if (mCurrentValue < Value)
        {
            mCurrentValue = Mathf.Min(Value, mCurrentValue + MaxValue / Speed);
        }

        float fullWidth = mWidth;
        float scaleX = 0f;
        // A MaxValue of zero or less draws the bar at zero width instead of dividing by it.
        if (MaxValue > 0f)
        {
            scaleX = fullWidth * (mCurrentValue / MaxValue) / 16f;
        }
        transform.localScale = new Vector3(scaleX, transform.localScale.y, transform.localScale.y);
    }

    public float MaxValue
    {
        get
        {
            return mMaxValue;
        }
        set
        {
            mMaxValue = value;
        }
    }

    public virtual float CurrentValue
    {
        get
        {
            return mCurrentValue;
        }
        set
        {
            mCurrentValue = value;
            if (mCurrentValue < 0f)
            {
                mCurrentValue = 0f;
            }
            if (mCurrentValue > MaxValue)
            {
                mCurrentValue = MaxValue;
            }
        }
    }

    public float Value
    {
        get
        {
            return mValue;
        }
        set
        {
            // Clamped against MaxValue at the moment of setting, so set MaxValue first; later
            // changes to MaxValue do not re-clamp this value.
            mValue = value;
            if (mValue < 0f)
            {
                mValue = 0f;
            }
            if (mValue > MaxValue)
            {
                mValue = MaxValue;
            }
        }
    }

    public float Speed
    {
        get
        {
            return mSpeed;
        }
        set
        {
            mSpeed = value;
        }
    }
}
