namespace Telemetry
{
    /// <summary>
    /// Which SDKs receive an event. An SDK receives an event when every bit of its own pool id is
    /// set in the event's pool id, so TelemetryPoolAll reaches both SDKs.
    /// </summary>
    [System.Flags]
    public enum TelemetryPoolId
    {
        TelemetryPoolNone = 0,
        TelemetryPoolGame = 1,
        TelemetryPoolNimble = 2,
        TelemetryPoolAll = TelemetryPoolGame | TelemetryPoolNimble,
    }
}
