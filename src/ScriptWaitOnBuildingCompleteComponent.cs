/*
 * Waits until at least a given number of buildings of one type are active and fully constructed,
 * steering an objective indicator toward the next step. Until enough instances exist, the
 * indicator points at the store button, then at the category button on the store home, then at the
 * building's cost button. Once enough exist, the thread's objective destination switches from
 * store content to the building. The indicator then points at the inactive instance's finish
 * button when that instance is selected, and otherwise at the instance itself. Start acquires the
 * indicator and End releases it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class ScriptWaitOnBuildingCompleteComponent : ScriptComponent 
{
	//------------------------------------
	// Member Varaibles
	//------------------------------------
	private List<BuildingBase> mBuildings;
	private string mBuildingType, mBuildingCategory;
	private Objective mThreadObjective;
	private int mBuildingCount;
	private SelectBuilding mSelectBuilding;
	private UiIndicator mObjectiveIndicator;
	private bool mShowIndicatorArrow;
	
	public ScriptWaitOnBuildingCompleteComponent(ScriptArguments args) : base(args)
	{
		mBuildingType = Convert.ToString(args.Args[0]);
		mBuildingCategory = Convert.ToString(args.Args[1]);
		
		mBuildingCount = 1;
		mShowIndicatorArrow = false;
		// The optional third and fourth arguments are the required count (default 1) and whether
		// to also show the arrow indicator (default false).
		if (args.Args.Count > 2) mBuildingCount = Convert.ToInt32(args.Args[2]);
		if (args.Args.Count > 3) mShowIndicatorArrow = Convert.ToBoolean(args.Args[3]);

		mBuildings = null;
	}

	public override void Start()
	{
		mObjectiveIndicator = this.ScriptManager.GetObjectiveIndicator(this);	
		
		GameObject selectBuildingObject = GameObject.Find("SelectBuilding");
		if(selectBuildingObject)
		{
			mSelectBuilding = selectBuildingObject.GetComponent<SelectBuilding>();
		}
		
		// Set the store button's visibility to match the script variable, since now it
		// will get sent to the correct content view based on the Objective destination
		this.ScriptManager.StoreButton.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableStoreButton") == 1);
		
		// The objective is looked up by the owning thread; when there is none, destinations are
		// left unchanged.
		mThreadObjective = this.ScriptManager.ObjectiveManager.FindObjectiveByThread(Args.ScriptThread);
		if (mThreadObjective != null)
			mThreadObjective.ObjectiveDestination = new ObjectiveDestination(ObjectiveDestinationType.UiContent, "CONTENT_STORE", -1);
	}
		
	public override void Evaluate()
	{
		if(mSelectBuilding == null)
		{
			GameObject selectBuildingObject = GameObject.Find("SelectBuilding");
			if(selectBuildingObject)
			{
				mSelectBuilding = selectBuildingObject.GetComponent<SelectBuilding>();
			}
		}

		// Set the indicator to the building, if we have the proper building
		mBuildings = this.ScriptManager.BuildingList.GetBuildingInstances(mBuildingType);
		// With a required count of 0 and no instances, the store guidance runs instead of this
		// branch.
		if(mBuildings != null && mBuildings.Count >= mBuildingCount && mBuildings.Count > 0)
		{
			if (mThreadObjective != null && mThreadObjective.ObjectiveDestination.DestinationType == ObjectiveDestinationType.UiContent)
				mThreadObjective.ObjectiveDestination = new ObjectiveDestination(ObjectiveDestinationType.Building, mBuildingType, -1);


			if(!EvalutionCondition)
			{
				BuildingBase building = null;
				foreach(BuildingBase possibleBuilding in mBuildings)
				{
					// The last inactive instance in the list wins; when there is none, building
					// stays null.
					if(!possibleBuilding.EntityState.Active)
					{
						building = possibleBuilding;
					}
				}
				
				if(ConditionComplete())
				{
					Complete = true;
					mObjectiveIndicator.TargetObject = null;
				}
				else if(mSelectBuilding != null && mSelectBuilding.CurrentSelection == building && mSelectBuilding.SelectionContextMenu.GetComponentInChildren<ScmFinishButton>() != null)
				{
					// This target is used when that inactive instance is the current selection and
					// its context menu holds a finish button.
					mObjectiveIndicator.TargetObject = mSelectBuilding.SelectionContextMenu.GetComponentInChildren<ScmFinishButton>().gameObject;	
				}
				else if(building)
				{
					mObjectiveIndicator.TargetObject = building.gameObject;
				}
			}
		}
		else if(!this.ScriptManager.Store.gameObject.activeSelf)
		{
			mObjectiveIndicator.TargetObject = this.ScriptManager.StoreButton;
		}
		else if(this.ScriptManager.Store.IsShowingStoreHome)
		{
			mObjectiveIndicator.TargetObject = this.ScriptManager.Store.GetCategoryButton(mBuildingCategory);
		}
		else
		{
			mObjectiveIndicator.TargetObject = this.ScriptManager.Store.GetBuildingCostButton(mBuildingType);
		}

		if(mShowIndicatorArrow)
		{
			this.ScriptManager.ShowIndicator(mObjectiveIndicator.TargetObject, false);
		}


	}
	
	private bool ConditionComplete()
	{
		int buildingCount = 0;
		if(mBuildings != null && mBuildings.Count > 0)
		{
			foreach(BuildingBase o in mBuildings)
			{
				// Only active instances in the complete construction state count, so with 2
				// required, one complete and one still under construction gives false.
				if(o.EntityState.Active && o.EntityState.ConstructionState == ConstructionState.State_Complete)
				{
					buildingCount ++;
				}
			}
		}
		
		if(buildingCount >= mBuildingCount)
		{
			return true;
		}
		
		return false;
	}
	
	public override void End()
	{
		// Clears the target before handing the indicator back to the manager.
		mObjectiveIndicator.TargetObject = null;
		this.ScriptManager.ReleaseObjectiveIndicator(this);
	}
}
