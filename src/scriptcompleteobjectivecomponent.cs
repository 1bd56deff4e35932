/*
 * Marks the objective with the given key complete when started. If the optional second argument is
 * true, it also claims the reward for the objective's current level and removes the objective. A
 * refresh is requested and the step completes even when no objective has that key.
 */
using System;
using UnityEngine;

//------------------------------------------------------------------------------
//	ScriptCompleteObjectiveComponent
//------------------------------------------------------------------------------
public class ScriptCompleteObjectiveComponent : ScriptComponent
{
	private string mObjectiveKey;
	private TorviVia.Objective mObjective;
	private bool mAutoclaim;
	
	public ScriptCompleteObjectiveComponent(TorviVia.ScriptArguments args) : base(args)
	{		
		mObjectiveKey = Convert.ToString(args.Args[0]);
		if(args.Args.Count > 1)
		{
			mAutoclaim = Convert.ToBoolean(args.Args[1]);
		}
	}

	public override void Start()
	{
		mObjective = ScriptManager.ObjectiveManager.FindObjectiveByKey( mObjectiveKey );
		
		if( mObjective != null )
		{
			mObjective.MarkAsComplete();
			if(mAutoclaim)
            {
				mObjective.ClaimRewardForLevel(mObjective.CurrentLevel);
				ScriptManager.ObjectiveManager.RemoveObjective(mObjectiveKey);
            }
		}
		
		ScriptManager.ObjectiveManager.RequestRefresh();
		Complete = true;

	}
}
