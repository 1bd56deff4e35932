/*
 * Scales the object evenly in X and Y between MinScale and MaxScale with a cosine ease, keeping Z
 * at 1; with the defaults, Progress 0.5 gives 1.5.
 */
using UnityEngine;

public class AnimatePulsing : AnimateBase 
{	
	public float MinScale = 1f;
	public float MaxScale = 2f;
	
	public override void Apply ()
	{
		float dilation = (-Mathf.Cos(Mathf.PI * Progress) + 1) / 2;
		float scale = MinScale + (MaxScale - MinScale) * dilation;
		gameObject.transform.localScale = new Vector3(scale, scale, 1);
	}
}
