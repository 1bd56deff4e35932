/*
 * Sets up the shared gameplay log manager for raid replays. It supplies the replay directory, the
 * file prefix, the summaries file name, a factory for entries, a newest-first sort and limits on
 * count and age. Start must set the account directory and the tuned limits before base.Start so
 * the base sees them. IsOffensive selects a separate summaries file for offensive and defensive
 * logs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;


namespace TorviVia
{
    public class RaidLogManager : GameplayLogManagerBase
    {
        private const string RAID_REPLAY_FILE_PREFIX = "raid_replay_";
        private const string RAID_REPLAY_FILE_SUFFIX = ".txt";
        private const string RAID_REPLAY_ENTRY_FILE = "raid_replay_summaries.txt";
        /// <summary>
        /// This relative default is replaced in Start by a path under the account data directory.
        /// </summary>
        private string mRaidReplayDir = "replays/";
    
        public bool IsOffensive = false;
    
        /// <summary>
        /// These values are the fallbacks passed to the tuning lookups in Start.
        /// </summary>
        private float RAID_LOG_LIFETIME_DAYS = 14f; // two weeks
        private int RAID_LOG_MAX_ENTRIES = 20;

        public override void Start()
        {
            mRaidReplayDir = AccountUtils.GetAccountDataPath() + "replays/";
            RAID_LOG_LIFETIME_DAYS = TuningVariables.Instance().GetVariableAsFloat("Raid Log Lifetime", RAID_LOG_LIFETIME_DAYS);
            RAID_LOG_MAX_ENTRIES = TuningVariables.Instance().GetVariableAsInt("Raid Log Max Entries", RAID_LOG_MAX_ENTRIES);
        
            // Called last so the base starts with the directory and limits already set.
            base.Start();
        }

        public RaidLogEntry GetMissionLogEntry(string identifier)
        {
            // Returns null when the entry is missing or is not a RaidLogEntry.
            return GetEntry(identifier) as RaidLogEntry;
        }

        public override void SortEntries()
        {
            mEntries.Sort(new RaidLogEntryComparer(true));
        }

        public int NumUnviewedLogs(long lastViewedLogTimestamp)
        {
            int numUnviewedLogs = 0;
        
            for (int i = 0; i < mEntries.Count; i++)
            {
                // Strict comparison, so an entry whose timestamp equals the last viewed one counts
                // as viewed. For example, with last viewed 100 and entries at 90, 100 and 150, the
                // count is 1.
                if (lastViewedLogTimestamp < mEntries[i].GetTimestamp())
                {
                    numUnviewedLogs++;
                }
            }
        
            return numUnviewedLogs;
        }

        protected override IGameplayLogEntry CreateEntry(Dictionary<string, object> dict)
        {
            return new RaidLogEntry(dict);
        }
    
        protected override string GetReplayDirectory()
        {
            return mRaidReplayDir;
        }
    
        protected override string GetReplayFilePrefix()
        {
            return RAID_REPLAY_FILE_PREFIX;
        }
    
        protected override string GetLogEntryFile()
        {
            // Yields "offraid_replay_summaries.txt" or "defraid_replay_summaries.txt", so
            // IsOffensive must be set before the base reads this file.
            string logEntry = IsOffensive ? ("off" + RAID_REPLAY_ENTRY_FILE) : ("def" + RAID_REPLAY_ENTRY_FILE);
            return logEntry;
        }
    
        protected override int GetMaxEntries()
        {
            return RAID_LOG_MAX_ENTRIES;
        }
    
        protected override float GetMaxEntryLifetimeDays()
        {
            return RAID_LOG_LIFETIME_DAYS;
        }
    }
}
