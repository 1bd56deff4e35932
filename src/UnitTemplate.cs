/*
 * Groups all UnitDefinitions that share one unit name, normally one per level, and returns the
 * definition for a given level or for the top level.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitTemplate
{
    private string mName;
    private List<UnitDefinition> mUnitDefinitions;

    public UnitTemplate(string name)
    {
        UnitDefinitions = new List<UnitDefinition>();
        Name = name;
    }

    /// <summary>
    /// Scans every definition. With duplicate levels the last one in the list wins, and a missing
    /// level gives null.
    /// </summary>
    public UnitDefinition FindDefinitionByLevel(int level)
    {
        UnitDefinition result = null;
    	foreach (var def in mUnitDefinitions) {
			if(def.Level == level) {
				result = def;
			}
		}
	    return result;
    }

    /// <summary>
    /// Returns null for an empty list. On tied top levels the earliest one stays, because the test
    /// is strictly greater.
    /// </summary>
    public UnitDefinition GetHighestLevelDefinition()
    {
        UnitDefinition result = null;
        foreach (var def in mUnitDefinitions) {
            if (result == null || def.Level > result.Level) {
                result = def;
            }
        }
        return result;
    }   

    public List<UnitDefinition> UnitDefinitions
    {
        get { return mUnitDefinitions; }
        set { mUnitDefinitions = value; }
    }

    public string Name
    {
        get { return mName; }
        set { mName = value; }
    }
}
