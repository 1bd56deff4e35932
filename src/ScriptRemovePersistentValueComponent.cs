using UnityEngine;
using System;

using TorviVia;

/// <summary>
/// Component to remove a value from script value database.
/// </summary>
public class ScriptRemovePersistentValueComponent : ScriptComponent
{
    private string mKey;                    // key for the value

    public ScriptRemovePersistentValueComponent(ScriptArguments args) : base(args)
    {
        mKey = Convert.ToString(args.Args[0]);
    }

    public override void Start()
    {
        ScriptManager.RemovePersistentScriptVariable(mKey);
        Complete = true;        // done (we don't need to wait)
    }
}
