/*
 * Shows one icon in a bubble above a host entity and changes icons by fading out, swapping the
 * sprite and fading back in. Update runs a four-state machine over UiAnimationStateBasic, while
 * Show, Hide and AnimateSwitchIcon only set the state or the wanted icon, and Update carries out
 * the change over later frames. Initialize must come first: it parents the bubble to the host,
 * sets the icon and leaves the bubble hidden and transparent.
 */
using UnityEngine;
using TorviVia;

/// <summary>
/// Handles UI Icon state changes and animation.
/// </summary>
public class SpeechBubbleVFX : MonoBehaviour {
	public Sprite ExclamationSprite;
	public Sprite DonutSprite;
	public Sprite EggsSprite;
	public Sprite SteakSprite;
	public Sprite BurgerSprite;
	public Sprite IceCreamSprite;
	public Sprite CowSprite;
	public Sprite ArmedSprite;
	public SpriteRenderer BubbleSpriteRenderer;
	public GameObject BubbleContainer;
	
	private static float FADE_SPEED = 0.15f;
	/// <summary>
	/// Fade-in stops stepping once alpha reaches this ceiling and then snaps to 1, so it never
	/// overshoots: from 0, alpha goes 0.15, 0.30 up to 0.90 over six frames and becomes 1 on the
	/// seventh.
	/// </summary>
	private static float FADE_CEILING = 1.0f - FADE_SPEED;
	
	private Color mFadeColor;
	private EntityBase mHost;
	private UiAnimationStateBasic mAnimationState;
	private SpeechBubbleIconType mCurrentIconType;
	/// <summary>
	/// Icon wanted next; whenever it differs from mCurrentIconType, Update fades out the current
	/// icon and fades this one in.
	/// </summary>
	private SpeechBubbleIconType mNextIconType;
	private bool mShouldDestroyOnHideComplete;
	
	public enum SpeechBubbleIconType {EXCLAMATION, DONUT, STEAK, BURGER, EGGS, ICE_CREAM, COW, ARMED}
	
	
	void Start() {
		this.mFadeColor = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
    }
	
	public void Initialize( EntityBase host, SpeechBubbleIconType type ) {
		this.mHost = host;
		if (this.mHost is UnitBase) {
			UnitBase unit = (UnitBase)this.mHost;
			gameObject.transform.parent = unit.SpriteContainer.gameObject.transform;
		} else {
			gameObject.transform.parent = mHost.gameObject.transform;
		}
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;
		
		float y = mHost.EntityDefinition.FloatTextHeight * UiFloatingIconManager.PIXELS_TO_UNITS;
		this.BubbleContainer.transform.localPosition = new Vector3( 0, y, 0 );
		
		// The inverse of the host's sprite scale times 1.5: a host at scale 3 gives 0.5, and a
		// host at 0.5 gives 3.
		float invScale = 1.5f / this.mHost.EntityState.CurrentSpriteScale;
		this.BubbleSpriteRenderer.transform.localScale = new Vector3( invScale, invScale, 1.0f );
		
		this.SetIcon( type );
		// Setting next equal to current means Update starts no swap, so the bubble stays HIDDEN
		// until Show is called.
		this.mNextIconType = type;
		this.ResetColours();
		this.mAnimationState = UiAnimationStateBasic.HIDDEN;
	}
	
	
	public void Update() {
		// The host's sorting order is copied every frame, so the bubble follows any change to it.
		this.BubbleSpriteRenderer.sortingOrder = this.mHost.SpriteState.SpriteRenderer.sortingOrder;
		
		switch ( this.mAnimationState ) {
			case UiAnimationStateBasic.SHOWN:
				if ( this.mCurrentIconType != this.mNextIconType ) {
					this.mAnimationState = UiAnimationStateBasic.ANIMATING_OUT;
				}
				break;
			case UiAnimationStateBasic.ANIMATING_IN:
				if ( this.mFadeColor.a < FADE_CEILING ) {
					this.mFadeColor.a += FADE_SPEED;
				}
				else {
					this.mFadeColor.a = 1.0f;
					this.mAnimationState = UiAnimationStateBasic.SHOWN;
				}
				this.BubbleSpriteRenderer.color = this.mFadeColor;
				break;
			case UiAnimationStateBasic.ANIMATING_OUT:
	            // This mirrors fade-in: with one step or less left, alpha snaps to 0 instead of
	            // going negative.
	            if ( this.mFadeColor.a > FADE_SPEED )
	            {//  Animating
	                this.mFadeColor.a -= FADE_SPEED;
	            }//	END Animating
				else {//	Hidden
					this.mFadeColor.a = 0.0f;
					this.mAnimationState = UiAnimationStateBasic.HIDDEN;
	                // End of fade out
					if ( this.mShouldDestroyOnHideComplete ) {
						// A pending destroy wins over a pending icon change.
						Destroy( this.gameObject );
					}
					else if ( this.mCurrentIconType != this.mNextIconType ) {
						// A pending icon is set at zero alpha and fades straight back in; with
						// none pending, the bubble stays hidden.
						this.SetIcon( this.mNextIconType );
						this.mAnimationState = UiAnimationStateBasic.ANIMATING_IN;
					}
				}//	END hidden
	            this.BubbleSpriteRenderer.color = this.mFadeColor;
				break;
			case UiAnimationStateBasic.HIDDEN:
				// A hidden bubble fades in when the wanted icon changes, so AnimateSwitchIcon also
				// shows a hidden bubble.
				if ( this.mCurrentIconType != this.mNextIconType ) {
					this.SetIcon( this.mNextIconType );
					this.mAnimationState = UiAnimationStateBasic.ANIMATING_IN;
				}
				break;
		}
	}
	
	
	public void Show() {
		// Showing during a fade-out reverses it from the current alpha instead of restarting from
		// zero.
		if ( this.mAnimationState == UiAnimationStateBasic.HIDDEN || this.mAnimationState == UiAnimationStateBasic.ANIMATING_OUT ) {
			this.mAnimationState = UiAnimationStateBasic.ANIMATING_IN;
		}
	}
	
	
	public void Hide() {
		if ( this.mAnimationState == UiAnimationStateBasic.SHOWN || this.mAnimationState == UiAnimationStateBasic.ANIMATING_IN ) {
			this.mAnimationState = UiAnimationStateBasic.ANIMATING_OUT;
		}
	}
	
