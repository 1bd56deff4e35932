/*
 * Records raid replays and plays them back on top of ReplayBase. While recording, RecordStart
 * stores one Start event with the seed, levels and zombie times, and RecordUnitPlacement stores
 * one PlaceUnit event per deployment. On playback, LoadReplayWorld reads those Start arguments and
 * PlaybackEvent rebuilds each placed unit through UnitFactory and PlaceRaider.
 * RequestRaidReplayData takes the stored raid result from the offensive or defensive raid log, or
 * else from the server, and RequestNameData then resolves both player names from the cache or the
 * server. Each name path ends in OnSuccessfullyDeserialized and a switch to the RaidReplay game
 * mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using TorviVia;
using MiniJSON;

public class RaidReplay : ReplayBase
{
    #region Member Variables

    /// <summary>
    /// Used by PlaybackEvent: the factory builds each recorded unit and PlaceRaider puts it on its
    /// cell.
    /// </summary>
    public UnitFactory UnitFactory;
    public PlaceRaider PlaceRaider;

    /// <summary>
    /// Set only by DeserializeRaidResult from a string raidId; it keys the replay stored back into
    /// a raid log and is written again by SerializeRaidResult.
    /// </summary>
    private string mRaidId = null;
    /// <summary>
    /// Both account ids hold debug placeholders from Start until DeserializeRaidResult replaces
    /// them; RequestNameData looks both up in the name cache.
    /// </summary>
    private string mRaiderId = null;
    private string mRaideeId = null;
    /// <summary>
    /// Null until RequestNameData runs; both become "---" when the name request fails or returns
    /// incomplete data.
    /// </summary>
    private string mRaiderName = null;
    private string mRaideeName = null;
    /// <summary>
    /// -1 means no raider level was recorded; LoadReplayWorld and Reset both fall back to it.
    /// </summary>
    private int mRaiderLevel = -1;
    /// <summary>
    /// Starts at 0, but LoadReplayWorld sets -1 when the Start event lacks it; Reset leaves it
    /// unchanged.
    /// </summary>
    private int mRaidHeroLevel;
    /// <summary>
    /// Both zombie times come from the Start event and are DateTime.MinValue when it lacks them.
    /// </summary>
    private DateTime mLastZombieGenerationTime;
    private DateTime mZombieGenerationTime;
    /// <summary>
    /// The army manifests are kept exactly as passed to RequestRaidReplayData and are only exposed
    /// through properties here.
    /// </summary>
    private ArmyManifest mExpendedUnits;
    private ArmyManifest mRemainingUnits;
    /// <summary>
    /// Returned by GetReplayFile for the base class.
    /// </summary>
    private readonly string kReplayFile = "raid_replay.txt";

    #endregion

    #region Properties

    public string RaiderName
    {
        get { return mRaiderName; }
    }

    public string RaideeName
    {
        get { return mRaideeName; }
    }

    public int RaiderLevel
    {
        get { return mRaiderLevel; }
    }

    public int RaidHeroLevel
    {
        get { return mRaidHeroLevel; }
    }

    public DateTime LastZombieGenerationTime
    {
        get { return mLastZombieGenerationTime; }
    }

    public DateTime ZombieGenerationTime
    {
        get { return mZombieGenerationTime; }
    }

    public ArmyManifest ExpendedUnits
    {
        get { return mExpendedUnits; }
    }

    public ArmyManifest RemainingUnits
    {
        get { return mRemainingUnits; }
    }

    public string RaidId
    {
        get { return mRaidId; }
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised once per PlaceUnit event played back, after the unit is placed, with the recorded
    /// UnitType string, which is null if absent.
    /// </summary>
    public delegate void PlaceUnitReplayEventHandler(string unitType);
    public event PlaceUnitReplayEventHandler PlaceUnitReplayEvent;

    #endregion

    #region Replay Overrides

    public override void Start()
    {
        // The base start runs first; the placeholder ids stay until DeserializeRaidResult reads
        // real ones.
        base.Start();
        mRaiderId = "DebugRaider";      // This is a temporary kludge which should never be visible to users.
        mRaideeId = "DebugRaidee";      // All raidees (zombie raids as well) *should* have raid ids.  
    }

    public override IEnumerator LoadReplayWorld()
    {
        // The head event is expected to be the Start event written by RecordStart; its arguments
        // are read here without removing it, before the base load runs.
        ReplayActionEvent startAction = mReplayActionEvents.Peek();
        object value = null;

        // Each value is optional; Convert accepts whichever numeric type the JSON parser produced,
        // so a stored 7 becomes 7 whether it arrives as long or double.
        if (startAction.Arguments.TryGetValue ("RaiderLevel", out value))
        {
            mRaiderLevel = Convert.ToInt32(value);
        }
        else
        {
            mRaiderLevel = -1;
        }

        if (startAction.Arguments.TryGetValue("RaidHeroLevel", out value))
        {
            mRaidHeroLevel = Convert.ToInt32(value);
        }
        else
        {
            mRaidHeroLevel = -1;
        }

        if (startAction.Arguments.TryGetValue("LastZombieGenerationTime", out value))
        {
            // These timestamps were written with ServerClock.ToTimestamp in RecordStart and are
            // turned back into DateTime here.
            mLastZombieGenerationTime = ServerClock.ToDateTime(Convert.ToInt64(value));
        }
        else
        {
            mLastZombieGenerationTime = DateTime.MinValue;
        }

        if (startAction.Arguments.TryGetValue("ZombieGenerationTime", out value))
        {
            mZombieGenerationTime = ServerClock.ToDateTime(Convert.ToInt64(value));
        }
        else
        {
            mZombieGenerationTime = DateTime.MinValue;
        }

        // The base load starts only after these fields are set, and this coroutine waits for it to
        // finish.
        yield return StartCoroutine(base.LoadReplayWorld());
    }

    public override void PlaybackEvent(ReplayActionEvent action)
    {
        object value = null;
        // Only PlaceUnit needs extra work here; every action, PlaceUnit included, still reaches
        // the base playback at the end.
        switch (action.ReplayAction)
        {
            case ReplayAction.PlaceUnit:
                // TryGetValue sets value to null on a missing key and Convert turns null into 0 or
                // false, so a missing coordinate puts the unit on row or column 0. The coordinates
                // were recorded as strings, so Convert parses the text.
                action.Arguments.TryGetValue("CurrentCellX", out value);
                float currentX = Convert.ToSingle(value);
                action.Arguments.TryGetValue("CurrentCellY", out value);
                float currentY = Convert.ToSingle(value);

                action.Arguments.TryGetValue("Level", out value);
                int level = Convert.ToInt32(value);
                action.Arguments.TryGetValue("Group", out value);
                int group = Convert.ToInt32(value);
                action.Arguments.TryGetValue("UnitType", out value);
                // A missing or non-string type gives null; heroes don't use it below, but for
                // other units it goes straight to UnitFactory.
                string unitType = value as string;
                action.Arguments.TryGetValue("ID", out value);
                long unitID = Convert.ToInt64(value);
                action.Arguments.TryGetValue("Hero", out value);
                // A missing Hero flag reads as false, so the event is replayed as a regular unit.
                bool isHero = Convert.ToBoolean(value);            

                Vector2 cell = new Vector2(currentX, currentY);
                UnitBase unit = null;

                if (isHero)
                {
                    action.Arguments.TryGetValue("Name", out value);
                    string name = Convert.ToString(value);

                    // The rebuilt hero carries only the recorded level and name and is always
                    // created as a Raider hero.
                    HeroStats stats = new HeroStats();
                    stats.Level = level;
                    stats.Name = name;

                    unit = UnitFactory.CreateHero(Hero.HeroType.Raider, stats, cell, (EntityGroup)group);
                    // CreateHero takes no id, so the recorded id is assigned afterwards to match
                    // what CreateUnit receives directly.
                    unit.ID = unitID;
                }
                else
                {
                    unit = UnitFactory.CreateUnit(unitType, level, cell, (EntityGroup)group, unitID);
                }
                // Both branches place the new unit on the recorded cell before listeners are
                // notified.
                PlaceRaider.ReplayPlaceUnit(unit, cell);

                // Notify anyone who is keeping track of the deployment of troops.
                if (PlaceUnitReplayEvent != null)
                    PlaceUnitReplayEvent (unitType);

                break;

            default:
                break;
        }
        // Runs for every action type after the switch.
        base.PlaybackEvent (action);
    }

    #endregion

    #region Replay Recording

    public override void RecordStart(GameModeBase gameMode)
    {
        // Reset runs the base reset and returns the raider level to -1 before the Start event is
        // recorded.
        Reset();

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("RandomSeed", World.AIEngine.GetRandomSeed());
        data.Add("Timestamp", ServerClock.ToTimestamp(ServerClock.Now));
        // gameMode must be a RaidModeBase; any other type makes the as cast null and this line
        // throws.
        data.Add("RaiderLevel", (gameMode as RaidModeBase).RaiderTownHallLevel);
        data.Add("RaidHeroLevel", World.LocalRaidHeroStats.Level);
        data.Add("FrameCount", World.FrameCount);       
        // LastZombieGenerationTime comes from World.TimeStamp, while ZombieGenerationTime and
        // Timestamp both take the current server time; LoadReplayWorld reads these keys back.
        data.Add("LastZombieGenerationTime", ServerClock.ToTimestamp(World.TimeStamp)); 
        data.Add("ZombieGenerationTime", ServerClock.ToTimestamp(ServerClock.Now)); 

        // The event constructor stamps the current World.FrameCount.
        ReplayActionEvent action = new ReplayActionEvent(ReplayAction.Start, data);
        RecordEvent(action);
    }

    public void RecordUnitPlacement(UnitBase unit, Vector2 cell)
    {
        // Keys must match those PlaybackEvent reads; coordinates are stored as strings, the rest
        // as numbers and a bool.
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("CurrentCellX", cell.x.ToString());
        data.Add("CurrentCellY", cell.y.ToString());
        data.Add("UnitType", unit.EntityDefinition.Name);
        data.Add("Level", unit.EntityDefinition.Level);
        data.Add("Group", (int)unit.EntityState.EntityGroup);
        data.Add("ID", unit.ID);

        bool isHero = unit.IsOfType(EntityType.Hero);
        data.Add("Hero", isHero);
        // Only heroes carry a Name, which playback puts into the rebuilt hero's stats.
        if (isHero)
        {
            // Relies on IsOfType(EntityType.Hero) meaning the unit is a Hero instance; otherwise
            // hero is null here.
            Hero hero = (unit as Hero);
            data.Add("Name", hero.Stats.Name);
        }

        ReplayActionEvent action = new ReplayActionEvent(ReplayAction.PlaceUnit, data);
        RecordEvent(action);
    }
    #endregion

    #region Replay Requests
    public void RequestRaidReplayData(RaidLogEntry raidLogEntry)
    {
        // Uses the log entry's unique identifier as the raid id and passes on its two army
        // manifests.
        RequestRaidReplayData(raidLogEntry.GetUniqueIdentifier(), raidLogEntry.ExpendedUnits, raidLogEntry.RemainingArmy);
    }
    
    public void RequestRaidReplayData(string raidId, ArmyManifest expendedUnits, ArmyManifest remainingUnits)
    {
        // Marks the base replay as not loaded before any new data arrives.
        mReplayLoaded = false;
        mExpendedUnits = expendedUnits;
        mRemainingUnits = remainingUnits;
        bool requestData = false;
   
        // The offensive log is checked before the defensive one, and only the first that holds a
        // replay is used.
        if (World.OffensiveRaidLogManager.HasReplay(raidId))
        {
            requestData = DeserializeRaidResult(World.OffensiveRaidLogManager.GetReplayData(raidId));
        }
        else if (World.DefensiveRaidLogManager.HasReplay(raidId))
        {
            requestData = DeserializeRaidResult(World.DefensiveRaidLogManager.GetReplayData(raidId));
        }
        
        // Local data that deserializes completely skips the server; missing or incomplete local
        // data falls through to a server request for the same raid id.
        if (requestData)
        {
            RequestNameData();
        }
        else
        {
            EternalRequestGetRaidResult request = new EternalRequestGetRaidResult(raidId);
            request.RequestSucceeded += RaidResultRequest_RequestSucceeded;
            request.RequestFailed += RaidResultRequest_RequestFailed;
            // The result arrives later through one of the two handlers below.
            ServerRequestManager.Instance.Enqueue(request);
        }
    }

    private void RaidResultRequest_RequestSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        // Both handlers detach from the request so it keeps no reference to this object.
        sender.RequestSucceeded -= RaidResultRequest_RequestSucceeded;
        sender.RequestFailed -= RaidResultRequest_RequestFailed;

        // If the server result is incomplete nothing further happens: no names are requested and
        // no mode switch occurs.
        bool success = DeserializeRaidResult(e.ParsedResponse);        
        if (success)
        {
            RequestNameData();
        }
    }

    /// <summary>
    /// A failed fetch only detaches; the replay stays unloaded and the mode does not change.
    /// </summary>
    private void RaidResultRequest_RequestFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.RequestSucceeded -= RaidResultRequest_RequestSucceeded;
        sender.RequestFailed -= RaidResultRequest_RequestFailed;
    }

    /// <summary>
    /// Builds the same five-key shape DeserializeRaidResult reads, with replay data and world
    /// nested as JSON strings, so a stored replay can be read back from a raid log.
    /// </summary>
    private string SerializeRaidResult()
    {
        Dictionary<string, object> raidResult = new Dictionary<string, object>();
        raidResult.Add("replayData", Json.Serialize(mReplayData));
        raidResult.Add("world", Json.Serialize(mReplayWorld));
        raidResult.Add("raidId", mRaidId);
        raidResult.Add("raiderId", mRaiderId);
        raidResult.Add("raideeId", mRaideeId);

        return Json.Serialize(raidResult);
    }

    /// <summary>
    /// Every key is checked even after a failure, so present fields are still assigned, and the
    /// result is true only when all five are valid. For example, a result missing only raideeId
    /// sets the other four fields, leaves mRaideeId as it was and returns false.
    /// </summary>
    private bool DeserializeRaidResult(Dictionary<string, object> raidResult)
    {
        bool success = true;
        object value = null;

        if (raidResult.TryGetValue("replayData", out value))
        {
            // The nested value must be a JSON object string; anything else leaves mReplayData null
            // and marks failure.
            mReplayData = Json.Deserialize(value as string) as Dictionary<string, object>;
            if (mReplayData == null)
            {
                success = false;
            }
        }
        else
        {
            success = false;
        }

        if (raidResult.TryGetValue("world", out value))
        {
            mReplayWorld = Json.Deserialize(value as string) as Dictionary<string, object>;
            if (mReplayWorld == null) success = false;
        }
        else
        {
            success = false;
        }

        // Ids must be actual strings; a number under the same key counts as missing.
        if (raidResult.TryGetValue("raidId", out value) && value is string)
        {
            mRaidId = value as string;
        }
        else
        {
            success = false;
        }

        if (raidResult.TryGetValue("raiderId", out value) && value is string)
        {
            mRaiderId = value as string;
        }
        else
        {

            success = false;
        }

        if (raidResult.TryGetValue("raideeId", out value) && value is string)
        {
            mRaideeId = value as string;
        }
        else
        {
            success = false;
        }

        return success;
    }

    private void OnSuccessfullyDeserialized()
    {
        // Loads the deserialized replay before it is saved back.
        LoadReplay();
        
        // Stores the serialized result in the offensive log when that log has this raid but no
        // replay, otherwise in the defensive log under the same rule, so a fetched replay need not
        // be requested again; at most one log is updated.
        if (World.Instance.OffensiveRaidLogManager.HasEntry(mRaidId) && 
            !World.Instance.OffensiveRaidLogManager.HasReplay(mRaidId))
        {
            World.Instance.OffensiveRaidLogManager.AddReplay(SerializeRaidResult(), mRaidId);
        }
        else if (World.Instance.DefensiveRaidLogManager.HasEntry(mRaidId) &&
            !World.Instance.DefensiveRaidLogManager.HasReplay(mRaidId))
        {
            World.Instance.DefensiveRaidLogManager.AddReplay(SerializeRaidResult(), mRaidId);
        }
    }

    private void RequestNameData()
    {
        // GetName returns null for unknown ids, so a null here marks a name still to fetch. For
        // example, a cached raider and an unknown raidee put only the raidee id in the list.
        mRaiderName = World.UserNameCache.GetName(mRaiderId);
        mRaideeName = World.UserNameCache.GetName(mRaideeId);
        List<string> accountIdList = new List<string>();

        // Only add the account ID if we don't have it cached.
        if (mRaiderName == null)
        {
            accountIdList.Add(mRaiderId);
        }
        if (mRaideeName == null)
        {
            accountIdList.Add(mRaideeId);
        }

        // With both names cached, the replay loads and the mode switches at once, without a server
        // call.
        if (accountIdList.Count == 0)
        {
            OnSuccessfullyDeserialized();
            CurrentGameMode.Instance.TransitionToMode(GameModeType.RaidReplay);
        }
        else
        {
            EternalRequestGetUserName request = new EternalRequestGetUserName(accountIdList);
            request.RequestSucceeded += UserNameRequest_RequestSucceeded;
            request.RequestFailed += UserNameRequest_RequestFailed;
            // The flow resumes in one of the user name handlers below.
            ServerRequestManager.Instance.Enqueue(request);
        }
    }

    private void UserNameRequest_RequestSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.RequestSucceeded -= UserNameRequest_RequestSucceeded;
        sender.RequestFailed -= UserNameRequest_RequestFailed;

        // Any incomplete name response replaces both names with "---", even one that was found.
        bool deserializeSuccess = DeserializeNameData(e.ResponsePayload);
        if (!deserializeSuccess)
        {
            // If the deserialize failed, means that one or both users may not have names.
            // Just put "---" in the uitext objects.
            mRaiderName = "---";
            mRaideeName = "---";
        }
        // Success and failure of parsing both go on to load the replay and switch mode.
        OnSuccessfullyDeserialized();
        CurrentGameMode.Instance.TransitionToMode(GameModeType.RaidReplay);
    }

    private void UserNameRequest_RequestFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.RequestSucceeded -= UserNameRequest_RequestSucceeded;
        sender.RequestFailed -= UserNameRequest_RequestFailed;
        // If the request fails, means that one or both users may not have names.
        // Just put "---" in the uitext objects.
        mRaiderName = "---";
        mRaideeName = "---";

        // A failed name request still loads the replay, so playback does not depend on names.
        OnSuccessfullyDeserialized();
        CurrentGameMode.Instance.TransitionToMode(GameModeType.RaidReplay);
    }

    private bool DeserializeNameData(string data)
    {
        // Both names start from the cache, so any name that neither the cache nor the response
        // supplies stays null and causes a false return.
        mRaiderName = World.UserNameCache.GetName(mRaiderId);
        mRaideeName = World.UserNameCache.GetName(mRaideeId);

        // A payload that isn't a JSON object, or that lacks a names object, returns false.
        Dictionary<string, object> nameResponse = Json.Deserialize(data) as Dictionary<string, object>;

        if (nameResponse != null)
        {
            object value = null;

            if (nameResponse.TryGetValue("names", out value))
            {
                Dictionary<string, object> dictionary = value as Dictionary<string, object>;

                if (dictionary != null)
                {
                    // A key equal to the raider id sets the raider name and every other key sets
                    // the raidee name. For example, names {A: Ann, B: Bob} with raider id A give
                    // raider Ann and raidee Bob; if several keys differ from the raider id, the
                    // last one read wins.
                    foreach (KeyValuePair<string, object> pair in dictionary)
                    {
                        if (pair.Key == mRaiderId)
                        {
                            mRaiderName = pair.Value.ToString();
                        }
                        else
                        {
                            mRaideeName = pair.Value.ToString();
                        }
                    }

                    // An empty name counts as missing here, just like null.
                    return (!String.IsNullOrEmpty(mRaiderName) && !String.IsNullOrEmpty(mRaideeName));
                }
            }
        }

        return false;
    }

    #endregion

    #region Private Methods

    public override void Reset()
    {
        // Only the raider level is restored; the other raid fields keep their values.
        base.Reset();
        mRaiderLevel = -1;
    }

    protected override EntityGroup GetWorldEntityGroup()
    {
        // Replay world entities are placed in the Raidee group.
        return EntityGroup.Raidee;
    }

    protected override string GetReplayFile()
    {
        return kReplayFile;
    }
    #endregion
}
