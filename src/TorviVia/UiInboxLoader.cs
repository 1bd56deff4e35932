/*
 * Fetches new raid logs from the server, adds them to the offensive and defensive log managers,
 * then looks up participant names and replay availability before raising RaidLogsLoaded.
 * OnEnteredBuildMode decides whether to call CheckServer, and the raid log response goes to
 * DeserializeRaidLog. That method queues a name request (skipped when every name is cached) and a
 * replay status request. Two completion flags ensure the event fires only after both have
 * finished. Startup alert popups and the missed attacks screen are also driven from here.
 */
using UnityEngine;

namespace TorviVia
{
    public class UiInboxLoader : ActivatedBehavior
    {
        /// <summary>
        /// PlayerPrefs key holding the ID of the last alert whose OK button was pressed; before any
        /// press the key is absent and PlayerPrefs.GetInt returns 0.
        /// </summary>
        private const string INBOX_LAST_VIEWED_ALERT_MESSAGE_ID_PLAYER_PREFS_KEY = "InboxLastViewedAlertMessageId";
        public delegate void RaidLogsLoadedEventHandler(UiInboxLoader sender, System.EventArgs args);

        /// <summary>
        /// Raised by whichever of the name sync or replay status sync finishes second; if either
        /// request fails, it is not raised for that round.
        /// </summary>
        public event RaidLogsLoadedEventHandler RaidLogsLoaded;
        protected virtual void OnRaidLogsLoaded()
        {
            // Invoking an event with no subscribers would throw a NullReferenceException, so the
            // null check is needed.
            if (RaidLogsLoaded != null)
            {
                RaidLogsLoaded(this, System.EventArgs.Empty);
            }
        }

        protected override void OnActivated()
        {
            // Also called from OnEnteredBuildMode, so the cached references are ready whichever
            // entry point runs first.
            Initialize();
        }

        protected override void OnDeactivated()
        {

        }

        //Initializes variables.
        private void Initialize()
        {
            // Both managers are cached together with the world, so they are only null while mWorld
            // is null.
            if (mWorld == null)
            {
                mWorld = World.Instance;
                mOffensiveRaidLogManager = mWorld.OffensiveRaidLogManager;
                mDefensiveRaidLogManager = mWorld.DefensiveRaidLogManager;
            }
            if (mUiNavigator == null)
            {
                // Looks the navigator up by object name; if no object named UINavigator exists,
                // GetComponent is called on null and throws.
                mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
            }
        }

        /// <summary>
        /// Entry point for each return to build mode; forceCheckForRaids skips the five-minute
        /// throttle below.
        /// </summary>
        public void OnEnteredBuildMode(bool forceCheckForRaids)
        {
            Initialize();

            //Check for announcement messages
            //only check at startup, we don't want messages popping up on the player in real time
            if (!mHasDoneInitialSync)
            {
                // mHasDoneInitialSync becomes true inside CheckServer during this same call, so
                // alerts are shown only on the first call for this instance.
                CheckAlertMessages();
            }

            //Determine whether or not to check the server
            if (!mHasDoneInitialSync || forceCheckForRaids)
            {
                CheckServer();
            }
            else if (mLastServerCheckTimestamp + TIME_BETWEEN_SERVER_CHECKS < ServerClock.Now)
            {
                // The throttle is TIME_BETWEEN_SERVER_CHECKS (five minutes): with the last check
                // at T, a call at T+4m does nothing and a call at T+5m1s queues a request.
                CheckServer();
            }
        }

