using UnityEngine;
using System.Collections.Generic;

public class SpriteAnimNightSwap : MonoBehaviour
{
	SpriteRenderer mSprite;
	Dictionary<Sprite, Sprite> mSpriteSwapMap;
	public void Start ()
	{
		mSpriteSwapMap = new Dictionary<Sprite, Sprite>();
		mSprite = GetComponent<SpriteRenderer>();
	}

	public void LateUpdate()
	{
		if(mSprite && SpriteManager.Instance.IsComplete() && SpriteManager.Instance.IsNightManager)
		{
			//make sure we don't keep setting the sprite over and over again every frame
			//we really only need to toggle when it becomes night	
			if(mSpriteSwapMap.ContainsKey(mSprite.sprite))
			{
				mSprite.sprite = mSpriteSwapMap[mSprite.sprite] ;
			}
			else
			{
				string spriteName = mSprite.sprite.name;
				if(SpriteManager.Instance.IsNightManager)
				{
					// Inserts before the last underscore, e.g. "hut_01" becomes "hut_night_01".
					spriteName = spriteName.Insert(spriteName.LastIndexOf('_'),"_night");
				}
				
				// The sprite fetched here is cached even if the lookup finds nothing for that
				// name.
				mSpriteSwapMap[mSprite.sprite] = SpriteManager.Instance.GetSprite(spriteName);
				mSprite.sprite = mSpriteSwapMap [mSprite.sprite];
		   }

		   SpriteManager.Instance.SetupCombineMaterials(mSprite); 			
		}
	}
}
