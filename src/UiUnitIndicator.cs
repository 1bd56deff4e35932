/*
 * A unit indicator that picks an icon and, for generic human and zombie icons, fades itself in and
 * out. The Update state machine goes from HIDDEN to ANIMATING_IN on first appearance or when the
 * unit is off screen. It stays SHOWN while the fade delay counts down on screen, then goes to
 * ANIMATING_OUT and back to HIDDEN. It reads mOnScreen, so the base Update must run first each
 * frame. Named and powerup icons fade in once and stay visible.
 */
using UnityEngine;
using TorviVia;

public class UiUnitIndicator : UiIndicator
{
    /// <summary>
    /// Static, so the value last loaded by any instance's Initialize is shared by all of them.
    /// </summary>
    private static float FadeDelay = 2.0f;

    private const string SPRITE_POWERUP_GIVER = "ui_unit_indicator_PowerupGiver";
    private const string SPRITE_GENERIC_HUMAN =   "ui_unit_indicator_human";
    private const string SPRITE_GENERIC_ZOMBIE =  "ui_unit_indicator_zombie";
    private const string SPRITE_PREFIX_ZOMBIE_INDICATOR = "ui_unit_indicator_";

    private const int SPRITE_SIZE_LARGE = 128;
    private const int SPRITE_WIDTH_SMALL = 35;
    private const int SPRITE_HEIGHT_SMALL = 42;

    private UiAnimationStateBasic mAnimationState;

    private float mFadeDelayTimer = 0.0f;
    private float mFadeTimer = 0.0f;

    private bool mIsInitialAppearance = true;
    private bool mAutoFadeOut;

    public TweenAlpha AlphaTween;

    override public void Start()
    {
        base.Start();
    }
  
    public void SetIconByUnitName(string unitName)
    {
        // custom logic for the campaign where all human NPCs are Civilians
        if (unitName == "ZombieFemale" || unitName == "ZombieMale")
        {
            unitName = "ZombieCiv";
        }
        else if(unitName == "MegaZombieFemale" || unitName == "MegaZombieMale")
        {
            unitName = "MegaZombieCiv";
        }
        // The sprite name is the prefix plus the unit name, such as "ui_unit_indicator_ZombieCiv".
        Sprite.nextSprite = UISpriteManager.Instance.FindSprite(SPRITE_PREFIX_ZOMBIE_INDICATOR + unitName);
        Sprite.width = Sprite.height = SPRITE_SIZE_LARGE;

        Initialize();

        // Named icons turn auto-fade off and are marked SHOWN right away, after a single fade-in.
        mAutoFadeOut = false;
        mAnimationState = UiAnimationStateBasic.SHOWN;
        AlphaTween.from = 0.0f;
        AlphaTween.to = 1.0f;
        AlphaTween.ResetToBeginning();
        AlphaTween.PlayForward();
    }

    public void SetPowerupGiverIcon()
    {
        Sprite.nextSprite = UISpriteManager.Instance.FindSprite(SPRITE_POWERUP_GIVER);
        Sprite.width = Sprite.height = SPRITE_SIZE_LARGE;

        Initialize();

        mAutoFadeOut = false;
        mAnimationState = UiAnimationStateBasic.SHOWN;
        AlphaTween.from = 0.0f;
        AlphaTween.to = 1.0f;
        AlphaTween.ResetToBeginning();
        AlphaTween.PlayForward();
    }
  
    public void SetGenericHumanIcon()
    {
        Sprite.nextSprite = UISpriteManager.Instance.FindSprite(SPRITE_GENERIC_HUMAN);
        Sprite.width = SPRITE_WIDTH_SMALL;
        Sprite.height = SPRITE_HEIGHT_SMALL;        
        // Generic icons start transparent and rely on the fade state machine to appear.
        Sprite.alpha = 0.0f;
        mAutoFadeOut = true;
        RotateWhenOffscreen = true;
        Initialize();
    }
    
    public void SetGenericZombieIcon()
    {
        Sprite.nextSprite = UISpriteManager.Instance.FindSprite(SPRITE_GENERIC_ZOMBIE);
        Sprite.width = SPRITE_WIDTH_SMALL;
        Sprite.height = SPRITE_HEIGHT_SMALL;        
        Sprite.alpha = 0.0f;
        mAutoFadeOut = true;
        RotateWhenOffscreen = true;
        Initialize();
    }

    private void Initialize()
    {
        // The delay comes from a tuning variable, with 2 seconds as its default.
        FadeDelay = TuningVariables.Instance().GetVariableAsFloat("Unit Indicator Fade Delay", 2.0f);
        mFadeDelayTimer = FadeDelay;
        // Makes the next HIDDEN state fade in even if the unit is on screen.
        mIsInitialAppearance = true;
    }

    override public void Update()
    {
        base.Update();

        if (mAutoFadeOut && TargetObject != null && mTargetObject.activeInHierarchy)
        {
            switch (mAnimationState)
            {
                case UiAnimationStateBasic.HIDDEN:
                    // After the first appearance, a hidden indicator only returns once its unit
                    // goes off screen, which puts the arrow on the edge.
                    if (mIsInitialAppearance || !mOnScreen)
                    {
                        mAnimationState = UiAnimationStateBasic.ANIMATING_IN;

                        // mFadeTimer mirrors the tween duration, so the state changes when the
                        // fade should be done.
                        mFadeTimer = AlphaTween.duration;
                        AlphaTween.from = 0.0f;
                        AlphaTween.to = 1.0f;
                        AlphaTween.ResetToBeginning();
                        AlphaTween.PlayForward();
                        mIsInitialAppearance = false;
                    }
                    break;
                case UiAnimationStateBasic.SHOWN:
                    if (mOnScreen)
                    {
                        // The delay only counts down while the unit is on screen: with a 2 s
                        // delay, the icon starts fading after 2 s of on-screen time.
                        mFadeDelayTimer -= World.DeltaTime;
                        if (mFadeDelayTimer <= 0.0f)
                        {
                            mAnimationState = UiAnimationStateBasic.ANIMATING_OUT;

                            mFadeTimer = AlphaTween.duration;
                            AlphaTween.from = 1.0f;
                            AlphaTween.to = 0.0f;
                            AlphaTween.ResetToBeginning();
                            AlphaTween.PlayForward();
                        }
                    }
                    else
                    {
                        // reset the fade time
                        mFadeDelayTimer = FadeDelay;
                    }
                    break;
                case UiAnimationStateBasic.ANIMATING_IN:
                    mFadeTimer -= World.DeltaTime;
                    if (mFadeTimer <= 0.0f)
                    {
                        mAnimationState = UiAnimationStateBasic.SHOWN;
                        // Each fade-in restarts the on-screen delay.
                        mFadeDelayTimer = FadeDelay;    
                    }
                    break;
                case UiAnimationStateBasic.ANIMATING_OUT:
                    mFadeTimer -= World.DeltaTime;
                    if (mFadeTimer <= 0.0f)
                    {
                        mAnimationState = UiAnimationStateBasic.HIDDEN;
                    }
                    break;
            }
        }       
    }
}