        //Checks the server for activity that might warrant changes to the inbox buttons
        private void CheckServer()
        {
            // Uses the newer of the two managers' latest timestamps. For example, defensive 1000
            // and offensive 1200 give 1200, so the request asks from 1201, just past the newest
            // entry held.
            long latestTimestamp = (mDefensiveRaidLogManager.MostRecentEntryTimestamp > mOffensiveRaidLogManager.MostRecentEntryTimestamp ? mDefensiveRaidLogManager.MostRecentEntryTimestamp : mOffensiveRaidLogManager.MostRecentEntryTimestamp);
            EternalRequestGetRaidLog raidLogRequest = new EternalRequestGetRaidLog(mWorld.GetOwnerId(), latestTimestamp + 1);
            raidLogRequest.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(RaidLogRequest_RequestSucceeded);
            raidLogRequest.RequestFailed += new ServerRequest.RequestFailedEventHandler(RaidLogRequest_RequestFailed);
            ServerRequestManager.Instance.Enqueue(raidLogRequest);
            // Stamped when the request is queued, so the throttle also counts from a request that
            // later fails.
            mLastServerCheckTimestamp = ServerClock.Now;
            mHasDoneInitialSync = true;

            // Reads the previous LastRaidLogRequestTime before OnRaidNameSyncComplete overwrites
            // it with now. CheckMissedAttacks compares defensive entries against this snapshot.
            mLastRaidLogRequestTime = ServerClock.ToDateTime(World.Instance.ScriptManager.GetScriptVariable("LastRaidLogRequestTime"));
        }

        //Response handlers for raid log request
        private void RaidLogRequest_RequestSucceeded(ServerRequest sender, RequestResultEventArgs e)
        {
            // Detaches both handlers so the finished request no longer references this loader.
            sender.RequestSucceeded -= RaidLogRequest_RequestSucceeded;
            sender.RequestFailed -= RaidLogRequest_RequestFailed;

            // Restarts the throttle window from the moment the response arrived.
            mLastServerCheckTimestamp = ServerClock.Now;
            DeserializeRaidLog(e.ResponsePayload);
        }

        /// <summary>
        /// Nothing is retried and mHasDoneInitialSync stays true, so the next attempt waits for the
        /// throttle or a forced check.
        /// </summary>
        private void RaidLogRequest_RequestFailed(ServerRequest sender, RequestResultEventArgs e)
        {
            sender.RequestSucceeded -= RaidLogRequest_RequestSucceeded;
            sender.RequestFailed -= RaidLogRequest_RequestFailed;
        }

