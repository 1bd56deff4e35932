/*
 * Walks an entity toward its waypoint unless it is attacking, held by an effect, already at the
 * waypoint, or aggressive and in range of its target. Humans also ease their altitude up onto
 * barricades and back down to the ground, and an active jump is handed to UpdateJump.
 */
using TorviVia;
using UnityEngine;

public class MoveWalk : MoveBase
{
    public MoveWalk()
	{
	}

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
			// An aggressive entity that is already in range holds its position instead of closing
			// in.
			if (!es.Aggressive || !es.InRangeOfTarget)
			{
                float distanceToMove = es.CurrentSpeed * deltatime;

                es.CurrentCell = GetNewPosition(entity, distanceToMove);
                es.AnimationState.IsMoving = es.CurrentCell != es.PreviousCell;

                UpdateFacingDirectionFromPositionChange(es.AnimationState, es.Previous2Cell, es.CurrentCell);

				if (entity.IsOfType(EntityType.Human))
				{
					EntityBase building = World.Instance.BuildingList.FindBuilding(es.CurrentCell, EntityType.Barricade, EntityType.None);
					if (null != building)
					{
						// Altitude changes by 0.1 per update, not scaled by deltatime, toward the
						// barricade's Floors value; off a barricade it eases back to 0.
						if (es.Altitude < building.EntityDefinition.Floors)
						{
							es.Altitude = Mathf.Min(es.Altitude + 0.1f, building.EntityDefinition.Floors);
						}
					}
					else if (es.Altitude > 0.0f)
					{
                        es.Altitude = Mathf.Max(es.Altitude - 0.1f, 0.0f);
					}
				}

                if( es.Jumping )
                {
                    UpdateJump(es, deltatime);
                }
            }
			else
			{
				es.AnimationState.IsMoving = false;
			}
        }
        else
        {
            es.AnimationState.IsMoving = false;
        }
    }
}
