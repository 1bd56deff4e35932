/*
 * Runs one mission at a time as a Unity component, from the stamina-paid dispatch request through
 * the hero's trip to the world edge, survivor and zombie spawning at the gate, and back to
 * Inactive. All progress lives in the shared MissionState object. Its CurrentPhase is written
 * through the CurrentPhase property, so each change raises MissionPhaseChanged. The expected order
 * is DispatchMission, then BeginMission with the raw mission data. After that, Update advances a
 * per-frame phase machine (Dispatched/WaitingForHero, WaitingForGate, GatesOpened, Abandoned),
 * with BeginStragglerGeneration moving it to GatesOpened. Wave events are spawned by ProcessEvents
 * and ProcessEvent from frame counts measured against GenerationStartFrame, and SetupSpawnedZombie
 * tags each spawned zombie as a powerup giver or gives it an indicator. CompleteMission raises the
 * completion event, clears mission state, and releases the indicators it collected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{   
	public class ActiveMission : ActivatedBehavior 
	{
        /// <summary>
        /// Sentinel stored in MissionId by CancelMission; IsValidMission treats a mission with this
        /// id as absent whatever its phase.
        /// </summary>
        public  const int                       INVALID_MISSION_ID = -1;
        /// <summary>
        /// Radius handed to GetPositionWithinCircle for survivor and zombie spawns and for placing
        /// the hero. A group scatters within 4 units of the event's spawn location, in the same
        /// grid units as CurrentCell.
        /// </summary>
        public  const float                     SPAWN_GROUP_RADIUS = 4.0f;
        /// <summary>
        /// Minimum gap between open-gate reminders in WaitingForGate. Update converts it to frames,
        /// e.g. if GameFramesPerSecond were 30, a reminder can show at most every 900 frames.
        /// </summary>
        private static readonly TimeSpan        kOpenGateReminderInverval = new TimeSpan(0, 0, 30);
        /// <summary>
        /// Assigned in OnActivated; nearly every method dereferences it, so none of them may run
        /// before activation.
        /// </summary>
        protected World                         mWorld;
        /// <summary>
        /// Created once in the constructor and reused across missions: DispatchMission calls Reset
        /// on it, and CompleteMission clears its generation fields one by one.
        /// </summary>
        protected MissionState                  mMissionState;
        private UiNonInteractiveMessaging       mNonInteractiveMessaging;
        private UiEventProxy                    mUiEventProxy;
        private UiBuildHud                      mBuildHud;
        /// <summary>
        /// Indicators fetched from the pool for the current mission, kept so
        /// CleanUpMissionIndicators can hand each one back.
        /// </summary>
        private List<UiUnitIndicator>           mMissionUnitIndicators = new List<UiUnitIndicator>();
        /// <summary>
        /// Looked up in Awake and left null when no UnitIndicatorPool object exists, in which case
        /// both Display methods do nothing.
        /// </summary>
        private PrefabGameObjectPool            mActiveUnitIndicators;
        /// <summary>
        /// Definition of every zombie passed through SetupSpawnedZombie this mission, exposed
        /// through GeneratedZombies and cleared at the end of CompleteMission.
        /// </summary>
        private List<EntityDefinition>          mGeneratedZombies = new List<EntityDefinition>();

        // events
        public delegate void MissionEventHandler(ActiveMission sender, EventArgs e);
        /// <summary>
        /// Handlers receive the phase already stored in MissionState, i.e. the new phase.
        /// </summary>
        public delegate void MissionPhaseEventHandler(ActiveMission sender, MissionState.Phase currentPhase, EventArgs e);
        /// <summary>
        /// isInitialSurvivorGroup is true only for the survivors of the first survivor wave event,
        /// whose spawn location the hero is placed around.
        /// </summary>
        public delegate void SurvivorsGeneratedEventHandler(ActiveMission sender, List<UnitBase> units, bool isInitialSurvivorGroup);
        /// <summary>
        /// Raised only from the Abandoned phase, once per ambush zombie; the quadrant is the
        /// mission direction.
        /// </summary>
        public delegate void AmbushZombieGeneratedEventHandler(ActiveMission sender, EntityDefinition definition, Direction quadrant);
        /// <summary>
        /// The giver argument is the killed zombie that carried IsPowerupGiver.
        /// </summary>
        public delegate void PowerupEventHandler(ActiveMission sender, EntityBase giver, EffectSource effectSource, EventArgs e);
        public event MissionEventHandler                MissionDispatchRequested;
        public event MissionEventHandler                MissionDispatched;
        public event MissionEventHandler                MissionAbandoned;
        public event MissionEventHandler                MissionCompleted;
        public event MissionPhaseEventHandler           MissionPhaseChanged;
        public event SurvivorsGeneratedEventHandler     SurvivorsGenerated;
        public event AmbushZombieGeneratedEventHandler  AmbushZombieGenerated;
        public event PowerupEventHandler                PowerupGiverKilled;

        /// <summary>
        /// The state object exists from construction, so properties work before Awake; shots during
        /// recall stay off until SetShotsAllowedDuringRecall changes them.
        /// </summary>
        public ActiveMission()
        {
            mMissionState = new MissionState();
            mMissionState.AllowShotsDuringRecall = false;
        }

        /// <summary>
        /// Each On... method raises its event only when it has subscribers. The virtual ones let a
        /// subclass add behaviour around the raise.
        /// </summary>
        public virtual void OnMissionDispatchRequested()
        {
            if (MissionDispatchRequested != null)
            {
                MissionDispatchRequested(this, EventArgs.Empty);
            }
        }

        public virtual void OnMissionDispatched(EventArgs e)
        {
            if (MissionDispatched != null)
            {
                MissionDispatched(this, e);
            }
        }

        public virtual void OnMissionAbandoned(EventArgs e)
        {
            if (MissionAbandoned != null)
            {
                MissionAbandoned(this, e);
            }
        }

        public virtual void OnMissionCompleted()
        {
            if (MissionCompleted != null)
            {
                MissionCompleted(this, EventArgs.Empty);
            }
        }

        public virtual void OnMissionPhaseChanged()
        {
            if (MissionPhaseChanged != null)
            {
                MissionPhaseChanged(this, mMissionState.CurrentPhase, EventArgs.Empty);
            }
        }

        public void OnSurvivorsGenerated(List<UnitBase> units, bool isInitialSurvivorGroup)
        {
            if (SurvivorsGenerated != null)
            {
                SurvivorsGenerated(this, units, isInitialSurvivorGroup);
            }
        }

        public void OnAmbushZombieGenerated(EntityDefinition definition, Direction quadrant)
        {
            if (AmbushZombieGenerated != null)
            {
                AmbushZombieGenerated(this, definition, quadrant);
            }
        }

        /// <summary>
        /// Unsubscribes itself before raising, so one giver triggers PowerupGiverKilled at most
        /// once even if its EntityKilled fires again. suppressVFX is not passed on.
        /// </summary>
        public void OnPowerupGiverKilled(EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e)
        {
            sender.EntityState.EntityKilled -= OnPowerupGiverKilled;
            if (PowerupGiverKilled != null)
            {
                PowerupGiverKilled(this, sender, effectSource, e);
            }
        }

        void Awake()
        {
            mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
            // The indicator pool is optional: without it the early return leaves
            // mActiveUnitIndicators null.
            GameObject indicatorPoolGameObject = GameObject.Find("UnitIndicatorPool");
            if (indicatorPoolGameObject == null)
            {
                return;
            }
            mActiveUnitIndicators = indicatorPoolGameObject.GetComponent<PrefabGameObjectPool>();
        }

        /// <summary>
        /// Requires both a non-Inactive phase and a real id. CompleteMission only sets the phase to
        /// Inactive, which is enough to make this false.
        /// </summary>
        public virtual bool IsValidMission() 
        {
            return mMissionState.CurrentPhase != MissionState.Phase.Inactive && mMissionState.MissionId != INVALID_MISSION_ID;
        }

		/// <summary>
		/// Refuses while a mission is valid, and requires a local hero whose Stamina covers the
		/// cost. Example: with stamina 10 and cost 4 it returns true and FractionalStamina drops by
		/// 4; with cost 12 it returns false and nothing changes.
		/// </summary>
		public bool DispatchMission(MissionInfo mission)
		{
            if (IsValidMission())
            {
                return false;
            }

            Hero hero = mWorld.LocalHero;
            if (hero != null && hero.Stats.Stamina >= mission.StaminaCost)
            {
                // prepare dispatch ui state
                if (mBuildHud != null)
                {
                    mBuildHud.SetupDispatchState();
                }

                // Reset comes before the field assignments so nothing from the previous mission
                // survives into the new one.
                mMissionState.Reset();
                mMissionState.MissionId = mission.Id;
                mMissionState.MissionInfo = mission;
                mMissionState.UnitsGenerated = 0;
                mMissionState.IncludesHero = true;
                mMissionState.IsAbandonable = true;
				// The setter raises MissionPhaseChanged here, before MissionDispatchRequested is
				// raised below.
				CurrentPhase = MissionState.Phase.Dispatch_Requested;
                hero.Stats.FractionalStamina -= mission.StaminaCost;
                OnMissionDispatchRequested();
				return true;
			}
			return false;
		}

        /// <summary>
        /// Only clears the phase and id. Unlike CompleteMission, it leaves wave events, indicators,
        /// jump points and deterministic ids as they are.
        /// </summary>
        public void CancelMission()
        {
            this.CurrentPhase = MissionState.Phase.Inactive;
            mMissionState.MissionId = INVALID_MISSION_ID;
        }

		/// <summary>
		/// Without a local hero the mission only drops back to Inactive. With one, it loads the
		/// data and sends the hero to the world edge in the mission direction.
		/// </summary>
		public void BeginMission(Dictionary<string, object> rawMissionData) 
		{
            Hero hero = mWorld.LocalHero;
            if (hero != null)
            {
                // deserialize
                if (!mMissionState.DeserializeMission(rawMissionData))
                {
                    // A failed deserialize ends the mission and the hero is not sent out;
                    // CompleteMission is a no-op if the state is already invalid.
                    CompleteMission();
                    return;
                }

                // reset if someone forgot to call this originally
                if (mMissionState.CurrentPhase == MissionState.Phase.GatesOpened 
                    || mMissionState.CurrentPhase == MissionState.Phase.Abandoned)
                {
                    CompleteMission();
                }

                // begin
                mMissionState.WaitingForHeroToLeaveTown = true;

                // Deterministic ids are switched on for all three unit lists for the length of the
                // mission; CompleteMission switches them back off.
                mWorld.Horde.UseDeterministicIds = true;
                mWorld.AttackerTroops.UseDeterministicIds = true;
                mWorld.DefenderTroops.UseDeterministicIds = true;

                // Direction reads mMissionState.Direction, just deserialized, so the hero heads to
                // the world edge on the mission's side; Update then waits for AtDestination.
                hero.EntityState.CurrentDestinationCell = MissionUtil.GetWorldEdgeLocation(Direction, mWorld);
                // Gives the hero the dispatch strategy and clears its target and attack agents, so
                // it walks out instead of fighting.
                hero.EntityState.ChangeAgent(StrategyAgent.STRATEGY_DISPATCH);
                hero.EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
                hero.EntityState.ChangeAgent(AttackAgent.ATTACK_NULL);

                // hero is on a mission. enable jump points
                MissionUtil.SetJumpPointsActive(true, mMissionState.Direction, mWorld);
                this.CurrentPhase = MissionState.Phase.Dispatched;
                OnMissionDispatched(EventArgs.Empty);
            }
            else
            {
                CurrentPhase = MissionState.Phase.Inactive;
            }
		}

        /// <summary>
        /// Called from Update when the gate is not opened within Abandon Time, and from the debug
        /// menu handler; the Abandoned phase then spawns ambush zombies.
        /// </summary>
        private void AbandonSurvivors() 
		{
            // hero still on a mission, still in the same mission state, but willingly abandoning survivors. enable jump points
            MissionUtil.SetJumpPointsActive(true, mMissionState.Direction, mWorld);
            CurrentPhase = MissionState.Phase.Abandoned;
            OnMissionAbandoned(EventArgs.Empty);
		}

        /// <summary>
        /// The success flag from DeserializeMission is ignored here.
        /// </summary>
        protected void DeserializeMission(Dictionary<string, object> mission)
        {
            mMissionState.DeserializeMission(mission);
        }

        /// <summary>
        /// A mission found when the world loads is completed immediately rather than resumed,
        /// raising MissionCompleted. If the loaded state is not valid, CompleteMission returns
        /// false and nothing else happens.
        /// </summary>
        public virtual void DeserializeMissionOnWorldLoaded(Dictionary<string, object> mission)
        {
            mMissionState.DeserializeMission(mission);
            CompleteMission();
        }

        /// <summary>
        /// Returns false with no side effects when no mission is valid, so repeat calls are
        /// harmless. The completion event is raised before any cleanup, so handlers still see the
        /// finished mission's wave events, phase and generated zombies.
        /// </summary>
        public virtual bool CompleteMission() 
		{
            if (!IsValidMission())
            {
                return false;
            }

            OnMissionCompleted();

            // done spawning. back to normal id generation mode
            mWorld.Horde.UseDeterministicIds = false;
            mWorld.AttackerTroops.UseDeterministicIds = false;
            mWorld.DefenderTroops.UseDeterministicIds = false;

            // cleanup
            mMissionState.WaveEvents.Clear();
            mMissionState.ZombieStream.Clear();
            // Setting the phase through the property raises MissionPhaseChanged with Inactive.
            // MissionId is left as is, but Inactive alone makes IsValidMission false.
            CurrentPhase = MissionState.Phase.Inactive;

            // late generation specific
            mMissionState.GenerationStartFrame = int.MaxValue;
            mMissionState.GenerationDuration = TimeSpan.Zero;
            mMissionState.IncludesHero = false;
            mMissionState.UnitsGenerated = 0;
            mMissionState.Jackpot = false;

            // hero is no longer on a mission. disable jump points
            MissionUtil.SetJumpPointsActive(false, mMissionState.Direction, mWorld);
            
            // remove associated unit indicators
            CleanUpMissionIndicators();

            // Cleared last, after MissionCompleted handlers could read it.
            mGeneratedZombies.Clear();
            return true;
        }

		/// <summary>
		/// Does phase work only while a mission is valid. Each frame handles one phase; phases
		/// change through the CurrentPhase property.
		/// </summary>
		protected virtual void Update()
		{
            if (IsValidMission())
            {
                switch (mMissionState.CurrentPhase)
                {
                    case MissionState.Phase.Dispatched:
                    case MissionState.Phase.WaitingForHero:
                        // First sub-step: once the hero is at the world edge, or there is no hero,
                        // generation is scheduled Recall Delay seconds ahead. Example: at 30 fps
                        // with a delay of 2.0, GenerationStartFrame is set to 60 frames from now.
                        if (mMissionState.WaitingForHeroToLeaveTown)
                        {
                            Hero hero = mWorld.LocalHero;
                            if (hero == null || hero.EntityState.AtDestination())
                            {
                                mMissionState.GenerationStartFrame = World.FrameCount + (int)(World.GameFramesPerSecond * TuningVariables.Instance().GetVariableAsFloat("Recall Delay", 0.0f));
                                mMissionState.WaitingForHeroToLeaveTown = false;
                                this.CurrentPhase = MissionState.Phase.WaitingForHero;
                            }
                        }
                        else if (mMissionState.FramesToGeneration <= 0 && mMissionState.UnitsGenerated == 0)
                        {
                            this.CurrentPhase = MissionState.Phase.WaitingForGate;
                            GenerateInitialSurvivors();
                        }
                        break;

                    case MissionState.Phase.WaitingForGate:
                        // Wave events keep spawning while the player has not opened the gate.
                        ProcessEvents();                        

                        // remind to open the gate if needed
                        if (World.FrameCount > mMissionState.LastOpenGateReminderFrame + (kOpenGateReminderInverval.TotalSeconds * World.GameFramesPerSecond))
                        {
                            mMissionState.LastOpenGateReminderFrame = World.FrameCount;
                            mNonInteractiveMessaging.ShowMessage(Localization.Get("TXT_ALERT_OPEN_GATE_REMINDER"), UiNonInteractiveMessaging.MessageType.Alert);
                        }

                        // Abandon Check
                        if (mMissionState.IsAbandonable
                           && mMissionState.MissionPhaseFrameDuration >= (int)(World.GameFramesPerSecond * TuningVariables.Instance().GetVariableAsFloat("Abandon Time", 5.0f)))
                        {
                            AbandonSurvivors();
                        }
                        break;
                    
                    case MissionState.Phase.GatesOpened:
                        // From here on, spawn spacing and the gate guard check use
                        // MissionEventFrame, which does not advance on frames with no elapsed
                        // time.
                        IncrementMissionEventFrame();                       
                        ProcessEvents();

                        // process zombie stream
                        if ((mMissionState.MissionEventFrame - mMissionState.LastZombieSpawnFrame) > (mMissionState.InterZombieTime.TotalSeconds * World.GameFramesPerSecond)
                            && mMissionState.ZombieStream.Count > 0)
                        {
                            mMissionState.LastZombieSpawnFrame = mMissionState.MissionEventFrame;
                            int randomZombieIndex = mWorld.AIEngine.RandomRange(0, mMissionState.ZombieStream.Count);
                            UnitDefinition zombie = mMissionState.ZombieStream[randomZombieIndex];
                            mMissionState.ZombieStream.RemoveAt(randomZombieIndex);
                            SpawnZombieUnit(zombie, mMissionState.Direction, true);
                        }

                        // hero challenge
                        if (mMissionState.MissionEventFrame > mMissionState.GenerationStartFrame + (mMissionState.HeroGateGuardTime.TotalSeconds * World.GameFramesPerSecond))
                        {
                            Hero hero = mWorld.LocalHero;
                            if (hero != null)
                            {
                                hero.EntityState.Home = mWorld.Bunker;

                                // The sprint is applied unless the current move agent id is 10 or
                                // any living non-hero attacker unit remains outside; the break
                                // stops at the first living one.
                                if (hero.EntityState.AgentMove.CurrentAgentID != 10)
                                {
                                    // hero shouldn't sprint to bunker if there's still an active mission unit
                                    bool missionUnitsStillPresent = false;
                                    foreach (UnitBase unit in mWorld.AttackerTroops.Units)
                                    {
                                        if (!unit.IsHero && unit.EntityState.IsAlive)
                                        {
                                            missionUnitsStillPresent = true;
                                            break;
                                        }
                                    }

                                    if (!missionUnitsStillPresent)
                                    {
                                        hero.EntityState.ChangeAgent(MoveAgent.MOVE_SPRINT);
                                    }
                                }
                            }
                        }            

                        // survivors get re-targeted to the Bunker if a gate opens
                        Gate gate = mWorld.PerimeterWall.GetGate(mMissionState.Direction);
                        BuildingBase bunker = mWorld.Bunker;
                        if (gate.Passible)
                        {
                            foreach (UnitBase unit in mWorld.AttackerTroops.Units)
                            {
                                if (!unit.IsHero && unit.EntityState.Home != bunker)
                                {
                                    unit.EntityState.Home = bunker;
                                    unit.EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
                                }
                            }
                        }
                        break;

                    // Ambush zombies arrive at Abandoned Inter-Zombie Time intervals (default 0.25
                    // s). Example: at 1/30 s per frame, 8 frames give 0.267 s, which is more than
                    // 0.25, so one spawns.
                    case MissionState.Phase.Abandoned:
                        IncrementMissionEventFrame();
                        if (((mMissionState.MissionEventFrame - mMissionState.LastZombieSpawnFrame) * World.SecondsPerGameFrame) > TuningVariables.Instance().GetVariableAsFloat("Abandoned Inter-Zombie Time", 0.25f))
                        {
                            mMissionState.LastZombieSpawnFrame = mMissionState.MissionEventFrame;

                            // if any remaining zombies in the stream, always spawn them before the random monster.
                            UnitDefinition zombie = null;

                            // A random stream entry is used only when its day plus night spawn
                            // chance is above zero. The chosen entry is not removed from the
                            // stream here.
                            if (mMissionState.ZombieStream.Count > 0)
                            {
                                int randomZombieIndex = mWorld.AIEngine.RandomRange(0, mMissionState.ZombieStream.Count);
                                UnitDefinition potentialMissionZombie = mMissionState.ZombieStream[randomZombieIndex];
                                if (potentialMissionZombie.DaySpawnChance + potentialMissionZombie.NightSpawnChance > 0.0f)
                                {
                                    zombie = potentialMissionZombie;
                                }
                            }

                            // if no mission zombies found, pull a random level-appr zombie
                            if (zombie == null)
                            {
                                UnitTemplate zombieTemplate = null;
                                // spawn a random zombie
                                zombieTemplate = UnitTemplateModel.Instance().GetTemplateByName("ZombieMale");
                                if (zombieTemplate != null)
                                {
                                    zombie = MissionUtil.FindUnitDefinitionToSpawn(zombieTemplate, mWorld.Bunker.EntityDefinition.Level, true);
                                }
                            }

                            if (zombie != null)
                            {
                                // Spawns at the world edge, not enraged. SetupSpawnedZombie adds
                                // no indicator in this phase.
                                Vector2 spawnLocation = MissionUtil.GetWorldEdgeLocation(Direction, mWorld);
                                SpawnZombieUnit(zombie, spawnLocation, false);

                                OnAmbushZombieGenerated(zombie, Direction);
                            }
                        }
                        break;
                }
            }

            // debug
            if (DebugLineManager.sDefendMode.SpawnRegions)
            {
                MissionUtil.DebugDrawSpawnRegions();
            }
		}

        protected void IncrementMissionEventFrame()
        {
            // Counts only frames with positive DeltaTime, so MissionEventFrame falls behind
            // World.FrameCount while time is stopped.
            mMissionState.MissionEventFrame += World.DeltaTime > 0 ? 1 : 0;
        }

        // ------------------------ GENERATION ---------------------------

        private void GenerateInitialSurvivors()
        {
            // early generation
            mMissionState.AverageGenerationPosition = Vector2.zero;
            mMissionState.UnitsGenerated = 0;
            // When TimeSinceGenerationStart exceeds 5.0, ProcessEvent moves each spawned unit
            // straight onto the gate's entrance cell.
            mMissionState.ShouldTeleportToDestination = mMissionState.TimeSinceGenerationStart > 5.0f;
            // All the frame counters start from this frame, so event delays, zombie spacing and
            // reminders are measured from the moment survivors are generated.
            mMissionState.GenerationStartFrame = World.FrameCount;
            mMissionState.LastZombieSpawnFrame = mMissionState.GenerationStartFrame;
            mMissionState.LastOpenGateReminderFrame = World.FrameCount;
            mMissionState.MissionEventFrame = World.FrameCount;
            mMissionState.IsInitialSurvivorGroupPositionSet = false;

            // Runs before the hero is placed because ProcessEvent records
            // InitialSurvivorGroupPosition from the first survivor event to spawn. Only events
            // with zero delay, or the lone survivor event once the horde is empty, can start this
            // frame.
            ProcessEvents();

            // orientate hero
            World world = World.Instance;
            Hero hero = world.LocalHero;
            if (hero != null)
            {
                // prepare to add surviving hero
                world.DefenderTroops.TransferUnit(world.AttackerTroops, hero);
                Vector2 position = world.GetPositionWithinCircle(mMissionState.InitialSurvivorGroupPosition, SPAWN_GROUP_RADIUS);
                hero.EntityState.CurrentCell = position;
                hero.gameObject.transform.localPosition = world.GridToWorldPosition(position);
                hero.ChangeEntityGroup(EntityGroup.Defend);
                // Like survivors spawned while the gates are closed, the hero is homed to the
                // mission gate.
                hero.EntityState.Home = world.PerimeterWall.GetGate(mMissionState.Direction);
                hero.SetActive(true);
                hero.Show();
            }

            // hero & survivors are on a mission, so disable jump points from previous mission
            MissionUtil.SetJumpPointsActive(false, mMissionState.Direction, mWorld);

            UpdateDebugButtons();
        }

        /// <summary>
        /// Takes an indicator from the pool, points it at the unit and tracks it for
        /// CleanUpMissionIndicators; does nothing without a pool.
        /// </summary>
        public void DisplayPowerupGiverUnitIndicator(UnitBase unit)
        {
            // display unit indicator over head
            if(mActiveUnitIndicators != null)
            {
                UiUnitIndicator unitIndicator = mActiveUnitIndicators.Fetch<UiUnitIndicator>();
                unitIndicator.TargetObject = unit.gameObject;
                unitIndicator.SetPowerupGiverIcon();
                unitIndicator.Show();
                mMissionUnitIndicators.Add(unitIndicator);
            }
        }

        /// <summary>
        /// Human units get the human icon and every other type gets the zombie icon; the indicator
        /// is tracked for cleanup like the powerup one.
        /// </summary>
        public void DisplayGenericUnitIndicator(UnitBase unit)
        {
            // display unit indicator over head
            if (mActiveUnitIndicators != null)
            {
                UiUnitIndicator unitIndicator = mActiveUnitIndicators.Fetch<UiUnitIndicator>();
                unitIndicator.TargetObject = unit.gameObject;

                if (unit.IsOfType(EntityType.Human))
                {
                    unitIndicator.SetGenericHumanIcon();
                }
                else
                {
                    unitIndicator.SetGenericZombieIcon();
                }
                unitIndicator.Show();
                mMissionUnitIndicators.Add(unitIndicator);
            }
        }

        /// <summary>
        /// Subscribed in OnActivated. The click sound plays and the hurry is recorded in the
        /// mission replay even when HurryHero changes nothing.
        /// </summary>
        private void OnHurryHeroPressed()
        {
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick, null);
            HurryHero();
            mWorld.MissionReplay.RecordHeroHurry();
        }
        
        /// <summary>
        /// Only acts in WaitingForHero, moving the GenerationStartFrame set from Recall Delay back
        /// to the current frame.
        /// </summary>
        public void HurryHero()
        {
            if (this.CurrentPhase == MissionState.Phase.WaitingForHero)
            {
                mMissionState.GenerationStartFrame = World.FrameCount;
            }
        }

        /// <summary>
        /// Converts the frames left before generation into seconds.
        /// </summary>
        public float TimeToGeneration { get { return mMissionState.FramesToGeneration * World.SecondsPerGameFrame; } }
        public int FramesToGeneration { get { return mMissionState.FramesToGeneration; } }
        public bool WaitingForGateToOpen { get { return mMissionState.CurrentPhase == MissionState.Phase.WaitingForGate; } }
        public bool WasMissionAbandoned { get { return mMissionState.CurrentPhase == MissionState.Phase.Abandoned; } }
        public bool GenerationComplete { get { return mMissionState.GenerationComplete; } }
        public Dictionary<string, object> RawMissionData { get { return mMissionState.RawMissionData; } }

        /// <summary>
        /// Opens the straggler phase. It picks NumPowerups indices into the zombie spawn order that
        /// SetupSpawnedZombie will turn into powerup givers. Example: with 2 powerups and 20
        /// zombies to spawn, picks of 3 and 17 make the 4th and 18th zombies counted from here
        /// givers.
        /// </summary>
        public virtual  void BeginStragglerGeneration()
        {
            this.CurrentPhase = MissionState.Phase.GatesOpened;

            // Restarts the counter SetupSpawnedZombie compares against the chosen indices.
            mMissionState.ZombieSpawnCounter = 0;
            mMissionState.PowerupGiverZombieIndices = new List<int>(mMissionState.NumPowerups);

            if (mMissionState.NumPowerups > 0)
            {
                for (int i = 0; i < mMissionState.NumPowerups; i++)
                {
                    int index = 0;
                    int limiter = 0;
                    bool found = false;
                    // Each pick retries up to 10 times to avoid an index already chosen; if all
                    // ten draws collide, the last one is still added.
                    do
                    {
                        index = mWorld.AIEngine.RandomRange(0, mMissionState.TotalZombiesToSpawn);
                        found = mMissionState.PowerupGiverZombieIndices.Contains(index);

                        if (!found)
                        {
                            break;
                        }
                    } while (++limiter < 10);

                    mMissionState.PowerupGiverZombieIndices.Add(index);
                }
            }

            // Teleporting stops, and GenerationStartFrame restarts at the current frame, so wave
            // delays and the gate guard time count from here.
            mMissionState.ShouldTeleportToDestination = false;
            mMissionState.GenerationStartFrame = World.FrameCount;
            SundownAudioManager.Instance.SetMusicState(SundownAudioManager.MusicState.Defense_Main);
        }

        /// <summary>
        /// Starts each due wave event and lets it spawn. Completed events are collected and removed
        /// after the loop, because removing from a List while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        protected virtual void ProcessEvents()
        {
            List<MissionWaveEvent> completedEvents = new List<MissionWaveEvent>();
            bool hordeKilled = mWorld.Horde.Units.Count == 0;

            foreach (MissionWaveEvent waveEvent in mMissionState.WaveEvents)
            {
                // Example: with GenerationStartFrame 1000, SpawnDelay 3 s and 30 fps, the event
                // starts once MissionEventFrame reaches 1090.
                bool missionEventStarted = (mMissionState.MissionEventFrame >= mMissionState.GenerationStartFrame + (waveEvent.SpawnDelay.TotalSeconds * World.GameFramesPerSecond));

                // A lone remaining survivor event starts early once the horde is empty, so the
                // player does not wait on its delay.
                if (!missionEventStarted && hordeKilled && waveEvent.Type == MissionWaveEvent.WaveType.Survivor && mMissionState.WaveEvents.Count == 1)
                {
                    missionEventStarted = true;
                }

                if (missionEventStarted)
                {
                    ProcessEvent(waveEvent);
                    if (waveEvent.IsComplete)
                    {
                        completedEvents.Add(waveEvent);
                    }
                }
            }

            // cleanup
            foreach (MissionWaveEvent completedEvent in completedEvents)
            {
                mMissionState.WaveEvents.Remove(completedEvent);
            }
        }

        protected virtual void ProcessEvent(MissionWaveEvent waveEvent) 
        {
            // Rate limit per event: FramesPerSpawn frames of World.FrameCount since
            // LastSpawnFrame; each call spawns at most one unit.
            if (World.FrameCount >= waveEvent.LastSpawnFrame + waveEvent.FramesPerSpawn)
            {
                Gate gate = mWorld.PerimeterWall.GetGate(mMissionState.Direction);
                List<UnitBase> units = new List<UnitBase>();
                List<UnitDefinition> unitsToRelease = new List<UnitDefinition>();

                if (DebugLineManager.sDefendMode.SpawnRegions)
                {
                    MissionUtil.DebugDrawSpawnPoint(waveEvent.SpawnLocation);
                }

                bool isInitialSurvivorGroup = false;
                // The first survivor event to spawn fixes the initial group position, and its
                // units are reported as the initial group.
                if (waveEvent.Type == MissionWaveEvent.WaveType.Survivor && !mMissionState.IsInitialSurvivorGroupPositionSet)
                {
                    mMissionState.InitialSurvivorGroupPosition = waveEvent.SpawnLocation;
                    mMissionState.IsInitialSurvivorGroupPositionSet = true;
                    isInitialSurvivorGroup = true;
                }

                // Create the unit
                UnitDefinition unitDefinition = waveEvent.NextUnit;
                if (unitDefinition != null)
                {
                    try
                    {
                        Vector2 spawnLocation = mWorld.GetPositionWithinCircle(waveEvent.SpawnLocation, SPAWN_GROUP_RADIUS);
                        UnitBase unit = waveEvent.Type == MissionWaveEvent.WaveType.Survivor ? SpawnSurvivorUnit(unitDefinition, spawnLocation, gate) : SpawnZombieUnit(unitDefinition, spawnLocation, true);
                        if (mMissionState.ShouldTeleportToDestination)
                        {
                            unit.EntityState.CurrentCell = gate.GetEntranceCell(unit);
                        }
                        // Running mean of spawn cells: (n·avg + cell)/(n+1). Example: n=2, avg
                        // (10,0), cell (16,0) gives (20+16)/3 = (12,0).
                        mMissionState.AverageGenerationPosition = (mMissionState.UnitsGenerated * mMissionState.AverageGenerationPosition + unit.EntityState.CurrentCell) / (mMissionState.UnitsGenerated + 1);
                        mMissionState.UnitsGenerated++;
                        units.Add(unit);
                    }
                    catch (Exception)
                    {
                    }

                    // Even when spawning threw and nothing was counted, the definition is removed
                    // from the event, so it is not tried again.
                    unitsToRelease.Add(unitDefinition);
                    waveEvent.RemoveUnits(unitsToRelease);

                    // The event fires only when a survivor actually spawned.
                    if (waveEvent.Type == MissionWaveEvent.WaveType.Survivor && units.Count > 0)
                    {
                        OnSurvivorsGenerated(units, isInitialSurvivorGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Survivors join the Town team and are hostile to the Horde. They go straight to the
        /// bunker if any gate is opening or passable; otherwise they head for the mission gate.
        /// </summary>
        protected UnitBase SpawnSurvivorUnit(UnitDefinition unitDefinition, Vector2 position, Gate gate)
        {
            // create survivor
            UnitBase survivor;
            survivor = mWorld.AttackerTroops.AddUnit(unitDefinition, EntityGroup.Defend, position, false, UnitSpawnOptions.PlaySpawnSfx);
            survivor.Team = EntityTeam.Town;
            survivor.TeamsAggressiveAgainst = EntityTeam.Horde;

            // send the unit straight to the bunker if any gate is currently open
            if (mWorld.PerimeterWall.IsAnyGateOpeningOrPassible())
            {
                survivor.EntityState.Home = mWorld.Bunker;
                survivor.EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
            }
            else
            {
                survivor.EntityState.Home = gate;
            }

            // indicate that a survivor spawned by using a nonstandard UI unit indicator
            DisplayGenericUnitIndicator(survivor);

            // check to see if we need to spawn an aura fx around it
            if (survivor.EntityDefinition.Name.StartsWith("Super"))
            {
                mWorld.VFX.CreateSuperTraderAuraVFX(survivor);
            }

            return survivor;
        }

        /// <summary>
        /// Places the zombie at a given grid position; the Direction overload below lets the horde
        /// choose an edge spawn. Both finish in SetupSpawnedZombie.
        /// </summary>
        protected UnitBase SpawnZombieUnit(UnitDefinition unitDefinition, Vector2 position, bool enraged)
        {
            UnitBase zombie;
            zombie = mWorld.Horde.AddUnit(unitDefinition, EntityGroup.Defend, position, false, UnitSpawnOptions.PlaySpawnSfx);
            SetupSpawnedZombie(zombie, enraged);

            return zombie;
        }

        protected UnitBase SpawnZombieUnit(UnitDefinition unitDefinition, Direction direction, bool enraged)
        {
            UnitBase zombie;
            zombie = mWorld.Horde.AddUnit(unitDefinition, EntityGroup.Defend, direction, UnitSpawnOptions.PlaySpawnSfx);
            SetupSpawnedZombie(zombie, enraged);
            return zombie;
        }

        /// <summary>
        /// The counter advances for every zombie, abandoned-phase ones included. A zombie becomes a
        /// giver when the counter's current value is still in PowerupGiverZombieIndices; Remove
        /// takes that entry out so it matches once. The null check covers missions where
        /// BeginStragglerGeneration has not run.
        /// </summary>
        protected void SetupSpawnedZombie(UnitBase zombie, bool enrage)
        {
            mGeneratedZombies.Add(zombie.EntityDefinition);
            // Flag combination: hostile to both Town and Raider teams.
            zombie.TeamsAggressiveAgainst = EntityTeam.Town | EntityTeam.Raider;

            // indicate special zombies and monsters
            if (mMissionState.CurrentPhase != MissionState.Phase.Abandoned)
            {
                // Powerup givers are counted first
                if (mMissionState.PowerupGiverZombieIndices != null && mMissionState.PowerupGiverZombieIndices.Remove(mMissionState.ZombieSpawnCounter))
                {
                    zombie.EntityState.IsPowerupGiver = true;
                    DisplayPowerupGiverUnitIndicator(zombie);

                    // listen to kill event.
                    zombie.EntityState.EntityKilled += OnPowerupGiverKilled;
                }
                else
                {
                    DisplayGenericUnitIndicator(zombie);
                }
            }

            mMissionState.ZombieSpawnCounter++;

            if (enrage)
            {
                zombie.EntityState.Enrage();
            }
        }

		/// <summary>
		/// Caches the world and the HUD pieces and subscribes to the hurry button. Gate Guard Time
		/// (default 7.0 s) is turned into ticks, e.g. 7.0 × 10,000,000 = 70,000,000.
		/// </summary>
		protected override void OnActivated()
		{
            mWorld = World.GetInstance();

            UiContentManager manager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
            mNonInteractiveMessaging = manager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING).GetComponent<UiNonInteractiveMessaging>();
            mBuildHud = manager.GetUiContent<UiBuildHud>(UiContentManager.UiContentId.CONTENT_HUD_BUILD);
            
            mUiEventProxy.HeroHurryButtonPressed += OnHurryHeroPressed;

            mMissionState.HeroGateGuardTime = new TimeSpan((long)(TuningVariables.Instance().GetVariableAsFloat("Gate Guard Time", 7.0f) * TimeSpan.TicksPerSecond));
		}

		protected override void OnDeactivated()
		{
            // Mirrors the subscription in OnActivated so repeated activations do not stack
            // handlers.
            mUiEventProxy.HeroHurryButtonPressed -= OnHurryHeroPressed;
		}

        private void UpdateDebugButtons()
		{
		}

        /// <summary>
        /// Debug shortcut: drops the zombie wave events, kills every horde unit and moves
        /// MissionEventFrame 50000 frames past the start, so every remaining event's delay has
        /// passed.
        /// </summary>
        private void DEBUG_CompleteMission(DebugMenuButtonInfo buttonInfo)
		{
            // remove any remaining zombie spawn events
            List<MissionWaveEvent> zombieWaveEvents = new List<MissionWaveEvent>();
            // Collected first and removed afterwards, since the list cannot change during its own
            // enumeration.
            foreach (MissionWaveEvent waveEvent in mMissionState.WaveEvents)
            {
                if(waveEvent.Type == MissionWaveEvent.WaveType.Zombie)
                {
                    zombieWaveEvents.Add(waveEvent);
                }
            }
            foreach(MissionWaveEvent zombieWaveEvent in zombieWaveEvents)
            {
                mMissionState.WaveEvents.Remove(zombieWaveEvent);
            }
            
            // kill any existing zombie units (this is needed if they've already all spawned)
            foreach (UnitBase unit in mWorld.Horde.Units)
            {
                unit.EntityState.Kill(new EffectSource(), false);
            }
            
            // set a large frame ahead so that mission events would have been triggered
            mMissionState.MissionEventFrame = mMissionState.GenerationStartFrame + 50000;
        }

        private void DEBUG_CancelMission(DebugMenuButtonInfo buttonInfo)
		{
            CompleteMission();
		}

        private void DEBUG_AbandonSurvivors(DebugMenuButtonInfo buttonInfo)
		{
            AbandonSurvivors();
		}

        /// <summary>
        /// Hands every tracked indicator back to the pool. The list is cleared even when there is
        /// no pool.
        /// </summary>
        private void CleanUpMissionIndicators()
        {
            if (mActiveUnitIndicators != null)
            {
                foreach (UiUnitIndicator missionIndicator in mMissionUnitIndicators)
                {
                    mActiveUnitIndicators.Release(missionIndicator.gameObject);
                }
            }

            mMissionUnitIndicators.Clear();
        }

        public void SetShotsAllowedDuringRecall(bool flag)
        {
            mMissionState.AllowShotsDuringRecall = flag;
        }

        /// <summary>
        /// Never allowed while abandoned. The mission-direction gate opens only in WaitingForGate;
        /// any other gate, or that one in another phase, opens when a living attacker unit outside
        /// the wall is near it.
        /// </summary>
        public bool CanGateBeOpened(Gate gate)
        {
            // disable gate open when abandoned
            if (WasMissionAbandoned)
            {
                return false;
            }

            // set correct gate as openable based on mission direction
            if (mMissionState.CurrentPhase == MissionState.Phase.WaitingForGate && 
                gate.Direction == this.Direction)
            {
                return true;
            }
            else
            {
                // allow secondary gate opening based on tuning variable
                if (AnySurvivorsWithinRangeOfSecondaryGate(gate))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Example with radius 20: a unit 12 cells across and 16 up gives 144+256 = 400 ≤ 400, so
        /// it qualifies. Every non-defeated attacker unit counts, the hero included while it sits
        /// in AttackerTroops.
        /// </summary>
        public bool AnySurvivorsWithinRangeOfSecondaryGate(Gate gate)
        {
            UnitList unitManager = mWorld.AttackerTroops;
            foreach(UnitBase unit in unitManager.Units)
            {
                if (!unit.EntityState.IsDefeated)
                {
                    // Re-read for each unit; the squared comparison avoids a square root.
                    int secondaryGateActivationRadius = TuningVariables.Instance().GetVariableAsInt("Survivor Gate Activation Radius", 20);
                    Vector2 distanceToPlayer = (gate.EntityState.CurrentCell - unit.EntityState.CurrentCell);
                    if (mWorld.PerimeterWall.IsPointOutsideWall(unit.EntityState.CurrentCell) && distanceToPlayer.sqrMagnitude <= secondaryGateActivationRadius * secondaryGateActivationRadius)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public Direction        Direction { get { return mMissionState.Direction; } }
        public float            MaxEnragementCone { get { return mMissionState.MaxEnragementCone; } }
        public bool             Jackpot { get { return mMissionState.Jackpot; } }
        public bool             AllowShotsDuringRecall { get { return mMissionState.AllowShotsDuringRecall; } }
        public bool             WaitingForHeroToLeaveTown { get { return mMissionState.WaitingForHeroToLeaveTown; } }
        public List<MissionWaveEvent>       WaveEvents { get { return mMissionState.WaveEvents; } }
        public MissionState.Phase           CurrentPhase {
            get { return mMissionState.CurrentPhase; }
            // Every assignment, even to the same phase, raises MissionPhaseChanged.
            set {
                mMissionState.CurrentPhase = value;
                OnMissionPhaseChanged();
                UpdateDebugButtons();
            }
        }

        /// <summary>
        /// Reads MissionInfo.Id, which DispatchMission set equal to MissionId. It dereferences
        /// MissionInfo, so it needs a dispatched mission.
        /// </summary>
        public int          CurrentMissionId { get { return mMissionState.MissionInfo.Id; } }
        public MissionInfo  CurrentMissionInfo { get { return mMissionState.MissionInfo; } }
        public long         MissionStartTime { get { return mMissionState.MissionStartTime; } }
        /// <summary>
        /// Converts the phase's frame count into seconds.
        /// </summary>
        public float        MissionPhaseDuration { get { return mMissionState.MissionPhaseFrameDuration * World.SecondsPerGameFrame; } }
        public int          MissionPhaseFrameDuration { get { return mMissionState.MissionPhaseFrameDuration; } }
        public bool         IsAbandonable 
        {
            get { return mMissionState.IsAbandonable; }
            set { mMissionState.IsAbandonable = value; }
        }
        /// <summary>
        /// Returns the live list, which CompleteMission clears.
        /// </summary>
        public List<EntityDefinition>   GeneratedZombies { get { return mGeneratedZombies; } }
	}
}
