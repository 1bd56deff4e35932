using UnityEngine;

public class UiProgressBarBasic : MonoBehaviour
{
    public int FillBarEmptyWidth; // the width of the fill bar when 0%
    public int FillBarFullWidth; // the width of the fill bar when 100%
    public UI2DSprite FillBar;

    public void SetProgress(float progress)
    {
        // Progress is expected in 0 to 1 and is not clamped; with empty 10 and full 110, 0.5 gives
        // width 60 and values above 1 overshoot the full width.
        FillBar.width = Mathf.FloorToInt(progress * (FillBarFullWidth - FillBarEmptyWidth)) + FillBarEmptyWidth;
    }
}
