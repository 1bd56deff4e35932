/*
 * Shows a top-level thank-you popup after a purchase, with either the localized default message or
 * a message from the caller. Any button, escape or close goes through Hide, which plays a click
 * only while the window is showing and then dispatches escape.
 */
using UnityEngine;
using TorviVia;

public class PurchaseConfirmationPopup : UiScreenBase
{
    public PopupWindow PopupWindow;
    public UILabel MessageLabel;

    private UiNavigator mNavigator;
    private string mTitleLocalized;
    private string mDefaultMessage;

    public void Show()
    {
        // Needed first so mDefaultMessage is loaded before it is passed on; the overload then runs
        // Initialize again.
        Initialize();
        Show( mDefaultMessage );
    }

    public void Show( string message )
    {
        Initialize();
        
        // The caller's text replaces the label as given, with no localization applied here.
        MessageLabel.text = message;

        PopupWindow.SetCloseButtonPressedCallback( HandleEscapePressed );
        PopupWindow.Show( mTitleLocalized, true, ScrimType.TopLevel, false );
    }

    public override void Hide()
    {
        if ( PopupWindow.IsShowing )
        {
            SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
            PopupWindow.Hide();
        }

        DispatchEscapePressed();
    }

    public void OnButtonPressed()
    {
        Hide();
    }

    public override void HandleEscapePressed()
    {
        Hide();
    }

    private void Initialize()
    {
        mTitleLocalized = LocalizationUtil.LocPrint( "TXT_PURCHASE_THANK_TITLE" );
        mDefaultMessage = LocalizationUtil.LocPrint( "TXT_PURCHASE_THANK_MSG" );

        if ( mNavigator == null )
        {
            mNavigator = GameObject.Find( "UINavigator" ).GetComponent<UiNavigator>();
        }
    }
}
