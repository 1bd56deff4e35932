/*
 * Updates a HUD countdown to the next day/night change every frame. It formats the remaining time
 * into a label and, in the final minute, tints it and enables a pulsing scale tween. It draws the
 * day and night icons with the current phase's icon in front, filled in proportion to the minutes
 * left of a cycle whose length comes from a tuning variable. While the time of day and the sprite
 * manager's night mode disagree, it shows a pending message instead and leaves the icons as they
 * were.
 */
using System;
using UnityEngine;

public class UiSunDownCounter : MonoBehaviour
{
	public UILabel CountdownLabel;
	public UILabel SundownLabel;
	public UI2DSprite DayIcon;
	public UI2DSprite NightIcon;
	public TweenScale CountdownTween;
	private long mMinutesPerCycle;

	private static readonly Color TINT_TIME_NORMAL = new Color(1f, 1f, 1f);
	private static readonly Color TINT_TIME_ONE_MINUTE_LEFT = new Color(1f, 50f/255f, 0f);

	public UiSunDownCounter()
	{
		// Read once, when the component instance is constructed.
		mMinutesPerCycle = TuningVariables.Instance().GetVariableAsLong("Day/Night Duration", 0);
	}

	public void Update()
	{
		TimeSpan timeLeft = DayNightUtil.TimeUntilDayNightChange();

		// The final minute is when both hours and minutes are zero, for example 0:00:42.
		if(timeLeft.Minutes == 0 && timeLeft.Hours == 0)
		{
			CountdownLabel.color = TINT_TIME_ONE_MINUTE_LEFT;

			// In the last 15 seconds the tween pulses back and forth; between 16 and 59 seconds it
			// is off, but the last-minute tint stays.
			if(timeLeft.Seconds <= 15)
			{
				if(CountdownTween != null)
				{
					CountdownTween.enabled = true;
					CountdownTween.style = UITweener.Style.PingPong;
				}
			}
			else
			{
				if(CountdownTween != null)
				{
					CountdownTween.enabled = false;
					CountdownTween.style = UITweener.Style.Once;
				}
			}
		}
		else
		{
			CountdownLabel.color = TINT_TIME_NORMAL;
			if(CountdownTween != null)
			{
				CountdownTween.enabled = false;
				CountdownTween.style = UITweener.Style.Once;
			}

		}
		
		CountdownLabel.text = LocalizationUtil.TimeSpanToString(timeLeft);

		// if day-night switch is pending, we're in that twilight zone with the night manager in the wrong state temporarily
		// show a generic message instead of the countdown
		if((DayNightUtil.IsNightNow() && !SpriteManager.Instance.IsNightManager) ||
			(!DayNightUtil.IsNightNow() && SpriteManager.Instance.IsNightManager))
		{
			CountdownLabel.text = LocalizationUtil.LocPrint("TXT_HUD_SUNDOWNCOUNTER_PENDING");
			// Returning here skips the label and icon updates, so the icons keep their last state
			// until the two sources agree.
			return;
		}

		// Seconds are dropped, so 1 hour 5 minutes 50 seconds counts as 65 minutes.
		float minutesLeft = timeLeft.Hours * 60 + timeLeft.Minutes;

		if(DayNightUtil.IsNightNow()) // it is currently night
		{
			SundownLabel.text = LocalizationUtil.LocPrint("TXT_HUD_SUNDOWNCOUNTER_SUNRISE");

			// The current phase's icon gets the higher depth so it draws over the other icon,
			// which is shown full.
			NightIcon.depth = 23;
			// With a 60-minute cycle and 15 minutes left, the fill is 15 / 60 = 0.25.
			NightIcon.fillAmount = minutesLeft/(float)mMinutesPerCycle;

			DayIcon.depth = 22;
			DayIcon.fillAmount = 1f;
		}
		else
		{
			SundownLabel.text = LocalizationUtil.LocPrint("TXT_HUD_SUNDOWNCOUNTER_SUNDOWN");
			
			NightIcon.depth = 22;
			NightIcon.fillAmount = 1f;

			DayIcon.depth = 23;
			DayIcon.fillAmount = minutesLeft/(float)mMinutesPerCycle;
		}
	}
}
