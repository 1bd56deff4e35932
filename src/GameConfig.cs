/*
 * Lazily builds one shared config from the JSON in the "config" text resource. On Android debug
 * builds, a config.txt file in persistent data is read instead when one exists. The parsed JSON is
 * split into an Alternate, Sandbox, Load and Prod section, plus a default section chosen by
 * platform. GetString takes its value from the section picked by player-prefs flags, and
 * GetServerEndpoint joins two of those values into a base URL.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using TorviVia;

class GameConfig
{
    private Dictionary<string, object> mConfigData;

    private Dictionary<string, object> mAlternateConfigData;
    private Dictionary<string, object> mSandboxConfigData;
    private Dictionary<string, object> mLoadConfigData;
    private Dictionary<string, object> mProdConfigData;

    private GameConfig()
    {
        string jsonString = Resources.Load<TextAsset>("config").text;

        if (UnityEngine.Debug.isDebugBuild && UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            string absPath = Path.Combine(Application.persistentDataPath, "config.txt");
            if (File.Exists(absPath))
            {
                // The file replaces the bundled text entirely; the two sources are not merged.
                jsonString = File.ReadAllText(absPath);
            }
        }

        // Malformed JSON or a missing section key lands in the catch, which only resets
        // mConfigData to an empty dictionary. Lookups on the default path then return the caller's
        // default, and the section fields keep whatever was assigned before the failure.
        try
        {
            mConfigData = Json.Deserialize(jsonString) as Dictionary<string, object>;
            mAlternateConfigData = mConfigData["Alternate"] as Dictionary<string, object>;
            mSandboxConfigData = mConfigData["Sandbox"] as Dictionary<string, object>;
            mLoadConfigData = mConfigData["Load"] as Dictionary<string, object>;
            mProdConfigData = mConfigData["Prod"] as Dictionary<string, object>;

            //Default the mConfigData to compensate for unknown platform (should never happen in released build).
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor)
            {
                // This reassignment narrows mConfigData from the whole document to one platform
                // section, "PC" in the Windows editor and "Device" everywhere else. The other
                // sections stay reachable only through the four fields set above.
                mConfigData = mConfigData["PC"] as Dictionary<string, object>;
            }
            else
            {
                mConfigData = mConfigData["Device"] as Dictionary<string, object>;
            }

        }
        catch
        {
            mConfigData = new Dictionary<string, object>();
        }

    }

    private static GameConfig mInstance = null;
    public static GameConfig Instance()
    {
        if (mInstance == null)
        {
            mInstance = new GameConfig();
        }
        return mInstance;
    }

    public string GetString(string key, string defaultValue)
    {
        object value = null;

        // PlayerPrefs.GetInt returns 0 for a missing key, so with no flag set the lookup falls
        // through to the platform section. The flags are tested in order, so sandbox wins when
        // several are 1.
        if (PlayerPrefs.GetInt("sandboxbuild") == 1)
        {
            mSandboxConfigData.TryGetValue(key, out value);
        }
        else if (PlayerPrefs.GetInt("alternateserver") == 1)
        {
            mAlternateConfigData.TryGetValue(key, out value);
        }
        else if (PlayerPrefs.GetInt("loadserver") == 1)
        {
            mLoadConfigData.TryGetValue(key, out value);
        }
        else if (PlayerPrefs.GetInt("prodserver") == 1)
        {
            mProdConfigData.TryGetValue(key, out value);
        }
        else //0 for production server
        {
            mConfigData.TryGetValue(key, out value);
        }
        
        // JSON numbers, booleans or nested objects under the key are ignored, and the default is
        // returned instead.
        if (value != null && value is string)
        {
            return value as string;
        }

        return defaultValue;
    }

    public string GetServerEndpoint()
    {
        return GetString("protocol", "http") + "://" + GetString("host", string.Empty);
    }
}
