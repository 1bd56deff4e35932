using UnityEngine;
using System.Collections.Generic;

public class NavigationGrid : MonoBehaviour
{
    private NavigationGridLayer<EntityType> mEntityTypeLayer;
    private NavigationGridLayer<EntityBase> mEntityReferenceLayer;
    private NavigationGridLayer<float> mTraversalCostLayer;

    public World World;
    public BuildingList BuildingList;
    public PathFindingScheduler PathFindingScheduler;
    public bool ShowNavigationGrid;
    
    private NavigationGridChangeInfo mPendingChangeInfo;
    private NavigationGridChangeInfo mLastChangeInfo;

	void Start ()
    {
        int width = World.GetWidthInTiles();
        int height = World.GetHeightInTiles();
        mEntityTypeLayer = new NavigationGridLayer<EntityType>(this, width, height, EntityType.None);
        mTraversalCostLayer = new NavigationGridLayer<float>(this, width, height, 1000f);
        mEntityReferenceLayer = new NavigationGridLayer<EntityBase>(this, width, height, null);

        BuildingList.BuildingAdded += BuildingList_BuildingAdded;
        BuildingList.BuildingRemoved += BuildingList_BuildingRemoved;
        BuildingList.BuildingMoved += BuildingList_BuildingMoved;
        BuildingList.BuildingCompleted += BuildingList_BuildingCompleted;
	}

    private void BuildingList_BuildingAdded(BuildingList sender, BuildingBase building)
    {
        if (!World.IsDeserializing)
        {
            RequestRefresh(building, ChangeType.Addition);
        }
    }
    private void BuildingList_BuildingRemoved(BuildingList sender, BuildingBase building)
    {
        if (!World.IsDeserializing)
        {
            RequestRefresh(building, ChangeType.Deletion);
        }
    }
    private void BuildingList_BuildingMoved(BuildingList sender, BuildingBase building, Vector2 movementVector)
    {
        if (!World.IsDeserializing)
        {
            RequestRefresh(building, ChangeType.Modification);
        }
    }
    private void BuildingList_BuildingCompleted(BuildingList sender, BuildingBase building)
    {
        if (!World.IsDeserializing)
        {
            RequestRefresh(building, ChangeType.Modification);
        }
    }

