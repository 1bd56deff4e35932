/*
 * A HUD timer that shows whole seconds in a child GUIText, labelled with Label. StartTimer loads
 * LengthInSeconds, and Update counts the remaining time down by World.DeltaTime each frame. In
 * count-up mode the text shows elapsed rather than remaining time, and it turns AlertColour once
 * the remaining time is at or below AlertTime.
 */
using UnityEngine;

public class TimeDisplay : UnityEngine.MonoBehaviour
{
    public int LengthInSeconds;
    public bool CountDown;

    private float mCurrentTimeRemaining;
    public string Label;

    private UnityEngine.GUIText mHUDText;

    public float CurrentTimeRemaining
    {
        get { return mCurrentTimeRemaining; }
        set { mCurrentTimeRemaining = value; }
    }

    public Color DefaultColour;
    public Color AlertColour;

    public float AlertTime;

    // Use this for initialization
    void Start()
    {
        mHUDText = gameObject.GetComponentInChildren<GUIText>();
    }

    public void StartTimer()
    {
        mCurrentTimeRemaining = LengthInSeconds;
    }

    // Update is called once per frame
    void Update()
    {
        // The cast truncates, so 59.9 seconds left shows as "59s".
        int secondsToDisplay = (int)mCurrentTimeRemaining;
        if (!CountDown)
        {
            // With LengthInSeconds 90 and 30.4 left, the truncated 30 becomes 90 - 30 = 60
            // elapsed, which is shown as "1m 0s".
            secondsToDisplay = LengthInSeconds - secondsToDisplay;
        }
        int minutes = secondsToDisplay / 60;
        secondsToDisplay = secondsToDisplay % 60;
        if (minutes > 0)
        {
            mHUDText.text = string.Format("{0} {1}m {2}s", Label, minutes, secondsToDisplay);
        }
        else
        {
            mHUDText.text = string.Format("{0} {1}s", Label, secondsToDisplay);
        }

        if (mCurrentTimeRemaining <= AlertTime)
        {
            mHUDText.color = AlertColour;
        }
        else
        {
            mHUDText.color = DefaultColour;
        }



        // Clamping at zero keeps the display from going negative, and lets TimerStopped test for
        // exactly 0.
        mCurrentTimeRemaining = Mathf.Max(0.0f, mCurrentTimeRemaining - World.DeltaTime);
    }

    public bool TimerStopped()
    {
        return mCurrentTimeRemaining == 0.0f;
    }
}
