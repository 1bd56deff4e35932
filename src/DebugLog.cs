/*
 * Writes lines tagged with a category, and optionally a time stamp, to a timestamped text file,
 * with an optional echo to the Unity console. When verbose replay logging is on, some categories
 * are also copied unformatted into separate raid, mission and replay files. It is a lazily created
 * singleton: the category flags and the main stream are set up only when mEnabled is true, and Log
 * checks mEnabled before touching either. Calls to the public Log methods are compiled out unless
 * UNITY_EDITOR or SUNDOWN_DEBUG is defined, and Cleanup flushes and closes all four streams.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class DebugLog
{
	public readonly static string LOG_FILE_NAME = "sundown_log_";
	public readonly static string LOG_DIR_NAME = "log/";

	/// <summary>
	/// Only the console echo is cut to this many characters; the file keeps the full line.
	/// </summary>
	private const int MaxPayloadChars = 10000;

	public enum Category
	{
		System,
		Missions,
		Network,
		Telemetry,
		SimText,        // Information about text getting written to the GUI
		Scripting,      // Information about faults and new instructions for encounter scripting
		ScriptingVerbose,
		ZombieGeneration,
		Gameplay,
		Raid, 			// General raid stuff
		Random,
		Render,
		Replay,
		Damage,
		Pathfinding,
		AI,
		Inbox,
		Nimble,
		Audio,
		GameServices,
		EditorPipeline,
		MobileAppTracking,
		TestAutomationClient,
	}

	private enum LogType
	{
		Info,
		Warning,
		Error,
	}

	private static DebugLog sInstance;



	public static DebugLog Instance
	{
		get
		{
			if(sInstance == null)
			{
				sInstance = new DebugLog();
			}

			return sInstance;
		}
	}

	/// <summary>
	/// With Append false, an existing file with the same name is overwritten, for example a second
	/// stream opened within the same second.
	/// </summary>
	public bool Append = false;
	public bool EchoToConsole = false;

	public string LogDir = LOG_DIR_NAME;
	public string LogFile = LOG_FILE_NAME;
	public bool AddTimeStamp = true;

	/// <summary>
	/// Controls both opening the raid, mission and replay streams and copying lines into them.
	/// </summary>
	public bool EnableVerboseReplayLogging = false;
	// The log file for the current battle/raid/mission
	public string RaidFile = "raid_";
	public string MissionFile = "mission_";
	public string ReplayFile = "replay_";

	private bool mEnabled = false;	
	private Dictionary<Category, bool> mCategoryEnabledFlags;
	private StreamWriter mOutputStream;
	private StreamWriter mRaidStream;
	private StreamWriter mMissionStream;
	private StreamWriter mReplayStream;

	// Verbose streams
	private bool mRaidLogEnabled = false;
	private bool mMissionLogEnabled = false;
	private bool mReplayLogEnabled = false;
	
	private DebugLog()
	{
		if(mEnabled)
		{			
			mCategoryEnabledFlags = new Dictionary<Category, bool>();
			// Every category starts enabled. The list below then switches some off, and debug
			// builds switch a few back on, Nimble among them.
			foreach(Category category in Enum.GetValues(typeof(Category)))
			{
				mCategoryEnabledFlags.Add(category, true);
			}

			mCategoryEnabledFlags[Category.Telemetry] = false;
			mCategoryEnabledFlags[Category.SimText] = false;
			mCategoryEnabledFlags[Category.Scripting] = false;
			mCategoryEnabledFlags[Category.ScriptingVerbose] = false;
			mCategoryEnabledFlags[Category.Random] = false;
			mCategoryEnabledFlags[Category.Replay] = false;
			mCategoryEnabledFlags[Category.Damage] = false;
			mCategoryEnabledFlags[Category.Gameplay] = false;
			mCategoryEnabledFlags[Category.Pathfinding] = false;
			mCategoryEnabledFlags[Category.AI] = false;
			mCategoryEnabledFlags[Category.Raid] = false;
			mCategoryEnabledFlags[Category.Nimble] = false;
			mCategoryEnabledFlags[Category.Audio] = false;
			
			// Debug build categories
			if(UnityEngine.Debug.isDebugBuild)
			{
				mCategoryEnabledFlags[Category.MobileAppTracking] = true;	
				mCategoryEnabledFlags[Category.System] = true;
				mCategoryEnabledFlags[Category.Network] = true;
				mCategoryEnabledFlags[Category.Nimble] = true;
				mCategoryEnabledFlags[Category.GameServices] = true;
			}

			CreateLogStream();
		}
	}

	public void ResetLogStream()
	{
		CloseStream(ref mOutputStream);
		CreateLogStream();
	}

	private void CreateLogStream()
	{
		if(mEnabled)
		{
			// Creates a log file that log to. Uses the current time as the file name.						
			LogFile = LOG_FILE_NAME + DateTime.Now.Year + "_" + DateTime.Now.Month.ToString ("D2") 
				+ "_" + DateTime.Now.Day.ToString ("D2") + "_" + DateTime.Now.Hour.ToString ("D2") + "_" + DateTime.Now.Minute.ToString ("D2") 
					+ "_" + DateTime.Now.Second.ToString ("D2") + ".txt";

			// Try to save logs in the account data path (which is also where game data is)
			if( SundownEncryptedPlayerPrefs.HasAccountId() )
			{
				// Logs go under the account data path when an account id exists, otherwise under
				// the persistent data path.
				LogDir = AccountUtils.GetAccountDataPath() + LOG_DIR_NAME;
			}
			else
			{
				LogDir = UnityEngine.Application.persistentDataPath + "/" + LOG_DIR_NAME;
			}
			
			// Check our directory
			if(!Directory.Exists(LogDir))
			{
				Directory.CreateDirectory(LogDir);
			}				
			
			// Create the log file
			mOutputStream = new StreamWriter(Path.Combine(LogDir, LogFile), Append);		
		}
	}

	private bool CategoryEnabled(Category category)
	{
		return mCategoryEnabledFlags[category];
	}

	public void SetCategoryEnabled(Category category, bool enabled)
	{
		mCategoryEnabledFlags[category] = enabled;
	}

	public bool RaidLogEnabled
	{
		get { return mRaidLogEnabled; }
		// Setting this closes any open stream. When set to true with verbose logging on, it opens
		// a new timestamped file, so each true assignment starts a fresh file.
		set 
		{
			mRaidLogEnabled = value;

			CloseStream(ref mRaidStream);

			if( value && EnableVerboseReplayLogging )
			{
				mRaidStream = CreateVerboseLogStream(RaidFile);
			}
		}
	}
	
	public bool MissionLogEnabled
	{
		get { return mMissionLogEnabled; }
		set 
		{
			mMissionLogEnabled = value;

			CloseStream(ref mMissionStream);

			if( value && EnableVerboseReplayLogging )
			{
				mMissionStream = CreateVerboseLogStream(MissionFile);
			}
		}
	}

	public bool ReplayLogEnabled
	{
		get { return mReplayLogEnabled; }
		set 
		{
			mReplayLogEnabled = value;

			CloseStream(ref mReplayStream);

			if( value && EnableVerboseReplayLogging )
			{
				mReplayStream = CreateVerboseLogStream(ReplayFile);
			}
		}
	}

	public bool Enabled 
	{
		get { return mEnabled; }
	}

	/// <summary>
	/// The Conditional attributes remove the call, including evaluation of its arguments, from
	/// callers compiled without either symbol.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("SUNDOWN_DEBUG")]
	public void Log(Category category, string message)
	{                
		Log(LogType.Info, category, message);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("SUNDOWN_DEBUG")]
	public void LogWarning(Category category, string message)
	{
		Log (LogType.Warning, category, message);
	}
	
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("SUNDOWN_DEBUG")]
	public void LogError(Category category, string message)
	{
		Log (LogType.Error, category, message);
	}

	private void LogVerboseReplayData(Category category, string message)
	{
		// Only these categories are copied. The lines are written before the category and time
		// prefixes are added, and each one is flushed straight away.
		if( category == Category.AI ||
		   category == Category.Damage ||
		   category == Category.Random ||
		   category == Category.Replay ||
		   category == Category.Pathfinding ||
		   category == Category.Raid ||
		   category == Category.Missions )
				{
			if (ReplayLogEnabled) {
				mReplayStream.WriteLine (message);
				mReplayStream.Flush ();
			}
			
			if( RaidLogEnabled )
			{
				mRaidStream.WriteLine( message );
				mRaidStream.Flush();
			}

			if( MissionLogEnabled )
			{
				mMissionStream.WriteLine( message );
				mMissionStream.Flush();
			}
		}
	}
	
	public void Cleanup()
	{
		CloseStream(ref mOutputStream);
		CloseStream(ref mRaidStream);
		CloseStream(ref mMissionStream);
		CloseStream(ref mReplayStream);
	}
	
	/// <summary>
	/// Passing by ref lets the caller's field be set to null, so a second close does nothing and
	/// the properties can later reopen the stream.
	/// </summary>
	private void CloseStream(ref StreamWriter stream)
	{
		if(stream != null)
		{
			stream.Flush();
			stream.Close();
			stream = null;
		}
	}

	// A plain formatted line for the verbose replay logs; callers check EnableVerboseReplayLogging.
	public void WriteLineFormat(string format, params object[] args)
	{
		// Tagged Pathfinding so the line passes the category filter in LogVerboseReplayData; it
		// skips the mEnabled check and the category flags.
		LogVerboseReplayData(Category.Pathfinding, string.Format(format, args));
	}

	private void Log (LogType type, Category category, string message)
	{
		// mEnabled is tested first, so the flags dictionary, which exists only when enabled, is
		// never read otherwise.
		if(mEnabled && CategoryEnabled(category))
		{
			if( EnableVerboseReplayLogging )
			{
				if (ReplayLogEnabled || RaidLogEnabled || MissionLogEnabled) {
					LogVerboseReplayData (category, message);				
				}		
			}
			
			// Append the category
			message = "[" + category.ToString () + "] " + message;
			
			// Append the time stamp
			if(AddTimeStamp)
			{		
				// Get the current time		
				DateTime timeObj = DateTime.Now;				
				
				// Format it (just use 24 hour format both here and on the server)
				// note: this is format result to (15:17:45) (3 PM - 17 minutes - and 45 seconds)
				message = string.Format("[{0:H:mm:ss}] {1}", timeObj, message);
			}

			// After Cleanup the main stream is null. The line then misses the file and a Unity
			// warning is written instead, but the console echo still runs.
			if (mOutputStream != null) {
				mOutputStream.WriteLine (message);
				mOutputStream.Flush ();
			} else {
				UnityEngine.Debug.LogWarning ("[DebugLog] Attempted to log after stream has been destroyed.");
			}
			
			if(EchoToConsole)
			{
				switch(type)
				{
				case LogType.Info:
					UnityEngine.Debug.Log(message.Substring (0, UnityEngine.Mathf.Min(message.Length, MaxPayloadChars)));
					break;
				case LogType.Warning:
					UnityEngine.Debug.LogWarning(message.Substring(0, UnityEngine.Mathf.Min(message.Length, MaxPayloadChars)));
					break;
				case LogType.Error:
					UnityEngine.Debug.LogError(message.Substring(0, UnityEngine.Mathf.Min(message.Length, MaxPayloadChars)));				
					break;
				}
			}							
		}
	}
	

	/// <summary>
	/// Opens the file in LogDir, which CreateLogStream sets and creates. The name carries the same
	/// second-resolution timestamp as the main log.
	/// </summary>
	private StreamWriter CreateVerboseLogStream(string baseFilename)
	{
		string filenameWithTimestamp = 
			baseFilename +
				DateTime.Now.Year + "_" + DateTime.Now.Month.ToString ("D2") 
					+ "_" + DateTime.Now.Day.ToString ("D2") + "_" + DateTime.Now.Hour.ToString ("D2") + "_" + DateTime.Now.Minute.ToString ("D2") 
					+ "_" + DateTime.Now.Second.ToString ("D2") + ".txt";
		
		return new StreamWriter(Path.Combine(LogDir, filenameWithTimestamp), Append);	
	}
}
