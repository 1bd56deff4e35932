/*
 * Walks an entity toward its waypoint while lowering any altitude it has at a fixed amount per
 * update. Each construction rereads the tuned fall speed into a static field that every instance
 * shares.
 */
using TorviVia;
using UnityEngine;

public class MoveDrop : MoveBase
{
    public MoveDrop()
	{
        float fallSpeed = TuningVariables.Instance().GetVariableAsFloat("Freefall Speed", 0f);
        // This converts a per-second value into a per-update drop: 2.0 at 60 frames per second
        // gives about 0.0333.
        mFreefallSpeedPerFrame = fallSpeed / World.GameFramesPerSecond;
	}
	
	private static float mFreefallSpeedPerFrame = 0.0334f;

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        entity.EntityState.PathFinderMinRangeSqr = 0.0f;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);
		
		EntityState es = entity.EntityState;

        if (!es.Attacking && !es.EntityEffectManager.IsMovementPrevented && !es.AtWaypoint())
        {
            float distanceToMove = es.CurrentSpeed * deltatime;
            es.CurrentCell = GetNewPosition(entity, distanceToMove);
            es.AnimationState.IsMoving = es.CurrentCell != es.PreviousCell;
        }
        else
        {
            es.AnimationState.IsMoving = false;
        }
		
		// Fall from height.
		if( es.Altitude > 0.0f )
		{
            // The drop ignores deltatime and is clamped so Altitude never goes below 0.
            es.Altitude = Mathf.Max(es.Altitude - mFreefallSpeedPerFrame, 0.0f);
		}
    }
}
