/*
 * Waits for a click on a UI button found by name, marked with the indicator arrow. Start hooks
 * OnClick; if the object or its UIButton is missing, it only logs, and nothing in this class
 * completes the step.
 */
using UnityEngine;
using System;
using TorviVia;

public class ScriptWaitOnButtonPressedComponent : ScriptComponent
{
	String mButtonName;

	GameObject mButtonGameObject = null;

	UIButton mButton;

	public ScriptWaitOnButtonPressedComponent(ScriptArguments args) : base(args)
	{
		mButtonName = Convert.ToString(args.Args[0]);
	}

	public override void Start()
	{
		mButtonGameObject = GameObject.Find(mButtonName);

		if(mButtonGameObject != null)
		{
			mButton = mButtonGameObject.GetComponent<UIButton>();
			if(mButton)
			{
				EventDelegate.Add(mButton.onClick, OnClick);
				ScriptManager.ShowIndicator(mButtonGameObject, false);
			}
			else
			{
				Log("Button " + mButtonName + " does not have a UIButton component.");
			}
		}
		else
		{
			Log("Button " + mButtonName + " could not be found by the script.");
		}
	}

    public void OnClick()
    {
		// Unhooks so later clicks have no effect, then hides the arrow shown in Start.
		Complete = true;
		EventDelegate.Remove(mButton.onClick, OnClick);
		ScriptManager.HideIndicator();
    }
}
