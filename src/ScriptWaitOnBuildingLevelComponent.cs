/*
 * Waits until a building of the configured type reaches a target level or, in bunker-weapon mode,
 * until the bunker's stack top does. Start optionally takes an objective indicator, finds the
 * selection controller and points the thread's objective at the building type. Each frame Evaluate
 * picks the indicator target: the building itself when something else or nothing is selected, the
 * upgrade or finish button when it is selected, or the switch-to-stacked button when its stack
 * base is selected. The target feeds the arrow, the objective indicator or both, and
 * ConditionComplete sets Complete once, guarded by EvalutionCondition.
 */
using UnityEngine;
using TorviVia;

public class ScriptWaitOnBuildingLevelComponent : ScriptComponent
{
	BuildingBase mIndicatorBuilding;

	string mBuildingType;

	int mBuildingLevel;

	bool mShowObjectiveIndicator;

	SelectBuilding mSelectBuilding;

	UiIndicator mObjectiveIndicator;

	bool mBunkerWeapon;

	bool mShowIndicatorArrow;

	Objective mObjective;

	public ScriptWaitOnBuildingLevelComponent(ScriptArguments args) : base(args)
	{
		// Arguments are the type name, target level and objective-indicator flag, which are
		// required, then an optional arrow flag at index 3 and bunker-weapon flag at index 4.
		mBuildingType = System.Convert.ToString(args.Args[0]);

		mBuildingLevel = System.Convert.ToInt32(args.Args[1]);

		mShowObjectiveIndicator = System.Convert.ToBoolean(args.Args[2]);

		mShowIndicatorArrow = false;
        if (args.Args.Count > 3)
        {
            mShowIndicatorArrow = System.Convert.ToBoolean(args.Args[3]);
        }

		if(args.Args.Count > 4)
		{
			mBunkerWeapon = System.Convert.ToBoolean(args.Args[4]);
		}

		mObjectiveIndicator = null;
	}

	public override void Start()
	{
		if(mShowObjectiveIndicator)
		{
			mObjectiveIndicator = ScriptManager.GetObjectiveIndicator(this);
		}

		GameObject o = GameObject.Find("SelectBuilding");

	    if(o)
	    {
	        mSelectBuilding = o.GetComponent<SelectBuilding>();
	    }

		mObjective = ScriptManager.ObjectiveManager.FindObjectiveByThread(this.Args.ScriptThread);
		if(mObjective != null)
		{
			mObjective.ObjectiveDestination = new ObjectiveDestination(ObjectiveDestinationType.Building, mBuildingType, -1);
		}
	}

	public override void Evaluate()
	{
		GameObject target = null;

		if(mShowObjectiveIndicator || mShowIndicatorArrow)
		{
			if(mIndicatorBuilding == null)
			{
				// Once found, the building is cached and not searched again, so it stays the
				// target even after it upgrades.
				mIndicatorBuilding = FindIndicatorBuilding();
			}

			if(mIndicatorBuilding != null)
			{
				if(mSelectBuilding == null)
				{
					GameObject o = GameObject.Find("SelectBuilding");
					if(o)
					{
						mSelectBuilding = o.GetComponent<SelectBuilding>();
					}
				}

				if(mSelectBuilding != null)
				{
					// Selected building: point at whichever of the upgrade or finish buttons is
					// active, preferring the upgrade button.
					if(mSelectBuilding.CurrentSelection == mIndicatorBuilding)
					{
						// find the upgrade button since this should be the most common situation
	                    ScmUpgradeButton upButton = mSelectBuilding.SelectionContextMenu.GetComponentInChildren<ScmUpgradeButton> ();
	                    ScmFinishButton finishButton = mSelectBuilding.SelectionContextMenu.GetComponentInChildren<ScmFinishButton> ();
						if (upButton != null && upButton.gameObject.activeInHierarchy)
						{
							target = upButton.gameObject;
						}
						else if(finishButton != null && finishButton.gameObject.activeInHierarchy)
						{
							target = finishButton.gameObject;
						}
						else
						{
							// With neither button active, nothing is indicated while the menu is
							// open.
							target = null;
						}
					}
					else if (mIndicatorBuilding.StackBase != null && mSelectBuilding.CurrentSelection == mIndicatorBuilding.StackBase)
					{
						ScmSwitchToStackedBuildingButton b = mSelectBuilding.SelectionContextMenu.GetComponentInChildren<ScmSwitchToStackedBuildingButton> ();
						if (b != null && b.gameObject.activeInHierarchy)
						{
							target = b.gameObject;
						}
					}
					else
					{
						// Any other selection, or none, points at the building itself so the
						// player selects it.
						target = mIndicatorBuilding.gameObject;
					}
				}
			}

			if(mShowIndicatorArrow)
			{
				// The target may be null here, for example when no instance is below the level or
				// no selection controller exists.
				ScriptManager.ShowIndicator(target, false);
			}
			if(mShowObjectiveIndicator)
			{
				mObjectiveIndicator.TargetObject = target;
			}
		}

		if(!EvalutionCondition && ConditionComplete())
		{
			Complete = true;
			EvalutionCondition = true;
		}
	}

	BuildingBase FindIndicatorBuilding()
	{
		if(!mBunkerWeapon)
		{
			var buildings = ScriptManager.BuildingList.GetBuildingInstances(mBuildingType);
			if (buildings.Count > 0)
			{
				foreach(var building in buildings)
				{
					// Returns the first instance still below the target level; with target 3 and
					// instances at levels 3 and 2, the level-2 one is chosen.
					if (building.EntityDefinition.Level < mBuildingLevel)
					{
						return building;
					}
				}
			}
		}
		else
		{
			var building = ScriptManager.BuildingList.FindBunker();
			if(null != building)
			{
				// In bunker mode the indicator follows whatever building is on top of the bunker
				// stack, whatever its type.
				return building.StackTop;
			}
		}
		return null;
	}

	bool ConditionComplete()
	{
		if(!mBunkerWeapon)
		{
			var buildings = ScriptManager.BuildingList.GetBuildingInstances(mBuildingType);
			if (buildings.Count > 0)
			{
				foreach(var building in buildings)
				{
					// Any single instance at or above the level completes the step, even while
					// others are lower.
					if (building.EntityDefinition.Level >= mBuildingLevel)
					{
						return true;
					}
				}
			}
		}
		else
		{
			var building = ScriptManager.BuildingList.FindBunker();
			if(null != building && null != building.StackTop)
			{
				// Bunker mode compares only the stack top's level; the building type is not
				// checked.
				return building.StackTop.Level >= mBuildingLevel;
			}
		}
		return false;
	}

	public override void End()
	{
		if(mObjectiveIndicator != null)
		{
			mObjectiveIndicator.TargetObject = null;
			ScriptManager.ReleaseObjectiveIndicator(this);
		}
		// The arrow is hidden even when only the objective indicator was used.
		ScriptManager.HideIndicator();
	}
}
