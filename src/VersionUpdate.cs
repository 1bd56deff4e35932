/*
 * Button handler that plays a click sound and then opens the store address stored in a localized
 * string.
 */
using UnityEngine;

public class VersionUpdate : MonoBehaviour
{	    
    public void OnDownloadNowClicked()
    {
       SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
       Application.OpenURL(LocalizationUtil.LocPrint("TXT_APP_STORE_PATH_ANDROID"));
    }
}
