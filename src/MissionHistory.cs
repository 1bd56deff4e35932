/*
 * Keeps one entry per mission id in a single dictionary, each entry holding a dispatch count and a
 * last completion time. Dispatch counts are raised by IncrementMissionDispatchCount and completion
 * times are set separately. Deserialize rebuilds the whole table from a dictionary keyed by
 * mission id strings. The activation hooks do nothing.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// This class keeps track of how often each mission was dispatched and when it was last completed.
/// </summary>
public class MissionHistory : ActivatedBehavior
{
    protected override void OnActivated() { }
    protected override void OnDeactivated() { }

    public bool HasAnyMissionBeenDispatched()
    {
        // This counts entries, not dispatches, so an entry created by SetLastCompletionTime or
        // loaded with a count of 0 also makes it true.
        return mMissionHistory.Count > 0;
    }

    public int MissionDispatchCount()
    {
        int count = 0;
        foreach (KeyValuePair<int, MissionHistoryEntry> kvp in mMissionHistory)
        {
            // Sum of every mission's count.
            count += kvp.Value.Count;
        }
        return count;
    }

    public int MissionDispatchCount(MissionInfo mission)
    {
        return MissionDispatchCount(mission.Id);
    }

    public int MissionDispatchCount(int missionId)
    {
        if (mMissionHistory.ContainsKey(missionId))
        {
            return mMissionHistory[missionId].Count;
        }
        return 0;
    }

    public void IncrementMissionDispatchCount(MissionInfo mission)
    {
        // A first dispatch creates the entry with count 1 and DateTime.MinValue.
        // GetLastCompletionTime returns that same value for an unknown id, so both cases read as
        // never completed.
        if (mMissionHistory.ContainsKey(mission.Id))
        {
            mMissionHistory[mission.Id].Count++;
        }
        else
        {
            // this is the first time we can through this path so set an invalid date
            mMissionHistory.Add(mission.Id, new MissionHistoryEntry(1, DateTime.MinValue));
        }
    }

    public DateTime GetLastCompletionTime(int missionId)
    {
        if (mMissionHistory.ContainsKey(missionId))
        {
            return mMissionHistory[missionId].LastCompletionTime;
        }

        return DateTime.MinValue;
    }

    public void SetLastCompletionTime(int missionId, DateTime lastCompletionTime)
    {
        if (mMissionHistory.ContainsKey(missionId))
        {
            mMissionHistory[missionId].LastCompletionTime = lastCompletionTime;
        }
        else
        {
            // Completing a mission that has no entry creates one with count 1, so the completion
            // also counts as one dispatch.
            mMissionHistory.Add(missionId, new MissionHistoryEntry(1, lastCompletionTime));
        }
    }

    public void ResetMissionHistory()
    {
        mMissionHistory.Clear();
    }

    public void Deserialize(Dictionary<string, object> historyObject)
    {
        // Loading replaces all current history rather than merging into it.
        ResetMissionHistory();

        foreach (KeyValuePair<string, object> kvp in historyObject)
        {
            try
            {
                // A key that isn't a number throws FormatException, and one outside int range
                // throws OverflowException. Both are caught below, and only that entry is skipped.
                int missionId = Convert.ToInt32(kvp.Key);
                int count = 0;
                DateTime time = DateTime.MinValue;

                Dictionary<string, object> tmpDictionary = kvp.Value as Dictionary<string, object>;
                object tmp = null;

                // count
                if (tmpDictionary.TryGetValue("count", out tmp))
                {
                    count = Convert.ToInt32(tmp);
                }

                // last completion time
                if (tmpDictionary.TryGetValue("lastCompletionTime", out tmp))
                {
                    time = ServerClock.ToDateTime(Convert.ToInt64(tmp));
                }

                // Keys that parse to the same id, such as "7" and "07", make Add throw
                // ArgumentException, so only the first is kept. A missing count loads as 0 and a
                // missing time loads as MinValue.
                mMissionHistory.Add(missionId, new MissionHistoryEntry(count, time));
            }
            catch (ArgumentException)
            {
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }
    }

    private class MissionHistoryEntry
    {
        public int Count;
        public DateTime LastCompletionTime;

        public MissionHistoryEntry(int count, DateTime lastCompletionTime)
        {
            Count = count;
            LastCompletionTime = lastCompletionTime;
        }
    }

    //
    // member variables
    //
    private Dictionary<int, MissionHistoryEntry> mMissionHistory = new Dictionary<int, MissionHistoryEntry>();
}
