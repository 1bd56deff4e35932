/// <summary>
/// Turns the definitions' short gender strings into Gender.
/// </summary>
public static class GenderUtils
{
    /// <summary>
    /// "m" is Male and "f" is Female, in either case; anything else gives the neither value 0.
    /// </summary>
    public static Gender ParseFromShortString(string value)
    {
        switch (value == null ? string.Empty : value.ToLowerInvariant())
        {
            case "m":
                return Gender.Male;
            case "f":
                return Gender.Female;
            default:
                return default(Gender);
        }
    }
}
