/*
 * On each LateUpdate, passes the assigned SpriteState to SpriteManager.SetupCombineMaterials.
 */
using UnityEngine;

public class SpriteCombineLateUpdate : MonoBehaviour
{
	public SpriteState Sprite;
	private void LateUpdate()
	{
		SpriteManager.Instance.SetupCombineMaterials(Sprite);
	}
}
