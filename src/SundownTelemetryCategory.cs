/// <summary>
/// Telemetry event categories; the factory sends the member name as the event Category.
/// </summary>
public enum SundownTelemetryCategory
{
    Defense,
    Build,
    Raid,
    General,
}
