/*
 * Positions an icon in world space and sets its sprite by asset name. SetHeightOffset moves only
 * the sprite inside the object, while OnPositionUpdate moves the whole object with z fixed at 0.
 */
using UnityEngine;

public class UiFloatingIcon : MonoBehaviour {
    
    public UI2DSprite IconSprite;

    public void SetIcon(string assetName)
    {
        IconSprite.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(assetName);
    }

    public void SetHeightOffset(float heightOffset)
    {
        IconSprite.transform.localPosition = new Vector3(0, heightOffset);
    }

    public void OnPositionUpdate(float xCoord, float yCoord)
    {
        gameObject.transform.position = new Vector3(xCoord, yCoord, 0);
    }
}
