/*
 * Shows or hides the first unit with a given name in Start and completes at once; a missing unit
 * or one that is not a UnitBase is left alone.
 */
using UnityEngine;
using System;

using TorviVia;

/// <summary>
/// Script component to show/hide a unit.
/// </summary>
public class ScriptSetUnitVisibleComponent : ScriptComponent
{
    private World mWorld;
    private string mUnitName;
    private bool mVisible;
    /// <summary>
    /// Optional third argument; false when absent.
    /// </summary>
    private bool mFade;

    public ScriptSetUnitVisibleComponent(ScriptArguments args) : base(args)
    {
        mWorld = ScriptManager.World;
        mUnitName = Convert.ToString(args.Args[0]);
        mVisible = Convert.ToBoolean(args.Args[1]);
        if (args.Args.Count > 2)
        {
            mFade = Convert.ToBoolean(args.Args[2]);
        }
    }

    public override void Start()
    {
        EntityBase unit = mWorld.FindFirstEntityWithName(mUnitName);
        if ((null != unit) && (unit is UnitBase))
        {
            // have to call Hide() to allow Show() to succeed
            UnitBase troop = unit as UnitBase;

            // set troop's pose alpha in transition
            if (mFade)
            {
                // With fading, alpha starts at the opposite end: 0 when showing, 1 when hiding.
                troop.UnitSpriteState.SetUnitAlphaValue(mVisible ? 0f : 1f);
            }
            else
            {
                // Without fading, alpha is set straight to its final value.
                troop.UnitSpriteState.SetUnitAlphaValue(mVisible ? 1f : 0f);
            }

            if (mVisible)
            {
                troop.Hide();
                troop.Show();
            }
            else
            {
                // This mirrors the show path: Show runs first, so the following Hide starts from a
                // shown state.
                troop.Show();
                troop.Hide();
            }
        }

        Complete = true;
    }
}
