using UnityEngine;
using TorviVia;

/// <summary>
/// Handles the runtime fade-out of a single sprite.
/// Attach to the GameObject of the sprite you want to fade out.
/// </summary>
public class SpriteFader : MonoBehaviour
{
	public SpriteState SpriteState;
	public bool AutoStart;
	public float FADE_DURATION = 1.0f;
	
	private Color mColor;
	private bool mIsAnimating;
	
	
	void Start()
	{
		// The starting colour is read once here; tint changes made later by others are overwritten
		// while fading.
		this.mColor = this.SpriteState.GetColor();
		this.mIsAnimating = this.AutoStart;
	}
	
	
	public void FadeOut()
	{
		this.mIsAnimating = true;
	}
	
	
	public void Update()
	{
		if ( this.mIsAnimating )
		{
			if ( this.mColor.a <= 0.0f )
			{
				this.gameObject.SetActive( false );
			}
			else
			{
				// FADE_DURATION multiplies the step here, so it acts as a rate: 1.0 fades out in
				// about one second and 2.0 in about half a second.
				this.mColor.a -= this.FADE_DURATION * World.DeltaTime;
				this.SpriteState.SetTint( TorviVia.SpriteLayer.All, this.mColor );
			}
		}
	}
	
	
	public bool IsAnimating
	{
		get { return this.mIsAnimating; }
	}
}
