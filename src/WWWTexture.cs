/*
 * Downloads an image from URL and turns it into a Texture2D and a full-size Sprite. Start runs
 * Load as a coroutine and Reload starts another; the WWW field marks the newest request, so an
 * older download that finishes later is discarded. Textures and sprites made here are destroyed on
 * reload and in OnDestroy.
 */
using UnityEngine;
using System.Collections;

public class WWWTexture : MonoBehaviour
{
    public bool ReadyForReuse;
    public string URL;
    public Texture2D Texture;
    public Sprite Sprite;
    public WWW WWW;

	// Use this for initialization
	public IEnumerator Start ()
    {
        return Load();
    }

    public IEnumerator Load()
    {
        // Previous results are freed before downloading, so Texture and Sprite stay null while a
        // load is pending.
        if (Texture != null)
        {
            Destroy(Texture);
        }
        Texture = null;
        if (Sprite != null)
        {
            Destroy(Sprite);
        }
        Sprite = null;

        WWW www = new WWW(URL);
        WWW = www;
        yield return www;

        // A newer Load has replaced this request; drop this result and let the newer one finish.
        if (WWW != www)
        {
            www.Dispose();
            yield break;
        }

        ReadyForReuse = false;
        // LoadImageIntoTexture resizes this 4x4 texture to the downloaded image's dimensions.
        Texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
        WWW.LoadImageIntoTexture(Texture);        
        if (Texture != null)
        {
            // The sprite covers the whole texture, pivots at its centre and uses 100 pixels per
            // unit.
            Sprite = Sprite.Create(Texture, 
            new Rect(0, 0, Texture.width, Texture.height), 
            new Vector2(0.5f, 0.5f), 100.0f);
        }
        WWW.Dispose();
        WWW = null;
    }

    public void Reload()
    {
        StartCoroutine(Load());
    }

    void OnDestroy()
    {
        // Textures and sprites created at runtime are not freed along with the component, so they
        // are destroyed here.
        if (Texture != null)
        {
            Destroy(Texture);
        }
        if (Sprite != null)
        {
            Destroy(Sprite);
        }
    }
}
