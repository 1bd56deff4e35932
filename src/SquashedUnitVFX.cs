/*
 * Switches the sprite to the flattenedCharacter asset and rotates the object 45 degrees about x
 * and, about z, to the killer's facing converted to degrees minus 90.
 */
using UnityEngine;
using TorviVia;

public class SquashedUnitVFX : MonoBehaviour
{
	private static float X_ROTATION_DEGREES = 45.0f;
	private static string FLATTENED_SPRITE_PREFIX = "flattenedCharacter";
	public SpriteState SpriteState;
	
	
	public void Initialize( string spritePrefix, float flattenedUnitGridFacingDirection, float killerGridFacingDirection ) {
		float orientation = ( killerGridFacingDirection + World.GridToWorldRotation + EternalMath.TWO_PI ) % EternalMath.TWO_PI;
		this.SpriteState.SetAsset(FLATTENED_SPRITE_PREFIX, 0, false );
		float rotation = ( ( orientation * 180 ) / Mathf.PI ) - 90.0f;
		this.gameObject.transform.eulerAngles = new Vector3( X_ROTATION_DEGREES, 0.0f, rotation );
	}
}
