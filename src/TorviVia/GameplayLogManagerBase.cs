/*
 * Keeps a saved list of gameplay log entries next to one replay file per entry in a single
 * directory. Subclasses supply the directory, file names, limits, entry construction and sort
 * order. Start loads the JSON entry list and sorts it. AddEntry and RemoveEntry change the list in
 * memory and set a dirty flag. When the application pauses, WriteEntries trims and saves the list,
 * and then RemoveOrphanedReplays deletes replay files that no entry refers to. Entries and replays
 * are linked only through the entry's unique identifier, which sits inside the replay file name.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace TorviVia
{	
	public abstract class GameplayLogManagerBase : MonoBehaviour
	{
		private const string REPLAY_FILE_SUFFIX = ".txt";
		
		/// <summary>
		/// Null until LoadEntries runs, either from Start or lazily through Entries.
		/// </summary>
		protected List<IGameplayLogEntry> mEntries;
		
		protected World mWorld = null;
		protected long mMostRecentEntryTimestamp = 0;
		/// <summary>
		/// Set by any change to the list and cleared only after a successful save or a fresh load.
		/// WriteEntries therefore skips the disk when nothing changed, and tries again on the next
		/// pause if a write threw.
		/// </summary>
		private bool mIsEntryListDirty = false;
		
		#region Abstract Methods
		protected abstract IGameplayLogEntry CreateEntry(Dictionary<string, object> dict);
		
		protected abstract string GetReplayDirectory();
		protected abstract string GetReplayFilePrefix();
		protected abstract string GetLogEntryFile();
		
		protected abstract int GetMaxEntries();
		protected abstract float GetMaxEntryLifetimeDays();
		
		public abstract void SortEntries();
		#endregion
		
		
		public virtual void Start() 
		{
			mWorld = World.Instance;
			
			LoadEntries();
			SortEntries();
		}
		
		/// <summary>
		/// Unity passes true when the app goes to the background. Saving first means the orphan
		/// sweep compares files against the already trimmed list.
		/// </summary>
		private void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				WriteEntries();
				RemoveOrphanedReplays();
			}
		}
		
		public bool HasEntry(string identifier)
		{
			foreach (IGameplayLogEntry entry in mEntries)
			{
				if (entry.GetUniqueIdentifier() == identifier) 
				{
					return true;
				}
			}
			
			return false;
		}
		
		public bool HasReplay(string identifier)
		{			
			string replayFilename = GetReplayFilename(identifier);
			
			return File.Exists(replayFilename);
		}
		
		/// <summary>
		/// Returns null when the file is missing, cannot be read or parsed, or holds JSON that is
		/// not an object.
		/// </summary>
		public Dictionary<string, object> GetReplayData(string identifier)
		{
			string replayFilename = GetReplayFilename(identifier);
			
			if (File.Exists(replayFilename))
			{
				try
				{
					string fileContents = File.ReadAllText(replayFilename);			
					return (MiniJSON.Json.Deserialize(fileContents) as Dictionary<string, object>);
				}
				catch
				{
					return null;
				}
			}
			
			return null;
		}
		
		public IGameplayLogEntry GetEntry(string identifier)
		{
			foreach (IGameplayLogEntry entry in mEntries)
			{
				if (entry.GetUniqueIdentifier() == identifier) 
				{
					return entry;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// New entries go to index 0 and stay there until SortEntries runs. Only this method and
		/// LoadEntries raise the most recent timestamp; removals leave it unchanged.
		/// </summary>
		public void AddEntry(IGameplayLogEntry entry)
		{
			mEntries.Insert(0, entry);
			mIsEntryListDirty = true;
			
			long timestamp = entry.GetTimestamp();
			if (timestamp > mMostRecentEntryTimestamp)
				mMostRecentEntryTimestamp = timestamp;
		}
		
		public void RemoveEntries(List<IGameplayLogEntry> entries)
		{
			if (entries.Count > 0)
			{
				foreach (IGameplayLogEntry entry in entries)
				{
					RemoveEntry(entry);
				}
			}
		}
		
		/// <summary>
		/// Also deletes the replay file found through the entry's unique identifier.
		/// </summary>
		public void RemoveEntry(IGameplayLogEntry entry)
		{
			mEntries.Remove(entry);
			RemoveReplay(entry.GetUniqueIdentifier());
			mIsEntryListDirty = true;
		}
						
		/// <summary>
		/// Lists every file in the replay directory that matches prefix*.txt, strikes out each
		/// current entry's replay path and the log-entry file (whose name can fit the same
		/// pattern), and deletes what is left. Matching is by exact path string against
		/// GetReplayFilename. Any IO error silently stops the sweep.
		/// </summary>
		public void RemoveOrphanedReplays()
		{	
			try
			{
				string[] replayFiles = Directory.GetFiles(GetReplayDirectory(), GetReplayFilePrefix() + "*" + REPLAY_FILE_SUFFIX);
				
				var orphanFiles = new List<string>(replayFiles);
				
				foreach (IGameplayLogEntry entry in Entries)
				{			
					string filename = GetReplayFilename(entry.GetUniqueIdentifier());
					
					orphanFiles.Remove(filename);
				}
				
				var logFile = Path.Combine(GetReplayDirectory(), GetLogEntryFile());
				if (File.Exists(logFile))
				{
					orphanFiles.Remove(logFile);
				}
				
				foreach (var orphanFile in orphanFiles)
				{
					File.Delete(orphanFile);
				}
			}
			catch (Exception)
			{
			}
		}
		
		public void WriteEntries()
		{
			if (mIsEntryListDirty)
			{
				var truncateEntries = new List<IGameplayLogEntry>();
				
		        // Trimming starts only when the list is longer than the maximum; for example, 23
		        // entries with a maximum of 20 gives 3.
		        var numTruncateEntries = Math.Max(mEntries.Count - GetMaxEntries(), 0);
		        if (numTruncateEntries > 0)
		        {		        	
		            // Walks back from the end of the list. It always takes the last
		            // numTruncateEntries indices, then keeps going past them while entries are
		            // older than the lifetime, and stops at the first younger one. With 23 entries
		            // and 3 to cut, indices 22 to 20 always go, and 19, 18 and so on go only while
		            // each one is expired. Which entries go therefore depends on the order
		            // SortEntries leaves.
		            for (int i = mEntries.Count-1; 
		                 i >= 0 && (i >= (mEntries.Count-numTruncateEntries) ||
		                 	ServerClock.ToDateTime(mEntries[i].GetTimestamp()) < ServerClock.Now - TimeSpan.FromDays(GetMaxEntryLifetimeDays())); 
		                 i--)
		            {
		                truncateEntries.Add(mEntries[i]);                          
		            }           
		        }
				
				
				foreach (IGameplayLogEntry entry in truncateEntries)
				{				
					RemoveReplay(entry.GetUniqueIdentifier());
				} 
				
				RemoveEntries(truncateEntries);
				
				string dirname = GetReplayDirectory();
				string logFileName = Path.Combine(dirname, GetLogEntryFile());
				
				try
				{
					if (!Directory.Exists(dirname))
					{
						Directory.CreateDirectory(dirname);
					}
			
					// Overwrites the log file with the whole list as one JSON array. An empty list
					// writes an empty line, which does not parse to a list, so LoadEntries then
					// loads nothing.
					StreamWriter stream = new StreamWriter(logFileName, false);
					if (stream != null)
					{
						stream.WriteLine(SerializeEntries());
						stream.Flush();
					}
					stream.Close();
					
					mIsEntryListDirty = false;
				}
				catch (Exception)
				{
				}
			}
		}
		
		/// <summary>
		/// Clears the list and the most recent timestamp, then rebuilds both from the log file's
		/// JSON array through CreateEntry. A missing file leaves an empty, clean list. A read or
		/// parse failure returns early with the list empty and the dirty flag unchanged.
		/// </summary>
		protected void LoadEntries() 
		{
			if (mEntries == null)
			{
				mEntries = new List<IGameplayLogEntry>();
			}
			else
			{
				mEntries.Clear();
			}
			
			mMostRecentEntryTimestamp = 0;
			
			var filename = Path.Combine(GetReplayDirectory(), GetLogEntryFile());
			
			List<object> allEntries = null;
			
			if (File.Exists(filename))
			{
				try
				{
			        allEntries = (MiniJSON.Json.Deserialize(File.ReadAllText(filename)) as List<object>); 
				}
				catch
				{
					return;
				}
				
				if (allEntries != null)
				{
			        foreach (object entryObj in allEntries)
			        {                
			            var entry = CreateEntry(entryObj as Dictionary<string, object>);
			            mEntries.Add(entry);
						
						long timestamp = entry.GetTimestamp();
						if (timestamp > mMostRecentEntryTimestamp)
							mMostRecentEntryTimestamp = timestamp;
			        }
				}
			}
			
			mIsEntryListDirty = false;			
		}
		
		/// <summary>
		/// Overwrites any replay already stored under the identifier. Errors are swallowed, so the
		/// caller gets no sign of failure.
		/// </summary>
		public void AddReplay(string replayData, string identifier)
		{
			var dirname = GetReplayDirectory();
			var replayfilename = GetReplayFilename(identifier);
						
			try
			{
				if (!Directory.Exists(dirname))
				{
					Directory.CreateDirectory(dirname);
				}
		
				StreamWriter stream = new StreamWriter(replayfilename, false);
				if (stream != null)
				{
					stream.WriteLine(replayData);
					stream.Flush();
				}
				stream.Close();
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// For example, directory "replays/", prefix "mission_replay_" and identifier "42" give
		/// "replays/mission_replay_42.txt".
		/// </summary>
		protected string GetReplayFilename(string identifier)
		{
			var dirname = GetReplayDirectory();
			return Path.Combine(dirname, GetReplayFilePrefix() + identifier + REPLAY_FILE_SUFFIX);			
		}
		
		public void RemoveReplay(string identifier)
		{
			var replayfilename = GetReplayFilename(identifier);
			
			try
			{
				if (File.Exists(replayfilename))
				{
					File.Delete(replayfilename);
				}
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// Each entry serializes itself to a dictionary, and the dictionaries become one JSON array
		/// in list order.
		/// </summary>
		private string SerializeEntries()
		{			
			if ((mEntries == null) || 
				(mEntries.Count == 0))
			{
				return string.Empty;
			}
			
	        var dict = new List<Dictionary<string, object>>();    
			
	        foreach (var entry in mEntries)
	        {        	
	            dict.Add(entry.Serialize());
	        }
	        
	        return MiniJSON.Json.Serialize(dict);
		}
		
		/// <summary>
		/// Loads from disk on first access if Start has not run yet.
		/// </summary>
		public List<IGameplayLogEntry> Entries 
		{
			get 
			{
				if (mEntries == null)
				{
					LoadEntries();
				}
				return mEntries; 
			}
		}
		
		public long MostRecentEntryTimestamp
		{
			get { return mMostRecentEntryTimestamp; }
		}
	}
}
