/*
 * Shows a countdown bar with a time label, a meter and an optional icon, anchored to an entity.
 * Initialize places the bar at the entity's position, lays out the label and meter relative to the
 * entity's float-text height, and starts the meter full. The fill is then driven in one of two
 * ways: either Update counts frame time toward a fixed duration, or the caller pushes values
 * through UpdateDisplay. Reset hides the bar, drops the entity and stops the auto countdown.
 */
using UnityEngine;

public class UiTimerBar : MonoBehaviour 
{
	public UiMeter Meter;
	public UILabel TimeLabel;
	public UIWidget MeterWidget;
	public UI2DSprite Icon;
	
	private EntityBase mEntity;
	private bool mShouldReverseFill;
	private bool mShouldAutoUpdateDisplay;
	private float mMeterFillOffset;
	private float mTimer;
	private float mAutoUpdateDuration;
	
	public void Initialize( EntityBase entity, string meterAssetPrefix, string meterBgAssetId, bool shouldReverseFill,
				 bool shouldAutoUpdateDisplay = false, float autoUpdateDuration = 0.0f, float xPosOffset = 0.0f, float yPosOffset = 0.0f,
				bool shouldShowIcon = false, string iconAssetId = null )
	{		
		// With a null or destroyed entity nothing is set up, so the fields keep whatever values
		// they held before.
		if ( entity )
		{
			mEntity = entity;
			mShouldReverseFill = shouldReverseFill;
			
			transform.position = new Vector3( mEntity.transform.position.x, mEntity.transform.position.y, mEntity.transform.position.z );
			
			TimeLabel.transform.localPosition = new Vector3( xPosOffset, mEntity.EntityDefinition.FloatTextHeight + 100f + yPosOffset );
			
			// Shifting left by half the background width centres the meter on xPosOffset; a
			// background width of 200 gives x = -100 + xPosOffset.
			Meter.transform.localPosition = new Vector3( ( -1 * Meter.BackgroundWidth / 2 ) + xPosOffset, mEntity.EntityDefinition.FloatTextHeight + yPosOffset );
			Meter.transform.localScale = new Vector3( 1.0f, 1.0f );
			
			
			  
			Meter.Initialize();
			
			
			  Meter.SetPrimaryAsset( meterAssetPrefix );
			  Meter.SetBackgroundAsset( meterBgAssetId );
			  Meter.SetValue( 1.0f );
			Meter.HideSecondaryBar();
			 
			if ( shouldShowIcon )
            {
				Icon.gameObject.SetActive( true );
				Icon.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite( iconAssetId );
				// This offset is passed to every SetValueWithOffset call in UpdateDisplay.
				mMeterFillOffset = 0.04f;
			}
			else
			{
				Icon.gameObject.SetActive( false );
				mMeterFillOffset = 0.0f;
			}
			
			mShouldAutoUpdateDisplay = shouldAutoUpdateDisplay;
			mTimer = 0.0f;
			mAutoUpdateDuration = autoUpdateDuration;
		}
	}
	
	public void Reset()
	{
		Hide();
		mEntity = null;
		mShouldAutoUpdateDisplay = false;
	}
	
	public void Show()
	{
		if ( false == gameObject.activeSelf )
		{
			gameObject.SetActive( true );
		}
	}
	
	public void Hide()
	{
		if ( gameObject.activeSelf )
		{
			gameObject.SetActive( false );
		}
	}

	// Update is called once per frame
	public void Update () 
	{
		if ( mShouldAutoUpdateDisplay )
		{
			mTimer += World.DeltaTime;
			// timeRemaining is not clamped, so with a duration of 10 it reads -2 after 12 seconds.
			float timeRemaining = mAutoUpdateDuration - mTimer;
			UpdateDisplay( LocalizationUtil.TimeToString( timeRemaining ), timeRemaining, mAutoUpdateDuration );
		}
	}
	
	public void UpdateExternal()
	{
		// Relies on mEntity, which only Initialize with a live entity sets and Reset clears.
		UpdatePosition (mEntity.transform.position.x, mEntity.transform.position.y);
	}

	public void UpdateDisplay( string timeRemainingDisplayText, int secondsRemaining, int secondsTotal )
	{
		UpdateDisplay( timeRemainingDisplayText, (float)secondsRemaining, (float)secondsTotal );
	}
	
	public void UpdateDisplay( string timeRemainingDisplayText, float secondsRemaining, float secondsTotal )
	{
		// A total of zero or less, including an auto countdown started with the default duration
		// of 0, hides the bar; only Show brings it back.
		if ( secondsTotal <= 0.0f)
		{
			Hide();
		}
		else
		{
			TimeLabel.text = timeRemainingDisplayText;
			
			if ( mShouldReverseFill )
			{
				// Reverse fill shows elapsed time, so with a total of 60 and 45 remaining the
				// meter is given 15 of 60.
				Meter.SetValueWithOffset(  secondsTotal - secondsRemaining, secondsTotal, mMeterFillOffset );
			}
			else
			{
				Meter.SetValueWithOffset( secondsRemaining, secondsTotal, mMeterFillOffset );
			}
		}
	}

	public void UpdatePosition( float x, float y )
	{
		// The z coordinate is set to 0 rather than kept.
		transform.position = new Vector3( x, y );
	}
	
}
