using UnityEngine;

/// <summary>
/// Straight-line movement to the current waypoint, matching altitude with the target as it closes
/// in.
/// </summary>
public class MoveDirect : MoveBase
{
    public MoveDirect()
    {
    }

    public override void Enter( EntityBase entity, float deltatime )
    {
        base.Enter( entity, deltatime );

        entity.EntityState.PathFinderMinRangeSqr = 0.0f;
    }

    public override void Update( EntityBase entity, float deltatime )
    {
        base.Update( entity, deltatime );

        EntityState state = entity.EntityState;

        if ( !state.Attacking && !state.EntityEffectManager.IsMovementPrevented && !state.AtWaypoint() && !(state.Aggressive && state.InRangeOfTarget)  )
        {
            // IMPORTANT NOTE: NO AGGRESION BEHAVIOR SHOULD OPERATE W/O A NAV POINT. 
            //  If you need one just create one that just passes the destination on.

            float distanceToTravel = state.CurrentSpeed * deltatime;

            Vector2 toDest = GetVectorToDestination( entity );

            state.CurrentCell = GetNewPosition( entity.EntityState, toDest, distanceToTravel );
            state.AnimationState.IsMoving = ( state.CurrentCell != state.PreviousCell );

            if ( state.TargetEntity != null && state.TargetEntity.EntityState.Altitude != state.Altitude )
            {
                // Altitude closes the same fraction of the gap as the step covers of the remaining
                // distance, reaching the target's altitude on arrival.
                state.Altitude += ( state.TargetEntity.EntityState.Altitude - state.Altitude ) * Mathf.Min( 1.0f, distanceToTravel / toDest.magnitude );
            }

            UpdateFacingDirectionFromPositionChange( state.AnimationState, state.Previous2Cell, state.CurrentCell );
        }
        else
        {
            // We're at our destination or waiting for a recalculation path
            state.AnimationState.IsMoving = false;
        }
    }

} // end MoveDirect Class
