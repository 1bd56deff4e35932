/*
 * Supplies UI sprites and materials. It looks up sprites by name, and streams sprite images from
 * StreamingAssets into a pool of at most four WWWTexture instances keyed by resource path. Callers
 * request a path, release it when done, and a later request for another path can take over a
 * released entry. It also builds cached materials that pair ETC_RGB4 textures with a separate
 * alpha texture. Awake must run before any other member, since it creates both dictionaries and
 * sets the static Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text.RegularExpressions;

namespace TorviVia
{
    public class UISpriteManager : MonoBehaviour
    {
        private const int MAX_BYTES_SPRITES = 4;

        public Sprite[] UISprites;
        public Sprite Missing;

        /// <summary>
        /// Combine materials keyed by texture name plus optional SoftClip and GrayScale suffixes,
        /// so each variant of a texture is built once and then shared.
        /// </summary>
        public Dictionary<string, Material> mAlphaMaterialCache;

        private Dictionary<string, WWWTexture> mSpriteBytesImages;

        public static UISpriteManager Instance = null;

        private void Awake()
        {
            Instance = this;
            mAlphaMaterialCache = new Dictionary<string, Material>();
            mSpriteBytesImages = new Dictionary<string, WWWTexture>();
        }

        /// <summary>
        /// Linear scan by exact name over UISprites, skipping empty slots; an unknown name yields
        /// the Missing placeholder rather than null.
        /// </summary>
        public Sprite FindSprite(string spriteName)
        {
            foreach (Sprite sprite in UISprites)
            {
                if (sprite != null && sprite.name == spriteName)
                {
                    return sprite;
                }
            }

            return Missing;
        }

        /// <summary>
        /// Returns a sprite only when the path is already in the pool, and marks that entry in use
        /// again. A first request for a path, whether it gets a new or a reclaimed entry, starts
        /// loading and returns null, so callers need to ask again later.
        /// </summary>
        public Sprite GetSpriteFromWWWResource(string resourcePath)
        {
            Sprite newSprite = null;
            if (mSpriteBytesImages.ContainsKey(resourcePath))
            {
                mSpriteBytesImages[resourcePath].ReadyForReuse = false;
                newSprite = mSpriteBytesImages[resourcePath].Sprite;
            }
            else
            {
                WWWTexture reuseTexture = null;
                if (mSpriteBytesImages.Count < MAX_BYTES_SPRITES)
                {
                    mSpriteBytesImages[resourcePath] = Instantiate(SpriteManager.Instance.WWWTextureTemplate) as WWWTexture;
                    mSpriteBytesImages[resourcePath].transform.parent = gameObject.transform;
                }
                else
                {
                    //Need to reclaim a texture
                    string removeKey = null;
                    foreach (KeyValuePair<string, WWWTexture> wwwTexKeyPair in mSpriteBytesImages)
                    {
                        // An entry can be reclaimed only after its path was released and its WWW
                        // field is null; the first such entry in dictionary order is taken.
                        if (wwwTexKeyPair.Value.ReadyForReuse && wwwTexKeyPair.Value.WWW == null)
                        {
                            removeKey = wwwTexKeyPair.Key;
                            break;
                        }
                    }

                    // If all four entries are still in use or loading, the request returns null
                    // and the pool is left unchanged.
                    if (removeKey != null)
                    {
                        reuseTexture = mSpriteBytesImages[removeKey];
                        mSpriteBytesImages.Remove(removeKey);
                        // The reclaimed object is moved under the new key, so its GameObject is
                        // reused instead of instantiating another.
                        mSpriteBytesImages[resourcePath] = reuseTexture;
                    }
                    else
                    {
                        //No more textures
                        return null;
                    }
                }

                if (Application.platform == RuntimePlatform.Android)
                {
                    mSpriteBytesImages[resourcePath].URL = Path.Combine(Application.streamingAssetsPath, resourcePath + ".bytes");
                }
                else
                {
                    mSpriteBytesImages[resourcePath].URL = "file://" + Path.Combine(Application.streamingAssetsPath, resourcePath + ".bytes");
                }

                mSpriteBytesImages[resourcePath].gameObject.SetActive(true);
                mSpriteBytesImages[resourcePath].ReadyForReuse = false;

                // Only a reclaimed texture is told to Reload with its new URL; fresh instances get
                // no Reload call here.
                if (reuseTexture != null)
                {
                    reuseTexture.Reload();
                }
            }

            return newSprite;
        }

        /// <summary>
        /// Frees nothing by itself: the entry stays cached and is still returned for this path
        /// until a different path reclaims it.
        /// </summary>
        public void ReleaseSpriteFromWWWResource(string resourcePath)
        {
            if (mSpriteBytesImages.ContainsKey(resourcePath))
            {
                //Make mark them as being available for reuse
                mSpriteBytesImages[resourcePath].ReadyForReuse = true;
            }
        }

        public void ReleaseAllWWWResources()
        {
            foreach (KeyValuePair<string, WWWTexture> wwwTexKeyPair in mSpriteBytesImages)
            {
                Destroy(wwwTexKeyPair.Value.gameObject);
            }
            mSpriteBytesImages.Clear();

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Only sprites whose texture is ETC_RGB4, a format with no alpha channel, get a material
        /// that takes colour from _MainTex and alpha from the texture SpriteManager supplies; any
        /// other sprite yields null.
        /// </summary>
        public Material GetCombineMaterial(UI2DSprite ui2Dsprite)
        {
            bool grayscale = false;
            //Check if grayscale has been set
            if (ui2Dsprite.material != null)
            {
                for (int i = 0; i < ui2Dsprite.material.shaderKeywords.Length; i++)
                {
                    if (ui2Dsprite.material.shaderKeywords[i] == "GRAYSCALE" || ui2Dsprite.material.name.Contains("GrayScale"))
                    {
                        grayscale = true;
                    }
                }
            }

            if (ui2Dsprite.sprite2D != null && ui2Dsprite.sprite2D.texture.format == TextureFormat.ETC_RGB4)
            {
                // Example: texture atlas4 on a SoftClip material with grayscale set gives the
                // cache key atlas4SoftClipGrayScale.
                string materialName = ui2Dsprite.sprite2D.texture.name;
                if (ui2Dsprite.material != null && ui2Dsprite.material.name.Contains("SoftClip"))
                    materialName += "SoftClip";

                if (grayscale)
                    materialName += "GrayScale";

                if (!mAlphaMaterialCache.ContainsKey(materialName))
                {
                    Material newMaterial = null;
                    // SoftClip variants keep the sprite's own shader; all others use the shader of
                    // SpriteManager's CombineMaterial.
                    if (ui2Dsprite.material != null && ui2Dsprite.material.name.Contains("SoftClip"))
                    {
                        newMaterial = new Material(ui2Dsprite.material.shader);
                    }
                    else
                    {
                        newMaterial = new Material(SpriteManager.Instance.CombineMaterial.shader);
                    }

                    newMaterial.name += materialName;
                    newMaterial.SetTexture("_MainTex", ui2Dsprite.sprite2D.texture);
                    newMaterial.SetTexture("_AlphaTex", SpriteManager.Instance.GetAlphaTexture(ui2Dsprite.sprite2D.texture));

                    newMaterial.EnableKeyword("ALPHA_SPRITE_COMBINE");

                    //Lets check the R,G,B channel
                    string numberInTextureName = Regex.Match(ui2Dsprite.sprite2D.texture.name, @"\d+").Value;
                    int numberInt = Int32.Parse(numberInTextureName);
                    int mode = numberInt % 3;
                    //Check if it is the interface atlas
                    if (ui2Dsprite.sprite2D.texture.name.StartsWith("ui"))
                    {
                        mode = 0;
                    }

                    if (mode == 0)
                    {
                        newMaterial.EnableKeyword("ALPHA_SPRITE_COMBINE_R");
                    }
                    else if (mode == 1)
                    {
                        newMaterial.EnableKeyword("ALPHA_SPRITE_COMBINE_G");
                    }
                    else if (mode == 2)
                    {
                        newMaterial.EnableKeyword("ALPHA_SPRITE_COMBINE_B");
                    }

                    mAlphaMaterialCache.Add(materialName, newMaterial);

                    if (grayscale)
                    {
                        newMaterial.EnableKeyword("GRAYSCALE");
                    }

                    return newMaterial;
                }

                Material material = mAlphaMaterialCache[materialName];
                if (material && grayscale)
                {
                    material.EnableKeyword("GRAYSCALE");
                }

                return material;
            }

            return null;
        }

        public void SetupCombineMaterials(UI2DSprite sprite)
        {
            if (sprite.sprite2D != null && sprite.sprite2D.texture.format == TextureFormat.ETC_RGB4)
            {
                sprite.material = GetCombineMaterial(sprite);
            }
        }
    }
}
