/*
 * Sets a label, an icon and one or two fill bars scaled from progress out of progressTotal.
 */
using UnityEngine;
using TorviVia;

public class UiStatMeter : MonoBehaviour
{
    public int FillBarEmptyWidth; // the width of the fill bar when 0 of max value.
    public int FillBarFullWidth; // the width of the fill bar when at max value.

    public UILabel DisplayLabel;
    public UI2DSprite FillBar;
    public UI2DSprite AdditionalFillBar;
    public UI2DSprite IconSprite;

    public void SetIcon(string assetName)
    {
        IconSprite.sprite2D = UISpriteManager.Instance.FindSprite(assetName);
    }

    public void SetData(string labelText, int progress, int progressTotal, int additionalProgress = 0)
    {
        DisplayLabel.text = labelText;

        // The multiply and divide are integer math, so the share is truncated before RoundToInt:
        // empty 10, full 110, progress 1 of 3 gives 100*1/3 = 33, width 43. The extra bar uses the
        // same scale and shows only for a positive additionalProgress.
        FillBar.width = FillBarEmptyWidth + Mathf.RoundToInt((FillBarFullWidth - FillBarEmptyWidth) * progress / progressTotal);

        if (additionalProgress > 0)
        {
            AdditionalFillBar.width = FillBarEmptyWidth + Mathf.RoundToInt((FillBarFullWidth - FillBarEmptyWidth) * additionalProgress / progressTotal);
            AdditionalFillBar.gameObject.SetActive(true);
        }
        else
        {
            AdditionalFillBar.gameObject.SetActive(false);
        }
    }
}
