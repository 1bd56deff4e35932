namespace TorviVia
{
    /// <summary>
    /// When a line may show; NotApplicable on a template matches day and night.
    /// </summary>
    public enum SimTextTimeOfDay
    {
        NotApplicable,
        Day,
        Night
    }
}
