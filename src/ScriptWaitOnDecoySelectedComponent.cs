/*
 * Waits until a mission is dispatched while a given spell is slotted, guiding the player through
 * the decoy selection screen. Start takes the objective indicator and subscribes to the active
 * mission's dispatch event, which only sets a flag; End unsubscribes and releases the indicator.
 * While the screen exists and is active, Evaluate points the indicator and arrow at the decoy's
 * button, or at the finish button once that decoy is selected. When the screen is missing or
 * inactive, both are cleared.
 */
using UnityEngine;
using System;
using TorviVia;

public class ScriptWaitOnDecoySelectedComponent : ScriptComponent
{
	UiDecoySelectionScreen mDecoySelectionScreen;

	UiIndicator mObjectiveIndicator;

	string mSpellName;

	bool mMissionStarted;

	public ScriptWaitOnDecoySelectedComponent(ScriptArguments args) : base(args)
	{
		mSpellName = "Dance";		// default spell if none is provided

		if(args.Args.Count > 0)
		{
			mSpellName = Convert.ToString(args.Args[0]);
		}
	}

	public override void Start()
	{
		mObjectiveIndicator = ScriptManager.GetObjectiveIndicator(this);

		ScriptManager.BuildMode.ActiveMission.MissionDispatched += new ActiveMission.MissionEventHandler(ActiveMission_MissionDispatched);
	}

	public override void End()
	{
		ScriptManager.BuildMode.ActiveMission.MissionDispatched -= new ActiveMission.MissionEventHandler(ActiveMission_MissionDispatched);

		mObjectiveIndicator.TargetObject = null;
		ScriptManager.ReleaseObjectiveIndicator(this);
		ScriptManager.HideIndicator();
	}

	public override void Evaluate()
	{
		if(!EvalutionCondition)
		{
			if(mDecoySelectionScreen == null)
			{
				// The screen is searched each frame until found, then cached.
				mDecoySelectionScreen = UnityEngine.Object.FindObjectOfType<UiDecoySelectionScreen>();
			}

			// Checked before the screen state, so completion does not need the screen to still be
			// open.
			if(ConditionComplete())
			{
				EvalutionCondition = true;
				mObjectiveIndicator.TargetObject = null;
				Complete = true;
			}
			else if(mDecoySelectionScreen == null || !mDecoySelectionScreen.gameObject.activeSelf)
			{
				mObjectiveIndicator.TargetObject = null;
				ScriptManager.HideIndicator();
			}
			else
			{
				if(mDecoySelectionScreen.IsDecoySelected(mSpellName))
				{
					mObjectiveIndicator.TargetObject = mDecoySelectionScreen.FinishButton.gameObject;
				}
				else
				{
					var decoyButton = mDecoySelectionScreen.GetButtonForDecoy(mSpellName);
					if (null != decoyButton)
					{
						mObjectiveIndicator.TargetObject = decoyButton.gameObject;
					}
					else
					{
						// With no button for this spell, ShowIndicator below receives null.
						mObjectiveIndicator.TargetObject = null;
					}
				}
				ScriptManager.ShowIndicator(mObjectiveIndicator.TargetObject, false);
			}
		}
	}

	bool ConditionComplete()
	{
		// Both conditions are needed: a dispatched mission is not enough if the spell is not
		// slotted at the time of the check.
		return mMissionStarted && ScriptManager.BuildMode.SpellManager.IsSpellSlotted(mSpellName);
	}

	void ActiveMission_MissionDispatched(ActiveMission sender, EventArgs e)
	{
		mMissionStarted = true;
	}
}
