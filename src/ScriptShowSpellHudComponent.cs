using UnityEngine;
using System;
using System.Collections.Generic;

using TorviVia;

/// <summary>
/// Component to show the spell hud.
/// </summary>
public class ScriptShowSpellHudComponent : ScriptComponent
{
    /// <summary>
    /// Slots the given spells into the defense spell HUD. An empty arg list passes an empty list.
    /// </summary>
    private List<string> mSpellNames;   // 0:N spell names to see in the hud

    public ScriptShowSpellHudComponent(ScriptArguments args)
        : base(args)
    {
        mSpellNames = new List<string>();
        if (args.Args.Count > 0)
        {
            foreach (object item in args.Args)
            {
                string spellName = Convert.ToString(item);
                mSpellNames.Add(spellName);
            }
        }
    }

    public override void Start()
    {
        World.Instance.ScriptManager.BuildMode.SpellManager.SlotDefenseSpells(mSpellNames);
        Complete = true;        // done (we don't need to wait)
    }
}
