/*
 * Waits until the player selects the first building of the configured type, with the info
 * indicator on that building until then. Evaluate polls the building list until an instance
 * appears, then tests the selection each frame; on success it sets Complete once, guarded by
 * EvalutionCondition, and clears the indicator.
 */
using UnityEngine;
using TorviVia;
using System;

public class ScriptWaitOnBuildingSelectedComponent : ScriptComponent
{
	BuildingBase mBuilding = null;

	string mBuildingType;

	SelectBuilding mSelectBuilding;

	UiIndicator mIndicator;

	public ScriptWaitOnBuildingSelectedComponent(ScriptArguments args) : base(args)
	{
		mBuildingType = Convert.ToString(args.Args[0]);
	}

	public override void Start()
	{
		mIndicator = ScriptManager.GetInfoIndicator(this);

		GameObject o = GameObject.Find("SelectBuilding");

	    if(o)
	    {
	        mSelectBuilding = o.GetComponent<SelectBuilding>();
			// Clearing the selection stops a selection made before this step from counting.
			mSelectBuilding.ClearSelection();
	    }
	}

	public override void Evaluate()
	{
		if(mBuilding != null)
		{
			if(!EvalutionCondition)
			{
				if(ConditionComplete())
				{
					EvalutionCondition = true;
					Complete = true;
					mIndicator.TargetObject = null;
				}
				else
				{
					mIndicator.TargetObject = mBuilding.gameObject;
				}
			}
		}
		else
		{
			var buildings = ScriptManager.BuildingList.GetBuildingInstances(mBuildingType);
			if (buildings.Count > 0)
			{
				// Only the first instance is tracked, even if several exist.
				mBuilding = buildings[0];
			}
		}
	}

	bool ConditionComplete()
	{
		if(mBuilding && null != mSelectBuilding && null != mSelectBuilding.CurrentSelection)
		{
			if(mBuilding.IsCurrentlyStackedTop())
			{
				// When the building is on top of a stack, selecting any building whose stack top
				// is it counts, such as the stack's base.
				return mSelectBuilding.CurrentSelection.StackTop == mBuilding;
			}
			else
			{
				return mSelectBuilding.CurrentSelection == mBuilding;
			}
		}
		return false;
	}

	public override void End()
	{
		mIndicator.TargetObject = null;
		ScriptManager.ReleaseInfoIndicator(this);
	}
}
