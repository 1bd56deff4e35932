/*
 * Lets the player choose a display name. Show calls Intialize, which looks up the navigator and
 * scrim manager once and resets the cached name to the localized default. Each edit is cleaned and
 * kept in mCachedName. The rename button asks for confirmation. Confirming runs the profanity
 * filter, then either sends EternalRequestSetUserName and hides the screen on success, or restores
 * the default name. A server failure shows an error popup whose OK button reselects the input box.
 */
using System;
using UnityEngine;
using TorviVia;

public class UiNameYourselfScreen : MonoBehaviour {

    private UiNavigator mNavigator;
    private UiEventProxy mEventProxy;
    private ScrimManagerController mScrimManager;

    public UILabel Title;
    public UIButton RenameButton;

    public UIInput RenameBox;

    /// <summary>
    /// The latest cleaned name. It is reset to the default on each Intialize and after a failed
    /// profanity check.
    /// </summary>
    private string mCachedName;

    public void Intialize()
    {
        // Scene objects are found by name only the first time; later calls reuse them.
        if (mNavigator == null)
        {

            mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
            mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        }

        // We want this dude to have the CONTENT_SCRIM_MANAGER so we can bring up the loading screen. 
        if (mScrimManager == null)
        {
            mScrimManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>().GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
        }
        mCachedName = LocalizationUtil.LocPrint("TXT_DEFAULT_PLAYER_NAME");

        // Initialize the profanity filter instance.
        KeywordsFilter.Instance();
    }
    public string CleanString(string input)
    {
        // Removes line breaks, quotes, percent signs, backslashes and backticks, then every
        // character that is not a letter, digit, punctuation or whitespace. For example, "Ann\n$5"
        // becomes "Ann5", because '$' is a currency symbol, not punctuation.
        string output = input.Replace("\r", string.Empty);
        output = output.Replace("\n", string.Empty);
        output = output.Replace("\"", string.Empty);
        output = output.Replace("'", string.Empty);
        output = output.Replace("%", string.Empty);
        output = output.Replace("\\", string.Empty);
        output = output.Replace("`", string.Empty);

        string safeString = output.Clone() as string;
        // The loop walks safeString, which later reassignments of output do not affect. Each
        // disallowed character removes all of its occurrences at once.
        foreach (char c in safeString)
        {
            if (!Char.IsLetterOrDigit(c) && !Char.IsPunctuation(c) && !Char.IsWhiteSpace(c))
            {
                output = output.Replace(new string(c, 1), string.Empty);
            }
        }

        return output;
    }
    public void OnRenameButtonPressed()
    {
        string tempCache = CleanString(mCachedName);
        // A name that is empty after cleaning falls back to the localized default.
        tempCache = string.IsNullOrEmpty(tempCache) ? LocalizationUtil.LocPrint("TXT_DEFAULT_PLAYER_NAME") : tempCache;
        mCachedName = tempCache;
        RenameBox.value = tempCache;
        // The input loses focus so the confirmation popup receives input instead of the text box.
        RenameBox.isSelected = false;
        RenameBox.RemoveFocus();

        mNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_CONFIRM_NAMEYOURSELF_NAME_TITLE"),
            LocalizationUtil.LocPrint("TXT_POPUP_CONFIRM_NAMEYOURSELF_NAME_MESSAGE", mCachedName),
            true,
            true,
            new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), OnNameYourselfConfirm));
    }
    public void OnRenameValueChanged()
    {
        string output = CleanString(RenameBox.value);

        RenameBox.value = output;
        mCachedName = output;
    }

    public void Show()
    {
        Intialize();
        mScrimManager.ShowScrim(ScrimType.Standard);
        gameObject.SetActive(true);
        RenameBox.isSelected = true;
        RenameBox.gameObject.SetActive(true);
    }
	public void Hide()
    {
        RenameBox.isSelected = false;
        RenameBox.RemoveFocus();
        RenameBox.gameObject.SetActive(false);
        gameObject.SetActive(false);

        mScrimManager.HideScrim(ScrimType.Standard);
    }
    public void OnNameYourselfCancel(int popupButtonIndex)
    {
        RenameBox.isSelected = true;
    }
    public void OnNameYourselfConfirm(int popupButtonIndex)
    {
        // A true result means the name passed the filter.
        if (KeywordsFilter.Instance().TestString(mCachedName))
        {
            // The name is stored locally first, and the request reads it back through
            // GetOwnerName.
            World.Instance.SetOwnerName(mCachedName);

            EternalRequestSetUserName setUserNameRequest = new EternalRequestSetUserName(World.Instance.GetOwnerId(), World.Instance.GetOwnerName());

            setUserNameRequest.RequestSucceeded += SetUserName_RequestSucceeded;
            setUserNameRequest.RequestFailed += SetUserName_RequestFailed;

            ServerRequestManager.Instance.Enqueue(setUserNameRequest);
        }
        else
        {
            mNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_PROFANITY_FAIL_TITLE"),
                LocalizationUtil.LocPrint("TXT_POPUP_PROFANITY_FAIL_MESSAGE", mCachedName),
                true,
                true,
                new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), null));

            // After a rejected name, both the box and the cache go back to the default.
            RenameBox.value = LocalizationUtil.LocPrint("TXT_DEFAULT_PLAYER_NAME");
            mCachedName = RenameBox.value;
        }  
    }
    private void SetUserName_RequestSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        // Both handlers are detached whichever one fires, so each request reports back only once.
        sender.RequestSucceeded -= SetUserName_RequestSucceeded;
        sender.RequestFailed -= SetUserName_RequestFailed;

        Hide();
    }
    private void SetUserName_RequestFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.RequestSucceeded -= SetUserName_RequestSucceeded;
        sender.RequestFailed -= SetUserName_RequestFailed;

        // For example, "500 Internal Server Error", built from the HTTP code and the server's
        // message.
        string failReason = e.HttpCode.ToString() + " " + e.ErrorMessage;

        // The screen stays open; OK calls OnNameYourselfCancel, which reselects the box so the
        // player can try again.
        mNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_NAMEYOUSELF_SERVER_ERROR_TITLE"),
                                        LocalizationUtil.LocPrint("TXT_POPUP_SERVER_ERROR_MESSAGE", failReason),
                                        false,
                                        true,
                                        new GenericPopup.GenericPopupOption(
                                            Localization.Get("TXT_BTN_OK_POP_UP"), OnNameYourselfCancel));

        Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateConnectivityErrorEvent("Failed to set user name"));
        
    }
}
