/*
 * Floating construction progress meter: a label with the remaining time and a bar that grows from
 * FillBarEmptyWidth to FillBarFullWidth as the work proceeds. OnActivated precomputes the width
 * range that OnDisplayUpdate uses, so activation has to come before any update.
 */
using TorviVia;
using UnityEngine;

public class UiConstructionMeter : ActivatedBehavior
{
    public int FillBarEmptyWidth;
    public int FillBarFullWidth;

    public UILabel DisplayLabel;
    public UI2DSprite FillBar;
    public GameObject MeterContainer;

    private int mFillBarStretch;

    public UiConstructionMeter()
    {
        
    }

    protected override void OnActivated()
    {
        // Number of width units the bar grows across from empty to full.
        mFillBarStretch = FillBarFullWidth - FillBarEmptyWidth;
    }

    protected override void OnDeactivated()
    {
    }

    public void SetHeightOffset(float heightOffset)
    {
        MeterContainer.transform.localPosition = new Vector3(0, heightOffset);
    }

    public void OnDisplayUpdate(string timeRemainingDisplayText, int secondsRemaining, int secondsTotal)
    {
        // A zero total hides the meter, which also avoids dividing by zero below.
        if (secondsTotal == 0) {
            gameObject.SetActive(false);
        } else {
            DisplayLabel.text = timeRemainingDisplayText;
            // Integer math: empty 20, full 220 (stretch 200), total 60, remaining 15 gives 200 ×
            // 45 / 60 = 150, so the width is 170.
            FillBar.width = FillBarEmptyWidth + Mathf.FloorToInt(mFillBarStretch * (secondsTotal - secondsRemaining) / secondsTotal);
        }
    }

    public void OnPositionUpdate(float xCoord, float yCoord)
    {
        gameObject.transform.position = new Vector3(xCoord, yCoord, 0);
    }

}
