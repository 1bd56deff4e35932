/// <summary>
/// Lets a string id be printed as "TXT_ID".LocPrint(...), the same as LocalizationUtil.LocPrint.
/// </summary>
public static class LocalizationExtensions
{
    public static string LocPrint(this string stringId, params string[] variables)
    {
        return LocalizationUtil.LocPrint(stringId, variables);
    }
}
