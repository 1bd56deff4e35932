/*
 * Moves an entity between random cells outside the perimeter wall, or chases its target entity
 * when it has one. A countdown stored under "WanderTimer" in the per-entity store starts at 0 on
 * Enter, so the first update already picks a cell. After a successful pick the countdown restarts
 * at a random 2 to 10 seconds. Exit removes the key.
 */
using UnityEngine;

public class DestinationWander : DestinationBase
{
	public DestinationWander()
	{
	}

    private Vector2 PickDestination( EntityBase entity )
    {
        Vector2 destination = entity.EntityState.CurrentCell;
        int worldWidth = entity.World.GetWidthInTiles();
        int worldHeight = entity.World.GetHeightInTiles();

        // Both coordinates are random floats from 0 to the last tile index. CurrentCell only seeds
        // the vector and is fully overwritten.
        destination.x = World.GetInstance().AIEngine.RandomRange( 0.0f, worldWidth - 1.0f );
        destination.y = World.GetInstance().AIEngine.RandomRange( 0.0f, worldHeight - 1.0f );
        
        return destination;
    }

    public override void Enter( EntityBase entity, float deltatime )
    {
        entity.EntityState.AgentStateStore.Add( "WanderTimer", 0.0f );
    }

    public override void Exit( EntityBase entity, float deltatime )
    {
        entity.EntityState.AgentStateStore.Remove( "WanderTimer" );
    }

    public override void Update( EntityBase entity, float deltatime )
    {
        EntityState state = entity.EntityState;

        float timer = (float)( entity.EntityState.AgentStateStore["WanderTimer"] );
        timer -= deltatime;

        // The target takes priority, but the timer keeps counting down. Once the target is
        // cleared, a pick happens straight away if the timer is already negative.
        if ( state.TargetEntity != null )
        {
            state.CurrentDestinationCell = state.TargetEntity.GetTargetCell( entity );

            if ( DebugLog.Instance.EnableVerboseReplayLogging )
            {
            }
        }
        else if ( timer < 0.0f )
        {
            Vector2 newcell = PickDestination( entity );
            // A candidate inside the wall is dropped without resetting the timer, so another one
            // is tried on the next update.
            if( World.Instance.PerimeterWall.IsPointOutsideWall( newcell ) )
            {
                state.CurrentDestinationCell = newcell;
                timer = World.GetInstance().AIEngine.RandomRange( 2.0f, 10.0f );

                if ( DebugLog.Instance.EnableVerboseReplayLogging )
                {
                }
            }
        }

        // Written back because the store holds its own copy of the float value.
        entity.EntityState.AgentStateStore["WanderTimer"] = timer;
    }

} // end DestinationWander Class
