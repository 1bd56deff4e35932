/*
 * Asks the player to confirm spending an amount of one currency, shown next to that currency's
 * icon. Show stores the OK and Cancel delegates and clears the press flags. The buttons and escape
 * each set a flag and hide the window. The window's hide-complete callback then runs at most one
 * delegate, OK first, and clears all of this state.
 */
using UnityEngine;
using TorviVia;

public class SpendPCConfirmationPopup : UiScreenBase
{
    public enum CurrencyType
    {
        Ammo,
        Steel,
        Fuel,
    }

    public PopupWindow PopupWindow;
    public UILabel MessageLabel;
    public UILabel AmountLabel;
    public UI2DSprite AmmoIcon;
    public UI2DSprite SteelIcon;
    public UI2DSprite FuelIcon;

    public TweenScale ScaleTween;

    private EventDelegate mOnOk;
    private EventDelegate mOnCancel;
    private bool mWasOkPressed;
    private bool mWasCancelPressed;


    // Show the confirmation popup window
    public void Show(string title, string message, int amount, bool isPcAmountAvailable, CurrencyType currencyType, EventDelegate onOk = null, EventDelegate onCancel = null)
    {
        Initialize();

        // Ammo and Steel each pick their own icon; Fuel and any other value fall to the default,
        // which shows only the fuel icon.
        switch (currencyType)
        {
            case CurrencyType.Ammo:
                {
                    AmmoIcon.gameObject.SetActive(true);
                    SteelIcon.gameObject.SetActive(false);
                    FuelIcon.gameObject.SetActive(false);
                }
                break;
            case CurrencyType.Steel:
                {
                    AmmoIcon.gameObject.SetActive(false);
                    SteelIcon.gameObject.SetActive(true);
                    FuelIcon.gameObject.SetActive(false);
                }
                break;
            default:
                {
                    AmmoIcon.gameObject.SetActive(false);
                    SteelIcon.gameObject.SetActive(false);
                    FuelIcon.gameObject.SetActive(true);
                }
                break;
        }

        mOnOk = onOk;
        mOnCancel = onCancel;

        mWasOkPressed = false;
        mWasCancelPressed = false;

        MessageLabel.text = message;

        AmountLabel.text = amount.ToString();

        // Both callbacks are registered before the window is shown, so closing through the close
        // button follows the cancel path.
        PopupWindow.SetCloseButtonPressedCallback(HandleEscapePressed);
        PopupWindow.SetHideCompleteCallback(OnPopupWindowHideComplete);
        PopupWindow.Show(title, true, ScrimType.TopLevel, false);

        PlayAnimationIn();
    }

    // Sets animation to begin at the current position and then animates it in.
    // Used to re-trigger the animation when it's activated after already being set to an invisible state.
    public void PlayAnimationIn()
    {
        ScaleTween.ResetToBeginning();
        ScaleTween.PlayForward();
    }


    public override void Hide()
    {
        // The click sound and window hide run only when the window is showing, but the escape
        // dispatch to the base screen happens on every call.
        if (PopupWindow.IsShowing)
        {
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
            PopupWindow.Hide();
        }
        base.DispatchEscapePressed();
    }
    public void OnOkButtonPressed()
    {
        mWasOkPressed = true;
        Hide();
    }

    public void OnCancelButtonPressed()
    {
        mWasCancelPressed = true;
        Hide();
    }

    public override void HandleEscapePressed()
    {
        OnCancelButtonPressed();
    }

    private void Initialize()
    {
        PopupWindow.CloseButtonEnabled = true;
        PopupWindow.BackgroundCloseEnabled = false;
    }

    /// <summary>
    /// A hide with neither flag set, such as a direct Hide call, runs no delegate; the reset
    /// afterwards keeps a later hide from repeating one.
    /// </summary>
    private void OnPopupWindowHideComplete()
    {
        if (mWasOkPressed && mOnOk != null)
        {
            mOnOk.Execute();
        }
        else if (mWasCancelPressed && mOnCancel != null)
        {
            mOnCancel.Execute();
        }
        mOnOk = null;
        mOnCancel = null;

        mWasOkPressed = false;
        mWasCancelPressed = false;
    }

}
