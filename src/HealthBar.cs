/*
 * Drives a sprite health bar built on ProgressBar that appears when health changes, stays opaque
 * for two seconds and then fades out over half a second. Setting Health starts the cycle, and
 * UpdateExternal, called once per tick, advances both the bar value and the fade through the
 * Visible, Fading and Invisible states.
 */
using UnityEngine;
using System;

public class HealthBar : ProgressBar
{
	private enum FadeState
	{
		Visible,
		Fading,
		Invisible
	}
	
	private const int FADE_DELAY_IN_MILLISECONDS = 2000;
	private const int FADE_DURATION_IN_MILLISECONDS = 500;
	private SpriteRenderer mRenderer;
	/// <summary>
	/// Starts Invisible, so the sprite stays hidden until the first real change in health.
	/// </summary>
	private FadeState mFadeState = FadeState.Invisible;
	private DateTime mFadeStartTime = new DateTime(0);
	private DateTime mLastUpdateTime = new DateTime(0);
	
	public HealthBar ()
	{
		this.Speed = 1.0f;
	}
	
	protected override void Start ()
	{
		base.Start ();
		this.mRenderer = base.gameObject.GetComponent<SpriteRenderer>();
	}
	
	public float Health
	{
		get { return this.Value; }
		set
		{
			// Setting the same health again does not restart the two-second visible period.
			if (value != this.Value)
			{
				this.Value = value;
				this.mLastUpdateTime = ServerClock.Now;
				this.mFadeState = FadeState.Visible;
			}
		}
	}
	
	public float MaxHealth
	{
		get { return this.MaxValue; }
		set { this.MaxValue = value; }
	}
	
	public override void UpdateExternal ()
	{	
		// The base bar is only advanced while its displayed value is more than 0.001 away from the
		// target.
		if (Mathf.Abs (this.CurrentValue - this.Value) > 0.001f)
		{
			base.UpdateExternal ();
		}
			
		if (this.mRenderer != null)
		{
			// The elapsed-time checks compare ServerClock.Now against timestamps taken with
			// ServerClock.Now.
			DateTime serverTime = ServerClock.Now;
			
			if (this.mFadeState == FadeState.Visible)
			{
				this.mRenderer.enabled = true;
				Color color = this.mRenderer.color;
				color.a = 1.0f;
				this.mRenderer.color = color;
				
				TimeSpan elapsedTime = (serverTime.Subtract (this.mLastUpdateTime));
				
				// The fade starts once 2000 ms have passed since the last health change.
				if (elapsedTime.TotalMilliseconds >= FADE_DELAY_IN_MILLISECONDS)
				{
					this.mFadeStartTime = serverTime;
					this.mFadeState = FadeState.Fading;
				}
			}
			else if (this.mFadeState == FadeState.Fading)
			{
				this.mRenderer.enabled = true;
				
				TimeSpan elapsedTime = (serverTime.Subtract (this.mFadeStartTime));
				
				if (elapsedTime.TotalMilliseconds >= FADE_DURATION_IN_MILLISECONDS)
				{
					this.mFadeState = FadeState.Invisible;
				}
				else
				{
					// Linear fade: 250 ms into the 500 ms fade gives fadePercent 0.5 and alpha
					// 0.5.
					float fadePercent = (float)elapsedTime.TotalMilliseconds / FADE_DURATION_IN_MILLISECONDS;
					Color color = this.mRenderer.color;
					color.a = 1.0f - fadePercent;
					this.mRenderer.color = color;
				}
			}
			else if (this.mFadeState == FadeState.Invisible)
			{
				this.mRenderer.enabled = false;
			}
		}
	}
}
