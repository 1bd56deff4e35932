/*
 * Swaps a sprite's material to a shared grayscale material and back, remembering the material it
 * replaced. The grayscale material is fetched from the UIContentManager object on first use, and
 * its GRAYSCALE keyword is enabled each time it is applied.
 */
using UnityEngine;
namespace TorviVia
{
	public class UiSpriteGrayscaleSwitcher : MonoBehaviour
	{
		public UI2DSprite Sprite;

		private Material mGrayscaleMaterial;
		private Material mPreviousMaterial;
		private bool mIsGrayscale;

		/// <summary>
		/// Clears the remembered state without touching the sprite's current material.
		/// </summary>
		public void Reset()
		{
			mIsGrayscale = false;
			mPreviousMaterial = null;
		}

		public void SetGrayscale(bool flag)
		{
			// Repeated calls with the current state do nothing, so mPreviousMaterial is never
			// overwritten with the grayscale material itself.
			if(flag != mIsGrayscale)
			{
				if(flag)
				{
					if(mGrayscaleMaterial == null)
					{
						mGrayscaleMaterial = GameObject.Find("UIContentManager").GetComponent<UiContentManager>().GetUiGrayscaleMaterial();
					}
					mPreviousMaterial = Sprite.material;
					mGrayscaleMaterial.EnableKeyword("GRAYSCALE");
					Sprite.material = mGrayscaleMaterial;
				}
				else
				{
					Sprite.material = mPreviousMaterial;
				}
				
				mIsGrayscale = flag;
			}
		}
	}
}
