/*
 * Shows the Google Play Games sign-in state on a settings button as a localized label and a
 * background sprite, and toggles that state. The display is refreshed from the services manager
 * each time the behaviour is activated.
 */
using UnityEngine;
using TorviVia;
using GooglePlayGames;
using System;

public class UiGPGServiceButton : ActivatedBehavior
{
    private const string ASSET_BACKGROUND_SIGNED_IN = "ui_panel_btn_purple";
    private const string ASSET_BACKGROUND_SIGNED_OUT = "ui_panel_decoy_Gas_default";
    
    public UI2DSprite BackgroundSprite;
    public UILabel StatusLabel;

    protected override void OnActivated()
    {
        UpdateLoginStatus(GameServicesManager<SundownGameServicesManager>.Instance.IsAuthenticated());
    }

    protected override void OnDeactivated()
    {
    }

    /// <summary>
    /// When already authenticated, sign-out and the label update happen immediately and the
    /// callback receives false. Otherwise authentication is asynchronous, and the label and the
    /// callback both wait for its success value.
    /// </summary>
    public void ToggleSignInStatus(Action<bool> completeCallback)
    {
        if (GameServicesManager<SundownGameServicesManager>.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.SignOut();
            UpdateLoginStatus(false);

            if (completeCallback != null)
            {
                completeCallback(false);
            }
        }
        else
        {
            PlayGamesPlatform.Instance.Authenticate((bool success) =>
                {
                    UpdateLoginStatus(success);

                    if (completeCallback != null)
                    {
                        completeCallback(success);
                    }
                });
        }
    }

    /// <summary>
    /// A single flag picks both the status text key and the background sprite, so the two always
    /// agree.
    /// </summary>
    private void UpdateLoginStatus(bool loggedIn)
    {
        StatusLabel.text = LocalizationUtil.LocPrint(loggedIn ? "TXT_SETTINGS_GPGS_SIGNED_IN" : "TXT_SETTINGS_GPGS_SIGNED_OUT");

        BackgroundSprite.sprite2D = UISpriteManager.Instance.FindSprite(loggedIn ? ASSET_BACKGROUND_SIGNED_IN : ASSET_BACKGROUND_SIGNED_OUT);
    }
}
