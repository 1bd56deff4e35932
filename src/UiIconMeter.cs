/*
 * Draws a row of copies of one icon, as many as the last count given. The pooled list starts with
 * the IconSprite object itself and grows by cloning it. It never shrinks: extra entries are only
 * deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class UiIconMeter : MonoBehaviour
{
	#region Members
	
	public string AssetName;
    public GameObject IconSprite;
    public int IconWidth;
    public int IconHeight;
    public int IconGap;		// A gap bewtween each one of the icons in pixel width
	public bool RightToLeft;
    private int mCurrentNumIcons;
    private List<GameObject> mSpriteList;


    #endregion

    #region Methods

    /// <summary>
    /// Lazy set-up so that either setter can be called first; the template object becomes pool
    /// entry 0.
    /// </summary>
    private void Initialize()
    {
        if (mSpriteList == null)
        {
            mSpriteList = new List<GameObject>();
            mSpriteList.Add(IconSprite);
        }
    }

    public void SetIcon(string assetName)
    {
        Initialize();
        AssetName = assetName;
        RefreshIcons();
    }

    public void SetCurrentIcons(int numIcons)
    {
        Initialize();
        mCurrentNumIcons = numIcons;
        RefreshIcons();
    }

    private void RefreshIcons()
    {
        foreach (GameObject go in mSpriteList)
        {
            go.SetActive(false);
        }

		// RightToLeft set gives a positive step, so icons go towards +x; otherwise towards -x.
		// Example: width 32 and gap 4 place icon i at 36 * i or -36 * i.
		int multiplier = RightToLeft ? 1 : -1;
		float pixelOffset = multiplier * (IconWidth + IconGap);
        // Counted before the loop; the list gains one entry per missing icon, so a clone is always
        // made when i reaches the pooled count.
        int cachedCount = mSpriteList.Count;
        for (int i = 0; i < mCurrentNumIcons; ++i)
        {
            UI2DSprite sprite;
            if (i < cachedCount)
            {
                sprite = mSpriteList[i].GetComponent<UI2DSprite>();
            }
            else
            {
                GameObject newGO = (GameObject) Instantiate(IconSprite, new Vector3(0,0,0), Quaternion.identity);
                mSpriteList.Add(newGO);

                // Parenting with unit scale makes the localPosition offsets below apply in this
                // meter's space.
                newGO.transform.parent = gameObject.transform;
                newGO.transform.localScale = new Vector3(1, 1, 1);
                sprite = newGO.GetComponent<UI2DSprite>();
            }
            
            // Every visible icon gets its sprite reassigned, so SetIcon changes the whole row.
            sprite.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(AssetName);
			sprite.gameObject.transform.localPosition = new Vector3(pixelOffset * i, 0, 0);
            sprite.width = IconWidth;
            sprite.height = IconHeight;
          

            sprite.gameObject.SetActive(true);
        }
    }

	#endregion
}
