/*
 * Runs a panicking entity between random nearby road cells. Enter reads the minimum and maximum
 * run distances from the tuning variables, caches the world and its last valid cell coordinates,
 * and records the current cell as the previous destination before picking a first destination.
 * Update picks again on a staggered frame schedule when the entity reaches its destination, or
 * when the navigation agent ID is 1 and it is both at its previous cell and at its waypoint. A
 * candidate that falls outside the world is retried, up to MAX_ITERATIONS times.
 */
using UnityEngine;

public class DestinationPanicked : DestinationBase
{
    protected const int FramesPerUpdate = 15;
    /// <summary>
    /// These distances are static, so every Enter on any instance overwrites them for all
    /// instances.
    /// </summary>
    static protected float AXIS_DISTANCE_MIN;
    static protected float AXIS_DISTANCE_MAX;

    protected World mWorld;
	protected float mWorldEdgeX;
	protected float mWorldEdgeY;

    public DestinationPanicked()
    {
    }

    protected static int MAX_ITERATIONS = 10;

    public override void Enter( EntityBase entity, float deltatime )
    {
		base.Enter( entity, deltatime );

        mWorld = World.GetInstance();
		// Valid cells run from 0 to width - 1 inclusive, and the bounds check in
		// ChooseRandomRoadCellNearby relies on that.
		mWorldEdgeX = entity.World.GetWidthInTiles() - 1.0f;
		mWorldEdgeY = entity.World.GetHeightInTiles() - 1.0f;

        TuningVariables tuning = TuningVariables.Instance();
        DestinationPanicked.AXIS_DISTANCE_MIN = tuning.GetVariableAsFloat( "Panic Run Min Distance", 0.0f );
        DestinationPanicked.AXIS_DISTANCE_MAX = tuning.GetVariableAsFloat( "Panic Run Max Distance", 0.0f );

        entity.EntityState.PreviousDestinationCell = entity.EntityState.CurrentCell;
        SetRandomNearbyDestination( entity.EntityState );
    }

    public override void Update( EntityBase entity, float deltatime )
    {
        // Spreads entities across frames. With FramesPerUpdate 15, an entity with ID 7 checks when
        // FrameCount is 8, 23, 38 and so on.
        if ( ( World.FrameCount + entity.ID ) % FramesPerUpdate == 0 )
        {
            EntityState state = entity.EntityState;
            if ( state.AtDestination() || ( state.AgentNavigation.CurrentAgentID == 1 
                && state.AtPreviousCell() && state.AtWaypoint() ) )
            {
                SetRandomNearbyDestination( state );
            }
        }
    }

    protected void SetRandomNearbyDestination( EntityState state )
    {
        state.CurrentDestinationCell = ChooseRandomRoadCellNearby( state.CurrentCell );
    }

    protected Vector2 ChooseRandomRoadCellNearby( Vector2 originCell )
    {
        Vector2 randomCell = new Vector2();
        bool foundGoodCell = false;
        for ( int i = 0; i < MAX_ITERATIONS; ++i )
        {
            // Each axis moves by a random amount between the tuned minimum and maximum. The sign
            // depends on whether RandomRange(0, 2) returns 0.
            randomCell.x = originCell.x + mWorld.AIEngine.RandomRange( AXIS_DISTANCE_MIN, AXIS_DISTANCE_MAX ) * ( ( mWorld.AIEngine.RandomRange( 0, 2 ) == 0 ) ? 1 : -1 );
            randomCell.y = originCell.y + mWorld.AIEngine.RandomRange( AXIS_DISTANCE_MIN, AXIS_DISTANCE_MAX ) * ( ( mWorld.AIEngine.RandomRange( 0, 2 ) == 0 ) ? 1 : -1 );

			if ( randomCell.x >= 0.0f && randomCell.x <= mWorldEdgeX
				&& randomCell.y >= 0.0f && randomCell.y <= mWorldEdgeY )
			{
                // The in-bounds candidate is snapped to a nearby tertiary road, and the first such
                // candidate is used.
                randomCell = World.Instance.Terrain.GetNearbyRoad( randomCell, Terrain.RoadType.Tertiary );
				foundGoodCell = true;
				break;
			}
        }

		// If every attempt landed outside the world, the origin is returned, and the destination
		// becomes the entity's own cell.
		return foundGoodCell ? randomCell : originCell;
    }
}
