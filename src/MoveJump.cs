/*
 * Moves an entity toward its destination along a parabolic arc sized so that it lands as it
 * arrives. The arc comes from the straight distance between StartCell and the destination, the
 * current speed and the tuned gravity. Height is evaluated at the share of that distance already
 * covered.
 */
using TorviVia;
using UnityEngine;

public class MoveJump : MoveBase
{
	private float mJumpGravity = -6.6f;

    public MoveJump()
	{
        // The tuning value is negated, so a positive Jump Gravity pulls altitude down.
        mJumpGravity = -TuningVariables.Instance().GetVariableAsFloat("Jump Gravity", 0f);
	}

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
    }

    public override void Update(EntityBase entity, float deltatime)
    {        
        base.Update(entity, deltatime);
		
		EntityState es = entity.EntityState;
		
		// Calculate distance to move.
		float distanceToMove = es.CurrentSpeed * deltatime;
		
		// distance required to start moving to get over barricade.
		float distanceToDestination = (es.StartCell - es.CurrentDestinationCell).magnitude;
		float maxHeight = 0.01f;
		
		// Horizontal speed.
		float xSpeed = es.CurrentSpeed;
		
		// Total time taken travelling.
		float tTime = distanceToDestination / xSpeed;
		
		// Initial y speed.
		float vi = -0.5f * mJumpGravity * tTime;
		
		if (!es.AtDestination())
		{
			es.CurrentCell = GetNewPosition(entity, distanceToMove);
			es.AnimationState.IsMoving = es.CurrentCell != es.PreviousCell;
			UpdateFacingDirectionFromPositionChange(es.AnimationState, es.Previous2Cell, es.CurrentCell);
			
			float currentDistanceToDestination = (es.CurrentCell - es.CurrentDestinationCell).magnitude;
            // Progress is the fraction of the start-to-destination distance already covered,
            // clamped to 0 to 1 and then scaled back to time along the arc.
            float accumulatedTime = distanceToDestination - currentDistanceToDestination;
            accumulatedTime /= distanceToDestination;
            accumulatedTime = Mathf.Clamp(accumulatedTime, 0.0f, 1.0f);
			
            float at = tTime * accumulatedTime;
            float y = vi * at + 0.5f * mJumpGravity * at * at;
            es.Altitude = maxHeight + y;
		}
        else
        {
            // On arrival the altitude drops from the 0.01 floor to exactly 0.
            es.Altitude = 0.0f;
            es.AnimationState.IsMoving = false;
        }
    }
}
