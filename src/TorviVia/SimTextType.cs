namespace TorviVia
{
    /// <summary>
    /// The mission moment a sim text line belongs to; names are read from the definitions as is.
    /// </summary>
    public enum SimTextType
    {
        Fluff,
        Crunch,
        Dispatch,
        Returning,
        Start,
        AbandonWarning,
        SurvivorsAbandoned
    }
}
