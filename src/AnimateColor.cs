/*
 * Blends the RGB of the active child SpriteRenderers from the colours they had at Start toward
 * TargetColor by Progress, leaving alpha untouched, and puts the saved colours back when playback
 * stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimateColor : AnimateBase
{
	public Color TargetColor;
	private Dictionary<SpriteRenderer, Color> mOriginalColors;

	protected override void Start()
	{
		mOriginalColors = new Dictionary<SpriteRenderer, Color>();
		
		// Only renderers active at Start are recorded; renderers added or activated later fail the
		// ContainsKey checks in both helpers and are left alone.
		foreach (SpriteRenderer renderer in gameObject.GetComponentsInChildren<SpriteRenderer>(false))
		{
			mOriginalColors.Add(renderer, renderer.color);
		}

		base.Start();
	}	

	public override void StopAnimation ()
	{
		ResetColors();
		base.StopAnimation ();
	}
	
	public override void Apply()
	{
		SetColor (Progress);
	}

	private void ResetColors()
	{
		foreach (SpriteRenderer renderer in gameObject.GetComponentsInChildren<SpriteRenderer>(false))
		{
			if (mOriginalColors.ContainsKey(renderer))
			{
				renderer.color = mOriginalColors[renderer];
			}
		}
	}

	private void SetColor(float progress)
	{
		foreach (SpriteRenderer renderer in gameObject.GetComponentsInChildren<SpriteRenderer>(false))
		{
			if (mOriginalColors.ContainsKey(renderer))
			{
				Color c = mOriginalColors[renderer];
				Color current = renderer.color;
				// Linear blend per channel: original red 0.2, target 1 and progress 0.5 give 0.2 +
				// 0.8 * 0.5 = 0.6.
				current.r = c.r + (TargetColor.r - c.r) * progress;
				current.g = c.g + (TargetColor.g - c.g) * progress;
				current.b = c.b + (TargetColor.b - c.b) * progress;
				renderer.color = current;
			}
		}
	}

}
