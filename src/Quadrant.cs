/*
 * Manages one rectangular block of world grid cells, the east-west and north-south roads that
 * cross it, and the shared intersection sprite. The constructor subscribes to four building list
 * events, and any building event touching the block sets IsDirty; CleanUp detaches those handlers.
 * ClearRoads and RefreshRoads only act while IsDirty is true: the first removes previously laid
 * segments from the terrain, and the second finds an Intersection building inside the block, lays
 * roads along its row and column, and positions the intersection pieces. FindEWRoadPos and
 * FindNSRoadPos score rows and columns against the navigation grid's building flags to pick road
 * lines.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Quadrant
{
    /// <summary>
    /// Cached World singleton, set in the constructor and used for the terrain, the building list
    /// and the navigation grid.
    /// </summary>
    private World mWorld;

    /// <summary>
    /// Sector chooses which lock UI BuildingList_BuildingMoved toggles and is passed to
    /// GetUnlockLevel.
    /// </summary>
    public enum Location
    {
        NorthEast,
        SouthEast,
        SouthWest,
        NorthWest
    }

    /// <summary>
    /// Read only by ContainsCell when includeOutskirts is true, comparing x and y against the
    /// bounds' min and max.
    /// </summary>
    public Bounds WorldBounds;

    /// <summary>
    /// ContainsCell treats Origin and End as inclusive, but the grid loops run from Origin up to
    /// Origin + Size exclusive, so with Origin (0,0) and End (32,32) the loops visit 0..31 while
    /// ContainsCell accepts 32.
    /// </summary>
    public Vector2 Origin;
    public Vector2 End;
    public Vector2 Size;
    public Location Sector;

    /// <summary>
    /// Segments this quadrant laid through AddRoad, and the only ones ClearRoads removes from the
    /// terrain.
    /// </summary>
    private List<Road> mRoads;

    public Road Intersection;
    public Road IntersectionChildEW;
    public Road IntersectionChildNS;

    /// <summary>
    /// Found by RefreshRoads and cached until ClearIntersection; its presence alone decides
    /// IsLocked.
    /// </summary>
    private Intersection mIntersectionBuilding;
    private BuildingList mBuildingList;
    /// <summary>
    /// Row of the east-west road and column of the north-south road; zero means no road, so a road
    /// at row or column 0 cannot be represented.
    /// </summary>
    int mCurrentEWRoadPos;
    int mCurrentNSRoadPos;

    private bool mEnableRoads = true;         //use this for testing to disable the road system
    /// <summary>
    /// Road positions are only scored this many cells in from either edge of the block.
    /// </summary>
    private int kMinRoadDistance = 4;           //minimum number of cells to the edge where roads can be placed.

    /// <summary>
    /// The intersection object must carry a Road component, otherwise Size is set through a null
    /// reference. The quadrant starts dirty so the first RefreshRoads does work.
    /// </summary>
    public Quadrant(Vector2 origin, Vector2 end, Bounds worldBounds, GameObject intersection, Location sector)
    {
        mRoads = new List<Road>();

        WorldBounds = worldBounds;

        Origin = origin;
        End = end;
        Size = end - origin;

        Intersection = intersection.GetComponent<Road>();
        Sector = sector;
        Intersection.Size = 4;

        // Unity's GetComponentsInChildren includes the root's own Road, so the root also gets Size
        // 4 and, unless its name ends in EW, can be taken as the NS child; the last non-EW Road
        // visited wins.
        foreach (Road r in intersection.GetComponentsInChildren<Road>())
        {
            r.Size = 4;
            if (r.gameObject.name.EndsWith("EW"))
            {
                IntersectionChildEW = r;
            }
            else
            {
                IntersectionChildNS = r;
            }            
        }

        mWorld = World.GetInstance();

        mBuildingList = mWorld.BuildingList;

        mBuildingList.BuildingAdded += BuildingList_BuildingAdded;
        mBuildingList.BuildingRemoved += BuildingList_BuildingRemoved;
        mBuildingList.BuildingMoved += BuildingList_BuildingMoved;
        mBuildingList.BuildingCompleted += BuildingList_BuildingCompleted;

        IsDirty = true;
    }

    /// <summary>
    /// Must be called before the quadrant is discarded, otherwise the building list's events keep
    /// it referenced and its handlers keep running.
    /// </summary>
    public void CleanUp()
    {
        mBuildingList.BuildingAdded -= BuildingList_BuildingAdded;
        mBuildingList.BuildingRemoved -= BuildingList_BuildingRemoved;
        mBuildingList.BuildingMoved -= BuildingList_BuildingMoved;
        mBuildingList.BuildingCompleted -= BuildingList_BuildingCompleted;
    }

    /// <summary>
    /// Only the building's anchor cell is tested, so a building overlapping the block from an
    /// anchor outside it does not mark it dirty.
    /// </summary>
    void BuildingList_BuildingAdded(BuildingList sender, BuildingBase building)
    {        
        if (ContainsCell(building.EntityState.CurrentCell))
        {
            IsDirty = true;
        }
    }

    void BuildingList_BuildingRemoved(BuildingList sender, BuildingBase building)
    {        
        if (ContainsCell(building.EntityState.CurrentCell))
        {
            IsDirty = true;
        }
    }

    /// <summary>
    /// Road-placeable buildings are ignored. Both the anchor and the far corner (anchor plus width
    /// and height) are tested at the old and new positions, so moving in or out marks the block
    /// dirty; a width-4 building anchored at x 30 in a block ending at 32 is caught by its anchor.
    /// </summary>
    void BuildingList_BuildingMoved(BuildingList sender, BuildingBase building, Vector2 movementVector)
    {
        if (!building.IsOfType(EntityType.RoadPlaceable))
        {
            if (ContainsCell(building.EntityState.CurrentCell) || ContainsCell(building.EntityState.CurrentCell + new Vector2(building.EntityDefinition.Width, building.EntityDefinition.Height)) ||
               ContainsCell(building.EntityState.PreviousCell) || ContainsCell(building.EntityState.PreviousCell + new Vector2(building.EntityDefinition.Width, building.EntityDefinition.Height)))
            {
                
                    IsDirty = true;
                
            }
            // While locked, a building now inside shows this sector's lock UI; only the north-west
            // and south-west sectors have one.
            if (ContainsCell(building.EntityState.CurrentCell) || ContainsCell(building.EntityState.CurrentCell + new Vector2(building.EntityDefinition.Width, building.EntityDefinition.Height)))
            {
                if (IsLocked)
                {
                    if (Sector == Location.NorthWest && !mWorld.Terrain.LockRegions.LockUiNorthWest.activeSelf)
                    {
                        mWorld.Terrain.LockRegions.LockUiNorthWest.SetActive(true);
                    }
                    if (Sector == Location.SouthWest && !mWorld.Terrain.LockRegions.LockUiSouthWest.activeSelf)
                    {
                        mWorld.Terrain.LockRegions.LockUiSouthWest.SetActive(true);
                    }
                }
            }
            else
            {
                // A building moved elsewhere fades an active lock UI out rather than switching it
                // off at once.
                if (Sector == Location.NorthWest && mWorld.Terrain.LockRegions.LockUiNorthWest.activeSelf)
                {
                    mWorld.Terrain.LockRegions.LockUiNorthWest.GetComponent<AnimateFadeOut>().StartAnimation();
                }
                if (Sector == Location.SouthWest && mWorld.Terrain.LockRegions.LockUiSouthWest.activeSelf)
                {
                    mWorld.Terrain.LockRegions.LockUiSouthWest.GetComponent<AnimateFadeOut>().StartAnimation();
                }
            }      
            
        }
    }


    void BuildingList_BuildingCompleted(BuildingList sender, BuildingBase building)
    {
        if (ContainsCell(building.EntityState.CurrentCell))
        {
            IsDirty = true;
        }
    }

    /// <summary>
    /// Forces the next ClearRoads and RefreshRoads to rebuild.
    /// </summary>
    public void Refresh()
    {
        IsDirty = true;
    }

    /// <summary>
    /// Segments are tinted back to white before removal; null entries are skipped, which also
    /// covers destroyed Unity objects.
    /// </summary>
    public void ClearRoads()
    {
        if (IsDirty)
        {
            foreach (Road r in mRoads)
            {
                if (r != null)
                {
                    r.Tint(Color.white);
                    mWorld.Terrain.RemoveRoad(r);
                }
            }

            mRoads.Clear();
        }
    }

    /// <summary>
    /// Dropping the cached building makes the next RefreshRoads search again and makes IsLocked
    /// true meanwhile.
    /// </summary>
    public void ClearIntersection()
    {
        mIntersectionBuilding = null;
        Intersection.SetActive(false);
    }



    public void RefreshRoads()
    {
        if (mEnableRoads && IsDirty)
        {
            // The first Intersection building whose anchor cell lies inside the block is used.
            if (mIntersectionBuilding == null)
            {
                foreach (BuildingBase b in mBuildingList.FindBuildingsWithName("Intersection"))
                {
                    if (ContainsCell(b.EntityState.CurrentCell))
                    {
                        mIntersectionBuilding = b as Intersection;
                        break;
                    }
                }
            }

            // The intersection pieces are shown only when both roads were laid.
            int roadCount = 0;
            int maxRoads = 2;   // this should change if we allow  more roads

            if (mIntersectionBuilding != null)
            {
                // The building's cell fixes both roads: an intersection at (12,20) gives the
                // north-south road column 12 and the east-west road row 20.
                mCurrentNSRoadPos = (int)mIntersectionBuilding.EntityState.CurrentCell.x;
                mCurrentEWRoadPos = (int)mIntersectionBuilding.EntityState.CurrentCell.y;

                int width = (int)Size.x;
                int height = (int)Size.y;
                int originY = (int)Origin.y;
                int originX = (int)Origin.x;

                if (mCurrentEWRoadPos != 0 && roadCount < maxRoads)
                {

                    // Each AddRoad lays a 2-cell piece, so a width of 32 makes 16 calls at
                    // Origin.x + 0, 2, ..., 30.
                    for (int i = 0; i < width; i += 2)
                    {
                        AddRoad(originX + i, mCurrentEWRoadPos, 2);
                    }                    

                    roadCount++;
                }

                if (mCurrentNSRoadPos != 0 && roadCount < maxRoads)
                {
                    for (int i = 0; i < height; i += 2)
                    {
                        AddRoad(mCurrentNSRoadPos, originY + i, 2);
                    }

                    roadCount++;
                }

                // The main piece sits at the crossing cell, the EW child 2 cells along x and the
                // NS child 2 cells along y.
                if (roadCount == maxRoads)
                {
                    Intersection.gameObject.SetActive(true);
                    Intersection.Cell = new Vector2(mCurrentNSRoadPos, mCurrentEWRoadPos);
                    Intersection.UpdateNeighbors();
                    Intersection.UpdateSprite();

                    IntersectionChildEW.Cell = new Vector2(mCurrentNSRoadPos + 2, mCurrentEWRoadPos);
                    IntersectionChildEW.UpdateSprite();

                    IntersectionChildNS.Cell = new Vector2(mCurrentNSRoadPos, mCurrentEWRoadPos + 2);
                    IntersectionChildNS.UpdateSprite();

                    if(mIntersectionBuilding)
                    {
                        mIntersectionBuilding.UpdateFeedback();
                    }
                }else{
                    Intersection.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Only non-null results are added to mRoads. When placement fails and either the cell at x+1
    /// or at y+1 has no road, placement is retried with the extra flag and the result hidden, so
    /// the road still counts as laid.
    /// </summary>
    private Road AddRoad(int x, int y, int size)
    {
        Road road = mWorld.Terrain.AddRoad(x, y, size);

        // if the road returned is NULL, something must be here. If there are roads below and to the left, hide this road segment.
        if (road == null && size == 2)
        {
            if (mWorld.Terrain.Roads[x + 1, y] == null || mWorld.Terrain.Roads[x, y + 1] == null)
            {
                road = mWorld.Terrain.AddRoad(x, y, size, true);

                if (road != null)
                {
                    road.Hide();
                }
            }
        }

        if (road != null)
        {
            mRoads.Add(road);
        }

        return road;
    }

    /// <summary>
    /// True when any cell of the block carries the Building flag.
    /// </summary>
    private bool ContainsBuilding()
    {
        return ContainsBuilding(Origin, End);
    }

    private bool ContainsBuilding(Vector2 start, Vector2 end)
    {
        return GetBuildingCellSum() > 0;
    }

    /// <summary>
    /// Bounds are inclusive on all four sides; the outskirts test ignores z.
    /// </summary>
    public bool ContainsCell(Vector2 cell, bool includeOutskirts = false)
    {
        if (!includeOutskirts)
        {
            if (cell.x <= End.x && cell.x >= Origin.x && cell.y <= End.y && cell.y >= Origin.y)
            {
                return true;
            }
        }
        else
        {
            Vector3 min = WorldBounds.min;
            Vector3 max = WorldBounds.max;

            if (cell.x <= max.x && cell.x >= min.x && cell.y <= max.y && cell.y >= min.y)
            {
                return true;
            }
        }

        return false;
    }
    private int GetBuildingCellSum()
    {
       return GetBuildingCellSum(Origin,End);
    }

    /// <summary>
    /// Counts cells in the half-open region from start to end that carry the Building flag; a 2 by
    /// 3 region checks 6 cells.
    /// </summary>
    private int GetBuildingCellSum(Vector2 start, Vector2 end)
    {
        Vector2 regionSize = end - start;
        int retValue = 0;
        
        for (int i = (int)start.x; i < (int)start.x + regionSize.x; ++i)
        {
            for (int j = (int)start.y; j < (int)start.y + regionSize.y; ++j)
            {
                EntityType type = mWorld.BuildingList.NavigationGrid.EntityTypeGrid.GridValue(i, j);
                
                if ((type & EntityType.Building) != 0)
                {
                    ++retValue;
                }
            }
        }
        
        return retValue;
    }

    /// <summary>
    /// Rows from Origin.y + 4 up to but excluding Origin.y + Size.y - 4 are scored, so Origin.y 0
    /// and Size.y 32 give rows 4..27. defaultValue and defaultValue + 1 must both be in that range,
    /// or the dictionary lookup throws KeyNotFoundException. The default is kept when both its rows
    /// are fully clear, since the road is two cells tall.
    /// </summary>
    public int FindEWRoadPos(float defaultValue)
    {
        Dictionary<int, int> map = new Dictionary<int, int>();
        int BestCell = 0;
        for (int y = (int)Origin.y + kMinRoadDistance; y < (int)Origin.y + Size.y - kMinRoadDistance; y++)
        {
            map.Add(y, FindEWSum(y));
        }


        if (map[(int)defaultValue] == (int)Size.x && map[(int)defaultValue + 1] == (int)Size.x)
        {
            BestCell = (int)defaultValue;
        }
        else
        {
            BestCell = GetBestRoadPlacement(map);
        }

        //fall back to the defaults  - don't want to generate a quadrant with no road placements;
        if (BestCell == 0)
        {
            BestCell = (int)defaultValue;
        }

        return BestCell;
    }

    /// <summary>
    /// Column counterpart of FindEWRoadPos, scoring with FindNSSum and comparing against Size.y.
    /// </summary>
    public int FindNSRoadPos(float defaultValue)
    {
        Dictionary<int, int> map = new Dictionary<int, int>();
        int BestCell = 0;
        for (int x = (int)Origin.x + kMinRoadDistance; x < (int)Origin.x + Size.x - kMinRoadDistance; x++)
        {
            map.Add(x, FindNSSum(x));
        }


        if (map[(int)defaultValue] == (int)Size.y && map[(int)defaultValue + 1] == (int)Size.y)
        {
            BestCell = (int)defaultValue;
        }
        else
        {
            BestCell = GetBestRoadPlacement(map);
        }

        //fall back to the defaults  - don't want to generate a quadrant with no road placements;
        if (BestCell == 0)
        {
            BestCell = (int)defaultValue;
        }

        return BestCell;
    }

    /// <summary>
    /// Starts at the block's width and subtracts one per cell flagged Building but not
    /// RoadPlaceable, so a return equal to Size.x means the row is clear; 3 blocked cells in a
    /// width of 32 give 29.
    /// </summary>
    private int FindEWSum(int y)
    {
        int sum = (int)Size.x;
        for (int x = (int)Origin.x; x < (int)Origin.x + Size.x; x++)
        {
            EntityType type = mWorld.BuildingList.NavigationGrid.EntityTypeGrid.GridValue(x, y);
            if ((type & EntityType.Building) != 0 && (type & EntityType.RoadPlaceable) == 0)
            {
                sum--;
            }
        }
        return sum;
    }

    private int FindNSSum(int x)
    {
        int sum = (int)Size.y;
        for (int y = (int)Origin.y; y < (int)Origin.y + Size.y; y++)
        {
            EntityType type = mWorld.BuildingList.NavigationGrid.EntityTypeGrid.GridValue(x, y);
            if ((type & EntityType.Building) != 0 && (type & EntityType.RoadPlaceable) == 0)
            {
                sum--;
            }
        }
        return sum;
    }

    /// <summary>
    /// True only while both current roads still lie over two fully clear rows and two fully clear
    /// columns.
    /// </summary>
    public bool AreRoadsValid()
    {
        if (IsEWRoadValid() && IsNSRoadValid())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The int sum is compared with the float Size.x, so equality needs a whole-number size.
    /// </summary>
    public bool IsEWRoadValid()
    {
        if ((FindEWSum(mCurrentEWRoadPos) == Size.x) && (FindEWSum(mCurrentEWRoadPos + 1) == Size.x))
        {
            return true;
        }

        return false;
    }

    public bool IsNSRoadValid()
    {
        if ((FindNSSum(mCurrentNSRoadPos) == Size.y) && (FindNSSum(mCurrentNSRoadPos + 1) == Size.y))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the key with the highest value; ties keep the first pair in dictionary enumeration
    /// order. 0 means no placement and callers fall back to the default.
    /// </summary>
    private int GetBestRoadPlacement(Dictionary<int, int> map)
    {
        Dictionary<int, int> cellValue = GetValidRoadPlacements(map);
        
        if (cellValue.Count > 0)
        {
            KeyValuePair<int,int>[] values = cellValue.ToArray();
            
            int bestValue = values[0].Value;
            int bestCell = values[0].Key;
            
            foreach (KeyValuePair<int,int> pair in values )
            {
                if (pair.Value > bestValue)
                {
                    bestCell = pair.Key;
                    bestValue = pair.Value;
                }
            }
            return bestCell;
        }
       

        return 0;
    }

    /// <summary>
    /// Only keys holding the map's highest score are considered, each compared with the neighbours
    /// at key+1 and key-1. A missing neighbour defaults to the key's own value plus one, which
    /// fails every test. For {10:30, 11:32, 12:32, 13:31}, key 11 stores 11 with 2 (32 over 30),
    /// then key 12 overwrites entry 11 with 1 (32 over 31), giving rows 11 and 12.
    /// </summary>
    private Dictionary<int, int> GetValidRoadPlacements(Dictionary<int, int> map)
    {

        //this cleans up the map by only including cells where a road can be placed (A portion of the roads size separated from the buildings in either direction), 
        //and where the corresponding cell to the right wouldn't make a four-way road
        Dictionary<int, int> CellValue = new Dictionary<int, int>();
        int maxValue = 0;
        
        foreach (int v in map.Values)
        {
            if (v > maxValue)
            {
                maxValue = v;
            }
        }

        foreach (KeyValuePair<int,int> pair in map)
        {
            int cell = pair.Value;
            int nextCell = pair.Value + 1;
            int prevCell = pair.Value + 1;
            int distance = 0;

            if (pair.Value == maxValue)
            {

                if (map.ContainsKey(pair.Key + 1))
                {
                    prevCell = map[pair.Key + 1];
                }
                if (map.ContainsKey(pair.Key - 1))
                {
                    nextCell = map[pair.Key - 1];
                }

                if (cell > nextCell && cell == prevCell)
                {
                    distance = cell - nextCell;
                    CellValue[pair.Key] = distance;
                }
                if (cell > prevCell && cell == nextCell)
                {
                    distance = cell - prevCell;
                    CellValue[pair.Key - 1] = distance;
                }
            }
        }
        return CellValue;
    }

    /// <summary>
    /// Zero is the no-road sentinel here and in HasEWRoad.
    /// </summary>
    public bool HasNSRoad
    {
        get { return mCurrentNSRoadPos != 0; }
    }

    public bool HasEWRoad
    {
        get { return mCurrentEWRoadPos != 0; }
    }

    public int CurrentNSRoadPos
    {
        get { return mCurrentNSRoadPos; }
    }

    public int CurrentEWRoadPos
    {
        get { return mCurrentEWRoadPos; }
    }

    /// <summary>
    /// Uses float halves, so a size of 31 puts the centre 15.5 cells from the origin.
    /// </summary>
    public Vector2 CenterCell
    {
        get
        {
            return Origin + Size / 2;
        }
    }

    public Intersection IntersectionBuilding
    {
        get { return mIntersectionBuilding; }
    }

    public List<Road> Roads
    {
        get { return mRoads; }
    }

    public bool HasIntersection
    {
        get { return (mIntersectionBuilding != null); }
    }

    /// <summary>
    /// A quadrant stays locked until an Intersection building has been found inside it.
    /// </summary>
    public bool IsLocked
    {
        get { return !HasIntersection; }
    }

    /// <summary>
    /// The unlock level is looked up by sector on the terrain.
    /// </summary>
    public int UnlockLevel
    {
        get { return mWorld.Terrain.GetUnlockLevel(Sector); }
    }

    public bool IsDirty { get; set; }
}
