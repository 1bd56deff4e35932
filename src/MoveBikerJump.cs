/*
 * Brings an entity down from BIKER_START_ALTITUDE to the ground while it moves to its destination.
 * Enter lifts it to the start altitude. Each Update steps it toward its waypoint and sets altitude
 * from the share of the StartCell-to-destination distance already covered. That share is cubed, so
 * the entity stays high early and drops faster near the end. On arrival, altitude and the moving
 * flag are cleared.
 */
using UnityEngine;

public class MoveBikerJump : MoveBase
{
    private const float BIKER_START_ALTITUDE = 10.0f;
    
    public MoveBikerJump()
    {
    }

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        entity.EntityState.Altitude = BIKER_START_ALTITUDE;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        EntityState state = entity.EntityState;

        float distanceToTravel = state.CurrentSpeed * deltatime;

        float maxDistToTravel = ( state.StartCell - state.CurrentDestinationCell ).magnitude;

        if (!state.AtDestination())
        {
            // Whether we are chasing another entity or following our path, this is an agressive movement
            state.CurrentCell = GetNewPosition(entity, distanceToTravel);
            state.AnimationState.IsMoving = (state.CurrentCell != state.PreviousCell);

            UpdateFacingDirectionFromPositionChange(state.AnimationState, state.Previous2Cell, state.CurrentCell);

            float distToTarget = ( state.CurrentCell - state.CurrentDestinationCell ).magnitude;
            // Example: 10 cells in total with 5 still to go gives 0.5. Cubed that is 0.125, so the
            // altitude is 10 × 0.875 = 8.75.
            float percent = ( maxDistToTravel - distToTarget ) / maxDistToTravel;
            // Clamped because the entity can be farther from the destination than StartCell was,
            // which would make the share negative.
            percent = Mathf.Clamp( percent, 0.0f, 1.0f );

            float pct = percent;
            float easingVal = pct * pct * pct;

            easingVal = Mathf.Clamp( easingVal, 0.0f, 1.0f );

            state.Altitude = BIKER_START_ALTITUDE * ( 1.0f - easingVal ); // Go down, never bounce
        }
        else
        {
            state.Altitude = 0.0f;
            state.AnimationState.IsMoving = false;
        }
    }

}; // end MoveBikerJump Class
