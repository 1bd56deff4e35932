using UnityEngine;
using System;

using TorviVia;

/// <summary>
/// Component that loops the pointer until the value in the database hits zero.
/// </summary>
class ScriptStartTapPointsLoop : ScriptShowTapPoints
{
    protected string mScriptVariableName;

    public ScriptStartTapPointsLoop(ScriptArguments args) : base(args)
    {
        mScriptVariableName = Convert.ToString(args.Args[0]);
    }

    public override void Start()
    {
        base.Start();

        if (null != mMovementIndicator)
        {
            mMovementIndicator.StartLoop();
        }
    }

    protected override bool ConditionComplete()
    {
        // Checked every tick, so setting the variable to 0 elsewhere ends the loop.
        return 0 == ScriptManager.GetScriptVariable(mScriptVariableName);
    }

    public override void End()
    {
        base.End();

        if (null != mMovementIndicator)
        {
            mMovementIndicator.EndLoop();
        } 
    }

    protected override int GetMinimumArgsCount()
    {
        // add 1 for the variable name
        return base.GetMinimumArgsCount() + 1;
    }

    protected override int GetPointsArgsOffset()
    {
        // the points come after the script variable name
        return base.GetPointsArgsOffset() + 1;
    }
}
