/*
 * Keeps the buildings and units with positive aggro strength in one list, strongest first, rebuilt
 * from the world's buildings and its attacker, defender and horde troops. While activated it
 * listens for adds and removes on those collections. Those handlers only set a flag, so many
 * changes in one frame cause a single rebuild in the next Update. With the aggro debug mode on,
 * Update also draws a marker and an aggro-radius circle per entry, shading from red for the
 * strongest toward green.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AggroList : ActivatedBehavior
{
    private bool mRebuildRequested = false;
    private List<EntityBase> mEntities = new List<EntityBase>();

    public AggroList()
    {
    }

    override protected void OnActivated()
    {
        // Rebuilding before subscribing makes the list current at activation, including changes
        // that happened while deactivated.
        RebuildAggroList();

        World world = World.GetInstance();
        world.BuildingList.BuildingAdded += OnBuildingAddedOrRemoved;
        world.BuildingList.BuildingRemoved += OnBuildingAddedOrRemoved;
        world.AttackerTroops.UnitAdded += OnUnitAddedOrRemoved;
        world.AttackerTroops.UnitRemoved += OnUnitAddedOrRemoved;
        world.DefenderTroops.UnitAdded += OnUnitAddedOrRemoved;
        world.DefenderTroops.UnitRemoved += OnUnitAddedOrRemoved;
        world.Horde.UnitAdded += OnUnitAddedOrRemoved;
        world.Horde.UnitRemoved += OnUnitAddedOrRemoved;
    }

    /// <summary>
    /// Must remove exactly the handlers OnActivated added, or a deactivated list keeps receiving
    /// events.
    /// </summary>
    override protected void OnDeactivated()
    {
        World world = World.GetInstance();
        world.BuildingList.BuildingAdded -= OnBuildingAddedOrRemoved;
        world.BuildingList.BuildingRemoved -= OnBuildingAddedOrRemoved;
        world.AttackerTroops.UnitAdded -= OnUnitAddedOrRemoved;
        world.AttackerTroops.UnitRemoved -= OnUnitAddedOrRemoved;
        world.DefenderTroops.UnitAdded -= OnUnitAddedOrRemoved;
        world.DefenderTroops.UnitRemoved -= OnUnitAddedOrRemoved;
        world.Horde.UnitAdded -= OnUnitAddedOrRemoved;
        world.Horde.UnitRemoved -= OnUnitAddedOrRemoved;
    }

    void Update()
    {
        if (mRebuildRequested)
            RebuildAggroList();

        if (DebugLineManager.sDefendMode.Aggro)
        {
            // Each entry gets an equal step of green: with 4 entries the greens are 0, 0.25, 0.5
            // and 0.75. With no entries the step is infinite, but the loop body never runs.
            float colorStep = 1.0f / mEntities.Count;
            float greenVal = 0.0f;
            foreach (EntityBase entity in Entities)
            {
                float r = 1.0f - greenVal;
                float g = greenVal;
                Color debugColor = new Color(r, g, 0.0f);

                Vector2 entityCenter;
                // A building on a stack is marked at its stack base's center cell instead of its
                // own.
                if (entity.IsOfType(EntityType.Building))
                {
                    BuildingBase building = entity as BuildingBase;
                    if (building.StackBase == null)
                        entityCenter = entity.EntityState.CenterCell;
                    else
                        entityCenter = building.StackBase.EntityState.CenterCell;
                }
                else
                {
                    entityCenter = entity.EntityState.CenterCell;
                }

                DebugLineUtil.DrawDebugMarkerInGridSpace(entityCenter, 0.8f, debugColor);
                DebugLineUtil.DrawDebugCircleInGridSpace(entityCenter, entity.EntityState.CurrentAggroRadius, debugColor);
                greenVal += colorStep;
            }
        }
    }

    void OnBuildingAddedOrRemoved(BuildingList sender, BuildingBase building)
    {
        mRebuildRequested = true;
    }

    void OnUnitAddedOrRemoved(UnitBase unit, EventArgs e)
    {
        mRebuildRequested = true;
    }

    public void RebuildAggroList()
    {
        mEntities.Clear();
        
        World world = World.GetInstance();

        foreach (BuildingBase building in world.BuildingList.Buildings)
        {
            // Leaves out buildings stacked on a bunker. Unstacked buildings and those stacked on
            // anything else are added.
            if (building.StackBase == null || !building.StackBase.IsOfType(EntityType.Bunker))
            {
                AddEntityToAggroList(building);
            }
        }

        foreach (UnitBase unit in world.AttackerTroops.Units)
        {
            AddEntityToAggroList(unit);
        }

        foreach (UnitBase unit in world.DefenderTroops.Units)
        {
            AddEntityToAggroList(unit);
        }

        foreach (UnitBase unit in world.Horde.Units)
        {
            AddEntityToAggroList(unit);
        }

        mRebuildRequested = false;
    }

    /// <summary>
    /// Keeps the list sorted by descending aggro strength. The index moves past every strictly
    /// stronger entry, so a newcomer lands before equal ones: with strengths [5,3,3], adding a 3
    /// inserts at index 1. Strength of zero or less is never added.
    /// </summary>
    void AddEntityToAggroList(EntityBase entity)
    {
        if (entity.EntityDefinition.AggroStrength > 0)
        {
            int insertionIdx = 0;
            foreach (EntityBase vulnerability in mEntities)
            {
                if (entity.EntityDefinition.AggroStrength < vulnerability.EntityDefinition.AggroStrength)
                    ++insertionIdx;
                else
                    break;
            }
            mEntities.Insert(insertionIdx, entity);
        }
    }

    public List<EntityBase> Entities
    {
        get { return mEntities; }
    }
}
