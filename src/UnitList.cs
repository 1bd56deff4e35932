using System;
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

/// <summary>
/// One list of units in the world (horde, defender or attacker troops, townsfolk). Units are made
/// through the unit factory, join the list's team, are updated each frame by UpdateEntities, and
/// leave on RemoveUnit or, once they ask to despawn, at the next ProcessDespawns. Units added
/// with deferred set join only after the running update, so a unit spawned while the list is
/// being updated (a biker zombie's death) does not change it mid-update.
/// </summary>
public class UnitList : MonoBehaviour
{
    public event Action<UnitBase, EventArgs> UnitAdded;
    public event Action<UnitBase, EventArgs> UnitRemoved;

    protected UnitFactory mUnitFactory;

    private List<UnitBase> mUnits = new List<UnitBase>();
    private List<UnitBase> mUpdateList = new List<UnitBase>();
    private List<KeyValuePair<UnitBase, UnitSpawnOptions>> mPendingAdds = new List<KeyValuePair<UnitBase, UnitSpawnOptions>>();
    private List<UnitBase> mDespawnQueue = new List<UnitBase>();

    /// <summary>
    /// Which list this is; the range queries filter on it and the team follows from it.
    /// </summary>
    public UnitCategory Category { get; set; }

    /// <summary>
    /// The team given to every unit added here; callers may give a unit another team afterwards.
    /// </summary>
    public EntityTeam Team
    {
        get { return GetTeam(Category); }
    }

    public List<UnitBase> Units
    {
        get { return mUnits; }
    }

    /// <summary>
    /// New units get deterministic volatile ids, so a raid and its replay number units alike.
    /// </summary>
    public bool UseDeterministicIds { get; set; }

    /// <summary>
    /// New units get volatile ids (used when deterministic ids are off).
    /// </summary>
    public bool UseVolatileIds { get; set; }

    protected virtual void Start()
    {
        mUnitFactory = World.GetInstance().UnitFactory;
    }

    public UnitBase AddUnit(UnitDefinition definition, EntityGroup group, Vector2 position, bool deferred = false, UnitSpawnOptions spawnOptions = UnitSpawnOptions.None)
    {
        UnitBase unit = mUnitFactory.CreateUnit(definition, position, group, NextUnitId());
        return AddCreatedUnit(unit, deferred, spawnOptions);
    }

    public UnitBase AddUnit(string name, int level, EntityGroup group, Vector2 position, bool deferred = false, UnitSpawnOptions spawnOptions = UnitSpawnOptions.None)
    {
        UnitBase unit = mUnitFactory.CreateUnit(name, level, position, group, NextUnitId());
        return AddCreatedUnit(unit, deferred, spawnOptions);
    }

    /// <summary>
    /// Adds an existing unit: it joins the list's team, becomes active and spawns.
    /// </summary>
    public UnitBase AddUnit(UnitBase unit, UnitSpawnOptions spawnOptions = UnitSpawnOptions.None)
    {
        mUnits.Add(unit);
        unit.Team = Team;
        unit.EntityState.Active = true;
        unit.DespawnRequested += Unit_DespawnRequested;
        unit.Spawn(spawnOptions);

        if (UnitAdded != null)
        {
            UnitAdded(unit, EventArgs.Empty);
        }
        return unit;
    }

