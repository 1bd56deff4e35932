using TorviVia;
using UnityEngine;
using Wellezo.Core.Util;

// This is the simplest form of confirmation popup, that just shows a message and OK/Cancel
public class ConfirmationPopup : UiScreenBase
{
    // ---- Public members --------------    
    public PopupWindow PopupWindow;
    public UILabel MessageLabel;
    
    // ---- Private member variables --------------
    private EventDelegate mOnOk;
    private EventDelegate mOnCancel;

    // This can be called by an external manager       
    public void Show(string title, string message, EventDelegate onOk = null, EventDelegate onCancel = null)
    {    
        // Close button on, background tap off, so the user must choose.
        Initialize();
        mOnOk = onOk;
        mOnCancel = onCancel;
        MessageLabel.text = message;
        PopupWindow.Show(title, true, ScrimType.Standard, false);
    }
    
    public override void Hide()
    {
        if (PopupWindow.IsShowing)
        {	
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
            PopupWindow.Hide();
        }
        // Callbacks are cleared so a later Hide or escape cannot run them again.
        mOnOk = null;
        mOnCancel = null;
        DispatchEscapePressed();
    }
    
    // Called by children's button pressed callback    
    public void OnOkButtonPressed()
    {
        // Callback runs before Hide, while the popup is still marked showing.
        if (mOnOk != null)
        {
            mOnOk.Execute();
        }
        Hide();
    }
    
    // Called by children's button pressed callback
    public void OnCancelButtonPressed()
    {
        if (mOnCancel != null)
        {	
            mOnCancel.Execute();
        }
        Hide();
    }
    
    public override void HandleEscapePressed()
    {
        // Escape counts as cancel.
        OnCancelButtonPressed();
    }
    
    private void Initialize()
    {
        PopupWindow.CloseButtonEnabled = true;
        PopupWindow.BackgroundCloseEnabled = false;
    }
}
