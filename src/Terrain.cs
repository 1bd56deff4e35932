/*
 * Builds the ground grid inside and around the perimeter wall and keeps a per-cell record of which
 * Road object covers each cell. Start caches the world size and gate position, then splits the
 * walled area into four quadrants around the main crossroads, lays the east-west and north-south
 * main road sprites and turns on the skirt objects. The shared mRoads array is written by AddRoad,
 * RemoveRoad and LayoutCrossroads and read by the nearest-road searches; removed roads are
 * deactivated and kept in a pool for AddRoad to reuse. A full road refresh clears quadrant and
 * building roads, rebuilds quadrant roads and intersections, runs every building's three road
 * passes in gate-distance order, updates neighbors and sprites of the active roads, then shows or
 * hides the lock-region overlays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Most public queries index mRoads or mQuadrantList directly, so they are only meaningful after
/// Start has run Regenerate and before CleanUp empties the quadrants.
/// </summary>
public class Terrain : ActivatedBehavior
{
    // The size of the outer ring in world cells
    // Must cover the height and width of each quadrant
    public static int WORLD_CELLS_OUTSIDE_WALL = 8;

    /// <summary>
    /// Ranked from highest to lowest: in GetNearbyRoad, Tertiary accepts any searchable road,
    /// Secondary accepts primary or secondary cells, and Primary accepts only primary cells.
    /// </summary>
    public enum RoadType
    {
        Primary,
        Secondary,
        Tertiary
    };


    /// <summary>
    /// UpdateIntersections indexes this by the number of intersections already built, so the Nth
    /// intersection goes into the Nth quadrant listed; Start pairs it entry by entry with
    /// IntersectionUnlockLevel.
    /// </summary>
    public static Quadrant.Location[] IntersectionUnlockOrder = new Quadrant.Location[] {
        Quadrant.Location.NorthEast, Quadrant.Location.SouthEast,
        Quadrant.Location.NorthWest, Quadrant.Location.SouthWest
    };
    /// <summary>
    /// Must stay ascending, because GetIntersectionsByLevel searches it for the bracket [level i,
    /// level i+1); for example, bunker level 3 falls in [2, 5) and allows 2 intersections.
    /// </summary>
    public static int[] IntersectionUnlockLevel = new int[] { 1, 2, 5, 8 };

    /// <summary>
    /// Indexed by the integer value of a quadrant's Sector in UpdateIntersections and added to that
    /// quadrant's center cell before the result is snapped to the quadrant's road lines.
    /// </summary>
    public static Vector2[] QuadrantIntersectionDefaultOffsets = new Vector2[] {
        new Vector2(0, 0), new Vector2(5, 0),
        new Vector2(0, 0), new Vector2(0, 0)
    };

    public bool mEnableTerrainGui = false;

    // Terrain tiles
    private GameObject[,] mTerrain;
    /// <summary>
    /// Activated by LayoutExteriorTerrain; nothing in this class deactivates them again.
    /// </summary>
    public GameObject[] Skirt;
    /// <summary>
    /// Each mTerrain slot covers a square block of this many cells per side, so the slot for cell
    /// (9, 5) is (2, 1).
    /// </summary>
    private int kTilesPerGroundSprite = 4;
    /// <summary>
    /// Spacing between the main road sprites placed in LayoutCrossroads; each sprite claims this
    /// many cells along its length in mRoads.
    /// </summary>
    private int kTilesPerRoadSprite = 4;

    // Roads tiles
    private Road[,] mRoads;
    /// <summary>
    /// LayoutQuadrants fills exactly one entry per location; RefreshLockRegions and
    /// GetQuadrant(Location) look entries up by key and expect them to be present.
    /// </summary>
    private Dictionary<Quadrant.Location, Quadrant> mQuadrantList;
    /// <summary>
    /// Built around this terrain and the world; RefreshRoads marks it dirty at the start of every
    /// refresh.
    /// </summary>
    private RoadNavigationMap mRoadNavigationMap;

    // Roads - Locked
    public LockRegions LockRegions;


    // Road Prefabs
    public GameObject Crossroad;
    /// <summary>
    /// Template cloned once per quadrant; it is switched on only while LayoutQuadrants clones it,
    /// so every clone starts active.
    /// </summary>
    public GameObject Crossroad2x2;
    /// <summary>
    /// RoadEW and RoadNS are templates for the main road strips and are left inactive after
    /// LayoutCrossroads has cloned them.
    /// </summary>
    public Road RoadEW;
    public Road RoadNS;
    private World mWorld;
    private int mWidth;
    private int mHeight;

    /// <summary>
    /// Gate cell of the perimeter wall; the north-south main road covers this column and the next
    /// one, matching MainRoadWidth.
    /// </summary>
    private int mMainRoadX;
    private int mMainRoadY;
    /// <summary>
    /// Source for new roads when the pool is empty; it stays inactive except for the moment it is
    /// cloned.
    /// </summary>
    public Road RoadTemplate;
    public MoveBuilding MoveBuilding;
    /// <summary>
    /// RemoveRoad deactivates a road and enqueues it here; AddRoad dequeues from here before it
    /// creates a new clone.
    /// </summary>
    private Queue<Road> mRoadPool;

    /// <summary>
    /// Built once in Start and read by GetUnlockLevel.
    /// </summary>
    private Dictionary<Quadrant.Location, int> mQuadrantUnlockDictionary;

    /// <summary>
    /// Sizes, gate position and containers must all exist before Regenerate, because the layout
    /// steps read mMainRoadX/Y and write into mRoads.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        mWorld = World.GetInstance();

        // Cache the world width and height
        mWidth = mWorld.GetWidthInTiles();
        mHeight = mWorld.GetHeightInTiles();
        
        // Cache the primary road locations
        mMainRoadX = mWorld.PerimeterWall.GateX;
        mMainRoadY = mWorld.PerimeterWall.GateY;

        // Integer division drops leftover cells, so a width of 66 gives 16 ground slots covering
        // cells 0 to 63.
        mTerrain = new GameObject[mWidth / kTilesPerGroundSprite, mHeight / kTilesPerGroundSprite];
        mRoads = new Road[mWidth, mHeight];
        mQuadrantList = new Dictionary<Quadrant.Location, Quadrant>();
        mRoadNavigationMap = new RoadNavigationMap(this, mWorld);
        mRoadPool = new Queue<Road>();

        mQuadrantUnlockDictionary = new Dictionary<Quadrant.Location, int>();
        // Stops at the shorter of the two tables; a location listed twice would make
        // Dictionary.Add throw an ArgumentException.
        for (int i = 0; i < IntersectionUnlockOrder.Length && i < IntersectionUnlockLevel.Length; ++i)
        {
            mQuadrantUnlockDictionary.Add(IntersectionUnlockOrder[i], IntersectionUnlockLevel[i]);
        }

        // Initialize the terrain
        Regenerate();
    }

    /// <summary>
    /// Quadrants clean up first, and ClearRoads runs while the quadrant list is still filled
    /// because it walks the same entries. Clearing the pool drops only the queue's references; the
    /// inactive road objects stay children of this object.
    /// </summary>
    public void CleanUp()
    {
        foreach (KeyValuePair<Quadrant.Location, Quadrant> quadrant in mQuadrantList)
        {
            quadrant.Value.CleanUp();
        }
        ClearRoads();
        mRoadPool.Clear();
        mQuadrantList.Clear();
    }

    protected override void OnActivated()
    { }

    /// <summary>
    /// OnActivated is empty, so after this teardown nothing in this class rebuilds the quadrants or
    /// calls Regenerate again.
    /// </summary>
    protected override void OnDeactivated()
    {
        CleanUp();
    }

    /// <summary>
    /// Clearing first makes every quadrant and building add its roads from scratch rather than on
    /// top of the roads they placed before.
    /// </summary>
    public void RefreshRoadsImmediate()
    {
        ClearRoads();
        RefreshRoads();
    }

    /// <summary>
    /// Asks each non-null quadrant to rebuild its own roads; RefreshRoads calls this and afterwards
    /// sets every quadrant's IsDirty to false.
    /// </summary>
    public void RefreshSecondaryRoadsIfDirty()
    {
        foreach (KeyValuePair<Quadrant.Location, Quadrant> quadrant in mQuadrantList)
        {
            if (quadrant.Value != null)
            {
                quadrant.Value.RefreshRoads();
            }
        }

    }

    /// <summary>
    /// Debug drawing only; both parts are gated by flags on DebugLineManager.sWorld and change no
    /// state.
    /// </summary>
    private void Update()
    {
        // Draw road lines
        if (DebugLineManager.sWorld.DrawRoads)
        {
            DebugDrawRoads();
            mRoadNavigationMap.DebugDrawRoadMap();
        }

        // Draw navigation map cells
        if (DebugLineManager.sWorld.IsPointInsideWalls)
        {
            // Each cell outline is inset by 0.1 so neighboring outlines stay apart; a cell is
            // drawn white when its center lies inside the wall.
            for (int x = 0; x < mWidth; x++)
            {
                for (int y = 0; y < mHeight; y++)
                {
                    float centerX = x + 0.5f;
                    float centerY = y + 0.5f;

                    Vector3 SW = World.GetInstance().GridToWorldPosition(new Vector2(x + 0.1f, y + 0.1f));
                    Vector3 NW = World.GetInstance().GridToWorldPosition(new Vector2(x + 0.1f, y + 0.9f));
                    Vector3 NE = World.GetInstance().GridToWorldPosition(new Vector2(x + 0.9f, y + 0.9f));
                    Vector3 SE = World.GetInstance().GridToWorldPosition(new Vector2(x + 0.9f, y + 0.1f));

                    Color c = Color.black;
                    if (World.GetInstance().PerimeterWall.IsPointInsideWall(new Vector2(centerX, centerY)))
                    {
                        c = Color.white;
                    }

                    Debug.DrawLine(SW, NW, c);
                    Debug.DrawLine(NW, NE, c);
                    Debug.DrawLine(NE, SE, c);
                    Debug.DrawLine(SE, SW, c);
                }
            }
        }
    }


    /// <summary>
    /// Clear destroys the ground tiles before anything is laid out; quadrants are built before the
    /// crossroads, and the skirt is switched on last.
    /// </summary>
    private void Regenerate()
    {
        // Clean up the existing terrain
        Clear();

        // Recreate the terrain
        LayoutQuadrants();
        LayoutCrossroads();
        LayoutExteriorTerrain();
    }

    /// <summary>
    /// Each quadrant gets its cell range inside the wall, an outside Bounds padded by
    /// WORLD_CELLS_OUTSIDE_WALL past the wall, and its own crossroad clone. East and north
    /// quadrants start two cells past the gate because the main roads occupy the gate cell and the
    /// one after it; west and south ones start one cell inside the wall start. With gate X 20 and
    /// wall start X 4, the north-west quadrant spans x 5 to 20 and the north-east one begins at x
    /// 22.
    /// </summary>
    private void LayoutQuadrants()
    {
        float wallX = mWorld.PerimeterWall.StartX;
        float wallY = mWorld.PerimeterWall.StartY;
        float wallHorzEnd = mWorld.PerimeterWall.Width + mWorld.PerimeterWall.StartX;
        float wallVertEnd = mWorld.PerimeterWall.Height + mWorld.PerimeterWall.StartY;

        // The template is switched on only so that its clones start active; it is switched off
        // again at the end of this method.
        Crossroad2x2.SetActive(true);

        // North East
        GameObject crossRoads = Instantiate(Crossroad2x2) as GameObject;
        crossRoads.transform.parent = gameObject.transform;

        Bounds outsideBoundsNE = new Bounds();
        // The Bounds is built from two-component vectors, so its z extent is zero.
        outsideBoundsNE.SetMinMax(new Vector3(mMainRoadX + 2, mMainRoadY + 2), new Vector3(wallHorzEnd + WORLD_CELLS_OUTSIDE_WALL, wallVertEnd + WORLD_CELLS_OUTSIDE_WALL));

        Quadrant quadrantNE = new Quadrant(new Vector2(mMainRoadX + 2, mMainRoadY + 2), new Vector2(wallHorzEnd, wallVertEnd), outsideBoundsNE, crossRoads, Quadrant.Location.NorthEast);

        mQuadrantList[Quadrant.Location.NorthEast] = quadrantNE;

        // South East
        crossRoads = Instantiate(Crossroad2x2) as GameObject;
        crossRoads.transform.parent = gameObject.transform;

        Bounds outsideBoundsSE = new Bounds();
        outsideBoundsSE.SetMinMax(new Vector3(mMainRoadX + 2, wallY - WORLD_CELLS_OUTSIDE_WALL), new Vector3(wallHorzEnd + WORLD_CELLS_OUTSIDE_WALL, mMainRoadY));

        Quadrant quadrantSE = new Quadrant(new Vector2(mMainRoadX + 2, wallY + 1), new Vector2(wallHorzEnd, mMainRoadY), outsideBoundsSE, crossRoads, Quadrant.Location.SouthEast);
        mQuadrantList[Quadrant.Location.SouthEast] = quadrantSE;

        // North West
        crossRoads = Instantiate(Crossroad2x2) as GameObject;
        crossRoads.transform.parent = gameObject.transform;

        Bounds outsideBoundsNW = new Bounds();
        outsideBoundsNW.SetMinMax(new Vector3(wallX - WORLD_CELLS_OUTSIDE_WALL, mMainRoadY + 2), new Vector3(mMainRoadX, wallVertEnd + WORLD_CELLS_OUTSIDE_WALL));

        Quadrant quadrantNW = new Quadrant(new Vector2(wallX + 1, mMainRoadY + 2), new Vector2(mMainRoadX, wallVertEnd), outsideBoundsNW, crossRoads, Quadrant.Location.NorthWest);
        mQuadrantList[Quadrant.Location.NorthWest] = quadrantNW;

        // South West
        crossRoads = Instantiate(Crossroad2x2) as GameObject;
        crossRoads.transform.parent = gameObject.transform;

        Bounds outsideBoundsSW = new Bounds();
        outsideBoundsSW.SetMinMax(new Vector3(wallX - WORLD_CELLS_OUTSIDE_WALL, wallY - WORLD_CELLS_OUTSIDE_WALL), new Vector3(mMainRoadX, mMainRoadY));

        Quadrant quadrantSW = new Quadrant(new Vector2(wallX + 1, wallY + 1), new Vector2(mMainRoadX, mMainRoadY), outsideBoundsSW, crossRoads, Quadrant.Location.SouthWest);
        mQuadrantList[Quadrant.Location.SouthWest] = quadrantSW;

        Crossroad2x2.SetActive(false);
    }

    /// <summary>
    /// The center crossroad is a size 4 block at (gate-1, gate-1), which keeps the 2-cell-wide main
    /// roads in its middle. Strip sprites are cloned every kTilesPerRoadSprite cells from
    /// WORLD_CELLS_OUTSIDE_WALL up to the size minus that margin; with a width of 64 they start at
    /// x = 8, 12, ..., 52. Each strip sprite is 4 cells across but marks only its middle two rows
    /// or columns, the gate cell and the one after it, in mRoads.
    /// </summary>
    private void LayoutCrossroads()
    {
        RoadEW.SetActive(true);
        RoadNS.SetActive(true);
        Crossroad.SetActive(true);
        Crossroad.GetComponent<Road>().Size = 4;
        Crossroad.GetComponent<Road>().Cell = new Vector2(mMainRoadX - 1, mMainRoadY - 1);

        for (int x = WORLD_CELLS_OUTSIDE_WALL; x < mWidth - WORLD_CELLS_OUTSIDE_WALL; x += kTilesPerRoadSprite)
        {
            Road road = Instantiate(RoadEW) as Road;

            road.transform.parent = gameObject.transform;
            road.Cell = new Vector2(x, mMainRoadY - 1);
            road.Size = 4;

            for (int spriteOffset = 0; spriteOffset < kTilesPerRoadSprite; ++spriteOffset)
            {
                for (int yMod = 1; yMod < 3; ++yMod)
                {
                    // Only the upper edge is checked; a last sprite that runs past the grid marks
                    // only the cells that exist.
                    if (x + spriteOffset < mWidth)
                    {
                        mRoads[x + spriteOffset, mMainRoadY - 1 + yMod] = road;
                    }
                }
            }
        }

        for (int y = WORLD_CELLS_OUTSIDE_WALL; y < mHeight - WORLD_CELLS_OUTSIDE_WALL; y += kTilesPerRoadSprite)
        {
            Road road = Instantiate(RoadNS) as Road;

            road.transform.parent = gameObject.transform;
            road.Cell = new Vector2(mMainRoadX - 1, y);
            road.Size = 4;

            for (int xMod = 1; xMod < 3; ++xMod)
            {
                for (int spriteOffset = 0; spriteOffset < kTilesPerRoadSprite; ++spriteOffset)
                {
                    if (y + spriteOffset < mHeight)
                    {
                        mRoads[mMainRoadX - 1 + xMod, y + spriteOffset] = road;
                    }
                }
            }
        }

        // Deactivate the templates
        RoadEW.SetActive(false);
        RoadNS.SetActive(false);
    }

    private void LayoutExteriorTerrain()
    {
        // Skirt is one-dimensional, so GetLength(0) is its element count.
        for (int i = 0; i < Skirt.GetLength(0); i++)
        {
            Skirt[i].SetActive(true);
        }
    }

    /// <summary>
    /// Maps a cell to its ground slot and silently ignores cells whose slot lies outside mTerrain.
    /// Any tile already in that slot is destroyed before the new tile is stored and moved to the
    /// cell's world position.
    /// </summary>
    private void PlaceTerrain(GameObject tile, int x, int y)
    {
        int col = x / kTilesPerGroundSprite;
        int row = y / kTilesPerGroundSprite;

        if (col < 0 || row < 0 || col >= mTerrain.GetLength(0) || row >= mTerrain.GetLength(1))
        {
            return;
        }

        Destroy(mTerrain[col, row]);
        mTerrain[col, row] = tile;
        mTerrain[col, row].transform.localPosition = mWorld.GridToWorldPosition(x, y);
    }

    /// <summary>
    /// Stepping by the slot size visits each ground slot exactly once; the destroyed references are
    /// left in the array.
    /// </summary>
    private void ClearTerrain()
    {
        for (int x = 0; x < mWidth; x += kTilesPerGroundSprite)
        {
            for (int y = 0; y < mHeight; y += kTilesPerGroundSprite)
            {
                Destroy(mTerrain[x / kTilesPerGroundSprite, y / kTilesPerGroundSprite]);
            }
        }
    }

    private void Clear()
    {
        ClearTerrain();
    }


    // Adds a road to the terrain and returns a reference to the road prefab object.
    public Road AddRoad(int cellX, int cellY, int size)
    {
        // With force false, a cell that already holds a road returns null rather than the existing
        // road.
        return AddRoad(cellX, cellY, size, false /* try to reuse existing road */);
    }

    /// <summary>
    /// Returns null when the origin cell is outside the wall or, unless force is set, already has a
    /// road. Only the origin cell is checked; the whole size-by-size block from (cellX, cellY) is
    /// then written, so size 2 at (10, 6) claims (10,6), (11,6), (10,7) and (11,7), replacing
    /// whatever road those cells held.
    /// </summary>
    public Road AddRoad(int cellX, int cellY, int size, bool force)
    {
        Road road = null;

        if (mWorld.PerimeterWall.IsPointInsideWall(new Vector2(cellX, cellY)) == false)
        {
            return road;
        }

        if (mRoads[cellX, cellY] == null || force)
        {
            // Reused roads are re-enabled and made searchable again; their parent was set when
            // they were first created.
            if (mRoadPool.Count > 0)
            {
                road = mRoadPool.Dequeue();
                road.gameObject.SetActive(true);
                road.Searchable = true;
                road.Show();
            }
            else
            {
                // The template is switched on only around Instantiate so that the clone starts
                // active while the template itself stays inactive.
                RoadTemplate.gameObject.SetActive(true);
                GameObject newRoadObject = Instantiate(RoadTemplate.gameObject) as GameObject;
                road = newRoadObject.GetComponent<Road>();
                RoadTemplate.gameObject.SetActive(false);
                road.transform.parent = gameObject.transform;
            }

            road.Cell = new Vector2(cellX, cellY);
            road.Size = size;

            for (int xOffset = 0; xOffset < size; ++xOffset)
            {
                for (int yOffset = 0; yOffset < size; ++yOffset)
                {
                    mRoads[cellX + xOffset, cellY + yOffset] = road;
                }
            }
        }
        
        return road;
    }

    /// <summary>
    /// Clears the same size-by-size block from road.Cell that AddRoad wrote, then deactivates the
    /// road and pools it. Each call enqueues the road, so a given road must be removed only once; a
    /// null road is ignored.
    /// </summary>
    public void RemoveRoad(Road road)
    {
        if (road != null)
        {
            // Remove it from the list of roads
            for (int xOffset = 0; xOffset < road.Size; ++xOffset)
            {
                for (int yOffset = 0; yOffset < road.Size; ++yOffset)
                {
                    mRoads[(int)road.Cell.x + xOffset, (int)road.Cell.y + yOffset] = null;
                }
            }
            road.gameObject.SetActive(false);
            mRoadPool.Enqueue(road);
        }
    }

    /// <summary>
    /// Passes the refresh on to every non-null quadrant; no road or building state is touched here.
    /// </summary>
    public void Refresh()
    {
        foreach (KeyValuePair<Quadrant.Location, Quadrant> quadrant in mQuadrantList)
        {
            if (quadrant.Value != null)
            {
                quadrant.Value.Refresh();
            }
        }
    }

    public void ClearIntersections()
    {
        foreach (KeyValuePair<Quadrant.Location, Quadrant> quadrant in mQuadrantList)
        {
            if (quadrant.Value != null)
            {
                quadrant.Value.ClearIntersection();
            }
        }
    }

    /// <summary>
    /// Quadrant roads go first, then every building in the world list, with no type filter, unlike
    /// the filtered list that RefreshRoads uses.
    /// </summary>
    public void ClearRoads()
    {
        foreach (KeyValuePair<Quadrant.Location, Quadrant> quadrant in mQuadrantList)
        {
            if (quadrant.Value != null)
            {
                quadrant.Value.ClearRoads();
            }
        }

        foreach(BuildingBase building in mWorld.BuildingList.Buildings)
        {
            building.ClearRoads();
        }
    }

    /// <summary>
    /// Marks the navigation map dirty, rebuilds quadrant roads, possibly places one intersection,
    /// runs the building road passes, updates neighbors and then sprites of all active roads,
    /// clears the quadrants' dirty flags and finally updates the lock overlays.
    /// </summary>
    private void RefreshRoads()
    {
        mRoadNavigationMap.SetDirty();

        RefreshSecondaryRoadsIfDirty();
        UpdateIntersections();

        // FilterBuildings receives EntityType.All plus a mask of Wall, Bunker, Gate and
        // Decoration; the result is copied into a new list so it can be sorted in place.
        List<BuildingBase> buildingList = new List<BuildingBase>(mWorld.BuildingList.FilterBuildings(EntityType.All, EntityType.Wall | EntityType.Bunker | EntityType.Gate | EntityType.Decoration));
        // Sort buildings so we handle gate/entrance placements that need roads first to prevent blockages.
        buildingList.Sort(new TerrainBuildingRoadComparor());

        // Have each building remove its roads before adding new ones. This allows
        // the transform to occur before new transactions are added. This allows
        // a move and an add (hide road) to execute without deadlock.
        foreach (BuildingBase building in buildingList)
        {
            building.PreRefreshRoads();
        }

        foreach (BuildingBase building in buildingList)
        {
            building.RefreshRoads();
        }

        foreach (BuildingBase building in buildingList)
        {
            building.PostRefreshRoads();
        }

        // GetComponentsInChildren skips inactive objects by default, so pooled roads are left out;
        // both loops work on this one snapshot, and every road's neighbors are updated before the
        // first UpdateSprite call.
        Road[] roads = mWorld.GetComponentsInChildren<Road>();

        foreach (Road road in roads)
        {
            road.UpdateNeighbors();
        }

        foreach (Road road in roads)
        {
            road.UpdateSprite();
        }

        // Clear the dirty state.  Finish the refresh
        foreach (KeyValuePair<Quadrant.Location, Quadrant> quadrant in mQuadrantList)
        {
            if (quadrant.Value != null)
            {
                quadrant.Value.IsDirty = false;
            }
        }

        RefreshLockRegions();
    }

    /// <summary>
    /// Only the south-west and north-west quadrants have dirt overlays; each overlay's active state
    /// is changed only when it differs from the quadrant's lock state.
    /// </summary>
    private void RefreshLockRegions()
    {
        if (mQuadrantList[Quadrant.Location.SouthWest].IsLocked)
        {
            // Make Visible - SW
            if (!LockRegions.DirtSouthWest.activeSelf)
            {
                LockRegions.DirtSouthWest.SetActive(true);
            }
        }
        else
        {
            // Make invisible - SW
            if (LockRegions.DirtSouthWest.activeSelf)
            {
                LockRegions.DirtSouthWest.SetActive(false);
            }
        }

        if (mQuadrantList[Quadrant.Location.NorthWest].IsLocked)
        {
            // Make Visible - NW
            if (!LockRegions.DirtNorthWest.activeSelf)
            {
                LockRegions.DirtNorthWest.SetActive(true);
            }
        }
        else
        {
            // Make invisible - NW
            if (LockRegions.DirtNorthWest.activeSelf)
            {
                LockRegions.DirtNorthWest.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Adds at most one intersection per call, and only in Build mode. The number already built,
    /// found by name, chooses the next quadrant in IntersectionUnlockOrder. For example, bunker
    /// level 5 allows 3 intersections; with 2 built, the next one goes into the north-west
    /// quadrant, unless that quadrant already has an IntersectionBuilding.
    /// </summary>
    public void UpdateIntersections()
    {
        // Only add intersections in the default game mode.
        if (CurrentGameMode.Instance.GameModeType != GameModeType.Build)
        {
            return;
        }

        List<BuildingBase> intersections = mWorld.BuildingList.FindBuildingsWithName("Intersection");
        
        if (intersections.Count < GetIntersectionsByLevel(mWorld.Bunker.EntityDefinition.Level) && intersections.Count < mQuadrantList.Count)
        {
            Quadrant quadrant = mQuadrantList[IntersectionUnlockOrder[intersections.Count]];
            if (quadrant.IntersectionBuilding == null)
            {
                // The default point is the quadrant center plus its sector offset; it is then
                // moved onto the quadrant's north-south road column and east-west road row.
                Vector2 placeCell = quadrant.CenterCell + QuadrantIntersectionDefaultOffsets[(int)quadrant.Sector];

                Vector2 properPlacementCell = new Vector2(
                    quadrant.FindNSRoadPos(placeCell.x),
                    quadrant.FindEWRoadPos(placeCell.y));
                // Looked up by object name on every placement, so an active object named
                // BuildingFactory with that component must exist.
                var buildingFactory = GameObject.Find("BuildingFactory").GetComponent<BuildingFactory>();
                BuildingBase intersection = buildingFactory.CreateCompletedBuilding(
                    "Intersection", 1, properPlacementCell, EntityGroup.Build);
                mWorld.BuildingList.AddBuilding(intersection);
                // The construct transaction takes the placement cell rounded to integers and is
                // queued on the world's server sync after the building has been added locally.
                Transaction t = TransactionFactory.CreateBuildingConstructTransaction(intersection.ID, intersection,
                    Mathf.RoundToInt(properPlacementCell.x), Mathf.RoundToInt(properPlacementCell.y));
                World.GetInstance().ServerSync.EnqueueTransaction(t);

            }
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for a location that is missing from the unlock tables.
    /// </summary>
    public int GetUnlockLevel(Quadrant.Location location)
    {
        return mQuadrantUnlockDictionary[location];
    }

    /// <summary>
    /// Asks every active road to draw itself, then outlines each occupied mRoads cell in red as the
    /// unit square from (x, y) to (x+1, y+1).
    /// </summary>
    private void DebugDrawRoads()
    {
        Road[] roads = World.GetInstance().GetComponentsInChildren<Road>();
        foreach (Road road in roads)
        {
            road.DebugDraw();
        }

        for (int x = 0; x < mWidth; ++x)
        {
            for (int y = 0; y < mHeight; ++y)
            {
                if (mRoads[x, y] != null)
                {
                    Vector2 SW = new Vector2(x, y);
                    Vector2 SE = SW;
                    Vector2 NE = SW + new Vector2(1, 0);
                    Vector2 NW = SW + Vector2.one;
                    Vector2 SW2 = SW + new Vector2(0, 1);


                    Debug.DrawLine(World.GetInstance().GridToWorldPosition(SE), World.GetInstance().GridToWorldPosition(NE), Color.red);
                    Debug.DrawLine(World.GetInstance().GridToWorldPosition(NE), World.GetInstance().GridToWorldPosition(NW), Color.red);
                    Debug.DrawLine(World.GetInstance().GridToWorldPosition(NW), World.GetInstance().GridToWorldPosition(SW2), Color.red);
                    Debug.DrawLine(World.GetInstance().GridToWorldPosition(SW2), World.GetInstance().GridToWorldPosition(SE), Color.red);
                }
            }
        }
    }

    // Get the nearest road title, return (0, 0) if not found.
    // cell: the reference cell position
    // excludeRoads: skip this list of roads, if any
    // minSize: minimum size of the road patch to return.
    public Vector2 GetNearestRoad(Vector2 cell, int minSize, List<Road> excludeRoads = null)
    {
        Vector2 result = new Vector2();

        // Works in two phases. First it searches rings of growing perimeter until one ring
        // contains a searchable road of at least minSize that is not excluded; that ring and the
        // next two rings become the candidates. Among them it keeps the smallest non-zero
        // Manhattan distance on a cell with no building, or one marked RoadPlaceable, and breaks
        // ties by the smaller distance to the main road lines. If the search finds nothing, or
        // every candidate is blocked by a building, it returns (0, 0).
        PerimeterWall wall = mWorld.PerimeterWall;
        List<Vector2> cellsToCheck = null;

        // Find the surrounding cells that might contain a road
        for (int perimeter = 1; perimeter < wall.Width; ++perimeter)
        {
            List<Vector2> cellsInPerimiter = GridUtils.GetEncompassingCells(cell, perimeter);
            foreach (Vector2 cellPerimeter in cellsInPerimiter)
            {
                if (wall.IsPointInsideWall(cellPerimeter))
                {
                    // Cells inside the wall are assumed to lie within mRoads bounds, so the cast
                    // coordinates are used directly as indices.
                    Road road = mRoads[(int)cellPerimeter.x, (int)cellPerimeter.y];
                    if ((excludeRoads != null) && excludeRoads.Contains(road))
                    {
                        continue;
                    }

                    if ((road != null) && (road.Searchable) && (road.Size >= minSize))
                    {
                        cellsToCheck = cellsInPerimiter;
                        // cellsToCheck is the same list object the ring call returned, so the two
                        // wider rings are appended to it.
                        cellsToCheck.AddRange(GridUtils.GetEncompassingCells(cell, perimeter + 1));
                        cellsToCheck.AddRange(GridUtils.GetEncompassingCells(cell, perimeter + 2));
                        break;
                    }
                }
            }

            // Stop searching if we've found a road
            if (cellsToCheck != null)
            {
                break;
            }
        }

        result = new Vector2();

        if (cellsToCheck == null)
        {
            return result;
        }

        // Because both distances start at 100, a road that is 100 or more steps away is never
        // picked.
        float closestDistance = 100;
        float closestToIntersection = 100;
        foreach (Vector2 vec in cellsToCheck)
        {
            int x = (int)vec.x;
            int y = (int)vec.y;

            if (wall.IsPointInsideWall(vec))
            {
                Road road = mRoads[x, y];
                if ((excludeRoads != null) && excludeRoads.Contains(road))
                {
                    continue;
                }

                if (road != null && (road.Searchable) && (road.Size >= minSize))
                {
                    int distanceX = (int)Mathf.Abs(cell.x - x);
                    int distanceY = (int)Mathf.Abs(cell.y - y);

                    int distance = distanceX + distanceY;

                    int distanceFromIntersection = Mathf.Abs(x - MainRoadX) + Mathf.Abs(y - MainRoadY);

                    EntityType cellValue = mWorld.BuildingList.NavigationGrid.EntityTypeGrid.GridValue(x, y);

                    if (distance <= closestDistance && distance > 0)
                    {
                        if (((cellValue & EntityType.Building) == EntityType.None)
                            || ((cellValue & (EntityType.RoadPlaceable)) == EntityType.RoadPlaceable))
                        {
                            // Tie example: two roads 3 steps away, one 5 and one 2 from the main
                            // road lines; the second wins, and among equal ties the first one seen
                            // is kept.
                            if (distance == closestDistance)
                            {
                                if (distanceFromIntersection < closestToIntersection)
                                {
                                    closestToIntersection = distanceFromIntersection;
                                    result.x = x;
                                    result.y = y;
                                }
                            }
                            else
                            {
                                closestDistance = distance;
                                closestToIntersection = distanceFromIntersection;
                                result.x = x;
                                result.y = y;
                            }
                        }
                    }
                }
            }
        }

        return result;
    }
    
    /// <summary>
    /// If the cell itself holds a searchable road of the required rank, that cell is returned.
    /// Otherwise the rings grow outward, and the first ring with any match gives the match with the
    /// smallest squared straight-line distance. Unlike GetNearestRoad, it returns the input cell,
    /// not (0, 0), when nothing is found.
    /// </summary>
    public Vector2 GetNearbyRoad(Vector2 cell, RoadType minRoadType)
    {
        PerimeterWall wall = mWorld.PerimeterWall;
        if (wall.IsPointInsideWall(cell))
        {
            Road road = mRoads[(int)cell.x, (int)cell.y];
            if (road != null && (road.Searchable))
            {
                if (minRoadType == RoadType.Tertiary ||
                    (minRoadType == RoadType.Secondary && (IsPrimaryRoad(cell) || IsSecondaryRoad(cell))) ||
                    (minRoadType == RoadType.Primary && IsPrimaryRoad(cell)))
                {
                    return cell;
                }
            }
        }

        float closestDistanceSq = float.MaxValue;
        Vector2 result = cell;
        bool foundTarget = false;

        // Find the surrounding cells that might contain a road
        for (int perimeter = 1; perimeter < wall.Width; ++perimeter)
        {
            List<Vector2> cellsInPerimiter = GridUtils.GetEncompassingCells(cell, perimeter);
            foreach (Vector2 cellPerimeter in cellsInPerimiter)
            {
                if (wall.IsPointInsideWall(cellPerimeter))
                {
                    Road road = mRoads[(int)cellPerimeter.x, (int)cellPerimeter.y];

                    if (road != null && (road.Searchable))
                    {
                        if (minRoadType == RoadType.Tertiary ||
                            (minRoadType == RoadType.Secondary && (IsPrimaryRoad(cellPerimeter) || IsSecondaryRoad(cellPerimeter))) ||
                            (minRoadType == RoadType.Primary && IsPrimaryRoad(cellPerimeter)))
                        {
                            float distanceSq = (cellPerimeter - cell).sqrMagnitude;
                            if (distanceSq < closestDistanceSq)
                            {
                                result = cellPerimeter;
                                closestDistanceSq = distanceSq;
                            }

                            foundTarget = true;
                        }
                    }
                }
            }

            // Stop searching if we've found a road
            if (foundTarget)
            {
                return result;
            }
        }

        // default
        return cell;
    }


    // Returns the nearest road intersecting to a direction if exists. The origin is not excluded, 
    // if cell is a road itself. 
    //
    // direction.x < 0 if the search direction is left
    // direction.x > 0 if the search direction is right
    // direction.y < 0 if the search direction is down
    // direction.y > 0 if the search direction is up
    // However, the expectation is that user will only use Vector2.left, right, up, or down.
    public Vector2 GetNearestRoad(Vector2 cell, Vector2 direction)
    {
        // Scans the half-grid beyond the cell in the given direction, or a quarter-grid if both
        // components are set, or the whole grid if direction is zero. The distance > 0 check skips
        // the cell itself. There is no wall, size or exclusion filter; buildings block a cell
        // unless it is RoadPlaceable, ties go to the cell nearer the main road lines, and (0, 0)
        // means no road was found.
        int closestDistance = 1000;
        int closestToIntersection = 1000;
        Vector2 result = new Vector2(0, 0);

        // A large rectangle should be enough to find the target, if exists.
        int left = 0;
        int down = 0;
        int right = mWidth;
        int up = mHeight;

        // Reduce the boundary.       
        if (direction.y > 0.01f) // Up             
        {
            // only search one side
            down = (int)cell.y + 1;
        }
        else if (direction.y < -0.01f) // Down            
        {
            up = (int)cell.y;
        }
        if (direction.x > 0.01f) // Right
        {
            // only search one side
            left = (int)cell.x + 1;
        }
        else if (direction.x < -0.01f) // Left
        {
            right = (int)cell.x;
        }

        for (int nx = left; nx < right; nx++)
        {
            for (int ny = down; ny < up; ny++)
            {
                Road road = mRoads[nx, ny];
                if (road != null && (road.Searchable))
                {
                    int distanceX = (int)Mathf.Abs(cell.x - nx);
                    int distanceY = (int)Mathf.Abs(cell.y - ny);
                    int distance = distanceX + distanceY;

                    if (distance <= closestDistance && distance > 0)
                    {
                        EntityType cellValue = mWorld.BuildingList.NavigationGrid.EntityTypeGrid.GridValue(nx, ny);
                        if (((cellValue & EntityType.Building) == EntityType.None)
                            || ((cellValue & (EntityType.RoadPlaceable)) == EntityType.RoadPlaceable))
                        {
                            int distanceFromIntersection = Mathf.Abs(nx - MainRoadX) + Mathf.Abs(ny - MainRoadY);

                            if (distance == closestDistance)
                            {
                                if (distanceFromIntersection < closestToIntersection)
                                {
                                    closestToIntersection = distanceFromIntersection;
                                    result.x = nx;
                                    result.y = ny;
                                }
                            }
                            else
                            {
                                closestDistance = distance;
                                closestToIntersection = distanceFromIntersection;
                                result.x = nx;
                                result.y = ny;
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// True for any cell in the two gate columns or the two gate rows across the whole grid,
    /// including cells outside the wall; with gate X 20, x = 21 matches and x = 22 does not.
    /// </summary>
    public bool IsPrimaryRoad(Vector2 cell)
    {
        // Intersection is always primary
        if ((cell.x >= mMainRoadX) && (cell.x < (mMainRoadX + MainRoadWidth)) ||
            (cell.y >= mMainRoadY) && (cell.y < (mMainRoadY + MainRoadHeight)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the quadrant's current road column and row, each treated as MainRoadWidth cells wide. A
    /// cell in no quadrant is tested against the fallback quadrant from GetQuadrant, which is null
    /// when the list is empty.
    /// </summary>
    public bool IsSecondaryRoad(Vector2 cell)
    {
        Quadrant quadrant = GetQuadrant(cell, false);

        int ewRoad = quadrant.CurrentEWRoadPos;
        int nsRoad = quadrant.CurrentNSRoadPos;

        // Intersection is always secondary
        if ((cell.x >= nsRoad) && (cell.x < (nsRoad + MainRoadWidth)) ||
            (cell.y >= ewRoad) && (cell.y < (ewRoad + MainRoadHeight)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first quadrant whose area contains the cell; if none does, it returns whichever
    /// entry the dictionary enumerates last, and null only when the list is empty.
    /// </summary>
    public Quadrant GetQuadrant(Vector2 cell, bool includeOutskirts = false)
    {
        Quadrant result = null;

        foreach (KeyValuePair<Quadrant.Location, Quadrant> quadrant in mQuadrantList)
        {
            if (quadrant.Value.ContainsCell(cell, includeOutskirts))
            {
                return quadrant.Value;
            }
            result = quadrant.Value;
        }

        return result;
    }

    public Quadrant GetQuadrant(Quadrant.Location quadrantLocation)
    {
        return mQuadrantList[quadrantLocation];
    }

    /// <summary>
    /// Only the north-west and south-west locations have lock UI; any other location returns null.
    /// </summary>
    public GameObject GetLockUiGameObject(Quadrant.Location location)
    {
        if (location == Quadrant.Location.NorthWest)
        {
            return LockRegions.LockUiNorthWest;
        }
        else if (location == Quadrant.Location.SouthWest)
        {
            return LockRegions.LockUiSouthWest;
        }
        return null;
    }

    /// <summary>
    /// Returns i + 1 for the bracket that holds the level. Any level with no bracket returns 4: for
    /// example, level 8 or more gives 4, and so does level 0, because it lies below the first
    /// entry.
    /// </summary>
    public int GetIntersectionsByLevel(int level)
    {
        for (int i = 0; i < IntersectionUnlockLevel.Length - 1; ++i)
        {
            if (level >= IntersectionUnlockLevel[i] && level < IntersectionUnlockLevel[i + 1])
            {
                return i + 1;
            }
        }

        return 4;
    }


    // Internal member properties //
    public Road[,] Roads
    {
        // Returns the live array, so writes made by callers change the terrain's road map
        // directly.
        get { return mRoads; }
    }

    public int MainRoadX
    {
        get { return mMainRoadX; }
    }

    public int MainRoadWidth
    {
        get { return 2; }
    }

    public int MainRoadY
    {
        get { return mMainRoadY; }
    }

    public int MainRoadHeight
    {
        get { return 2; }
    }

    public RoadNavigationMap RoadNavigationMap
    {
        get { return mRoadNavigationMap; }
    }

    public List<Quadrant> Quadrants
    {
        // Builds a new list on every call, in dictionary enumeration order.
        get { return new List<Quadrant>(mQuadrantList.Values); }
    }


    // Sort by gate proximity     
    private class TerrainBuildingRoadComparor : System.Collections.Generic.IComparer<BuildingBase>
    {
        /// <summary>
        /// Buildings that need roads sort before those that do not, and two that do not compare
        /// equal. Among the rest, the key is the smaller of the entrance's x offset from the gate
        /// column and its y offset from the gate row; with the main roads at (20, 10), an entrance
        /// at (25, 40) scores min(5, 30) = 5.
        /// </summary>
        public int Compare(BuildingBase first, BuildingBase second)
        {
            if (!first.NeedsRoads)
            {
                return second.NeedsRoads ? 1 : 0;
            }
            if (!second.NeedsRoads)
            {
                return -1;
            }

            float firstDistance = Mathf.Min(Mathf.Abs(first.EntityState.EntranceCell.x - World.GetInstance().Terrain.MainRoadX),
                Mathf.Abs(first.EntityState.EntranceCell.y - World.GetInstance().Terrain.MainRoadY));
            float secondDistance = Mathf.Min(Mathf.Abs(second.EntityState.EntranceCell.x - World.GetInstance().Terrain.MainRoadX),
                Mathf.Abs(second.EntityState.EntranceCell.y - World.GetInstance().Terrain.MainRoadY));

            // Equal distances return 0. The order of tied buildings is not fixed.
            return firstDistance.CompareTo(secondDistance);
        }
    }

}
