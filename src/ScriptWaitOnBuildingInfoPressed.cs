/*
 * Waits until the player presses the info button in the context menu of a selected building of the
 * configured type, pointing the info indicator at that button until then. Evaluate first polls the
 * building list until instances of the type exist. After that it checks the current selection each
 * frame: when the selection has the type, it finds the info button, targets the indicator at it,
 * hooks OnClick and suppresses the normal info popup; otherwise it unhooks and restores the popup.
 * OnClick completes the step, and End clears and releases the indicator taken in Start.
 */
using UnityEngine;
using TorviVia;
using System;
using System.Collections.Generic;

public class ScriptWaitOnBuildingInfoPressed : ScriptComponent
{
	List<BuildingBase> mBuildings = null;

	string mBuildingType;

	SelectBuilding mSelectBuilding;

	UiIndicator mIndicator;

	GameObject mButtonGameObject = null;

	UIButton mButton;

	ScmInfoButton mInfoButton;

	public ScriptWaitOnBuildingInfoPressed(ScriptArguments args) : base(args)
	{
		// The building type name is the only argument; the building list stays null until Evaluate
		// finds instances.
		mBuildingType = Convert.ToString(args.Args[0]);

		mBuildings = null;
	}

	public override void Start()
	{
		mIndicator = ScriptManager.GetInfoIndicator(this);

		GameObject o = GameObject.Find("SelectBuilding");

	    if(o)
	    {
	        mSelectBuilding = o.GetComponent<SelectBuilding>();
			// Clearing the selection means the player must select the building again during this
			// step, which brings up its context menu and info button.
			mSelectBuilding.ClearSelection();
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

		if(mBuildings != null && mBuildings.Count > 0)
		{
			// there should only ever be on building of this type...
			if(mSelectBuilding != null && mSelectBuilding.CurrentSelection != null && mSelectBuilding.CurrentSelection.EntityDefinition.Name == mBuildingType)
			{
				var button = mSelectBuilding.SelectionContextMenu.GetComponentInChildren<ScmInfoButton>();
				if(button != null)
				{
					mButtonGameObject = mSelectBuilding.SelectionContextMenu.GetComponentInChildren<ScmInfoButton>().gameObject;
					mIndicator.TargetObject = mButtonGameObject;

					if(mButtonGameObject != null)
					{
						mButton = mButtonGameObject.GetComponentInChildren<UIButton>();
						mInfoButton = mButtonGameObject.GetComponentInChildren<ScmInfoButton>();
						if(mButton && mInfoButton)
						{
							EventDelegate.Add(mButton.onClick, OnClick);
							// The popup stays suppressed while the button is hooked, so a press
							// here is taken by this step rather than opening the popup.
							mInfoButton.DisableInfoPopup = true;
						}
					}
				}
			}
			else
			{
				if(mButton)
				{
					EventDelegate.Remove(mButton.onClick, OnClick);
					mButtonGameObject = null;
					mButton = null;
					mIndicator.TargetObject = null;
					// Leaving the building restores the popup for other selections before the
					// button reference is dropped.
					mInfoButton.DisableInfoPopup = false;
					mInfoButton = null;
				}
			}
		}
		else
		{
			// Until this returns a non-empty list, no selection check happens, and the lookup
			// repeats each frame.
			mBuildings = ScriptManager.BuildingList.GetBuildingInstances(mBuildingType);
		}
	}

	// Only trigger the button will call this delegate. This allows other buttons
	// to activate the infopopup.
    public void OnClick()
    {
		// Re-enables the popup before unhooking, so the button behaves normally after the step
		// ends.
		mInfoButton.DisableInfoPopup = false;
		Complete = true;
		EventDelegate.Remove(mButton.onClick, OnClick);
    }

	public override void End()
	{
		mIndicator.TargetObject = null;
		ScriptManager.ReleaseInfoIndicator(this);
	}
}
