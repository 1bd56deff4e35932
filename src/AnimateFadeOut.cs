/*
 * Sets the alpha of every active child sprite to 1 minus Progress, fading from opaque at the start
 * to fully transparent at the end.
 */
using UnityEngine;

public class AnimateFadeOut : AnimateBase 
{
	public override void Apply()
	{		
		SetAlpha (Progress);
	}

	private void SetAlpha(float alpha)
	{
		alpha = Mathf.Clamp (1 - alpha, 0f, 1f);
		
		foreach (SpriteRenderer renderer in gameObject.GetComponentsInChildren<SpriteRenderer>(false))
		{
			Color c = renderer.color;
			c.a = alpha;
			renderer.color = c;
		}
	}
}
