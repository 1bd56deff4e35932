/*
 * Asks the player to rate the app, with one closable option whose callback opens a store address
 * taken from a localized string.
 */
using TorviVia;
using Wellezo.Core.Util;

public class RateAppPopup : GenericPopup
{
    public void Show()
    {
        Show(LocalizationUtil.LocPrint("TXT_POPUP_RATE_APP_TITLE"),
            LocalizationUtil.LocPrint("TXT_POPUP_RATE_APP_MSG"),
            true,
            true,
            new GenericPopupOption(LocalizationUtil.LocPrint("TXT_BTN_RATE_IT"), OnRateItClicked));
    }

    /// <summary>
    /// The popup has already begun hiding when this runs.
    /// </summary>
    private void OnRateItClicked(int button)
    {
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
        UnityEngine.Application.OpenURL(LocalizationUtil.LocPrint("TXT_RATE_APP_STORE_PATH_ANDROID"));
    }
}
