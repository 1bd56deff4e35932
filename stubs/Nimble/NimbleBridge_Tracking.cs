// Stand-in for the EA Nimble SDK's tracking (NimbleBridge_Tracking, TELEMETRY_PRIMITIVE_TYPES): logged events are kept in a list a test can read.
using System.Collections.Generic;

/// <summary>The string type is 15, as the game's own custom events write it.</summary>
public enum TELEMETRY_PRIMITIVE_TYPES { TELEMETRY_TYPE_INT32, TELEMETRY_TYPE_SOFTFLOAT, TELEMETRY_TYPE_STRING = 15 }

public class NimbleBridge_Tracking
{
    static readonly NimbleBridge_Tracking sInstance = new NimbleBridge_Tracking();
    bool mEnabled = true;
    /// <summary>The last events logged while enabled (at most 100), oldest first; parameters are copied.</summary>
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static NimbleBridge_Tracking GetComponent() => sInstance;

    public void SetEnabled(bool enabled) => mEnabled = enabled;

    public void LogEvent(string type, Dictionary<string, string> parameters)
    {
        if (!mEnabled) return;
        Events.Add(new KeyValuePair<string, Dictionary<string, string>>(type, new Dictionary<string, string>(parameters)));
        if (Events.Count > 100) Events.RemoveAt(0);
    }
}
