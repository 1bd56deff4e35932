/*
 * Shows mission radio messages one at a time in a speech bubble beside hero and walkie-talkie
 * icons. ShowLine queues text. When the bubble is free, it animates in with the next dequeued
 * line, typed out by a TypewriterEffect component added for that line. Once typing finishes,
 * Update holds the bubble for 2 seconds, or 1 second if more lines are waiting, then animates it
 * out. The state only advances through OnSpeechBubbleAnimateComplete and OnIconsAnimateComplete,
 * which this class never calls itself. When the bubble finishes hiding, the next queued line
 * starts.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class UiMissionSimText : MonoBehaviour {
    
    public UIWidget WalkieTalkieIcon;
    public UIWidget HeroIcon;
    public UIWidget SpeechBubble;
    public UIWidget RadioWavesContainer;
    public UILabel LineTemplate;
    public UILabel HeroNameLabel;

    public int TypewriterCharsPerSecond = 20;

    public TweenScale HeroIconScaleTween;
    public TweenAlpha HeroIconAlphaTween;
    public TweenScale WalkieTalkieScaleTween;
    public TweenAlpha WalkieTalkieAlphaTween;
    public TweenScale SpeechBubbleScaleTween;
    public TweenAlpha SpeechBubbleAlphaTween;
    
    private UiAnimationStateBasic mSpeechBubbleAnimationState;
    private UiAnimationStateBasic mIconsAnimationState;

    private const float DISPLAY_DURATION = 2.0f;
    private const float DISPLAY_QUEUED_DURATION = 1.0f;
    /// <summary>
    /// Seconds the current line has been fully typed; reset to zero when the typewriter reports it
    /// has finished.
    /// </summary>
    private float mTimer = 0.0f;

    /// <summary>
    /// Lines waiting for the bubble; Hide and Reset drop all of them.
    /// </summary>
    private Queue<string> mQueuedMessages = new Queue<string>();
    
    private TypewriterEffect mTypewriterEffect;
    /// <summary>
    /// Set when a line starts and cleared by the typewriter's onFinished callback. While set, the
    /// bubble cannot be dismissed and the display timer does not run.
    /// </summary>
    private bool mIsTypewriterAnimating = false;

    public void Show()
    {
        // The hero name is read again on every Show, so it follows any rename.
        HeroNameLabel.text = World.GetInstance().LocalHero.Stats.Name;

        AnimateIn();
    }

    public void Hide()
    {
        if (mQueuedMessages.Count > 0)
        {
            mQueuedMessages.Clear();
        }
        AnimateOut();
    }

    private void AnimateIn()
    {
        // The bubble stays invisible until a line arrives; only the icons animate in here.
        SpeechBubble.alpha = 0.0f;

        gameObject.SetActive(true);
        AnimateIconsIn();
    }

    /// <summary>
    /// Only parts that are shown or still coming in are reversed, so calling Hide twice does not
    /// restart animations that are already leaving.
    /// </summary>
    private void AnimateOut()
    {
        // Animate out SpeechBubble if it's out
        if (mSpeechBubbleAnimationState == UiAnimationStateBasic.SHOWN || mSpeechBubbleAnimationState == UiAnimationStateBasic.ANIMATING_IN)
        {
            // Typing is finished first because AnimateSpeechBubbleOut does nothing while a line is
            // still being typed.
            if (mTypewriterEffect.isActive)
            {
                StopTypewriter();
            }
            AnimateSpeechBubbleOut();
        }

        // Animate out Icons if they're out
        if (mIconsAnimationState == UiAnimationStateBasic.SHOWN || mIconsAnimationState == UiAnimationStateBasic.ANIMATING_IN)
        {
            AnimateIconsOut();
        }

    }

    public void ShowLine(string text)
    {        
        mQueuedMessages.Enqueue(text);

        // If a fully typed line is on screen, it is dismissed early; the out-animation's
        // completion then brings in the newly queued line. Otherwise AnimateSpeechBubbleIn starts
        // a line if the bubble is hidden or leaving.
        if (mSpeechBubbleAnimationState == UiAnimationStateBasic.SHOWN && !mIsTypewriterAnimating)
        {
            AnimateSpeechBubbleOut();
        }
        else
        {
            AnimateSpeechBubbleIn();
        }
    }

    public void ClearAllText()
    {
        Reset();
    }

    public void Reset()
    {
        mQueuedMessages.Clear();
        AnimateSpeechBubbleOut();
    }

    //------------------
    // Animation
    //------------------

    // Hero & Walkie Icon
    private void AnimateIconsIn()
    {
        mIconsAnimationState = UiAnimationStateBasic.ANIMATING_IN;

        WalkieTalkieScaleTween.ResetToBeginning();
        WalkieTalkieAlphaTween.ResetToBeginning();
        HeroIconScaleTween.ResetToBeginning();
        HeroIconAlphaTween.ResetToBeginning();

        WalkieTalkieIcon.alpha = 0.0f;
               
        HeroIcon.alpha = 0.0f;

        WalkieTalkieScaleTween.PlayForward();
        WalkieTalkieAlphaTween.PlayForward();
        
        HeroIconScaleTween.PlayForward();
        HeroIconAlphaTween.PlayForward();
    }
    private void AnimateIconsOut()
    {
        mIconsAnimationState = UiAnimationStateBasic.ANIMATING_OUT;

        WalkieTalkieScaleTween.ResetToBeginning();
        WalkieTalkieAlphaTween.ResetToBeginning();
        HeroIconScaleTween.ResetToBeginning();
        HeroIconAlphaTween.ResetToBeginning();

        WalkieTalkieIcon.alpha = 1.0f;

        HeroIcon.alpha = 1.0f;

        WalkieTalkieScaleTween.PlayReverse();
        WalkieTalkieAlphaTween.PlayReverse();
        
        HeroIconScaleTween.PlayReverse();
        HeroIconAlphaTween.PlayReverse();
    }
    
    // Speech Bubble 
    private void AnimateSpeechBubbleIn()
    {
        // Starting from ANIMATING_OUT lets a new line interrupt an exit; from SHOWN or
        // ANIMATING_IN the request becomes a dismiss attempt instead.
        if (mSpeechBubbleAnimationState == UiAnimationStateBasic.HIDDEN || mSpeechBubbleAnimationState == UiAnimationStateBasic.ANIMATING_OUT)
        {

            // Make sure text exists in queue
            if (mQueuedMessages.Count > 0)
            {
                mSpeechBubbleAnimationState = UiAnimationStateBasic.ANIMATING_IN;
                mIsTypewriterAnimating = true;
                SpeechBubble.alpha = 0.0f;
                // A fresh typewriter component is added for each line and destroyed in
                // DestroyTypewriter when the bubble animates out.
                mTypewriterEffect = LineTemplate.gameObject.AddComponent<TypewriterEffect>();
                mTypewriterEffect.charsPerSecond = TypewriterCharsPerSecond;
                EventDelegate.Add(mTypewriterEffect.onFinished, OnTypewriterEffectComplete);

                LineTemplate.text = mQueuedMessages.Dequeue();
                SpeechBubble.gameObject.SetActive(true);
                RadioWavesContainer.gameObject.SetActive(true);
                SpeechBubbleAlphaTween.PlayForward();
                SpeechBubbleScaleTween.PlayForward();
                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIMissionSimText, null);
            }
        }
        else
        {
            AnimateSpeechBubbleOut();
        }
    }
    private void AnimateSpeechBubbleOut()
    {
        // Dismissal only happens once the bubble is fully shown and typing has finished; other
        // calls are ignored.
        if (mSpeechBubbleAnimationState == UiAnimationStateBasic.SHOWN && !mIsTypewriterAnimating)
        {
            mSpeechBubbleAnimationState = UiAnimationStateBasic.ANIMATING_OUT;
            DestroyTypewriter();
            RadioWavesContainer.gameObject.SetActive(false);
            SpeechBubbleScaleTween.PlayReverse();
            SpeechBubbleAlphaTween.PlayReverse();
        }
    }

    //------------------
    // Utilities
    //------------------
    private void StopTypewriter()
    {
        if (mTypewriterEffect != null)
        {
            mTypewriterEffect.Finish();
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
    private void OnTypewriterEffectComplete()
    {
        mTimer = 0.0f;
        mIsTypewriterAnimating = false;
    }

    //------------------
    // Animation Event Handling
    //------------------

    public void OnSpeechBubbleAnimateComplete()
    {
        // Only a finished out-animation with typing done counts as hidden. Any other completion is
        // treated as the end of an in-animation and marks the bubble SHOWN.
        if (mSpeechBubbleAnimationState == UiAnimationStateBasic.ANIMATING_OUT && !mIsTypewriterAnimating)
        {
            SpeechBubble.gameObject.SetActive(false);
            mSpeechBubbleAnimationState = UiAnimationStateBasic.HIDDEN;

            if (mQueuedMessages.Count > 0)
            {
                // The queued line starts only after the bubble is fully hidden, so one bubble
                // animation never overlaps another.
                AnimateSpeechBubbleIn();
            }
        }
        else
        {
            mSpeechBubbleAnimationState = UiAnimationStateBasic.SHOWN;
        }
    }

    public void OnIconsAnimateComplete()
    {
        // Any completion that is not the end of an in-animation is taken as the end of an
        // out-animation.
        if (mIconsAnimationState == UiAnimationStateBasic.ANIMATING_IN)
        {
            mIconsAnimationState = UiAnimationStateBasic.SHOWN;
        }
        else
        {
            mIconsAnimationState = UiAnimationStateBasic.HIDDEN;
        }
    }

    //------------------
    // State and Update
    //------------------
    public bool IsActive()
    {
        // Also true while the bubble is animating in or out, not only while fully shown.
        return mSpeechBubbleAnimationState != UiAnimationStateBasic.HIDDEN;
    }

	public void Update() {

        if (mSpeechBubbleAnimationState == UiAnimationStateBasic.SHOWN && !mIsTypewriterAnimating)
        {
            mTimer += World.DeltaTime;

            // With one more line queued, the current line leaves after 1 second instead of 2.
            float maxTime = (mQueuedMessages.Count == 0) ? DISPLAY_DURATION : DISPLAY_QUEUED_DURATION;

            if (mTimer >= maxTime)
            {
                AnimateSpeechBubbleOut();
            }
        }
	}

    public UiAnimationStateBasic SpeechBubbleAnimationState
    {
        get { return mSpeechBubbleAnimationState; }
    }

    public UiAnimationStateBasic IconsAnimationState
    {
        get { return mIconsAnimationState; }
    }
}
