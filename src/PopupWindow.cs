/*
 * Shared popup frame that sizes itself to the screen container, shows a chosen scrim, and animates
 * in and out with tweens created on first use. Show raises the scrim and, if the window is not
 * already showing, plays the alpha and scale tweens in; Hide drops the scrim and plays them out.
 * The alpha tween's finish event calls OnAnimationComplete, which deactivates the container after
 * a hide and runs the one-shot hide callback. Calling Hide on a window that is not showing runs
 * that callback at once.
 */
using UnityEngine;
using System;

public class PopupWindow : MonoBehaviour
{
    // ---- Public members --------------
    public GameObject ScreenContainer;
    public GameObject CloseButton;
    public UILabel TitleLabel;
    public UI2DSprite AdvisorIcon;
    public UIWidget PopupWidget;
    
    /// <summary>
    /// The scale range of the transition: the window grows from half size to full size on show and
    /// shrinks back on hide.
    /// </summary>
    private Vector3 SCALE_OUT = new Vector3(.5f, .5f, 1f);
    private Vector3 SCALE_IN = new Vector3(1f, 1f, 1f);
    private TweenAlpha mTransitionTweenAlpha;
    private TweenScale mTransitionTweenScale;
    /// <summary>
    /// Duration in seconds of both transition tweens.
    /// </summary>
    private float ANIM_DURATION = .2f;
    
    // ---- Private member variables --------------
    private bool mIsShowing;
    private bool mDidShowScrim;
    private ScrimManagerController mScrimManager;
    /// <summary>
    /// Stored so that Hide releases the same scrim type that Show raised.
    /// </summary>
    private ScrimType mScrimType;
    
    private Action mHideCompleteCallback;
    private Action mClosePressedCallback;
    
    public void SetTitle(string title)
    {
        TitleLabel.text = title;
    }

    public void Show(string titleText = "", bool showAdvisorIcon = false, ScrimType type = ScrimType.Standard, bool supressSfx = false)
    {
        UIWidget screenBounds = ScreenContainer.GetComponent<UIWidget>();            
        // Stretches the popup widget to the container's size on every Show.
        PopupWidget.width = screenBounds.width;
        PopupWidget.height = screenBounds.height;
        
        SetTitle(titleText);
        if (mScrimManager == null)
        {
            mScrimManager = 
                GameObject.Find("UIContentManager").GetComponent<TorviVia.UiContentManager>().
                GetUiContent(TorviVia.UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).
                GetComponent<ScrimManagerController>();
        }

        mScrimType = type;
        // ScrimType.None shows no scrim, and it also stops Hide from releasing one.
        if (type != ScrimType.None)
        {
            mScrimManager.ShowScrim(type);
            mDidShowScrim = true;
        }
        else
        {
            mDidShowScrim = false;
        }
        AdvisorIcon.gameObject.SetActive(showAdvisorIcon);
        
        // Calling Show again while visible only updates the title, scrim and icon; the transition
        // is not replayed.
        if (mIsShowing == false)
        {
            if (ScreenContainer.activeSelf == false)
            {
                ScreenContainer.SetActive(true);
            }
            
            mIsShowing = true;   
            InitAnimations();
            
            // Show animations override Unity Editor setup
            mTransitionTweenAlpha.from = 0f;
            mTransitionTweenAlpha.to = 1f;
            mTransitionTweenAlpha.ResetToBeginning();
            mTransitionTweenAlpha.PlayForward();
            mTransitionTweenScale.PlayForward();

            if(!supressSfx)
            {
                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIWindowShow);
            }
        }
        
    }
    
    public void Hide()
    {
        if (mIsShowing == true)
        {
            mIsShowing = false;
            if (mDidShowScrim)
            {
                mScrimManager.HideScrim(mScrimType);
            }

            // Transition Out
            mTransitionTweenAlpha.from = 1f;
            // On hide, the alpha tween is re-aimed from 1 to 0 and played forward, while the scale
            // tween runs in reverse; OnAnimationComplete uses mIsShowing to tell show from hide.
            mTransitionTweenAlpha.to = 0f;
            mTransitionTweenAlpha.ResetToBeginning();
            mTransitionTweenAlpha.PlayForward();
            mTransitionTweenScale.PlayReverse();
            
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIWindowHide);
        }
        else
        {
            // The window is already hidden, so no animation will complete; the pending callback
            // runs now and is cleared.
            if (mHideCompleteCallback != null)
            {
                mHideCompleteCallback();
                mHideCompleteCallback = null;
            }
        }
    }

    public void SetHideCompleteCallback(Action callback)
    {
        mHideCompleteCallback = callback;
    }

    public void SetCloseButtonPressedCallback(Action callback)
    {
        mClosePressedCallback = callback;
    }
    
    public void ExecuteHideCompleteCallback()
    {
        mHideCompleteCallback();
        mHideCompleteCallback = null;
    }

    
    /// <summary>
    /// Backed by the close button's own active flag, so it always matches that object's state.
    /// </summary>
    public bool CloseButtonEnabled
    {
        get
        {
            return CloseButton.activeSelf;
        }
        set
        {
            CloseButton.SetActive(value);
        }
    }
    
    public void OnCloseButtonPressed()
    {
        Hide();
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
        // The close callback is one-shot and runs after the window has started hiding;
        // GenericPopup sets it again on each Show.
        if (mClosePressedCallback != null)
        {
            mClosePressedCallback();
            mClosePressedCallback = null;
        }
    }
    
    public void OnBackgroundPressed()
    {
        // Background taps close the window only when this is enabled, and the property starts as
        // false.
        if(this.BackgroundCloseEnabled)
        {
            this.Hide();
        }
    }
    
    public bool IsShowing
    {
        get
        {
            return mIsShowing;
        }
    }
    
    public bool BackgroundCloseEnabled { get; set; }
#region Animations & Callbacks
    /// <summary>
    /// Attached to the alpha tween only, so it runs at the end of both show and hide, but it acts
    /// only in the hide case.
    /// </summary>
    private void OnAnimationComplete()
    {
        if (mIsShowing == false)
        {
            ScreenContainer.SetActive(false);
            if (mHideCompleteCallback != null)
            {
                mHideCompleteCallback();
                mHideCompleteCallback = null;
            }
        }
    }

    private void InitAnimations()
    {

        if (mTransitionTweenAlpha == null)
        {
            mTransitionTweenAlpha = (TweenAlpha)ScreenContainer.AddComponent(typeof(TweenAlpha));
            mTransitionTweenAlpha.duration = ANIM_DURATION;
            EventDelegate.Add(mTransitionTweenAlpha.onFinished, new EventDelegate.Callback(OnAnimationComplete));
        }
        if (mTransitionTweenScale == null)
        {

            mTransitionTweenScale = (TweenScale)ScreenContainer.AddComponent(typeof(TweenScale));
            mTransitionTweenScale.duration = ANIM_DURATION;
            // Adds a key at 75% of the time with value 1.3 to the tween's curve, so the window
            // overshoots its full size before settling.
            mTransitionTweenScale.animationCurve.AddKey(new Keyframe(0.75f, 1.3f, 0f, 0f));
            mTransitionTweenScale.from = SCALE_OUT;
            mTransitionTweenScale.to = SCALE_IN;
        }
    }
#endregion
}
