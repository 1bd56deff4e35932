/*
 * Waits for an upgrade to start on a building of the named type that is still below a target
 * level. Evaluate searches each frame until such a building exists, then subscribes to its
 * upgrade-started event; End unsubscribes.
 */
using UnityEngine;
using TorviVia;

public class ScriptWaitOnBuildingUpgradStartedComponent : ScriptComponent
{
	string mBuildingName;

	int mTargetLevel;

	BuildingBase mBuilding;

	public ScriptWaitOnBuildingUpgradStartedComponent(ScriptArguments args) : base(args)
	{
		mBuildingName = System.Convert.ToString(args.Args[0]);

		mTargetLevel = System.Convert.ToInt32(args.Args[1]);
	}

	public override void Evaluate()
	{
		if(null == mBuilding)
		{
			// Only the first instance below the level is watched; once found, it is never
			// replaced.
			mBuilding = FindTargetBuilding();
			if(null != mBuilding)
			{
				mBuilding.EntityUpgradeStarted += new EntityBase.EntityUpgradeStartedEventHandler(Building_EntityUpgradeStarted);
			}
		}
	}

	public override void End()
	{
		if(null != mBuilding)
		{
			mBuilding.EntityUpgradeStarted -= new EntityBase.EntityUpgradeStartedEventHandler(Building_EntityUpgradeStarted);
		}
	}

	private BuildingBase FindTargetBuilding()
	{
		var buildings = ScriptManager.BuildingList.GetBuildingInstances(mBuildingName);
		if (buildings.Count > 0)
		{
			foreach(var building in buildings)
			{
				if (building.EntityDefinition.Level < mTargetLevel)
				{
					return building;
				}
			}
		}
		return null;
	}

	private void Building_EntityUpgradeStarted(EntityBase sender, EntityDefinition targetDefinition, System.EventArgs args)
	{
		// Completes only for an upgrade to the target level or above: with target 3, upgrading
		// from 1 to 2 does not complete, but 2 to 3 does.
		if(targetDefinition.Level >= mTargetLevel)
		{
			Complete = true;
		}
	}
}
