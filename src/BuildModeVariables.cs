/*
 * Holds, per gating building name, a list whose index i holds the buildings that gating level i+1
 * adds, each mapped to how many extra instances it allows. ParseDefinitionsJson rebuilds this
 * table from parsed definition entries. The query methods then sum those per-level counts up to
 * the level of the player's highest building of each gating name found in the World, so limits are
 * cumulative across levels. Premium reward buildings skip the table and take their limit from
 * StoreRewardManager. All callers share one lazily created instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildModeVariables
{
	private static BuildModeVariables	mInstance ;
	private const string				KEY_BUNKER			= "Bunker";
	/// <summary>
	/// Gating building name to a list in which index i holds the counts added at gating level i+1;
	/// the inner dictionaries map a building name to that count.
	/// </summary>
	private Dictionary<string, List<Dictionary<string, int>>> mRequiredBuildingLevels = new Dictionary<string, List<Dictionary<string, int>>>();
	
	/// <summary>
	/// Until Clear or ParseDefinitionsJson runs, the new instance's table has no "Bunker" key.
	/// </summary>
	public static BuildModeVariables Instance()
	{
		if (mInstance == null)
		{
			mInstance = new BuildModeVariables();
		}
		return mInstance;
	}
		
	public void Clear() {
		mRequiredBuildingLevels.Clear();
		// Reseeds an empty bunker list, so the bunker lookups in GetMinGatingLevel find the key
		// even when no entry names it.
		mRequiredBuildingLevels[KEY_BUNKER] = new List<Dictionary<string, int>>();
	}
	
	/// <summary>
	/// Skips entries that are not dictionaries or fail the checks below, without an error. A
	/// missing "gatingbldg" defaults to the bunker and a missing "count" defaults to 1. A missing
	/// "lvl" leaves -1, which is rejected.
	/// </summary>
	public void ParseDefinitionsJson( List<object> buildMode ) {
		Clear();
		
		if(buildMode != null) {			
			foreach( object entry in buildMode ) {
				Dictionary<string,object> dictionary = entry as Dictionary<string,object>;
				if(dictionary != null) {
					object tempObject = null;
					
					int bunkerLevel = -1;
					string gatingBuildingName = KEY_BUNKER;
					string buildingName = null;
					int buildingCount = 1;
					
					if(dictionary.TryGetValue("lvl", out tempObject)) {
						// A value that Convert cannot turn into an int throws here, which ends the
						// parse with the table partly filled.
						bunkerLevel = System.Convert.ToInt32(tempObject);
					}
					if (dictionary.TryGetValue("gatingbldg", out tempObject)) {
						gatingBuildingName = System.Convert.ToString( tempObject );
					}
					if(dictionary.TryGetValue("buildingname", out tempObject)) {
						buildingName = System.Convert.ToString(tempObject);
					}
					if(dictionary.TryGetValue("count", out tempObject)) {
						buildingCount = System.Convert.ToInt32(tempObject);
					}
					// Accepts levels 1 through 99 and positive counts only.
					if(bunkerLevel > 0 && bunkerLevel < 100 && gatingBuildingName != string.Empty && buildingName != null && buildingName != string.Empty && buildingCount > 0) {
						List<Dictionary<string, int>> levelList;
						if (mRequiredBuildingLevels.ContainsKey(gatingBuildingName)) {
							levelList = mRequiredBuildingLevels[gatingBuildingName];
						} else {
							levelList = new List<Dictionary<string, int>>();
							mRequiredBuildingLevels[gatingBuildingName] = levelList;
						}
						
						// Pads the list so that index bunkerLevel-1 exists. For example, a first
						// entry with lvl 3 creates three dictionaries, and levels 1 and 2 stay
						// empty.
						while (levelList.Count < bunkerLevel) {
							levelList.Add(new Dictionary<string, int>());
						}
						
						// make sure the level's dictionary doesn't already contain the building, and add it if not.
						if (!levelList[bunkerLevel-1].ContainsKey(buildingName)) {
							// If the same building is listed twice at one level, the first count
							// is kept and later ones are ignored.
							levelList[bunkerLevel-1].Add(buildingName, buildingCount);
						}
					}
				}
			}
		}
	}
	/***
	 * Returns whether the player can/cannot construct another building of the specified type.
	 **/
	public bool CanConstructBuilding(BuildingDefinition definition, World world) 
	{
		string buildingName = definition.Name;
		
		int currentBuildings = world.BuildingList.GetBuildingInstanceCount( buildingName );
		int maxTotalBuildings = 0;
		if (definition.IsPremiumRewardBuilding)
		{
			maxTotalBuildings = StoreRewardManager.Instance.GetTotalPremiumBuildingsUnlocked(definition);
		}
		else
		{
			// Sums over every gating building, counting only the levels below the player's highest
			// built level of it. For example, with a bunker list of [{Turret:1},{},{Turret:2}],
			// bunker level 3 and 2 turrets, the sum is 1 after level 1, which is not above 2, and
			// 3 after level 3, which returns true.
			foreach (KeyValuePair<string, List<Dictionary<string, int>>> pair in mRequiredBuildingLevels) {
				List<Dictionary<string, int>> levelList = pair.Value;
				int levelToUse = 0;
				BuildingBase highestlevel = world.BuildingList.FindHighestLevelBuildingWithName( pair.Key, ConstructionType.Type_New ); 
				// With no such building found, levelToUse stays 0 and this gating building adds
				// nothing.
				if (highestlevel != null) {
					levelToUse = highestlevel.EntityDefinition.Level;
				}
				for (int i = 0; i < levelList.Count && i < levelToUse; i++) {
					Dictionary<string, int> buildingLevelLimits = levelList[i];
					if (buildingLevelLimits.ContainsKey(buildingName)) {
						maxTotalBuildings += buildingLevelLimits[buildingName]; //Get Total number we can have
						if (maxTotalBuildings > currentBuildings) {
							return true;
						}
					}
				}
			}
		}
		return (maxTotalBuildings > currentBuildings);
	}
	
	/***
	 * Same as CanConstructBuilding but instead returns the number of maximum constructable buildings at
	 * the player's full TH level.
	 **/
	public int GetMaxBuildings( BuildingDefinition definition, World world )
	{
		string buildingName = definition.Name;
		
		int maxTotalBuildings = 0;
		if (definition.IsPremiumRewardBuilding)
		{
			maxTotalBuildings = StoreRewardManager.Instance.GetTotalPremiumBuildingsUnlocked(definition);
		}
		else
		{
			// Uses the same cumulative sum as CanConstructBuilding without the early exit, so the
			// result is the limit that method compares against.
			foreach (KeyValuePair<string, List<Dictionary<string, int>>> pair in mRequiredBuildingLevels) {
				List<Dictionary<string, int>> levelList = pair.Value;
				int levelToUse = 0;
				BuildingBase highestlevel = world.BuildingList.FindHighestLevelBuildingWithName( pair.Key, ConstructionType.Type_New ); 
				if (highestlevel != null) {
					levelToUse = highestlevel.EntityDefinition.Level; 
				}
				for (int i = 0; i < levelList.Count && i < levelToUse; i++) {
					Dictionary<string, int> buildingLevelLimits = levelList[i];
					if (buildingLevelLimits.ContainsKey(buildingName)) {
						maxTotalBuildings += buildingLevelLimits[buildingName]; //Get Total number we can have
					}
				}
			}
		}
		return maxTotalBuildings;
	}
	
	public BuildingPrerequisite GetBuildingPrerequisite( BuildingDefinition definition, World world ) {
		string buildingName = definition.Name;
		int buildingInstances = world.BuildingList.GetBuildingInstanceCount( buildingName );
		BuildingPrerequisite toReturn = new BuildingPrerequisite();
		toReturn.nextRequiredBuildingLevel = -1; //if it's still -1 then the player can already construct this building
		toReturn.currentBuildings = buildingInstances;
		toReturn.maxEverBuildings = 0;
		toReturn.currentAllowedBuildings = 0;
		
		if (definition.IsPremiumRewardBuilding)
		{
			toReturn.currentAllowedBuildings = StoreRewardManager.Instance.GetTotalPremiumBuildingsUnlocked(definition);
		}
		else
		{		
			foreach (KeyValuePair<string, List<Dictionary<string, int>>> pair in mRequiredBuildingLevels) {
				List<Dictionary<string, int>> levelList = pair.Value;
				int levelToUse = 0;
				BuildingBase highestlevel = world.BuildingList.FindHighestLevelBuildingWithName( pair.Key, ConstructionType.Type_New ); 
				if (highestlevel != null) {
					levelToUse = highestlevel.EntityDefinition.Level;
				}
				// Walks every level, including ones not reached yet. maxEverBuildings sums all
				// counts, while currentAllowedBuildings sums only the reached levels.
				for (int level = 0; level < levelList.Count; level++) {
					Dictionary<string, int> buildingLevelLimits = levelList[level];
					if (buildingLevelLimits.ContainsKey(buildingName)) {
						// Overwritten on each match, so it ends as the last gating building whose
						// list names this building.
						toReturn.requiredBuildingName = pair.Key;
						// Stays true until a count from an unreached level has been added. The
						// first such level then sets nextRequiredBuildingLevel. For example, with
						// [{Turret:1},{},{Turret:2}] and bunker level 1, allowed and max are both
						// 1 after index 0, and index 2 makes max 3 against 1, which gives 3.
						bool needsLevelRequirement = toReturn.maxEverBuildings == toReturn.currentAllowedBuildings;			
						if (level < levelToUse) {
							toReturn.currentAllowedBuildings += buildingLevelLimits[buildingName];
						}
						toReturn.maxEverBuildings += buildingLevelLimits[buildingName];
						if (needsLevelRequirement && toReturn.maxEverBuildings > toReturn.currentAllowedBuildings) {
							toReturn.nextRequiredBuildingLevel = level + 1;//conversion from index to level
						}
					}
				}
			}
		}
		return toReturn;
	}
	
	/***
	 * Returns the minimum bunker level at which this building can be first built
	 **/
	public int GetMinBunkerLevel( BuildingDefinition definition ) {
		return GetMinBunkerLevel( definition.Name );
	}
	
	/***
	 * Returns the minimum bunker level at which this building can be first built
	 **/
	public int GetMinBunkerLevel( string buildingName ) {
		return GetMinGatingLevel( buildingName, KEY_BUNKER );
	}

	/***
	 * Returns the minimum bunker level at which this building can be first built
	 **/
	public int GetMinGatingLevel( string buildingName, string gatingBuildingName ) {
		// The indexer throws KeyNotFoundException for a gating name absent from the table. It
		// returns the first level with a positive count, for example 3 when the building first
		// appears at index 2, or -1 if none.
		if( mRequiredBuildingLevels[gatingBuildingName] != null ) {
			for( int i = 0; i < mRequiredBuildingLevels[gatingBuildingName].Count; ++i ) {
				if( mRequiredBuildingLevels[gatingBuildingName][i].ContainsKey( buildingName ) &&
					mRequiredBuildingLevels[gatingBuildingName][i][buildingName] > 0 ) {
					return i + 1; // need to convert index to level
				}
			}
		}
		return -1;
	}
	/***
	 * Returns a dictionary of all buildings which are unlocked at the specified bunker level.
	 {Building Name, Max number available}
	 **/
	public Dictionary<string, int> GetUnlockedBuildingsAtBunkerLevel( int level ) {
		return GetUnlockedBuildingsAtGatingBuildingLevel( level, KEY_BUNKER );
	}
	/***
	 * Returns a dictionary of all buildings which are unlocked at the specified bunker level.
	 {Building Name, Max number available}
	 **/
	public Dictionary<string, int> GetUnlockedBuildingsAtGatingBuildingLevel( int level, string gatingBuildingName ) {
		// level is 1-based and must be at least 1. Returns the live dictionary for that exact
		// level, not a copy and not cumulative, or null above the list's length.
		if( mRequiredBuildingLevels.ContainsKey(gatingBuildingName) && mRequiredBuildingLevels[gatingBuildingName].Count >= level ) {
			return mRequiredBuildingLevels[gatingBuildingName][level-1];
		}
		return null;
	}

	/// <summary>
	/// currentAllowedBuildings is the limit at reached levels and maxEverBuildings the limit over
	/// all levels. For premium buildings only currentAllowedBuildings and currentBuildings are
	/// filled.
	/// </summary>
	public struct BuildingPrerequisite {
		public string requiredBuildingName;
		public int currentBuildings;
		public int currentAllowedBuildings;
		public int maxEverBuildings;
		public int nextRequiredBuildingLevel;
	}
}
