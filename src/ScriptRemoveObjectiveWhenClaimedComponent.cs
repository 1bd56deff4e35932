/*
 * Waits until the objective named by the first argument has its last level complete and its reward
 * claimed, then removes it in End. The objective is looked up once in Start and cached for every
 * later Evaluate.
 */
using UnityEngine;
using System;

using TorviVia;

public class ScriptRemoveObjectiveWhenClaimedComponent : ScriptComponent
{
    private string mObjectiveKey;
    private Objective mObjective;

    public ScriptRemoveObjectiveWhenClaimedComponent(ScriptArguments args) : base(args)
    {
        mObjectiveKey = Convert.ToString(args.Args[0]);
    }

    public override void Start()
    {
        mObjective = ScriptManager.ObjectiveManager.FindObjectiveByKey(mObjectiveKey);
    }

    public override void Evaluate()
    {
        if (null != mObjective)
        {
            // Both conditions are needed, so a finished objective with an unclaimed reward keeps
            // this component running.
            Complete = mObjective.IsLastLevelComplete && mObjective.IsRewardClaimed;
        }
        else
        {
            Complete = true;    // if the objective doesn't exist it must have already been removed
        }
    }

    public override void End()
    {
        ScriptManager.ObjectiveManager.RemoveObjective(mObjectiveKey);
    }
}
