/*
 * Holds one shared store of brain definitions, keyed first by entity group and then by name.
 * ParseBrainDefinitionsJson replaces the store from a raw list and builds four definitions for
 * each named entry, one per group prefix. GetDefinition looks one up, so parsing must run before
 * lookups find anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BrainDefinitionsModel
{
    private Dictionary<EntityGroup, Dictionary<string, BrainDefinition>> mDefinitions = new Dictionary<EntityGroup, Dictionary<string, BrainDefinition>>();

    private BrainDefinitionsModel()
    {

    }

    private static BrainDefinitionsModel mInstance = null;
    public static BrainDefinitionsModel Instance()
    {
        if (mInstance == null)
        {
            mInstance = new BrainDefinitionsModel();
        }
        return mInstance;
    }

	public void ParseBrainDefinitionsJson(List<object> definitions)
	{
        // Clearing comes first, so a duplicate name below makes Dictionary.Add throw before the
        // groups are re-added, which leaves the store empty.
        mDefinitions.Clear();
        Dictionary<string, BrainDefinition> buildDefs = new Dictionary<string, BrainDefinition>();
        Dictionary<string, BrainDefinition> raiderDefs = new Dictionary<string, BrainDefinition>();
        Dictionary<string, BrainDefinition> raideeDefs = new Dictionary<string, BrainDefinition>();
        Dictionary<string, BrainDefinition> defenderDefs = new Dictionary<string, BrainDefinition>();

        if (null != definitions)
        {
            foreach (object definition in definitions)
            {
                Dictionary<string, object> def = definition as Dictionary<string, object>;
                if (def != null)
                {
                    object value = null;
                    // Entries that are not dictionaries, or whose name is missing or null, are
                    // skipped in every group.
                    def.TryGetValue("name", out value);

                    if (null != value)
                    {
                        string name = Convert.ToString(value);
                        buildDefs.Add(name, new BrainDefinition(def, "build"));
                        raiderDefs.Add(name, new BrainDefinition(def, "raider"));
                        raideeDefs.Add(name, new BrainDefinition(def, "raidee"));
                        // The Defend group reads keys such as "defendstrategy", not
                        // "defenderstrategy".
                        defenderDefs.Add(name, new BrainDefinition(def, "defend"));
                    }
                }
            }
        }

        mDefinitions.Add(EntityGroup.Build, buildDefs);
        mDefinitions.Add(EntityGroup.Raider, raiderDefs);
        mDefinitions.Add(EntityGroup.Raidee, raideeDefs);
        mDefinitions.Add(EntityGroup.Defend, defenderDefs);
	}

    /// <summary>
    /// Returns null when the group was never filled or the name is absent, for instance before the
    /// first parse.
    /// </summary>
    public BrainDefinition GetDefinition(EntityGroup group, string name)
    {
        BrainDefinition result = null;

        Dictionary<string, BrainDefinition> defs = null;
        mDefinitions.TryGetValue(group, out defs);

        if (defs != null)
        {
            defs.TryGetValue(name, out result);
        }

        return result;
    }
};
