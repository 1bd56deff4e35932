/*
 * Moves an entity toward its waypoint at a constant height. Enter sets Altitude to the tuned
 * flight altitude once, and Update never changes it afterwards.
 */
using TorviVia;
using UnityEngine;

public class MoveHover : MoveBase
{
    public MoveHover()
	{
	}

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        entity.EntityState.PathFinderMinRangeSqr = 0.0f;
        
        // Get height from tuning file.
		float flightAltitude = TuningVariables.Instance().GetVariableAsFloat ("Flight Altitude", 0.0f);
		entity.EntityState.Altitude = flightAltitude;
    }

	public override void Update(EntityBase entity, float deltatime)
	{
		base.Update(entity, deltatime);
		
		EntityState es = entity.EntityState;
		
		// Don't allow movement when in certain statuses i.e root and daze.
		if (!es.EntityEffectManager.IsMovementPrevented && !es.AtWaypoint())
		{
			float distanceToMove = es.CurrentSpeed * deltatime;
			es.CurrentCell = GetNewPosition(entity, distanceToMove);
			es.AnimationState.IsMoving = es.CurrentCell != es.PreviousCell;
			UpdateFacingDirectionFromPositionChange(es.AnimationState, es.Previous2Cell, es.CurrentCell);
		}
		else
		{
			es.AnimationState.IsMoving = false;
		}
	}
}
