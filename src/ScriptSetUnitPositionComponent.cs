/*
 * Moves the first entity with the given name to a grid cell, optionally playing its spawn sound.
 * Evaluate retries on each call until such a unit exists.
 */
using UnityEngine;
using System;

using TorviVia;

/// <summary>
/// Script component to set the position of a unit (typically to pop them out of a building).
/// </summary>
public class ScriptSetUnitPositionComponent : ScriptComponent
{
    private World mWorld;
    private string mUnitName;
    private int mCellX;
    private int mCellY;
    private bool mPlaySpawnSfx;

    public ScriptSetUnitPositionComponent(ScriptArguments args) : base(args)
    {
        mWorld = ScriptManager.World;
        mUnitName = Convert.ToString(args.Args[0]);
        mCellX = Convert.ToInt32(args.Args[1]);
        mCellY = Convert.ToInt32(args.Args[2]);

        // The fourth argument is optional, and the sound plays only when it is true.
        mPlaySpawnSfx = false;
        if (args.Args.Count > 3)
        {
            mPlaySpawnSfx = Convert.ToBoolean(args.Args[3]);
        }
    }

    public override void Evaluate()
    {
        // This guard makes the move happen once, even if Evaluate is called after completion.
        if (!Complete)
        {
            EntityBase unit = mWorld.FindFirstEntityWithName(mUnitName);
            // An entity with this name that is not a UnitBase is skipped, and the step keeps
            // waiting.
            if ((null != unit) && (unit is UnitBase))
            {
                UnitBase troop = unit as UnitBase;
                troop.EntityState.CurrentCell = new Vector2(mCellX, mCellY);

                if (mPlaySpawnSfx)
                {
                    SundownAudioManager.Instance.PlayUnitSpawnSfx(troop);
                }

                Complete = true;
            }
        }
    }
}
