/*
 * Waits until the game enters a raid mode. The objective indicator points at the mission button
 * while the play-now screen is hidden, and at its raid button once the screen is shown; the first
 * argument also turns on the arrow.
 */
using UnityEngine;
using TorviVia;
using System;

public class ScriptWaitOnRaidModeComponent : ScriptComponent
{
	bool mShowIndicatorArrow;

	UiIndicator mObjectiveIndicator;

	public ScriptWaitOnRaidModeComponent(ScriptArguments args) : base(args)
	{
		mShowIndicatorArrow = Convert.ToBoolean(args.Args[0]);
	}

	public override void Start()
	{
		// Taken here and released in End, so End relies on Start having run.
		mObjectiveIndicator = ScriptManager.GetObjectiveIndicator(this);
	}

	public override void End()
	{
		mObjectiveIndicator.TargetObject = null;

		ScriptManager.ReleaseObjectiveIndicator(this);
	}

	public override void Evaluate()
	{
		if (!EvalutionCondition)
		{
			if (ConditionComplete())
			{
				Complete = true;
				mObjectiveIndicator.TargetObject = null;
			}
			else if(!ScriptManager.PlayNow.gameObject.activeSelf)
			{
				mObjectiveIndicator.TargetObject = ScriptManager.MissionButton;
			}
			else
			{
				mObjectiveIndicator.TargetObject = ScriptManager.PlayNow.RaidButton.gameObject;
			}
		}

		if (mShowIndicatorArrow)
		{
			// After completion the target is null, so the arrow is given no object.
			ScriptManager.ShowIndicator(mObjectiveIndicator.TargetObject, false);
		}
	}

	bool ConditionComplete()
	{
		return CurrentGameMode.Instance.GameMode is RaidModeBase;
	}
}
