/*
 * Keeps one Steamroller defender unit parked at this building and drives it through a small state
 * machine each update. The Setup methods park it with fresh health, and the Start methods fill its
 * gasoline or start a timer and set a goal that sends it out. UpdateSteamroller reads that goal:
 * with a goal set, it moves the truck out of the lot and keeps it driving. With no goal, it
 * recalls the truck through Driving, Recalling, EnteringParkingLot and Parked. Any method may
 * lazily build the parking point, which also spawns the truck, and a building that cannot have a
 * truck despawns it.
 */
using System.Xml.Serialization;
using TorviVia;
using UnityEngine;

public class SteamrollerBuilding : ParkingLotBuilding
{
	/// <summary>
	/// Length of a build-mode drive, counted down by World.DeltaTime in UpdateSteamroller.
	/// </summary>
	private static float TRUCK_BUILD_MODE_ROUTE_DURATION = 180.0f;
	/// <summary>
	/// Facing angle used both for the spawned truck and for the parking interaction position, so a
	/// parked truck and a new truck face the same way.
	/// </summary>
	private static float TRUCK_PARKING_FACING_DIRECTION = Mathf.PI;
	private static string TRUCK_UNIT_NAME = "Steamroller";
	private static string EFFECT_SOURCE_INITIAL_BOOST = "vhclintlspd";
	
	/// <summary>
	/// Remaining build-mode drive time; only read while the goal is DriveInBuildMode.
	/// </summary>
	private float mTruckRouteTimer;
	
	public override void UpdateEntity()
	{
		base.UpdateEntity();
		
		if (CanHaveTruck)
		{
			UpdateSteamroller();
		}
		else
		{
			DestroyTruck();
		}
	}

	public void SetupForBuildMode()
	{
		// The parking point is built first because InitializeParking also spawns the truck when
		// none exists.
		if (mParkingPoi == null)
		{
			InitializeParking();
		}
		
		if (CanHaveTruck)
		{
			CreateTruck();
		
			// Clearing the goal makes UpdateSteamroller bring the truck back to the lot instead of
			// driving.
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
	/// Same as build-mode setup except aggro and vehicle sound are left as they are.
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
		}
		else
		{
			DestroyTruck();
		}
	}

