/*
 * Shared movement helpers for move agents, whose own Update does nothing. Subclasses step the
 * current cell a given distance toward the current waypoint, clamped so they stop on it. They turn
 * the animation toward their movement and run a countdown jump timer that sets altitude from the
 * entity's jump velocity and gravity.
 */
using UnityEngine;

public class MoveBase : AgentBase
{
    public MoveBase()
    {
    }

    /// <summary>
    /// Squared distance, about 0.017 cells, below which facing is left unchanged.
    /// </summary>
    static private float MIN_FACE_DIST_SQR = 0.0003f;

    public override void Update( EntityBase entity, float deltatime )
    {
    }

    protected Vector2 GetNewPosition( EntityBase entity, float distancetravelled )
    {
        return GetNewPosition( entity.EntityState, GetVectorToDestination( entity ), distancetravelled );
    }

    protected Vector2 GetVectorToDestination( EntityBase entity )
    {
        EntityState state = entity.EntityState;
        Vector2 currentPosition = state.CurrentCell;
        Vector2 targetPosition = state.CurrentWaypointCell; // Always aiming for our next nav. point
        return targetPosition - currentPosition;
    }

    protected Vector2 GetNewPosition( EntityState state, Vector2 vectorToDestination, float distancetravelled )
    {
		Vector2 currentPosition = state.CurrentCell;
		float distanceToTargetSqr = vectorToDestination.sqrMagnitude;

        // Clamp maximum distance travelled to target
		if ( distancetravelled*distancetravelled > distanceToTargetSqr )
		{
			distancetravelled = Mathf.Sqrt( distanceToTargetSqr );
		}
		
        Vector2 normalizedVector = vectorToDestination;
        // Unity returns a zero vector for a near-zero vector, so an entity already on its waypoint
        // stays put.
        normalizedVector.Normalize();

        Vector2 position = new Vector2(
            currentPosition.x + normalizedVector.x * distancetravelled,
            currentPosition.y + normalizedVector.y * distancetravelled );

        return position;
    }

	protected float GetFacingDirectionFromPositionChange( Vector2 prevPos, Vector2 newPos )
	{
		Vector2 diff = newPos - prevPos;
		// Radians, measured from the +x grid axis.
		return Mathf.Atan2( diff.y, diff.x );
	}

	protected void UpdateFacingDirectionFromPositionChange( EntityAnimationState animationState, Vector2 prevPos, Vector2 newPos )
	{
		Vector2 diff = newPos - prevPos;
        // Temporary hack to smooth out some jumpy facing changes from origin cell
        if ( diff.sqrMagnitude >= MoveBase.MIN_FACE_DIST_SQR )
        {
            animationState.FacingDirection = Mathf.Atan2( diff.y, diff.x );
        }
	}

    protected virtual void UpdateJump( EntityState state, float deltatime )
    {
        state.JumpTimer = Mathf.Max( 0.0f, state.JumpTimer - deltatime );

        if ( state.JumpTimer > 0.0f && state.JumpDuration > 0.0f )
        {
            // Altitude is written in terms of the time still left on the jump, using the entity's
            // own JumpVelocity and JumpGravity.
            state.Altitude = state.JumpVelocity * state.JumpTimer + 0.5f * -state.JumpGravity * state.JumpTimer * state.JumpTimer;
        }
        else
        {
            state.Altitude = 0.0f;
        }
    }

} // end MoveBase Class
