using UnityEngine;

// This must be added to a BoxCollider of exactly the same size as the label.
public class UiLink : MonoBehaviour
{
    public UILabel LinkLabel;

    // Use this for initialization
    private void Start()
    {
    }

    // When clicked..
    private void OnClick()
    {
        // The click is resolved against the label text, which is why the collider has to match the
        // label's size.
        string url = LinkLabel.GetUrlAtPosition(UICamera.lastWorldPosition);
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }
}
