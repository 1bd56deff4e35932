/*
 * Shows a character portrait popup whose description is cut into pages at the "[...]" marker, each
 * page typed out by a typewriter effect. Show loads the portrait, the names and the first page.
 * PopulateMessage swaps in a fresh TypewriterEffect for each page, and its finish event clears the
 * animating flag and sets the button label. OnOkPressed does nothing while a page is typing.
 * Otherwise it moves to the next page, or on the last page it hides and runs the stored callback
 * once.
 */
using System;
using UnityEngine;
using TorviVia;

public class CharacterPopup : MonoBehaviour
{
    public PopupWindow PopupWindow;
    public UILabel MessageLabel;
    public UILabel ButtonLabel;
    public UILabel NameLabel;
    public UILabel LatinNameLabel;
    public UI2DSprite CharacterSprite;

    private int mCurrentMessageIndex = 0;
    private string[] mMessageList;
    /// <summary>
    /// True from PopulateMessage until the typewriter reports it has finished; while it is true,
    /// OnOkPressed does nothing.
    /// </summary>
    private bool mIsTypewriterAnimating;
    private TypewriterEffect mTypewriterEffect;
    private System.Action mHideCompleteCallback;
    private float ButtonFadeDurationNormal = 0.8f;
    private float ButtonFadeDurationOut = 0.3f;
    private int TypewriterCharsPerSecond = 40;
    private static readonly string DELIMITER = "[...]";
    private static string PORTRAIT_PREFIX = "ui_portrait_";
    private static string PORTRAIT_PATH = "ui/art/characterportraits/";

    public void Show(string unitAssetName, string unitLocName, string unitLocDescription, System.Action callback = null, bool showAdvisorIcon = true)
    {
        PopupWindow.CloseButtonEnabled = false;
        PopupWindow.BackgroundCloseEnabled = false;
        CharacterSprite.sprite2D = Resources.Load(PORTRAIT_PATH + PORTRAIT_PREFIX + unitAssetName, typeof(Sprite)) as Sprite;

        PopupWindow.Show(string.Empty, showAdvisorIcon, ScrimType.None, true);

        NameLabel.text = LocalizationUtil.LocPrint(unitLocName);
        // Looks up a second key made by appending "_LATIN" to the name key and wraps the result in
        // parentheses.
        LatinNameLabel.text = "(" + LocalizationUtil.LocPrint(unitLocName + "_LATIN") + ")";
        mHideCompleteCallback = callback;

        // Load up and split string on [...] to create the back and forth messages.
        mMessageList = unitLocDescription.Split(new string[] { DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
        mCurrentMessageIndex = 0;
        // Empty entries are dropped, so "A[...][...]B" gives two pages. An empty description gives
        // no pages and shows a blank one, which IsCurrentMessageFinal counts as final (0 >= -1),
        // so OK hides the popup at once.
        if (mMessageList.Length == 0)
        {
            PopulateMessage(string.Empty);
        }
        else
        {
            PopulateMessage(mMessageList[mCurrentMessageIndex]);
        }

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UICharacterPopup);
    }

    public void Hide()
    {
        PopupWindow.Hide();

        if (mHideCompleteCallback != null)
        {
            ExecuteHideCompleteCallback();
        }
    }

    public void OnOkPressed()
    {
        if (!mIsTypewriterAnimating)
        {
            if (IsCurrentMessageFinal())
            {
                Hide();
            }
            else
            {
                // Stays in range because IsCurrentMessageFinal returned false, so at least one
                // later page exists.
                ++mCurrentMessageIndex;
                PopulateMessage(mMessageList[mCurrentMessageIndex]);
            }

            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
        }
    }

    public void ExecuteHideCompleteCallback()
    {
        if (mHideCompleteCallback != null)
        {
            mHideCompleteCallback();
            // Cleared after running, so Hide and direct calls invoke it at most once per Show.
            mHideCompleteCallback = null;
        }
    }

    private void PopulateMessage(string messageParagraph)
    {
        // Unhooks the old effect's finish handler before destroying it, because Destroy only takes
        // effect later in the frame; this keeps a finish from the old effect from reaching
        // OnTypewriterEffectComplete and clearing the flag for the new page.
        DestroyTypewriter();

        mIsTypewriterAnimating = true;

        MessageLabel.gameObject.SetActive(false);

        // Need to set the label and activate the game object so the typewriter effect doesn't lag
        // on the first character.
        MessageLabel.text = messageParagraph;
        mTypewriterEffect = MessageLabel.gameObject.AddComponent<TypewriterEffect>();
        mTypewriterEffect.charsPerSecond = TypewriterCharsPerSecond;
        EventDelegate.Add(mTypewriterEffect.onFinished, OnTypewriterEffectComplete);

        MessageLabel.gameObject.SetActive(true);
    }

    private void OnTypewriterEffectComplete()
    {
        mIsTypewriterAnimating = false;

        FadeButtonIn(ButtonFadeDurationNormal);
    }

    private void FadeButtonIn(float duration)
    {
        if (IsCurrentMessageFinal())
        {
            ButtonLabel.text = Localization.Get("TXT_BTN_OK");
        }
        else
        {
            ButtonLabel.text = Localization.Get("TXT_BTN_SPEECH_CONTINUE");
        }
    }

    private void DestroyTypewriter()
    {
        if (mTypewriterEffect != null)
        {
            EventDelegate.Remove(mTypewriterEffect.onFinished, OnTypewriterEffectComplete);
            Destroy(mTypewriterEffect);
        }
    }

    private bool IsCurrentMessageFinal()
    {
        // With three pages the last index is 2, and the >= also makes an empty list count as
        // final.
        return mCurrentMessageIndex >= (mMessageList.Length - 1);
    }

}
