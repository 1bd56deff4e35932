/*
 * Moves an entity toward its waypoint only while it already faces the way it will travel, turning
 * in place otherwise, and raises and tilts it according to barricades in nearby cells. Update
 * takes the step from GetNewPosition and commits it only when the facing error is small. It then
 * samples the four orthogonal and four diagonal neighbours of CenterCell through
 * CalculateClimbAmountForEdge and CalculateClimbAmountForCorner. Those climb values, each between
 * 0 and 1, are averaged into Altitude and turned into the sprite's tilt. The World singleton is
 * cached at construction and used for every barricade lookup.
 */
using TorviVia;
using UnityEngine;

public class MoveDrive : MoveBase
{
    /// <summary>
    /// This turn is applied once per Update in radians and is not scaled by deltatime, so a half
    /// turn of π takes eight updates however long each frame is.
    /// </summary>
    const float ROTATION_SPEED = Mathf.PI / 8.0f;
    /// <summary>
    /// A facing error at or below this, about 5.6 degrees, lets the step go ahead.
    /// </summary>
    const float MIN_FACING_DIRECTION_MARGIN = Mathf.PI / 32.0f;
    const float TWO_PI = 2.0f * Mathf.PI;

    const float FULL_CLIMB_VALUE = 1.0f;
    const float FULL_CLIMB_SPACE = 0.5f;
    const float FULL_CLIMB_SPACE_INVERSE = 2.0f; // 1 / FULL_CLIMB_SPACE
    /// <summary>
    /// This is the altitude reached when all five averaged climb terms equal 1.
    /// </summary>
    const float BARRICADE_ALTITUDE = 1.5f;
    /// <summary>
    /// A corner climb difference of 1 gives the full tilt; because climb values lie between 0 and
    /// 1, tilt stays within ±20 degrees on each axis.
    /// </summary>
    const float MAX_TILT_DEGREES = 20.0f;

    World mWorld;

