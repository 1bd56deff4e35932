/*
 * Shows a popup saying the player lacks a resource, with title and message text picked by resource
 * type. Each Show call first reloads all six localized strings and finds the navigator. It then
 * fills MessageLabel and opens PopupWindow with HandleEscapePressed as the close callback. The OK
 * button, escape and close all go through Hide, which plays a click only while the window is
 * showing and then dispatches escape either way.
 */
using UnityEngine;
using TorviVia;

public class InsufficientResourcePopup : UiScreenBase
{
    public PopupWindow PopupWindow;
    public UILabel MessageLabel;

    private UiNavigator mNavigator;
    private string mTitleSteel;
    private string mTitleAmmo;
    private string mTitleGeneral;
    private string mMessageSteel;
    private string mMessageAmmo;
    private string mMessageGeneral;

    /// <summary>
    /// Uses the general title and message with a top-level scrim, unlike the typed overload, which
    /// uses a standard scrim.
    /// </summary>
    public void Show()
    {
        Initialize();

        MessageLabel.text = mMessageGeneral;

        PopupWindow.SetCloseButtonPressedCallback( HandleEscapePressed );
        PopupWindow.Show( mTitleGeneral, false, ScrimType.TopLevel, false );
    }

    public void Show( ResourceType resourceType )
    {
        Initialize();

        string title;

        // Only Ammo and Steel have their own text; any other ResourceType falls back to the
        // general title and message.
        switch (resourceType)
        {
            case ResourceType.Ammo:
                title = mTitleAmmo;
                MessageLabel.text = mMessageAmmo;
                break;
            case ResourceType.Steel:
                title = mTitleSteel;
                MessageLabel.text = mMessageSteel;
                break;
            default:
                title = mTitleGeneral;
                MessageLabel.text = mMessageGeneral;
                break;
        }

        PopupWindow.SetCloseButtonPressedCallback( HandleEscapePressed );
        PopupWindow.Show( title, false, ScrimType.Standard, false );
    }

    // this method is called by UIEventTriggers
    public override void Hide()
    {
        if ( PopupWindow.IsShowing )
        {
            SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
            PopupWindow.Hide();
        }

        DispatchEscapePressed();
    }

    // this method is called by UIEventTriggers
    public void OnOkButtonPressed()
    {
        Hide();
    }

    public override void HandleEscapePressed()
    {
        Hide();
    }

    private void Initialize()
    {
        // Turned off on every Show, even though the close callback is still registered afterwards.
        PopupWindow.CloseButtonEnabled = false;

        // All six strings are looked up again on each Show rather than kept from an earlier call.
        mTitleAmmo = LocalizationUtil.LocPrint( "TXT_POPUP_INSUF_AMMO_TITLE" );
        mTitleSteel = LocalizationUtil.LocPrint( "TXT_POPUP_INSUF_STEEL_TITLE" );
        mTitleGeneral = LocalizationUtil.LocPrint( "TXT_POPUP_INSUF_RES_TITLE" );
        mMessageAmmo = LocalizationUtil.LocPrint( "TXT_POPUP_INSUF_AMMO_MSG" );
        mMessageSteel = LocalizationUtil.LocPrint( "TXT_POPUP_INSUF_STEEL_MSG" );
        mMessageGeneral = LocalizationUtil.LocPrint( "TXT_POPUP_INSUF_RES_MSG" );

        // The lookup runs once, and GameObject.Find only finds an active object named UINavigator.
        if ( mNavigator == null )
        {
            mNavigator = GameObject.Find( "UINavigator" ).GetComponent<UiNavigator>();
        }
    }
}
