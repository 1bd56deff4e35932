using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds every structure on the map and answers placement, lookup and count questions. Removals and
/// upgrades requested during a frame are queued and applied later, so the Buildings list never
/// changes while UpdateEntities or LateUpdateEntities is iterating over it.
/// </summary>
public class BuildingList : MonoBehaviour {
	
	#region Events
	
	/// <summary>
	/// This event is fired every time a building is moved
	/// </summary>
	public delegate void BuildingMovedEventHandler(BuildingList sender, BuildingBase building, Vector2 movementVector);
	public event BuildingMovedEventHandler BuildingMoved;
	
	/// <summary>
	/// This event is fired every time a building is added
	/// </summary>
	public delegate void BuildingModifiedEventHandler(BuildingList sender, BuildingBase building);
	public event BuildingModifiedEventHandler BuildingAdded;
	
	/// <summary>
	/// This event is fired every time a building is removed
	/// </summary>
	public event BuildingModifiedEventHandler BuildingRemoved;
	
	/// <summary>
	/// This event is fired every time a building is completed
	/// </summary>
	public event BuildingModifiedEventHandler BuildingCompleted;
	
	/// <summary>
	/// This event is fired every time a building is upgraded
	/// </summary>
	public event BuildingModifiedEventHandler BuildingUpgraded;
	
	#endregion
	
	#region Event Handlers
	
	public virtual void OnBuildingMoved(BuildingBase building, Vector2 movementVector)
	{
		if (BuildingMoved != null)
		{
			BuildingMoved(this, building, movementVector);
		}
	}
	
	public virtual void OnBuildingAdded(BuildingBase building)
	{
		if (BuildingAdded != null)
		{
			BuildingAdded(this, building);
		}
	}
	
	public virtual void OnBuildingRemoved(BuildingBase building)
	{
		if (BuildingRemoved != null)
		{
			BuildingRemoved(this, building);
		}
	}
	
	public virtual void OnBuildingCompleted(BuildingBase building)
	{
		if (BuildingCompleted != null)
		{
			BuildingCompleted(this, building);
		}
	}
	
	public virtual void OnBuildingUpgraded(BuildingBase building)
	{
		if (BuildingUpgraded != null)
		{
			BuildingUpgraded(this, building);
		}
	}
	
	#endregion
	
	#region Members
	
	/// <summary>
	/// Every add or remove clears both caches. Lists returned by FilterBuildings and
	/// GetBuildingInstances are the cached instances themselves, so callers must not modify them,
	/// and they go stale after the next add or remove.
	/// </summary>
	private List<BuildingBase> mBuildings;
	private List<BuildingBase> mRemovalQueue;
	/// <summary>
	/// Keyed by the decimal text of the included and excluded flag values joined together. Two
	/// different pairs can therefore produce the same key, for example 1 and 23 versus 12 and 3,
	/// both "123".
	/// </summary>
	private Dictionary<string, List<BuildingBase>> mBuildingFilterCache;
	private Dictionary<string, List<BuildingBase>> mBuildingInstancesCache;
	private List<KeyValuePair<BuildingBase, BuildingBase>> mUpgradeList;
	public NavigationGrid NavigationGrid;
	public World World;
	
	#endregion
	
	#region Properties

	public List<BuildingBase> Buildings { get { return mBuildings; } }
	
	#endregion
	
	// Use this for initialization
	void Awake () {
		mBuildings = new List<BuildingBase>();
		mBuildingFilterCache = new Dictionary<string, List<BuildingBase>>();
		mBuildingInstancesCache = new Dictionary<string, List<BuildingBase>>();
		mUpgradeList = new List<KeyValuePair<BuildingBase, BuildingBase>>();
		mRemovalQueue = new List<BuildingBase>();
	}
	
	// Use this for initialization
	void Start () {
	}
	
	/// <summary>
	/// Upgrades run after every entity has updated, because ProcessUpgrades changes mBuildings and
	/// doing it inside the loop would break the foreach.
	/// </summary>
	public void UpdateEntities () {
		foreach(BuildingBase building in Buildings) {
			building.UpdateEntity();
		}
		// An upgrade removes the old building, which destroys its game object, and then adds the
		// new one, so BuildingRemoved fires before BuildingAdded and then BuildingUpgraded.
		ProcessUpgrades();
	}
	
	public void LateUpdateEntities() {
		foreach(BuildingBase building in Buildings) {
			building.LateUpdateEntity();
		}
		
		// Perform the removals
		foreach(BuildingBase building in mRemovalQueue) {
			RemoveBuilding(building);
		}
		mRemovalQueue.Clear();
	}

	/// <summary>
	/// The pair's order matters: the key is removed and the value is added. A null new building
	/// skips the add but still raises BuildingUpgraded with null.
	/// </summary>
	private void ProcessUpgrades() {
		// Perform the upgrades
		foreach(KeyValuePair<BuildingBase, BuildingBase> pair in mUpgradeList) {
			RemoveBuilding(pair.Key);
			AddBuilding(pair.Value);
			
			OnBuildingUpgraded(pair.Value);
		}
		mUpgradeList.Clear();
	}
	
