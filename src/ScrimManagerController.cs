/*
 * Manages three full-screen overlays (a vignette, a standard scrim and a top-level scrim), each
 * faded by its own ScrimAnimator, plus an invisible collider that is switched on and off directly.
 * The animators are created in Start and advanced once per frame by Update. Showing any scrim
 * hides the vignette, and showing the vignette hides the standard and top-level scrims.
 */
using TorviVia;
using UnityEngine;

public class ScrimManagerController : MonoBehaviour
{
    /// <summary>
    /// Per-frame alpha fader for one sprite, moving between the hidden, animating-in, shown and
    /// animating-out states.
    /// </summary>
    public class ScrimAnimator
    {
        private UI2DSprite mSprite;
        private UiAnimationStateBasic mAnimationState;
        private static float FADE_SPEED = 0.15f;
        /// <summary>
        /// Number of frames the sprite stays fully opaque after a hide from the shown state, before
        /// the fade starts.
        /// </summary>
        private static int FADE_OUT_DELAY = 4;
        private int mFadeOutDelayCounter;

        public ScrimAnimator(UI2DSprite sprite)
        {
            mSprite = sprite;
        }
        
        public void Show()
        {
            // Reversing a fade out carries on from the current alpha instead of restarting from
            // zero.
            if (mAnimationState == UiAnimationStateBasic.ANIMATING_OUT)
            {
                mAnimationState = UiAnimationStateBasic.ANIMATING_IN;
            }
            else if (mAnimationState == UiAnimationStateBasic.HIDDEN)
            {
                mSprite.alpha = 0f;
                mSprite.gameObject.SetActive(true);
                mAnimationState = UiAnimationStateBasic.ANIMATING_IN;
            }
        }
        
        public void Hide()
        {
            if ((mAnimationState == UiAnimationStateBasic.ANIMATING_IN || mAnimationState == UiAnimationStateBasic.SHOWN))
            {
                // The delay is loaded only when leaving the fully shown state, so a hide during a
                // fade in gets no new delay.
                if (mAnimationState == UiAnimationStateBasic.SHOWN)
                {
                    mFadeOutDelayCounter = FADE_OUT_DELAY;
                }
                mAnimationState = UiAnimationStateBasic.ANIMATING_OUT;
            }
        }
        
        public void Update()
        {
            if (mAnimationState == UiAnimationStateBasic.ANIMATING_IN)
            {
                // Alpha rises by 0.15 per frame, so from 0 the sprite is opaque after seven frames
                // (six steps reach 0.9).
                mSprite.alpha = Mathf.Min(1f, mSprite.alpha + FADE_SPEED);
                if (mSprite.alpha >= 1f)
                {
                    mAnimationState = UiAnimationStateBasic.SHOWN;
                }
            }
            else if (mAnimationState == UiAnimationStateBasic.ANIMATING_OUT)
            {
                if (mFadeOutDelayCounter > 0)
                {
                    mFadeOutDelayCounter--;
                }
                else
                {
                    // A hide from the opaque shown state waits four frames and then fades over
                    // seven more, eleven frames in all, and the sprite is deactivated when alpha
                    // reaches zero.
                    mSprite.alpha = Mathf.Max(0f, mSprite.alpha - FADE_SPEED);
                    if (mSprite.alpha <= 0f)
                    {
                        mAnimationState = UiAnimationStateBasic.HIDDEN;
                        mSprite.gameObject.SetActive(false);
                    }
                }
            }
        }
    }


    public UI2DSprite Vignette;
    public UI2DSprite Scrim;
    public UI2DSprite TopLevelScrim;
    public GameObject InvisibleCollider;

    private ScrimAnimator mVignetteAnimator;
    private ScrimAnimator mStandardScrimAnimator;
    private ScrimAnimator mTopLevelScrimAnimator;

    public void Start()
    {
        Vignette.gameObject.SetActive(false);
        Scrim.gameObject.SetActive(false);
        TopLevelScrim.gameObject.SetActive(false);

        mVignetteAnimator = new ScrimAnimator(Vignette);
        mStandardScrimAnimator = new ScrimAnimator(Scrim);
        mTopLevelScrimAnimator = new ScrimAnimator(TopLevelScrim);
    }

    public void ShowVignette()
    {
        // Calls made before Start has created the animators are ignored here.
        if (mVignetteAnimator != null)
        {
            mVignetteAnimator.Show();

            // Vignette always disables the lesser scrim types
            HideScrim(ScrimType.Standard);
            HideScrim(ScrimType.TopLevel);
        }
    }

    public void HideVignette()
    {
        mVignetteAnimator.Hide();
    }

    public void ShowScrim(ScrimType type = ScrimType.Standard)
    {
        if (type == ScrimType.TopLevel)
        {
            mTopLevelScrimAnimator.Show();
        }
        else if(type == ScrimType.Invisible)
        {
            // The invisible type has no fade; it only switches on a collider.
            InvisibleCollider.SetActive(true);
        }
        else
        {
            // Every type other than top-level and invisible, including Standard, uses the standard
            // scrim.
            mStandardScrimAnimator.Show();
        }

        // Regardless of what scrim is shown, hide the vignette
        HideVignette();
    }

    public void HideScrim(ScrimType type)
    {
        if (type == ScrimType.TopLevel)
        {
            mTopLevelScrimAnimator.Hide();
        }
        else if(type == ScrimType.Invisible)
        {
            InvisibleCollider.SetActive(false);
        }
        else
        {
            mStandardScrimAnimator.Hide();
        }
    }

    public void SetVignettePosition(Vector3 position)
    {
        Vignette.gameObject.transform.position = position;
    }

    /// <summary>
    /// Start must have run first, because the animators are created there.
    /// </summary>
    public void Update()
    {
        mVignetteAnimator.Update();
        mStandardScrimAnimator.Update();
        mTopLevelScrimAnimator.Update();
    }
}
