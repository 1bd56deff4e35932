/*
 * Flies an entity toward its destination, slowing down and descending as it gets close. A single
 * proximity factor from the squared distance sets both the step length and the target height, and
 * altitude eases toward that target each update. Flight Altitude is reread from tuning on every
 * update.
 */
using TorviVia;
using UnityEngine;

public class MoveFly : MoveBase
{
    public MoveFly()
	{
	}

	public override void Update(EntityBase entity, float deltatime)
	{
		base.Update(entity, deltatime);


		// Factor in distance to destination cell to slow down and speed up.
		EntityState es = entity.EntityState;
		float sqrDistance = (es.CurrentCell - es.CurrentDestinationCell).sqrMagnitude;
        // The factor reaches 1 at 5 cells away. At 2.5 cells the squared distance is 6.25, the
        // factor is 0.25 and the speed is scaled by 0.5 + 0.125 = 0.625; right at the destination
        // the speed is halved.
        float factor = Mathf.Min(1.0f, sqrDistance / 5.0f / 5.0f);
        float distanceToMove = es.CurrentSpeed * (0.5f + factor * 0.5f) * deltatime;

		// Get height from tuning file.
		float flightAltitude = TuningVariables.Instance().GetVariableAsFloat ("Flight Altitude", 0.0f);
		float dropAltitude = 0.1f;

		if (!es.AtDestination())
		{	
			es.CurrentCell = GetNewPosition(entity, distanceToMove);	
			es.AnimationState.IsMoving = es.CurrentCell != es.PreviousCell;
			UpdateFacingDirectionFromPositionChange(es.AnimationState, es.Previous2Cell, es.CurrentCell);
		}
		else
		{
			es.AnimationState.IsMoving = false;
		}

		// The target height runs linearly from 0.1 at the destination up to the flight altitude
		// when the factor is 1.
		float dropHeight = dropAltitude + (flightAltitude - dropAltitude) * factor;
		float dropHeightVariance = (dropHeight - es.Altitude) / flightAltitude;
		float extraDistance = Mathf.Max (-distanceToMove * 0.1f, Mathf.Min (distanceToMove * 0.1f, dropHeight - es.Altitude));
		// Each step moves altitude by the height error clamped to ±10% of the step length, plus
		// half the error as a fraction of flight altitude. The result stays between 0.1 and the
		// flight altitude.
		es.Altitude = Mathf.Max (dropAltitude, Mathf.Min (flightAltitude, es.Altitude + (extraDistance + dropHeightVariance * 0.5f)));
    }
}
