/*
 * Shows an icon and a potential as a whole percentage.
 */
using UnityEngine;
using TorviVia;

public class UiRewardPotentialItem : MonoBehaviour
{
    public UI2DSprite Icon;
    public UILabel PotentialLabel;

    public void Initialize(string assetName, float potential)
    {
        this.Icon.sprite2D = UISpriteManager.Instance.FindSprite(assetName);
        // P0 rounds to no decimals, so 0.256 shows as 26 percent in the current culture's format.
        this.PotentialLabel.text = potential.ToString("P0");
    }
}
