/*
 * Displays one debug menu entry with a title, an option text plus optional value, and a backing
 * color. On press it either opens a category in the menu or runs the entry's callback and, if
 * flagged, closes the menu.
 */
using UnityEngine;

public class UiDebugMenuButton : MonoBehaviour
{
    public UILabel TitleLabel;
    public UILabel OptionLabel;
    public UI2DSprite Backing;

    private DebugMenuButtonInfo mInfo;
    private DebugMenu mDebugMenu;

    public void Initialize(DebugMenu debugMenu, DebugMenuButtonInfo info)
    {
        mDebugMenu = debugMenu;
        mInfo = info;

        this.TitleLabel.text = info.Category;
        this.OptionLabel.text = info.Text;

        if (!string.IsNullOrEmpty(info.Value))
        {
            // The value is appended directly after the option text, with no separator added.
            this.OptionLabel.text += info.Value;
        }
        this.Backing.color = info.ButtonColor;
    }

    public void OnButtonPressed()
    {
        if (this.mInfo.IsCategoryButton)
        {
            mDebugMenu.OnCategoryButtonPressed(this.mInfo.Category);
        }
        else
        {
            // The callback receives the whole info object, so it can read or change the entry it
            // came from.
            this.mInfo.Callback(this.mInfo);
            if (this.mInfo.CloseOnPress)
            {
                mDebugMenu.Hide();
            }
        }
    }
}
