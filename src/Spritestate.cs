/*
 * Chooses which sprite, facing, building level and fill image a game object shows, and controls
 * its layer visibility, tint, grayscale material and draw order; it also holds a sprite comparer
 * that orders by name and a vehicle whose auto-attack follows its gas tank. Awake collects child
 * SpriteRenderers by GameObject name and records an asset name, then Start runs Initialize once,
 * which swaps animator controllers and calls SetAsset. SetAsset pulls the sprite array from
 * SpriteManager, splits it into level and fill lists, and through SetBuildingSpriteLevel and
 * SetSpriteIndex puts sprites on the renderers. Awake must run before SetAsset, because the lists
 * SetAsset clears are created there. Several steps rebuild the combined materials through
 * SpriteManager once sprites or materials change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TorviVia;




/// <summary>
/// This class encapsulates the animation state of a sprite.
/// It uses Unity animation system to step through sprite frames for each direction specified.
/// </summary>
public class SpriteState : MonoBehaviour
{
    //=========================================================================
    //This defines the orientation number we are using right now, 2-8
    public int NumDirections = 8;

    /// <summary>
    /// Access a sprite's z-depth.
    /// </summary>
    public float Depth
    {
        get { return mDepth; }
        // Assigning Depth only stores the value; unlike SetDepth it does not update any renderer's
        // sortingOrder.
        set { mDepth = value; }
    }

    //=========================================================================
    /// <summary>
    /// Get the number of frames in the animation.
    /// </summary>
    public int NumFrames
    {
        get
        {
            int numDirections = NumDirections;
            // Mirrorable sprites keep art for only half the directions and flip it for the rest,
            // so each frame takes half as many slots. Example: 16 sprites with 8 directions give 2
            // frames, or 4 frames when mirrorable.
            if (numDirections > 1 && mMirrorable)
            {
                numDirections /= 2;
            }
            return mSpriteArray.Length / numDirections;
        }
    }
    /// <summary>
    /// Get the current animation frame.
    /// </summary>
    public int CurrentAnimFrame
    {
        get { return mCurrentAnimFrame; }
    }

    /// <summary>
    /// Get the sprite's Sprite Renderer.
    /// </summary>
    public SpriteRenderer SpriteRenderer
    {
        get { return mSpriteRenderer; }
    }

    /// <summary>
    /// Get the sprite's shadow Sprite Renderer.
    /// </summary>
    public SpriteRenderer Shadow
    {
        get { return mShadow; }
    }

    /// <summary>
    /// Get look direction.
    /// </summary>
    public DirectionOffset CurrentAnimationDirection
    {
        get { return mCurrentAnimDirection; }
    }

    public bool IsMirrored
    {
        get { return mMirrored; }
        set { mMirrored = value; }
    }

    /// <summary>
    /// These flags are substring tests on the asset name (and, for the common check, on the current
    /// sprite's texture name), so renaming assets changes which sprites count as character, shadow
    /// or night-tintable.
    /// </summary>
    public bool IsCharacterSprite { get { return mAssetName.Contains("char"); } }
    public bool IsShadowSprite { get { return mAssetName.Contains("shadow"); } }
    public bool IsNightTintableSprite { get { return IsCharacterSprite || IsShadowSprite || IsDayNightCommonSprite; } }
    public bool IsDayNightCommonSprite { get { return IsCharacterSprite || IsShadowSprite || (SpriteRenderer.sprite != null && SpriteRenderer.sprite.texture.name.Contains("common")); } }

    public bool HasAnimations { get; protected set; }
    public bool HasWalkAnimations { get; protected set; }
    public bool HasWalkVariations { get; protected set; }
    public bool HasAttackAnimations { get; protected set; }

    public SpriteRenderer Turret { get { return mTurret; } }
    public SpriteRenderer Anim { get { return mAnim; } }

    //=============================================================================================
    private static float FRAMERATE_DANCE = 3.26085f;
    protected float mCurrentAnimFPS = 3f;

    protected bool mMirrored = false;
    protected bool mMirrorable = false;

    /// <summary>
    /// The full sprite set for the current asset and level, filled by SetAsset from SpriteManager;
    /// SetSpriteIndex indexes into it and clamps against mNumSpriteIndices.
    /// </summary>
    public Sprite[] mSpriteArray;
    private List<Sprite> mLevelSprites;
    private List<Sprite> mFillSprites;
    /// <summary>
    /// Number of fill images per level, which SetBuildingSpriteFill uses as its step count;
    /// SetAsset sets it to 3.
    /// </summary>
    private int mFillSpritesPerLevel = 0;
    protected string mAssetName = null;
    protected int mCurrentAnimFrame = 0;
    protected DirectionOffset mCurrentAnimDirection = DirectionOffset.Left;
    protected SpriteRenderer mSpriteRenderer = null;
    protected int mCurrentSpriteIndex = 0;
    protected int mCurrentSpriteLevel = 0;
    /// <summary>
    /// -1 acts as a "nothing applied yet" marker: SetSpriteIndex writes it so the next
    /// SetBuildingSpriteFill call cannot match it and always reapplies the fill sprite.
    /// </summary>
    protected int mCurrentSpriteFill = 0;
    protected int mNumSpriteIndices = 0;
    private float mDepth = 0.0f;
    /// <summary>
    /// When true, SetSpriteIndex and SetBuildingSpriteLevel skip their "nothing changed" early
    /// returns; SetAsset raises it and SetSpriteIndex lowers it.
    /// </summary>
    protected bool mIsAssetDirty = true;
    protected bool mIsInitialized = false;
    protected SpriteRenderer mShadow = null;
    private SpriteRenderer mSkirt = null;
    private SpriteRenderer mTurret = null;
    private SpriteRenderer mFill = null;
    private SpriteRenderer mAnim = null;
    private SpriteRenderer mPlatform = null;
    public GameObject MuzzleFlash = null;
    public GameObject Rotator = null;
    /// <summary>
    /// Material captured by SetAsset from the base renderer, and restored by SetGrayscale(false).
    /// </summary>
    private Material mCachedMaterial = null;

    //=============================================
    public enum DirectionOffset
    {
        Left = 0,
        Right,
        Up,
        Down,
        DownRight,
        UpRight,
        UpLeft,
        DownLeft,
    }

    //=========================================================================
    /// <summary>
    /// Awake.
    /// </summary>
    public void Awake()
    {
        // The renderer on this object is preferred, and a child named "Sprite" is taken only when
        // this object has none. Each other role is matched by exact GameObject name; the true
        // argument includes inactive children, and if two children share a name the later one
        // wins.
        mSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>( true ) as SpriteRenderer[];
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer.gameObject.name == "Shadow")
            {
                mShadow = spriteRenderer;
            }
            else if (spriteRenderer.gameObject.name == "Skirt")
            {
                mSkirt = spriteRenderer;
            }
            else if (spriteRenderer.gameObject.name == "Turret")
            {
                mTurret = spriteRenderer;
            }
            else if (spriteRenderer.gameObject.name == "Fill")
            {
                mFill = spriteRenderer;
            }
            else if (spriteRenderer.gameObject.name == "Anim")
            {
                mAnim = spriteRenderer;
            }
            else if (spriteRenderer.gameObject.name == "Platform")
            {
                mPlatform = spriteRenderer;
            }
            else if (mSpriteRenderer == null && spriteRenderer.gameObject.name == "Sprite")
            {
                mSpriteRenderer = spriteRenderer;
            }
        }

        //Defaults
        HasAnimations = false;
        HasAttackAnimations = false;
        HasWalkAnimations = false;
        HasWalkVariations = false;

        mLevelSprites = new List<Sprite>();
        mFillSprites = new List<Sprite>();

        // The asset name comes from the sprite already on the renderer, otherwise from a
        // SpriteName component's prefix; if neither exists it stays null and Initialize loads
        // "undefined" instead. A base SpriteRenderer must have been found here or this line
        // throws.
        if (mSpriteRenderer.sprite)
        {
            mAssetName = mSpriteRenderer.sprite.name;
        }
        else if (gameObject.GetComponent<SpriteName>() != null)
        {
            mAssetName = gameObject.GetComponent<SpriteName>().AssetPrefix;
        }
    }//Awake

    //=========================
    void Start()
    {
        Initialize();
    }//Start

    //=========================================================================
    /// <summary>
    /// Initialize.
    /// </summary>
    protected void Initialize()
    {
        // Guarded by mIsInitialized, so repeated calls from Start or subclasses do no further
        // work.
        if (!mIsInitialized)
        {
            mIsInitialized = true;

            //Attach the appropriate AnimatorController to the animator.
            //The AnimatorManager finds the correct Animator for the current one.

            List<Animator> animators = new List<Animator>(gameObject.GetComponentsInChildren<Animator>());
            foreach (Animator anim in animators)
            {
                // Each child Animator's current controller is used as the key to look up the
                // controller it should run.
                anim.runtimeAnimatorController = AnimatorManager.Instance.GetAnimatorController(anim.runtimeAnimatorController);
            }



            //Refresh the sprite array.
            if (mAssetName == null)
            {
                SetAsset("undefined", 0, false);
            }
            else
            {
                // force is needed here: mAssetName and mCurrentSpriteLevel already hold these
                // values, so without it SetAsset would return before loading any sprites.
                SetAsset(mAssetName, mCurrentSpriteLevel, true);
            }
        }
    }//Initialize

    //=========================================================================
    /// <summary>
    /// Set the sprite asset.
    /// </summary>
    /// <param name="assetName">Name of the asset (for searching the Resources folder).</param>
    public virtual void SetAsset( string assetName, int level, bool force = false )
    {
        if(!force)
        {
            // Without force, a null or empty name, or a repeat of the current asset and level, is
            // a no-op.
            if ( assetName == null || assetName.Length == 0 || ( assetName == mAssetName && level == mCurrentSpriteLevel) )
                return;
        }

        mAssetName = assetName;
        mCurrentSpriteLevel = level;
        mSpriteArray = SpriteManager.Instance.GetSpriteArray(this);
        // A single Missing placeholder is replaced by the sprite already on the renderer or, if
        // there is none, by a UISpriteManager lookup under the asset name.
        if ((mSpriteArray.Length == 1) && (mSpriteArray[0] == SpriteManager.Instance.Missing))
        {
            if(mSpriteRenderer.sprite != null)
            {
                mSpriteArray[0] = mSpriteRenderer.sprite;
            }
            else
            {
                mSpriteArray[0] = TorviVia.UISpriteManager.Instance.FindSprite(mAssetName);
            }
        }

        mLevelSprites.Clear();
        // This runs before mFillSprites is cleared, so the fill clear works off the previous
        // asset's fill list. A minimum of 1 with fill 0 always yields fill index 0, which removes
        // the fill sprite if one was shown.
        if (mFill)
        {
            SetBuildingSpriteFill(1, 0);
        }
        mFillSprites.Clear();

        foreach (Sprite sprite in mSpriteArray)
        {
            // Names with "lvl" but no "fill" go to the level list, and any name with "fill" goes
            // to the fill list. A "fill_lvl02" sprite therefore lands only in the fill list.
            if (sprite.name.Contains("lvl") && !sprite.name.Contains("fill"))
            {
                mLevelSprites.Add(sprite);
            }
            if (sprite.name.Contains("fill"))
            {
                mFillSprites.Add(sprite);
            }
        }

        mFillSpritesPerLevel = 3;

        mNumSpriteIndices = mSpriteArray.Length;

        mCurrentSpriteIndex = 0;
        // HasAnimations is set only when there are more sprites than one per direction. Example: 8
        // directions with 16 sprites means two frames, so it is true.
        HasAnimations = mNumSpriteIndices > NumDirections;
        mCurrentAnimFrame = 0;
        // Marking the asset dirty is what lets SetBuildingSpriteLevel pass its guard, since
        // mCurrentSpriteLevel already equals level at this point. It also makes SetSpriteIndex(0)
        // reassign sprites even when the index is unchanged.
        mIsAssetDirty = true;
        mMirrorable = false;
        mMirrored = false;

        SetBuildingSpriteLevel(level);

        // The material is cached only after the level sprites are applied. SetGrayscale(false)
        // later restores exactly this material.
        mCachedMaterial = mSpriteRenderer.sharedMaterial;
        SpriteManager.Instance.SetupCombineMaterials(this);
    }//SetAsset

    //=========================================================================
    /// <summary>
    /// Show.
    /// </summary>
    public virtual void Show()
    {
        // Both parameterless overloads apply to every layer through SpriteLayer.All; the masked
        // versions below test each flag separately.
        Show(SpriteLayer.All);
    }//Show

    //=========================================================================
    /// <summary>
    /// Hide.
    /// </summary>
    public virtual void Hide()
    {
        Hide(SpriteLayer.All);
    }//Hide

    //======================
    public void Hide(SpriteLayer layer)
    {
        // SpriteLayer is treated as a bit mask, so a single call can hide several layers. Unity's
        // boolean test on each renderer skips roles Awake did not find.
        if (mSpriteRenderer && ((layer & SpriteLayer.Base) != 0))
        {
            mSpriteRenderer.enabled = false;
        }
        if (mSkirt && ((layer & SpriteLayer.Skirt) != 0))
        {
            mSkirt.enabled = false;
        }
        if (mShadow && ((layer & SpriteLayer.Shadow) != 0))
        {
            mShadow.enabled = false;
        }
        if (mFill && ((layer & SpriteLayer.Fill) != 0))
        {
            mFill.enabled = false;
        }
        if (mAnim && ((layer & SpriteLayer.Anim) != 0))
        {
            mAnim.enabled = false;
        }
        if (mPlatform && ((layer & SpriteLayer.Platform) != 0))
        {
            mPlatform.enabled = false;
        }
        if (mTurret && ((layer & SpriteLayer.Turret) != 0))
        {
            mTurret.enabled = false;
        }
    }//Hide

    //======================
    public void Show(SpriteLayer layer)
    {
        if (mSpriteRenderer && ((layer & SpriteLayer.Base) != 0))
        {
            mSpriteRenderer.enabled = true;
        }
        if (mSkirt && ((layer & SpriteLayer.Skirt) != 0))
        {
            mSkirt.enabled = true;
        }
        if (mShadow && ((layer & SpriteLayer.Shadow) != 0))
        {
            mShadow.enabled = true;
        }
        if (mFill && ((layer & SpriteLayer.Fill) != 0))
        {
            mFill.enabled = true;
        }
        if (mAnim && ((layer & SpriteLayer.Anim) != 0))
        {
            mAnim.enabled = true;
        }
        if (mPlatform && ((layer & SpriteLayer.Platform) != 0))
        {
            mPlatform.enabled = true;
        }
        if (mTurret && ((layer & SpriteLayer.Turret) != 0))
        {
            mTurret.enabled = true;
        }
    }//Show

    //=========================================================================
    /// <summary>
    /// Set the animation frame and direction.
    /// </summary>
    /// <param name="animFrame">The animation frame.</param>
    /// <param name="direction">The direction.</param>
    public void SetSpriteIndex(int animFrame, DirectionOffset direction, bool mirrorable)
    {
        // Mirrorable sets store half the directions per frame row. The row start is animFrame
        // times that count, and the column comes from the stored mCurrentAnimDirection together
        // with the mirror flag.
        int numDirections = NumDirections;
        if (mirrorable)
        {
            numDirections /= 2;
        }


        int index = animFrame * (numDirections) + GetSpriteIndexFromDirectionOffset(mCurrentAnimDirection, NumDirections, mirrorable);
        bool isMirrored = GetMirroredFlagFromDirection(mCurrentAnimDirection, mirrorable);

        // mMirrorable and mMirrored are stored before the index call, because SetSpriteIndex reads
        // both: mirrorable sprites bypass its early return and mMirrored decides the scale flip.
        mMirrorable = mirrorable;
        mMirrored = isMirrored;
        SetSpriteIndex( index );
    }//SetSpriteIndex

    //=========================================================================
    /// <summary>
    /// Overrided the ++ operator to allow for step-wise advancement of the sprite.
    /// </summary>
    /// <param name="state">The sprite state to modify.</param>
    public static SpriteState operator ++(SpriteState state)
    {
        // Moves one slot through the flat sprite array rather than one animation frame.
        // SetSpriteIndex clamps the result, so stepping past either end holds on the first or last
        // sprite.
        state.SetSpriteIndex(state.mCurrentSpriteIndex + 1);
        return state;
    }//operator++

    //=========================================================================
    /// <summary>
    /// Overrided the -- operator to allow for step-wise progress of the sprite.
    /// </summary>
    /// <param name="state">The sprite state to modify.</param>
    public static SpriteState operator --(SpriteState state)
    {
        state.SetSpriteIndex(state.mCurrentSpriteIndex - 1);
        return state;
    }//operator--

    //=========================================================================
    /// <summary>
    /// Sets the sprite index.
    /// </summary>
    /// <param name="index">The index of the sprite in the internal sprites array.</param>
    public void SetSpriteIndex( int index )
    {
        // Clamps into [0, count-1]. With an empty array, Min gives -1 and Max then raises it to 0.
        index = Mathf.Min(index, mNumSpriteIndices - 1);
        index = Mathf.Max(index, 0);
        Texture2D oldTexture = null;
        // The previous texture is recorded so that combined materials are rebuilt only when the
        // new sprite comes from a different texture.
        if (mSpriteRenderer.sprite != null && mSpriteRenderer.sprite.texture != null) { oldTexture = mSpriteRenderer.sprite.texture;  }

        // Mirrorable sprites never take this shortcut, because left and right share an index and
        // only the mirror flag may have changed.
        if (!mIsAssetDirty && mCurrentSpriteIndex == index && !mMirrorable)
            return;
        mIsAssetDirty = false;

        // Any sprite change invalidates the shown fill, so the next SetBuildingSpriteFill call
        // will apply its sprite again.
        mCurrentSpriteFill = -1;

        mCurrentSpriteIndex = index;
        if (mSpriteRenderer != null && mSpriteArray != null && mSpriteArray.Length > 0)
        {
            mSpriteRenderer.sprite = mSpriteArray[mCurrentSpriteIndex];
            // With a skirt present, the indexed frame is overridden: the whole array is scanned,
            // and the last sprite named "main", "base" or "shadow" goes to the base, skirt or
            // shadow renderer.
            if (mSkirt)
            {
                foreach (Sprite sprite in mSpriteArray)
                {
                    if (sprite.name.Contains("main"))
                    {
                        mSpriteRenderer.sprite = sprite;
                    }
                    else
                    if (mSkirt && sprite.name.Contains("base"))
                    {
                        mSkirt.sprite = sprite;
                    }
                    else
                    if (mShadow && sprite.name.Contains("shadow"))
                    {
                        mShadow.sprite = sprite;
                    }
                }
            }

            if (mMirrored)
            {
                // The x scale is negated only when its sign disagrees with mMirrored, so repeated
                // calls do not flip it back and forth. The z scale is reset to 1.
                if (mSpriteRenderer.gameObject.transform.localScale.x > 0)
                {
                    mSpriteRenderer.gameObject.transform.localScale = new Vector3(-mSpriteRenderer.gameObject.transform.localScale.x, mSpriteRenderer.gameObject.transform.localScale.y, 1);
                }
            }
            else if(!mMirrored)
            {
                if (mSpriteRenderer.gameObject.transform.localScale.x < 0)
                {
                    mSpriteRenderer.gameObject.transform.localScale = new Vector3(-mSpriteRenderer.gameObject.transform.localScale.x, mSpriteRenderer.gameObject.transform.localScale.y, 1);
                }
            }
        }
        if (mSpriteRenderer.sprite != null && mSpriteRenderer.sprite.texture != null)
        {
            if (oldTexture != mSpriteRenderer.sprite.texture)
            {
                SpriteManager.Instance.SetupCombineMaterials(this);
            }
        }
    }//SetSpriteIndex

    //============================================================================================
    private void SetBuildingSpriteLevel(int level)
    {
        // Returns unless the asset is dirty or the level differs. SetSpriteIndex(0) then resets to
        // the first sprite before the level-specific sprites replace it.
        if (!mIsAssetDirty && mCurrentSpriteLevel == level)
            return;

        SetSpriteIndex(0);

        mCurrentSpriteLevel = level;
        if (mLevelSprites.Count > 0)
        {
            foreach (Sprite sprite in mLevelSprites)
            {
                if (mSpriteRenderer)
                {
                    // Level names use two digits, so level 3 matches "lvl03" and level 12 matches
                    // "lvl12". When several sprites match, the last one in the list is used for
                    // the base or shadow.
                    if ((sprite.name.Contains("main")) &&
                        (sprite.name.Contains("lvl" + level.ToString("00"))))
                    {
                        mSpriteRenderer.sprite = sprite;
                    }
                }

                if (mShadow)
                {
                    if ((sprite.name.Contains("shadow")) &&
                    (sprite.name.Contains("lvl" + level.ToString("00"))))
                    {
                        mShadow.sprite = sprite;

                    }
                }
            }
        }

        Animator[] animators = gameObject.GetComponentsInChildren<Animator>();
        foreach (Animator a in animators)
        {
            // Every child Animator gets the same "level" integer parameter, so controllers can
            // switch per level.
            a.SetInteger("level", level);
        }
        SpriteManager.Instance.SetupCombineMaterials(this);
    }//SetBuildingSpriteLevel

    
    //=================================
    public void SetBuildingSpriteFill(float minCollectionAmount, float fill)
    {
        if (mFill && mFillSprites.Count > 0)
        {
            int index = 0;
            // Readings below the minimum give index 0, which clears the fill. Otherwise the range
            // from the minimum up to 1 is cut into mFillSpritesPerLevel steps. Example: minimum
            // 0.25 and 3 steps give a step of 0.25, so fill 0.3 gives 1, 0.8 gives int(2.2)+1 = 3,
            // and 1.0 gives 4, which is clamped to 3.
            if (fill >= minCollectionAmount)
            {
                fill = Mathf.Clamp(fill, 0, 1);
                float fillStep = (1.0f - minCollectionAmount) / (float)mFillSpritesPerLevel;                
                index = (int)((fill - minCollectionAmount) / fillStep) + 1;
                index = Mathf.Clamp(index, 0, mFillSpritesPerLevel);
            }
            // The sprite is replaced only when the step index changes.
            if (index != mCurrentSpriteFill)
            {
                mCurrentSpriteFill = index;
                if (index == 0)
                {
                    mFill.sprite = null;
                }
                else
                {
                    foreach (Sprite sprite in mFillSprites)
                    {
                        // The first sprite whose name contains "fill_lvl" plus the two-digit level
                        // and ends with the step digit is used, for example "..._fill_lvl02_3" for
                        // level 2, step 3. If none matches, mCurrentSpriteFill still updates but
                        // the old fill sprite stays.
                        if ((sprite.name.Contains("fill_lvl" + mCurrentSpriteLevel.ToString("00"))) &&
                            (sprite.name.EndsWith(index.ToString())))
                        {
                            mFill.sprite = sprite;
                            SpriteManager.Instance.SetupCombineMaterials(this);
                            break;
                        }
                    }
                }
            }
        }
    }
    //============================================================================
    public void SetPlatformOffset(Vector2 offset)
    {
        if (mPlatform)
        {
            mPlatform.gameObject.SetActive(true);
            // The platform object is activated before positioning. The grid offset is shifted by
            // half a unit on each axis before World converts it to a local world offset.
            mPlatform.transform.localPosition =  World.GetInstance().GridToWorldOffset(offset.x + 0.5f, offset.y + 0.5f);
        }
    }
    //============================
    public void SetTint(SpriteLayer layer, Color tint)
    {
        // Without a base renderer nothing is tinted, including the other layers. The Fill and
        // Platform renderers are never tinted by this method.
        if (mSpriteRenderer == null)
            return;

        if (mSpriteRenderer && ((layer & SpriteLayer.Base) != 0))
        {
            mSpriteRenderer.color = tint;
        }
        if (mSkirt && ((layer & SpriteLayer.Skirt) != 0))
        {
            mSkirt.color = tint;
        }
        if (mShadow && ((layer & SpriteLayer.Shadow) != 0))
        {
            mShadow.color = tint;
        }
        if (mTurret && ((layer & SpriteLayer.Turret) != 0))
        {
            mTurret.color = tint;
        }
        if (mAnim && ((layer & SpriteLayer.Anim) != 0))
        {
            mAnim.color = tint;
        }
    }//SetTint

    //============================
    public void SetGrayscale(bool grayscale)
    {
        Material mat = null;
        if (grayscale)
        {
            // The keyword is enabled on SpriteManager's shared material, so it applies to every
            // renderer using it. Fill, Anim and Platform keep their own materials.
            SpriteManager.Instance.GrayscaleMaterial.EnableKeyword("GRAYSCALE");
            mat = SpriteManager.Instance.GrayscaleMaterial;
        }
        else
        {
            mat = mCachedMaterial;
        }
        // mCachedMaterial is null until SetAsset has run, in which case turning grayscale off
        // leaves the materials unchanged.
        if(mat == null)
        {
            return;
        }
        if (mSpriteRenderer)
        {
            mSpriteRenderer.sharedMaterial = mat;
        }
        if (mSkirt)
        {
            mSkirt.sharedMaterial = mat;
        }
        if (mShadow)
        {
            mShadow.sharedMaterial = mat;
        }
        if (mTurret)
        {
            mTurret.sharedMaterial = mat;
        }
        SpriteManager.Instance.SetupCombineMaterials(this);
    }//SetGrayscale

    //============================================================================
    /// <summary>
    /// Gets the number of sprite indices loaded for the current building.
    /// </summary>
    /// <returns>The current number of sprite indices.</returns>
    public int GetNumSpriteIndices()
    {
        return mNumSpriteIndices;
    }//GetNumSpriteIndices

    //============================================================================
    /// <summary>
    /// Gets the current frame of the building sprite.
    /// </summary>
    /// <returns>The current frame of the building sprite.</returns>
    public int GetCurrentFrame()
    {
        return mCurrentSpriteIndex;
    }//GetCurrentFrame

    //============================================================================
    /// <summary>
    /// Gets the current asset name.
    /// </summary>
    /// <returns>The current asset name.</returns>
    public string GetAsset()
    {
        return mAssetName;
    }//GetAsset

    //============================================================================
    /// <summary>
    /// Gets the current building level of the building sprite.
    /// </summary>
    /// <returns>The current building level.</returns>
    public int GetLevel()
    {
        return mCurrentSpriteLevel;
    }//GetLevel

    //============================================================================
    /// <summary>
    /// Check if this sprite uses this asset.
    /// </summary>
    /// <param name="sprite">Sprite to check.</param>
    /// <returns>True if it's this asset.</returns>
    public bool MatchSprite(Sprite sprite)
    {
        if (sprite)
        {
            return sprite.name.StartsWith(mAssetName);
        }
        return false;
    }//MatchSprite

    //============================================================================
    /// <summary>
    /// Sets the sprite's depth.
    /// </summary>
    /// <param name="depth">The depth.</param>
    public void SetDepth( float depth )
    {
        // Depth is turned into a sorting order of -depth×100, truncated toward zero. Depth 2.5
        // gives -250, so a greater depth draws further back. Platform and fill sit 1 above the
        // base and turret and anim 2 above, so they draw over it.
        if (mDepth != depth)
        {
            mDepth = depth;
            if (mSpriteRenderer != null)
            {
                mSpriteRenderer.renderer.sortingOrder = (int)(-mDepth * 100.0f);
                if (mTurret)
                {
                    mTurret.sortingOrder = mSpriteRenderer.renderer.sortingOrder + 2;
                }
                if (mPlatform)
                {
                    mPlatform.sortingOrder = mSpriteRenderer.renderer.sortingOrder + 1;
                }
                if (mFill)
                {
                    mFill.sortingOrder = mSpriteRenderer.renderer.sortingOrder + 1;
                }
                if (mAnim)
                {
                    mAnim.sortingOrder = mSpriteRenderer.renderer.sortingOrder + 2;
                }
            }
        }
    }
    /// <summary>
    /// Sets the sprite's depth.
    /// </summary>
    /// <param name="depth">The depth.</param>
    public static void SetDepth(SpriteRenderer spriteRenderer, float depth)
    {
        if (spriteRenderer != null)
        {
            // Same depth-to-order formula as the instance method, for renderers that have no
            // SpriteState.
            spriteRenderer.renderer.sortingOrder = (int)(-depth * 100.0f);
        }
    }
    //============================
    /// <summary>
    /// Gets the color of the sprite.
    /// </summary>
    /// <returns>The color.</returns>
    public Color GetColor()
    {
        if (mSpriteRenderer != null)
        {
            return mSpriteRenderer.color;
        }
        return Color.white;
    }//GetColor

    //============================
    /// <summary>
    /// Clears the sprite's color.
    /// </summary>
    public void ClearColor()
    {
        SetTint( SpriteLayer.All, Color.white);
    }//ClearColor

    //=========================================================================
    /// <summary>
    /// Converts a direction to the current state of the sprite's orientation.
    /// </summary>
    /// <param name="offset">The direction offset to convert.</param>
    /// <returns>The new current offset.</returns>
    private int GetSpriteIndexFromDirectionOffset(DirectionOffset offset, int numDirections, bool mirrorable)
    {
        // Maps a facing to a column within one frame row of the sprite array. Directions a layout
        // does not list fall back to column 0, and counts not handled here also return 0.
        int value = 0;
        if (mirrorable)
        {
            // Mirrorable layouts store only one side: with 6 directions, left/right share column
            // 0, the upward diagonals column 1 and the downward diagonals column 2. With 4, the
            // upward and downward diagonals take columns 0 and 1.
            if (numDirections == 6)
            {
                switch (offset)
                {
                    case DirectionOffset.Left:
                    case DirectionOffset.Right:
                        value = 0;
                        break;
                    case DirectionOffset.UpRight:
                    case DirectionOffset.UpLeft:
                        value = 1;
                        break;
                    case DirectionOffset.DownRight:
                    case DirectionOffset.DownLeft:
                        value = 2;
                        break;
                    default:
                        break;
                }
            }
            else
            if (numDirections == 4)
            {
                switch (offset)
                {
                    case DirectionOffset.UpRight:
                    case DirectionOffset.UpLeft:
                        value = 0;
                        break;
                    case DirectionOffset.DownRight:
                    case DirectionOffset.DownLeft:
                        value = 1;
                        break;
                    default:
                        break;
                }
            }
            else
            if (numDirections == 2)
            {
                return 0;
            }
        }
        else
        {
            if (numDirections == 8)
            {
                // With 8 non-mirrored directions the column is the enum value itself, so the
                // sprite order within a row must follow the DirectionOffset order.
                value = (int)offset;
            }
            else
            if (numDirections == 6)
            {
                switch (offset)
                {
                    case DirectionOffset.Left:
                        value = 0;
                        break;
                    case DirectionOffset.Right:
                        value = 1;
                        break;
                    case DirectionOffset.DownRight:
                        value = 2;
                        break;
                    case DirectionOffset.UpRight:
                        value = 3;
                        break;
                    case DirectionOffset.UpLeft:
                        value = 4;
                        break;
                    case DirectionOffset.DownLeft:
                        value = 5;
                        break;
                    default:
                        break;
                }
            }
            else
            if (numDirections == 4)
            {
                switch (offset)
                {
                    case DirectionOffset.DownRight:
                        value = 0;
                        break;
                    case DirectionOffset.UpRight:
                        value = 1;
                        break;
                    case DirectionOffset.UpLeft:
                        value = 2;
                        break;
                    case DirectionOffset.DownLeft:
                        value = 3;
                        break;
                    default:
                        break;
                }
            }
            else
            if (numDirections == 2)
            {
                switch (offset)
                {
                    case DirectionOffset.Left:
                        value = 0;
                        break;
                    case DirectionOffset.Right:
                        value = 1;
                        break;
                }
            }
            else
            if (numDirections == 1)
            {
                value = 0;
            }
        }
        return value;
    }

    //==================================================================
    private bool GetMirroredFlagFromDirection( DirectionOffset offset, bool mirrorable )
    {
        // Right-facing directions are drawn as the matching left-facing art flipped, which is why
        // they report mirrored only when the set is mirrorable.
        bool isMirrored = false;
        if (mirrorable)
        {
            switch (offset)
            {
                case DirectionOffset.Right:
                case DirectionOffset.DownRight:
                case DirectionOffset.UpRight:
                    isMirrored = true;
                    break;
                default:
                    break;
            }
        }
        return isMirrored;
    }//GetMirroredFlagFromDirection

    //============================================================================================
    public static DirectionOffset GetSpriteDirectionFromFacingDirection(float angle, int numDirections = 8)
    {
            DirectionOffset direction = DirectionOffset.Right;
            // One direction or fewer always faces Left. A count not handled below (for example 3)
            // keeps the Right default.
            if (numDirections <= 1)
            {
                direction = DirectionOffset.Left;
            }
            else
            {
                // The angle is rotated from grid to world space and wrapped into [0, 2π). Adding a
                // full turn keeps the remainder non-negative for angles down to -2π minus the
                // rotation.
                angle = (angle + World.GridToWorldRotation + EternalMath.TWO_PI) % EternalMath.TWO_PI;

                // level counts half-sectors of size π/n, so a full turn spans 2n units and each
                // direction gets two units centered on an even value. Example with 8: an angle of
                // π/2 gives level 4, which is Up. Right takes [0,1) and [15,16), wrapping around
                // zero.
                float curved = Mathf.PI / (float)(numDirections);
                float level = ((angle / (curved)));

                if (numDirections == 8)
                {
                    if (level < 1)
                    {
                        direction = DirectionOffset.Right;
                    }
                    else if (level < 3)
                    {
                        direction = DirectionOffset.UpRight;
                    }
                    else if (level < 5)
                    {
                        direction = DirectionOffset.Up;
                    }
                    else if (level < 7)
                    {
                        direction = DirectionOffset.UpLeft;
                    }
                    else if (level < 9)
                    {
                        direction = DirectionOffset.Left;
                    }
                    else if (level < 11)
                    {
                        direction = DirectionOffset.DownLeft;
                    }
                    else if (level < 13)
                    {
                        direction = DirectionOffset.Down;
                    }
                    else if (level < 15)
                    {
                        direction = DirectionOffset.DownRight;
                    }
                    else
                    {
                        direction = DirectionOffset.Right;
                    }
                }
                else
                if (numDirections == 6)
                {
                    if (level < 1)
                    {
                        direction = DirectionOffset.Right;
                    }
                    else if (level < 3)
                    {
                        direction = DirectionOffset.UpRight;
                    }
                    else if (level < 5)
                    {
                        direction = DirectionOffset.UpLeft;
                    }
                    else if (level < 7)
                    {
                        direction = DirectionOffset.Left;
                    }
                    else if (level < 9)
                    {
                        direction = DirectionOffset.DownLeft;
                    }
                    else if (level < 11)
                    {
                        direction = DirectionOffset.DownRight;
                    }
                    else
                    {
                        direction = DirectionOffset.Right;
                    }
                }
                else
                if (numDirections == 4)
                {
                    // With 4 directions each quadrant starts at angle 0 instead of being centered
                    // on an axis: level [0,2) is UpRight, continuing counterclockwise to
                    // DownRight.
                    if (level < 2)
                    {
                        direction = DirectionOffset.UpRight;
                    }
                    else if (level < 4)
                    {
                        direction = DirectionOffset.UpLeft;
                    }
                    else if (level < 6)
                    {
                        direction = DirectionOffset.DownLeft;
                    }
                    else
                    {
                        direction = DirectionOffset.DownRight;
                    }
                }
                else
                if (numDirections == 2)
                {
                    if (level < 1)
                    {
                        direction = DirectionOffset.Right;
                    }
                    else if (level < 3)
                    {
                        direction = DirectionOffset.Left;
                    }
                    else
                    {
                        direction = DirectionOffset.Right;
                    }
                }
            }
            return direction;
    }

    //============================================================================
    protected static int GetDanceAnimFrame( int numDanceFrames )
    {
        // A dance step lasts GameFramesPerSecond / FRAMERATE_DANCE game frames, and the step count
        // wraps by numDanceFrames, which must be nonzero. Example: 30 frames per second gives
        // about 9.2 frames per step, so FrameCount 100 gives step 10 and, with 4 frames, frame 2.
        return Mathf.FloorToInt(World.FrameCount / (World.GameFramesPerSecond / FRAMERATE_DANCE)) % numDanceFrames;
    }//GetDanceAnimFrame
}//SpriteState

/// <summary>
/// Orders sprites by passing their names to a NaturalComparer.
/// </summary>
public class SpriteComparor : IComparer<Sprite>
{
    private NaturalComparer mComparer = new NaturalComparer();

    public SpriteComparor()
    {
    }
    public int Compare(Sprite first, Sprite second)
    {
        // If either sprite is null the pair compares as equal, so nulls keep no defined position
        // when sorting.
        if ((first != null) && (second != null))
        {
            return mComparer.Compare(first.name, second.name);
        }
        else
            return 0;
    }
}


/// <summary>
/// Links the vehicle's auto-attack to its fuel: it is switched off once the tank is empty and back
/// on after a refill.
/// </summary>
public class Steamroller : GasPoweredVehicle
{

    public override void UpdateEntity()
    {
        base.UpdateEntity();

        // Runs after the base update, so the check sees the tank level that update leaves. The
        // flag is written only while it is still set.
        if (mGasTank.IsEmpty && EntityState.AutoAttackEnabled)
            EntityState.AutoAttackEnabled = false;
    }
    //===========================================================================================
    public override void RefillGasoline()
    {
        base.RefillGasoline();
        // Auto-attack is turned back on after every refill, even if it had been off for another
        // reason before the tank ran dry.
        EntityState.AutoAttackEnabled = true;
    }
}
