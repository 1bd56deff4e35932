/*
 * Shows a titled message with up to one choice button per pooled button, where each option
 * supplies a label and an optional callback that receives its index. Show binds the options to the
 * pool buttons in order, hides any unused buttons, makes its escape handler the window's close
 * callback and opens the window on the top-level scrim. When the window finishes hiding, the
 * options are dropped and the caller's hide callback runs.
 */
using TorviVia;
using System;

public class GenericPopup : UiScreenBase
{
    /// <summary>
    /// A label plus an optional callback; an option with a null callback gets the red cancel-style
    /// button.
    /// </summary>
    public class GenericPopupOption
    {
        public string LabelText;        
        public Action<int> Callback; 

        public GenericPopupOption(string text, Action<int> callback = null)
        {
            LabelText = text;
            Callback = callback;
        }
    }

    // ---- Public members --------------       
    public PopupWindow PopupWindow;
    public UILabel MessageLabel;
    public UIGrid ButtonGrid;
    public GenericPopupButton[] ButtonPool;

    // ---- Private member variables --------------
    private GenericPopupOption[] mOptions;
    private GenericPopupOption mDefaultOption;
    private Action mHideCompleteCallback;
    private bool mHandleEscapeAsConfirm;

    // This can be called by an external manager
    public void Show(string title, string message, bool showAdvisorIcon, bool allowClose, params GenericPopupOption[] options)
	{        
        Initialize(allowClose);
        mOptions = options;
        MessageLabel.text = message;
        if (ButtonPool.Length == 0)
        {
            // Error
        }
        else if (mOptions.Length == 0)
        {
            // Hide all but the first button and assign an OK option
            GenericPopupButton firstButton = ButtonPool[0];
            // With no options, a single localized OK option without a callback becomes the
            // default, and the other pool buttons are hidden.
            mDefaultOption = new GenericPopupOption(Wellezo.Core.Util.Localization.Get("TXT_BTN_OK"));
            firstButton.Initialize(mDefaultOption, 0, this);
            for (int i = 1; i < ButtonPool.Length; i++)
            {
                ButtonPool[i].gameObject.SetActive(false);
            }
        }
        else
        {
            int index = 0;
            // Options are matched to pool buttons by position, and options beyond the pool size
            // are never shown; for example, three options and five buttons leave buttons 3 and 4
            // inactive.
            foreach (GenericPopupButton button in ButtonPool)
            {
                if (index < mOptions.Length)
                {
                    if (index == 0)
                    {
                        // The first option is the default, which an escape press triggers when
                        // closing is not allowed.
                        mDefaultOption = mOptions[index];
                    }
                    button.Initialize(mOptions[index], index, this);
                    if (mOptions[index].Callback == null)
                    {
                        button.SetCancelButtonSprite();
                    }
                    button.gameObject.SetActive(true);
                }
                else
                {
                    button.gameObject.SetActive(false);
                }
                index++;
            }
        }
        // The window's close button goes through HandleEscapePressed, so it behaves like an escape
        // press.
        PopupWindow.SetCloseButtonPressedCallback(HandleEscapePressed);
        PopupWindow.SetHideCompleteCallback(OnPopupWindowHideComplete);
        PopupWindow.Show(title, showAdvisorIcon, ScrimType.TopLevel, false);
        ButtonGrid.Reposition();
    }
    
    public override void Hide()
    {
        if (PopupWindow.IsShowing)
        {	
            PopupWindow.Hide();
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
        }
        DispatchEscapePressed();     
    }
    
    public override void HandleEscapePressed()
    {
        // When the player may not close the popup, escape counts as choosing the first option,
        // with index 0; otherwise escape only hides the popup.
        if (mHandleEscapeAsConfirm && mDefaultOption.Callback != null)
        {
            mDefaultOption.Callback(0);
        }
        Hide();
    }
    
    // Called by Unity via the child GenericPopupButtons
    public void OnOptionPressed()
    {
        Hide();
    }
    
    private void Initialize(bool allowClose)
    {
        PopupWindow.CloseButtonEnabled = allowClose;
        PopupWindow.BackgroundCloseEnabled = allowClose;
        mHandleEscapeAsConfirm = !allowClose;
    }

    public void SetBackgroundCloseEnabled(bool enabled)
    {
        PopupWindow.BackgroundCloseEnabled = enabled;
    }

    public void SetHideCompleteCallback(System.Action callback)
    {
        mHideCompleteCallback = callback;
    }

    /// <summary>
    /// Runs after the window's hide animation; the hide callback is not cleared, so it runs again
    /// after later hides.
    /// </summary>
    private void OnPopupWindowHideComplete()
    {
        mOptions = null;
        mDefaultOption = null;

        if (mHideCompleteCallback != null)
        {
            mHideCompleteCallback();
        }
    }
}