        /// <summary>
        /// Returns false if the text is not a JSON object or either raid list fails to parse. A
        /// failing offRaids stops before defRaids is read and before the follow-up requests are
        /// queued. A missing key simply skips that section.
        /// </summary>
        public bool DeserializeRaidLog(string jsonText)
        {
            var jsonData = MiniJSON.Json.Deserialize(jsonText) as System.Collections.Generic.Dictionary<string, object>;
            if (jsonData != null)
            {
                object raidsObject = null;
                if (jsonData.TryGetValue("offRaids", out raidsObject))
                {
                    //Offensive raid logs
                    System.Collections.Generic.List<object> offRaids = raidsObject as System.Collections.Generic.List<object>;
                    // If offRaids is not a JSON array, the as-cast yields null and ParseRaidList
                    // returns false.
                    if (ParseRaidList(offRaids, mOffensiveRaidLogManager))
                    {
                        // WriteEntries runs only after the whole list has been added, sorted and
                        // de-duplicated.
                        mOffensiveRaidLogManager.WriteEntries();
                    }
                    else
                    {
                        return false;
                    }
                }
                
                if (jsonData.TryGetValue("defRaids", out raidsObject))
                {
                    //Defensive raid logs
                    System.Collections.Generic.List<object> defRaids = raidsObject as System.Collections.Generic.List<object>;
                    if (ParseRaidList(defRaids, mDefensiveRaidLogManager))
                    {
                        mDefensiveRaidLogManager.WriteEntries();
                        // Any new defensive raid arms the missed attacks check, which is consumed
                        // in OnRaidNameSyncComplete; an empty list disarms it.
                        mShouldShowMissedAttacks = defRaids.Count > 0;
                    }
                    else
                    {
                        return false;
                    }
                }

                //Get names of raid participants
                //Check nameCache first
                System.Collections.Generic.List<string> accountIdsToFetchNamesFor = new System.Collections.Generic.List<string>();
                // All entries held by both managers are scanned, not only the ones just received,
                // so older entries with uncached names are included too.
                foreach (RaidLogEntry entry in mWorld.OffensiveRaidLogManager.Entries)
                {
                    if (entry != null)
                    {
                        CheckForCachedUserNames(entry, accountIdsToFetchNamesFor);
                    }
                }

                foreach (RaidLogEntry entry in mWorld.DefensiveRaidLogManager.Entries)
                {
                    if (entry != null)
                    {
                        CheckForCachedUserNames(entry, accountIdsToFetchNamesFor);
                    }
                }

                //Do a request if we didn't have a name for every participant
                mIsNameRequestComplete = false;
                // Both flags are reset before any request is queued. When all names are cached,
                // OnRaidNameSyncComplete runs at once, and RaidLogsLoaded still waits for the
                // replay request.
                mIsReplayStatusRequestComplete = false;

                if (accountIdsToFetchNamesFor.Count == 0)
                {
                    // Every raider and raidee name is already cached, so the name half completes
                    // without a server round trip.
                    OnRaidNameSyncComplete();
                }
                else
                {
                    EternalRequestGetUserName namesRequest = new EternalRequestGetUserName(accountIdsToFetchNamesFor);
                    namesRequest.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(UserNameRequest_RequestSucceeded);
                    namesRequest.RequestFailed += new ServerRequest.RequestFailedEventHandler(UserNameRequest_RequestFailed);
                    ServerRequestManager.Instance.Enqueue(namesRequest);
                }

                // Always queued on success, even when both managers are empty.
                RequestRaidReplayStatus();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false on a null list, a non-object item or an entry that fails to deserialize.
        /// Entries added before the failing item stay in the manager and are not sorted.
        /// </summary>
        private bool ParseRaidList(System.Collections.Generic.List<object> raidList, RaidLogManager raidLogManager)
        {
            if (raidList != null)
            {
                foreach (object item in raidList)
                {
                    if (item is System.Collections.Generic.Dictionary<string, object>)
                    {
                        RaidLogEntry entry = new RaidLogEntry(item as System.Collections.Generic.Dictionary<string, object>);
                        if (entry.WasSuccessfullyDeserialized)
                        {
                            raidLogManager.AddEntry(entry);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // Sorting must come first because RemoveDuplicateRaidLogs only compares
                // neighbouring entries.
                raidLogManager.SortEntries();
                RemoveDuplicateRaidLogs(raidLogManager);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Collects, in manager order, defensive raids that started after the previous request
        /// time, up to three. With five such raids, only the first three are shown.
        /// </summary>
        private void CheckMissedAttacks()
        {
            System.Collections.Generic.List<RaidLogEntry> missedAttacks = new System.Collections.Generic.List<RaidLogEntry>();
            foreach (RaidLogEntry raidLogEntry in mDefensiveRaidLogManager.Entries)
            {
                if (raidLogEntry != null && raidLogEntry.StartDateTime > mLastRaidLogRequestTime)
                {
                    missedAttacks.Add(raidLogEntry);
                    // Caps the missed attacks screen at three entries.
                    if (missedAttacks.Count >= 3)
                    {
                        break;
                    }
                }
            }

            if (missedAttacks.Count > 0)
            {
                mUiNavigator.ShowMissedAttacksScreen(missedAttacks);
            }
        }

        private void CheckAlertMessages()
        {
            // Alerts are fetched relative to the last acknowledged ID, and one popup is shown for
            // each alert.
            System.Collections.Generic.List<InboxMessageDefinition> alertMessages = InboxMessageModel.Instance().GetUnviewedAlertMessages(PlayerPrefs.GetInt(INBOX_LAST_VIEWED_ALERT_MESSAGE_ID_PLAYER_PREFS_KEY));

            foreach (InboxMessageDefinition alert in alertMessages)
            {
                // All popups are opened inside the loop, so the stored ID is that of the alert
                // whose OK was pressed last.
                Navigator.ShowPopupGeneric(
                    LocalizationUtil.LocPrint(alert.MessageTitleId),
                    LocalizationUtil.LocPrint(alert.MessageBodyId),
                    true,
                    false,
                    new GenericPopup.GenericPopupOption[]
                    {
                        new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), delegate(int index) { PlayerPrefs.SetInt(INBOX_LAST_VIEWED_ALERT_MESSAGE_ID_PLAYER_PREFS_KEY, alert.ID); })
                    });
            }
        }

        //Response handlers for username request
        private void UserNameRequest_RequestSucceeded(ServerRequest sender, RequestResultEventArgs e)
        {
            // Detaches both handlers from the finished name request.
            sender.RequestSucceeded -= UserNameRequest_RequestSucceeded;
            sender.RequestFailed -= UserNameRequest_RequestFailed;

            DeserializeUserNamesFromServer(e.ResponsePayload);
            // Name sync is marked complete even if the payload could not be parsed.
            OnRaidNameSyncComplete();
        }

        /// <summary>
        /// The name flag stays false, so this round raises no RaidLogsLoaded, shows no missed
        /// attacks and does not update LastRaidLogRequestTime.
        /// </summary>
        private void UserNameRequest_RequestFailed(ServerRequest sender, RequestResultEventArgs e)
        {
            sender.RequestSucceeded -= UserNameRequest_RequestSucceeded;
            sender.RequestFailed -= UserNameRequest_RequestFailed;
        }

        //Response handlers for raid replay status request
        private void RaidReplayStatusRequest_RequestSucceeded(ServerRequest sender, RequestResultEventArgs e)
        {
            // Detaches both handlers from the finished replay status request.
            sender.RequestSucceeded -= RaidReplayStatusRequest_RequestSucceeded;
            sender.RequestFailed -= RaidReplayStatusRequest_RequestFailed;

            // Replay status is parsed, and entries with expired replays are pruned, before the
            // completion flag is set.
            DeserializeReplayStatusFromServer(e.ResponsePayload);
            OnRaidReplayStatusSyncComplete();
        }

        /// <summary>
        /// The replay flag stays false, so RaidLogsLoaded is not raised for this round.
        /// </summary>
        private void RaidReplayStatusRequest_RequestFailed(ServerRequest sender, RequestResultEventArgs e)
        {
            sender.RequestSucceeded -= RaidReplayStatusRequest_RequestSucceeded;
            sender.RequestFailed -= RaidReplayStatusRequest_RequestFailed;
        }
        
        /// <summary>
        /// The missed attacks check and the timestamp save depend only on the name sync, not on the
        /// replay status.
        /// </summary>
        private void OnRaidNameSyncComplete()
        {
            mIsNameRequestComplete = true;
            if (mIsReplayStatusRequestComplete) 
            {
                OnRaidLogsLoaded();
            }

            if (mShouldShowMissedAttacks)
            {
                // The flag is cleared first, so each batch of new defensive raids triggers the
                // screen at most once.
                mShouldShowMissedAttacks = false;
                CheckMissedAttacks();
            }
            // Saves now as a timestamp cast to int; the next CheckServer reads it back as the
            // cut-off for missed attacks.
            World.Instance.ScriptManager.SetPersistentScriptVariable("LastRaidLogRequestTime", (int)ServerClock.ToTimestamp(ServerClock.Now));
        }

        private void OnRaidReplayStatusSyncComplete()
        {
            mIsReplayStatusRequestComplete = true;
            if (mIsNameRequestComplete)
            {
                OnRaidLogsLoaded();
            }
        }

        /// <summary>
        /// Returns true only when a names object is present; the cache is written even if it added
        /// nothing.
        /// </summary>
        public bool DeserializeUserNamesFromServer(string jsonText)
        {
            var jsonData = MiniJSON.Json.Deserialize(jsonText) as System.Collections.Generic.Dictionary<string, object>;
            if (jsonData != null)
            {
                object namesObject = null;
                if (jsonData.TryGetValue("names", out namesObject))
                {
                    System.Collections.Generic.Dictionary<string, object> namesDictionary = namesObject as System.Collections.Generic.Dictionary<string, object>;
                    if (namesDictionary != null)
                    {
                        foreach (System.Collections.Generic.KeyValuePair<string, object> entry in namesDictionary)
                        {
                            // check if the user name has already been added, ie., came down or put in the cache from a previous raidlog request
                            if (!mWorld.UserNameCache.HasName(entry.Key))
                            {
                                // Names already in the cache are kept, and the server value is
                                // converted with Convert.ToString.
                                mWorld.UserNameCache.AddName(entry.Key, System.Convert.ToString(entry.Value));
                            }
                        }

                        mWorld.UserNameCache.WriteNames();
                        return true;
                    }
                }
            }
            
            return false;
        }

        public bool DeserializeReplayStatusFromServer(string jsonText)
        {
            // Cleared before parsing, so the map reflects only the latest response, or is left
            // empty if parsing fails.
            mReplayStatusMap.Clear();
            var jsonData = MiniJSON.Json.Deserialize(jsonText) as System.Collections.Generic.Dictionary<string, object>;
            if (jsonData != null)
            {
                object statusesObject = null;
                if (jsonData.TryGetValue("status", out statusesObject))
                {
                    System.Collections.Generic.Dictionary<string, object> statusesDictionary = statusesObject as System.Collections.Generic.Dictionary<string, object>;
                    if (statusesDictionary != null)
                    {
                        foreach (System.Collections.Generic.KeyValuePair<string, object> pair in statusesDictionary)
                        {
                            string raidId = System.Convert.ToString(pair.Key);
                            // A JSON boolean converts directly; a string must read true or false,
                            // or Convert.ToBoolean throws.
                            bool replayStatus = System.Convert.ToBoolean(pair.Value);
                            
                            if (replayStatus)
                            {
                                // Only raids with an available replay are stored, so a missing key
                                // in ReplayStatusMap means no replay or no status.
                                mReplayStatusMap[raidId] = replayStatus;
                            }
                            else
                            {
                                // remove logs from the managers for replays that have expired
                                mOffensiveRaidLogManager.RemoveReplay(raidId);
                                mDefensiveRaidLogManager.RemoveReplay(raidId);
                            }
                        }
                        
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Adds each of the raider and raidee IDs at most once, and only if the name cache lacks
        /// it; Contains is a linear scan.
        /// </summary>
        private void CheckForCachedUserNames(RaidLogEntry entry, System.Collections.Generic.List<string> accountIdsToFetchNamesFor)
        {
            if (!mWorld.UserNameCache.HasName(entry.RaiderId) && !accountIdsToFetchNamesFor.Contains(entry.RaiderId))
            {
                accountIdsToFetchNamesFor.Add(entry.RaiderId);
            }
            if (!mWorld.UserNameCache.HasName(entry.RaideeId) && !accountIdsToFetchNamesFor.Contains(entry.RaideeId))
            {
                accountIdsToFetchNamesFor.Add(entry.RaideeId);
            }
        }

        private void RequestRaidReplayStatus()
        {
            //Gather raid ids
            System.Collections.Generic.List<string> raidIds = new System.Collections.Generic.List<string>(mDefensiveRaidLogManager.Entries.Count + mOffensiveRaidLogManager.Entries.Count);
            // Defensive IDs come first, then offensive; nulls are skipped and duplicates are not
            // removed.
            foreach (RaidLogEntry entry in mDefensiveRaidLogManager.Entries)
            {
                if (entry != null)
                {
                    raidIds.Add(entry.RaidId);
                }
            }
            
            foreach (RaidLogEntry entry in mOffensiveRaidLogManager.Entries)
            {
                if (entry != null)
                {
                    raidIds.Add(entry.RaidId);
                }
            }

            // Its response is handled by RaidReplayStatusRequest_RequestSucceeded and
            // RaidReplayStatusRequest_RequestFailed.
            EternalRequestGetRaidReplayStatus replayRequest = new EternalRequestGetRaidReplayStatus(raidIds);
            replayRequest.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(RaidReplayStatusRequest_RequestSucceeded);
            replayRequest.RequestFailed += new ServerRequest.RequestFailedEventHandler(RaidReplayStatusRequest_RequestFailed);
            ServerRequestManager.Instance.Enqueue(replayRequest);
        }

        public void ShowInboxScreen()
        {
            // Opens the inbox unconditionally, unlike the button handler below.
            Navigator.ShowInboxScreen(this);
        }

        // Called by the onPress part of the inbox button
        public void OnOpenInboxButtionPressed()
        {
            // Ignores the press while any screen or popup is already open.
            if (!Navigator.AreScreensOrPopupsOpen())
            {
                Navigator.ShowInboxScreen(this);
            }
        }

        /// <summary>
        /// Keeps the first of each run of equal identifiers. For example, A,A,A,B gives A,B: i=0
        /// and i=1 both match, so the second and third A are queued.
        /// </summary>
        private void RemoveDuplicateRaidLogs(RaidLogManager manager)
        {
            System.Collections.Generic.List<IGameplayLogEntry> entriesToRemove = new System.Collections.Generic.List<IGameplayLogEntry>();
            int listLength = manager.Entries.Count;
            for (int i = 0; i < listLength - 1; i++)
            {
                if (manager.Entries[i].GetUniqueIdentifier() == manager.Entries[i + 1].GetUniqueIdentifier())
                {
                    entriesToRemove.Add(manager.Entries[i + 1]);
                }
            }

            // Removal happens after the loop, so indices and listLength stay valid while
            // comparing.
            manager.RemoveEntries(entriesToRemove);
        }

        private RaidLogManager mOffensiveRaidLogManager = null;
        private RaidLogManager mDefensiveRaidLogManager = null;

        /// <summary>
        /// Minimum gap between unforced server checks.
        /// </summary>
        static System.TimeSpan TIME_BETWEEN_SERVER_CHECKS = new System.TimeSpan(0, 5, 0);
        World mWorld = null;
        UiNavigator mUiNavigator = null;
        /// <summary>
        /// Holds default(DateTime) until the first check, which is never throttled because
        /// mHasDoneInitialSync is false.
        /// </summary>
        System.DateTime mLastServerCheckTimestamp;
        bool mHasDoneInitialSync = false;
        bool mIsNameRequestComplete = false;
        bool mIsReplayStatusRequestComplete = false;
        /// <summary>
        /// Stores only the raids whose replay is available, filled by
        /// DeserializeReplayStatusFromServer.
        /// </summary>
        System.Collections.Generic.Dictionary<string, bool> mReplayStatusMap = new System.Collections.Generic.Dictionary<string, bool>();
        /// <summary>
        /// The setter discards assignments, and callers get the live dictionary that is cleared on
        /// each replay response.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, bool> ReplayStatusMap { get { return mReplayStatusMap; } set {} }
        /// <summary>
        /// Assigned from outside; used for the inbox screen and alert popups, while the missed
        /// attacks screen goes through mUiNavigator.
        /// </summary>
        public UiNavigator Navigator;
        /// <summary>
        /// Starts at ServerClock time zero and is replaced in CheckServer before CheckMissedAttacks
        /// can run.
        /// </summary>
        System.DateTime mLastRaidLogRequestTime = ServerClock.ToDateTime(0);
        /// <summary>
        /// Set by a non-empty defensive raid list and consumed once in OnRaidNameSyncComplete.
        /// </summary>
        bool mShouldShowMissedAttacks = false;
    }
}
