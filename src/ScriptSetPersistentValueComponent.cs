using UnityEngine;
using System;

using TorviVia;

/// <summary>
/// Component to set a value in the script value database
/// </summary>
public class ScriptSetPersistentValueComponent : ScriptComponent
{
    private string mKey;                    // key for the value
    private int mValue;                     // value

    public ScriptSetPersistentValueComponent(ScriptArguments args) : base(args)
    {
        mKey = Convert.ToString(args.Args[0]);
        mValue = Convert.ToInt32(args.Args[1]);
    }

    public override void Start()
    {
        ScriptManager.SetPersistentScriptVariable(mKey, mValue);
        Complete = true;        // done (we don't need to wait)
    }
}
