/*
 * Runs the raid game mode: finding an opponent, letting the player browse that town for a limited
 * time, playing the raid, and reporting the results. Opponent IDs come from a server candidate
 * list fetched by LoadNextList, stored reversed in mOpponentList and taken from the front by
 * LoadNextOpponent, which requests that opponent's game data; an empty list triggers a new fetch,
 * and a failed request moves on to the next candidate. Showing the transition overlay raises
 * ShowComplete, which calls LoadNextOpponent, so "Next" and the debug shortcut both search by
 * showing the overlay. UI proxy events subscribed in OnActivated and removed in OnDeactivated move
 * RaidState through Browsing, Raiding, Rescuing and Summary. StartRaid resets randomness and ids
 * before replay recording, and CompleteRaid posts the report, replay and telemetry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using MiniJSON;

using TorviVia;
using Telemetry;

public class RaidMode : RaidModeBase
{
	/// <summary>
	/// Raised at the end of OnWorldLoaded, once an opponent's town is loaded and browsing has
	/// begun, with this mode as sender.
	/// </summary>
	public delegate void NextOpponentEventHandler(RaidModeBase sender);
	public event NextOpponentEventHandler NextOpponentLoaded;
	protected void OnNextOpponentLoaded()
	{
		if (NextOpponentLoaded != null)
		{
			NextOpponentLoaded(this);
		}
	}

    /// <summary>
    /// Selection HUD that shows the browse and raid countdowns; looked up once in Awake from the UI
    /// content manager.
    /// </summary>
    protected RaidSelectionHud mRaidSelectionHud;

	/// <summary>
	/// Queue of candidate opponent IDs, consumed from index 0. It is cleared when the bunker level
	/// changes, when a raid completes, and when a tutorial or debug override replaces it.
	/// </summary>
	private List<string> mOpponentList = new List<string>();
	/// <summary>
	/// ID of the opponent whose data was last requested. CancelCurrentRaid uses it to send a
	/// release request, and it is nulled afterwards so that request is sent at most once per
	/// opponent.
	/// </summary>
	private string mCurrentRaideeID = null;
	/// <summary>
	/// Number of "Next" presses since activation; it decides whether an extra search cost is shown
	/// and is reported in telemetry.
	/// </summary>
	private int mNumSearches = 0;
	private RaidGameplayStatTracker mGameplayStatTracker = null;
	private RaidGameplayStats mGameplayStats = null;
	
	/// <summary>
	/// When set in a debug build, this single opponent ID replaces the server candidate list.
	/// </summary>
	public string OverrideOpponent;
	/// <summary>
	/// Set when a candidate-list request or an opponent-data request is canceled, so
	/// OnApplicationPause can retry that step when the app resumes.
	/// </summary>
	private bool mCandidateListCanceled;
	private bool mOpponentLockCanceled;

	public override GameModeType GetGameModeType()
	{
		return GameModeType.Raid;
	}
	
	public override string GetGameModeString()
	{
		return "Raid";
	}

	protected override void Awake()
	{
		base.Awake();		
        mRaidSelectionHud = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_RAID_SELECTION).GetComponent<RaidSelectionHud>();
		ReplayEnabled = true;

		// In debug builds an inspector value wins, and the PlayerPrefs key is used only when the
		// field is empty.
		if(Debug.isDebugBuild)
		{
			if(String.IsNullOrEmpty(OverrideOpponent))
			{
				string debugOverrideOpponent = PlayerPrefs.GetString("DEBUG_RaidOverrideOpponent");
				if(!String.IsNullOrEmpty(debugOverrideOpponent))
				{
					OverrideOpponent = debugOverrideOpponent;
				}
			}
		}

	}

	protected override void OnActivated()
	{
		// Candidates fetched for another bunker level are discarded; this check runs before
		// base.OnActivated.
		if (mBunkerLevel != World.Bunker.Level)
		{
			mOpponentList.Clear();
		}

		base.OnActivated();

		//deduct cost to search for an opponent
		mUserStartingAmmoResourceTotal.Amount -= mOpponentSearchAmmoCost;

		//grab a list of all available opponents and load the first one's data
		mTransitionOverlay.ShowComplete += ModeTransitionOverlay_ShowComplete;
		World.ScriptManager.RaidModeActivated(this);
		// Calls the handler directly so opponent loading starts now, without waiting for the
		// overlay's ShowComplete.
		ModeTransitionOverlay_ShowComplete(this, EventArgs.Empty);

		// Subscribe to UI events
		if(mUiEventProxy != null)
		{
			mUiEventProxy.RaidStartRequested += OnStartButtonPressed;
		}
		if(mUiEventProxy != null)
		{
			mUiEventProxy.RaidCancelRequested += OnCancelButtonPressed;
		}
		if(mUiEventProxy != null)
		{
			mUiEventProxy.RaidNextRequested += OnNextButtonPressed;
		}
		if(mUiEventProxy != null)
		{
			mUiEventProxy.RaidTimerExpired += OnTimerExpired;
		}

		// The search count starts at zero for each activation, so the first opponent is not
		// treated as a repeat search.
		mNumSearches = 0;
		mTransitionOverlay.Show(this, false);

		DebugMenu.Instance.RegisterDebugMenuItem("Raid", "Show Self", DEBUG_FetchRaiderTown, true);
	}

	/// <summary>
	/// Searching again means showing the overlay, whose ShowComplete handler calls
	/// LoadNextOpponent; the counter is raised so the next browse shows one extra search cost.
	/// </summary>
	public void OnNextButtonPressed()
	{
		State = RaidState.State_Loading;
		mTransitionOverlay.Show(this, false);
		mNumSearches++;
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIRaidSearchAgain, null);
	}

	/// <summary>
	/// This does not start the raid directly; it records the request in mPendingRaidStart and
	/// reports the search count, with startedRaid true.
	/// </summary>
	public void OnStartButtonPressed()
	{
		SendSearchAgainTelemetry(true);
		mPendingRaidStart = true;
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIRaidStart, null);
	}

	/// <summary>
	/// During a raid, cancel only moves to Rescuing. In any other state, the locked opponent is
	/// released and the mode returns to build mode.
	/// </summary>
	public void OnCancelButtonPressed()
	{
		if (State == RaidState.State_Raiding)
		{
			State = RaidState.State_Rescuing;
		}
		else
		{
			SendSearchAgainTelemetry(false);
			CancelCurrentRaid();	//Cancel the current opponent
			CurrentGameMode.TransitionToBuildMode();
		}

		mRaidHud.Hide();
        mRaidSelectionHud.CancelRaiding();
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIRaidEnd, null);
	}
	
	/// <summary>
	/// The timer's meaning depends on the state. When browsing time runs out, the raid starts
	/// automatically, once. When raid time runs out, the mode goes to Rescuing, and when rescue
	/// time runs out, to Summary.
	/// </summary>
	public void OnTimerExpired()
	{
		if (State == RaidState.State_Browsing)
		{
			if (!mPendingRaidStart)
			{
				SendSearchAgainTelemetry(true);
				mPendingRaidStart = true;
			}
		}
		else if (State == RaidState.State_Raiding)
		{
			State = RaidState.State_Rescuing;
		}
		else if (State == RaidState.State_Rescuing)
		{
			State = RaidState.State_Summary;
		} 
	}

	protected override void OnDeactivated()
	{
		base.OnDeactivated();
		
        if (null != mRaidSelectionHud)
        {
            mRaidSelectionHud.CancelRaiding();
        }

		// Unsubscribe to UI events
		if(mUiEventProxy != null)
		{
			mUiEventProxy.RaidStartRequested -= OnStartButtonPressed;
		}
		if(mUiEventProxy != null)
		{
			mUiEventProxy.RaidCancelRequested -= OnCancelButtonPressed;
		}
		if(mUiEventProxy != null)
		{
			mUiEventProxy.RaidNextRequested -= OnNextButtonPressed;
		}
		if(mUiEventProxy != null)
		{
			mUiEventProxy.RaidTimerExpired -= OnTimerExpired;
		}
		World.ScriptManager.RaidModeDeactivated(this);
		
		DebugMenu.Instance.UnregisterDebugMenuItem("Raid", "Show Self");
	}

	public override void BeforeTransition()
	{
		base.BeforeTransition();
		// Pending world changes are flushed before leaving. Removing the ShowComplete handler
		// stops later overlay shows from loading opponents after the transition.
		World.ServerSync.Flush();		//flushes any changes made to the world before leaving
		mTransitionOverlay.ShowComplete -= this.ModeTransitionOverlay_ShowComplete;
	}

	private void ModeTransitionOverlay_ShowComplete(object sender, EventArgs e)
	{
		LoadNextOpponent();
	}

	/// <summary>
	/// One-shot handler added in OnWorldLoaded. It removes itself first so each world load deducts
	/// at most once.
	/// </summary>
	private void ModeTransitionOverlay_HideComplete(object sender, EventArgs e)
	{
		mTransitionOverlay.HideComplete -= this.ModeTransitionOverlay_HideComplete;

		if (mNumSearches > 0)
		{
			mRaidHud.StartingUserAmmoResourceTotal.Amount -= mOpponentSearchAmmoCost;
		}
	}

	protected override void SetupSummaryState()
	{
		base.SetupSummaryState();

        mRaidSelectionHud.RaidingEnded();
	}

	//---------------------------------- load opponent list management ---------------------------------------------------
	private void LoadOverrideOpponent()
	{
		// Only debug builds honour the override; elsewhere this does nothing.
		if(Debug.isDebugBuild)
		{
			mOpponentList.Clear();
			mOpponentList.Add(OverrideOpponent);
			LoadNextOpponent();
		}
	}

	/// <summary>
	/// Unity calls this with false when the app resumes. Any request canceled while paused is
	/// retried: the candidate list first, otherwise the opponent data.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(!pauseStatus)
		{
			if(mCandidateListCanceled)
			{
				LoadNextList();
			}
			else if (mOpponentLockCanceled)
			{
				LoadNextOpponent();
			}
		}
	}

	private void LoadNextList()
	{
		mCandidateListCanceled = false;

		// A non-empty debug override skips the server fetch and queues just that ID.
		if(Debug.isDebugBuild && OverrideOpponent != null && OverrideOpponent.Length > 0)
		{
			LoadOverrideOpponent();
			return;
		}

		State = RaidState.State_Loading;
		//Fetch a list of potential raid opponents			

		ServerRequest getRaidCandidates = new ServerRequest(ServerRequest.Method.GET, "/gamedata/raid");
		getRaidCandidates.RequestSucceeded += RaidCandidateListRequestSucceeded;
		getRaidCandidates.RequestFailed += RaidCandidateListRequestFailed;
		getRaidCandidates.RequestCanceled += RaidCandidateListRequestCanceled;	
		
		ServerRequestManager.Instance.Enqueue(getRaidCandidates);	
		
	}

	/// <summary>
	/// Expects a JSON object with a "candidates" array. Each entry becomes a string, and the list
	/// is reversed so the last candidate is tried first: ["a","b","c"] is stored as ["c","b","a"],
	/// and "c" is loaded next.
	/// </summary>
	private void RaidCandidateListRequestSucceeded(ServerRequest sender, RequestResultEventArgs e)
	{

		// Handlers are detached in every outcome (success, failure, cancel) so the request holds
		// no reference to this mode.
		sender.RequestSucceeded -= RaidCandidateListRequestSucceeded;
		sender.RequestFailed -= RaidCandidateListRequestFailed;
		sender.RequestCanceled -= RaidCandidateListRequestCanceled;

        Dictionary<string, object> raidCandidateListResponse = Json.Deserialize(e.ResponsePayload) as Dictionary<string, object>;
        
		object raidCandidatedList = null;
		raidCandidateListResponse.TryGetValue("candidates", out raidCandidatedList);

		List<object> raidCandidateList = raidCandidatedList as List<object>;
		
		mOpponentList.Clear();
		foreach(object raidCandidate in raidCandidateList)
		{
			mOpponentList.Add(Convert.ToString(raidCandidate));
		}
		mOpponentList.Reverse();
		LoadNextOpponent();
	}

	/// <summary>
	/// If the list cannot be fetched, the overlay is hidden, the mode returns to build mode and a
	/// localized error popup is shown.
	/// </summary>
	private void RaidCandidateListRequestFailed(ServerRequest sender, RequestResultEventArgs e)
	{
		sender.RequestSucceeded -= RaidCandidateListRequestSucceeded;
		sender.RequestFailed -= RaidCandidateListRequestFailed;
		sender.RequestCanceled -= RaidCandidateListRequestCanceled;

        mTransitionOverlay.Hide(this);
        CurrentGameMode.TransitionToBuildMode();
        mUINavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_RAID_CANDIDATE_LIST_FAILED_TITLE"),
			                              LocalizationUtil.LocPrint("TXT_POPUP_RAID_CANDIDATE_LIST_FAILED_MESSAGE"),
			                              false,
			                              true);
	}

	private void RaidCandidateListRequestCanceled(ServerRequest sender)
	{
		sender.RequestSucceeded -= RaidCandidateListRequestSucceeded;
		sender.RequestFailed -= RaidCandidateListRequestFailed;
		sender.RequestCanceled -= RaidCandidateListRequestCanceled;

		mCandidateListCanceled = true;
	}

	/// <summary>
	/// Takes the next candidate and requests its game data. Data arriving ends in OnWorldLoaded
	/// through the WorldLoaded subscription; failure tries the next candidate. When the list is
	/// empty, a fresh list is fetched instead, which in turn calls back here.
	/// </summary>
	private void LoadNextOpponent()
	{
		mOpponentLockCanceled = false;
		// Tutorial script variables force a fixed opponent world from the tuning variables,
		// replacing any fetched candidates.
		if (World.ScriptManager.GetScriptVariable("L4RaidTutorialMainRedirect") != 0)
		{
			mOpponentList.Clear();
			mOpponentList.Add(TuningVariables.Instance().GetVariableAsString("Raid Tutorial 03 Static World Id", string.Empty));
		}
		else if (World.ScriptManager.GetScriptVariable("L4RaidTutorialMainRedirect2") != 0)
		{
			mOpponentList.Clear();
			mOpponentList.Add(TuningVariables.Instance().GetVariableAsString("Raid Tutorial 04 Static World Id", string.Empty));
		}

		//get the next raid candidate from candidate list
		if (mOpponentList.Count == 0)
		{
			LoadNextList();
			return;
		}

		State = RaidState.State_Loading;
		World.WorldLoaded += OnWorldLoaded;
		// Any previously locked opponent is released before the next one is requested.
		CancelCurrentRaid();
		string raiderId = mOpponentList[0];
		mOpponentList.RemoveAt(0);

		//Reset to have a deterministic seed
		World.AIEngine.ResetRandom();
		World.DefenderTroops.Clear();

		// Resource changes sent with the data request, in the order ammo then steel: the search
		// cost is charged as negative ammo, and steel is unchanged.
		List<int> resourceMods = new List<int>();  //ammo, steel
		resourceMods.Add(-mOpponentSearchAmmoCost);
		resourceMods.Add(0);

		mCurrentRaideeID = raiderId;
		EternalRequestGetGameData getRaideeGameData = new EternalRequestGetGameData(EntityGroup.Raidee, raiderId, resourceMods);
		getRaideeGameData.RequestFailed += OnGetOpponentLockFailed;
		getRaideeGameData.RequestCanceled += OnGetOpponentLockCanceled;
		ServerRequestManager.Instance.Enqueue(getRaideeGameData);
	}

	/// <summary>
	/// In a debug override session there is no other candidate, so the mode gives up and returns to
	/// build mode. Otherwise it moves on through the list, and an empty list leads to a new fetch.
	/// </summary>
	private void OnGetOpponentLockFailed(ServerRequest sender, RequestResultEventArgs e)
	{
		sender.RequestFailed -= OnGetOpponentLockFailed;
		sender.RequestCanceled -= OnGetOpponentLockCanceled;
		// The WorldLoaded subscription made in LoadNextOpponent is removed so a later load won't
		// enter browsing for this failed request.
		World.WorldLoaded -= OnWorldLoaded;
		if(Debug.isDebugBuild && !String.IsNullOrEmpty(OverrideOpponent))
		{
			mTransitionOverlay.Hide(this);
			CurrentGameMode.TransitionToBuildMode();
		}
		else
		{
			LoadNextOpponent();		//Requesting the next item in the list
		}
	}

	private void OnGetOpponentLockCanceled(ServerRequest sender)
	{
		sender.RequestFailed -= OnGetOpponentLockFailed;
		sender.RequestCanceled -= OnGetOpponentLockCanceled;
		World.WorldLoaded -= OnWorldLoaded;

		mOpponentLockCanceled = true;
	}

	/// <summary>
	/// Sends a data update for the current opponent and forgets the ID; with no current opponent,
	/// nothing is sent.
	/// </summary>
	public void CancelCurrentRaid()
	{
		if (mCurrentRaideeID != null)
		{
			EternalRequestUpdateGameData cancelRaidRequest = new EternalRequestUpdateGameData(mCurrentRaideeID);
			ServerRequestManager.Instance.Enqueue(cancelRaidRequest);
			mCurrentRaideeID = null;
		}
	}

	private void SendSearchAgainTelemetry(bool startedRaid)
	{
		TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaidSearchAgainEvent(
			mNumSearches, startedRaid));
	}

	/// <summary>
	/// Entered when the requested opponent world finishes loading. It switches to Browsing, spawns
	/// ambient zombies for the time between the world's timestamp and now, and starts the browse
	/// timer.
	/// </summary>
	protected override void OnWorldLoaded(object sender, EventArgs e)
	{
		mTransitionOverlay.HideComplete += this.ModeTransitionOverlay_HideComplete;
		base.OnWorldLoaded(sender, e);

		State = RaidState.State_Browsing;
		GenerateAmbientZombies(World.TimeStamp, ServerClock.Now);

		World.LocalHero.ShowHealth();
		World.LocalHero.TeamsAggressiveAgainst = EntityTeam.Raider | EntityTeam.Horde;

		// The browse duration is "Raid Preview Time" seconds from the tuning variables, 0 if
		// unset.
		TimeSpan browseTimeSpan = new TimeSpan(0, 0, TuningVariables.Instance().GetVariableAsInt("Raid Preview Time", 0));
		// The starting amount already had one search cost removed in OnActivated. After a "Next"
		// press one more cost is shown: with 500 ammo and a cost of 20, the amount is 500 on the
		// first browse and 480 with mNumSearches at 1.
		int startingAmmoOnBrowse = mUserStartingAmmoResourceTotal.Amount;
		if (mNumSearches > 0)
		{
			startingAmmoOnBrowse -= mOpponentSearchAmmoCost;
		}
		mRaidSelectionHud.StartRaidBrowsing(mStateStartTime, browseTimeSpan, startingAmmoOnBrowse, mOpponentSearchAmmoCost);

		OnNextOpponentLoaded();
	}

	//this is where raider troops appear
	public override void StartRaid()
	{
		// A new stat tracker is created for the opponent world before any raid entity acts, so it
		// sees the whole raid.
		SetupGameplayStatTracker(this.World);

		// Random logging, replay recording and the frame counter are started, and the random and
		// id sources are reset, all before base.StartRaid. A replay can then follow the same
		// random sequence and ids from frame zero.
		global::World.Instance.AIEngine.RandomLogging = true;
		World.RaidReplay.RecordStart(this);
		DebugLog.Instance.RaidLogEnabled = true;
		global::World.RealFrameCount = 0;
		
		World.AIEngine.ResetRandom();
		World.IdManager.ResetDeterministicVolatileIds();
		World.IdManager.ResetVolatileIds();
		ResetAllEntityAgents();

		base.StartRaid();

		// Raid duration is "Raid Time" seconds from the tuning variables, 0 if unset.
		TimeSpan raidTimeSpan = new TimeSpan(0, 0, TuningVariables.Instance().GetVariableAsInt("Raid Time", 0));
		mRaidSelectionHud.StartRaiding(mStateStartTime, raidTimeSpan);
		mTroopToolbar.SetButtonsEnabled(true);

		TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaidStartedEvent(
			mBunkerLevel, World.Bunker.Level, World.Horde.GetLivingUnitTotalHousingSpace(), mUserId, World.GetOwnerId()));

		// The "Show Self" shortcut is removed once the raid starts; its handler would act only
		// while browsing anyway.
		DebugMenu.Instance.UnregisterDebugMenuItem("Raid", "Show Self");
	}

	/// <summary>
	/// Final stats use the change in reserve troops since the raid began. The tracker is disposed
	/// here, but its Stats are kept in mGameplayStats for CompleteRaid's telemetry.
	/// </summary>
	protected override void OnGameplayEnded()
	{
		//process post raid stats before saving
		ArmyManifest currentReserveTroopsMinusStarting = mCurrentReserveTroops.GetDifferenceFrom(mStartingReserveTroops);
		mGameplayStatTracker.ProcessPostGameStats(currentReserveTroopsMinusStarting);
		mGameplayStats = mGameplayStatTracker.Stats;
		CleanupGameplayStatTracker();

		base.OnGameplayEnded();
	}

	protected override void CompleteRaid()
	{
		//Null out the raidee ID so that canceling the raid won't trigger any errors
		mCurrentRaideeID = null;
		
		DebugLog.Instance.RaidLogEnabled = false;
		
		// The troop difference is taken before base.CompleteRaid runs, and it is used for both the
		// report and the telemetry.
		ArmyManifest currentReserveTroopsMinusStarting = mCurrentReserveTroops.GetDifferenceFrom(mStartingReserveTroops);
		
		//process post raid stats before clearing state
		base.CompleteRaid();

		World.RaidReplay.RecordEnd();
		
		// Finishing the raid means that all the following raid candidates should be considered obsolete
		mOpponentList.Clear();

		//	Post a report of the raid results.
		int earnedXp = 0;
		if(mRaidResultsInfo.IsShieldBroken)
		{
			// XP is given only for a full raid
			earnedXp = TuningVariables.Instance().GetVariableAsInt("XP For Raid", 0);
		}

		// The replay is saved after RecordEnd and posted with the report. That report carries
		// resources, the troop difference and current reserve troops, the shield result, start and
		// finish times, earned XP, triggered traps and the win flag.
		string replayData = World.RaidReplay.SaveReplay();
		EternalRequestPostRaidReport postRaidReportRequest = 
			new EternalRequestPostRaidReport(World.ResourceManager, 
			                                 mRaidResultsInfo.RaidResources, World.GetOwnerId(), 
			                                 replayData, currentReserveTroopsMinusStarting.Serialize(), mCurrentReserveTroops.Serialize(), 
			                                 mRaidResultsInfo.BonusResources, mRaidResultsInfo.IsShieldBroken,
			                                 mRaidStartTime, mRaidFinishTime, earnedXp, mTriggeredTrapIds,
			                                 mRaidResultsInfo.DidRaiderWin, createRaidLog: true);

		ServerRequestManager.Instance.Enqueue(postRaidReportRequest);

		// Stats exist only if OnGameplayEnded ran for this raid, since SetupGameplayStatTracker
		// clears them when a raid starts.
		if (mGameplayStats != null)
		{
			// Uses 0 as the level when the bunker has no StackTop.
			int stackTopLevel = World.Bunker.StackTop != null ? World.Bunker.StackTop.Level : 0;
			TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaidResultsEvent(
				mGameplayStats, mRaidResultsInfo.SteelObtained, mRaidResultsInfo.AmmoObtained));
			TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaiderInfoEvent(
				mGameplayStats, currentReserveTroopsMinusStarting, mRaidResultsInfo, mRaiderHeroStats.Level));
			TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaideeInfoEvent(
				mGameplayStats, mRaidResultsInfo, stackTopLevel));
			TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaidGameplayStatsEvent(
				mGameplayStats));
		}

		if (IsBunkerBroken())
		{
			TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaidBunkerBrokenEvent());
		}
	}

	protected override void HandleZombieAtBunker(UnitBase zombie)
	{
		base.HandleZombieAtBunker(zombie);

		// A zombie counts toward the shield stat only while the number that have reached the town
		// hall is within the allowed maximum.
		if (mGameplayStatTracker != null && mNumZombiesReachedTownHall <= mMaxZombiesReachedTownHall)
		{
			mGameplayStatTracker.OnZombieEnteredTHWhileShieldUp(zombie);
		}
	}

	//----------------------------------- gameplay stats tracking ------------------------------------------------
	protected void SetupGameplayStatTracker(World raideeWorld)
	{
		CleanupGameplayStatTracker();
		mGameplayStats = null;
		mGameplayStatTracker = new RaidGameplayStatTracker(raideeWorld, this);
	}

	protected void CleanupGameplayStatTracker()
	{
		if (mGameplayStatTracker != null)
		{
			mGameplayStatTracker.Dispose();
			mGameplayStatTracker = null;
		}
	}

	//----------------------------------- DEBUG menu shortcuts ------------------------------------------------
	private void DEBUG_FetchRaiderTown(DebugMenuButtonInfo buttonInfo)
	{
		if(mState == RaidState.State_Browsing)
		{
			mOpponentList.Clear();
			mOpponentList.Add(SundownEncryptedPlayerPrefs.GetAccountId());
			mTransitionOverlay.Show(this, false);		
		}
	}
}
