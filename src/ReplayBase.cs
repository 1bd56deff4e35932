/*
 * Records gameplay as frame-stamped action events in a queue and replays them against a World.
 * RecordStart clears the queue and enqueues a Start event with the random seed and frame count.
 * RecordUnpauseZombies and RecordEnd then add further events, and SaveReplay turns the queue, the
 * night flag and the client and server versions into a JSON string. For playback, LoadReplay
 * rebuilds the queue from mReplayData, LoadReplayWorld applies the seed and clock offset from the
 * head event and deserializes mReplayWorld, and StartReplay switches playback on. Update then
 * hands each event to PlaybackEvent on the frame that event names.
 */
using MiniJSON;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ReplayBase : MonoBehaviour
{
	private static readonly string kReplayPath = "replays/";
    // Public Members
	public World World;
	// Protected Members
	protected Queue<ReplayActionEvent> mReplayActionEvents;
	/// <summary>
	/// Copy of the queue taken in StartReplay, so a queue drained by playback can be refilled by
	/// EndReplay or a later StartReplay.
	/// </summary>
	protected Queue<ReplayActionEvent> mReplayBackupActionEvents;
	protected int mReplayStartFrame;
	/// <summary>
	/// Advanced once per Update while playback is active and the world is not paused, then compared
	/// with each event's Frame.
	/// </summary>
	protected int mReplayCurrentFrame;
    protected bool mNightReplay;
	protected bool mReplayLoaded;
	protected bool mReplayActive;
	protected Dictionary<string,object> mReplayData;
	protected Dictionary<string, object> mReplayWorld;
	private static string ReplayDir = kReplayPath;
	private StreamWriter mOutputStream = null;

	// Event code

	public event ReplayEventHandler ReplayStarted = null;
	public event ReplayEventHandler ReplayEnded = null;

	public delegate void ReplayEventHandler(ReplayActionEvent action);
	protected void OnReplayStarted(ReplayActionEvent action)
	{
		if (ReplayStarted != null)
		{
			ReplayStarted(action);
		}
	}

	protected void OnReplayEnded(ReplayActionEvent action)
	{
		if (ReplayEnded != null)
		{
			ReplayEnded(action);
		}
	}

	public virtual void Start()
	{
		mReplayActionEvents = new Queue<ReplayActionEvent>();
		mReplayLoaded = false;
		mReplayActive = false;
		ReplayDir = AccountUtils.GetAccountDataPath() + kReplayPath;
	}

	private void Update()
	{
		if (mReplayActive && !World.EntityPause)
		{
			// Dispatches only events whose Frame equals the current frame exactly, so every event
			// stamped with the same frame runs in a single Update.
			while (mReplayActionEvents.Count > 0 && mReplayActionEvents.Peek().Frame == mReplayCurrentFrame)
			{
				ReplayActionEvent actionEvent = mReplayActionEvents.Dequeue();
				PlaybackEvent(actionEvent);
			}
			mReplayCurrentFrame++;
		}
	}

	public virtual void Reset()
	{
		mReplayActionEvents.Clear();
	}

	public void RecordEvent(ReplayActionEvent action)
	{
		mReplayActionEvents.Enqueue(action);
	}

	public virtual void PlaybackEvent(ReplayActionEvent action)
	{
		object value = null;

		switch (action.ReplayAction)
		{
			case ReplayAction.Start:
				// If FrameCount is absent, value stays null and Convert.ToInt32 returns 0.
				action.Arguments.TryGetValue("FrameCount", out value);
				int frameCount = Convert.ToInt32(value);
				World.FrameCount = frameCount;
				World.NavigationGrid.RefreshImmediate();
				OnReplayStarted(action);
				break;
			case ReplayAction.End:
					World.Pause();
					OnReplayEnded(action);
				break;
			case ReplayAction.UnpauseZombies:
				action.Arguments.TryGetValue("IDs", out value);
				List<object> ids = value as List<object>;
				// Recorded IDs are assigned by index, so the horde's units must be in the same
				// order as when recorded, and the list needs at least as many entries as there are
				// units.
				for (int i = 0; i < World.Horde.Units.Count; i++)
				{
					World.Horde.Units[i].ID = Convert.ToInt64(ids[i]);
				}
				World.Horde.Resume();
				break;
		}
	}

	public virtual void StartReplay()
	{
		if (mReplayActionEvents.Count == 0)
		{
			// An empty queue, for example after a full playback, is restored from the backup
			// before starting.
			mReplayActionEvents = new Queue<ReplayActionEvent>(mReplayBackupActionEvents);
		}

		mReplayActive = true;
		// Peek throws if the queue is empty. Playback time starts at the first event's frame, not
		// at zero.
		mReplayStartFrame = mReplayActionEvents.Peek().Frame;
		mReplayCurrentFrame = mReplayStartFrame;

		// Snapshot taken before Update starts dequeuing events.
		mReplayBackupActionEvents = new Queue<ReplayActionEvent>(mReplayActionEvents);
	}

	public virtual void EndReplay()
	{
		if ( mReplayActionEvents.Count == 0 )
		{
			mReplayActionEvents = new Queue<ReplayActionEvent>(mReplayBackupActionEvents);
		}

		mReplayActive = false;
	}

	public virtual IEnumerator LoadReplayWorld()
	{
		// The head event is expected to be the Start event that carries RandomSeed and,
		// optionally, Timestamp.
		ReplayActionEvent startAction = mReplayActionEvents.Peek();
		object value = null;

		startAction.Arguments.TryGetValue("RandomSeed", out value);
		int randomSeed = Convert.ToInt32(value);
		World.AIEngine.SetRandomSeed(randomSeed);

		if (startAction.Arguments.TryGetValue("Timestamp", out value))
		{
			long val = Convert.ToInt64(value);
			DateTime timestamp = ServerClock.ToDateTime(val);
			// For example, if now is 10:00 and the recorded timestamp is 09:00, the offset is one
			// hour. UnloadReplay clears it again.
			ServerClock.TimeOffset = ServerClock.Now - timestamp;
		}

		// The enumerator does not finish until world deserialization has completed.
		yield return StartCoroutine(World.DeserializeWorldDataDeferred(mReplayWorld, GetWorldEntityGroup()));
	}

	public bool LoadReplay()
	{
		if (mReplayData == null)
		{
			mReplayLoaded = false;
			return false;
		}

		object value;
		mReplayData.TryGetValue("Events", out value);
		// Requires an Events list, because DeserializeEventData runs foreach over the value it is
		// given.
		mReplayActionEvents = DeserializeEventData(value as List<object>);

        if (mReplayData.TryGetValue("Night", out value))
        {
            mNightReplay = Convert.ToBoolean(value);
        }
        else
        {
            mNightReplay = false;
        }

		mReplayLoaded = true;

		return true;
	}

	public void UnloadReplay()
	{
		ServerClock.TimeOffset = TimeSpan.Zero;
		mReplayActionEvents.Clear();
		mReplayLoaded = false;
		mReplayData = null;
		World.Unpause();
	}

	public string SaveReplay()
	{
		Dictionary<string, object> _replayData = new Dictionary<string, object>();
		_replayData.Add("Events", SerializeEventData());
        _replayData.Add("Night", CurrentGameMode.Instance.GameMode.IsNightNow());
        _replayData.Add("ClientCl", Version.ClientVersion);
        _replayData.Add("ServertCl", Version.ServerVersion);
		
		string replayText = Json.Serialize(_replayData);

		// Reset our replay object.
		mReplayData = null;
		return replayText;
	}

	public void RecordUnpauseZombies()
	{
		Dictionary<string, object> attributes = new Dictionary<string, object>();
		// Stored as longs, but after a MiniJSON round trip they come back as List<object>, which
		// is why PlaybackEvent converts each entry with Convert.ToInt64.
		List<long> ids = new List<long>();
		for (int i = 0; i < World.Horde.Units.Count; i++)
		{
			ids.Add(World.Horde.Units[i].ID);
		}
		attributes.Add("IDs", ids);
		ReplayActionEvent action = new ReplayActionEvent(ReplayAction.UnpauseZombies, attributes);
		RecordEvent(action);
	}

	public virtual void RecordStart(GameModeBase gameMode)
	{
		// Clears the queue so that the Start event is always the first event recorded.
		Reset();

		Dictionary<string, object> attributes = new Dictionary<string, object>();
		attributes.Add("RandomSeed", World.AIEngine.GetRandomSeed());
		attributes.Add("FrameCount", World.FrameCount);

		ReplayActionEvent action = new ReplayActionEvent(ReplayAction.Start, attributes);
		RecordEvent(action);
	}

	public void RecordEnd()
	{
		Dictionary<string, object> attributes = new Dictionary<string, object>();
		attributes.Add("FrameCountEnd", World.FrameCount);

		ReplayActionEvent action = new ReplayActionEvent(ReplayAction.End, attributes);
		RecordEvent(action);
	}

	protected List<object> SerializeEventData()
	{
		List<object> events = new List<object>();
		ReplayActionEvent[] actionEvents = mReplayActionEvents.ToArray();
		foreach (ReplayActionEvent action in actionEvents)
		{
			events.Add(action.Serialize());
		}
		return events;
	}

	protected Queue<ReplayActionEvent> DeserializeEventData(List<object> data)
	{
		Queue<ReplayActionEvent> eventQueue = new Queue<ReplayActionEvent>();
		foreach (object obj in data)
		{
			ReplayActionEvent action = new ReplayActionEvent();
			action.Deserialize(obj as Dictionary<string, object>);
			eventQueue.Enqueue(action);
		}
		return eventQueue;
	}

	protected ReplayActionEvent GetReplayActionEvent(ReplayAction replayAction)
	{
		// Iterates over a copy so the queue is left unchanged. Returns the first match in queue
		// order, or null if none matches.
		foreach (ReplayActionEvent action in mReplayActionEvents.ToArray())
		{
			if (action.ReplayAction == replayAction)
			{
				return action;
			}
		}
		return null;
	}

	protected virtual EntityGroup GetWorldEntityGroup()
	{
		return EntityGroup.Build;
	}

	protected virtual string GetReplayFile()
	{
		return "replay.txt";
	}

	// Accessors

	public bool IsNightReplay()
	{
		// Loads the replay on first use so that the night flag reflects mReplayData.
		if (!mReplayLoaded)
		{
			LoadReplay();
		}
		return mNightReplay;
	}

	public bool ReplayActive { get { return mReplayActive; } }

	public int Duration
	{
		get
		{
			if (!mReplayLoaded)
			{
				return 0;
			}

			ReplayActionEvent end = GetReplayActionEvent(ReplayAction.End);
			// Integer seconds, for example End frame 1900, start frame 100 and 30 frames per
			// second give 1800 / 30 = 60. A remainder is truncated.
			return (end.Frame - mReplayStartFrame) / World.GameFramesPerSecond;
		}
	}

	public bool ReplayLoaded { get { return mReplayLoaded; } }
}
