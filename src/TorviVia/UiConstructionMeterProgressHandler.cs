namespace TorviVia
{
    /// <summary>
    /// Tells a construction meter the remaining time as display text and in seconds, with the total.
    /// </summary>
    public delegate void UiConstructionMeterProgressHandler(string timeRemainingDisplayText, int secondsRemaining, int secondsTotal);
}
