/*
 * Binds one pool button to a popup option. When pressed, it first tells the parent popup to hide
 * and then calls the option's callback with its index.
 */
using UnityEngine;
using TorviVia;

public class GenericPopupButton : MonoBehaviour
{
    public UILabel ButtonLabel;
    private GenericPopup.GenericPopupOption mOption;
    private int mIndex;
    private GenericPopup mParent;

    public void Initialize(GenericPopup.GenericPopupOption option, int optionIndex, GenericPopup parent)
    {
        mOption = option;
        mIndex = optionIndex;
        mParent = parent;
        ButtonLabel.text = mOption.LabelText;
    }

    public void OnButtonPressed()
    {
        if (mOption != null)
        {
            mParent.OnOptionPressed();
            if (mOption.Callback != null)
            {
                mOption.Callback(mIndex);
            }
        }
    }

    public void SetCancelButtonSprite()
    {
        var sprite = gameObject.GetComponent<UI2DSprite>();
        var border = sprite.border;
        // The border and draw type are put back after the sprite swap, so the red sprite keeps the
        // button's existing slicing.
        var type = sprite.type;

        sprite.sprite2D = UISpriteManager.Instance.FindSprite("ui_button_red");
        sprite.border = border;
        sprite.type = type;
    }
}
