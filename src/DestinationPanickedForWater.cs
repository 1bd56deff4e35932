/*
 * Panicked variant that heads for the nearest passive extinguisher building within a tuned
 * distance. When none qualifies it falls back to the base random road run. Enter runs the base
 * setup, which already picks a random destination, and then replaces it. Update uses the same
 * staggered check as the base but aims for water first.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestinationPanickedForWater : DestinationPanicked
{
    public DestinationPanickedForWater()
    {
    }

    public override void Enter( EntityBase entity, float deltatime )
    {
        base.Enter( entity, deltatime );

        SetNextDestination( entity );
    }

    public override void Update( EntityBase entity, float deltatime )
    {
        if ( ( World.FrameCount + entity.ID ) % FramesPerUpdate == 0 )
        {
            EntityState state = entity.EntityState;
            if ( state.AtDestination() || ( state.AgentNavigation.CurrentAgentID == 1 
                && state.AtPreviousCell() && state.AtWaypoint() ) )
            {
                SetNextDestination( entity );
            }
        }
    }

    private void SetNextDestination( EntityBase entity )
    {
        Vector2 destCell = GetNearestWaterSource( entity );
        // GetNearestWaterSource returns a zero vector when no building is in range, and that sends
        // the entity on the random fallback.
        if ( destCell != Vector2.zero )
        {
            entity.EntityState.CurrentDestinationCell = destCell;
        }
        else
        {
            SetRandomNearbyDestination( entity.EntityState );
        }
    }

    private Vector2 GetNearestWaterSource( EntityBase entity )
    {
        List<BuildingBase> passiveArray = mWorld.BuildingList.FilterBuildings( EntityType.PassiveExtinguisher, EntityType.None );
        float shortestDist = float.MaxValue;
        BuildingBase bestTarget = null;
        float distThresholdTweak = TuningVariables.Instance().GetVariableAsFloat( "Panic Water Distance", 0.0f );
        // Distances are compared squared to avoid square roots. Example: a tuned distance of 8
        // gives a limit of 64, so a building offset by (3, 4) has a squared distance of 25 and
        // qualifies. With the default of 0, only a building at distance 0 qualifies.
        float shortestDistSqr = distThresholdTweak * distThresholdTweak;

        // Find prioritized water source.
        foreach ( BuildingBase building in passiveArray )
        {
            float distSqr = ( building.EntityState.CenterCell - entity.EntityState.CurrentCell ).sqrMagnitude; 

            // shortestDist tracks the best squared distance so far, so the closest building within
            // the limit wins. On a tie the first one found is kept.
            if ( distSqr < shortestDist && distSqr <= shortestDistSqr )
            {
                bestTarget = building;
                shortestDist = distSqr;
            }
        }

        if ( bestTarget != null )
        {
            // Aims for the building's entrance cell for this entity, not its centre.
            return bestTarget.GetEntranceCell( entity );
        }

        return Vector2.zero;
    }
}
