/*
 * Fills one rescue results row with a description, an icon looked up by asset name, and a value
 * text.
 */
using UnityEngine;
using TorviVia;

public class UiRescueResultsListItem : MonoBehaviour
{
    public UILabel DescriptionLabel;
    public UI2DSprite Icon;
    public UILabel ValueLabel;

    public void Initialize(string description, string assetName, string value)
    {
        this.DescriptionLabel.text = description;
        this.Icon.sprite2D = UISpriteManager.Instance.FindSprite(assetName);
        this.ValueLabel.text = value;
    }

}