	/// <summary>
	/// Destruction happens only at the end of a fade-out, so a bubble already HIDDEN, where Hide
	/// changes nothing, is not destroyed by this call.
	/// </summary>
	public void HideThenDestroy() {
		this.mShouldDestroyOnHideComplete = true;
		this.Hide();
	}
	
	
	public void SetIcon( SpeechBubbleIconType type ) {
		switch ( type ) {
			case SpeechBubbleIconType.EXCLAMATION:
				this.BubbleSpriteRenderer.sprite = this.ExclamationSprite;
				break;
			case SpeechBubbleIconType.DONUT:
				this.BubbleSpriteRenderer.sprite = this.DonutSprite;
				break;
			case SpeechBubbleIconType.BURGER:
				this.BubbleSpriteRenderer.sprite = this.BurgerSprite;
				break;
			case SpeechBubbleIconType.STEAK:
				this.BubbleSpriteRenderer.sprite = this.SteakSprite;
				break;
			case SpeechBubbleIconType.EGGS:
				this.BubbleSpriteRenderer.sprite = this.EggsSprite;
				break;
			case SpeechBubbleIconType.ICE_CREAM:
				this.BubbleSpriteRenderer.sprite = this.IceCreamSprite;
				break;
			case SpeechBubbleIconType.COW:
				this.BubbleSpriteRenderer.sprite = this.CowSprite;
				break;
			case SpeechBubbleIconType.ARMED:
				this.BubbleSpriteRenderer.sprite = this.ArmedSprite;
				break;
		}
		// Because this records the current icon at once, a direct call swaps the sprite without
		// fading.
		this.mCurrentIconType = type;
		
		SpriteManager.Instance.SetupCombineMaterials(this.BubbleSpriteRenderer, null);
	}
	
	
	public void AnimateSwitchIcon(SpeechBubbleIconType type ) {
		this.mNextIconType = type;
	}
	
	private void ResetColours() {
		this.mFadeColor.a = 0;
		this.mFadeColor.r = 1.0f;
		this.mFadeColor.g = 1.0f;
		this.mFadeColor.b = 1.0f;
		
		this.BubbleSpriteRenderer.color = this.mFadeColor;
	}
}
