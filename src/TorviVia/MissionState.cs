using UnityEngine;

using System;
using System.Collections.Generic;

using TorviVia;

namespace TorviVia
{
	public class MissionState
	{
		#region Enum Defs
		
		public enum Phase
		{
			Inactive,	//For units within towns and conducting random wander from lookOut etc. Busy false;
			Dispatch_Requested,
			Dispatched,		// busy set to true and task set to null (will be in this state until they actually start walking.)
			WaitingForHero, //wait for hero to leave area
			WaitingForGate, //wait for gate to close
			GatesOpened,   //for when the gate is opening and remaining opened until the mission is ended. 
			Abandoned
			};
		#endregion
		
		public MissionState ()
		{}
		
		#region State Properties
		public Phase CurrentPhase
		{
			get { return mCurrentPhase; }
			// Every phase change records the frame it started on, and MissionPhaseFrameDuration
			// measures from that frame.
			set { MissionPhaseStartFrame = World.FrameCount;
					  mCurrentPhase = value; }
		}
		
		private Phase mCurrentPhase;
		#endregion	
		
		#region Other Properties

		/// <summary>
		/// Counts down only while Dispatched or WaitingForHero. It goes negative once
		/// GenerationStartFrame has passed, and it is 0 in other phases.
		/// </summary>
		public int FramesToGeneration 
		{ 
			get { 
				return ( CurrentPhase == Phase.Dispatched || CurrentPhase == Phase.WaitingForHero ) ? 
					( GenerationStartFrame - World.FrameCount ) : 0; }	
		}
		
		/// <summary>
		/// Generation is complete only once the gates are open and both waves and the zombie stream
		/// are exhausted.
		/// </summary>
		public bool GenerationComplete {
			get { return CurrentPhase == Phase.GatesOpened && WaveEvents.Count == 0 && ZombieStream.Count == 0; }
		}
		
		public float TimeSinceGenerationStart { 
			get { 
				return CurrentPhase == Phase.Dispatched ? 
					(World.FrameCount - GenerationStartFrame) * World.SecondsPerGameFrame : 0f; }		
		}
		
		public int MissionPhaseFrameDuration {
			   get { return (World.FrameCount - MissionPhaseStartFrame); }
		}

		#endregion	
		
		#region Mission Related Variables


		public Direction Direction;
		public bool Jackpot;
		public float MaxEnragementCone = Mathf.PI;
		public int NumPowerups; 
		public int MissionEventFrame = int.MinValue;
		/// <summary>
		/// int.MaxValue means "not yet set". Elapsed-frame properties read against it come out
		/// negative until a real frame is stored.
		/// </summary>
		public int MissionPhaseStartFrame = int.MaxValue;
		public int LastZombieSpawnFrame = int.MaxValue;
		public bool IsAbandonable = true;
		public bool AllowShotsDuringRecall = false;
		public int GenerationStartFrame = int.MaxValue;
		public bool IncludesHero = false;
		public System.TimeSpan InterZombieTime;

		public bool WaitingForHeroToLeaveTown = false;
		public List<MissionWaveEvent> WaveEvents = new List<MissionWaveEvent>();

		public int MissionId = -1;
		
		public MissionInfo MissionInfo;
		
		public long MissionStartTime; // this will be in server (Enternal Time)
		public bool ShouldTeleportToDestination = false;

		public System.TimeSpan GenerationDuration;
		public int UnitsGenerated = 0;
		public Vector2 AverageGenerationPosition = Vector2.zero;
		
		public int ZombieSpawnCounter = 0;
		public int TotalZombiesToSpawn = 0;

		public List<UnitDefinition> ZombieStream = new List<UnitDefinition>();

		//Animation related
		public int LastOpenGateReminderFrame = 0;
		public System.TimeSpan HeroGateGuardTime;
		
		public List<int> PowerupGiverZombieIndices = null;
		
		#endregion
		
		#region Survivor Formation Variables
		
		public Vector2 InitialSurvivorGroupPosition = Vector2.zero;
		public bool IsInitialSurvivorGroupPositionSet = false;
		
		#endregion
			
		#region Mission Event Deserialization
		
		/// <summary>
		/// Restores the defaults of the fields listed here. WaveEvents, ZombieStream, MissionInfo
		/// and MissionId are left untouched. The phase is set directly, so MissionPhaseStartFrame
		/// stays at int.MaxValue.
		/// </summary>
		public void Reset ()
		{
			MaxEnragementCone = Mathf.PI;
			IsAbandonable = true;
			AllowShotsDuringRecall = false;
			IncludesHero = false;
			Jackpot = false;

			MissionEventFrame = int.MinValue;
			MissionPhaseStartFrame = int.MaxValue;
			LastZombieSpawnFrame = int.MaxValue;
			GenerationStartFrame = int.MaxValue;
					
			NumPowerups = 0;
			
			UnitsGenerated = 0;
			ZombieSpawnCounter = 0;
			TotalZombiesToSpawn = 0;
			AverageGenerationPosition = Vector2.zero;
			
			InitialSurvivorGroupPosition = Vector2.zero;
			IsInitialSurvivorGroupPositionSet = false;

			WaitingForHeroToLeaveTown = false;
			
			mCurrentPhase = Phase.Inactive;
		}
		
