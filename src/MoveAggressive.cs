/*
 * Moves an entity toward its current waypoint at its current speed. Entities of Jumper type also
 * hop over walls, gates and barricades. Enter zeroes the path finder's minimum range and the jump
 * timer. Each Update can draw debug crosses, moves the entity when allowed, updates the jump and
 * turns the entity toward its movement. Exit clears the jump timer and altitude so the entity ends
 * on the ground.
 */
using UnityEngine;

public class MoveAggressive : MoveBase
{
    public MoveAggressive()
    {
    }

    public override void Enter( EntityBase entity, float deltatime )
    {
        base.Enter( entity, deltatime );

        entity.EntityState.PathFinderMinRangeSqr = 0.0f;
        entity.EntityState.JumpTimer = 0.0f;
    }

    public override void Update( EntityBase entity, float deltatime )
    {
        base.Update( entity, deltatime );

        // Draws a red cross on the target's closest target cell and a blue cross on the floored
        // current cell. Each cross lasts 1 second.
        if ( DebugLineManager.sAI.MoveAggressiveTarget )
        {
            if ( entity.EntityState.TargetEntity != null )
            {
                UnityEngine.Debug.DrawLine(
                    World.GetInstance().GridToWorldPosition( entity.EntityState.TargetEntity.GetClosestTargetCell( entity ).x + 0.2f, entity.EntityState.TargetEntity.GetClosestTargetCell( entity ).y + 0.2f ),
                    World.GetInstance().GridToWorldPosition( entity.EntityState.TargetEntity.GetClosestTargetCell( entity ).x + 0.8f, entity.EntityState.TargetEntity.GetClosestTargetCell( entity ).y + 0.8f ),
                    Color.red,
                    1.0f );
                UnityEngine.Debug.DrawLine(
                    World.GetInstance().GridToWorldPosition( entity.EntityState.TargetEntity.GetClosestTargetCell( entity ).x + 0.8f, entity.EntityState.TargetEntity.GetClosestTargetCell( entity ).y + 0.2f ),
                    World.GetInstance().GridToWorldPosition( entity.EntityState.TargetEntity.GetClosestTargetCell( entity ).x + 0.2f, entity.EntityState.TargetEntity.GetClosestTargetCell( entity ).y + 0.8f ),
                    Color.red,
                    1.0f );
            }
            UnityEngine.Debug.DrawLine( 
                World.GetInstance().GridToWorldPosition( Mathf.Floor( entity.EntityState.CurrentCell.x ) + 0.3f, Mathf.Floor( entity.EntityState.CurrentCell.y ) + 0.3f ), 
                World.GetInstance().GridToWorldPosition( Mathf.Floor( entity.EntityState.CurrentCell.x ) + 0.7f, Mathf.Floor( entity.EntityState.CurrentCell.y ) + 0.7f ), 
                Color.blue, 
                1.0f );
            UnityEngine.Debug.DrawLine( 
                World.GetInstance().GridToWorldPosition( Mathf.Floor( entity.EntityState.CurrentCell.x ) + 0.7f, Mathf.Floor( entity.EntityState.CurrentCell.y ) + 0.3f ), 
                World.GetInstance().GridToWorldPosition( Mathf.Floor( entity.EntityState.CurrentCell.x ) + 0.3f, Mathf.Floor( entity.EntityState.CurrentCell.y ) + 0.7f ), 
                Color.blue, 
                1.0f );
        }

        EntityState state = entity.EntityState;

        // Only move if we are not at our target and we're not attacking
        if ( ( !state.EntityEffectManager.IsMovementPrevented && !state.Attacking && ( ( !state.Aggressive && !state.AtWaypoint() ) || ( state.Aggressive ) && ( !state.TargetEntity || !state.InRangeOfTarget ) ) ) || state.Jumping )
        {
            // Example: speed 4 and deltatime 0.05 give 0.2 cells this update. GetNewPosition
            // clamps this so the entity stops on the waypoint.
            float distanceToTravel = state.CurrentSpeed * deltatime;

            // Whether we are chasing another entity or following our path, this is an agressive movement
            state.CurrentCell = GetNewPosition( entity, distanceToTravel );
            state.AnimationState.IsMoving = ( state.CurrentCell != state.PreviousCell );

            if( DebugLog.Instance.EnableVerboseReplayLogging )
            {
            }

            UpdateJump( state, deltatime );

            // Facing compares against the cell from two updates back, and it changes only past the
            // minimum distance MoveBase checks.
            UpdateFacingDirectionFromPositionChange( state.AnimationState, state.Previous2Cell, state.CurrentCell );
        }
        else
        {
            // We're at our destination or waiting for a recalculation path
            state.AnimationState.IsMoving = false;
        }
    }

    public override void Exit( EntityBase entity, float deltatime )
    {
        base.Exit( entity, deltatime );

        entity.EntityState.JumpTimer = 0.0f;
        entity.EntityState.Altitude = 0.0f;
    }

    protected override void UpdateJump( EntityState state, float deltatime )
    {
        // Captured before the timer is reduced, so a landing sound plays when the entity was
        // jumping before this update and no longer is.
        bool wasInJump = state.Jumping;
        state.JumpTimer = Mathf.Max( 0.0f, state.JumpTimer - deltatime );

        if ( state.Parent.IsOfType( EntityType.Jumper ) && !state.Jumping )
        {
            if ( wasInJump )
            {
                // Play a landing noise!
                SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.GameplayZombieLand, null );
            }

            // See if we are at a building to start a new jump
            if ( ( World.GetInstance().NavigationGrid.EntityTypeGrid.GridValue( state.CurrentCell ) & ( EntityType.Wall | EntityType.Gate | EntityType.Barricade ) ) != 0 )
            {
                EntityBase thingToJump = World.GetInstance().NavigationGrid.EntityReferenceGrid.GridValue( state.CurrentCell );

                float minSide = Mathf.Min( thingToJump.EntityDefinition.Width, thingToJump.EntityDefinition.Height );

                // Example: a thing 2 cells on its shorter side gives 1.1 × √8 ≈ 3.11 cells of
                // travel.
                float distance = 1.1f * Mathf.Sqrt( minSide * minSide * 2.0f ); // Adjusted to cross diagonal of thing we are jumping.

                // Start a short hop over the object
                state.JumpTimer = distance / state.CurrentSpeed;
                state.JumpDuration = state.JumpTimer;

                SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.GameplayZombieJump, null );
            }
        }

        if ( state.JumpTimer > 0.0f && state.JumpDuration > 0.0f )
        {
            // The timer counts down from JumpDuration D to 0, and altitude is 0 at both ends. It
            // peaks at t = D/2 at -g·D²/8. With g = -50 and D = 0.78, that peak is about 3.8.
            var vel = -0.5f * mJumpGravity * state.JumpDuration;
            state.Altitude = vel * state.JumpTimer + 0.5f * mJumpGravity * state.JumpTimer * state.JumpTimer;
        }
        else
        {
            state.Altitude = 0.0f;
        }
    }

    /// <summary>
    /// Negative, so the parabola above gives positive altitudes.
    /// </summary>
    private float mJumpGravity = -50.0f;

} // end MoveAggressive Class
