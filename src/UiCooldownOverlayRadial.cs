using UnityEngine;

public class UiCooldownOverlayRadial : MonoBehaviour
{
    /// <summary>
    /// Update copies TestValue into Progress every time they differ, so setting Progress directly
    /// is overwritten unless TestValue is also changed.
    /// </summary>
    public float TestValue = 0;

    public UiCooldownOverlayHalfRadial LeftSide;
    public UiCooldownOverlayHalfRadial RightSide;

    private float mProgress = 1.0f;

    public void Update()
    {
        if(TestValue != Progress)
        {
            Progress = TestValue;
        }
    }

    //Private Functions
    private void UpdateSemicircles()
    {
        // At 0.5 or below only the left half is used, and the right overlay is hidden.
        if(Progress > 0.5f)
        {
            //Show the right side overlay
            RightSide.gameObject.SetActive(true);
            RightSide.Progress = Progress;

            //Update left side progress
            LeftSide.Progress = Progress;
        }
        else
        {
            //Hide the right side overlay
            RightSide.gameObject.SetActive(false);

            //Update left side progress
            LeftSide.Progress = Progress;
        }
    }
    //End Private Functions

    //Public Properties
    public float Progress
    {
        get { return mProgress; }
        set
        {
            mProgress = value;
            UpdateSemicircles();
        }

    }//end Progress
}
