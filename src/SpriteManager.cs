/*
 * Serves day or night sprites and alpha-split materials, depending on IsNightManager. Load runs as
 * a coroutine. When the Missing sprite's texture is Alpha8 it reads the alpha asset bundle and
 * adds the textures listed in the day or night JSON manifest to a static list that every instance
 * shares, then rebuilds combine materials for each SpriteState in the scene. Load then indexes the
 * first sprite list by name and sets the flag that IsComplete reports. Separately, Update waits
 * for the World before Initialize registers debug items and prepares materials. Lookups use three
 * caches, which ClearCache empties and UnloadEverything also empties while releasing sprite
 * assets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using MiniJSON;
using Path = System.IO.Path;

public class SpriteManager : IAsyncLoad
{
    /// <summary>
    /// Assigned in Awake, so with several managers it refers to whichever awoke last.
    /// </summary>
    public static SpriteManager Instance;
    private World mWorld;
    /// <summary>
    /// While true, Update keeps polling for the World; it is cleared once Initialize has run.
    /// </summary>
    bool mWaitingOnWorld = false;

    /// <summary>
    /// Load and GetSpriteArray read only element 0 of these arrays, while GetSpriteList and the
    /// unload methods walk every element.
    /// </summary>
    public SpriteList[] DaySprites;
    public SpriteList[] NightSprites;

    private WWW mAlphaAssetBundle;

    public Sprite Missing;
    public Material GrayscaleMaterial;
    public Material BuildingNightMaterial;
    public Material BuildingDayMaterial;
    public Material CharacterNightMaterial;
    public Material CharacterDayMaterial;

    /// <summary>
    /// Keyed by asset prefix followed by level, e.g. prefix "house" at level 3 gives "house3".
    /// </summary>
    private Dictionary<string, Sprite[]> mSpriteListCache;
    private Dictionary<string, Sprite> mSpriteDictionary;

    public bool IsLowQuality;

    public bool IsNightManager;

    public Material DefaultMaterial;

    public Material CombineMaterial;
    /// <summary>
    /// Keyed by source texture name plus optional "GrayScale" and "NightTint" suffixes; each
    /// material is shared by all renderers with that key.
    /// </summary>
    public Dictionary<string, Material> mAlphaMaterialCache;

    private static String ALPHA_BUNDLE_PATH = "assetbundles/android/alpha.unity3d";

    /// <summary>
    /// Static, so day and night managers fill one list; Load skips names already present instead of
    /// adding duplicates.
    /// </summary>
    private static List<Texture2D> AlphaTextures;
    /// <summary>
    /// Per instance; SetupCombineMaterials does nothing until this manager's Load has finished the
    /// alpha pass.
    /// </summary>
    public bool AlphaTexturesInitialized = false;

    public WWWTexture WWWTextureTemplate = null;

    private bool mIsLoaded = false;

    /// <summary>
    /// Template key of the character last applied by the override debug item; "none" means no
    /// override yet.
    /// </summary>
    private string mDebugAssetOverride = "none";
    private string mPreviousDebugAssetOverride = "none";

    void Awake()
    {
        Instance = this;
        mSpriteListCache = new Dictionary<string, Sprite[]>();
        mWaitingOnWorld = true;
        mIsLoaded = false;
    }

    void Start()
    {
        StartCoroutine(Load());
    }

    /// <summary>
    /// Runs once, from Update, on the first frame World.GetInstance returns non-null.
    /// </summary>
    private void Initialize()
    {
        mWorld.DebugMenu.RegisterDebugMenuItem("SpriteMan", "Unload Unused Assets", DEBUG_UnloadUnusedAssets);
        mWorld.DebugMenu.RegisterDebugMenuItem("SpriteMan", "List loaded textures", DEBUG_ListLoadedTextures);
        mWorld.DebugMenu.RegisterDebugMenuItem("SpriteMan", "Override Sprites", DEBUG_OverrideCharacterAssets, false);
        mWorld.DebugMenu.RegisterDebugMenuItem("SpriteMan", "Force unload", DEBUG_DestroyABunchOfStuff);

        // SetupCombineMaterials indexes this dictionary without a null check, so it has to exist
        // before alpha materials are built.
        if (mAlphaMaterialCache == null)
        {
            mAlphaMaterialCache = new Dictionary<string, Material>();
        }

        if (GrayscaleMaterial)
        {
            GrayscaleMaterial.EnableKeyword("GRAYSCALE");
        }

        if (CharacterNightMaterial)
        {
            // In alpha-split mode the assigned character material is replaced by a fresh copy of
            // CombineMaterial, so the keyword toggles below act on the combine shader.
            if (Missing.texture.format == TextureFormat.Alpha8)
            {

                CharacterNightMaterial = new Material(CombineMaterial);
            }
            // Night copies tint; the day copy below has the same keyword explicitly turned off.
            CharacterNightMaterial.EnableKeyword("NIGHT_TINT");

        }
        if (CharacterDayMaterial)
        {
            if (Missing.texture.format == TextureFormat.Alpha8)
            {
                CharacterDayMaterial = new Material(CombineMaterial);
            }
            CharacterDayMaterial.DisableKeyword("NIGHT_TINT");
        }

    }

    /// <summary>
    /// The alpha pass runs when Missing is Alpha8 and this instance has not yet finished it; the
    /// name index is rebuilt on every call.
    /// </summary>
    public override IEnumerator Load()
    {

        if (Missing.texture.format == TextureFormat.Alpha8 && !AlphaTexturesInitialized)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                mAlphaAssetBundle = new WWW(Path.Combine(Application.streamingAssetsPath, ALPHA_BUNDLE_PATH));
            }
            else
            {
                mAlphaAssetBundle = new WWW("file://" + Path.Combine(Application.streamingAssetsPath, ALPHA_BUNDLE_PATH));
            }
            // Suspends the coroutine until the bundle download has completed.
            yield return mAlphaAssetBundle;

            if (AlphaTextures == null)
            {
                AlphaTextures = new List<Texture2D>();
            }
            UnityEngine.Object[] textFiles = mAlphaAssetBundle.assetBundle.LoadAll(typeof(TextAsset));
            List<System.Object> assetsToLoad = new List<System.Object>();
            // Picks the manifest whose name matches this manager's day or night mode; if several
            // match, the last one read wins, and if none match the list stays empty and no
            // textures are loaded.
            foreach (UnityEngine.Object textFile in textFiles)
            {
                if (IsNightManager && textFile.name.StartsWith("nightassets"))
                {
                    assetsToLoad = Json.Deserialize((textFile as TextAsset).text) as List<System.Object>;
                }
                else if (!IsNightManager && textFile.name.StartsWith("dayassets"))
                {
                    assetsToLoad = Json.Deserialize((textFile as TextAsset).text) as List<System.Object>;
                }
            }

            // Duplicate check is a linear scan by name, so a texture already loaded by the other
            // manager is not loaded again.
            foreach (var asset in assetsToLoad)
            {
                bool found = false;
                foreach (Texture2D loadedTexture in AlphaTextures)
                {
                    if (loadedTexture.name == asset as string)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    var texture = mAlphaAssetBundle.assetBundle.Load(asset as string, typeof(Texture2D)) as Texture2D;
                    AlphaTextures.Add(texture);
                }
            }


            // Unload(false) releases the bundle but keeps the loaded textures, which AlphaTextures
            // still references.
            mAlphaAssetBundle.assetBundle.Unload(false);
            mAlphaAssetBundle.Dispose();

            AlphaTexturesInitialized = true;
            Resources.UnloadUnusedAssets();

            mAlphaAssetBundle = null;

            // Renderers created before the alpha textures existed got no combine material, so
            // every SpriteState is refitted now.
            SpriteState[] spriteStates = GameObject.FindObjectsOfType<SpriteState>();
            foreach (var sprite in spriteStates)
            {

                SetupCombineMaterials(sprite);
            }

        }

        // The name index covers only the first list of the active mode; null entries are skipped
        // and, for duplicate names, the first sprite is kept.
        List<Sprite> spriteArray = null;
        if (IsNightManager)
        {
            spriteArray = NightSprites[0].Sprites;
        }
        else
        {
            spriteArray = DaySprites[0].Sprites;
        }

        mSpriteDictionary = new Dictionary<string, Sprite>(spriteArray.Count);
        int spriteDictionaryCounter = 0;
        while (spriteDictionaryCounter < spriteArray.Count)
        {
            if (spriteDictionaryCounter < spriteArray.Count && spriteArray[spriteDictionaryCounter] != null && !mSpriteDictionary.ContainsKey(spriteArray[spriteDictionaryCounter].name))
            {
                mSpriteDictionary.Add(spriteArray[spriteDictionaryCounter].name, spriteArray[spriteDictionaryCounter]);
            }

            spriteDictionaryCounter++;
        }

        // Set last so IsComplete turns true only once the name index is usable.
        mIsLoaded = true;

    }

    public override float Progress()
    {
        // No partial progress is reported; completion is signalled solely by IsComplete.
        return 1.0f;
    }

    public override bool IsComplete()
    {
        return mIsLoaded;
    }

    void Update()
    {
        // Polls each frame until the World instance appears.
        if (mWaitingOnWorld)
        {
            mWorld = World.GetInstance();
            if (mWorld != null)
            {
                mWaitingOnWorld = false;
                Initialize();
            }
        }
    }

    /// <summary>
    /// Results are cached per prefix and level. On a miss, the first list of the active mode is
    /// filtered with the sprite's MatchSprite and sorted by SpriteComparor. An empty result becomes
    /// a single Missing entry, and that fallback is cached too, so it persists until ClearCache.
    /// </summary>
    public Sprite[] GetSpriteArray(SpriteState sprite)
    {
        string assetPrefix = sprite.GetAsset();
        int level = sprite.GetLevel();

        Sprite[] spriteArray;

        if (mSpriteListCache.ContainsKey(assetPrefix + level.ToString()))
        {
            mSpriteListCache.TryGetValue(assetPrefix + level.ToString(), out spriteArray);
        }
        else
        {
            List<Sprite> requestedSprites = null;
            if (IsNightManager)
            {
                requestedSprites = NightSprites[0].Sprites.FindAll(sprite.MatchSprite);
            }
            else
            {
                requestedSprites = DaySprites[0].Sprites.FindAll(sprite.MatchSprite);
            }
            requestedSprites.Sort(new SpriteComparor());
            if (requestedSprites.Count == 0)
            {
                requestedSprites.Add(Missing);
            }
            spriteArray = requestedSprites.ToArray();
            mSpriteListCache.Add(assetPrefix + level.ToString(), spriteArray);
        }

        return spriteArray;
    }

    /// <summary>
    /// Requires Load to have built the name index. It tries the exact name, then the name with
    /// "_night" appended, and otherwise returns Missing; e.g. "tree" absent but "tree_night"
    /// present returns the night sprite.
    /// </summary>
    public Sprite GetSprite(string name)
    {
        Sprite requestedSprite = Missing;
        if (mSpriteDictionary.ContainsKey(name))
        {
            mSpriteDictionary.TryGetValue(name, out requestedSprite);
        }
        if (requestedSprite == Missing && mSpriteDictionary.ContainsKey(name + "_night"))
        {
            mSpriteDictionary.TryGetValue(name + "_night", out requestedSprite);
        }
        return requestedSprite;
    }

    /// <summary>
    /// Not cached. It scans every list of the active mode in order and returns all non-null sprites
    /// whose names start with the given text.
    /// </summary>
    public List<Sprite> GetSpriteList(string name)
    {
        List<Sprite> requestedSprites = new List<Sprite>();
        if (IsNightManager)
        {
            for (int j = 0; j < NightSprites.Length; ++j)
            {
                foreach (Sprite sprite in NightSprites[j].Sprites)
                {
                    if (sprite != null && sprite.name.StartsWith(name))
                    {
                        requestedSprites.Add(sprite);
                    }
                }
            }
        }
        else
        {
            for (int j = 0; j < DaySprites.Length; ++j)
            {
                foreach (Sprite sprite in DaySprites[j].Sprites)
                {
                    if (sprite != null && sprite.name.StartsWith(name))
                    {
                        requestedSprites.Add(sprite);
                    }
                }
            }
        }
        return requestedSprites;
    }

    /// <summary>
    /// Each cache is null-checked because this can run before Initialize or Load has created it.
    /// </summary>
    public void ClearCache()
    {
        if (mAlphaMaterialCache != null)
        {
            mAlphaMaterialCache.Clear();
        }

        if (mSpriteListCache != null)
        {
            mSpriteListCache.Clear();
        }

        if (mSpriteDictionary != null)
        {
            mSpriteDictionary.Clear();
        }

    }

    /// <summary>
    /// Clears cached dictionaries and unloads assets no longer used
    /// </summary>
    public void UnloadEverything()
    {
        // Afterwards the name index is empty and IsComplete is false, so Load must run again
        // before GetSprite is used.
        ClearCache();

        for (int i = 0; i < DaySprites.Length; i++)
        {
            for (int j = 0; j < DaySprites[i].SpriteArray.Length; j++)
            {

                Resources.UnloadAsset(DaySprites[i].SpriteArray[j]);
                // Clearing each slot drops this manager's reference so UnloadUnusedAssets can free
                // the sprite.
                DaySprites[i].SpriteArray[j] = null;
            }
        }

        for (int i = 0; i < NightSprites.Length; i++)
        {
            for (int j = 0; j < NightSprites[i].SpriteArray.Length; j++)
            {

                Resources.UnloadAsset(NightSprites[i].SpriteArray[j]);
                NightSprites[i].SpriteArray[j] = null;
            }

        }

        // Removes mode-specific alpha textures but keeps shared ones, e.g. a name containing "day"
        // is removed unless it also contains "common" or "characters".
        if (AlphaTextures != null)
        {
            List<Texture2D> texturesToRemove = new List<Texture2D>();
            foreach (Texture2D texture in AlphaTextures)
            {
                if (texture.name.Contains("day") || texture.name.Contains("night"))
                {
                    if (!texture.name.Contains("common") && !texture.name.Contains("characters"))
                    {
                        texturesToRemove.Add(texture);
                    }
                }
            }

            // Cached materials reference the alpha textures about to be unloaded, so they are
            // dropped first.
            if (mAlphaMaterialCache != null)
            {
                mAlphaMaterialCache.Clear();
            }

            foreach (Texture2D asset in texturesToRemove)
            {
                AlphaTextures.Remove(asset);
                Resources.UnloadAsset(asset);
            }


        }

        Resources.UnloadUnusedAssets();
        mIsLoaded = false;
    }


    public void SetupCombineMaterials(SpriteState spriteState)
    {

        // No-op unless in alpha-split mode with this manager's alpha textures loaded.
        if (Missing.texture.format == TextureFormat.Alpha8 && AlphaTexturesInitialized)
        {
            SpriteRenderer[] spriterenderers = spriteState.GetComponentsInChildren<SpriteRenderer>();

            foreach (var spriterenderer in spriterenderers)
            {
                SetupCombineMaterials(spriterenderer, spriteState);
            }

        }




    }

    public void SetupCombineMaterials(SpriteRenderer spriterenderer, SpriteState spriteState = null)
    {
        if (Missing.texture.format == TextureFormat.Alpha8 && AlphaTexturesInitialized)
        {
            bool isGrayScale = false;
            // Grayscale is read from the renderer's current material, so a renderer already shown
            // grayscale keeps that look on its combine material.
            if (spriterenderer.sharedMaterial != null)
            {
                for (int i = 0; i < spriterenderer.sharedMaterial.shaderKeywords.Length; i++)
                {

                    if (spriterenderer.sharedMaterial.shaderKeywords[i] == "GRAYSCALE")
                    {
                        isGrayScale = true;
                    }
                }
            }

            if (spriterenderer.sprite != null)
            {
                // One material per source texture, with separate "GrayScale" and "NightTint" variants,
                // shared by every renderer using that texture.
                string materialKey = spriterenderer.sprite.texture.name;
                if (isGrayScale)
                {
                    materialKey += "GrayScale";
                }
                if (IsNightManager && spriteState != null && spriteState.IsNightTintableSprite)
                {
                    materialKey += "NightTint";
                }

                if (!mAlphaMaterialCache.ContainsKey(materialKey))
                {
                    Material newMaterial = new Material(CombineMaterial.shader);
                    newMaterial.name += spriterenderer.sprite.texture.name;

                    newMaterial.SetTexture("_MainTex", spriterenderer.sprite.texture);
                    newMaterial.SetTexture("_AlphaTex", GetAlphaTexture(spriterenderer.sprite.texture));

                    newMaterial.EnableKeyword("ALPHA_SPRITE_COMBINE");


                    // Requires the texture name to contain digits, or Parse throws. The first
                    // digit run selects the alpha channel: number mod 3 maps to R, G or B, e.g.
                    // "day_buildings7" gives 7 % 3 = 1, so G. Names starting with "ui" always use
                    // R.
                    string num = Regex.Match(spriterenderer.sprite.texture.name, @"\d+").Value;
                    int iNum = Int32.Parse(num);
                    int first = iNum % 3;
                    if (spriterenderer.sprite.texture.name.StartsWith("ui"))
                    {
                        first = 0;
                    }

                    if (first == 0)
                    {
                        newMaterial.EnableKeyword("ALPHA_SPRITE_COMBINE_R");
                    }
                    else if (first == 1)
                    {
                        newMaterial.EnableKeyword("ALPHA_SPRITE_COMBINE_G");
                    }
                    else if (first == 2)
                    {
                        newMaterial.EnableKeyword("ALPHA_SPRITE_COMBINE_B");
                    }

                    // Cached before its keywords are set; the dictionary holds the same object, so
                    // the keywords below still apply.
                    mAlphaMaterialCache.Add(materialKey, newMaterial);

                    if (isGrayScale)
                    {
                        newMaterial.EnableKeyword("GRAYSCALE");
                    }

                    if (IsNightManager && spriteState != null && spriteState.IsNightTintableSprite)
                    {
                        newMaterial.EnableKeyword("NIGHT_TINT");
                    }
                    else
                    {
                        newMaterial.DisableKeyword("NIGHT_TINT");
                    }

                    spriterenderer.sharedMaterial = newMaterial;

                }
                else
                {
                    // Because the key already encodes the grayscale and night-tint flags,
                    // reapplying keywords here reproduces the state the material was created with
                    // for every renderer sharing it.
                    Material cachedMaterial = mAlphaMaterialCache[materialKey];

                    if (isGrayScale)
                    {
                        cachedMaterial.EnableKeyword("GRAYSCALE");
                    }


                    if (IsNightManager && spriteState != null && spriteState.IsNightTintableSprite)
                    {
                        cachedMaterial.EnableKeyword("NIGHT_TINT");
                    }
                    else
                    {
                        cachedMaterial.DisableKeyword("NIGHT_TINT");
                    }

                    spriterenderer.sharedMaterial = cachedMaterial;
                }

            }
        }

    }

    public void DEBUG_UnloadUnusedAssets(DebugMenuButtonInfo buttonInfo)
    {
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Keeps only the first day list and destroys all other day and night list objects.
    /// NightSprites ends up as a single null slot, so night lookups have no list to read
    /// afterwards.
    /// </summary>
    public void DEBUG_DestroyABunchOfStuff(DebugMenuButtonInfo buttonInfo)
    {
        for (int i = 1; i < DaySprites.Length; i++)
        {
            foreach (Sprite spr in DaySprites[i].SpriteArray)
            {
                Resources.UnloadAsset(spr);
            }

            Destroy(DaySprites[i].gameObject);
        }

        SpriteList firstList = DaySprites[0];
        DaySprites = new SpriteList[1];
        DaySprites[0] = firstList;

        for (int i = 0; i < NightSprites.Length; i++)
        {
            foreach (Sprite spr in NightSprites[i].SpriteArray)
            {
                Resources.UnloadAsset(spr);
            }

            Destroy(NightSprites[i].gameObject);
        }

        NightSprites = new SpriteList[1];
        NightSprites[0] = null;

        Resources.UnloadUnusedAssets();
    }

    public void DEBUG_ListLoadedTextures(DebugMenuButtonInfo buttonInfo)
    {
        UnityEngine.Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
        string result = string.Empty;
        for (int i = 0; i < textures.Length; i++)
        {
            if (textures[i].name == string.Empty)
                continue;

            result += i.ToString() + ". " + textures[i].name + "\n";

            if (i == 500)
                result = string.Empty;
        }
    }

    /// <summary>
    /// Each press cycles to another character. The first unit definition after the current template
    /// key is chosen, skipping the current and previous keys and any definition whose animation set
    /// is "udef". It is then applied to every townsfolk and horde unit.
    /// </summary>
    public void DEBUG_OverrideCharacterAssets(DebugMenuButtonInfo buttonInfo)
    {
        bool overriden = false;
        bool found = false;

        string prefix = "char-zombie-male";
        string animationSetId = "uzmm";
        float speed = 1f;
        float scale = 1.5f;

        foreach (KeyValuePair<string, UnitTemplate> kvp in UnitTemplateModel.Instance().Templates)
        {
            if (!overriden)
            {
                foreach (UnitDefinition unitDef in kvp.Value.UnitDefinitions)
                {
                    // This means the next valid character is the characger we want to override the current character with.
                    if (mDebugAssetOverride == kvp.Key || mDebugAssetOverride == "none")
                        found = true;

                    if (found && mDebugAssetOverride != kvp.Key && mPreviousDebugAssetOverride != kvp.Key && unitDef.AnimationSetId != "udef")
                    {
                        prefix = unitDef.SpritePrefix;
                        animationSetId = unitDef.AnimationSetId;
                        scale = unitDef.SpriteScale;
                        speed = unitDef.MovementSpeed;

                        overriden = true;
                        mPreviousDebugAssetOverride = mDebugAssetOverride;
                        mDebugAssetOverride = kvp.Key;
                        break;
                    }
                }
            }
        }

        // We didn't find anyone to override with? Just pull zombie then.
        if (!overriden)
        {
            UnitDefinition zombieMaleDefinition = UnitTemplateModel.Instance().GetTemplateByName("ZombieMale").FindDefinitionByLevel(1);
            prefix = zombieMaleDefinition.SpritePrefix;
            animationSetId = zombieMaleDefinition.AnimationSetId;
            scale = zombieMaleDefinition.SpriteScale;
            mPreviousDebugAssetOverride = mDebugAssetOverride;
            mDebugAssetOverride = "ZombieMale";
            overriden = true;
        }

        foreach (UnitBase u in mWorld.Townsfolk.Units)
        {
            u.DEBUG_OverrideAsset(prefix, animationSetId, scale, speed);
        }

        foreach (UnitBase u in mWorld.Horde.Units)
        {
            u.DEBUG_OverrideAsset(prefix, animationSetId, scale, speed);
        }

        DebugMenuButtonInfo overrideMenu = mWorld.DebugMenu.GetDebugMenuItem("SpriteMan", "Override Sprites");
        // Shows the applied template key in the menu label, e.g. "(ZombieMale)".
        overrideMenu.Value = "(" + mDebugAssetOverride + ")";
    }

    /// <summary>
    /// Pairs a color texture with its alpha texture. The prefix is the name text before its number,
    /// then the number divided by 3, then "_"; e.g. "day_buildings7" gives 7 / 3 = 2, so it looks
    /// for "day_buildings2_". Three consecutive color textures therefore share one alpha texture,
    /// one per channel. "ui" textures keep their own number. Null input or no match returns Unity's
    /// white texture.
    /// </summary>
    public Texture2D GetAlphaTexture(Texture2D inputTexture)
    {
        if (inputTexture != null)
        {
            string num = Regex.Match(inputTexture.name, @"\d+").Value;
            int iNum = Int32.Parse(num);
            foreach (Texture2D texture in AlphaTextures)
            {

                int first = iNum / 3;
                if (inputTexture.name.StartsWith("ui"))
                {
                    first = iNum;
                }

                if (texture && texture.name.StartsWith(inputTexture.name.Substring(0, inputTexture.name.IndexOf(num)) + first + "_"))
                {

                    return texture;
                }
            }
        }

        return Texture2D.whiteTexture;
    }

    public void DEBUG_ToggleSpriteQuality()
    {
        // Flips the stored low-quality preference, then reloads the login scene with the UI Root
        // removed.
        if (PlayerPrefs.GetInt("lowquality") > 0)
        {
            PlayerPrefs.SetInt("lowquality", 0);
        }
        else
        {
            PlayerPrefs.SetInt("lowquality", 1);
        }

        GameObject uiNode = GameObject.Find("UI Root");
        if (uiNode != null)
        {
            uiNode.SetActive(false);
            GameObject.Destroy(uiNode);
        }
        Application.LoadLevel("login");
    }

    public void DEBUG_ToggleGameQuality(DebugMenuButtonInfo buttonInfo)
    {
        // Cycles quality levels 0 to 1 to 2; any other level wraps to 0. The true argument also
        // applies the costly settings changes.
        if (QualitySettings.GetQualityLevel() == 0)
        {
            QualitySettings.SetQualityLevel(1, true);
        }
        else if (QualitySettings.GetQualityLevel() == 1)
        {
            QualitySettings.SetQualityLevel(2, true);
        }
        else
        {
            QualitySettings.SetQualityLevel(0, true);
        }
        DebugMenu.Instance.DebugUi.Refresh();
    }

}