	/// <summary>
	/// Request the upgrade of this building
	/// </summary>
	/// <param name='oldBuilding'>
	/// The building to be removed
	/// </param>
	/// <param name='newBuilding'>
	/// The building to replace the old one
	/// </param>
	public void RequestUpgrade(BuildingBase oldBuilding, BuildingBase newBuilding)
	{
		// No checks are made here. Duplicate pairs are processed twice on the next UpdateEntities.
		mUpgradeList.Add(new KeyValuePair<BuildingBase, BuildingBase>(oldBuilding, newBuilding));
	}
	
	/// <summary>
	/// Requests the removal of the specified building on the next frame
	/// </summary>
	/// <param name='building'>
	/// The building to be removed
	/// </param>
	public void RequestRemoval(BuildingBase building)
	{
		// The removal takes effect at the end of the next LateUpdateEntities, not immediately.
		mRemovalQueue.Add(building);
	}
	
	/// <summary>
	/// The caches are cleared even when the building is null.
	/// </summary>
	public void AddBuilding(BuildingBase building)
	{
		if (building != null) {
			mBuildings.Add(building);
			
			OnBuildingAdded(building);
		}
		
		// Clear out all the caches
		mBuildingFilterCache.Clear();
		mBuildingInstancesCache.Clear();
	}
	
	/// <summary>
	/// Listeners are notified before the game object is deactivated and destroyed, so handlers can
	/// still read the building's state.
	/// </summary>
	public void RemoveBuilding(BuildingBase building)
	{
		if (building != null) {
			mBuildings.Remove(building);
			
			OnBuildingRemoved(building);
			
			// Disable and delete the game object
			building.gameObject.SetActive(false);
			building.EntityState.Active = false;
			GameObject.Destroy(building.gameObject);
		}
		
		// Clear out all the caches
		mBuildingFilterCache.Clear();
		mBuildingInstancesCache.Clear();
	}
	
	///
	/// Finalizes the building state
	///
	public void CompleteBuilding(BuildingBase building) {
		// Completion changes nothing in the list; it only raises the event.
		if (building == null) return;
		
		OnBuildingCompleted(building);
	}
	
	///
	/// Remove all buildings from the map and the list
	///
	public void ClearBuildings() {
		// Events are raised while iterating, before the list is cleared. Handlers must not add or
		// remove buildings here, or the enumeration will throw.
		foreach(BuildingBase building in mBuildings) {
			building.gameObject.SetActive(false);
			building.EntityState.Active = false;
			GameObject.Destroy(building.gameObject);
			
			OnBuildingRemoved(building);
		}
		
		// Clear out all the caches
		mBuildingFilterCache.Clear();
		mBuildingInstancesCache.Clear();
		
		mBuildings.Clear();
	}
	
	///
	/// Removes all buildings with the temporary EntityType
	///
	public void ClearTemporaryBuildings()
	{
		// Matches are collected first and removed after the loop, because removing from mBuildings
		// inside the foreach would invalidate the enumerator.
		List<BuildingBase> removalList = new List<BuildingBase>();
		foreach(BuildingBase building in mBuildings) {
			if (building.IsOfType(EntityType.Temporary)) {
				building.gameObject.SetActive(false);
				building.EntityState.Active = false;
				GameObject.Destroy(building.gameObject);
			
				OnBuildingRemoved(building);
				
				removalList.Add(building);
			}
		}
		
		// Clear out all the caches
		mBuildingFilterCache.Clear();
		mBuildingInstancesCache.Clear();
		
		foreach(BuildingBase building in removalList) {
			mBuildings.Remove(building);
		}
	}
	
	///
	/// Filters the buildings.
	///
	/// <returns>The buildings.</returns>
	/// <param name="includedTypes">Included types.</param>
	/// <param name="excludedTypes">Excluded types.</param>
	public List<BuildingBase> FilterBuildings(EntityType includedTypes, EntityType excludedTypes = EntityType.None)
	{
		// Check to see if this is already cached
		string key = ((ulong)includedTypes).ToString() + ((ulong)excludedTypes).ToString();
			
		// A cache hit returns the same list instance that earlier callers received.
		if (mBuildingFilterCache.ContainsKey(key)) {
			return mBuildingFilterCache[key];
		}
		
		List<BuildingBase> results = new List<BuildingBase>(Buildings.Count);
		
		foreach(BuildingBase building in Buildings) {
			// A building with both an included and an excluded flag is left out, because exclusion
			// wins.
			bool include = building.IsOfType(includedTypes);
			bool exclude = building.IsOfType(excludedTypes);

			if (include && !exclude) {
				results.Add(building);
			}
		}
		
		// Cache the result
		mBuildingFilterCache.Add(key, results);
		
		return results;
	}
	
