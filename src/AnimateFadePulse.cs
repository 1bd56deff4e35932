/*
 * Eases the alpha of every active child sprite between FromAlpha and ToAlpha along a half cosine
 * curve.
 */
using UnityEngine;

public class AnimateFadePulse : AnimateBase 
{
	public float FromAlpha = 1.0f;
	public float ToAlpha = 0.8f;

	public override void Apply()
	{
		// Cosine ease from 0 to 1: Progress 0.5 gives 0.5, so the default values give alpha 1 +
		// (0.8 - 1) * 0.5 = 0.9.
		float dilation = (-Mathf.Cos(Mathf.PI * Progress) + 1) / 2;
		float alpha = FromAlpha + (ToAlpha - FromAlpha) * dilation;

		SetAlpha (alpha);
	}
	
	private void SetAlpha(float alpha)
	{
		alpha = Mathf.Clamp (alpha, 0f, 1f);
		
		foreach (SpriteRenderer renderer in gameObject.GetComponentsInChildren<SpriteRenderer>(false))
		{
			Color c = renderer.color;
			c.a = alpha;
			renderer.color = c;
		}
	}
}
