/*
 * Gives every active unit with a given name the agents of a named brain definition from the build
 * group, optionally limited by a distance threshold, and completes in Start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TorviVia;

public class ScriptSetUnitBrainComponent : ScriptActiveUnitsInRangeComponent
{
    private string mUnitName;
    private string mBrainName;

    public ScriptSetUnitBrainComponent(ScriptArguments args) : base(args)
    {
        mUnitName = Convert.ToString(args.Args[0]);
        mBrainName = Convert.ToString(args.Args[1]);
        // Location and distance are used only when arguments 2 to 4 are all present; for (unit,
        // brain, 10, 12, 3), center (10, 12) and distance 3 go to SetDistanceThreshold.
        if (args.Args.Count > 4)
        {
            float locX = Convert.ToSingle(args.Args[2]);
            float locY = Convert.ToSingle(args.Args[3]);
            float distanceFromTarget = Convert.ToSingle(args.Args[4]);
            SetDistanceThreshold(new Vector2(locX, locY), distanceFromTarget);
        }
    }

    public override void Start()
    {
        BrainDefinition def = BrainDefinitionsModel.Instance().GetDefinition(EntityGroup.Build, mBrainName);
        // An unknown brain name leaves all units unchanged, but the step still completes.
        if (null != def)
        {
            List<UnitBase> unitList = FindAllActiveUnitsByName(mUnitName);
            if (unitList.Count > 0)
            {
                foreach (UnitBase unit in unitList)
                {
                    unit.SetInitialAgents(def);
                }
            }
        }

        Complete = true;
    }
}