    void Update()
    {
        if (DebugLineManager.sPathfinder.NavigationGrid)
        {
            for (int ii = 0; ii < mEntityTypeLayer.Width; ii++)
            {
                for (int jj = 0; jj < mEntityTypeLayer.Height; jj++)
                {
                    Vector3 v1 = World.GetInstance().GridToWorldPosition(new Vector2(ii + 0.2f, jj + 0.2f));
                    Vector3 v2 = World.GetInstance().GridToWorldPosition(new Vector2(ii + 0.2f, jj + 0.8f));
                    Vector3 v3 = World.GetInstance().GridToWorldPosition(new Vector2(ii + 0.8f, jj + 0.8f));
                    Vector3 v4 = World.GetInstance().GridToWorldPosition(new Vector2(ii + 0.8f, jj + 0.2f));

                    Color color = Color.white;
                    if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.LockedTerrain) != 0)
                    {
                        color = Color.gray;
                    }
                    else if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.Barricade) != 0)
                    {
                        color = Color.red;
                    }
                    else if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.Gate) != 0)
                    {
                        color = Color.yellow;
                    }
                    else if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.Building) != 0)
                    {
                        color = Color.red;
                    }
                    else if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.Rubble) != 0)
                    {
                        color = Color.black;
                    }
                    else if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.MainRoad) != 0 ||
                            (mEntityTypeLayer.Grid[ii, jj] & EntityType.SecondaryRoad) != 0 ||
                            (mEntityTypeLayer.Grid[ii, jj] & EntityType.TertiaryRoad) != 0)
                    {
                        color = Color.blue;
                    }
                    else if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.Grass) != 0)
                    {
                        color = Color.green;
                    }
                    else if (mEntityTypeLayer.Grid[ii, jj] != 0)
                    {
                        color = Color.magenta;
                    }

                    Debug.DrawLine(v1, v2, color);
                    Debug.DrawLine(v2, v3, color);
                    Debug.DrawLine(v3, v4, color);
                    Debug.DrawLine(v4, v1, color);
                }
            }
        }

        if (DebugLineManager.sPathfinder.TraversalCost)
        {
            for (int ii = 0; ii < mEntityTypeLayer.Width; ii++)
            {
                for (int jj = 0; jj < mEntityTypeLayer.Height; jj++)
                {
                    Vector3 v1 = World.GetInstance().GridToWorldPosition(new Vector2(ii + 0.2f, jj + 0.8f));
                    Vector3 v2 = World.GetInstance().GridToWorldPosition(new Vector2(ii + 0.8f, jj + 0.2f));

                    float traversalCost = mTraversalCostLayer.Grid[ii, jj];

                    Color color = Color.green;
                    if (IsCriticalPathCell(ii, jj))
                    {
                        color = Color.white;
                    }
                    else if (traversalCost < 1.2f)
                    {
                        color = Color.green;
                    }
                    else if (traversalCost < 2.1f)
                    {
                        color = Color.yellow;
                    }
                    else if (traversalCost < 3.1f)
                    {
                        color = Color.cyan;
                    }
                    else if (traversalCost < 4.1f)
                    {
                        color = Color.blue;
                    }
                    else if (traversalCost < 5.1f)
                    {
                        color = Color.magenta;
                    }
                    else
                    {
                        color = Color.red;
                    }

                    if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.Grass) == 0)
                    {
                        Debug.DrawLine(v1, v2, color);
                    }
                }
            }
        }
    }

    void LateUpdate()
    {
        if (mPendingChangeInfo != null && !World.IsDeserializing)
        {
#if ENABLE_VERBOSE_REPLAY_LOGGING
            if (DebugLog.Instance.EnableVerboseReplayLogging)
            {
                // List the sources of the pending refreshes
                foreach(NavigationGridChangeInfo.ChangeSource source in mPendingChangeInfo.ChangeSources)
                {
                    Tracer.TraceInfo(string.Format("Identified navigation grid change source: {0} (id={1})",
                        source.SourceEntity.EntityDefinition.Name,
                        source.SourceEntity.EntityID));
                }
            }
#endif
            // A pending refresh has occurred this frame
            Refresh();
        }
    }

    public void RefreshImmediate()
    {
        RequestRefresh();
        Refresh();
    }
    
    public void RequestRefresh()
    {
        if (mPendingChangeInfo == null)
        {
            mPendingChangeInfo = new NavigationGridChangeInfo();
        }

        mPendingChangeInfo.UpdateFrame = World.FrameCount;

#if ENABLE_VERBOSE_REPLAY_LOGGING
        if (DebugLog.Instance.EnableVerboseReplayLogging)
        {
            Tracer.TraceInfo(string.Format("A navigation grid refresh has been requested, pending request created for frame {0}",
                mPendingChangeInfo.UpdateFrame));
        }
#endif
    }

    public void RequestRefresh(EntityBase sourceEntity, ChangeType type)
    {
        if (mPendingChangeInfo == null)
        {
            mPendingChangeInfo = new NavigationGridChangeInfo();
        }

        mPendingChangeInfo.UpdateFrame = World.FrameCount;
        mPendingChangeInfo.AddChangeSource(new NavigationGridChangeInfo.ChangeSource(sourceEntity, type));

#if ENABLE_VERBOSE_REPLAY_LOGGING
            if (DebugLog.Instance.EnableVerboseReplayLogging)
            {
                Tracer.TraceInfo(string.Format("A navigation grid refresh has been requested, pending request created for frame {0}",
                    mPendingChangeInfo.UpdateFrame));
            }
#endif
    }

    private void Refresh()
    {        
        float secondaryRoadCost = TuningVariables.Instance().GetVariableAsFloat("Pathfinding Cost Secondary Road");
        float mainRoadCost = TuningVariables.Instance().GetVariableAsFloat("Pathfinding Cost Main Road");
        float insideWallsDist = TuningVariables.Instance().GetVariableAsFloat("Pathfinding Cost Inside Walls");
        float outsideWallsDist = TuningVariables.Instance().GetVariableAsFloat("Pathfinding Cost Outside Walls");

        Vector2 currPoint = new Vector2(0,0);

        for (int ii = 0; ii < mEntityTypeLayer.Width; ii++)
        {
            for (int jj = 0; jj < mEntityTypeLayer.Height; jj++)
            {
                mEntityTypeLayer.Grid[ii, jj] = EntityType.None;
                mTraversalCostLayer.Grid[ii, jj] = PathNode.FREE_TRAVERSAL_COST;
                mEntityReferenceLayer.Grid[ii, jj] = null;
            }
        }
        
        // add main road
        for (int ii = 0; ii < mEntityTypeLayer.Width; ii++)
        {
            for (int jj = World.Terrain.MainRoadY; jj < World.Terrain.MainRoadY + World.Terrain.MainRoadHeight; jj++)
            {
                mEntityTypeLayer.Grid[ii, jj] |= EntityType.MainRoad;
                mTraversalCostLayer.Grid[ii, jj] = mainRoadCost;
            }
        }

        for (int jj = 0; jj < mEntityTypeLayer.Height; jj++)
        {
            for (int ii = World.Terrain.MainRoadX; ii < World.Terrain.MainRoadX + World.Terrain.MainRoadWidth; ii++)
            {
                mEntityTypeLayer.Grid[ii, jj] |= EntityType.MainRoad;
                mTraversalCostLayer.Grid[ii, jj] = mainRoadCost;
            }
        }
        
        World.Terrain.RefreshSecondaryRoadsIfDirty();
        
        // add buildings & walls
        foreach (BuildingBase building in BuildingList.Buildings)
        {
            if (building.EntityState.Altitude == 0)
            {
                Vector2 cell = building.EntityState.CurrentCell;

                Quadrant quad = World.Terrain.GetQuadrant(cell);

                if (quad == null) continue;

                if (!quad.IsLocked || building.IsOfType(EntityType.Wall) || building.IsOfType(EntityType.Gate) || building.IsOfType(EntityType.RoadPlaceable))
                {
                    List<int[]> collidableCells = building.GetCollidableCells();
                    foreach (int[] offset in collidableCells)
                    {
                        int x = (int)cell.x + offset[0];
                        int y = (int)cell.y + offset[1];

                        if (building.EntityState.IsAlive)
                        {
                            mEntityReferenceLayer.Grid[x, y] = building;
                            if (building.EntityState.IsTraversalCostEnabled)
                            {
                                mEntityTypeLayer.Grid[x, y] |= building.EntityDefinition.EntityType;
                                mTraversalCostLayer.Grid[x, y] = building.EntityDefinition.TraversalMovementCost;
                            }
                        }
                        else if (!building.IsOfType(EntityType.Wall) &&
                                 !building.IsOfType(EntityType.Barricade) &&
                                 !building.IsOfType(EntityType.Temporary))
                        {
                            // add rubble
                            mEntityTypeLayer.Grid[x, y] |= EntityType.Rubble;
                        }
                    }
                }
            }
        }

        // NOTE: The above barricade and destructible object code wants to mark rubble as Unreachable immediately.
        // The road & quadrant code below also wants to mark grass as a basic MOVE_COST.
        // Therefore quadrants are refreshed immediately so that they never mark a point once the other areas have marked it.
        World.Terrain.RefreshRoadsImmediate();

        // add secondary roads
        Road[,] roads = World.GetInstance().Terrain.Roads;
        int width = roads.GetLength(0);
        int height = roads.GetLength(1);

        for (int ii = 0; ii < width; ii++)
        {
            for (int jj = 0; jj < height; jj++)
            {
                Road road = roads[ii, jj];
                if (road != null && road.Size <= 2)
                {
                    for (int dx = 0; dx < road.Size; dx++)
                    {
                        for (int dy = 0; dy < road.Size; dy++)
                        {
                            int x = (int)road.Cell.x + dx;
                            int y = (int)road.Cell.y + dy;
                            if ((mEntityTypeLayer.Grid[x, y] & EntityType.MainRoad) == 0)
                            {
                                mTraversalCostLayer.Grid[x, y] = secondaryRoadCost;
                                if (road.Size == 2)
                                {
                                    mEntityTypeLayer.Grid[x, y] |= EntityType.SecondaryRoad;
                                }
                                else
                                {
                                    mEntityTypeLayer.Grid[x, y] |= EntityType.TertiaryRoad;
                                }
                            }
                        }
                    }
                }
            }
        }

        // add perimeter walls
        for (int ii = 0; ii < mEntityTypeLayer.Width; ii++)
        {
            for (int jj = 0; jj < mEntityTypeLayer.Height; jj++)
            {
                currPoint.x = ii;
                currPoint.y = jj;

                if (mEntityTypeLayer.Grid[ii, jj] == EntityType.None)
                {
                    if (World.PerimeterWall.IsPointInsideWall(currPoint))
                    {
                        if (World.Terrain.GetQuadrant(currPoint).IsLocked)
                        {
                            mEntityTypeLayer.Grid[ii, jj] = EntityType.LockedTerrain;
						} else {
							mEntityTypeLayer.Grid[ii, jj] = EntityType.Grass;
						}

                        mTraversalCostLayer.Grid[ii, jj] = insideWallsDist;
                    }
                    else
                    {
                        float distToWall = Mathf.Min(new float[]{ ii+1, jj+1, mEntityTypeLayer.Width - ii, mEntityTypeLayer.Height - jj });
                        float hardZoneSize = 8; // necessary so that traversal cost is hard capped well before the memory limit of the pathfinding algorithm.
                        float hardZoneCost = 4;
                        mTraversalCostLayer.Grid[ii, jj] = outsideWallsDist + Mathf.Max(hardZoneSize - distToWall, 0) * hardZoneCost;
                    }
                }
                else if ((mEntityTypeLayer.Grid[ii, jj] & EntityType.Wall) != 0)
                {
                    // Fix walls adjacent to roads. They should have the secondary road movement cost, but the wall makes them unwalkable.
                    // This causes issues with barricades and gates when walking junctions.
                    if ((mEntityTypeLayer.Grid[ii-1, jj] & EntityType.SecondaryRoad) != 0 ||
                        (mEntityTypeLayer.Grid[ii+1, jj] & EntityType.SecondaryRoad) != 0 ||
                        (mEntityTypeLayer.Grid[ii, jj+1] & EntityType.SecondaryRoad) != 0 ||
                        (mEntityTypeLayer.Grid[ii, jj-1] & EntityType.SecondaryRoad) != 0 )
                    {
                        mTraversalCostLayer.Grid[ii, jj] = secondaryRoadCost;
                    }
                }
            }
        }

        // Add jump points
        List<JumpPoint> jumpPoints = World.JumpPointManager.JumpPoints;
        foreach (JumpPoint jumpPoint in jumpPoints)
        {
            mEntityTypeLayer.Grid[(int)jumpPoint.PointA.x, (int)jumpPoint.PointA.y] |= EntityType.JumpPoint;
            mEntityTypeLayer.Grid[(int)jumpPoint.PointB.x, (int)jumpPoint.PointB.y] |= EntityType.JumpPoint;
        }
        
        // Update last change info
        mLastChangeInfo = mPendingChangeInfo;
        mLastChangeInfo.UpdateFrame = World.FrameCount;

        // Pending changes have been applied, clear them
        mPendingChangeInfo = null;
    }

    public bool IsCriticalPathCell(int x, int y)
    {
        if ((mEntityTypeLayer.Grid[x, y] & EntityType.MainRoad) != 0)
        {
            int northY = Mathf.Min(World.Terrain.GetQuadrant(Quadrant.Location.NorthEast).CurrentEWRoadPos, World.Terrain.GetQuadrant(Quadrant.Location.NorthWest).CurrentEWRoadPos);
            int southY = Mathf.Max(World.Terrain.GetQuadrant(Quadrant.Location.SouthEast).CurrentEWRoadPos, World.Terrain.GetQuadrant(Quadrant.Location.SouthWest).CurrentEWRoadPos);
            int eastX =  Mathf.Min(World.Terrain.GetQuadrant(Quadrant.Location.NorthEast).CurrentNSRoadPos, World.Terrain.GetQuadrant(Quadrant.Location.SouthEast).CurrentNSRoadPos);
            int westX =  Mathf.Max(World.Terrain.GetQuadrant(Quadrant.Location.NorthWest).CurrentNSRoadPos, World.Terrain.GetQuadrant(Quadrant.Location.SouthWest).CurrentNSRoadPos);

            int northRoadLength = northY - World.Terrain.MainRoadY;
            int southRoadLength = World.Terrain.MainRoadY - southY;
            int eastRoadLength = eastX - World.Terrain.MainRoadX;
            int westRoadLength = World.Terrain.MainRoadX - westX;

            int extraPadding = 2;
            if (y >= World.Terrain.MainRoadY - southRoadLength && y < World.Terrain.MainRoadY + northRoadLength + extraPadding &&
                x >= World.Terrain.MainRoadX - westRoadLength && x < World.Terrain.MainRoadX + eastRoadLength + extraPadding)
            {
                return true;
            }
        }

        return false;
    }

	public NavigationGridLayer<EntityType> EntityTypeGrid
	{
		get
		{
			return mEntityTypeLayer;
		}
	}

	public NavigationGridLayer<EntityBase> EntityReferenceGrid
    {
        get
        {
            return mEntityReferenceLayer;
        }
    }

    public NavigationGridLayer<float> TraversalCostGrid
    {
        get
        {
            return mTraversalCostLayer;
        }
    }

    public NavigationGridChangeInfo LastChangeInfo
    {
        get
        {
            return mLastChangeInfo;
        }
    }
    
	public int Width
	{
		get
		{
            return mEntityTypeLayer.Width;
		}
	}
    
	public int Height
	{
		get
		{
            return mEntityTypeLayer.Height;
		}
	}
}