    /// <summary>
    /// Takes the unit out of the list without destroying it. A unit not in the list is ignored.
    /// </summary>
    public void RemoveUnit(UnitBase unit)
    {
        if (mUnits.Remove(unit))
        {
            unit.DespawnRequested -= Unit_DespawnRequested;
            mDespawnQueue.Remove(unit);

            if (UnitRemoved != null)
            {
                UnitRemoved(unit, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Moves a unit of this list to the target list; a unit not in this list stays where it is.
    /// </summary>
    public void TransferUnit(UnitList target, UnitBase unit)
    {
        if (mUnits.Contains(unit))
        {
            RemoveUnit(unit);
            target.AddUnit(unit);
        }
    }

    /// <summary>
    /// Updates every unit, then adds the deferred units and removes those that asked to despawn.
    /// The units are updated from a copy, so units may leave or join during the update.
    /// </summary>
    public void UpdateEntities()
    {
        mUpdateList.Clear();
        mUpdateList.AddRange(mUnits);
        foreach (UnitBase unit in mUpdateList)
        {
            unit.UpdateEntity();
        }
        mUpdateList.Clear();

        if (mPendingAdds.Count > 0)
        {
            List<KeyValuePair<UnitBase, UnitSpawnOptions>> pendingAdds = new List<KeyValuePair<UnitBase, UnitSpawnOptions>>(mPendingAdds);
            mPendingAdds.Clear();
            foreach (KeyValuePair<UnitBase, UnitSpawnOptions> pair in pendingAdds)
            {
                AddUnit(pair.Key, pair.Value);
            }
        }

        ProcessDespawns();
    }

    /// <summary>
    /// Removes and destroys the units that raised DespawnRequested.
    /// </summary>
    public void ProcessDespawns()
    {
        if (mDespawnQueue.Count > 0)
        {
            List<UnitBase> despawned = new List<UnitBase>(mDespawnQueue);
            mDespawnQueue.Clear();
            foreach (UnitBase unit in despawned)
            {
                RemoveUnit(unit);
                DestroyUnit(unit);
            }
        }
    }

    /// <summary>
    /// Removes and destroys every unit, including deferred ones not yet added.
    /// </summary>
    public void Clear()
    {
        List<UnitBase> units = new List<UnitBase>(mUnits);
        mUnits.Clear();
        mDespawnQueue.Clear();
        foreach (UnitBase unit in units)
        {
            unit.DespawnRequested -= Unit_DespawnRequested;
            if (UnitRemoved != null)
            {
                UnitRemoved(unit, EventArgs.Empty);
            }
            DestroyUnit(unit);
        }

        foreach (KeyValuePair<UnitBase, UnitSpawnOptions> pair in mPendingAdds)
        {
            DestroyUnit(pair.Key);
        }
        mPendingAdds.Clear();
    }

    /// <summary>
    /// Removes and destroys the units of the Temporary entity type.
    /// </summary>
    public void ClearTemporaryEntities()
    {
        foreach (UnitBase unit in mUnits.FindAll(u => u.IsOfType(EntityType.Temporary)))
        {
            RemoveUnit(unit);
            DestroyUnit(unit);
        }
    }

    public int GetLivingUnitCount()
    {
        return mUnits.FindAll(u => u.EntityState.IsAlive).Count;
    }

    public int GetLivingUnitTotalHousingSpace()
    {
        int space = 0;
        foreach (UnitBase unit in mUnits)
        {
            if (unit.EntityState.IsAlive)
            {
                space += unit.EntityDefinition.HousingSpace;
            }
        }
        return space;
    }

    /// <summary>
    /// The first unit whose definition has this name, or null.
    /// </summary>
    public UnitBase FindFirstUnitWithName(string name)
    {
        return mUnits.Find(u => u.EntityDefinition.Name == name);
    }

    /// <summary>
    /// A new list of the units whose definition has this name (a unit type such as "Builder").
    /// </summary>
    public List<UnitBase> GetAllUnitsByType(string name)
    {
        return mUnits.FindAll(u => u.EntityDefinition.Name == name);
    }

    /// <summary>
    /// The lists whose team is exactly this team.
    /// </summary>
    public static UnitCategory GetFilterByEntityTeamSingle(EntityTeam team)
    {
        UnitCategory filter = 0;
        foreach (UnitCategory category in kCategories)
        {
            if (GetTeam(category) == team)
            {
                filter |= category;
            }
        }
        return filter;
    }

    /// <summary>
    /// The lists whose team is any of these teams.
    /// </summary>
    public static UnitCategory GetFilterByEntityTeams(EntityTeam teams)
    {
        UnitCategory filter = 0;
        foreach (UnitCategory category in kCategories)
        {
            if ((GetTeam(category) & teams) != 0)
            {
                filter |= category;
            }
        }
        return filter;
    }

    /// <summary>
    /// The lists whose team is none of these teams.
    /// </summary>
    public static UnitCategory GetInverseFilterByEntityTeams(EntityTeam teams)
    {
        return UnitCategory.All & ~GetFilterByEntityTeams(teams);
    }

    private static readonly UnitCategory[] kCategories = { UnitCategory.Horde, UnitCategory.DefenderTroops, UnitCategory.AttackerTroops, UnitCategory.Townsfolk };

    /// <summary>
    /// Attackers raid the town, defenders and townsfolk belong to it, the horde is its own side.
    /// </summary>
    private static EntityTeam GetTeam(UnitCategory category)
    {
        switch (category)
        {
            case UnitCategory.Horde:
                return EntityTeam.Horde;
            case UnitCategory.AttackerTroops:
                return EntityTeam.Raider;
            case UnitCategory.DefenderTroops:
            case UnitCategory.Townsfolk:
                return EntityTeam.Town;
            default:
                return 0;
        }
    }

    private UnitBase AddCreatedUnit(UnitBase unit, bool deferred, UnitSpawnOptions spawnOptions)
    {
        if (unit != null)
        {
            if (deferred)
            {
                mPendingAdds.Add(new KeyValuePair<UnitBase, UnitSpawnOptions>(unit, spawnOptions));
            }
            else
            {
                AddUnit(unit, spawnOptions);
            }
        }
        return unit;
    }

    private long NextUnitId()
    {
        IdManager idManager = World.GetInstance().IdManager;
        if (UseDeterministicIds)
        {
            return idManager.AssignDeterministicVolatileId();
        }
        if (UseVolatileIds)
        {
            return idManager.AssignVolatileId();
        }
        // 0 makes the unit take a fresh unique id in its Setup.
        return IdManager.ID_INVALID;
    }

    private void Unit_DespawnRequested(UnitBase unit, EventArgs e)
    {
        if (!mDespawnQueue.Contains(unit))
        {
            mDespawnQueue.Add(unit);
        }
    }

    private static void DestroyUnit(UnitBase unit)
    {
        unit.gameObject.SetActive(false);
        unit.EntityState.Active = false;
        Destroy(unit.gameObject);
    }
}
