/*
 * Interpolates localScale linearly from ScaleFrom to ScaleTo by Progress.
 */
using UnityEngine;

public class AnimateScale : AnimateBase
{
	public Vector3 ScaleFrom;
	public Vector3 ScaleTo;
	private Vector3 mScaleDelta;

	public override void ResetAnimation ()
	{
		base.ResetAnimation ();
		// The delta is recomputed only on reset, so a ScaleTo change made mid-run takes effect
		// from the next reset.
		mScaleDelta = ScaleTo - ScaleFrom;
	}

	public override void Apply()
	{
		SetScale (Progress);
	}

	private void SetScale(float progress)
	{
		gameObject.transform.localScale = ScaleFrom + mScaleDelta * progress;
	}
}