    public MoveDrive()
	{
        mWorld = World.GetInstance();
	}

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        entity.EntityState.PathFinderMinRangeSqr = 0.0f;
        entity.EntityState.RenderOffset = new Vector2();
    }

    public override void Update(EntityBase entity, float deltatime)
    {        
        base.Update(entity, deltatime);
		
		EntityState es = entity.EntityState;

        // Don't allow movement when in certain statuses i.e root and daze.
		if (!es.EntityEffectManager.IsMovementPrevented)
		{
			if (es.AtDestination())
			{
	            // The destination is snapped to the actual cell only at the final waypoint;
	            // IsMoving is cleared right after this check in both cases, so the inner
	            // assignment adds nothing on its own.
	            if (es.CurrentWaypointIsDestination())
	            {
	                es.CurrentDestinationCell = es.CurrentCell;
	                es.AnimationState.IsMoving = false;
	            }
                
                es.AnimationState.IsMoving = false;
			}
			else
			{
	            float distanceToMove = es.CurrentSpeed * deltatime;
	            Vector2 newPosition = GetNewPosition(entity, distanceToMove);
				
				// An unchanged position, for example at zero speed, skips both the turning and the
				// climbing below.
				if (newPosition != es.CurrentCell)
				{
	                // Get facing direction and check that we are facing the correct way.
					float newFacingDirection = GetFacingDirectionFromPositionChange(es.CurrentCell, newPosition);
	                // The difference is offset by π, reduced modulo TWO_PI and shifted back by π,
	                // so that when MathMod gives a result in [0, 2π) the error falls in [-π, π)
	                // and the shorter turn is chosen. Example: new facing 0.1 and current facing
	                // 6.2 give 0.1 − 6.2 + π ≈ −2.958, which becomes ≈ 3.325 after the mod and ≈
	                // 0.183 after the shift.
	                float direction = EternalMath.MathMod(newFacingDirection - es.AnimationState.FacingDirection + Mathf.PI, TWO_PI) - Mathf.PI;
	                float absDirection = Mathf.Abs(direction);
	                // Inside the margin the step is taken and the facing is snapped exactly to the
	                // travel direction. Outside it the step is thrown away and the entity only
	                // turns, so it never moves more than the margin off its heading.
	                if (absDirection <= MIN_FACING_DIRECTION_MARGIN)
	                {
	                    es.CurrentCell = newPosition;
	                    es.AnimationState.IsMoving = es.CurrentCell != es.PreviousCell;
	                    es.AnimationState.FacingDirection = newFacingDirection;
	                }
	                else
	                {   
	                    // The turn goes toward the target but never past it: an error of −0.3
	                    // turns by −0.3, because that is smaller than π/8 ≈ 0.393.
	                    if (direction < 0)
	                    {
	                        es.AnimationState.FacingDirection -= Mathf.Min(ROTATION_SPEED, absDirection);
	                    }
	                    else
	                    {
	                        es.AnimationState.FacingDirection += Mathf.Min(ROTATION_SPEED, absDirection);
	                    }
	                    es.AnimationState.IsMoving = false;
	                }

                    // Determine climbing amount
                    Vector2 centerCell = es.CenterCell;

                    // Calculate edges
                    float climbAmountForLeftEdge = CalculateClimbAmountForEdge(centerCell, 0, 1);
                    // These samples run even when the step was thrown away for turning, and they
                    // use CenterCell rather than newPosition. Each edge is 0 when its neighbour
                    // has no barricade. Each corner averages its diagonal with the two edges on
                    // the same sides, for example offsets (1,1) with the (0,1) and (1,0) edges.
                    float climbAmountForRightEdge = CalculateClimbAmountForEdge(centerCell, 1, 0);
                    float climbAmountForBottomEdge = CalculateClimbAmountForEdge(centerCell, 0, -1);
                    float climbAmountForTopEdge = CalculateClimbAmountForEdge(centerCell, -1, 0);

                    // Calculate corners
                    float climbAmountForRightCorner = (CalculateClimbAmountForCorner(centerCell, 1, 1) + climbAmountForLeftEdge + climbAmountForRightEdge) / 3.0f; // Corner closest to player
                    float climbAmountForBottomCorner = (CalculateClimbAmountForCorner(centerCell, 1, -1) + climbAmountForBottomEdge + climbAmountForRightEdge) / 3.0f;
                    float climbAmountForLeftCorner = (CalculateClimbAmountForCorner(centerCell, -1, -1) + climbAmountForBottomEdge + climbAmountForTopEdge) / 3.0f; // Corner furthest from player
                    // Altitude is 1.5 times the mean of five terms: the barricade-underfoot term
                    // and the four corners. Standing on a lone barricade gives 1.5 × 1/5 = 0.3.
                    // Standing at a cell centre on a barricade with barricades in all eight
                    // neighbours makes every term 1, giving 1.5 and no tilt, because the tilt uses
                    // differences between opposite corners.
                    float climbAmountForTopCorner = (CalculateClimbAmountForCorner(centerCell, -1, 1) + climbAmountForLeftEdge + climbAmountForTopEdge) / 3.0f;

                    // If the player is currently standing on the barricade then give min climbing height.
                    // This is very ugly but needed to make barricades in freeform mode work correctly.
                    float minFullClimb = mWorld.BuildingList.FindBuilding(centerCell, EntityType.Barricade, EntityType.None) != null ? FULL_CLIMB_VALUE : 0.0f;

                    // Set altitude
                    es.Altitude = BARRICADE_ALTITUDE * (minFullClimb + climbAmountForRightCorner + climbAmountForBottomCorner + climbAmountForLeftCorner + climbAmountForTopCorner) / 5.0f;

                    // Tilt player mesh.
                    entity.Sprite.transform.eulerAngles = new Vector3((climbAmountForRightCorner - climbAmountForLeftCorner) * MAX_TILT_DEGREES,
                                                                      0,
                                                                      (climbAmountForBottomCorner - climbAmountForTopCorner) * MAX_TILT_DEGREES);
				}
				else
				{
                    // With no position change, the facing, altitude and tilt all keep their
                    // previous values this frame.
                    es.AnimationState.IsMoving = false;
				}
			}
		}
    }

    /// <summary>
    /// Returns how far the entity climbs toward a barricade in one orthogonal neighbour, from 0 to
    /// 1, using the fractional part of CenterCell along the offset axis. Only the first non-zero
    /// offset, offsetX before offsetY, is examined, and offsets (0,0) return 0.
    /// </summary>
    float CalculateClimbAmountForEdge(Vector2 centerCell, int offsetX, int offsetY)
    {
        float climbAmount = 0.0f;
        
        // Climb if there is a barricade on the tile.
        if (mWorld.BuildingList.FindBuilding(centerCell.x + offsetX, centerCell.y + offsetY, EntityType.Barricade, EntityType.None) != null)
        {
            // For a positive offset, a fraction of 0.5 or more climbs fully and the half away from
            // that neighbour ramps linearly: a fraction of 0.25 gives 0.25 × 2 = 0.5. Negative
            // offsets mirror this using 1 − fraction.
            if (offsetX > 0)
            {
                float cellPos = centerCell.x - Mathf.Floor(centerCell.x);
                if (cellPos >= FULL_CLIMB_SPACE)
                {
                    climbAmount = 1.0f;
                }
                else
                {
                    climbAmount = cellPos * FULL_CLIMB_SPACE_INVERSE;
                }
            }
            else if (offsetX < 0)
            {
                float cellPos = centerCell.x - Mathf.Floor(centerCell.x);
                if (cellPos <= FULL_CLIMB_SPACE)
                {
                    climbAmount = 1.0f;
                }
                else
                {
                    climbAmount = (1.0f - cellPos) * FULL_CLIMB_SPACE_INVERSE;
                }
            }
            else if (offsetY > 0)
            {
                float cellPos = centerCell.y - Mathf.Floor(centerCell.y);
                if (cellPos >= FULL_CLIMB_SPACE)
                {
                    climbAmount = 1.0f;
                }
                else
                {
                    climbAmount = cellPos * FULL_CLIMB_SPACE_INVERSE;
                }
            }
            else if (offsetY < 0)
            {
                float cellPos = centerCell.y - Mathf.Floor(centerCell.y);
                if (cellPos <= FULL_CLIMB_SPACE)
                {
                    climbAmount = 1.0f;
                }
                else
                {
                    climbAmount = (1.0f - cellPos) * FULL_CLIMB_SPACE_INVERSE;
                }
            }
        }

        return climbAmount;
    }

    /// <summary>
    /// Works like the edge version but for a diagonal neighbour. A full climb needs both fractions
    /// in the half nearer that diagonal; otherwise the smaller of the two nearness values is
    /// doubled, which always stays below 1. For offsets (1,1) with an x fraction of 0.3 and a y
    /// fraction of 0.8, the result is min(0.8, 0.3) × 2 = 0.6.
    /// </summary>
    float CalculateClimbAmountForCorner(Vector2 centerCell, int offsetX, int offsetY)
    {
        float climbAmount = 0.0f;

        // Climb if there is a barricade on the tile.
        if (mWorld.BuildingList.FindBuilding(centerCell.x + offsetX, centerCell.y + offsetY, EntityType.Barricade, EntityType.None) != null)
        {
            // A zero offsetX takes the negative-x branch, and a zero offsetY takes the negative-y
            // branch.
            if (offsetX > 0)
            {
                float cellXOffset = centerCell.x - Mathf.Floor(centerCell.x);
                float cellYOffset = centerCell.y - Mathf.Floor(centerCell.y);

                if (offsetY > 0)
                {
                    if (cellYOffset >= FULL_CLIMB_SPACE && cellXOffset >= FULL_CLIMB_SPACE)
                    {
                        climbAmount = 1.0f;
                    }
                    else
                    {
                        climbAmount = Mathf.Min(cellYOffset, cellXOffset) * FULL_CLIMB_SPACE_INVERSE;
                    }
                }
                else
                {
                    if (cellYOffset <= FULL_CLIMB_SPACE && cellXOffset >= FULL_CLIMB_SPACE)
                    {
                        climbAmount = 1.0f;
                    }
                    else
                    {
                        climbAmount = Mathf.Min(1.0f - cellYOffset, cellXOffset) * FULL_CLIMB_SPACE_INVERSE;
                    }
                }
            }
            else
            {
                float cellXOffset = centerCell.x - Mathf.Floor(centerCell.x);
                float cellYOffset = centerCell.y - Mathf.Floor(centerCell.y);

                if (offsetY > 0)
                {
                    if (cellYOffset >= FULL_CLIMB_SPACE && cellXOffset <= FULL_CLIMB_SPACE)
                    {
                        climbAmount = 1.0f;
                    }
                    else
                    {
                        climbAmount = Mathf.Min(cellYOffset, 1.0f - cellXOffset) * FULL_CLIMB_SPACE_INVERSE;
                    }
                }
                else
                {
                    if (cellYOffset <= FULL_CLIMB_SPACE && cellXOffset <= FULL_CLIMB_SPACE)
                    {
                        climbAmount = 1.0f;
                    }
                    else
                    {
                        climbAmount = Mathf.Min(1.0f - cellYOffset, 1.0f - cellXOffset) * FULL_CLIMB_SPACE_INVERSE;
                    }
                }
            }
        }

        return climbAmount;
    }
}
