/*
 * Shows an advisor portrait with a speech bubble that types out a message one page at a time and
 * waits for the player's OK between pages. Show splits the message on a delimiter, sets the pose
 * and scrim, arms an optional timeout and hands the first page to PopulateMessage, which attaches
 * a new typewriter effect. When typing ends the button fades in, and OnOkPressed either moves to
 * the next page or ends the conversation. The hide callback runs once: when the reverse animation
 * finishes, straight away if the popup was not showing, or on the last OK when the popup is left
 * open.
 */
using UnityEngine;
using System;
using TorviVia;

public class AdvisorPopup : UiScreenBase
{    
    public UIWidget SpeechBubbleContainer;
    public UILabel MessageLabel;
    
    public UIWidget ButtonContainer;
    public UILabel ButtonLabel;
    public TweenAlpha ButtonAlphaTween;

    public TweenAlpha AdvisorAlphaTween;
    public TweenScale AdvisorScaleTween;
    public UI2DSprite Portrait;

    public TweenScale SpeechBubbleScaleTween;
    public TweenAlpha SpeechBubbleAlphaTween;

    /// <summary>
    /// When true, tapping the background while a page is typing shows the whole page at once (see
    /// OnPopupBackgroundPressed).
    /// </summary>
    public bool AllowSkipping = false;    
    // ---- Private state member variables --------------
    
    // Private state objects
    private int mCurrentMessageIndex = 0;
    /// <summary>
    /// Pages of the current message; mCurrentMessageIndex points into it and IsCurrentMessageFinal
    /// compares that index against the last one.
    /// </summary>
    private string[] mMessageList;
    
    private float ButtonFadeDurationNormal = 0.8f;
    private float ButtonFadeDurationSkip = 0.4f;
    private float ButtonFadeDurationOut = 0.3f;

    private float PortraitFadeDurationNormal = 0.25f;
    private float PortraitFadeDurationTransition = 0.15f;

    /// <summary>
    /// Characters revealed per second, so a 200-character page takes 5 seconds to finish typing.
    /// </summary>
    private int TypewriterCharsPerSecond = 40;
    private bool mIsTypewriterAnimating = false;

    private bool mIsShowing = false;
    private TypewriterEffect mTypewriterEffect;
    private int mCurrentPoseId = 1;
    private bool mIsTransitioningPose = false;
    /// <summary>
    /// float.MinValue marks the portrait's rest X as not yet captured; Show records it once, so
    /// pose offsets are always measured from the original layout position.
    /// </summary>
    private float mPortraitDefaultXPos = float.MinValue;

    private bool mDidShowScrim = false;
    private bool mHasResetMessageLabel = false;
    /// <summary>
    /// Number of Update calls left before the label is made visible again after PopulateMessage set
    /// its alpha to 0.
    /// </summary>
    private int mLabelResetCountdownTimer = 0;
    private bool mCurrentMessageComplete = false;

    /// <summary>
    /// Update hides the popup once server time passes this value; DateTime.MaxValue turns the
    /// timeout off.
    /// </summary>
    private System.DateTime mTimerFinished;
    private Action mHideCompleteCallback;
    /// <summary>
    /// When set, the final OK keeps the popup on screen and only fires the callback, so a later
    /// Show can carry on in the same bubble.
    /// </summary>
    private bool mLeaveOpenForNextComponent;

    private ScrimManagerController mScrimManager;

    private static readonly string DELIMITER = "[...]";
    private static string ASSET_TYPE = "advisorport_"; 
    private static int POSEID_THUMBSUP = 1;
    private static float OFFSET_THUMBSUP = -40f; 

    public void Update()
    {
        // Moving the deadline to MaxValue before hiding makes the timeout fire only once per Show.
        if (mTimerFinished < DateTime.MaxValue && ServerClock.Now > mTimerFinished)
        {
            mTimerFinished = DateTime.MaxValue;
            Hide();   
        }

        // Example: PopulateMessage sets the counter to 5, five frames count it down to 0, and the
        // label's alpha returns to 1 on the sixth frame.
        if(mHasResetMessageLabel)
        {
            if(mLabelResetCountdownTimer <= 0)
            {
                mHasResetMessageLabel = false;
                MessageLabel.alpha = 1;
            }
            else
            {
                mLabelResetCountdownTimer--;
            }
        }
    }

