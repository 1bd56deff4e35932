using UnityEngine;
using System;

using TorviVia;

/// <summary>
/// Component to set a volatile variable in the script value database.
/// NOTE: ONLY available in the tutorial. This only gets wiped out in the Tutorial.
/// </summary>
public class TutorialSetVolatileValueComponent : ScriptComponent
{
    private string mKey;                    // key for the value
    private int mValue;                     // value

    public TutorialSetVolatileValueComponent(ScriptArguments args) : base(args)
    {
        mKey = Convert.ToString(args.Args[0]);
        mValue = Convert.ToInt32(args.Args[1]);
    }

    public override void Start()
    {
        ScriptManager.SetVolatileScriptVariable(mKey, mValue);
        Complete = true;        // done (we don't need to wait)
    }
}
