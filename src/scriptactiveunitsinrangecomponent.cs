/*
 * Base for script components that collect active units with a given definition name from the
 * attacker, defender, townsfolk and horde lists, in that order. The search can be limited to a
 * circle around a center cell. SetDistanceThreshold stores the radius squared, and a unit matches
 * when its squared cell distance from the center is within it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class ScriptActiveUnitsInRangeComponent : ScriptComponent
{
    protected World mWorld;
    protected Vector2 mDistanceThresholdCenter;
    protected float mDistanceThresholdSq;

    public ScriptActiveUnitsInRangeComponent(TorviVia.ScriptArguments args)
        : base(args)
    {
        mWorld = this.ScriptManager.World;

        SetDistanceThreshold(Vector2.zero, 0.0f);
    }

    protected void SetDistanceThreshold(Vector2 center, float distance)
    {
        mDistanceThresholdCenter = center;
        // A distance of zero or less means no limit, because the threshold becomes float.MaxValue;
        // the constructor uses this as the default. A distance of 5 admits units up to 25 squared
        // cells away.
        if (distance <= 0.0f)
        {
            mDistanceThresholdSq = float.MaxValue;
        }
        else
        {
            mDistanceThresholdSq = distance * distance;
        }
    }

    protected List<UnitBase> FindAllActiveUnitsByName(string unitName)
    {
        List<UnitBase> results = new List<UnitBase>();
        AddActiveUnitInListByName(mWorld.AttackerTroops.Units, results, unitName);
        AddActiveUnitInListByName(mWorld.DefenderTroops.Units, results, unitName);
        AddActiveUnitInListByName(mWorld.Townsfolk.Units, results, unitName);
        AddActiveUnitInListByName(mWorld.Horde.Units, results, unitName);

        return results;
    }

    protected void AddActiveUnitInListByName(List<UnitBase> list, List<UnitBase> results, string unitName)
    {
        foreach (UnitBase unit in list)
        {
            if (unit.EntityState.Active && unit.EntityDefinition.Name.Equals(unitName))
            {
                float distSq = (mDistanceThresholdCenter - unit.EntityState.CurrentCell).sqrMagnitude;
                if (distSq <= mDistanceThresholdSq)
                {
                    results.Add(unit);
                }
            }
        }
    }
}
