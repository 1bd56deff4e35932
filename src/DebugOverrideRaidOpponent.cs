/*
 * Lets a debug user type a raid opponent override name, confirm it in a popup, and store it both
 * on the current raid mode and in PlayerPrefs. Show calls Intialize to fill the input box,
 * OnValueChanged cleans each edit into mCachedName, OnButtonPressed asks for confirmation, and
 * OnNameYourselfConfirm saves the name and hides the panel.
 */
using UnityEngine;
using TorviVia;
using System;

public class DebugOverrideRaidOpponent : MonoBehaviour
{

    private RaidMode mRaidMode;
    private UiNavigator mNavigator;

    public UILabel Title;
    public UIButton RenameButton;
    public UIInput RenameBox;
    /// <summary>
    /// Last cleaned name, shared by the edit, confirm and save steps, so the saved value is always
    /// what the popup displayed.
    /// </summary>
    private string mCachedName;

    public void Intialize()
    {

        if (mNavigator == null)
        {
            // The navigator is looked up by object name only once, on the first Intialize, and is
            // reused by the confirmation popup.
            mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
        }

        
        mRaidMode = CurrentGameMode.Instance.RaidMode;
        // A value already set on the raid mode wins; the saved PlayerPrefs value is only a
        // fallback, and when neither exists the box keeps whatever it held before.
        if (mRaidMode.OverrideOpponent != string.Empty)
        {
            mCachedName = mRaidMode.OverrideOpponent;
            RenameBox.value = mRaidMode.OverrideOpponent;
        }
        else
        {
            string stringVar = PlayerPrefs.GetString("DEBUG_RaidOverrideOpponent");
            if (!String.IsNullOrEmpty(stringVar))
            {
                mCachedName = stringVar;
                RenameBox.value = stringVar;
            }
        }
    }


    /// <summary>
    /// Removes carriage returns, line feeds, double and single quotes, percent signs, backslashes
    /// and backticks, so "Bob's\n" becomes "Bobs".
    /// </summary>
    public string CleanString(string input)
    {
        string output = input.Replace("\r", "");
        output = output.Replace("\n", "");
        output = output.Replace("\"", "");
        output = output.Replace("'", "");
        output = output.Replace("%", "");
        output = output.Replace("\\", "");
        output = output.Replace("`", "");

        return output;
    }


    public void OnButtonPressed()
    {
        // A null cached name is treated as empty so CleanString never receives null.
        string name = this.CleanString(mCachedName ?? string.Empty);
        name = String.IsNullOrEmpty(name) ? string.Empty : name;
        
        mCachedName = name;
        RenameBox.value = name;
        RenameBox.isSelected = false;

        mNavigator.ShowPopupGeneric("Raid Override", "Is this correct: " + mCachedName,
                true, true, new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), this.OnNameYourselfConfirm));

    }

    /// <summary>
    /// Writing the cleaned text back into the box keeps the visible text and mCachedName identical.
    /// </summary>
    public void OnValueChanged()
    {
        string name = this.CleanString(RenameBox.value);
        RenameBox.value = name;
        mCachedName = name;
    }

    public void Show()
    {
        this.Intialize();
        this.gameObject.SetActive(true);
        this.RenameBox.isSelected = true;
    }

    public void Hide()
    {
        this.RenameBox.isSelected = false;
        this.gameObject.SetActive(false);
    }

    public void OnNameYourselfCancel(int popupButtonIndex)
    {

        this.RenameBox.isSelected = true;
    }

    /// <summary>
    /// The raid mode and the PlayerPrefs key get the same string, so the next Intialize finds it in
    /// one of those two places.
    /// </summary>
    public void OnNameYourselfConfirm(int popupButtonIndex)
    {
        mRaidMode.OverrideOpponent = this.mCachedName;
        PlayerPrefs.SetString("DEBUG_RaidOverrideOpponent", this.mCachedName);
        this.Hide();
    }

}
