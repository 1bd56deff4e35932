/*
 * Exposes the inspector-assigned sprite array as a list copied on first access; Add appends to
 * that list and leaves SpriteArray unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteList : MonoBehaviour
{
    public Sprite[] SpriteArray;
    List<Sprite> mSpriteList;

    public List<Sprite> Sprites
    {
        get
        {
            if (mSpriteList == null)
            {
                mSpriteList = new List<Sprite>(SpriteArray);
            }

            return mSpriteList;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    public void Add(Sprite sprite)
    {
        Sprites.Add(sprite);
    }
}
