/*
 * Jitters the object's local X and Y around the position it had when playback started, shrinking
 * the random offset as Progress grows, and moves the object back there on stop.
 */
using UnityEngine;

public class AnimateShake2D : AnimateBase
{
	private Vector3 mStartPosition = Vector3.zero;
	public float Intensity = 1;

	public override void Apply()
	{
		// Falloff 1 - p²: full Intensity at the start, 0.75 at halfway and none at the end.
		float offset = (1 - Progress * Progress);
		Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * Intensity * offset;

		gameObject.transform.localPosition = new Vector3(mStartPosition.x + randomOffset.x, mStartPosition.y + randomOffset.y, mStartPosition.z);
	}

	private void ResetPosition()
	{
		gameObject.transform.localPosition = mStartPosition;
	}

	public override void StartAnimation ()
	{
		mStartPosition = gameObject.transform.localPosition;
		base.StartAnimation ();
	}

	public override void StopAnimation ()
	{
		base.StopAnimation ();
		ResetPosition();
	}
}
