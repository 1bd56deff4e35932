/*
 * Runs a building that owns one spawned truck unit and a parking spot, and offers a stored
 * happiness value that the player can collect. Each UpdateEntity steps the truck's parking state
 * machine in UpdateIceCreamTruck and then shows or hides a floating collect icon. OnSelected
 * collects by zeroing the stored value and sending the truck on a timed build-mode route. Parking
 * data (mParkingPoi, mParkingInteractionPosition) must exist before the truck is created, so most
 * entry points call InitializeParking first when mParkingPoi is null. While mCurrentTruckGoal is
 * None the state machine drives the truck back to its spot, and any other goal sends it off
 * driving randomly on roads.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class IceCreamBuilding : ParkingLotBuilding
{
    /// <summary>
    /// Build-mode route length, 180, counted down by World.DeltaTime in UpdateIceCreamTruck; when
    /// it reaches zero the goal returns to None and the truck is recalled.
    /// </summary>
    private static float TRUCK_BUILD_MODE_ROUTE_DURATION = 3 * 60;
    /// <summary>
    /// Used both for the parking interaction position and the truck's initial facing, so a spawned
    /// truck starts with the same facing the parking spot uses.
    /// </summary>
    private static float TRUCK_PARKING_FACING_DIRECTION = Mathf.PI;
    private static string TRUCK_UNIT_NAME = "ZombieAttractorMobile";
    private static string EFFECT_SOURCE_INITIAL_BOOST = "vhclintlspd";

    /// <summary>
    /// The happiness can only be collected, and the icon shown, while the building's agent strategy
    /// reports this agent ID.
    /// </summary>
    private const int READY_TO_COLLECT_HAPPINESS_AGENT_ID = 22;

    /// <summary>
    /// Reset on setup, construction completion and collection, and written and read by the
    /// serialize methods under the LastLootTime key.
    /// </summary>
    private System.DateTime mLastLootTime;

    /// <summary>
    /// Tracks registration with the icon manager, so Register and Unregister are each called only
    /// on a change of state even though UpdateEntity asks every update.
    /// </summary>
    private bool mIsShowingCollectionIcon;
    /// <summary>
    /// True while the base OnSelected accepted the selection; it keeps the collect icon hidden
    /// until OnDeselected.
    /// </summary>
    private bool mIsSelected;

    private UiFloatingIconManager mFloatingIconManager;

    private bool mIsRouteTimerActive = false;
    private float mTruckRouteTimer;

    public override void Start()
    {
        base.Start();
        // The icon manager is optional: when no such object exists, mFloatingIconManager stays
        // null and Show/HideCollectionIcon do nothing.
        GameObject floatingIconManagerObj = GameObject.Find("FloatingIconManager");
        if (floatingIconManagerObj)
        {
            mFloatingIconManager = floatingIconManagerObj.GetComponent<UiFloatingIconManager>();
        }
    }

    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);
        // A new building starts its loot clock now; DeserializeAdditionalData also sets this field
        // from saved data.
        mLastLootTime = ServerClock.Now;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Unregisters the icon so the manager keeps no entry for a destroyed building; the base
        // OnDestroy in ParkingLotBuilding despawns the truck.
        HideCollectionIcon();
    }

    public override void UpdateEntity()
    {
        base.UpdateEntity();
        // Before construction completes there is no truck: the else branch despawns any existing
        // one and hides the icon.
        if (CanHaveTruck)
        {
            UpdateIceCreamTruck();

            if (mIsSelected)
            {
                HideCollectionIcon();
            }
            else
            {
                int happinessToCollect = GetCollectedHappinessBuff();
                // The icon shows only when stored happiness is positive and the strategy sits in
                // the ready agent; the same test gates collection in OnSelected.
                if (!mIsRouteTimerActive && happinessToCollect > 0 && EntityState.AgentStrategy.CurrentAgentID == READY_TO_COLLECT_HAPPINESS_AGENT_ID)
                {
                    ShowCollectionIcon();
                }
                else
                {
                    HideCollectionIcon();
                }
            }
        }
        else
        {
            DestroyTruck();
            HideCollectionIcon();
        }
    }

    public override bool OnSelected()
    {
        // The base result decides whether the normal building action runs; a collection overrides
        // it to false.
        bool doBuildingAction = base.OnSelected();
        int happinessToCollect = GetCollectedHappinessBuff();
        if (!mIsRouteTimerActive && happinessToCollect > 0 && EntityState.AgentStrategy.CurrentAgentID == READY_TO_COLLECT_HAPPINESS_AGENT_ID)
        {
            // Zeroing the shared store entry makes GetCollectedHappinessBuff return 0, so the icon
            // is hidden on the next update.
            EntityState.AgentStateStore[StrategyCollectHappinessBuff.KEY_HAPPINESS_STORED] = 0;
            mLastLootTime = ServerClock.Now;
            // Collection sends the truck out for TRUCK_BUILD_MODE_ROUTE_DURATION before it is
            // recalled.
            StartBuildModeTruckRoute();
            doBuildingAction = false;
        }
        else
        {
            // mIsSelected mirrors whether the base accepted the selection; a collection leaves it
            // unchanged.
            mIsSelected = doBuildingAction;
        }
        return doBuildingAction;
    }

    public override void OnDeselected()
    {
        mIsSelected = false;
    }

    public override void OnConstructionComplete()
    {
        base.OnConstructionComplete();
        mLastLootTime = ServerClock.Now;
    }

    public override void SerializeAdditionalData(Dictionary<string, object> buildingDict)
    {
        // Stores the time as a ServerClock timestamp under LastLootTime, the key
        // DeserializeAdditionalData reads back.
        buildingDict.Add("LastLootTime", ServerClock.ToTimestamp(mLastLootTime));
    }

    public override void DeserializeAdditionalData(Dictionary<string, object> buildingDict)
    {
        object lastLootTimeObject;
        buildingDict.TryGetValue("LastLootTime", out lastLootTimeObject);
        // A missing key leaves the object null, and Convert.ToInt64 turns null into 0, so an
        // absent or non-positive timestamp falls back to now.
        long lastLootTime = System.Convert.ToInt64(lastLootTimeObject);
        if (lastLootTime > 0)
        {
            mLastLootTime = ServerClock.ToDateTime(lastLootTime);
        }
        else
        {
            mLastLootTime = ServerClock.Now;
        }
    }

    private void ShowCollectionIcon()
    {
        if (mFloatingIconManager && !mIsShowingCollectionIcon)
        {
            mFloatingIconManager.RegisterForIcon(this, UiFloatingIconId.COLLECT_HAPPINESS);
            mIsShowingCollectionIcon = true;
        }
    }

    private void HideCollectionIcon()
    {
        if (mFloatingIconManager && mIsShowingCollectionIcon)
        {
            mFloatingIconManager.UnregisterForIcon(this);
            mIsShowingCollectionIcon = false;
        }
    }

    /// <summary>
    /// Puts the truck into an idle, non-aggressive state for build mode. Parking is initialised if
    /// needed and the truck spawned if missing. Its goal is cleared so UpdateIceCreamTruck recalls
    /// it, gasoline use is switched off, health is reset and the vehicle sound stopped. If the
    /// building is not complete, the truck is removed instead.
    /// </summary>
    public void SetupForBuildMode()
    {
        if (mParkingPoi == null)
        {
            InitializeParking();
        }

        if (CanHaveTruck)
        {
            // When the truck already exists, including one just spawned by InitializeParking,
            // CreateTruck() only rebuilds the POI interaction state.
            CreateTruck();
            mCurrentTruckGoal = TruckGoal.None;
            mTruck.IsUsingGasoline = false;
            mTruck.EntityState.ResetHealth();
            mTruck.EntityState.IsAggroEnabled = false;
            mTruck.StopVehicleSfx();
        }
        else
        {
            DestroyTruck();
        }
    }

    /// <summary>
    /// Same steps as SetupForBuildMode except that the vehicle sound is not stopped.
    /// </summary>
    public void SetupForDefendMode()
    {
        if (mParkingPoi == null)
        {
            InitializeParking();
        }

        if (CanHaveTruck)
        {
            CreateTruck();
            mCurrentTruckGoal = TruckGoal.None;
            mTruck.IsUsingGasoline = false;
            mTruck.EntityState.ResetHealth();
            mTruck.EntityState.IsAggroEnabled = false;
        }
        else
        {
            DestroyTruck();
        }
    }

    /// <summary>
    /// Launches the defend-mode drive: gasoline time is set from Duration1, aggro is enabled, and a
    /// ramping speed effect is applied from Duration2 and MoveSpeedMultiplier. Setting the goal to
    /// DriveInDefendMode makes UpdateIceCreamTruck send a parked truck off on random road driving.
    /// </summary>
    public void StartDefendModeTruckRoute(SpellDefinition spellDefinition)
    {
        if (CanHaveTruck)
        {
            // InitializeParking also spawns the truck when the building is complete, so only one
            // of the two calls is needed to have a truck.
            if (mParkingPoi == null)
            {
                InitializeParking();
            }
            else if (mTruck == null)
            {
                CreateTruck();
            }

            mTruck.SetMaxGasolineTime(spellDefinition.Duration1);
            mTruck.SetGasolineTimeRemaining(spellDefinition.Duration1);
            mTruck.IsUsingGasoline = true;

            mTruck.RefillGasoline();
            mTruck.EntityState.ResetHealth();
            mTruck.EntityState.IsAggroEnabled = true;
            mTruck.StartVehicleSfx();

            mTruck.EntityState.EntityEffectManager.ApplyOrRefreshRampingMoveSpeedEffect(EFFECT_SOURCE_INITIAL_BOOST, spellDefinition.Duration2, spellDefinition.MoveSpeedMultiplier, 1.0f);
            mCurrentTruckGoal = TruckGoal.DriveInDefendMode;
        }
    }

    /// <summary>
    /// Starts the collection drive: aggro is switched off, the goal is set to DriveInBuildMode, and
    /// the timer is loaded with 180 for UpdateIceCreamTruck to count down.
    /// </summary>
    private void StartBuildModeTruckRoute()
    {
        if (CanHaveTruck)
        {
            if (mParkingPoi == null)
            {
                InitializeParking();
            }
            else if (mTruck == null)
            {
                CreateTruck();
            }

            mTruck.EntityState.IsAggroEnabled = false;
            mCurrentTruckGoal = TruckGoal.DriveInBuildMode;
            mTruckRouteTimer = TRUCK_BUILD_MODE_ROUTE_DURATION;
        }
    }

    /// <summary>
    /// Builds the parking spot at GetParkingOffset relative to the building, with the approach
    /// point at the entrance cell's centre, then spawns the truck on that spot if construction is
    /// complete.
    /// </summary>
    override protected void InitializeParking()
    {
        Vector2 parkingOffset = GetParkingOffset();
        Vector2 parkingEntrance = GridUtils.GetCellCenter(EntityState.EntranceOffset);
        mParkingInteractionPosition = new PointOfInterestBase.InteractionPosition(parkingOffset, parkingEntrance, this, TRUCK_PARKING_FACING_DIRECTION);
        mParkingPoi = new PointOfInterestSingle(mParkingInteractionPosition, 0.2f, 0.2f, PointOfInterestBase.InteractionType.Idle, false);

        if (CanHaveTruck)
        {
            // Same position the base CreateTruck() uses: the building cell plus the parking
            // offset.
            CreateTruck(parkingOffset + EntityState.CurrentCell);
        }
    }

    /// <summary>
    /// Per-update truck state machine, run only while the truck exists and is alive. With goal None
    /// it brings the truck home. Driving switches to recall agents and a new POI interaction
    /// (Recalling). Reaching MovingToInteractionPosition switches to parking agents
    /// (EnteringParkingLot), and reaching Interacting makes it Parked, where it stays. With any
    /// other goal, a parked truck whose POI visit ends, or one that is leaving or recalling, is
    /// switched to random road driving.
    /// </summary>
    private void UpdateIceCreamTruck()
    {
        if (mParkingPoi == null)
        {
            InitializeParking();
        }

        if (mTruck != null && mTruck.EntityState.IsAlive)
        {
            if (mCurrentTruckGoal == TruckGoal.None)
            {
                switch (mTruckState)
                {
                    case TruckState.LeavingParkingLot:
                        // A truck still leaving when its goal returns to None first finishes
                        // leaving; then the Driving case recalls it.
                        if (!PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState))
                        {
                            mTruckState = TruckState.Driving;
                        }
                        break;

                    case TruckState.Driving:
                        SetAgentsForRecalling();
                        // Recall reactivates the parking POI and starts a new interaction toward
                        // it.
                        mParkingPoi.IsActive = true;
                        mPoiInteractionState = new PoiInteractionState(mParkingPoi, mParkingInteractionPosition, mWorld);
                        mTruckState = TruckState.Recalling;
                        break;

                    case TruckState.Recalling:
                        PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
                        if (mPoiInteractionState.CurrentPhase == PoiInteractionState.InteractionPhase.MovingToInteractionPosition)
                        {
                            SetAgentsForParking();
                            mTruckState = TruckState.EnteringParkingLot;
                        }
                        break;

                    case TruckState.EnteringParkingLot:
                        PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
                        if (mPoiInteractionState.CurrentPhase == PoiInteractionState.InteractionPhase.Interacting)
                        {
                            mTruckState = TruckState.Parked;
                        }
                        break;
                }
            }
            else
            {
                switch (mTruckState)
                {
                    case TruckState.EnteringParkingLot:
                    {
                        PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
                        if (mPoiInteractionState.CurrentPhase == PoiInteractionState.InteractionPhase.Interacting)
                        {
                            mTruckState = TruckState.Parked;
                        }
                    }
                    break;

                    case TruckState.Parked:
                    {
                        // UpdatePoiProgress returning false means the visit ended, so the truck
                        // drives off; reaching LeavingToApproachPosition only marks it as on its
                        // way out.
                        bool isParked = PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
                        if (!isParked)
                        {
                            SetAgentsForRandomDriving();
                            mTruckState = TruckState.Driving;
                        }
                        else if (mPoiInteractionState.CurrentPhase == PoiInteractionState.InteractionPhase.LeavingToApproachPosition)
                        {
                            mTruckState = TruckState.LeavingParkingLot;
                        }
                    }
                    break;

                    case TruckState.LeavingParkingLot:
                    {
                        if (!PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState))
                        {
                            SetAgentsForRandomDriving();
                            mTruckState = TruckState.Driving;
                        }
                    }
                    break;

                    case TruckState.Recalling:
                    {
                        // A recall in progress is abandoned at once when a new goal arrives.
                        SetAgentsForRandomDriving();
                        mTruckState = TruckState.Driving;
                    }
                    break;
                }

                // Only build mode is timed. Example: 180 with a DeltaTime of 0.5 per update
                // expires after 360 updates; once the goal is None, the next update's Driving case
                // starts the recall.
                if (mCurrentTruckGoal == TruckGoal.DriveInBuildMode)
                {
                    mTruckRouteTimer -= World.DeltaTime;
                    if (mTruckRouteTimer <= 0)
                    {
                        mCurrentTruckGoal = TruckGoal.None;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the happiness count kept in the shared AgentStateStore under
    /// StrategyCollectHappinessBuff's key, and a missing key counts as 0. The entry is unboxed as
    /// int, so it must be stored as an int.
    /// </summary>
    private int GetCollectedHappinessBuff()
    {
        if (EntityState.AgentStateStore.ContainsKey(StrategyCollectHappinessBuff.KEY_HAPPINESS_STORED))
        {
            return (int)EntityState.AgentStateStore[StrategyCollectHappinessBuff.KEY_HAPPINESS_STORED];
        }

        return 0;
    }

    /// <summary>
    /// Uses the same navigation and move agents as recalling, but with a random-on-roads
    /// destination instead of a target position.
    /// </summary>
    protected void SetAgentsForRandomDriving()
    {
        mTruck.EntityState.ChangeAgent(NavigationAgent.NAVIGATION_PATHFINDING_DRIVE);
        mTruck.EntityState.ChangeAgent(DestinationAgent.DESTINATION_RANDOMTRAVELONROADS);
        mTruck.EntityState.ChangeAgent(MoveAgent.MOVE_DRIVE);
    }

    /// <summary>
    /// Spawns the truck as a defender unit at startingPosition, from the TRUCK_UNIT_NAME template
    /// at this building's level, parked, non-aggressive and without gasoline use. An existing truck
    /// is kept, and in every case the POI interaction state is rebuilt.
    /// </summary>
    override protected void CreateTruck(Vector2 startingPosition)
    {
        if (mTruck == null)
        {
            HumanTroops defenderTroops = mWorld.DefenderTroops;
            UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(TRUCK_UNIT_NAME);
            UnitDefinition definition = template.FindDefinitionByLevel(EntityDefinition.Level);
            mTruck = defenderTroops.AddUnit(definition, EntityGroup.Defend, startingPosition, false, UnitSpawnOptions.None) as IceCreamTruck;
            mTruck.EntityState.CurrentDestinationCell = startingPosition;
            mTruck.EntityState.CurrentTargetCell = startingPosition;
            mTruck.EntityState.AnimationState.FacingDirection = TRUCK_PARKING_FACING_DIRECTION;
            mTruck.EntityState.IsAggroEnabled = false;
            mTruck.IsUsingGasoline = false;

            // The truck ID is this building's ID plus kBaseChildEntityId, so the same building
            // always yields the same truck ID.
            mTruck.ID = ID + kBaseChildEntityId;
            mTruck.name = definition.Name + " Lvl " + definition.Level + " " + mTruck.ID;

            // Starting as Parked with parking agents means UpdateIceCreamTruck leaves it at rest
            // until a goal is set.
            mTruckState = TruckState.Parked;
            SetAgentsForParking();
        }
        ResetPoiInteractionState();
    }

    override protected void DestroyTruck()
    {
        if (mTruck != null)
        {
            // Clearing the reference lets the next CreateTruck spawn a new unit.
            mTruck.Despawn(UnitDespawnOptions.None);
            mTruck = null;
        }
    }

    /// <summary>
    /// Example: entrance offset (2,0) and width 4 give (4,0), half the building's width to the
    /// right of the entrance.
    /// </summary>
    override protected Vector2 GetParkingOffset()
    {
        Vector2 parkingOffset = EntityState.EntranceOffset;
        parkingOffset.x += EntityDefinition.Width / 2.0f;
        return parkingOffset;
    }
}
