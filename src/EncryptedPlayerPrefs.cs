/*
 * Stores float, int and string values in Unity PlayerPrefs under MD5-hashed keys. Every value is
 * saved as a string encrypted by the singleton EncryptionManager chosen by T. Setters update
 * per-type in-memory caches and then write the encrypted string. Getters return the default when
 * the hashed key is absent; otherwise they use the cache or decrypt and parse the stored string.
 * All caches are static per T and keyed by the hashed key. ClearCache empties them without
 * touching PlayerPrefs.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class EncryptedPlayerPrefs<T> where T : EncryptionManager<T>, new()
{
	//private
	private static Dictionary<string, string> mHashKeyCache = new Dictionary<string, string>();
	/// <summary>
	/// Value caches are keyed by the hashed key. A key written as one type and read as another
	/// misses that type's cache and falls back to decrypting the stored string.
	/// </summary>
	private static Dictionary<string, float> mFloatValueCache = new Dictionary<string, float>();
	private static Dictionary<string, int> mIntValueCache = new Dictionary<string, int>();
	private static Dictionary<string, string> mStringValueCache = new Dictionary<string, string>();
	
	public static void ClearCache()
	{
        mHashKeyCache.Clear();
        mFloatValueCache.Clear();
        mIntValueCache.Clear();
        mStringValueCache.Clear();
	}

	public static void DeleteKey(string key)
	{
        // PlayerPrefs only ever sees the hashed form of a key. Cache entries are removed only when
        // PlayerPrefs actually holds the key.
        key = HashKey(key);

        if (PlayerPrefs.HasKey(key))
        {
            if (mFloatValueCache.ContainsKey(key))
            {
                mFloatValueCache.Remove(key);
            }

            if (mIntValueCache.ContainsKey(key))
            {
                mIntValueCache.Remove(key);
            }

            if (mStringValueCache.ContainsKey(key))
            {
                mStringValueCache.Remove(key);
            }

		    PlayerPrefs.DeleteKey(key);
        }
	}

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(HashKey(key));
    }

    public static float GetFloat(string key)
    {
        return GetFloat(key, 0.0f);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        key = HashKey(key);

        // Absence is checked in PlayerPrefs before the cache, so a key deleted from PlayerPrefs
        // returns the default even if a cached value remains.
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }

        float value;

        if (mFloatValueCache.ContainsKey(key))
        {
            value = mFloatValueCache[key];
        }
        else
        {
            // On a cache miss the value is decrypted and parsed on every call; the result is not
            // added to the cache here.
            DecryptValue(PlayerPrefs.GetString(key), out value);
        }

        return value;
    }

    public static int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    public static int GetInt(string key, int defaultValue)
    {
        key = HashKey(key);

        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }

        int value;

        if (mIntValueCache.ContainsKey(key))
        {
            value = mIntValueCache[key];
        }
        else
        {
            DecryptValue(PlayerPrefs.GetString(key), out value);
        }

        return value;
    }

    public static string GetString(string key)
    {
        return GetString(key, String.Empty);
    }

    public static string GetString(string key, string defaultValue)
    {
        key = HashKey(key);

        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }

        string value;

        if (mStringValueCache.ContainsKey(key))
        {
            value = mStringValueCache[key];
        }
        else
        {
            DecryptValue(PlayerPrefs.GetString(key), out value);
        }

        return value;
    }

    public static void SetFloat(string key, float value)
    {
        key = HashKey(key);

        // The cache is updated before the write, so later GetFloat calls on this key return the
        // value without decrypting.
        if (mFloatValueCache.ContainsKey(key))
        {
            mFloatValueCache[key] = value;
        }
        else
        {
            mFloatValueCache.Add(key, value);
        }

        PlayerPrefs.SetString(key, EncryptValue(value));
    }

    public static void SetInt(string key, int value)
    {
        key = HashKey(key);

        if (mIntValueCache.ContainsKey(key))
        {
            mIntValueCache[key] = value;
        }
        else
        {
            mIntValueCache.Add(key, value);
        }

        PlayerPrefs.SetString(key, EncryptValue(value));
    }

    public static void SetString(string key, string value)
    {
        key = HashKey(key);

		if (mStringValueCache.ContainsKey(key))
        {
			mStringValueCache[key] = value;
        }
        else
        {
			mStringValueCache.Add(key, value);
        }

        PlayerPrefs.SetString(key, EncryptValue(value));
    }
	
	/// <summary>
	/// Memoizes the hash of each raw key. The cache grows with each distinct key until ClearCache
	/// is called.
	/// </summary>
	private static string HashKey(string key)
    {
        if (mHashKeyCache.ContainsKey(key))
        {
            return mHashKeyCache[key];
        }

        string hashed = EncryptionUtils.GenerateMD5(key);

        mHashKeyCache.Add(key, hashed);

		return hashed;
    }

    private static string EncryptValue(float value)
    {
        // The float is stored as its ToString text and read back with Convert.ToSingle, so both
        // sides format and parse with the current culture.
        return EncryptionManager<T>.Instance.Encrypt(value.ToString());
    }

    private static string EncryptValue(int value)
    {
        return EncryptionManager<T>.Instance.Encrypt(value.ToString());
    }

    private static string EncryptValue(string value)
    {
        return EncryptionManager<T>.Instance.Encrypt(value);
    }

    private static void DecryptValue(string value, out float output)
    {
        // If Decrypt returns a non-numeric string, for example the empty string it gives when
        // cipher decryption fails, Convert.ToSingle throws.
        output = Convert.ToSingle(EncryptionManager<T>.Instance.Decrypt(value));
    }

    private static void DecryptValue(string value, out int output)
    {
        output = Convert.ToInt32(EncryptionManager<T>.Instance.Decrypt(value));
    }

    private static void DecryptValue(string value, out string output)
    {
        output = EncryptionManager<T>.Instance.Decrypt(value);
    }

}
