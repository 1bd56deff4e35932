// Stand-in for the terms-of-service SDK (Terms): a session and the addresses of the legal documents it serves.
// The documents have no real home here, so the addresses are on the reserved .invalid domain.
public static class Terms
{
    public enum ComplianceLevel { COPPA_COMPLIANCE }

    const string Host = "https://terms.invalid/";
    static bool sOpen;
    static ComplianceLevel sLevel;

    /// <summary>The two flags are kept as given; the game passes false for both.</summary>
    public static void initialiseTermsSession(bool optionA, bool optionB, ComplianceLevel level)
    {
        sOpen = true;
        sLevel = level;
    }

    public static void closeTermsSession() => sOpen = false;

    public static string urlForTOS() => Url("tos");
    public static string urlForPrivacyPolicy() => Url("privacy");
    public static string urlForEULA() => Url("eula");

    /// <summary>Null outside a session.</summary>
    static string Url(string document) => sOpen ? Host + document + "?compliance=" + sLevel : null;
}
