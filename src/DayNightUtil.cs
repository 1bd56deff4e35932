using System;

/// <summary>
/// Random Utility class for determining when a day/night cycle is happening.
/// </summary>
public class DayNightUtil
{
	// How long of a delay before and after a transition is to be considered within that transition.
	public static TimeSpan DayNightTolerance = new TimeSpan(0, 5, 0);

	/// <summary>
	/// Gets the transition time before.
	/// </summary>
	/// <returns>The transition time before.</returns>
	/// <param name="time">Time.</param>
	public static DateTime GetTransitionTimeBefore(DateTime time) {
		// Times before the cycle start are clamped to it, so everything earlier counts as the
		// first period, which is day.
		DateTime cycleStartTime = ServerClock.ToDateTime(TuningVariables.Instance().GetVariableAsLong ("Cycle Start Time", 0));

		if (time < cycleStartTime) {
			time = cycleStartTime;
		}

		long dayNightTransitionLengthMinutes = TuningVariables.Instance().GetVariableAsLong ("Day/Night Duration", 0);
		long minutesSinceCycleStart = ( time - cycleStartTime ).Ticks / TimeSpan.TicksPerMinute;
		// A duration of 0 would divide by zero here; the tuning value must be positive.
		long transitionsSinceCycleStart = ( minutesSinceCycleStart ) / dayNightTransitionLengthMinutes;

		// Example: a 60-minute duration and a time 150 minutes after start gives start plus 120
		// minutes.
		return cycleStartTime + new TimeSpan( transitionsSinceCycleStart * dayNightTransitionLengthMinutes * TimeSpan.TicksPerMinute );
	}

	/// <summary>
	/// Determines if the supplied DateTime occurs during night.
	/// </summary>
	/// <returns><c>true</c> if is night; otherwise, <c>false</c>.</returns>
	/// <param name="time">Time.</param>
	public static bool IsNight(DateTime time) {
		DateTime cycleStartTime = ServerClock.ToDateTime(TuningVariables.Instance().GetVariableAsLong ("Cycle Start Time", 0));
		if (time < cycleStartTime) {
			time = cycleStartTime;
		}
		long dayNightTransitionLengthMinutes = TuningVariables.Instance().GetVariableAsLong ("Day/Night Duration", 0);
		long minutesSinceCycleStart = ( time - cycleStartTime ).Ticks / TimeSpan.TicksPerMinute;
		long transitionsSinceCycleStart = ( minutesSinceCycleStart ) / dayNightTransitionLengthMinutes;

		// Periods alternate starting with day, so odd-numbered periods are night.
		return transitionsSinceCycleStart % 2 == 1;
	}

	/// <summary>
	/// Determines if it is night now.
	/// </summary>
	/// <returns><c>true</c> if is night now; otherwise, <c>false</c>.</returns>
	public static bool IsNightNow() {
		return IsNight(ServerClock.Now);
	}

	/// <summary>
	/// Determines if it will be night within the tolerance.
	/// </summary>
	/// <returns><c>true</c> if is night soon; otherwise, <c>false</c>.</returns>
	public static bool IsNightSoon() {
		// True when it will be night 5 minutes from now, even if it is still day.
		return IsNight(ServerClock.Now + DayNightTolerance);
	}
	
	/// <summary>
	/// Determines how long until the current day or night cycle ends.
	/// </summary>
	/// <returns>The remaining transition time.</returns>
	public static TimeSpan TimeUntilDayNightChange() {
		DateTime now = ServerClock.Now;
		DateTime cycleStartTime = ServerClock.ToDateTime(TuningVariables.Instance().GetVariableAsLong ("Cycle Start Time", 0));
		long dayNightTransitionLengthMinutes = TuningVariables.Instance().GetVariableAsLong ("Day/Night Duration", 0);
		long minutesSinceCycleStart = ( now - cycleStartTime ).Ticks / TimeSpan.TicksPerMinute;
		long transitionsSinceCycleStart = ( minutesSinceCycleStart ) / dayNightTransitionLengthMinutes;
		// The time already spent in the current period. Example: a 60-minute duration and 150
		// minutes after start leaves 30 minutes elapsed and 30 remaining.
		TimeSpan minutesIncludingIntermediateTransition = (now - cycleStartTime)
			- new TimeSpan(0, (int)(transitionsSinceCycleStart*dayNightTransitionLengthMinutes), 0);
		TimeSpan transitionTimeLeft = new TimeSpan(0,(int)dayNightTransitionLengthMinutes,0) - minutesIncludingIntermediateTransition;
		return transitionTimeLeft;
	}
	
	/// <summary>
	/// Determines how long until the time should advance to the next night.
	/// </summary>
	/// <returns>The remaining transition time.</returns>
	public static TimeSpan TimeUntilNextNightChange(bool includeTolerance = true) {
		TimeSpan result = TimeUntilDayNightChange();
		if (includeTolerance) {
			result -= DayNightTolerance;
		}
		// During night the next night is one full period further off than the end of this one.
		if (IsNightNow()) {
			long dayNightTransitionLength = TuningVariables.Instance().GetVariableAsLong ("Day/Night Duration", 0);
			result += new TimeSpan(0, (int)(dayNightTransitionLength),0);
		}
		return result;
	}
}
