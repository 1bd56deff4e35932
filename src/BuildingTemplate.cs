using System.Collections.Generic;

/// <summary>
/// This class represents the generic building that may contain multiple levels
/// </summary>
public class BuildingTemplate
{
	
	private string mName;
	private List<BuildingDefinition> mBuildingDefinitions;
	
	public List<BuildingDefinition> BuildingDefinitions
	{
		get { return mBuildingDefinitions; }
		set { mBuildingDefinitions = value; }
	}
	
	public string Name
	{
		get { return mName; }
		set { mName = value; }
	}
	
	public BuildingTemplate (string name)
	{
		BuildingDefinitions = new List<BuildingDefinition>();
		Name = name;
	}
	
	/// <summary>
	/// Find the definition that corresponds to the given level
	/// </summary>
	public BuildingDefinition FindDefinitionByLevel(int level)
	{
		BuildingDefinition found = null;
		
		// Returns the first definition at that level, or null if none matches.
		foreach (BuildingDefinition definition in mBuildingDefinitions) {
			if (definition.Level == level) {
				found = definition;
				break;
			}
		}
		
		return found;
	}
	
	/// <summary>
	/// Get the hihest level definition!
	/// </summary>
	public BuildingDefinition FindDefinitionForMaxLevel() {
		BuildingDefinition found = null;
		int highestLevel = -1;
		
		// Levels below 0 are never chosen, so a template whose definitions all have negative
		// levels returns null.
		foreach (BuildingDefinition definition in mBuildingDefinitions) {
			if (definition.Level > highestLevel) {
				found = definition;
				highestLevel = definition.Level;
			}
		}
		
		return found;
	}
}
