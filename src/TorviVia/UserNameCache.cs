/*
 * Caches account-id-to-name pairs in memory and saves up to a capped number of them as one JSON
 * object in the account data folder. Start resolves the folder and cap, subscribes to owner
 * renames and calls LoadCache, which fills a list in file order and a map for lookups. AddName
 * puts new pairs at the front of the list and marks it dirty; WriteNames, also run when the app
 * pauses, writes from the list front and clears the flag. Owner name updates change only the map,
 * which writes do not read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

using TorviVia;


namespace TorviVia
{
    public class UserNameCache : MonoBehaviour
    {
        const string CACHE_FILE_NAME = "names.txt";

        private World mWorld;
        /// <summary>
        /// List order decides which names survive the cap on write: loaded names keep file order
        /// and new names are inserted at the front.
        /// </summary>
        private List<CachedUserName> mUserNameList;
        /// <summary>
        /// Lookups go through the map, which can hold entries absent from the list, such as the
        /// owner's current name.
        /// </summary>
        private Dictionary<string, CachedUserName> mUserNameMap;
        /// <summary>
        /// Set by AddName and cleared after a completed write or a load; WriteNames does nothing
        /// while it is false.
        /// </summary>
        private bool mIsNameListDirty;
        
        // User name cache dir.
        private string mNameCacheDir = "nameCache/";

        // Maximum number of user names to cache.
        private int mMaxCachedNames = 50;

        /// <summary>
        /// Start must run before any lookup, since only LoadCache creates the map and list.
        /// </summary>
        public virtual void Start()
        {
            mWorld = World.Instance;
            mNameCacheDir = AccountUtils.GetAccountDataPath() + "nameCache/";
            mWorld.OwnerNameChanged += OnOwnerNameChanged;
            mMaxCachedNames = TuningVariables.Instance().GetVariableAsInt("Name Cache Max Entries", mMaxCachedNames);
            LoadCache();
        }

        private void OnOwnerNameChanged(string newName)
        {
            // The null check covers a rename arriving before LoadCache; the update does not mark
            // the cache dirty, so it triggers no write.
            if (mUserNameMap != null)
            {
                mUserNameMap[mWorld.GetOwnerId()] = new CachedUserName(mWorld.GetOwnerId(), mWorld.GetOwnerName());
            }
        }

        private void OnApplicationPause(bool paused)
        {
            // Let's always write out the cache.
            if (paused)
            {
                WriteNames();
            }
        }

        public bool HasName(string accountId)
        {
            return mUserNameMap.ContainsKey(accountId);
        }
        
        public string GetName(string accountId)
        {
            if (mUserNameMap.ContainsKey(accountId))
                return mUserNameMap[accountId].UserName;
            else
                return null;
        }

        public void AddName(string accountId, string name)
        {
            // Insert at the front since it's the most recently updated account ID.
            CachedUserName entry = new CachedUserName(accountId, name);
            // Inserting at index 0 keeps the newest names ahead of the cap; a repeated id
            // overwrites its map entry.
            mUserNameList.Insert(0, entry);
            mUserNameMap[entry.AccountId] = entry;

            mIsNameListDirty = true;
        }

        public void WriteNames()
        {
            if (mIsNameListDirty)
            {
                string filename = GetCacheFileName();

                try
                {
                    // Any I/O failure is swallowed and leaves the dirty flag set, so the next
                    // write tries again.
                    if (!Directory.Exists(mNameCacheDir))
                        Directory.CreateDirectory(mNameCacheDir);

                    // The file is overwritten, not appended to.
                    StreamWriter writer = new StreamWriter(filename, false);
                   
                    if (writer != null)
                    {
                        writer.WriteLine(SerializeNames());                        
                        writer.Flush();                        
                    }

                    writer.Close();
                    mIsNameListDirty = false;
                }
                catch (System.Exception)
                {
                }
            }
        }

        // Load the cache of user's names that we have seen.        
        protected void LoadCache()
        {
            // The first call creates the collections; later calls empty them before reloading.
            if (mUserNameList == null)
            {
                mUserNameList = new List<CachedUserName>();
                mUserNameMap = new Dictionary<string, CachedUserName>();
            }
            else
            {
                mUserNameList.Clear();
                mUserNameMap.Clear();
            }

            string filename = GetCacheFileName();
            
            if (File.Exists(filename))
            {
                try
                {
                    string text = File.ReadAllText(filename);
                    // An unreadable or invalid file is ignored by the catch, which can leave the
                    // cache empty or only partly filled.
                    Dictionary<string, object> names = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
                    foreach (KeyValuePair<string, object> pair in names)
                    {
                        CachedUserName entry = new CachedUserName(pair.Key, Convert.ToString(pair.Value));
                        mUserNameList.Add(entry);
                        mUserNameMap.Add(entry.AccountId, entry);
                    }
                }
                catch
                {
                }
            }

            // Last but not least, make sure the owner's name is up to date.
            string ownerID = mWorld.GetOwnerId();
            // The owner's current name goes into the map only, so a write keeps whatever owner
            // name the list already holds.
            if (ownerID != string.Empty)
            {
                mUserNameMap[ownerID] = new CachedUserName(ownerID, mWorld.GetOwnerName());
            }

            mIsNameListDirty = false;
        }

        public string GetCacheFileName()
        {
            return Path.Combine(mNameCacheDir, CACHE_FILE_NAME);
        }

        private string SerializeNames()
        {
            // With no names, the file receives only an empty line.
            if (mUserNameList == null || mUserNameList.Count == 0)
            {
                return string.Empty;
            }

            Dictionary<string, object> writeData = new Dictionary<string, object>();
            int count = 0;

            foreach (CachedUserName entry in mUserNameList)
            {
                // Stops after mMaxCachedNames entries from the list front; with the default of 50
                // and 60 entries, the 10 at the back are dropped.
                if (count < mMaxCachedNames)
                {
                    writeData.Add(entry.AccountId, entry.UserName);
                    count++;
                }
                else
                {
                    break;
                }
            }
            
            return MiniJSON.Json.Serialize(writeData);
        }

        private class CachedUserName
        {
            public string AccountId;
            public string UserName;

            public CachedUserName(string accountId, string username)
            {
                AccountId = accountId;
                UserName = username;
            }
        }
    }
}
