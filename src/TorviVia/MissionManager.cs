/*
 * Keeps a cached list of missions fetched from the server for the current bunker level, each given
 * a risk and a reward summary from 1 to 5. Activation subscribes to the world's load event, which
 * hooks the bunker's upgrade event; an upgrade moves that hook to the new building and resets the
 * refresh time. Callers poll InfoRequiresUpdate and then call UpdateMissionInfo, which enqueues a
 * request. The success handler rebuilds the list, while the failure handler clears it and retries
 * up to three times before reporting a server error. Every path ends by raising
 * MissionInfoUpdated.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

namespace TorviVia
{
	/// <summary>
	/// Mission Manager.  This held info about a Survivor's mission, including
	/// the risk and reward.
	/// </summary>
	public class MissionManager : ActivatedBehavior
	{
		#region Member variables
		
		/// <summary>
		/// Set in OnActivated and cleared in OnDeactivated; both estimators read the bunker level
		/// through it, so they depend on the manager being active.
		/// </summary>
		private World mWorld;

		#endregion
		#region Property Accessors
		
		public global::System.Collections.Generic.List<MissionInfo> Missions {
			get { return mMissions; }
		}

		#endregion
		
		
		#region Mission State Vars
		
		private List<MissionInfo> mMissions = new List<MissionInfo>();
		private DateTime mMissionInfoRefreshTime = DateTime.MinValue;
		/// <summary>
		/// Five minutes; cached info older than this counts as stale in InfoRequiresUpdate.
		/// </summary>
		private System.TimeSpan UpdateInterval = new System.TimeSpan(0, 5, 0);
		private bool mInfoIsUpdating;

		#endregion


		#region Constants

		/// <summary>
		/// Weight of a mega zombie relative to an ordinary one in the difficulty estimate.
		/// </summary>
		private static readonly float DIFFICULTY_MEGAZOMBIE = 5f;
		private static readonly int SUMMARY_MIN = 1;
		private static readonly int SUMMARY_MAX = 5;
		/// <summary>
		/// With 0.5, the band mapped onto the summary range runs from half the average to one and a
		/// half times the average.
		/// </summary>
		private static readonly float DIFFICULTY_SUMMARY_SCALE = .5f;
		private static readonly float REWARD_SUMMARY_SCALE = .5f;
		/// <summary>
		/// Counts retries after a failure, so up to four requests go out in a row before the error
		/// is reported.
		/// </summary>
		private static readonly int MISSION_MANAGER_REFRESH_RETRY_ATTEMPTS = 3;
		
		#endregion
		
		#region Event Delegates
		
		public delegate void MissionInfoUpdatedEventHandler( MissionManager sender, EventArgs e );
		
		public event MissionInfoUpdatedEventHandler MissionInfoUpdated = null;
		
		#endregion

		/// <summary>
		/// Raised after every refresh attempt, whether it succeeded, failed or found no bunker.
		/// </summary>
		public virtual void OnMissionInfoUpdated( EventArgs e )
		{
			if ( null != MissionInfoUpdated ) {
				MissionInfoUpdated( this, e );
			}
		}

		
		#region Behavoir Methods
		
		/// <summary>
		/// The bunker does not exist until the world loads, so the upgrade hook is added in
		/// World_WorldLoaded and not here.
		/// </summary>
		protected override void OnActivated() {
			mWorld = World.GetInstance();
			mWorld.WorldLoaded += new World.WorldLoadedEventHandler(World_WorldLoaded);
			mFailedTransactionRetryCount = 0;
		}
		
		protected override void OnDeactivated() {
			// Removing a newly built delegate works because delegates compare equal when their
			// target and method match.
			mWorld.WorldLoaded -= new World.WorldLoadedEventHandler(World_WorldLoaded);
			
			BuildingBase bunker = mWorld.Bunker;
			if ( bunker != null ) {
				bunker.EntityUpgraded -= new EntityBase.EntityUpgradedEventHandler( Bunker_EntityUpgraded );
			}
			
			mWorld = null;
		}
		private int mFailedTransactionRetryCount;
		
		void World_WorldLoaded(object sender, WorldLoadedEventArgs e)
		{
			BuildingBase bunker = mWorld.Bunker;			
			if (bunker != null) {
				bunker.EntityUpgraded +=
					new EntityBase.EntityUpgradedEventHandler(Bunker_EntityUpgraded);
			}
		}
		
		/// <summary>
		/// An upgrade replaces the bunker entity, so the handler moves to newBuilding to catch
		/// later upgrades. Setting the time to MinValue makes InfoRequiresUpdate return true on the
		/// next poll.
		/// </summary>
		void Bunker_EntityUpgraded(EntityBase sender, EntityBase newBuilding, System.EventArgs args) {
			// tear down old event
			sender.EntityUpgraded -= new EntityBase.EntityUpgradedEventHandler(Bunker_EntityUpgraded);

			// add event to new Bunker
			newBuilding.EntityUpgraded +=
				new EntityBase.EntityUpgradedEventHandler(Bunker_EntityUpgraded);
			// Time has changed, so we need a refresh.
			mMissionInfoRefreshTime = DateTime.MinValue;
		}
		
		#endregion
		
		
		#region Misc. Public Methods
		
		/// <summary>
		/// True only when no request is in flight and either the cache is older than UpdateInterval
		/// or the list is empty.
		/// </summary>
		public bool InfoRequiresUpdate() {
			return !mInfoIsUpdating && 
				(
				(ServerClock.Now - mMissionInfoRefreshTime > UpdateInterval) || 
				mMissions.Count == 0
				);
		}
		
		public bool IsInfoUpdating() {
			return mInfoIsUpdating;
		}
		
		public void UpdateMissionInfo() {
			BuildingBase bunker = World.Instance.Bunker;
			if ( null != bunker ) {
				// Blocks InfoRequiresUpdate until one of the two request handlers clears it.
				mInfoIsUpdating = true;
				
				int level = bunker.EntityDefinition.Level;
				EternalRequestGetMissionInfo request = new EternalRequestGetMissionInfo(level);
				request.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(MissionInfoRequest_RequestSucceeded);
				request.RequestFailed += new ServerRequest.RequestFailedEventHandler(MissionInfoRequest_RequestFailed);
				ServerRequestManager.Instance.Enqueue(request);
			} else {
				// have to reset the info if World isn't loaded
				// update the refresh time and clear out data structure, then sent
				// an update event
				mMissionInfoRefreshTime = ServerClock.Now;
				// With the list empty, InfoRequiresUpdate keeps returning true despite the fresh
				// refresh time.
				mMissions.Clear();
				OnMissionInfoUpdated( System.EventArgs.Empty );
			}
		}
		
		private void MissionInfoRequest_RequestSucceeded(ServerRequest sender, RequestResultEventArgs e)
		{
			// Detaches from the finished request so it no longer holds a reference to this
			// manager.
			sender.RequestSucceeded -= MissionInfoRequest_RequestSucceeded;
			sender.RequestFailed -= MissionInfoRequest_RequestFailed;
			mInfoIsUpdating = false;
			
			object obj = null;
			// If "missions" is missing or not a list, the old missions are kept, but the refresh
			// time still advances and the event still fires.
			if (e.ParsedResponse.TryGetValue("missions", out obj)) {
				List<object> missionList = obj as List<object>;
				if (missionList != null) {
					mMissions.Clear();
					int missionCount = missionList.Count;
					
					// estimate the difficulty level summary
					List<int> difficultyList = EstimateMissionDifficultySummaries(missionList);

					// estimate the reward level summary
					List<int> rewardList = EstimateMissionRewardSummaries( missionList );
					
					// The two summary lists are built in the same order as missionList, so the
					// same index pairs each mission with its risk and reward.
					for (int missionIndex = 0; missionIndex < missionCount; ++missionIndex) {
						object missionObject = missionList[missionIndex];
						Dictionary<string, object> missionData = missionObject as Dictionary<string, object>;
						// New mission info
						MissionInfo mission = new MissionInfo();
						mission.Deserialize(missionData);

						mission.RiskValue = difficultyList[missionIndex];
						mission.OverallPotentialRewardValue = rewardList[missionIndex];
						
						mMissions.Add(mission);
					}
				}
			}
			
			mMissionInfoRefreshTime = ServerClock.Now;

			OnMissionInfoUpdated( EventArgs.Empty );
			mFailedTransactionRetryCount = 0;
		}
		
		/// <summary>
		/// Raw difficulty is numZombies * (1 + 4m), where m is the mega share. With 10 zombies and
		/// a mega probability of 20 out of 100, this gives 10 * 1.8 = 18. Missions without a count
		/// or total score 0 but still count toward the average.
		/// </summary>
		private List<int> EstimateMissionDifficultySummaries(List<object> missionObjectList) {
			int missionCount = missionObjectList.Count;
			List<int> summaryList = new List<int>(missionCount);
			List<float> rawValueList = new List<float>(missionCount);
			
			float total = 0f;
			object rawObject = null;
			object rawObject2 = null;
			foreach (object missionObject in missionObjectList) {
				Dictionary<string, object> missionData = missionObject as Dictionary<string, object>;
				
				int numZombies = -1;
				int totalProb = -1;
				float megaZPercent = 0f;
								
				if (missionData.TryGetValue("ZombieCount", out rawObject)) {
					List<object> zombieCountList = rawObject as List<object>;
					// Levels are 1-based, so level 3 reads index 2.
					if (zombieCountList.Count >= mWorld.Bunker.Level) {
					numZombies =
						System.Convert.ToInt32(zombieCountList[mWorld.Bunker.Level - 1]);
						}
				}
				if (missionData.TryGetValue("ZombieProbabilityTotal", out rawObject)) {
					totalProb = System.Convert.ToInt32(rawObject);
				}
				
				if (totalProb > 0 && missionData.TryGetValue("Zombies", out rawObject)) {
					List<object> zombieList = rawObject as List<object>;
					foreach (object refZObject in zombieList) {
						Dictionary<string, object> refZDict = refZObject as Dictionary<string, object>;
						if (refZDict.TryGetValue("Name", out rawObject)
						    && rawObject.ToString().Contains("Mega")
						    && refZDict.TryGetValue("Probability", out rawObject2)) {
							// Only the first entry whose name contains "Mega" is used.
							megaZPercent = System.Convert.ToSingle(rawObject2) / (float) totalProb;
							break;
						}
					}
				}
				
				float rawValue = 0f;
				if (numZombies > 0 && totalProb > 0) {
					rawValue = numZombies * (1f - megaZPercent + DIFFICULTY_MEGAZOMBIE * megaZPercent);
				}
				total += rawValue;
				rawValueList.Add(rawValue);
			}
			
			// The summary is round(4 * (v - a/2) / a) + 1, clamped to 1..5. For raw values 18, 6
			// and 12, the average a is 12, giving 5, 1 and 3. A value equal to the average always
			// maps to 3. An empty mission list returns an empty list.
			float average = total / (float) missionCount;
			float scaleFromAverage = average * DIFFICULTY_SUMMARY_SCALE;
			float maxDist = scaleFromAverage * 2;
			float summaryRange = SUMMARY_MAX - SUMMARY_MIN;
			float lowEnd = average - scaleFromAverage;

			foreach( float val in rawValueList ) {
				int summary = Mathf.RoundToInt( (float) summaryRange * (val - lowEnd) / maxDist ) + SUMMARY_MIN;
				summary = Mathf.Max( Mathf.Min( summary, SUMMARY_MAX ), SUMMARY_MIN );
				summaryList.Add( summary );
			}
			
			return summaryList;
		}

		private List<int> EstimateMissionRewardSummaries( List<object> missionObjectList) {
			int missionCount = missionObjectList.Count;
			List<int> summaryList = new List<int>(missionCount);
			List<int> rawValueList = new List<int>(missionCount);
			
			float total = 0f;
			object rawObject = null;
			foreach (object missionObject in missionObjectList) {
				Dictionary<string, object> missionData = missionObject as Dictionary<string, object>;
				int rewardVal = 0;
				if (missionData.TryGetValue("SGS", out rawObject)) {
					List<object> rewardList = rawObject as List<object>;
					// A reward is read only when the entry for the current bunker level has an
					// "n" value. Missions without one record zero, so this list stays in step
					// with the mission list.
					if( rewardList.Count >= mWorld.Bunker.Level &&
						( rewardList[ mWorld.Bunker.Level - 1 ] as Dictionary<string, object> ).TryGetValue( "n", out rawObject ) ) {
						rewardVal = System.Convert.ToInt32( rawObject );
						total += rewardVal;
					}
				}
				rawValueList.Add( rewardVal );
			}
			
			// Uses the same mapping as the difficulty summary: half the average maps to 1, the
			// average to 3, and one and a half times the average to 5.
			float average = total / (float) missionCount;
			float scaleFromAverage = average * REWARD_SUMMARY_SCALE;
			float maxDist = scaleFromAverage * 2;
			float summaryRange = SUMMARY_MAX - SUMMARY_MIN;
			float lowEnd = average - scaleFromAverage;

			foreach( float val in rawValueList ) {
				int summary = Mathf.RoundToInt( (float) summaryRange * (val - lowEnd) / maxDist ) + SUMMARY_MIN;
				summary = Mathf.Max( Mathf.Min( summary, SUMMARY_MAX ), SUMMARY_MIN );
				summaryList.Add( summary );
			}
			
			return summaryList;
			
			
		}
		
		private void MissionInfoRequest_RequestFailed(ServerRequest sender, RequestResultEventArgs e)
		{
			string errorMessage = "unknown error";
			if (e.ParsedResponse.ContainsKey("errorMessage")) {
				errorMessage = e.ParsedResponse["errorMessage"] as string;
			}
			
			sender.RequestSucceeded -= MissionInfoRequest_RequestSucceeded;
			sender.RequestFailed -= MissionInfoRequest_RequestFailed;
			mInfoIsUpdating = false;

			// The list is cleared and listeners are told before any retry, so the interface shows
			// no missions while the retry runs.
			mMissionInfoRefreshTime = ServerClock.Now;
			mMissions.Clear();
			OnMissionInfoUpdated( EventArgs.Empty );
			
			// The count is reset to zero by activation and by success. Failures with counts 0, 1
			// and 2 retry, and the next failure reports the error.
			if( mFailedTransactionRetryCount < MISSION_MANAGER_REFRESH_RETRY_ATTEMPTS ) {
				// Sets mInfoIsUpdating again if a bunker exists. Otherwise it empties the list
				// without sending a request.
				UpdateMissionInfo();
				mFailedTransactionRetryCount++;
			} else {
				World.Instance.ServerSync.OnServerError(e.HttpCode, e.ErrorMessage);
			}
		}
		
		#endregion
	}
}
