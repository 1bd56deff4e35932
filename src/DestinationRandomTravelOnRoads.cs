/*
 * Drives an entity around the road network with a three-state machine kept per entity in
 * AgentStateStore. Enter sets Initial. The next Update sends the entity to the nearest secondary
 * road and moves to TravelingToRoad. Each later arrival picks a road navigation point and stores
 * it, so the following choice is made among that point's neighbours, preferring not to turn back.
 * If the road navigation map is still dirty after a rebuild request, the state returns to Initial.
 * Exit removes both store keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestinationRandomTravelOnRoads : DestinationBase
{
    enum NavigationState
    {
        Initial,
        TravelingToRoad,
        TravelingOnRoad
    }

    private static string KEY_NAVIGATIONSTATE = "destnavstate";

    private static string KEY_NAVIGATIONPOINT = "destroadpoint";

    /// <summary>
    /// The world and terrain are cached on Enter and shared by every entity using this instance.
    /// Update assumes Enter has already run.
    /// </summary>
    private World mWorld;

    private Terrain mTerrain;

	public DestinationRandomTravelOnRoads()
	{
	}

	public override void Enter( EntityBase entity, float deltatime )
	{
        entity.EntityState.AgentStateStore.Add( DestinationRandomTravelOnRoads.KEY_NAVIGATIONSTATE, NavigationState.Initial );
        mWorld = World.GetInstance();
        mTerrain = mWorld.Terrain;
	}

    public override void Update( EntityBase entity, float deltatime )
    {
        EntityState state = entity.EntityState;

        // The cast relies on Enter having stored the state under this key.
        NavigationState prev = (NavigationState)state.AgentStateStore[KEY_NAVIGATIONSTATE];

        bool newpath = false;
        if (mTerrain.RoadNavigationMap.IsDirty)
        {
            mTerrain.RoadNavigationMap.RequestRebuildRoadNavigationPoints();
            // A new path is needed only if the map is still dirty after the rebuild request. A
            // request that clears the flag at once leaves navigation undisturbed.
            newpath = mTerrain.RoadNavigationMap.IsDirty;
        }

        // If we're committed to a new path, set it self back to initial state
        if (newpath)
        {
            // The current destination is kept for now. On the next update that does not need a new
            // path, the Initial branch sends the entity to the nearest road again.
            state.AgentStateStore[KEY_NAVIGATIONSTATE] = NavigationState.Initial;
        }
        else if( prev == NavigationState.Initial )
        {
            // Get to a road fast.
            entity.EntityState.CurrentDestinationCell = ChooseNearestDestinationOnRoad( entity.EntityState.CurrentCell );

            state.AgentStateStore[KEY_NAVIGATIONSTATE] = NavigationState.TravelingToRoad;
        }
        else if( state.AtDestination() )
        {
            // The first arrival after TravelingToRoad switches to TravelingOnRoad. After that,
            // every arrival just picks the next point.
            if( prev != NavigationState.TravelingOnRoad )
            {
                state.AgentStateStore[KEY_NAVIGATIONSTATE] = NavigationState.TravelingOnRoad;
            }

            entity.EntityState.CurrentDestinationCell = ChooseRandomDestinationOnRoad( state );
        }
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        entity.EntityState.AgentStateStore.Remove(KEY_NAVIGATIONSTATE);
        entity.EntityState.AgentStateStore.Remove(KEY_NAVIGATIONPOINT);
    }

    /// <summary>
    /// Chooses the next road cell. With a stored navigation point, it picks among that point's
    /// neighbours. Without one, it uses the points adjacent to the current cell. Whatever point is
    /// chosen is stored so the next call continues from it.
    /// </summary>
    private Vector2 ChooseRandomDestinationOnRoad( EntityState entityState )
    {
        // See if we're on a road navigation point already
        if( entityState.AgentStateStore.ContainsKey( KEY_NAVIGATIONPOINT ) )
        {
            // Choose a navigation point that isn't the last
            RoadNavigationPoint lastNavPoint = entityState.AgentStateStore[KEY_NAVIGATIONPOINT] as RoadNavigationPoint;

            List<RoadNavigationPoint> choices = lastNavPoint.GetAllNearestNeighbours( true );

            if( choices.Count == 0 )
            {
                // We're not on a road, go to the nearest road
                entityState.AgentStateStore.Remove( KEY_NAVIGATIONPOINT );
                return ChooseNearestDestinationOnRoad( entityState.CurrentCell );
            }

            RoadNavigationPoint choice = null;

            if( choices.Count == 1 )
            {
                // Dead end
                choice = choices[0];
            }
            else
            {
                // The facing angle is reduced to one of four sprite offsets. The point behind is
                // then the neighbour opposite that offset: UpRight maps to West, DownLeft to East,
                // UpLeft to South and DownRight to North.
                SpriteState.DirectionOffset offset = SpriteState.GetSpriteDirectionFromFacingDirection( entityState.AnimationState.FacingDirection, 4 );

                // Prefer not to go backwards unless we hit a dead end
                RoadNavigationPoint backPoint = null;

                switch( offset )
                {
                    case SpriteState.DirectionOffset.UpRight:
                        backPoint = lastNavPoint.GetNearestNeighbour( TorviVia.Direction.West );
                        break;
                    case SpriteState.DirectionOffset.DownLeft:
                        backPoint = lastNavPoint.GetNearestNeighbour( TorviVia.Direction.East );
                        break;
                    case SpriteState.DirectionOffset.UpLeft:
                        backPoint = lastNavPoint.GetNearestNeighbour( TorviVia.Direction.South );
                        break;
                    case SpriteState.DirectionOffset.DownRight:
                        backPoint = lastNavPoint.GetNearestNeighbour( TorviVia.Direction.North );
                        break;
                }

                // If the offset matched none of the four cases, or no neighbour lies that way,
                // every neighbour stays a candidate. Example: three neighbours, one of them West
                // while facing UpRight, leaves a random pick between the other two.
                if( backPoint != null )
                {
                    // 2 choices that aren't going back a dead end path
                    choices.Remove( backPoint );
                }

                // Pick a random choice
                choice = choices[mWorld.AIEngine.RandomRange( 0, choices.Count )];
            }

            // Stored so the next arrival chooses among this point's neighbours.
            entityState.AgentStateStore[KEY_NAVIGATIONPOINT] = choice;
            return choice.GridPosition;
        }
        else
        {
            // This branch runs when no point is stored yet, which is the first arrival on a road
            // or after a reset cleared the key.
            List<RoadNavigationPoint> neighbours = mTerrain.RoadNavigationMap.GetAdjacentPoints( entityState.CurrentCell );

            RoadNavigationPoint checkpoint = null;

            if( neighbours.Count > 0 )
            {
                if( neighbours.Count == 1 )
                {
                    checkpoint = neighbours[0];
                }
                else if( !neighbours[0].IsDeadEnd() && neighbours[1].IsDeadEnd() )
                {
                    checkpoint = neighbours[0];
                }
                else if( neighbours[0].IsDeadEnd() && !neighbours[1].IsDeadEnd() )
                {
                    checkpoint = neighbours[1];
                }
                else
                {
                    // prefer not to go backwards
                    SpriteState.DirectionOffset offset = SpriteState.GetSpriteDirectionFromFacingDirection( entityState.AnimationState.FacingDirection, 4 );

                    RoadNavigationPoint forwardCheckpoint = null;

                    // Facing Up counts a neighbour with greater x as forward, Down smaller x, Left
                    // greater y and Right smaller y. If several match, the last one wins.
                    foreach( RoadNavigationPoint navPoint in neighbours )
                    {
                        switch( offset )
                        {
                            case SpriteState.DirectionOffset.Up:
                                if( navPoint.GridPosition.x > entityState.CurrentCell.x ) { forwardCheckpoint = navPoint; }
                                break;
                            case SpriteState.DirectionOffset.Down:
                                if( navPoint.GridPosition.x < entityState.CurrentCell.x ) { forwardCheckpoint = navPoint; }
                                break;
                            case SpriteState.DirectionOffset.Left:
                                if( navPoint.GridPosition.y > entityState.CurrentCell.y ) { forwardCheckpoint = navPoint; }
                                break;
                            case SpriteState.DirectionOffset.Right:
                                if( navPoint.GridPosition.y < entityState.CurrentCell.y ) { forwardCheckpoint = navPoint; }
                                break;
                        }
                    }

                    if( forwardCheckpoint == null )
                    {
                        // No neighbour lies ahead, so one is taken at random.
                        checkpoint = neighbours[mWorld.AIEngine.RandomRange( 0, neighbours.Count )];
                    }
                    else
                    {
                        checkpoint = forwardCheckpoint;
                    }
                }
            }
            else
            {
                // Go BACK to the nearest nav point
                checkpoint = mTerrain.RoadNavigationMap.GetNearestRoadNavigationPoint( entityState.CurrentCell, true );
            }

            if( checkpoint != null )
            {
                entityState.AgentStateStore[KEY_NAVIGATIONPOINT] = checkpoint;
                return checkpoint.GridPosition;
            }
            else
            {
                // No point was found, so the key stays unset and the next arrival takes this
                // branch again.
                return ChooseNearestDestinationOnRoad( entityState.CurrentCell );
            }
        }
    }

    private Vector2 ChooseNearestDestinationOnRoad( Vector2 gridPosition )
    {
        // Snaps to a road of type Secondary near the given position.
        return mTerrain.GetNearbyRoad( gridPosition, Terrain.RoadType.Secondary );
    }

} // end DestinationRandomTravelOnRoads Class
