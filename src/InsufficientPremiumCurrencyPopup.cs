/*
 * Shows a top-level popup saying the player lacks premium currency, and reports the player's
 * choice through optional callbacks. Show reloads the title, stores the callbacks and registers
 * close and hide-complete handlers on PopupWindow. The buy button and escape or close only set a
 * pressed flag and call Hide. Once the window reports its hide complete, OnPopupWindowHideComplete
 * runs the matching callback, clears all state and, after a buy, opens the PC store through the
 * navigator.
 */
using UnityEngine;
using TorviVia;

public class InsufficientPremiumCurrencyPopup : UiScreenBase
{
    public PopupWindow PopupWindow;

    private UiNavigator mNavigator;
    private string mTitleLocalized;
    private bool mShouldShowStorePC;
    private EventDelegate mOnOk;
    private EventDelegate mOnCancel;
    private bool mWasOkPressed;
    private bool mWasCancelPressed;

    public void Show( EventDelegate onOk = null, EventDelegate onCancel = null )
    {
        Initialize();

        PopupWindow.SetCloseButtonPressedCallback( HandleEscapePressed );
        PopupWindow.SetHideCompleteCallback( OnPopupWindowHideComplete );
        PopupWindow.Show( mTitleLocalized, false, ScrimType.TopLevel, false );
        
        // Stored after the window is shown and cleared after the hide completes, so each Show call
        // owns one pair of callbacks.
        mOnOk = onOk;
        mOnCancel = onCancel;
        mWasOkPressed = false;
        mWasCancelPressed = false;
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
    public void OnBuyButtonPressed()
    {
        mWasOkPressed = true;
        // Read after the hide completes to open the PC store; Initialize resets it to false on
        // every Show.
        mShouldShowStorePC = true;
        Hide();
    }

    public override void HandleEscapePressed()
    {
        mWasCancelPressed = true;
        Hide();
    }

    private void Initialize()
    {
        mTitleLocalized = LocalizationUtil.LocPrint( "TXT_POPUP_INSUF_PC_TITLE" );
        mShouldShowStorePC = false;
    
        if ( mNavigator == null )
        {
            mNavigator = GameObject.Find( "UINavigator" ).GetComponent<UiNavigator>();
        }
    }

    private void OnPopupWindowHideComplete()
    {
        // If both flags are somehow set, only the OK callback runs.
        if ( mWasOkPressed && mOnOk != null )
        {
            mOnOk.Execute();
        }
        else if ( mWasCancelPressed && mOnCancel != null )
        {
            mOnCancel.Execute();
        }
        
        // Clearing here stops a later Show that passes no callbacks from rerunning these ones.
        mOnOk = null;
        mOnCancel = null;
        mWasOkPressed = false;
        mWasCancelPressed = false;
    
        // The store opens only after the callbacks have run and the flags are reset.
        if ( mShouldShowStorePC )
        {
            mNavigator.ShowStorePC();
        }
    }
}
