using UnityEngine;

/// <summary>
/// Some text cannot be localized on first frame since the number of plot IDs can only be pulled during the first Update frame.
/// This updates the text during the second Update frame and effectively localizes all text.
/// </summary>
public class UiLateLocalize : MonoBehaviour
{
    public UILabel Label;
    public string StringId;

    bool mHasLocalized = false;
    bool mFirstFrameDone = false;

    public void Update()
    {
        // Localizes once, on the second Update, and leaves the label alone afterwards.
        if (!mFirstFrameDone)
        {
            mFirstFrameDone = true;
            return;
        }
        if (!mHasLocalized)
        {
            mHasLocalized = true;
            Label.text = Localization.Get(StringId);
        }
    }
}
