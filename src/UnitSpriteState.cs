/*
 * Drives a unit's sprite: it chooses the animation to show, advances frames against the game's
 * frame counter, picks the direction frame from the facing angle, and fades the unit's alpha.
 * Setup must run first. It stores the animation set and sprite prefix, records which animation
 * kinds exist, configures the shadow and starts a fade-in. SetAnimationType resolves a requested
 * animation to one the set supports and loads the matching sprites through SetAsset. Each frame,
 * callers invoke UpdateAnimation and UpdateFade. Hide and Show only set a fade target, which
 * UpdateFade carries out.
 */
using UnityEngine;
using TorviVia;
using System.Collections.Generic;

public class UnitSpriteState : SpriteState
{
    /// <summary>
    /// Seconds that UpdateFade takes to move from the start alpha to the target.
    /// </summary>
    private const float UNIT_SPRITE_FADE_TIME = 0.5f;
    
    /// <summary>
    /// Blob shadows shrink by 0.04 per unit of altitude, down to a floor of 0.6. Altitude 5 gives
    /// scale 0.8, and altitude 10 or more gives 0.6.
    /// </summary>
    private const float SHADOW_MIN_SCALE = 0.6f;
    private const float SHADOW_SCALE_PER_ALTITUDE = 0.04f;

    private string mSpritePrefix;
    private EntityAnimationSetDefinition.EntityAnimationType mCurrentAnimType;
    /// <summary>
    /// Attack playback rate and burst length computed by SetAttackDetails; both stay 0 until it is
    /// called.
    /// </summary>
    private float mAttackFramesPerSecond = 0f;
    /// <summary>
    /// Phase offset taken when an animation starts at frame -1 and subtracted in every later
    /// advancement check.
    /// </summary>
    private int mAnimationFrameStartOffset;
    private int mAttackFramesPerBurst = 0;
    /// <summary>
    /// Frames advanced so far in the current attack; reset whenever an animation restarts at frame
    /// -1.
    /// </summary>
    private int mAttackFrameCounter = 0;
    /// <summary>
    /// True only for blob shadows on a sprite that has a Shadow renderer. It gates the altitude
    /// scaling in UpdateAnimation.
    /// </summary>
    private bool mShouldScaleShadowByAltitude = false;

    private EntityAnimationSetDefinition mAnimationSetDefinition;
    private EntityAnimationParametersDefinition mCurrentAnimationParameters;

    /// <summary>
    /// Shadow frames, indexed by the current animation frame modulo their count, so the shadow
    /// animates with the body.
    /// </summary>
    private List<Sprite> mShadowSprites;

    /// <summary>
    /// When false, Setup skips zeroing the alpha and UpdateFade does nothing, so Show and Hide have
    /// no visible effect through this class.
    /// </summary>
    public bool AutoFade = true;

    #region Fade Data
    /// <summary>
    /// Fade state: time elapsed since the last Show or Hide, the current alpha, and the alpha the
    /// fade starts from and moves toward.
    /// </summary>
    private float mUnitFadeInTime;
    private float mUnitAlphaValue;
    private float mUnitAlphaStart;
    private float mUnitAlphaTarget = 1f;
    #endregion

    public UnitSpriteState() : base() { }    