    public void Show(string title, string message, Action callback, int poseId = 1,
        bool leaveOpen = false, int timeOut = 0, bool scrimEnabled = true)
    {    
        if (mScrimManager == null)
        {
            // Found once and then cached; this needs a UIContentManager object holding the scrim
            // content in the scene.
            mScrimManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>().GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
        }
        if (scrimEnabled)
        {
            mScrimManager.ShowScrim(ScrimType.TopLevel);
        }
        else
        {
            mScrimManager.HideScrim(ScrimType.TopLevel);
        }
        // Stored so that Hide only releases the top-level scrim when this popup raised it.
        mDidShowScrim = scrimEnabled;
        mHideCompleteCallback = callback;
        ButtonContainer.gameObject.SetActive(false);
        gameObject.SetActive(true);

        // Captured on the first Show only, before any pose offset has moved the portrait.
        if(mPortraitDefaultXPos == float.MinValue)
        {
            mPortraitDefaultXPos = Portrait.transform.localPosition.x;   
        }

        if (poseId != mCurrentPoseId)
        {
            mCurrentPoseId = poseId;
            // While the popup is visible the new pose waits for the portrait to fade out;
            // OnAdvisorAlphaComplete then swaps the sprite and position and fades it back in.
            if (mIsShowing)
            {
                mIsTransitioningPose = true;
                AdvisorAlphaTween.duration = PortraitFadeDurationTransition;
                AdvisorAlphaTween.PlayReverse();
            }
            else
            {                
                // The popup is not visible yet, so the sprite is swapped at once; its name is the
                // asset prefix followed by the pose id.
                Portrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_TYPE + mCurrentPoseId);
            }
        }

        mLeaveOpenForNextComponent = leaveOpen;
        mCurrentMessageComplete = false;

        mTimerFinished = ServerClock.Now;
        mTimerFinished = mTimerFinished.AddSeconds(timeOut);
        // A timeout of zero means no automatic hide; for example, timeOut 5 hides the popup five
        // seconds of server time after Show.
        if(timeOut == 0)
        {
            mTimerFinished = System.DateTime.MaxValue;
        }

        // Example: "Hi[...]Ready?" gives two pages. Empty pieces, such as the one between two
        // adjacent delimiters, are dropped, so a message with no text gives zero pages and shows
        // an empty bubble.
        mMessageList = message.Split(new string[] { DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
        mCurrentMessageIndex = 0;
        
        if(mMessageList.Length == 0)
        {
            PopulateMessage(string.Empty);
        }
        else
        {
            PopulateMessage(mMessageList[mCurrentMessageIndex]);
        }
    }
    
    public override void Hide()
    {
        // Only a visible popup animates out; the hide callback then runs from OnAnimateComplete
        // when the tweens finish.
        if (mIsShowing)
        {
            mIsShowing = false;
            AdvisorScaleTween.PlayReverse();
            AdvisorAlphaTween.duration = PortraitFadeDurationNormal;
            AdvisorAlphaTween.PlayReverse();

            SpeechBubbleScaleTween.PlayReverse();
            SpeechBubbleAlphaTween.PlayReverse();

            if (mDidShowScrim)
            {
                mScrimManager.HideScrim(ScrimType.TopLevel);
            }
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIAdvisorDone);
            DispatchEscapePressed();
        }
        else if (mHideCompleteCallback != null)
        {
            // The popup is already hidden, so no animation will finish; the pending callback runs
            // now.
            ExecuteHideCompleteCallback();
        }
    }
    
    public override void HandleEscapePressed()
    {
        Hide();
    }
    
    private void AnimateIn()
    {
        if (mIsShowing == false)
        {
            mIsShowing = true;
            AdvisorScaleTween.ResetToBeginning();
            AdvisorAlphaTween.value = 0f;
            AdvisorAlphaTween.duration = PortraitFadeDurationNormal;
            AdvisorScaleTween.PlayForward();
            AdvisorAlphaTween.PlayForward();

            SpeechBubbleScaleTween.ResetToBeginning();
            SpeechBubbleContainer.alpha = 0f;
            SpeechBubbleContainer.gameObject.SetActive(true);
            SpeechBubbleScaleTween.PlayForward();
            SpeechBubbleAlphaTween.PlayForward();
            
        }
    }
    
