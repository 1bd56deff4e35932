// Stand-in for the EA Nimble SDK's tracking (NimbleBridge_Tracking, TELEMETRY_PRIMITIVE_TYPES): each event logged
// while enabled is printed, one line each: `TRACKING <type> key=value; key=value ...`.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>The string type is 15, as the game's own custom events write it.</summary>
public enum TELEMETRY_PRIMITIVE_TYPES { TELEMETRY_TYPE_INT32, TELEMETRY_TYPE_SOFTFLOAT, TELEMETRY_TYPE_STRING = 15 }

public class NimbleBridge_Tracking
{
    static readonly NimbleBridge_Tracking sInstance = new NimbleBridge_Tracking();
    bool mEnabled = true;

    public static NimbleBridge_Tracking GetComponent() => sInstance;

    public void SetEnabled(bool enabled) => mEnabled = enabled;

    public void LogEvent(string type, Dictionary<string, string> parameters)
    {
        if (mEnabled) Console.WriteLine("TRACKING " + type + " " + string.Join("; ", parameters.Select(p => p.Key + "=" + p.Value)));
    }
}
