/*
 * Fades a SpriteRenderer's alpha out or in at 1/FADE_DURATION per second after an optional delay,
 * then stops; a finished fade-out also deactivates the object. Activation copies the renderer's
 * colour and, with AutoStart, begins the configured direction, while FadeOut and FadeIn restart a
 * fade from code.
 */
using UnityEngine;
using TorviVia;

/// <summary>
/// Handles the runtime fade-out of a single sprite.
/// Attach to the GameObject of the sprite you want to fade out.
/// </summary>
public class SpriteRendererFader : ActivatedBehavior
{
	public SpriteRenderer SpriteRenderer;
	public bool AutoStart;
	public float FADE_DURATION = 1.0f;
	public float Delay;
	public bool DirectionOut = true;
	
	private Color mColor;
	private bool mIsAnimating;
	private float mDelayTimer;
	
	
	protected override void OnActivated()
	{
		this.mColor = this.SpriteRenderer.color;
		this.mIsAnimating = this.AutoStart;
		// The delay counts down by World.DeltaTime before alpha starts to change.
		this.mDelayTimer = this.Delay;
		
		if ( this.AutoStart && !this.DirectionOut )
		{
			this.mColor.a = 0.0f;
			this.SpriteRenderer.color = this.mColor;
		}
	}
	
	
	protected override void OnDeactivated()
	{
	}
	
	
	public void FadeOut( float delay = 0.0f, bool initializeToOpaque = false )
	{
		this.mIsAnimating = true;
		this.Delay = delay;
		this.mDelayTimer = delay;
		this.DirectionOut = true;
		
		// Without initializeToOpaque, the fade continues from the current alpha.
		if ( initializeToOpaque )
		{
			this.mColor.a = 1.0f;
			this.SpriteRenderer.color = this.mColor;
		}
	}
	
	
	public void FadeIn( float delay = 0.0f, bool initializeToTransparent = false )
	{
		this.mIsAnimating = true;
		this.Delay = delay;
		this.mDelayTimer = delay;
		this.DirectionOut = false;
		
		if ( initializeToTransparent )
		{
			this.mColor.a = 0.0f;
			this.SpriteRenderer.color = this.mColor;
		}
	}
	
	
	public void Update()
	{
		if ( this.mIsAnimating )
		{
			if ( this.mDelayTimer > 0.0f )
			{
				this.mDelayTimer -= World.DeltaTime;
			}
			else if ( this.DirectionOut == true )
			{
				if ( this.mColor.a <= 0.0f )
				{
					this.mIsAnimating = false;
					this.gameObject.SetActive( false );
				}
				else
				{
					// With FADE_DURATION 2 and a 0.05 second frame, alpha drops 0.025 per frame,
					// so a fade from opaque takes 2 seconds.
					this.mColor.a -= World.DeltaTime / this.FADE_DURATION;
					this.SpriteRenderer.color = this.mColor;
				}
			}
			else
			{
				// A finished fade-in stops but leaves the object active; the last step can leave
				// alpha slightly above 1.
				if ( this.mColor.a >= 1.0f )
				{
					this.mIsAnimating = false;
				}
				else
				{
					this.mColor.a += World.DeltaTime / this.FADE_DURATION;
					this.SpriteRenderer.color = this.mColor;
				}
			}
		}
	}
	
	
	public bool IsAnimating
	{
		get { return this.mIsAnimating; }
	}
}
