/*
 * Builds and tracks the square wall around the play area: four gates, straight wall pieces and
 * four corner towers. Deserialize loads a level for each wall section, or sets every level to 1
 * when none were saved. It then runs CreateGates and then CreatePerimeterWall, which make each
 * piece through the BuildingFactory found in Start, add it to the world's BuildingList and record
 * it in mGates or mWalls. The query methods read those collections to find gates, breached sides
 * and holes, and the containment and clamping methods work from the wall's bounds. The
 * section-to-level map is shared by creation, UpgradeSection, Serialize and GetLevelForSection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

using TorviVia;

public class PerimeterWall : MonoBehaviour
{
    // All of the perimeter is inclusive
    private const int mStartX = 8;
    private const int mStartY = 8;
    private const int mGateX = 37;
    private const int mGateY = 37;
    private const int mGateLength = 2;
    /// <summary>
    /// EndX and EndY add the size to the start, so with start 8 and size 68 the far edge is 76.
    /// IsPointInsideWall and ClampPointOutsideWall use these constants, while ClampPointInsideWall
    /// repeats the same 8 and 68 as literals.
    /// </summary>
    private const int mWidth = 68;
    private const int mHeight = 68;

    private BuildingFactory mFactory;
    private List<Wall> mWalls;
    /// <summary>
    /// Holds at most one gate per direction, because Dictionary.Add throws on a repeated key.
    /// GetGate, CloseAllGates and IsAnyGateOpeningOrPassible index it directly, so CreateGates must
    /// have filled all four directions before they are called.
    /// </summary>
    private Dictionary<Direction, Gate> mGates = new Dictionary<Direction, Gate>();
    /// <summary>
    /// Maps each wall section to its level. That level is passed to the factory when a piece is
    /// created, raised by UpgradeSection and written out by Serialize.
    /// </summary>
    private Dictionary<WallSection, int> mWallDictionary = new Dictionary<WallSection, int>();

    private List<SpriteRenderer> mSelectionTiles;
    public SpriteRenderer SelectionTile;
    private const int NUM_SELECTION_TILES = 36;

    /// <summary>
    /// Fills the pool of selection tiles before any selection can happen. Each tile starts hidden,
    /// is tinted green and is parented to this object, so SelectSection only has to move and show
    /// tiles.
    /// </summary>
    public void Awake()
    {
        mWalls = new List<Wall>();
        mSelectionTiles = new List<SpriteRenderer>();
        for (int i = 0; i < NUM_SELECTION_TILES; ++i)
        {
            SpriteRenderer newSelectionTile = Instantiate(this.SelectionTile) as SpriteRenderer;
            mSelectionTiles.Add(newSelectionTile);
            newSelectionTile.gameObject.SetActive(false);
            newSelectionTile.color = Color.green;
            newSelectionTile.transform.parent = this.transform;
        }
    }

    /// <summary>
    /// Coroutine that fills mGates. If gate buildings already exist in the BuildingList, it binds
    /// them by name and creates nothing; otherwise it creates the four gates one frame apart.
    /// </summary>
    public IEnumerator CreateGates(EntityGroup group)
    {
        // Clearing first lets the coroutine run again without Dictionary.Add throwing on a
        // direction that is already present.
        mGates.Clear();

        // first check to see if the gates are already built
        BuildingList buildings = World.GetInstance().BuildingList;
        IdManager idManager = World.GetInstance().IdManager;

        List<BuildingBase> gateList = buildings.FilterBuildings(EntityType.Gate);
        if (gateList.Count > 0)
        {
            foreach (BuildingBase gate in gateList)
            {
                // Only the four exact definition names are matched, and any other gate building is
                // ignored. Two existing gates with the same name would make Add throw.
                switch (gate.EntityDefinition.Name)
                {
                    case "Gate South":
                        mGates.Add(Direction.South, (Gate)gate);
                        break;
                    case "Gate North":
                        mGates.Add(Direction.North, (Gate)gate);
                        break;
                    case "Gate East":
                        mGates.Add(Direction.East, (Gate)gate);
                        break;
                    case "Gate West":
                        mGates.Add(Direction.West, (Gate)gate);
                        break;
                }
            }
            // Yielding once before breaking makes reuse take one frame, just like the creation
            // path.
            yield return null;
            yield break;
        }

        // Each gate is made already completed at level 1 with a new volatile id, given its first
        // sprite asset and activated. It is then added to the world's building list before it is
        // stored under its direction.
        BuildingBase building = mFactory.CreateCompletedBuilding("Gate South", 1, new Vector2(35, 9), group, idManager.AssignVolatileId());
        building.SpriteState.SetAsset(building.EntityDefinition.SpritePrefix, 1, false);
        building.EntityState.Active = true;
        buildings.AddBuilding(building);
        mGates.Add(Direction.South, (Gate)building);

        // Each end-of-frame wait spreads the four creations over separate frames.
        yield return new WaitForEndOfFrame();

        building = mFactory.CreateCompletedBuilding("Gate North", 1, new Vector2(36, 73), group, idManager.AssignVolatileId());
        building.SpriteState.SetAsset(building.EntityDefinition.SpritePrefix, 1, false);
        building.EntityState.Active = true;
        buildings.AddBuilding(building);
        mGates.Add(Direction.North, (Gate)building);

        yield return new WaitForEndOfFrame();

        building = mFactory.CreateCompletedBuilding("Gate West", 1, new Vector2(9, 36), group, idManager.AssignVolatileId());
        building.SpriteState.SetAsset(building.EntityDefinition.SpritePrefix, 1, false);
        building.EntityState.Active = true;
        buildings.AddBuilding(building);
        mGates.Add(Direction.West, (Gate)building);

        yield return new WaitForEndOfFrame();

        building = mFactory.CreateCompletedBuilding("Gate East", 1, new Vector2(73, 35), group, idManager.AssignVolatileId());
        building.SpriteState.SetAsset(building.EntityDefinition.SpritePrefix, 1, false);
        building.EntityState.Active = true;
        buildings.AddBuilding(building);
        mGates.Add(Direction.East, (Gate)building);

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Sets every section to level 1, in the enum's declared order. Dictionary.Add throws if a
    /// section is already present, so the map must be empty first, as it is after Deserialize
    /// replaces it.
    /// </summary>
    public void InitializeWallData()
    {
        foreach(WallSection wallSection in Enum.GetValues(typeof(WallSection)))
        {
            mWallDictionary.Add(wallSection, 1);
        }
    }

    /// <summary>
    /// Coroutine that creates the straight pieces and then the four corners. Every mWallDictionary
    /// lookup throws if a section is missing, so the level map must be filled first.
    /// </summary>
    public IEnumerator CreatePerimeterWall(EntityGroup group)
    {
        BuildingList buildings = World.GetInstance().BuildingList;
        IdManager idManager = World.GetInstance().IdManager;

        int gatePosX = 29;
        int gatePosY = 29;

        // The loop visits x = 3, 5, …, 63 and skips 29, which leaves 30 pieces per side. They are
        // placed at x = 8 + x, from 11 to 71. For example, x = 31 is past 29, so it produces an
        // East-half piece at x 39.
        for (int x = 3; x < 65; x += 2)
        {
            WallSection northsection = WallSection.NorthWall_West;
            WallSection southsection = WallSection.SouthWall_West;
            // The skipped x splits each side into two sections. Pieces before it belong to the
            // West half and pieces after it to the East half, and each half can be upgraded on its
            // own.
            if (x > gatePosX)
            {
                northsection = WallSection.NorthWall_East;
                southsection = WallSection.SouthWall_East;
            }

            if (x != gatePosX)
            {
                // The north piece sits at y 75 and the south piece at y 8, both using the level of
                // their own section.
                BuildingBase building = mFactory.CreateCompletedBuilding("WallX", mWallDictionary[northsection], new Vector2(8 + x, 75), group, idManager.AssignVolatileId());
                building.EntityState.Active = true;
                buildings.AddBuilding(building);
                Wall northWall = (Wall)building;
                northWall.WallSection = northsection;
                northWall.Direction = Direction.North;
                mWalls.Add(northWall);

                building = mFactory.CreateCompletedBuilding("WallX", mWallDictionary[southsection], new Vector2(8 + x, 8), group, idManager.AssignVolatileId());
                building.EntityState.Active = true;
                buildings.AddBuilding(building);
                Wall southwall = (Wall)building;
                southwall.WallSection = southsection;
                southwall.Direction = Direction.South;
                mWalls.Add(southwall);
            }
        }

        yield return new WaitForEndOfFrame();

        // Same stepping as the horizontal loop: y = 29 is skipped, so 30 pieces go on each side.
        // West pieces sit at x 8 and east pieces at x 75, and y > 29 selects the North halves.
        for (int y = 3; y < 65; y += 2)
        {
            WallSection eastsection = WallSection.EastWall_South;
            WallSection westsection = WallSection.WestWall_South;
            if (y > gatePosY)
            {
                eastsection = WallSection.EastWall_North;
                westsection = WallSection.WestWall_North;
            }

            if (y != gatePosY)
            {
                BuildingBase building = mFactory.CreateCompletedBuilding("WallY", mWallDictionary[westsection], new Vector2(8, 8 + y), group, idManager.AssignVolatileId());
                building.EntityState.Active = true;
                buildings.AddBuilding(building);
                Wall west = (Wall)building;
                west.WallSection = westsection;
                west.Direction = Direction.West;
                mWalls.Add(west);

                building = mFactory.CreateCompletedBuilding("WallY", mWallDictionary[eastsection], new Vector2(75, 8 + y), group, idManager.AssignVolatileId());
                building.EntityState.Active = true;
                buildings.AddBuilding(building);
                Wall east = (Wall)building;
                east.WallSection = eastsection;
                east.Direction = Direction.East;
                mWalls.Add(east);
            }
        }

        yield return new WaitForEndOfFrame();

        // The corners are made one frame apart with floating icons enabled. Their section is set,
        // but their Direction is not, so the direction-based breach checks match them only by
        // whatever Direction they already have.
        BuildingBase corner;
        corner = mFactory.CreateCompletedBuilding("WallSWCorner", mWallDictionary[WallSection.Corner_SouthWest], new Vector2(8, 8), group, idManager.AssignVolatileId());
        corner.EntityState.Active = true;
        buildings.AddBuilding(corner);
        Wall tower = (Wall)corner;
        tower.FloatingIconsEnabled = true;
        tower.WallSection = WallSection.Corner_SouthWest;
        mWalls.Add(tower);

        yield return new WaitForEndOfFrame();

        corner = mFactory.CreateCompletedBuilding("WallSECorner", mWallDictionary[WallSection.Corner_SouthEast], new Vector2(73, 8), group, idManager.AssignVolatileId());
        corner.EntityState.Active = true;
        buildings.AddBuilding(corner);
        tower = (Wall)corner;
        tower.FloatingIconsEnabled = true;
        tower.WallSection = WallSection.Corner_SouthEast;
        mWalls.Add(tower);

        yield return new WaitForEndOfFrame();

        corner = mFactory.CreateCompletedBuilding("WallNWCorner", mWallDictionary[WallSection.Corner_NorthWest], new Vector2(8, 73), group, idManager.AssignVolatileId());
        corner.EntityState.Active = true;
        buildings.AddBuilding(corner);
        tower = (Wall)corner;
        tower.FloatingIconsEnabled = true;
        tower.WallSection = WallSection.Corner_NorthWest;
        mWalls.Add(tower);

        yield return new WaitForEndOfFrame();

        corner = mFactory.CreateCompletedBuilding("WallNECorner", mWallDictionary[WallSection.Corner_NorthEast], new Vector2(73, 73), group, idManager.AssignVolatileId());
        corner.EntityState.Active = true;
        buildings.AddBuilding(corner);
        tower = (Wall)corner;
        tower.FloatingIconsEnabled = true;
        tower.WallSection = WallSection.Corner_NorthEast;
        mWalls.Add(tower);

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Returns the passable gate whose EntranceCell is nearest to the cell, or null when no gate is
    /// passable or none exist. It compares squared lengths, which gives the same ordering as true
    /// distances without a square root. On a tie the first gate met in dictionary enumeration is
    /// kept, because the test is strictly less.
    /// </summary>
    public Gate FindClosestPassibleGate(Vector2 cell)
    {
        Gate result = null;
        float length = Single.MaxValue;

        foreach (KeyValuePair<Direction, Gate> pair in mGates)
        {
            float length2 = (cell - pair.Value.EntityState.EntranceCell).sqrMagnitude;
            if (pair.Value.Passible && length2 < length)
            {
                result = pair.Value;
                length = length2;
            }
        }

        return result;
    }

    /// <summary>
    /// Same nearest search as FindClosestPassibleGate, but without the passability test. It
    /// therefore returns null only when mGates is empty.
    /// </summary>
    public Gate FindClosestGate(Vector2 cell)
    {
        Gate result = null;
        float length = Single.MaxValue;

        foreach (KeyValuePair<Direction, Gate> pair in mGates)
        {
            float length2 = (cell - pair.Value.EntityState.EntranceCell).sqrMagnitude;
            if (length2 < length)
            {
                result = pair.Value;
                length = length2;
            }
        }

        return result;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException when no gate was stored for the
    /// direction.
    /// </summary>
    public Gate GetGate(Direction direction)
    {
        return mGates[direction];
    }

    public void CloseAllGates()
    {
        GetGate(Direction.North).CloseGate();
        GetGate(Direction.South).CloseGate();
        GetGate(Direction.East).CloseGate();
        GetGate(Direction.West).CloseGate();
    }

    public Boolean IsAnyGateOpeningOrPassible()
    {
        return GetGate(Direction.North).OpeningOrPassible || GetGate(Direction.South).OpeningOrPassible || GetGate(Direction.East).OpeningOrPassible || GetGate(Direction.West).OpeningOrPassible;
    }

    /// <summary>
    /// True as soon as any wall piece on the given side is in the destroyed state. The scan is
    /// linear over every piece in mWalls.
    /// </summary>
    public bool IsPerimeterWallComprimised(Direction direction)
    {
        foreach (Wall wall in mWalls)
        {  
            if(wall.BuildingState == BuildingState.State_Destroyed && wall.Direction == direction)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the centre cell of the first destroyed piece on that side. It returns Vector2.zero
    /// when there is none, which looks the same as a real cell at the origin, so
    /// IsPerimeterWallComprimised with the same direction tells the two cases apart.
    /// </summary>
    public Vector2 FindHoleInWall(Direction direction)
    {
        foreach (Wall wall in mWalls)
        {
            if (wall.BuildingState == BuildingState.State_Destroyed && wall.Direction == direction)
            {
                return wall.EntityState.CenterCell;
            }
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Serialize stores these names as keys and Deserialize parses them back with Enum.Parse.
    /// Renaming a member therefore makes saved data under the old name fail to load.
    /// </summary>
    public enum WallSection
    {
        NorthWall_West, NorthWall_East,
        EastWall_North, EastWall_South,
        SouthWall_East, SouthWall_West,
        WestWall_South, WestWall_North,
        Corner_NorthEast, Corner_SouthEast, Corner_SouthWest, Corner_NorthWest
    }

    /// <summary>
    /// A read-only view over mWalls. It reflects later changes to the list but cannot change it.
    /// </summary>
    public ReadOnlyCollection<Wall> Walls { get { return mWalls.AsReadOnly(); } }
    public int EndX { get { return mStartX + mWidth; } }
    public int EndY { get { return mStartY + mHeight; } }
    public int StartX {
        get { return mStartX; }
    }
    public int StartY {
        get { return mStartY; }
    }
    public int Width {
        get { return mWidth; }
    }
    public int Height {
        get { return mHeight; }
    }
    public int GateX {
        get { return mGateX; }
    }
    public int GateY {
        get { return mGateY; }
    }

    /// <summary>
    /// mFactory is looked up only here, so CreateGates and CreatePerimeterWall must run after
    /// Start.
    /// </summary>
    private void Start()
    {
        mFactory = GameObject.Find("BuildingFactory").GetComponent<BuildingFactory>();
    }

    /// <summary>
    /// Tests against the open area inside the wall's one-cell border. x must lie in [9, 75), and y
    /// uses the same range. In the gate row y 37–39, the x range narrows to [10, 74), and in the
    /// gate column x 37–39, the y range narrows the same way. For example, (9, 38) lies in the gate
    /// row and is outside, while (9, 20) is inside.
    /// </summary>
    public bool IsPointInsideWall(Vector2 cell)
    {
        int horzStart = mStartX + 1;
        int horzLength = mWidth - 2;
        int vertStart = mStartY + 1;
        int vertLength = mHeight - 2;

        if (cell.y >= mGateY && cell.y <= mGateY + 2)
        {
            horzStart++;
            horzLength -= 2;
        }

        if (cell.x >= mGateX && cell.x <= mGateX + 2)
        {
            vertStart++;
            vertLength -= 2;
        }

        return cell.x >= horzStart && cell.x < horzStart + horzLength && cell.y >= vertStart && cell.y < vertStart + vertLength;
    }

    public bool IsPointOutsideWall(Vector2 cell)
    {
        return !IsPointInsideWall(cell);
    }

    /// <summary>
    /// Clamps each axis separately into [9.1, 74.9]. For example, (2, 80) becomes (9.1, 74.9).
    /// </summary>
    public Vector2 ClampPointInsideWall(Vector2 position)
    {
        Vector2 result = new Vector2();

        float offset = 1.1f;
        result.x = Mathf.Clamp(position.x, 8.0f + offset, (8.0f + 68) - offset);
        result.y = Mathf.Clamp(position.y, 8.0f + offset, (8.0f + 68) - offset);

        return result;
    }

    /// <summary>
    /// A point that is strictly within (8, EndX) and (8, EndY) is pushed past the nearest side on
    /// one axis only. Any other point is returned unchanged.
    /// </summary>
    public Vector2 ClampPointOutsideWall(Vector2 position)
    {
        Vector2 result = new Vector2(position.x, position.y);
        float offset = 0.1f;
        if (position.x > 8 && position.y > 8 && position.x < this.EndX && position.y < this.EndY)
        {
            float xMid = 42;
            float yMid = 42;
            // It picks the axis farther from the midpoint 42, and a tie picks y. For (20, 40),
            // |42−20| = 22 beats 2, and x < 42, so x becomes 7.9. For (60, 45), x becomes 76.1.
            if (Mathf.Abs(xMid - position.x) > Mathf.Abs(yMid - position.y))
            {
                if (position.x < xMid)
                {
                    result.x = Mathf.Clamp(position.x, offset, 8 - offset);

                }
                else
                {
                    // Here x is always below 76.1 and min exceeds max, so Unity's Clamp returns
                    // the minimum 76.1.
                    result.x = Mathf.Clamp(position.x, (8 + 68) + offset, position.x);
                }
            }
            else
            {
                if (position.y < yMid)
                {
                    result.y = Mathf.Clamp(position.y, offset, 8 - offset);
                }
                else
                {
                    result.y = Mathf.Clamp(position.y, (8 + 68) + offset, position.y);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Hides, deactivates and destroys every wall and gate object, then empties all three maps.
    /// Until Deserialize runs, GetLevelForSection returns 1 and Serialize returns an empty
    /// dictionary.
    /// </summary>
    public void Clear()
    {
        foreach (Wall wall in mWalls)
        {
            if (wall != null)
            {
                wall.gameObject.SetActive(false);
                wall.EntityState.Active = false;
                UnityEngine.Object.Destroy(wall.gameObject);
            }
        }
        foreach (KeyValuePair<Direction, Gate> pair in mGates)
        {
            if (pair.Value != null)
            {
                pair.Value.gameObject.SetActive(false);
                pair.Value.EntityState.Active = false;
                UnityEngine.Object.Destroy(pair.Value.gameObject);
            }
        }
        mWallDictionary.Clear();
        mWalls.Clear();
        mGates.Clear();
    }

    /// <summary>
    /// Writes one entry per section as the enum name mapped to its int level. Deserialize reads
    /// this shape back.
    /// </summary>
    public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> perimWallData = new Dictionary<string, object>();
        foreach (KeyValuePair<WallSection, int> pair in mWallDictionary)
        {
            perimWallData.Add(Enum.GetName(typeof(WallSection), pair.Key), pair.Value);
        }
        return perimWallData;
    }

    /// <summary>
    /// Coroutine that rebuilds the wall from saved levels. Parsed entries replace the whole level
    /// map.
    /// </summary>
    public IEnumerator Deserialize(Dictionary<string, object> perimeterWallDict, EntityGroup group)
    {
        mWallDictionary = new Dictionary<WallSection, int>();
        if (perimeterWallDict != null)
        {
            foreach (KeyValuePair<string, object> pair in perimeterWallDict)
            {
                // Enum.Parse throws on an unknown name, and Convert.ToInt32 throws on a value it
                // cannot convert. Using the indexer lets a repeated key keep the last value.
                mWallDictionary[(WallSection)Enum.Parse(typeof(WallSection), pair.Key)] = Convert.ToInt32(pair.Value);
            }
        }
        // When nothing was saved, either a null or an empty dictionary, every section gets level
        // 1. A zero-cost wall-update transaction is then queued to the server.
        if (mWallDictionary.Count == 0)
        {
            InitializeWallData();
            Transaction ScriptVariableUpdateTransaction = TransactionFactory.CreatePerimeterWallUpdatedTransaction(new SpentResourcesReceipt(new ResourceCount(0, 0), 0), false);
            World.GetInstance().ServerSync.EnqueueTransaction(ScriptVariableUpdateTransaction);
        }

        // Waiting on each nested coroutine makes the gates finish before any wall piece is
        // created.
        yield return this.StartCoroutine(CreateGates(group));
        yield return this.StartCoroutine(CreatePerimeterWall(group));
    }

    /// <summary>
    /// Replaces every piece in the section with its upgraded building and raises the section's
    /// level by one. It then plays a sound, sends telemetry and queues a transaction carrying the
    /// cost and discount flag of the upgradedWall argument. The section must already be in the
    /// level map, or the increment throws.
    /// </summary>
    public void UpgradeSection(WallSection section, Wall upgradedWall)
    {
        SpentResourcesReceipt receipt = upgradedWall.EntityState.ConstructionCosts;
        bool discountApplied = upgradedWall.EntityState.ConstructionDiscountApplied;
        mWallDictionary[section]++;

        List<Wall> wallsToDestroy = new List<Wall>();
        List<Wall> wallsToAdd = new List<Wall>();
        int wallLevel = 0;
        // Replacements are gathered into separate lists because removing from or adding to mWalls
        // while enumerating it throws InvalidOperationException.
        foreach (Wall wall in mWalls)
        {
            if (wall.WallSection == section)
            {
                Wall upgradedWallSection = (Wall)wall.UpgradeWall();
                upgradedWallSection.WallSection = wall.WallSection;
                upgradedWallSection.FloatingIconsEnabled = upgradedWallSection.IsCorner;
                // Only the last matched piece's level is reported. The value stays 0 when no piece
                // is in the section.
                wallLevel = upgradedWallSection.Level;
                wallsToDestroy.Add(wall);
                wallsToAdd.Add(upgradedWallSection);
            }
        }
        foreach (Wall wall in wallsToDestroy)
        {
            mWalls.Remove(wall);
        }
        mWalls.AddRange(wallsToAdd);

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIBuildingUpgraded, this.gameObject);
        Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateBuildingUpgradeCompletedEvent(section.ToString(), wallLevel, false));

        Transaction ScriptVariableUpdateTransaction = TransactionFactory.CreatePerimeterWallUpdatedTransaction(receipt, discountApplied);
        World.GetInstance().ServerSync.EnqueueTransaction(ScriptVariableUpdateTransaction);
    }

    /// <summary>
    /// Tints all sprite layers of every piece in the section. Pieces in other sections keep their
    /// tint.
    /// </summary>
    public void TintSection(WallSection section, Color color)
    {
        foreach (Wall wall in mWalls)
        {
            if (wall.WallSection == section)
            {
                wall.SpriteState.SetTint(SpriteLayer.All, color);
            }
        }

    }

    /// <summary>
    /// Shows one pooled tile for each footprint cell of each piece in the section, converting grid
    /// to world position. Because count is incremented before it is used, the first tile used is
    /// index 1, so indices 1 to 35 of the 36-tile pool are available. Tiles that are already shown
    /// stay shown, so DeselectSection clears a previous selection.
    /// </summary>
    public void SelectSection(WallSection section)
    {
        int count = 0;
        foreach (Wall wall in mWalls)
        {
            if (wall.WallSection == section)
            {
                for (int width = 0; width < wall.EntityDefinition.Width; width++)
                {
                    for (int height = 0; height < wall.EntityDefinition.Height; height++)
                    {
                        count++;

                        mSelectionTiles[count].gameObject.SetActive(true);
                        mSelectionTiles[count].gameObject.transform.position = World.GetInstance().GridToWorldPosition(wall.EntityState.CurrentCell + new Vector2(width, height));

                        // Two below the wall's sorting order, so the tile draws beneath the wall
                        // sprite.
                        mSelectionTiles[count].renderer.sortingOrder = wall.Sprite.renderer.sortingOrder - 2;
                    }
                }
            }
        }
    }

    public void DeselectSection()
    {
        foreach (SpriteRenderer tile in mSelectionTiles)
        {
            tile.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sections missing from the map, as after Clear, report level 1, the same default
    /// InitializeWallData assigns.
    /// </summary>
    public int GetLevelForSection(WallSection section)
    {
        if(mWallDictionary.ContainsKey(section))
        {
            return mWallDictionary[section];
        }
        return 1;
    }
}
