/// <summary>
/// Gives named accessors for four account and session strings. Each is a thin call to the inherited
/// static string methods, so values are stored under hashed keys and encrypted by the singleton
/// manager bound as the type argument. The base caches are static per type argument, so these
/// accessors share caches with any other code using the same closed base. Account name has a setter
/// and a getter but no Has method. Absent keys read back as an empty string, which is the default
/// that GetString passes.
/// </summary>
public class SundownEncryptedPlayerPrefs : EncryptedPlayerPrefs<SundownEncryptionManager>
{
    public static readonly string kAccountId = "accountId";
    public static readonly string kAccountName = "accountName";
    public static readonly string kSessionId = "sessionId";
    public static readonly string kPassKey = "passkey";
	
	public static bool HasAccountId()
    {
        return EncryptedPlayerPrefs<SundownEncryptionManager>.HasKey(kAccountId);
    }

    public static bool HasPassKey()
    {
        return EncryptedPlayerPrefs<SundownEncryptionManager>.HasKey(kPassKey);
    }

    public static bool HasSessionId()
    {
        return EncryptedPlayerPrefs<SundownEncryptionManager>.HasKey(kSessionId);
    }

    public static void SetAccountId(string accountId)
    {
        EncryptedPlayerPrefs<SundownEncryptionManager>.SetString(kAccountId, accountId);
    }

    public static void SetSessionId(string sessionId)
    {
        EncryptedPlayerPrefs<SundownEncryptionManager>.SetString(kSessionId, sessionId);
    }

    public static void SetAccountName(string accountName)
    {
        EncryptedPlayerPrefs<SundownEncryptionManager>.SetString(kAccountName, accountName);
    }

    public static void SetPassKey(string passKey)
    {
        EncryptedPlayerPrefs<SundownEncryptionManager>.SetString(kPassKey, passKey);
    }

    public static string GetAccountId()
    {
        return EncryptedPlayerPrefs<SundownEncryptionManager>.GetString(kAccountId);
    }

    public static string GetSessionId()
    {
        return EncryptedPlayerPrefs<SundownEncryptionManager>.GetString(kSessionId);
    }

    public static string GetAccountName()
    {
        return EncryptedPlayerPrefs<SundownEncryptionManager>.GetString(kAccountName);
    }

    public static string GetPassKey()
    {
        return EncryptedPlayerPrefs<SundownEncryptionManager>.GetString(kPassKey);
    }
}