		public bool DeserializeMission(Dictionary<string, object> mission) {
			object obj = null;
			RawMissionData = mission;
			
			if ( mission.TryGetValue( "MissionId", out obj ) ) {
				MissionId = System.Convert.ToInt32( obj );
			}
			
			if( mission.TryGetValue( "MissionState", out obj ) ) {
				// Enum.Parse throws if the server sends a state name that is not a Phase member.
				CurrentPhase = (MissionState.Phase)System.Enum.Parse( typeof( MissionState.Phase ), System.Convert.ToString( obj ) );
			}

			if( mission.TryGetValue( "MissionStateStartTime", out obj ) ) {
				MissionStartTime = System.Convert.ToInt64( obj );
			}

			if( mission.TryGetValue( "IncludesHero", out obj ) ) {
				IncludesHero = System.Convert.ToBoolean( obj );
			} else {
				IncludesHero = false;
			}
			
			// The problem is that we can no longer exit based on failing to parse something,
			// because it's possible that the Mission State is in a subsequent state of the mission where
			// many of the parameters that would have been deserialized prior are no longer supplied.
			// 
			// So, we just need to not exit on failure on obj being null.
			
			TotalZombiesToSpawn = 0;
			// Both counts are cleared before parsing, so a state without Params reports zero.
			NumPowerups = 0;

			if ( mission.TryGetValue( "Params", out obj ) ) {
				Dictionary<string, object> missionParams = obj as Dictionary<string, object>;
				
				if ( missionParams != null ) {
					
					// Requires the bunker to exist, since unit definitions are resolved for the
					// town level.
					int townLevel = World.Instance.Bunker.EntityDefinition.Level;
					
					this.MissionInfo = new MissionInfo();
					
					object rawParam = null;
					if ( missionParams.TryGetValue( "MissionInfo", out rawParam ) ) {
						this.MissionInfo.Deserialize( rawParam as Dictionary<string, object> );
					}
					
					ZombieStream = new List<UnitDefinition>();
					
					// These params are all optional depending on the state
					// so don't error out if they don't exist.

					missionParams.TryGetValue( "phase", out obj );
					string whichPhase = System.Convert.ToString( obj );
					// A mission in the "started" phase has no further parameters yet, so parsing
					// stops early and the method returns false.
					if( whichPhase.CompareTo( "started" ) == 0 ) {
						return false;
					}
						
					missionParams.TryGetValue( "direction", out obj );
					Direction = DirectionUtil.StringToDirection(System.Convert.ToString(obj));

					missionParams.TryGetValue( "cone", out obj );
					MaxEnragementCone = Mathf.Deg2Rad * System.Convert.ToSingle(obj);

					missionParams.TryGetValue( "units", out obj );
					List<UnitDefinition> survivorUnits = MissionUtil.GetUnitDefintionsFromJson( obj as Dictionary<string, object>, townLevel );

					missionParams.TryGetValue( "jackpot", out obj );
					Jackpot = System.Convert.ToBoolean(obj);

					missionParams.TryGetValue("zombies", out obj);
					List<UnitDefinition> zombieUnits = MissionUtil.GetUnitDefintionsFromJson( obj as Dictionary<string, object>, townLevel );
					TotalZombiesToSpawn = zombieUnits.Count;

					if (missionParams.TryGetValue("powerups", out obj)) {
						// Powerups are capped at the number of zombies to spawn.
						NumPowerups = Mathf.Min(System.Convert.ToInt32(obj), TotalZombiesToSpawn);
					}
					
					WaveEvents.Clear();
					long spawnDelay = 0;

					// rawParam is the MissionInfo entry, so waves are read from there and not from
					// Params. When "MissionInfo" is absent, rawParam is null and no waves are read.
					Dictionary<string, object> rawInfo = rawParam as Dictionary<string, object>;
					if (rawInfo != null && rawInfo.TryGetValue("Waves", out obj)) {
						MissionWaveEvent mwe = null;
						List<object> rawMWEList = obj as List<object>;
						foreach (object mObj in rawMWEList) {
							Dictionary<string, object> mDict = mObj as Dictionary<string, object>;
							
							float tm = 0f;
							string tp = string.Empty;
							string p = string.Empty;
							string s = string.Empty;
							
							if (mDict.TryGetValue("tm", out obj)) {
								tm = System.Convert.ToSingle(obj);
							}
							if (mDict.TryGetValue("tp", out obj)) {
								tp = System.Convert.ToString(obj);
							}
							if (mDict.TryGetValue("p", out obj)) {
								p = System.Convert.ToString(obj);
							}
							if (mDict.TryGetValue("s", out obj)) {
								s = System.Convert.ToString(obj);
							}
							
							// We must instantiate the MissionWaveEvents here, otherwise they will
							// become shared between multiple instances of MissionState.
							if (tp == "Zombies") {
								mwe = new MissionWaveEvent(MissionWaveEvent.WaveType.Zombie);
							} else {
								mwe = new MissionWaveEvent(MissionWaveEvent.WaveType.Survivor);
							}
							
							// A wave is typed Zombie only when tp is "Zombies". Every other value,
							// including "Initial", makes a survivor wave.
							if (tp == "Initial") {
								mwe.SpawnDelay = new TimeSpan(0);
							} else {
								// tm is in seconds and is converted to 100 ns ticks. Delays
								// accumulate across waves: waves with tm 2 and 3 spawn at 2 s and
								// 5 s. Initial waves spawn at 0 and do not add to the running
								// total.
								spawnDelay += Mathf.FloorToInt(tm * 1E+7f);
								mwe.SpawnDelay = new TimeSpan(spawnDelay);
							}
							
							switch (s) {
							case "Tiny":
								mwe.SizeCategory = MissionWaveEvent.WaveSize.Tiny;
								break;
							case "Small":
								mwe.SizeCategory = MissionWaveEvent.WaveSize.Small;
								break;
							case "Medium":
								mwe.SizeCategory = MissionWaveEvent.WaveSize.Medium;
								break;
							case "Large":
								mwe.SizeCategory = MissionWaveEvent.WaveSize.Large;
								break;
							case "Huge":
								mwe.SizeCategory = MissionWaveEvent.WaveSize.Huge;
								break;
							}
							
							// Direction must already be parsed above, since spawn locations depend
							// on it.
							mwe.SpawnLocation = MissionUtil.GetSpawnLocation(this.Direction, p);
							WaveEvents.Add(mwe);
						}
					}

					// Each group in the wave events will try to take units from the list,
					// according to the Min / Max pattern
					
					// Add the survivor units to the wave 
					Dictionary<MissionWaveEvent.WaveSize, int> survivorWaveMap = MissionUtil.GenerateWaveSizeMap(
								WaveEvents, MissionWaveEvent.WaveType.Survivor, survivorUnits.Count);
					Dictionary<MissionWaveEvent.WaveSize, int> zombieWaveMap = MissionUtil.GenerateWaveSizeMap(
								WaveEvents, MissionWaveEvent.WaveType.Zombie, zombieUnits.Count);
					
					// Empty waves are collected here and removed only after the leftover units are
					// assigned. Removing them during the foreach would break the enumeration.
					List<MissionWaveEvent> removalList = new List<MissionWaveEvent>();
					
					foreach(MissionWaveEvent mwe in WaveEvents) {
						int numAddedUnits;
						if (mwe.Type == MissionWaveEvent.WaveType.Survivor) {
							numAddedUnits = MissionUtil.AddUnitsToWave(mwe, survivorWaveMap, survivorUnits);
						} else {
							numAddedUnits = MissionUtil.AddUnitsToWave(mwe, zombieWaveMap, zombieUnits);
						}
						// waves that received no units are dropped
						if (numAddedUnits == 0) {
							removalList.Add(mwe);
						}
					}
					
					// Any units the size map left unplaced go to the last survivor wave in list
					// order.
					if (survivorUnits.Count > 0) {
						for (int i = WaveEvents.Count - 1; i >= 0; i--) {
							if (WaveEvents[i].Type == MissionWaveEvent.WaveType.Survivor) {
								WaveEvents[i].AddUnits(survivorUnits);
								survivorUnits.Clear();
								break;
							}
						}
					}
					
					// Leftover zombies go to the last zombie wave in list order.
					if (zombieUnits.Count > 0) {
						for (int i = WaveEvents.Count - 1; i >= 0; i--) {
							if (WaveEvents[i].Type == MissionWaveEvent.WaveType.Zombie) {
								WaveEvents[i].AddUnits(zombieUnits);
								zombieUnits.Clear();
								break;
							}
						}
					}
					
					foreach (MissionWaveEvent mwe in removalList) {
						WaveEvents.Remove(mwe);
					}
					
					// Generation lasts until the final cumulative wave delay.
					GenerationDuration = new System.TimeSpan( spawnDelay );
					// With an empty ZombieStream the whole duration is used, which avoids dividing
					// by zero. ZombieStream was just replaced with an empty list, so this branch
					// is the one taken here.
					InterZombieTime = new System.TimeSpan( ZombieStream.Count == 0 ? GenerationDuration.Ticks :
						GenerationDuration.Ticks/(long) ZombieStream.Count );
				}
			}

			return true;
		}
		
		public Dictionary<string, object> RawMissionData = null;
		
		#endregion
	}
}
