namespace Wellezo.Core.Util
{
    /// <summary>
    /// The string table under its Wellezo name; lookups go to the UI toolkit's Localization.
    /// </summary>
    public static class Localization
    {
        public static string Get(string key)
        {
            return global::Localization.Get(key);
        }
    }
}
