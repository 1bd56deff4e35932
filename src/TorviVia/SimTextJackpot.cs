namespace TorviVia
{
    /// <summary>
    /// Whether a line is for a jackpot mission; NotApplicable ("N/A" in the definitions) matches
    /// both.
    /// </summary>
    public enum SimTextJackpot
    {
        NotApplicable,
        False,
        True
    }
}
