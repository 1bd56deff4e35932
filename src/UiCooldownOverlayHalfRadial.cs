/*
 * One half of a radial cooldown overlay. Setting Progress rotates a mask and a semicircle by
 * opposite angles proportional to progress, where 1.0 maps to a full 360-degree turn. The left
 * half moves only over the first half of progress; the right half tracks the full range.
 */
using UnityEngine;

public class UiCooldownOverlayHalfRadial : MonoBehaviour
{
    public bool IsLeftSide;
    public GameObject Mask;
    public GameObject Semicircle;
    static readonly float DEGREES_IN_CIRCLE = 360.0f;
    static readonly float DEGREES_IN_HALF_CIRCLE = DEGREES_IN_CIRCLE / 2;

    private Vector3 mMaskEulerAngles = new Vector3(0, 0, 0);
    private Vector3 mSemicircleEulerAngles = new Vector3(0, 0, 0);
    private float mProgress = 1.0f;

    //Private Functions
    void UpdateRotation()
    {
        // Left side: below 0.5 the mask angle runs from -180 at 0 to 0 at 0.5, e.g. 0.25 gives 90
        // − 180 = −90 with the semicircle at 90. From 0.5 up, both are held at 0.
        if (IsLeftSide == true)
        {
            //Check progress value
            if (Progress < 0.5f)
            {
                float angle = (Progress * DEGREES_IN_CIRCLE) - DEGREES_IN_HALF_CIRCLE;
                mMaskEulerAngles.z = angle;
                mSemicircleEulerAngles.z = angle * -1.0f;

                //Apply mask rotation
                Mask.transform.localEulerAngles = mMaskEulerAngles;

                //Apply semicircle rotation
                Semicircle.transform.localEulerAngles = mSemicircleEulerAngles;
            }
            else
            {
                //Apply mask rotation
                mMaskEulerAngles.z = 0;
                Mask.transform.localEulerAngles = mMaskEulerAngles;

                //Apply semicircle rotation
                mSemicircleEulerAngles.z = 0;
                Semicircle.transform.localEulerAngles = mSemicircleEulerAngles;
            }
        }
        else
        {
            //Apply mask rotation
            mMaskEulerAngles.z = Progress * DEGREES_IN_CIRCLE;
            // Right side: the mask turns by progress × 360 (0.75 gives 270) and the semicircle by
            // the negative, for any progress value.
            mSemicircleEulerAngles.z = -mMaskEulerAngles.z;
            Mask.transform.localEulerAngles = mMaskEulerAngles;

            //Apply semicircle rotation
            Semicircle.transform.localEulerAngles = mSemicircleEulerAngles;
        }
        
    }

    //Public Properties
    public float Progress
    {
        get { return mProgress; }
        set {
            
                // Stored without clamping, and the rotations are reapplied on every set, even for
                // an unchanged value.
                mProgress = value;
                UpdateRotation();
            
        }
    }
}