    public void Setup(EntityAnimationSetDefinition animationSetDefinition, string spritePrefix, EntityShadowType shadowType)
    {
        // Base initialisation runs before the animation set and prefix are stored, because
        // SetAnimationType below reads both.
        Initialize();
        
        mAnimationSetDefinition = animationSetDefinition;
        mSpritePrefix = spritePrefix;
        
		if(spritePrefix.Contains("lvl")) {
			// Reads exactly the two characters after "lvl" as the sprite level, so a prefix
			// containing "lvl03" gives level 3. Fewer than two characters, or non-digits there,
			// make this line throw.
			mCurrentSpriteLevel = System.Convert.ToInt32(spritePrefix.Substring(spritePrefix.IndexOf("lvl")+3, 2));
		}
        
        if (mAnimationSetDefinition == null)
        {
            // Without an animation set, every animation kind is reported absent and the sprite
            // shows one still frame.
            SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.None);

            HasAttackAnimations = false;
            HasWalkAnimations = false;
            HasWalkVariations = false;
        }
        else
        {
            // Idle is the starting animation when the set has it. The flags below record which
            // other kinds the set offers.
            if (animationSetDefinition.GetMainAnimationParameters(EntityAnimationSetDefinition.EntityAnimationType.Idle) != null)
            {
                SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Idle);
            }
            else
            {
                SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.None);
            }

            HasAttackAnimations = animationSetDefinition.GetMainAnimationParameters(EntityAnimationSetDefinition.EntityAnimationType.Attack) != null;
            HasWalkAnimations = animationSetDefinition.GetMainAnimationParameters(EntityAnimationSetDefinition.EntityAnimationType.Walk) != null;
            HasWalkVariations = animationSetDefinition.GetMainAnimationParameters(EntityAnimationSetDefinition.EntityAnimationType.WalkHappy) != null;
        }
        
        // Setup Shadow
        mShouldScaleShadowByAltitude = false;
        // Shadow handling needs a Shadow renderer. Only the blob type is scaled by altitude later.
        if (Shadow != null)
        {
            if (shadowType == EntityShadowType.None)
            {
                if (Shadow.gameObject.activeSelf) 
                {
                    Shadow.gameObject.SetActive(false);
                }
            }
            else
            {
                if (shadowType == EntityShadowType.Blob)
                {
                    mShadowSprites = SpriteManager.Instance.GetSpriteList("char-shadow-blob");
                    mShouldScaleShadowByAltitude = true;
                }
                else
                {
                    mShadowSprites = SpriteManager.Instance.GetSpriteList("char-shadow");
                }

                // An empty sprite list leaves the shadow's current sprite in place.
                if (mShadowSprites.Count > 0)
                {
                    Shadow.sprite = mShadowSprites[0];
                }

                if (!Shadow.gameObject.activeSelf)
                {
                    Shadow.gameObject.SetActive(true);
                }
            }
        }

        // Setup Faders
	    if (AutoFade)
	    {
	        // Alpha starts at 0 and Show below sets the target to 1, so the unit fades in over
	        // UNIT_SPRITE_FADE_TIME as UpdateFade runs.
	        SetUnitAlphaValue(0.0f);
	    }

        // Show this unit
        Show();

        mSpriteRenderer.gameObject.name = spritePrefix;
    }

    /// <summary>
    /// Fits attack playback to a burst of attacks. With FrameRate 12, AttacksPerLoop 1, and a
    /// 2-second burst of 2 attacks, the rate is 12 / 2 * 2 / 1 = 12 frames per second and the burst
    /// is (12 / 1) * 2 = 24 frames. The burst uses integer division, so FrameRate 10 with
    /// AttacksPerLoop 3 counts 3 frames per attack. It does nothing without attack animations. It
    /// must run before SetAnimationType(Attack), which copies the rate.
    /// </summary>
    public void SetAttackDetails(float burstDurationSeconds, int attacksPerBurst)
    {
        if (HasAttackAnimations)
        {
            EntityAnimationParametersDefinition attackParams = mAnimationSetDefinition.GetMainAnimationParameters(EntityAnimationSetDefinition.EntityAnimationType.Attack);
            int attacksPerLoop = attackParams.AttacksPerLoop;
            int frameRate = attackParams.FrameRate;
			
            //Find the total number of frames to play: framerate * (seconds per burst/seconds per loop) * (loops per burst)
            mAttackFramesPerSecond = ((float)frameRate / burstDurationSeconds) * ((float)attacksPerBurst / (float)attacksPerLoop);//this framesPerSecond will generate the right speed if the spriteState were in infinite attack mode
            mAttackFramesPerBurst = (frameRate / attacksPerLoop) * attacksPerBurst;//if the spritestate is used in attack sequence mode, this is how many frames to play between normal attacks (trigger level 0)    
        }
    }
    
    /// <summary>
    /// Resolves the requested type against the animation set, with fallbacks: Run falls back to
    /// Walk, and Panic falls back to Run but not on to Walk. Anything still unresolved falls back
    /// to Idle. The resolved type picks the sprite suffix, while the requested type decides whether
    /// the attack rate is used.
    /// </summary>
    public void SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType type)
    {
        mCurrentAnimType = type;
        
        // No logic for default animation if none provided
        if (mAnimationSetDefinition == null)
        {
            mCurrentAnimType = EntityAnimationSetDefinition.EntityAnimationType.None;
            SetupForAnimationNone();
        }
        else
        {
            mCurrentAnimationParameters = mAnimationSetDefinition.GetMainAnimationParameters(mCurrentAnimType);
            // Fallback to supported animations
            if (mCurrentAnimationParameters == null)
            {
                if (type == EntityAnimationSetDefinition.EntityAnimationType.Run)
                {
                    mCurrentAnimationParameters = mAnimationSetDefinition.GetMainAnimationParameters(EntityAnimationSetDefinition.EntityAnimationType.Walk);
                    if (mCurrentAnimationParameters != null)
                    {
                        mCurrentAnimType = EntityAnimationSetDefinition.EntityAnimationType.Walk;
                    }
                }
                else if (type == EntityAnimationSetDefinition.EntityAnimationType.Panic)
                {
                    mCurrentAnimationParameters = mAnimationSetDefinition.GetMainAnimationParameters(EntityAnimationSetDefinition.EntityAnimationType.Run);
                    if (mCurrentAnimationParameters != null)
                    {
                        mCurrentAnimType = EntityAnimationSetDefinition.EntityAnimationType.Run;
                    }
                }

                // Fallback on idle animation if still no supported type
                if (mCurrentAnimationParameters == null)
                {
                    mCurrentAnimationParameters = mAnimationSetDefinition.GetMainAnimationParameters(EntityAnimationSetDefinition.EntityAnimationType.Idle);
                    if (mCurrentAnimationParameters != null)
                    {
                        mCurrentAnimType = EntityAnimationSetDefinition.EntityAnimationType.Idle;
                    }
                }
            }

            // No animation, just use a still frame
            if (type == EntityAnimationSetDefinition.EntityAnimationType.None || mCurrentAnimationParameters == null)
            {
                // Requesting None, or finding not even Idle to fall back on, shows the still
                // sprite of the bare prefix.
                SetupForAnimationNone();
            }
            else
            {
                if(type == EntityAnimationSetDefinition.EntityAnimationType.Attack) {
                    // Attack speed comes from SetAttackDetails instead of the set's FrameRate.
                    mCurrentAnimFPS = mAttackFramesPerSecond;
                }
                else {
                    mCurrentAnimFPS = mCurrentAnimationParameters.FrameRate;
                }
                
                NumDirections = this.mCurrentAnimationParameters.NumDirections;
    
                // NumDirections must be set before SetAsset, which compares the sprite count
                // against it. HasAnimations is then recomputed, against half the directions for
                // mirrorable sets. With 8 directions and 5 sprite indices, a mirrorable set counts
                // as animated (5 > 4) and a non-mirrorable one does not.
                SetAsset(mSpritePrefix + EntityAnimationSetDefinition.GetSpriteSuffix(mCurrentAnimType), mCurrentSpriteLevel);
                // Animation if mirrorable is something like 5 directions of a 5 directional animation
                HasAnimations = mCurrentAnimationParameters.Mirrorable ? GetNumSpriteIndices() > NumDirections / 2 : GetNumSpriteIndices() > NumDirections;
            }
        }
    }

    /// <summary>
    /// Still-frame mode: one direction, the prefix asset with no suffix, and the frame shown for
    /// facing 0.
    /// </summary>
    private void SetupForAnimationNone()
    {
        NumDirections = 1;
        mCurrentAnimFPS = 1f;
        SetAsset(mSpritePrefix, mCurrentSpriteLevel);
        HasAnimations = false;
        mCurrentAnimDirection = GetSpriteDirectionFromFacingDirection(0f, NumDirections);
        SetSpriteIndex(mCurrentAnimFrame, mCurrentAnimDirection, false);
    }
    
    /// <summary>
    /// Called every frame. Animated sprites advance on a fixed period of game frames. Other sprites
    /// only rewrite their index when the asset changed or the facing maps to another direction.
    /// While World.DeltaTime is 0, no frame advances.
    /// </summary>
    public void UpdateAnimation(long entityId, float facingDirection, float altitude, bool forceFrameAdvancement = false)
    {
        if (HasAnimations && World.DeltaTime > 0)
        {
            // The dance index is GetDanceAnimFrame times NumDirections. It bypasses the frame
            // counter, facing and shadow sync used below.
            if (mCurrentAnimType == EntityAnimationSetDefinition.EntityAnimationType.Dance)
            {
                if (NumFrames == 0)
                {
                    mCurrentSpriteIndex = 0;
                }
                else
                {
                    SetSpriteIndex(GetDanceAnimFrame(NumFrames) * NumDirections);
                }
            }
            else
            {
                // Try to advance frame
                bool advanceFrame = false;

                // Always advance the first frame
                if (mCurrentAnimFrame == -1)
                {
                    // Frame -1, set by SetAsset, marks a fresh animation. The attack counter
                    // resets and a phase offset is taken from the frame count and the entity id.
                    advanceFrame = true;
                    mAttackFrameCounter = 0;
                    //every entity will have a different "starting frame" for their animations. it's constant for their duration of this spritestate
                    mAnimationFrameStartOffset = Mathf.FloorToInt((World.FrameCount + entityId) % (World.GameFramesPerSecond / mCurrentAnimFPS));

                }//else if we should advance or we're forcing frame advancement
                else if (forceFrameAdvancement || Mathf.FloorToInt((World.FrameCount + entityId - mAnimationFrameStartOffset) % (World.GameFramesPerSecond / mCurrentAnimFPS)) == 0)
                {
                    // The period is GameFramesPerSecond / mCurrentAnimFPS game frames. At 30 and
                    // 10 that is 3, so the frame advances every third game frame after the offset;
                    // forceFrameAdvancement skips the wait.
                    advanceFrame = true;
                }

                if (advanceFrame)
                {
                    mCurrentAnimFrame += 1;
                    // With no frames, the index stays at 0.
                    if (NumFrames <= 0)
                    {
                        mCurrentAnimFrame = 0;
                    }//for "Jump" animations, just play through the frame sequence once
                    else if (mCurrentAnimType == EntityAnimationSetDefinition.EntityAnimationType.Jump || (mCurrentAnimType == EntityAnimationSetDefinition.EntityAnimationType.Attack && (++mAttackFrameCounter >= mAttackFramesPerBurst)))
                    {
                        // Jump holds on its last frame once reached. Attack holds there only after
                        // mAttackFrameCounter reaches mAttackFramesPerBurst, and wraps like other
                        // loops before that. The counter increments only for Attack. If
                        // mAttackFramesPerBurst is still 0, the first advance already meets it, so
                        // the attack plays through once.
                        mCurrentAnimFrame = Mathf.Min(mCurrentAnimFrame, NumFrames - 1);
                    }
                    else
                    {
                        // Looping animations wrap, so frame 12 of a 12-frame set returns to 0.
                        mCurrentAnimFrame = mCurrentAnimFrame % NumFrames;
                    }
                }

                mCurrentAnimDirection = GetSpriteDirectionFromFacingDirection(facingDirection, NumDirections);
                SetSpriteIndex(mCurrentAnimFrame, mCurrentAnimDirection, CurrentAnimationParameters.Mirrorable);

                if (Shadow && Shadow.gameObject.activeSelf)
                {
                    if (mShadowSprites.Count > 0)
                    {
                        Shadow.sprite = mShadowSprites[mCurrentAnimFrame % mShadowSprites.Count];
                    }
                }
            }
        }
        else
        {
            // Recalculate frame to finish properly
            //the combined direction and frame information that will be used with the GetFrame function
            DirectionOffset newDirOffset = GetSpriteDirectionFromFacingDirection(facingDirection, NumDirections);
            // Non-animated path: the index is rewritten only when SetAsset marked the asset dirty
            // or the facing now maps to a different direction. Without parameters, the mirror flag
            // is false.
            if (mIsAssetDirty || newDirOffset != mCurrentAnimDirection)
            {
                mCurrentAnimDirection = newDirOffset;
                bool mirrorable = mCurrentAnimationParameters == null ? false : mCurrentAnimationParameters.Mirrorable;
                SetSpriteIndex(mCurrentAnimFrame, mCurrentAnimDirection, mirrorable);
            }
        }

        // Shadow adjustments
        if (mShouldScaleShadowByAltitude)
        {
            Vector3 shadowScale = Shadow.gameObject.transform.localScale;
            // Only x and y are scaled; z keeps its value.
            shadowScale.x = shadowScale.y = Mathf.Max(SHADOW_MIN_SCALE, 1f - (SHADOW_SCALE_PER_ALTITUDE * altitude));
            Shadow.gameObject.transform.localScale = shadowScale;
        }

        // The dirty flag raised by SetAsset is consumed by this call, whichever branch ran.
        mIsAssetDirty = false;
    }
    
    /// <summary>
    /// Advances the fade by the frame's delta time. The window runs one frame past
    /// UNIT_SPRITE_FADE_TIME, so the first update past it still runs, and Lerp clamps t to 1 so
    /// that step lands exactly on the target. After that, alpha stays untouched until Show or Hide
    /// restarts the clock.
    /// </summary>
    public void UpdateFade()
    {
        if (AutoFade)
        {
            mUnitFadeInTime += Time.deltaTime;
            
            if (mUnitFadeInTime <= UNIT_SPRITE_FADE_TIME + Time.deltaTime)
            {
                SetUnitAlphaValue(Mathf.Lerp(mUnitAlphaStart, mUnitAlphaTarget, mUnitFadeInTime / UNIT_SPRITE_FADE_TIME));
            }
        }
    }
    
    /// <summary>
    /// Skips reloading when the name is null or empty, or when the same name and level are already
    /// loaded, unless force is set. A reload resets frame state: the frame is set to -1 when there
    /// are more sprites than directions, so UpdateAnimation starts a fresh cycle, and to 0
    /// otherwise.
    /// </summary>
    public override void SetAsset(string assetName, int level, bool force = false)
    {
        if (!force)
        {
            if (assetName == null || assetName.Length == 0 || (assetName == mAssetName && level == mCurrentSpriteLevel))
            {
                return;
            }
        }
        
        mAssetName = assetName;
		mCurrentSpriteLevel = level;
        mSpriteArray = SpriteManager.Instance.GetSpriteArray(this);
        mNumSpriteIndices = mSpriteArray.Length;
        mCurrentSpriteIndex = 0;

        HasAnimations = mNumSpriteIndices > NumDirections;
        mCurrentAnimFrame = HasAnimations ? -1 : 0;

        mIsAssetDirty = true;
        mMirrorable = false;
        mMirrored = false;

        // Character sprites use the day or night character material according to the sprite
        // manager's night flag, and their shadow shares it.
        if (IsCharacterSprite)
        {
            mSpriteRenderer.sharedMaterial = SpriteManager.Instance.IsNightManager ? SpriteManager.Instance.CharacterNightMaterial : SpriteManager.Instance.CharacterDayMaterial;

            if (mShadow)
            {
                mShadow.sharedMaterial = mSpriteRenderer.sharedMaterial;
            }
        }
        else
        {
            // Building materials follow the night flag, as in the character
            // branch above.
            mSpriteRenderer.sharedMaterial = SpriteManager.Instance.IsNightManager ? SpriteManager.Instance.BuildingNightMaterial : SpriteManager.Instance.BuildingDayMaterial;
        }

        SpriteManager.Instance.SetupCombineMaterials(this);
    }

    // ACCESSORS / MUTATORS //

    public EntityAnimationSetDefinition.EntityAnimationType CurrentAnimationType { get { return mCurrentAnimType; } }
    public EntityAnimationParametersDefinition CurrentAnimationParameters { get { return mCurrentAnimationParameters; } }
    
    /// <summary>
    /// Clamps to the range 0 to 1, so 1.3 becomes 1, and applies the value as the alpha of a white
    /// tint on every sprite layer.
    /// </summary>
    public void SetUnitAlphaValue(float value)
    {
        mUnitAlphaValue = Mathf.Clamp(value, 0, 1f);
        SetTint(SpriteLayer.All, new Color(1, 1, 1, mUnitAlphaValue));
    }

    /// <summary>
    /// Does not hide at once. It restarts the fade clock from the current alpha toward 0, which
    /// UpdateFade carries out over UNIT_SPRITE_FADE_TIME.
    /// </summary>
    public override void Hide()
    {
        mUnitFadeInTime = 0f;
        mUnitAlphaStart = mUnitAlphaValue;
        mUnitAlphaTarget = 0;
    }

    /// <summary>
    /// Counterpart of Hide that fades toward 1. Setup calls it after zeroing alpha.
    /// </summary>
    public override void Show()
    {
        mUnitFadeInTime = 0f;
        mUnitAlphaStart = mUnitAlphaValue;
        mUnitAlphaTarget = 1f;
    }
}
