/*
 * Supplies the mission settings for the gameplay log base: replay files under the account's data
 * path, entries built as MissionLogEntry, and a size limit and lifetime that tuning variables can
 * override. SaveReplay stores a mission's entry and its replay data together, and LoadReplay
 * passes a stored replay to the world's mission replay.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MiniJSON;

namespace TorviVia
{
	public class MissionLogManager : GameplayLogManagerBase
	{		
		private const string MISSION_REPLAY_FILE_PREFIX = "mission_replay_";
		private const string MISSION_REPLAY_FILE_SUFFIX = ".txt";
		/// <summary>
		/// This name matches the mission_replay_*.txt pattern used by the orphan sweep. The base
		/// sweep's exclusion of the log file by path is what keeps it from being deleted.
		/// </summary>
		private const string MISSION_REPLAY_ENTRY_FILE = "mission_replay_summaries.txt";
		
		/// <summary>
		/// Replaced in Start before base.Start runs, because the base loads entries from this
		/// directory.
		/// </summary>
		private string mMissionReplayDir = "replays/";

		// Mission log
		private float MISSION_LOG_LIFETIME_DAYS = 14;
		/// <summary>
		/// Together with the lifetime above, these are the defaults passed to the tuning lookups in
		/// Start.
		/// </summary>
		private int MISSION_LOG_MAX_ENTRIES = 20;
		
		public MissionLogManager()
		{
		}
		
		public override void Start()
		{
			mMissionReplayDir = AccountUtils.GetAccountDataPath() + "replays/";
			
			MISSION_LOG_LIFETIME_DAYS = TuningVariables.Instance().GetVariableAsFloat("Mission Log Lifetime", MISSION_LOG_LIFETIME_DAYS);
			MISSION_LOG_MAX_ENTRIES = TuningVariables.Instance().GetVariableAsInt("Mission Log Max Entries", MISSION_LOG_MAX_ENTRIES);
			
			base.Start();
		}		
		
		/// <summary>
		/// The entry reaches disk only on the next WriteEntries. The sort is needed because
		/// AddEntry always puts the new entry first.
		/// </summary>
		public void SaveReplay(string replayData, IGameplayLogEntry entry)
		{	
			AddEntry(entry);						
			AddReplay(replayData, entry.GetUniqueIdentifier());
			
			SortEntries();
		}

		/// <summary>
		/// Returns true only when the file exists and reading it and handing the data to the replay
		/// did not throw. On an exception the replay is unloaded before returning false.
		/// </summary>
		public bool LoadReplay(string identifier)
		{
			var replay = World.Instance.MissionReplay;
			var replayfilename = GetReplayFilename(identifier);
			
			if (File.Exists(replayfilename))
			{
				try
				{
					string fileContents = File.ReadAllText(replayfilename);			
					replay.SetReplayData((Json.Deserialize(fileContents) as Dictionary<string, object>), identifier);
					
					return true;
				}
				catch
				{
					replay.UnloadReplay();
					
					return false;
				}
			}
			
			return false;
		}
		
		public MissionLogEntry GetMissionLogEntry(string identifier)
		{
			return GetEntry(identifier) as MissionLogEntry;
		}
		
		public override void SortEntries()
		{
			mEntries.Sort(new MissionLogEntryComparer(true));
		}
		
		protected override IGameplayLogEntry CreateEntry(Dictionary<string, object> dict)
		{
			return new MissionLogEntry(dict);
		}		
		
		protected override string GetReplayDirectory()
		{
			return mMissionReplayDir;
		}
		
		protected override string GetReplayFilePrefix()
		{
			return MISSION_REPLAY_FILE_PREFIX;
		}
		
		protected override string GetLogEntryFile()
		{
			return MISSION_REPLAY_ENTRY_FILE;
		}
		
		protected override int GetMaxEntries()
		{
			return MISSION_LOG_MAX_ENTRIES;
		}
		
		protected override float GetMaxEntryLifetimeDays()
		{
			return MISSION_LOG_LIFETIME_DAYS;
		}
	}
}
