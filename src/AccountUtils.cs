/*
 * Builds the per-account save folder under Unity's persistent data path, naming it after the
 * account ID held in SundownEncryptedPlayerPrefs. HasAccountDataPath only checks whether that
 * folder exists. GetAccountDataPath creates the folder when it is missing, and falls back to the
 * bare persistent data root when no account ID is stored.
 */
using System.IO;
using UnityEngine;
using TorviVia;
using MiniJSON;

public class AccountUtils
{
    public AccountUtils()
    {
    }

    public static bool HasAccountDataPath()
    {
        // New path
        if (SundownEncryptedPlayerPrefs.HasAccountId())
        {
            string accountID = SundownEncryptedPlayerPrefs.GetAccountId();

            string path = "./data/" + accountID + "/";
            // With account ID "abc" the result is persistentDataPath + "/./data/abc/"; the "./"
            // segment resolves to the same directory, so the folder sits directly under
            // persistentDataPath/data.
            path = Application.persistentDataPath + "/" + path;

            return Directory.Exists(path);
        }

        return false;
    }

    public static string GetAccountDataPath()
    {
        string path = "./";

        // New path
        if ( SundownEncryptedPlayerPrefs.HasAccountId() )
        {
            string accountID = SundownEncryptedPlayerPrefs.GetAccountId();

            path = "./data/" + accountID + "/";
            path = Application.persistentDataPath + "/" + path;

            if (!Directory.Exists(path))
            {
                // Creating the folder here lets callers write into the returned path at once,
                // without checking for it first.
                Directory.CreateDirectory(path);
            }

            return path;
        }

        // Fall back - no account ID
        path = Application.persistentDataPath + "/";

        return path;
    }
}
