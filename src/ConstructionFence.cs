/*
 * Draws a four-sided fence around an x-by-y grid area. Setup activates the object, sizes each
 * side's sprite and stores the dimensions, and SetPosition then places the fence and offsets and
 * layers the sides, so Setup must run first.
 */
using UnityEngine;

public class ConstructionFence : MonoBehaviour{

	public SpriteState NorthFence;
	public SpriteState SouthFence;
	public SpriteState EastFence;
	public SpriteState WestFence;

	private int mX;
	private int mY;

	private Vector2 mRenderOffset = Vector2.zero;
	
	public void Setup(int x, int y)
	{
		gameObject.SetActive(true);
		
		NorthFence.SetAsset("constructionfencex", x, false);
		SouthFence.SetAsset("constructionfencex", x, false);
		EastFence.SetAsset("constructionfencey", y, false);
		WestFence.SetAsset("constructionfencey", y, false);
		
		mX = x;
		mY = y;
	}
	
	public void SetPosition(Vector2 pos, float depth)
	{
		gameObject.transform.position = World.Instance.GridToWorldPosition(pos + mRenderOffset);
		
		// South and west sides stay at the local origin and only north and east move to the far
		// edges, e.g. a 3x2 fence puts North at grid offset (0,2) and East at (3,0).
		NorthFence.transform.localPosition = World.Instance.GridToWorldOffset(0, mY);	// on Y since sprite is a X sprite rotated 90 degrees
		EastFence.transform.localPosition = World.Instance.GridToWorldOffset(mX, 0);	// on X since sprite is a Y sprite rotated 90 degrees
		
		int maxDimension = Mathf.Max(mX, mY);
		
		// South and west get a depth 0.01 below the given depth and north and east 0.01 above it,
		// so the two pairs sort on opposite sides of anything drawn at that depth.
		SouthFence.SetDepth(depth -.01f);
		WestFence.SetDepth(depth -.01f);
		
		EastFence.SetDepth(depth +.01f);
		NorthFence.SetDepth(depth +.01f);
	}
	
	public void SetRenderOffset(Vector2 renderOffset)
	{
		// Only SetPosition reads this value, so a new offset shows after the next SetPosition
		// call.
		mRenderOffset = renderOffset;
	}
}