	///
	/// Finds a building at the specified cell (exluding the building indicated by ignoredBuilding)
	///
	public BuildingBase FindBuilding(float x, float y, EntityType includedTypes, EntityType excludedTypes) {
		return FindBuilding(new Vector2(x, y), includedTypes, excludedTypes, null);
	}
	
	public BuildingBase FindBuilding(float x, float y, EntityType includedTypes, EntityType excludedTypes, BuildingBase ignoredBuilding) {
		return FindBuilding(new Vector2(x, y), includedTypes, excludedTypes, ignoredBuilding);
	}
	
	public BuildingBase FindBuilding(Vector2 cell, EntityType includedTypes, EntityType excludedTypes) {
		return FindBuilding(cell, includedTypes, excludedTypes, null);
	}
	
	/// <summary>
	/// Returns the first filtered building whose footprint covers the cell. A footprint spans from
	/// CurrentCell up to, but not including, CurrentCell plus Width or Height, so a 2x2 building at
	/// (5,5) covers x and y values 5 and 6 only.
	/// </summary>
	public BuildingBase FindBuilding(Vector2 cell, EntityType includedTypes, EntityType excludedTypes, BuildingBase ignoredBuilding) {
		List<BuildingBase> filteredList = FilterBuildings(includedTypes, excludedTypes);
		
		foreach(BuildingBase building in filteredList) {
			// Ignore if this building is the one we're trying to find a match for
			if (ignoredBuilding == building) {
				continue;
			}
			
			if (cell.x >= building.EntityState.CurrentCell.x && cell.x < building.EntityState.CurrentCell.x + building.EntityDefinition.Width) { 
				if (cell.y >= building.EntityState.CurrentCell.y && cell.y < building.EntityState.CurrentCell.y + building.EntityDefinition.Height) {
					return building;
				}
			}
		}
		
		return null;
	}
	
	///
	/// Finds buildings that overlapp the specified cell
	///
	public List<BuildingBase> FindBuildings(Vector2 cell, EntityType includedTypes, EntityType excludedTypes)
	{
		List<BuildingBase> results = new List<BuildingBase>();
		List<BuildingBase> filteredList = FilterBuildings(includedTypes, excludedTypes);
		
		foreach(BuildingBase building in filteredList) {
			if (cell.x >= building.EntityState.CurrentCell.x && cell.x < building.EntityState.CurrentCell.x + building.EntityDefinition.Width) { 
				if (cell.y >= building.EntityState.CurrentCell.y && cell.y < building.EntityState.CurrentCell.y + building.EntityDefinition.Height) {
					results.Add(building);
				}
			}
		}
		
		return results;
	}
	
	/// <summary>
	/// FindBuildings that the overlap the mouse.
	/// </summary>
	/// <returns>
	/// List of buildings
	/// </returns>
	/// <param name='cell'>
	/// Cell.
	/// </param>
	/// <param name='includedTypes'>
	/// Included types.
	/// </param>
	/// <param name='excludedTypes'>
	/// Excluded types.
	/// </param>
	/// <param name='adjustForRenderOffset'>
	/// Whether or not to adjust for render offset
	/// </param>
	public List<BuildingBase> FindStackedBuildings(Vector2 cell, EntityType includedTypes, EntityType excludedTypes, bool adjustForRenderOffset)
	{
		List<BuildingBase> results = new List<BuildingBase>();
		List<BuildingBase> filteredList = FilterBuildings(includedTypes, excludedTypes);
		
		// List of buildings that the mouse will pick
		foreach(BuildingBase building in filteredList) {
			// Only the top building of a stack can be picked, so a base with something stacked on
			// it is skipped.
			if (building.IsCurrentlyStackedTop()) {
				EntityState state = building.EntityState;
				Vector2 currentCell = state.CurrentCell;
				
				// Compensate for render
				if (adjustForRenderOffset) {
					// The cell is converted to world space with the render offset and altitude
					// added, then converted back to grid space, so picking matches where the
					// building is drawn rather than its logical cell.
					Vector3 pos = World.Instance.GridToWorldPosition(currentCell.x + state.RenderOffset.x, currentCell.y + state.RenderOffset.y + state.Altitude);
					currentCell = World.Instance.WorldToGridPosition(pos);
				}
						
				if (cell.x >= currentCell.x && cell.x < currentCell.x + building.EntityDefinition.Width) { 
					if (cell.y >= currentCell.y && cell.y < currentCell.y + building.EntityDefinition.Height) {
						results.Add(building);
					}
				}
			}
		}
		return results;
	}
	