    // Called by unity from childrens' button components
    public void OnOkPressed()
    {     
        // Presses are ignored while a page is still typing; the player must wait for the
        // typewriter or skip it first.
        if (!mIsTypewriterAnimating)
        {
            if (IsCurrentMessageFinal())
            {
                if (!mLeaveOpenForNextComponent)
                {
                    Hide();
                }
                else
                {
                    // When left open, only the button fades out and the caller is told the
                    // sequence has ended; the portrait, bubble and scrim stay up.
                    FadeButtonOut();
                    ExecuteHideCompleteCallback();
                    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIAdvisorContinue);
                }

                mCurrentMessageComplete = true;
            }
            else
            {            
                FadeButtonOut();
                // Moves to the next page and starts typing it; the button comes back when that
                // page finishes.
                mCurrentMessageIndex++;
                PopulateMessage(mMessageList[mCurrentMessageIndex]);
                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIAdvisorContinue);   
            }
        }
    }
    
    // Called by unity from children's input components
    public void OnPopupBackgroundPressed()
    {
        // Skipping removes the typewriter and writes the whole page at once, then fades the button
        // in over the shorter 0.4 s skip duration instead of 0.8 s.
        if (AllowSkipping && mIsTypewriterAnimating && mTypewriterEffect != null)
        {
            DestroyTypewriter();
            MessageLabel.text = mMessageList[mCurrentMessageIndex];
            mIsTypewriterAnimating = false;
            // Fade button in faster
            FadeButtonIn(ButtonFadeDurationSkip);
        }
    }
        
    public void OnAnimateComplete()
    {
        // Acts only after a hide, when it deactivates the object and runs the pending callback;
        // completions of the show animation are ignored.
        if (!mIsShowing)
        {
            this.gameObject.SetActive(false);
            ExecuteHideCompleteCallback();   
        }
    }

    public void OnAdvisorAlphaComplete()
    {

        // Ignores any fade that a pose change in Show did not start, including the fade back in
        // started below.
        if(mIsTransitioningPose)
        {
            Vector3 pos = Portrait.transform.localPosition;
            // The thumbs-up pose sits 40 units left of the rest position; for example, rest X 100
            // gives 60, and any other pose goes back to 100.
            pos.x = mCurrentPoseId == POSEID_THUMBSUP ? mPortraitDefaultXPos + OFFSET_THUMBSUP : mPortraitDefaultXPos;
            Portrait.transform.localPosition = pos;
            Portrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_TYPE + mCurrentPoseId);
            AdvisorAlphaTween.PlayForward();
            mIsTransitioningPose = false;
        }
    }

    public void ExecuteHideCompleteCallback()
    {
        // Clearing the field makes the callback one-shot, whichever path triggers it.
        if (mHideCompleteCallback != null)
        {
            mHideCompleteCallback();
            mHideCompleteCallback = null;
        }
    }
    
    private void PopulateMessage(string messageParagraph)
    {
        // Removes the previous page's effect first, so its finished event cannot fire for the new
        // page.
        DestroyTypewriter();
        // Does nothing if the popup is already showing, so only the first page animates the
        // portrait and bubble in.
        AnimateIn();
        
        mIsTypewriterAnimating = true;
        MessageLabel.text = messageParagraph;
        // Each page gets its own new effect, and that effect's onFinished leads to
        // OnTypewriterEffectComplete.
        mTypewriterEffect = MessageLabel.gameObject.AddComponent<TypewriterEffect>();
        mTypewriterEffect.charsPerSecond = TypewriterCharsPerSecond;
        EventDelegate.Add(mTypewriterEffect.onFinished, new EventDelegate.Callback(OnTypewriterEffectComplete));

        // Rather than hiding the label, we set the alpha to 0 and give it 5 update frames to populate the label.
        // Otherwise we get a hiccup in the typewriter effect.
        MessageLabel.alpha = 0f;
        mHasResetMessageLabel = true;
        mLabelResetCountdownTimer = 5;
    }
    
    // Delegate called when typewriter animation is finished
    private void OnTypewriterEffectComplete()
    {
        mIsTypewriterAnimating = false;
        FadeButtonIn(ButtonFadeDurationNormal);
    }

    private void FadeButtonIn(float duration)
    {
        // The button reads OK only when this page ends the conversation and closes the popup;
        // otherwise it reads Continue, including on the last page when the popup is left open.
        if (IsCurrentMessageFinal() && !mLeaveOpenForNextComponent)
        {
            ButtonLabel.text = Wellezo.Core.Util.Localization.Get("TXT_BTN_OK");
        }
        else
        {
            ButtonLabel.text = Wellezo.Core.Util.Localization.Get("TXT_BTN_SPEECH_CONTINUE");           
        }
        // Starting from zero alpha means every fade in begins invisible, even if a fade out was
        // still running.
        ButtonContainer.alpha = 0;
        ButtonContainer.gameObject.SetActive(true);
        ButtonAlphaTween.ResetToBeginning();
        ButtonAlphaTween.duration = duration;
        ButtonAlphaTween.PlayForward();
    }

    private void FadeButtonOut()
    {
        ButtonAlphaTween.duration = ButtonFadeDurationOut;
        ButtonAlphaTween.PlayReverse();
    }

    private void DestroyTypewriter()
    {
        if (mTypewriterEffect != null)
        {
            // Unsubscribes before destroying, so the old effect cannot call back into this popup.
            EventDelegate.Remove(mTypewriterEffect.onFinished, new EventDelegate.Callback(OnTypewriterEffectComplete));
            UnityEngine.Object.Destroy(mTypewriterEffect);
        }
    }
    
    private bool IsCurrentMessageFinal()
    {
        // True on the last page, and also when there are no pages, because Length - 1 is then -1.
        return (mCurrentMessageIndex >= mMessageList.Length - 1);   
    }

    public bool IsCurrentMessageComplete()
    {
        return mCurrentMessageComplete;
    }

    public bool LeaveOpenForNextComponent
    {
        get
        {
            return mLeaveOpenForNextComponent;
        }
    }

    public bool IsShowing
    {
        get
        {
            return mIsShowing;
        }
    }
}
