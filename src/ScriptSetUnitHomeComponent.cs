/*
 * Sets the home of every active unit with a given name to the first world entity whose name
 * matches the second argument, and completes in Start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TorviVia;

public class ScriptSetUnitHomeComponent : ScriptActiveUnitsInRangeComponent
{
    private string mUnitName;
    private string mHomeBuilding;

    public ScriptSetUnitHomeComponent(ScriptArguments args) : base(args)
    {
        mUnitName = Convert.ToString(args.Args[0]);
        mHomeBuilding = Convert.ToString(args.Args[1]);
        // The optional cell position and distance need all of arguments 2 to 4; with fewer, no
        // threshold is set here.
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
        // find the target structure
        EntityBase structure = mWorld.FindFirstEntityWithName(mHomeBuilding);
        // If no structure matches, no unit is changed, and the step still completes.
        if (null != structure)
        {
            // find the unit(s)
            List<UnitBase> unitList = FindAllActiveUnitsByName(mUnitName);
            if (unitList.Count > 0)
            {
                foreach (UnitBase unit in unitList)
                {
                    // set it's home
                    unit.EntityState.Home = structure;
                }
            }
        }

        Complete = true;
    }
}