	/// <summary>
	/// Finds the nearest buildings that can use parts
	/// </summary>
	/// <returns>
	/// The nearest restockable buildings.
	/// </returns>
	public List<BuildingBase> FindRestockableBuildings()
	{
		List<BuildingBase> results = new List<BuildingBase>();
		// Walls are never offered for restocking.
		List<BuildingBase> filteredList = FilterBuildings(EntityType.All, EntityType.Wall);
		
		foreach(BuildingBase building in filteredList) {
			if (!building.EntityState.IsStocked && building.EntityDefinition.IsStockable && building.EntityState.ConstructionState == ConstructionState.State_Complete) {
				results.Add(building);
			}
		}
		
		return results;
	}

	/// <summary>
	/// Placement is decided in this order: intersections by name, road-placeables by their own
	/// rules, then the keep-out band along the perimeter, then a scan of the grid cells. A true
	/// result from an earlier branch returns without running the later checks.
	/// </summary>
	public bool CanPlaceBuilding(Vector2 cell, EntityDefinition definition, BuildingBase ignoreBuilding) {
		
		// Handle Intersection special case
		if (definition.Name.Contains("Intersection")) {
			return CanPlaceIntersection(cell, definition);
		}
		// Handle road files different from building
		else if (definition.IsOfType(EntityType.RoadPlaceable)) {
			return CanPlaceRoadPlaceable(cell, definition, ignoreBuilding);
		}
		// Make sure the building is completely outside the main road
		else if (definition.IsOfType(EntityType.Building) || definition.IsOfType(EntityType.Barricade) || definition.IsOfType(EntityType.Decoration)) {
			PerimeterWall perimeter = World.PerimeterWall;
			int mainRoadWidth = World.Terrain.MainRoadWidth;
			
			// Each edge must stay strictly beyond the main road band inside the perimeter. For
			// example, with StartX 0 and a road width of 3, the x value must be at least 4.
			if (cell.x <= perimeter.StartX + mainRoadWidth) {
				return false;
			}
			
			if (cell.x + definition.Width >= perimeter.StartX + perimeter.Width - mainRoadWidth) {
				return false;
			}
			
			if (cell.y <= perimeter.StartY + mainRoadWidth) {
				return false;
			}
			
			if (cell.y + definition.Height >= perimeter.StartY + perimeter.Height - mainRoadWidth) {
				return false;
			}
		}
		
		// Define the area we're looking in
		int startX = 0;
		int startY = 0;
		int endX = definition.Width;
		int endY = definition.Height;
		
		// Use expanded area to check positioning with non-walls and non-bunkers
		if (!definition.IsOfType(EntityType.Bunker) && !definition.IsOfType(EntityType.Wall)) {
			startX = -1;
			startY = -1;
			endX = definition.Width + 1;
			endY = definition.Height + 1;
		}
		
		// Scan the area
		for (int x = startX; x < endX; x++) {
			for (int y = startY; y < endY; y++) {
				// The grid is indexed without a bounds check, so the footprint plus the margin
				// must lie inside the grid.
				EntityType type = NavigationGrid.EntityTypeGrid.Grid[(int)cell.x + x, (int)cell.y + y];
				
				List<BuildingBase> buildings = new List<BuildingBase>();
				
				// Buildings are looked up only when there is a building to ignore, because only
				// that path uses the list.
				if (ignoreBuilding != null) {
					buildings = FindBuildings(new Vector2((int)cell.x + x, (int)cell.y + y), EntityType.Building | EntityType.Decoration | EntityType.Barricade, EntityType.None);
				}
				
				// Is this spawned on the road cell?
				if ((type & EntityType.MainRoad) != 0) {
					return false;
				}				
				
				// Is this spawned on a locked cell?
				if ((type & EntityType.LockedTerrain) != 0) {
					return false;
				}				
				
				// Is this spawned on a rubble?
				if ((type & EntityType.Rubble) != 0) {
					return false;
				}
				
				// Is the footprint itself on a secondary road?
				if ((type & EntityType.SecondaryRoad) != 0 && x > -1 && y > -1 && x < definition.Width && y < definition.Height) {
					return false;
				}
				
				// Is this spawned on an existing building?
				if ((type & EntityType.Building) != 0) {
					// With no ignored building, any building cell blocks the placement. Otherwise
					// the cell is allowed when no building is actually found there, when only the
					// ignored building is there, or when exactly that building and its stack top
					// are there.
					if (ignoreBuilding) {
						// Is this cell on another building? Ignore it.
						if (buildings.Count == 0) {
							continue;
						}
						
						// Is this cell on the ignored building? Ignore it.
						if (buildings.Count == 1 && buildings.Contains(ignoreBuilding)) {
							continue;
						}
						
						// Is this cell on the ignored building's top? Ignore it.
						if (buildings.Count == 2 && ignoreBuilding.StackTop != null && buildings.Contains(ignoreBuilding) && buildings.Contains(ignoreBuilding.StackTop)) {
							continue;
						}
					}
					
					return false;
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Determines whether the specified intersection can be placed in the specified cell
	/// </summary>
	public bool CanPlaceIntersection(Vector2 cell, EntityDefinition definition) {
		// Every footprint cell must carry at least one of these flags, otherwise the intersection
		// is rejected.
		EntityType excludeType = EntityType.Barricade | EntityType.SecondaryRoad | EntityType.Grass | EntityType.TertiaryRoad;

		// Scan the area
		for (int x = 0; x < definition.Width; x++) {
			for (int y = 0; y < definition.Height; y++) {
				EntityType type = NavigationGrid.EntityTypeGrid.Grid[(int)cell.x + x, (int)cell.y + y];
				
				if ((type & excludeType) == 0) {
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Determines whether the specified cell is valid
	/// </summary>
	public bool CanPlaceRoadPlaceable(Vector2 cell, EntityDefinition definition, BuildingBase ignoreBuilding = null){
		// At least min(Width, Height) cells must be valid. For example, a 3x1 piece needs 1 valid
		// cell, and 2 if any of its cells is on a lot corner.
		int neededValidCells = Mathf.Min(definition.Width, definition.Height);
		int validCells = 0;
		bool isTemporary = definition.IsOfType(EntityType.Temporary);
		
		for(int x = 0; x < definition.Width; ++x){
			for(int y = 0; y < definition.Height; ++y){
				EntityType flagsToBlockBuild = EntityType.SecondaryRoad | EntityType.Decoration;
				int pointX = (int)cell.x + x;
				int pointY = (int)cell.y + y;
				
				int gridSizeX = World.WidthInTiles;
				int gridSizeY = World.HeightInTiles;
				
				///Are we trying to place it past the edge of the map, then fail.
				if(pointX < 0 || pointX >= gridSizeX || pointY < 0 || pointY >= gridSizeY){
					return false;
				}
				
				// This checks the origin cell, not the point being scanned, so it gives the same
				// answer on every iteration.
				if (!World.PerimeterWall.IsPointInsideWall(cell)) {
					return false;
				}
				
				EntityType navigationType = NavigationGrid.EntityTypeGrid.Grid[pointX, pointY];
				
				// Grass counts toward validity only for temporary pieces. It never blocks
				// placement.
				if((navigationType & EntityType.Grass) != 0){
					if(isTemporary){
						validCells++;
					}
				}
				else{
					if ((navigationType & EntityType.Gate) != 0) {
						return false;
					}
					
					List<BuildingBase> buildings = new List<BuildingBase>();
					
					if (ignoreBuilding != null) {
						buildings = FindBuildings(new Vector2((int)cell.x + x, (int)cell.y + y), EntityType.Building | EntityType.Decoration | EntityType.Barricade, EntityType.None);
					}
					
					if ((navigationType & EntityType.Building) != 0 || (navigationType & EntityType.Barricade) != 0 || (navigationType & EntityType.Rubble) != 0) {
						if(buildings.Count > 0){
							// At most one blocking-flag building is dropped, and the loop breaks
							// right away because removing an item during the foreach would make
							// the next iteration throw.
							foreach (BuildingBase building in buildings) {
								if (building.IsOfType(flagsToBlockBuild)) {
									buildings.Remove(building);
									break;
								}
							}
							
							// No stacking
							if (null != ignoreBuilding && buildings.Contains(ignoreBuilding)) {
								buildings.Remove(ignoreBuilding);
							}
						}
						
						// If no ignore building is set, fail the test
						if (null == ignoreBuilding || buildings.Count > 0) {
							return false;
						}
					}
					
					if(!isTemporary){
						//If we hit the corner of our lot we need intersections to have one extra valid cell.
						if(((navigationType & EntityType.LotCornerOuter) != 0) || ((navigationType & EntityType.LotCornerInner) != 0)){
							neededValidCells = Mathf.Min(definition.Width, definition.Height) + 1;
						}
					}
					
					if(((navigationType & EntityType.LotCornerOuter) != 0) || ((navigationType & EntityType.LotCornerInner) != 0) || ((navigationType & EntityType.RoadPlaceable) != 0) || ((navigationType & (EntityType.SecondaryRoad | EntityType.TertiaryRoad)) != 0)){
						validCells++;
					}
				}
			}
		}
		
		if(validCells >= neededValidCells){
			return true;
		}
		
		return false;
	}
	
	
	
	/// <summary>
	/// Determines whether the cell is empty
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is cell empty the specified cell; otherwise, <c>false</c>.
	/// </returns>
	public bool IsCellEmpty(Vector2 cell)
	{
		EntityType type = NavigationGrid.EntityTypeGrid.Grid[(int)cell.x, (int)cell.y];
		
		// Only exact values count as empty. A cell whose flags combine, for example, a road with
		// grass is treated as occupied.
		if (type == EntityType.None || type == EntityType.MainRoad || type == EntityType.SecondaryRoad || type == EntityType.Grass) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Gets the nearest cell inside the wall if the cell is outside
	/// </summary>
	public Vector2 GetNearestCellInsideWall(Vector2 cell)
	{
		Vector2 newCell = new Vector2();
		
		PerimeterWall perimeter = World.PerimeterWall;
		// Clamps the cell to one cell in from each side of the perimeter. For example, with StartX
		// 10 and Width 20, x is clamped to the range 11 to 29.
		float minX = perimeter.StartX + 1;
		float maxX = perimeter.StartX + perimeter.Width - 1;
		
		if (cell.x < minX) {
			newCell.x = minX;
		}
		else if (cell.x > maxX) {
			newCell.x = maxX;
		}
		else {
			newCell.x = cell.x;
		}
		
		float minY = perimeter.StartY + 1;
		float maxY = perimeter.StartY + perimeter.Height - 1;
		
		if (cell.y < minY) {
			newCell.y = minY;
		}
		else if (cell.y > maxY) {
			newCell.y = maxY;
		}
		else {
			newCell.y = cell.y;
		}
		
		return newCell;
	}
	
	/// <summary>
	/// Determines whether this instance can stack a building at the specified cell, using the specified size.
	/// </summary>
	public bool CanStackBuilding(Vector2 cell, int width, int height) {
		bool canStack = false;
		
		if (GetStackBuilding(cell, width, height) != null) {
			canStack = true;
		}
		
		return canStack;
	}
	
	/// <summary>
	/// Given cell, width and height find an existing building to stack onto
	/// </summary>
	public BuildingBase GetStackBuilding(Vector2 cell, int width, int height) {
		Vector2 cellUnderTest = new Vector2();
		
		// Returns the first stack base found while scanning the footprint in x-major order, so
		// which building is chosen depends on that order.
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				cellUnderTest.x = cell.x + x;
				cellUnderTest.y = cell.y + y;
				
				List<BuildingBase> searchResults = FindBuildings(cellUnderTest, EntityType.StackBase, EntityType.Gate);
				
				// See if this building can be stacked
				foreach (BuildingBase building in searchResults) {
					if (building != null && building.IsStackBase(width, height)) {
						return building;
					}
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Finds the first empty building location closest to the specified cell and expands the spiral until one is found
	/// </summary>
	public Vector2 FindEmptyBuildingLocation(Vector2 startingCell, EntityDefinition definition, BuildingBase ignoreBuilding = null) {
		// Shifts the start so the footprint is centred on the given cell. For example, a width of
		// 3 at x 10 gives floor(8.5), which is 8.
		startingCell.x = Mathf.Floor(startingCell.x - definition.Width / 2f);
		startingCell.y = Mathf.Floor(startingCell.y - definition.Height / 2f);
		
		// Test starting point
		if (TestEmptyBuildingLocation(startingCell, definition, false, ignoreBuilding)) {
			return startingCell;
		}
		
		// Expand from the starting point
		PerimeterWall perimeter = World.PerimeterWall;
		
		// Rings grow outward up to the perimeter width. If none of them fits, the shifted start
		// cell is returned even though it failed the test, so callers cannot tell success from
		// failure by the result alone.
		for (int i = 1; i < perimeter.Width; i++) {
			List<Vector2> encompassingCells = GridUtils.GetEncompassingCells(startingCell, i);
			
			foreach(Vector2 testCell in encompassingCells) {
				// Test this cell
				if (TestEmptyBuildingLocation(testCell, definition, false, ignoreBuilding)) {
					return testCell;
				}
			}
		}
		
		return startingCell;
	}
	
	private bool TestEmptyBuildingLocation(Vector2 testcell, EntityDefinition definition, bool includePadding, BuildingBase ignoreBuilding = null) {
		bool canPlace = CanPlaceBuilding(testcell, definition, ignoreBuilding);
		if (includePadding){
			// Test the corners of the cell
			Vector2 northEast = new Vector2(testcell.x + 1, testcell.y + 1);
			Vector2 southWest = new Vector2(testcell.x - 1, testcell.y - 1);
			Vector2 northWest = new Vector2(testcell.x + 1, testcell.y - 1);
			
			// Test each neighbor to check for buildings and paths
			canPlace = canPlace && CanPlaceBuilding(northEast, definition, ignoreBuilding);
			canPlace = canPlace && CanPlaceBuilding(southWest, definition, ignoreBuilding);
			canPlace = canPlace && CanPlaceBuilding(northWest, definition, ignoreBuilding);
		}

		return canPlace;
	}
	
	/// <summary>
	/// Finds an empty cell closest to the specified position
	/// </summary>
	public Vector2 FindNearestEmptyCellToGridPosition(Vector2 gridPos)
	{
		// Find the nearest cell inside the wall
		Vector2 nearestCell = GetNearestCellInsideWall(World.SnapPositionToGrid(gridPos));
		
		// Test our nearest cell first
		if (IsCellEmpty(nearestCell)) {
			return nearestCell;
		}

		// Create a cell
		Vector2 newCell;
		newCell = new Vector2();
		
		bool firstCell = false;
		float cellDistance;
		
		// Check to see if index X + NextIndexX is valid, decrease IndexX and check again
		PerimeterWall perimeter = World.PerimeterWall;
		
		// Searches rings up to radius 9. Within the first ring that contains an empty cell, it
		// picks the one closest to the original gridPos. If none is found, it returns the
		// unsnapped gridPos.
		for (int width = 0; width < 10; width++) {
			cellDistance = 100000000;
			List<Vector2> affectedCells = GridUtils.GetEncompassingCells(nearestCell, width);
			
			foreach(Vector2 affectedCell in affectedCells) {
				if (perimeter.IsPointInsideWall(affectedCell) && IsCellEmpty(affectedCell)) {
					float tempSqrMag = Mathf.Abs((gridPos - affectedCell).sqrMagnitude);
					if (!firstCell || tempSqrMag < cellDistance) {
						cellDistance = tempSqrMag;
						newCell = affectedCell;
						firstCell = true;
					}
				}
			}
			
			if (firstCell) {
				return newCell;
			}
		}
		return gridPos;
	}

	/// <summary>
	/// Finds an empty cell closest to the specified position
	/// </summary>
	public Vector2 FindNearestEmptyCell(Vector3 worldPosition)
	{
		Vector2 gridPos = World.WorldToGridPosition(worldPosition);
		return FindNearestEmptyCellToGridPosition(gridPos);
	}
	
	public Barracks FindRandomBarracks() {
		List<Barracks> graveyards = new List<Barracks>();
		
		foreach (BuildingBase building in Buildings) {
			if (building.IsOfType(EntityType.Graveyard)) {
				// Graveyard-typed buildings are cast with "as", so a building that is not a
				// Barracks adds null to the list, and that null can be returned.
				graveyards.Add(building as Barracks);
			}
		}
		
		if (graveyards.Count > 0) {
			return graveyards[World.Instance.AIEngine.RandomRange(0, graveyards.Count)];
		}
		
		return null;
	}

	/// <summary>
	/// Find the building that has the Bunker in it.
	/// </summary>
	/// <returns>
	/// The building that has the bunker.
	/// </returns>
	public BuildingBase FindBunker() {
		foreach (BuildingBase building in Buildings) {
			if (building.IsOfType(EntityType.Bunker)) {
				return building;
			}
		}
		
		return null;
	}
	
	
	/// <summary>
	/// Find the building that has the research lab in it.
	/// </summary>
	/// <returns>
	/// ResearchBuilding
	/// </returns>
	public ResearchBuilding FindResearchLab() {
		foreach (BuildingBase building in Buildings) {
			if (building.IsOfType(EntityType.ResearchLab)) {
				return building as ResearchBuilding;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Find the building that has given given name.
	/// </summary>
	public BuildingBase FindFirstBuildingWithName(string name) {
		List<BuildingBase> nameBuildings = GetBuildingInstances(name);
		
		if (nameBuildings.Count > 0) {
			return nameBuildings[0];
		}
		
		return null;
	}

	public List<BuildingBase> FindBuildingsWithName(string name) {
		return GetBuildingInstances(name);
	}
	
	/// <summary>
	/// Find the building that has the highest level given name.
	/// </summary>
	public BuildingBase FindHighestLevelBuildingWithName(string name, ConstructionType ignoredConstructionTypes = ConstructionType.Type_None) {
		BuildingBase building;
		
		building = null;
		int highestLevel = -1;
		List<BuildingBase> buildings = GetBuildingInstances(name);
		
		foreach(BuildingBase buildingInstance in buildings) {
			int currentLevel = buildingInstance.EntityDefinition.Level;
			
			// First check if this buildings has the highest level
			if (currentLevel > highestLevel) {
				// Make sure either this building is complete or it has a valid construction type
				if (ignoredConstructionTypes == ConstructionType.Type_None || buildingInstance.EntityState.ConstructionState == ConstructionState.State_Complete || (ignoredConstructionTypes != ConstructionType.Type_Any && buildingInstance.EntityState.ConstructionType != ignoredConstructionTypes)) {
					building = buildingInstance;
					highestLevel = currentLevel;
				}
			}
		}
		
		return building;
	}
	
	/// <summary>
	/// Get the number of buildings that use the given definition
	/// </summary>
	public int GetBuildingCountOfDefinition(EntityDefinition definition) {
		int count = 0;
		
		foreach (BuildingBase building in Buildings) {
			if (building.EntityDefinition == definition) {
				++count;
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Get the total housing space
	/// </summary>
	public int GetTotalHousingSpace() {
		int housingSpace = 0;
		
		List<BuildingBase> safehouses = GetBuildingInstances("Motel");
		
		foreach (BuildingBase safeHouse in safehouses) {
			housingSpace += safeHouse.EntityDefinition.UnitCapacity;
		}
		
		return housingSpace;
	}
	
	/// <summary>
	/// Find a builder hut that isn't building
	/// </summary>
	public BuildingBase FindAvailableBuilder() {
		BuildingBase foundBuilder = null;
		
		// The loop does not stop at the first idle builder, so when several are idle the last one
		// in the list is returned.
		foreach (BuildingBase building in Buildings) {
			if (building.IsOfType(EntityType.Builder)) {
				if (building.EntityState.TargetEntity == null) {
					foundBuilder = building;
				}
			}
		}
		
		return foundBuilder;
	}
	
	/// <summary>
	/// Find sniper buildings
	/// </summary>
	public void FindAvailableSniperBuildings(out List<BuildingBase> preferredBuildings, out List<BuildingBase> nonPreferredBuildings) {
		preferredBuildings = new List<BuildingBase>();
		nonPreferredBuildings = new List<BuildingBase>();
		
		foreach (BuildingBase building in Buildings) {
			// Only finished stack bases that have nothing on top and a 1x1 stack footprint
			// qualify. Walls in locked quadrants are left out entirely, not moved to the
			// non-preferred list.
			if (building.GetStackType() == BuildingBase.StackType.StackType_Base && building.StackTop == null && building.EntityState.ConstructionState == ConstructionState.State_Complete) {
				if (building.EntityDefinition.StackWidth == 1 && building.EntityDefinition.StackHeight == 1) {
					if (building.IsOfType(EntityType.Wall)) {
						if (!World.Terrain.GetQuadrant(building.EntityState.CurrentCell, true).IsLocked)
						{
							preferredBuildings.Add(building);
						}
					}
					else {
						nonPreferredBuildings.Add(building);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Find all builders (for testing qa)
	/// </summary>
	public List<BuildingBase> FindAllBuilders() {
		List<BuildingBase> foundBuilders = new List<BuildingBase>();
		
		foreach (BuildingBase building in Buildings) {
			if (building.IsOfType(EntityType.Builder)) {
				foundBuilders.Add(building);
			}
		}
		
		return foundBuilders;
	}
	
	/// <summary>
	/// Get the total number of builders
	/// </summary>
	public int GetTotalNumBuilders() {
		int builders = 0;
		
		foreach (BuildingBase building in Buildings) {
			if (building.IsOfType(EntityType.Builder)) {
				++builders;
			}
		}

		return builders;
	}
	
	/// <summary>
	/// Get the number of available builders
	/// </summary>
	public int GetAvailableBuilders() {
		int builders = 0;
		
		foreach (BuildingBase building in Buildings) {
			if (building.IsOfType(EntityType.Builder)) {
				// A builder whose target is being hurried still counts as available.
				if ((building.EntityState.TargetEntity == null) || (building.EntityState.TargetEntity.EntityState.ConstructionHurried)) {
					++builders;
				}
			}
		}

		return builders;
	}
	
	/// <summary>
	/// Gets the building instance count of the given building definition
	/// </summary>
	public int GetBuildingInstanceCount(BuildingDefinition definition) {
		return GetBuildingInstanceCount(definition.Name);
	}
	
	/// <summary>
	/// Gets the building instance count of the given building name
	/// </summary>
	public int GetBuildingInstanceCount(string name) {
		int count = 0;
		
		List<BuildingBase> buildings = GetBuildingInstances(name);
		
		if (buildings != null) {
			count = buildings.Count;
		}
		
		return count;
	}
	
	/// <summary>
	/// Exact, case-sensitive name match. Old names are not mapped here, unlike in
	/// GetTemplateByName. A null name throws at the ContainsKey call.
	/// </summary>
	public List<BuildingBase> GetBuildingInstances(string name) {
		if (mBuildingInstancesCache.ContainsKey(name)) {
			return mBuildingInstancesCache[name];
		}
		
		List<BuildingBase> buildings = new List<BuildingBase>();
		
		foreach(BuildingBase building in Buildings) {
			if (name.Equals(building.EntityDefinition.Name)) {
				buildings.Add(building);
			}
		}
		
		// Cache the results
		mBuildingInstancesCache[name] = buildings;
		
		return buildings;
	}
	
	/// <summary>
	/// Determines whether all roads are connected
	/// </summary>
	public bool AreRoadsValid() {
		bool valid = true;
		
		foreach (BuildingBase building in mBuildings) {
			if (building.NeedsRoads && !building.ConnectedToRoads) {
				valid = false;
				break;
			}
		}
		
		// Both checks always run, so the building loop breaking early does not skip the quadrant
		// check.
		foreach(Quadrant quadrant in World.Terrain.Quadrants) {
			if (!quadrant.AreRoadsValid()) {
				valid = false;
				break;
			}
		}
		
		return valid;
	}
	
	/// <summary>
	/// Return the number of buildings, excluding the walls and gates
	/// </summary>
	public int GetBuildingCount() {
		return FilterBuildings(EntityType.All, EntityType.Wall | EntityType.Gate).Count;
	}
}
