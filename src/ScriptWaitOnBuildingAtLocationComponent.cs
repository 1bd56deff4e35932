/*
 * Waits until a building of the given type stands, no longer moving, on a target grid cell, and
 * guides the player there in the meantime. The constructor reads the type and cell and clones the
 * move skirt. Each Evaluate sets a snap location on the first instance of that type. It then
 * either hides the guides when that type isn't selected, or shows a looping movement indicator and
 * the skirt at the target. Completion is checked separately over every instance. End destroys the
 * skirt clone, stops the loop and clears the snap.
 */
using System;
using UnityEngine;
using TorviVia;

public class ScriptWaitOnBuildingAtLocationComponent : ScriptComponent 
{
	//------------------------------------
	// Member Varaibles
	//------------------------------------
	private string mBuildingType;
	private System.Collections.Generic.List<BuildingBase> mBuildings;
	private SelectBuilding mSelectBuilding;
	private Vector2 mTargetPosition;
	private Vector2 mSnapTolerance;
	private MoveSkirt mMoveSkirt;

	public ScriptWaitOnBuildingAtLocationComponent(ScriptArguments args) : base(args)
	{
		mBuildingType = Convert.ToString(args.Args[0]);
		// Arguments 1 and 2 are the target cell's x and y, so '12' and '7' give (12,7).
		mTargetPosition = new Vector2(Convert.ToInt32(args.Args[1]), Convert.ToInt32(args.Args[2]));

		GameObject selectBuildingObject = GameObject.Find("SelectBuilding");
		if(selectBuildingObject)
		{
			mSelectBuilding = selectBuildingObject.GetComponent<SelectBuilding>();
		}

		MoveSkirt moveSkirt = mSelectBuilding.MoveBuilding.MoveFeedback.MoveSkirt;
		if(moveSkirt)
		{
			mMoveSkirt =  GameObject.Instantiate(moveSkirt) as MoveSkirt;
		}

		// A tolerance of 2 cells on each axis, passed to SetSnapLocation together with the target.
		mSnapTolerance = new Vector2(2,2);
	}
		
	public override void Evaluate ()
	{	

		mBuildings = this.ScriptManager.BuildingList.GetBuildingInstances(mBuildingType);
		if(mBuildings.Count > 0)
		{
			// Alwasy set the Snap on the Building.
			mSelectBuilding.MoveBuilding.SetSnapLocation(mBuildings[0], mTargetPosition, mSnapTolerance);

			// Only the first instance drives the guides, and the selection is matched by
			// definition name, not by identity.
			if(mSelectBuilding.CurrentSelection == null || mSelectBuilding.CurrentSelection.EntityDefinition.Name != mBuildingType)
			{
				// hide EVERYTHING
				this.ScriptManager.ShowIndicator(mBuildings[0].gameObject, false);
				if(this.ScriptManager.MovementIndicator.IsLooping)
				{
					this.ScriptManager.MovementIndicator.EndLoop();
				}
			}
			else
			{
				// If the right thing is selected and we aren't looping show the movment
				if(null != mSelectBuilding.CurrentSelection && mSelectBuilding.CurrentSelection.EntityDefinition.Name == mBuildingType && !this.ScriptManager.MovementIndicator.IsLooping)
				{
					this.ScriptManager.MovementIndicator.Show(mBuildings[0],World.Instance.GridToWorldPosition(mTargetPosition + mBuildings[0].EntityState.CenterOffset), UiMovementIndicator.EntityOptions.None);
					this.ScriptManager.MovementIndicator.StartLoop();
				}
				
				// Show the Move Skirt
				mMoveSkirt.SetActive(true);
				mMoveSkirt.SetCell(mTargetPosition, mBuildings[0].EntityState.EntranceOffset);
				mMoveSkirt.SetScale(mSelectBuilding.CurrentSelection);

				// always hide the arrow
				this.ScriptManager.HideIndicator();
			}
		}
		
		if(!EvalutionCondition)
		{
			// The guides above keep updating on every call, even after completion, while this
			// check runs only until it succeeds once.
			if(ConditionComplete())
			{
				Complete = true;
				EvalutionCondition = true;
				this.ScriptManager.HideIndicator();
				
			}
		}


	}
	private bool ConditionComplete()
	{
		mBuildings = this.ScriptManager.BuildingList.GetBuildingInstances(mBuildingType);
 		foreach(BuildingBase o in mBuildings)
		{
			// Any instance counts, not just the first, if it sits on the target cell and has
			// stopped moving.
			if(GridUtils.AreCellsEquivalent(o.EntityState.CurrentCell, mTargetPosition) && !o.IsMoving)
			{
				return true;
			}
		}
		return false;
	}
		
	public override void End()
	{
		if(mMoveSkirt)
		{
			GameObject.Destroy(mMoveSkirt.gameObject);
		}
		
		this.ScriptManager.MovementIndicator.EndLoop();
		mSelectBuilding.MoveBuilding.ClearSnapLocation();
	}
}
