/*
 * On each LateUpdate, passes the SpriteRenderer cached in Start to
 * SpriteManager.SetupCombineMaterials.
 */
using UnityEngine;

public class SpriteAnimLateUpdate : MonoBehaviour
{
	SpriteRenderer mSpriteRenderer;
	// Use this for initialization
	void Start ()
	{
		mSpriteRenderer = GetComponent<SpriteRenderer>();
	}
	
    void LateUpdate()
    {
		SpriteManager.Instance.SetupCombineMaterials(mSpriteRenderer);
	}
}
