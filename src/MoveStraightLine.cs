/*
 * Pushes an entity each update along the fixed direction from StartCell to its current waypoint,
 * unless movement is prevented.
 */
using TorviVia;
using UnityEngine;

public class MoveStraightLine : MoveBase
{
    public MoveStraightLine()
	{
	}
	
    public override void Update(EntityBase entity, float deltatime)
    {        
        base.Update(entity, deltatime);
		
		EntityState es = entity.EntityState;
		
		// Check restricted movement status.
        if (es.EntityEffectManager.IsMovementPrevented)
        {
            es.AnimationState.IsMoving = false;
        }
        else
        {
            float distanceToMove = es.CurrentSpeed * deltatime;

            Vector2 startCell = es.StartCell;
            Vector2 currentWaypointCell = es.CurrentWaypointCell;
            // The direction comes from StartCell, not from the current position, and nothing here
            // checks for arrival, so travel continues along the same line. If StartCell equals the
            // waypoint, the normalized vector is zero and the entity stays put.
            Vector2 vector = currentWaypointCell - startCell;
            Vector2 unitVector = vector.normalized;

            es.CurrentCell += new Vector2(unitVector.x * distanceToMove, unitVector.y * distanceToMove);
            es.AnimationState.IsMoving = es.CurrentCell != es.PreviousCell;
            UpdateFacingDirectionFromPositionChange(es.AnimationState, es.Previous2Cell, es.CurrentCell);
        }
    }
}
