/*
 * Waits until the bunker's stack top is a building of the configured type at or above a level,
 * guiding the player to move that building onto the bunker. While instances exist, the arrow
 * points at the first one until a building of that type is selected. Then the arrow hides and a
 * looping movement indicator runs from that instance to the bunker's stack top. End stops the
 * loop.
 */
using UnityEngine;
using System;
using TorviVia;
using System.Collections.Generic;

public class ScriptWaitOnMainWeaponComponent : ScriptComponent
{
	string mBuildingType;

	int mBuildingLevel;

	BuildingBase mBunkerTurret;

	List<BuildingBase> mBuildings;

	SelectBuilding mSelectBuilding;

	public ScriptWaitOnMainWeaponComponent(ScriptArguments args) : base(args)
	{
		mBuildingType = System.Convert.ToString(args.Args[0]);

		mBuildingLevel = System.Convert.ToInt32(args.Args[1]);

		// Also looked up here; Evaluate retries each frame while it is still missing.
		GameObject o = GameObject.Find("SelectBuilding");

		if(o)
		{
			mSelectBuilding = o.GetComponent<SelectBuilding>();
		}
	}

	public override void Evaluate()
	{
		if(mSelectBuilding == null)
		{
			GameObject o = GameObject.Find("SelectBuilding");
			if(o)
			{
				mSelectBuilding = o.GetComponent<SelectBuilding>();
			}
		}

		mBuildings = ScriptManager.BuildingList.GetBuildingInstances(mBuildingType);
		if(mBuildings.Count > 0 && mSelectBuilding != null)
		{
			// Selection is matched by type name only, so selecting any instance switches to the
			// movement loop, although the loop always starts from the first instance.
			if(mSelectBuilding.CurrentSelection == null || mSelectBuilding.CurrentSelection.EntityDefinition.Name != mBuildingType)
			{
				ScriptManager.ShowIndicator(mBuildings[0].gameObject, false);
				// Stops a loop left running from an earlier selection.
				if(ScriptManager.MovementIndicator.IsLooping)
				{
					ScriptManager.MovementIndicator.EndLoop();
				}
			}
			else
			{
				if(null != mSelectBuilding.CurrentSelection && mSelectBuilding.CurrentSelection.EntityDefinition.Name == mBuildingType)
				{
					if(!ScriptManager.MovementIndicator.IsLooping)
					{
						ScriptManager.MovementIndicator.Show(mBuildings[0], World.Instance.Bunker, UiMovementIndicator.EntityOptions.None, UiMovementIndicator.EntityOptions.TargetStackTop);
						ScriptManager.MovementIndicator.StartLoop();
					}
				}
				ScriptManager.HideIndicator();
			}
		}

		if(mBunkerTurret != null)
		{
			// Read again each frame so a building placed on the bunker after the first fetch is
			// seen.
			mBunkerTurret = World.Instance.Bunker.StackTop;
			if(!EvalutionCondition && ConditionComplete())
			{
				Complete = true;
				EvalutionCondition = true;
				ScriptManager.HideIndicator();
			}
		}
		else
		{
			// The turret is first fetched here while none is cached, so completion is checked from
			// the next frame.
			mBunkerTurret = World.Instance.Bunker.StackTop;
		}
	}

	bool ConditionComplete()
	{
		if (mBunkerTurret != null)
		{
			// Both name and level must match: with level 2, a level-1 building of the type on the
			// bunker does not complete the step.
			if (mBunkerTurret.EntityDefinition.Name == mBuildingType && mBunkerTurret.EntityDefinition.Level >= mBuildingLevel)
			{
				return true;
			}
		}

		return false;
	}

	public override void End()
	{
		ScriptManager.MovementIndicator.EndLoop();
	}
}
