/*
 * Provides the shared truck machinery for buildings that own one vehicle: the truck and parking
 * fields, the enums the truck state machine runs on, agent setups for parking and recall, and
 * reactions to construction, destruction and moving the building. Subclasses supply the parking
 * layout, truck creation and truck removal.
 */
using UnityEngine;

public abstract class ParkingLotBuilding : BuildingBase
{
    protected enum TruckState
    {
        Parked,

        LeavingParkingLot,       
        
        Driving,
        
        Recalling, 
        
        EnteringParkingLot,        
    }

    protected enum TruckGoal
    {
        None,
        
        DriveInBuildMode,

        DriveInDefendMode
    }

    protected GasPoweredVehicle mTruck;
    protected PointOfInterestSingle mParkingPoi;
    protected PointOfInterestBase.InteractionPosition mParkingInteractionPosition;
    protected PoiInteractionState mPoiInteractionState;
    protected TruckState mTruckState;
    protected TruckGoal mCurrentTruckGoal = TruckGoal.None;
    protected Vector2 mPreviousBuildingPosition;

    protected abstract void InitializeParking();
    protected abstract void CreateTruck(Vector2 startingPosition);
    protected abstract void DestroyTruck();
    protected abstract Vector2 GetParkingOffset();

    public override void OnDestroy()
    {
        base.OnDestroy();
        DestroyTruck();
    }

    public override void OnConstructionComplete()
    {
        base.OnConstructionComplete();
        if (mTruck == null)
        {
            // Parking data must exist before CreateTruck, because the POI interaction state is
            // built from it.
            if (mParkingPoi == null)
            {
                InitializeParking();
            }
            CreateTruck();
        }
    }

    public override void UpdatePosition()
    {
        base.UpdatePosition();

        if (mPreviousBuildingPosition != EntityState.CurrentCell)
        {
            // When the building moves, a truck with no goal that is neither Driving nor Recalling
            // is marked Driving so the subclass state machine recalls it to the new spot. A truck
            // already on the new parking cell is left alone.
            if (mTruck != null && mCurrentTruckGoal == TruckGoal.None && mTruckState != TruckState.Recalling && mTruckState != TruckState.Driving &&  mTruck.EntityState.CurrentCell != GetParkingOffset() + EntityState.CurrentCell)
            {
                mTruckState = TruckState.Driving;
            }
            mPreviousBuildingPosition = EntityState.CurrentCell;
        }
    }

    virtual protected void CreateTruck()
    {
        CreateTruck(GetParkingOffset() + EntityState.CurrentCell);
    }

    protected void ResetPoiInteractionState()
    {
        mPoiInteractionState = new PoiInteractionState(mParkingPoi, mParkingInteractionPosition, mWorld);
    }

    protected void SetAgentsForParking()
    {
        mTruck.EntityState.ChangeAgent(MoveAgent.MOVE_WALK);
        mTruck.EntityState.ChangeAgent(NavigationAgent.NAVIGATION_NULL);
        mTruck.EntityState.ChangeAgent(DestinationAgent.DESTINATION_TARGETPOSITION);
    }

    protected void SetAgentsForRecalling()
    {
        mTruck.EntityState.ChangeAgent(NavigationAgent.NAVIGATION_PATHFINDING_DRIVE);
        mTruck.EntityState.ChangeAgent(DestinationAgent.DESTINATION_TARGETPOSITION);
        mTruck.EntityState.ChangeAgent(MoveAgent.MOVE_DRIVE);
    }

    protected bool CanHaveTruck
    {
        get
        {
            // A truck is allowed only once construction is complete.
            return EntityState.ConstructionState == ConstructionState.State_Complete;
        }
    }
}