	public void StartDefendModeTruckRoute(SpellDefinition spellDefinition)
	{
		if (CanHaveTruck)
		{
			// InitializeParking spawns the truck itself, so CreateTruck is only needed when the
			// parking point already exists but the truck was destroyed.
			if (mParkingPoi == null)
			{
				InitializeParking();
			}
			else if (mTruck == null)
			{
				CreateTruck();
			}
		
			// Duration1 sets both the tank size and the fuel left, so the truck starts each route
			// with a full tank of that length.
			mTruck.SetMaxGasolineTime(spellDefinition.Duration1);
			mTruck.SetGasolineTimeRemaining(spellDefinition.Duration1);
			mTruck.IsUsingGasoline = true;
			mTruck.RefillGasoline();
			
			mTruck.EntityState.ResetHealth();
			
			mTruck.StartVehicleSfx();
		
			// Give the steamroller a move speed buff so it gobbles up zombies
			mTruck.EntityState.EntityEffectManager.ApplyOrRefreshRampingMoveSpeedEffect(
				EFFECT_SOURCE_INITIAL_BOOST,
				spellDefinition.Duration2,
				spellDefinition.MoveSpeedMultiplier,
				1.0f);
		
			mCurrentTruckGoal = TruckGoal.DriveInDefendMode;
		
			// A parked truck gets its parking agents again before the Parked case of
			// UpdateSteamroller takes it out of the lot.
			if (mTruckState == TruckState.Parked)
			{
				SetAgentsForParking();
			}
		}
	}
	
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
			// For example, 180 is counted down by each update's World.DeltaTime; at zero or below,
			// the goal returns to None and the truck is recalled.
			mTruckRouteTimer = TRUCK_BUILD_MODE_ROUTE_DURATION;
		}
	}

	protected override void InitializeParking()
	{
		// Example: an entrance offset of (2, 0) gives a parking offset of (2.5, 1). The truck
		// spawns at that offset plus the building's current cell.
		Vector2 parkingOffset = GetParkingOffset();
		Vector2 entranceCellCenter = GridUtils.GetCellCenter(EntityState.EntranceOffset);
	
		mParkingInteractionPosition = new PointOfInterestBase.InteractionPosition(
			parkingOffset, 
			entranceCellCenter, 
			this,
			TRUCK_PARKING_FACING_DIRECTION);
		mParkingPoi = new PointOfInterestSingle(mParkingInteractionPosition, 0.2f, 0.2f, PointOfInterestBase.InteractionType.Idle, false);
	
		if (CanHaveTruck)
		{
			CreateTruck(parkingOffset + EntityState.CurrentCell);
		}
	}
	
	private void UpdateSteamroller()
	{
		if (mParkingPoi == null)
		{
			InitializeParking();
		}
		
		// A destroyed or dead truck freezes the state machine; nothing here respawns it.
		if (mTruck != null && mTruck.EntityState.IsAlive)
		{
			// No goal: walk the truck back through Driving, Recalling, EnteringParkingLot and
			// finally Parked, then stay there.
			if (mCurrentTruckGoal == TruckGoal.None)
			{
				switch (mTruckState)
				{
					case TruckState.LeavingParkingLot:
					{
						bool stillInteracting = PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
					
						if (!stillInteracting)
						{
							mTruckState = TruckState.Driving;
						}
					
						break;
					}
				
					case TruckState.Driving:
					{
						// Driving is only a one-update step here: it re-activates the parking
						// point and starts a new interaction so the truck heads home.
						SetAgentsForRecalling();
					
						mParkingPoi.IsActive = true;
						mPoiInteractionState = new PoiInteractionState(mParkingPoi, mParkingInteractionPosition, mWorld);
					
						mTruckState = TruckState.Recalling;
					
						break;
					}
				
					case TruckState.Recalling:
					{
						PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
					
						// Once the interaction reaches MovingToInteractionPosition, the truck
						// switches to parking agents for the final approach.
						if (mPoiInteractionState.CurrentPhase == PoiInteractionState.InteractionPhase.MovingToInteractionPosition)
						{
							SetAgentsForParking();
						
							mTruckState = TruckState.EnteringParkingLot;
						}
					
						break;
					}
				
					case TruckState.EnteringParkingLot:
					{
						PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
					
						if (mPoiInteractionState.CurrentPhase == PoiInteractionState.InteractionPhase.Interacting)
						{
							mTruckState = TruckState.Parked;
						}
					
						break;
					}
				}
			}
			else
			{
				// A goal is set, so the truck leaves the lot (or stops a recall) and keeps
				// driving. Driving has no case, so it stays as it is until the goal clears.
				switch (mTruckState)
				{
					case TruckState.EnteringParkingLot:
					{
						PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
					
						if (mPoiInteractionState.CurrentPhase == PoiInteractionState.InteractionPhase.Interacting)
						{
							mTruckState = TruckState.Parked;
						}
					
						break;
					}
				
					case TruckState.Parked:
					{
						bool leavingParkingLot = PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
					
						// UpdatePoiProgress returning false means the interaction has ended, so
						// the truck can drive straight away; otherwise it waits for the leaving
						// phase.
						if (!leavingParkingLot)
						{
							SetAgentsForDriving();
							mTruckState = TruckState.Driving;
						}
						else if (mPoiInteractionState.CurrentPhase == PoiInteractionState.InteractionPhase.LeavingToApproachPosition)
						{
							mTruckState = TruckState.LeavingParkingLot;
						}
					
						break;
					}
					
					case TruckState.LeavingParkingLot:
					{
						bool stillInteracting = PoiVisitHelper.UpdatePoiProgress(mTruck, mPoiInteractionState);
					
						if (!stillInteracting)
						{
							SetAgentsForDriving();
							mTruckState = TruckState.Driving;
						}
					
						break;
					}
				
					// A recall that is in progress is dropped at once when a new goal arrives.
					case TruckState.Recalling:
					{
						SetAgentsForDriving();
						mTruckState = TruckState.Driving;
						
						break;
					}
				}
				
				if (mCurrentTruckGoal == TruckGoal.DriveInBuildMode)
				{
					mTruckRouteTimer -= World.DeltaTime;
					
					if (mTruckRouteTimer <= 0.0f)
					{
						mCurrentTruckGoal = TruckGoal.None;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// These four agents together make the truck pathfind and drive toward the nearest zombie
	/// inside the wall and squash it.
	/// </summary>
	protected void SetAgentsForDriving()
	{
		mTruck.EntityState.ChangeAgent(NavigationAgent.NAVIGATION_PATHFINDING_DRIVE);
		mTruck.EntityState.ChangeAgent(MoveAgent.MOVE_DRIVE);
		mTruck.EntityState.ChangeAgent(TargetAgent.TARGET_NEARESTZOMBIEINSIDEWALL);
		mTruck.EntityState.ChangeAgent(AttackAgent.ATTACK_SQUASH);
	}
	
	protected override void CreateTruck(Vector2 startingPosition)
	{
		// An existing truck is kept as it is; only the POI interaction state is reset on every
		// call.
		if (mTruck == null)
		{
			HumanTroops defenders = mWorld.DefenderTroops;
			UnitTemplate	truckTemplate = UnitTemplateModel.Instance().GetTemplateByName(TRUCK_UNIT_NAME);
			UnitDefinition	truckDefinition = truckTemplate.FindDefinitionByLevel(EntityDefinition.Level);

			mTruck = defenders.AddUnit(truckDefinition, EntityGroup.Defend, startingPosition, false, UnitSpawnOptions.None) as Steamroller;
			mTruck.EntityState.CurrentDestinationCell = startingPosition;
			mTruck.EntityState.CurrentTargetCell = startingPosition;
			mTruck.EntityState.AnimationState.FacingDirection = TRUCK_PARKING_FACING_DIRECTION;
			
			mTruck.EntityState.IsAggroEnabled = false;
			mTruck.IsUsingGasoline = false;
			// The child ID is offset from the building's own ID by kBaseChildEntityId.
			mTruck.ID = ID + kBaseChildEntityId;
			
			mTruck.name = truckDefinition.Name + " Lvl " + truckDefinition.Level + " " + mTruck.ID;
			
			// A new truck always starts Parked with parking agents, whatever goal is set.
			mTruckState = TruckState.Parked;
			SetAgentsForParking();
		}
		
		ResetPoiInteractionState();
	}
	
	protected override void DestroyTruck()
	{
		if (mTruck != null)
		{
			// Clearing the reference lets a later CreateTruck spawn a fresh unit.
			mTruck.Despawn(UnitDespawnOptions.None);
			mTruck = null;
		}
	}
	
	protected override Vector2 GetParkingOffset()
	{
		Vector2 result = EntityState.EntranceOffset;
		result.x += 0.5f;
		result.y += 1;

		return result;
	}
}
