/*
 * Sets the alpha of every active child sprite to Progress, fading from transparent at the start to
 * opaque at the end.
 */
using UnityEngine;

public class AnimateFadeIn : AnimateBase
{
	public override void Apply()
	{
		SetAlpha (Progress);
	}

	private void SetAlpha(float alpha)
	{
		alpha = Mathf.Clamp(alpha, 0f, 1f);
		
		foreach (SpriteRenderer renderer in gameObject.GetComponentsInChildren<SpriteRenderer>(false))
		{
			Color c = renderer.color;
			c.a = alpha;
			renderer.color = c;
		}
	}
}
