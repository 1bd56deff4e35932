using UnityEngine;
using System;
using TorviVia;

/// <summary>
/// Script component to spawn a unit.
/// </summary>
public class ScriptSpawnTemporaryUnitComponent : ScriptComponent
{
    private World mWorld;
    private string mUnitName;
    private int mCellX;
    private int mCellY;
    private string mUnitList;

    public ScriptSpawnTemporaryUnitComponent(ScriptArguments args) : base(args)
    {
        mWorld = ScriptManager.World;
        mUnitName = Convert.ToString(args.Args[0]);
        mCellX = Convert.ToInt32(args.Args[1]);
        mCellY = Convert.ToInt32(args.Args[2]);

        if (args.Args.Count > 3)
        {
            mUnitList = Convert.ToString(args.Args[3]);
        }
    }

    public override void Start()
    {
        // NOTE: adding this parameter to allow script values to be specified for these lists, for now script users should realize that in Campaign they need to use "Horde"
        #region Spawn Unit

        UnitList listToUse;
        switch (mUnitList)
        {
            case "Horde":
                listToUse = mWorld.Horde;
                break;

            case "DefenderTroops":
                listToUse = mWorld.DefenderTroops;
                break;

            case "AttackerTroops":
            // A missing or unknown list name falls back to AttackerTroops.
            default:
                listToUse = mWorld.AttackerTroops;
                break;
        }

        // The unit is added in the Defend group, whatever the list.
        listToUse.AddUnit(mUnitName, 1, EntityGroup.Defend, new Vector2(mCellX, mCellY), false, UnitSpawnOptions.PlaySpawnSfx);

        #endregion

        Complete = true;        // done (we don't need to wait)
    }
}
