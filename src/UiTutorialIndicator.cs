/*
 * A tutorial indicator that can swap its sprite for a scrim vignette. While VignetteEnabled is
 * set, Show hides the sprite and shows the vignette, and Update moves the vignette to the
 * indicator's position. Hide clears VignetteEnabled, so it must be set again before each Show.
 */
using UnityEngine;
using TorviVia;

public class UiTutorialIndicator : UiIndicator
{
    public bool VignetteEnabled = false;

    private ScrimManagerController mScrimManager;

    override public void Start()
    {
        base.Start();

        if (mScrimManager == null)
        {
            // The scrim manager is reached through a scene object named "UIContentManager".
            mScrimManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>().GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
        }
    }

    public override void Show()
    {
        base.Show();

        if (VignetteEnabled && mShowSprite)
        {
            // Clearing mShowSprite stops the base Update from turning the sprite back on.
            mShowSprite = false;
            Sprite.gameObject.SetActive(false);
            mScrimManager.ShowVignette();
        }
    }

    public override void Hide()
    {
        base.Hide();

        if (VignetteEnabled)
        {
            mScrimManager.HideVignette();
        }

        VignetteEnabled = false;
    }

    
    override public void Update()
    {
        base.Update();

        if (VignetteEnabled)
        {
            mScrimManager.SetVignettePosition(gameObject.transform.position);
            if (Sprite.gameObject.activeSelf)
            {
                Sprite.gameObject.SetActive(false);            
            }
        }
    }
}
