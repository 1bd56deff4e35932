/*
 * Raises a sprite's tint alpha by a fixed step each frame, then lowers it while moving the object
 * up by FLOAT_SPEED each frame, and deactivates the object once alpha reaches zero. Initialize
 * must run before updates to pick the step, and Start takes the starting colour from SpriteState.
 */
using UnityEngine;
using TorviVia;

/// <summary>
/// Fades a ghost sprite in, then fades it out while it floats upward.
/// </summary>
public class GhostVFX : MonoBehaviour {
	public static float FADEIN_START_ALPHA = 0.8f;
	public static float FADE_SPEED_NONHUMAN = 0.01f;
	public static float FADE_SPEED_HUMAN = 0.03f;
	public static float FLOAT_SPEED = 0.03f;
	public SpriteState SpriteState;
	
	private Color mColor;
	private float mFadeSpeed;
	private bool mIsFadingIn = true;
	
	
	void Start() {
		this.mColor = this.SpriteState.GetColor();
	}
	
	public void Initialize( float gridFacingDirection, bool isHuman ) {
		// Adding TWO_PI before the modulo keeps a negative sum inside 0 to TWO_PI; orientations in
		// the tested ranges are mirrored with a negative x scale.
		float orientation = ( gridFacingDirection + World.GridToWorldRotation + EternalMath.TWO_PI ) % EternalMath.TWO_PI;
		if ( orientation < 1.5707964f || orientation > 4.712389f ) {
			this.gameObject.transform.localScale = new Vector3( -1.0f, 1.0f, 1.0f );
		}
		this.mFadeSpeed = (isHuman) ? FADE_SPEED_HUMAN : FADE_SPEED_NONHUMAN;
	}
	
	
	public void Update() {
		if ( this.mIsFadingIn ) {
			if ( this.mColor.a >= 1.0f ) {
				this.mIsFadingIn = false;
			}
			else {
				this.mColor.a += this.mFadeSpeed;
				this.SpriteState.SetTint(TorviVia.SpriteLayer.All, this.mColor );
			}
		}
		else {
			// fading out and floating up
			if ( this.mColor.a <= 0.0f ) {
				this.gameObject.SetActive( false );
			} else {
				this.mColor.a -= this.mFadeSpeed;
				this.SpriteState.SetTint(TorviVia.SpriteLayer.All, mColor );
			}
			this.gameObject.transform.localPosition = new Vector3(
				this.gameObject.transform.localPosition.x,
				this.gameObject.transform.localPosition.y + FLOAT_SPEED,
				this.gameObject.transform.localPosition.z
			);
		}
	}
}
