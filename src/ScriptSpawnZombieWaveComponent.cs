using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

/// <summary>
/// Enrages existing horde units, spawns a wave and may wait for all of them to die. Args are cell
/// x, cell y, count, wait flag and an optional zombie name, "ZombieMale" by default.
/// </summary>
public class ScriptSpawnZombieWaveComponent : ScriptComponent
{
    private Vector2 mCell;
    private int mCount;
    private bool mWaitForFinish;
    private string mZombieName;
    private List<UnitBase> mZombiesInWave;

    public ScriptSpawnZombieWaveComponent(ScriptArguments args) : base(args)
    {
        mCell = new Vector2();
        mCell.x = Convert.ToSingle(args.Args[0]);
        mCell.y = Convert.ToSingle(args.Args[1]);
        mCount = Convert.ToInt32(args.Args[2]);
        mWaitForFinish = Convert.ToBoolean(args.Args[3]);
        mZombieName = "ZombieMale";
        if (args.Args.Count > 4)
        {
            mZombieName = Convert.ToString(args.Args[4]);
        }
        mZombiesInWave = new List<UnitBase>();
    }

    public override void Start()
    {
        // Put the game into build mode so that the spawned zombies behave (otherwise they attack the town)
        ScriptManager.BuildMode.State = BuildModeBase.BuildState.PushGameplay;

        // Start by enraging any zombies that are already alive
        mZombiesInWave.Clear();
        foreach (UnitBase unit in ScriptManager.World.Horde.Units)
        {
            mZombiesInWave.Add(unit);
            unit.EntityState.Enrage();
        }

        // Spawn more units
        Vector2 offset = new Vector2();
        for (int i = 0; i < mCount; i++)
        {
            UnitDefinition definition = GetZombieDefinition();  // get the zombie unit definition by name

            // random position to spawn
            offset.x = ScriptManager.World.AIEngine.RandomRange(-1f, 1f);
            offset.y = ScriptManager.World.AIEngine.RandomRange(-1f, 1f);
            Vector2 cellPos = ScriptManager.World.ClampPointInsideWorld(mCell + offset);
            cellPos = ScriptManager.World.ClampPointOutsideWall(cellPos);

            // add the unit.  This returns the instance we just spawned
            UnitBase unit = ScriptManager.World.Horde.AddUnit(definition, EntityGroup.Build, cellPos, false,
                UnitSpawnOptions.PlaySpawnSfx);

            // make it attack town and raider troops
            unit.TeamsAggressiveAgainst = EntityTeam.Raider | EntityTeam.Town;

            // enrage it
            unit.EntityState.Enrage();

            mZombiesInWave.Add(unit);
        }

        // Sync up health bar indicators with the zombies in the wave
        for (int i = 0; i < mZombiesInWave.Count; i++)
        {
            if (i < ScriptManager.ZombieIndicators.Count)
            {
                UiUnitIndicator indicator = ScriptManager.ZombieIndicators[i];
                // Indicators already pointing at the same unit are left untouched.
                if (indicator.TargetObject != mZombiesInWave[i].gameObject)
                {
                    indicator.SetGenericZombieIcon();
                    indicator.TargetObject = mZombiesInWave[i].gameObject;
                }
            }
        }
    }

    public override void Evaluate()
    {
        bool killedAllZombies = true;
        foreach (UnitBase unit in mZombiesInWave)
        {
            if (unit.EntityState.Active && unit.EntityState.IsAlive)
            {
                killedAllZombies = false;
            }
        }

        // && binds before ||, so with the wait flag off this completes on the first Evaluate,
        // kills or not.
        if ((!EvalutionCondition) && killedAllZombies || !mWaitForFinish)
        {
            EvalutionCondition = true;
            Complete = true;        // done (we don't need to wait)
        }
    }

    private UnitDefinition GetZombieDefinition()
    {
        UnitTemplate zombieTemplate = UnitTemplateModel.Instance().GetTemplateByName(mZombieName);
        if (null != zombieTemplate)
        {
            // Always level 1 of the template; an unknown name falls back to ZombieMale.
            return zombieTemplate.FindDefinitionByLevel(1);
        }

        // fall back to the default zombie
        zombieTemplate = UnitTemplateModel.Instance().GetTemplateByName("ZombieMale");
        if (null != zombieTemplate)
        {
            return zombieTemplate.FindDefinitionByLevel(1);
        }

        return null;
    }

    public override void End()
    {
    }
}
