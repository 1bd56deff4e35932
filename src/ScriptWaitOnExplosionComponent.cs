/*
 * Waits until the bunker turret has fired a set number of counted shots, optionally fully charged,
 * and gives feedback after each one. Start subscribes to world explosions, caches the bunker's
 * stack top as the turret and, in build mode, allows shots during recall and turns on defender
 * input. OnWorldExplosion counts qualifying shots and shows a message for each. Evaluate shows
 * EndMsg with EndMessageClosedCallback once the count is reached, and repeats a tap reminder after
 * every few seconds without feedback.
 */
using UnityEngine;
using TorviVia;
using System;

public class ScriptWaitOnExplosionComponent : ScriptComponent
{
	/// <summary>
	/// Seconds without feedback before the tap reminder is shown again.
	/// </summary>
	const float	MESSAGE_REMINDER_TIME = 5f;

	int mExplosionCount;

	int mExplosionsForCompletion;

	bool mRequiredCharge;

	BuildingBase mBunkerTurret;

	float mMessageTimer = 0f;

	public ScriptWaitOnExplosionComponent(ScriptArguments args) : base(args)
	{
		mExplosionsForCompletion = System.Convert.ToInt32(args.Args[0]);

		mRequiredCharge = Convert.ToBoolean(args.Args[1]);	// 0 = no charge required, 1 = charge required.
	}

	public override void Start()
	{
		ScriptManager.World.ExplosionEvent += new World.AoeHandler(OnWorldExplosion);

		mBunkerTurret = World.Instance.Bunker.StackTop;

		// allow defender troops to be tapped to cause a "firework special" to shoot.
		if (ScriptManager.BuildMode.gameObject.activeSelf)
		{
			ScriptManager.BuildMode.ActiveMission.SetShotsAllowedDuringRecall(true);
			ScriptManager.BuildMode.DefendingInputs.SetActive(true);
		}

		mMessageTimer = 0f;		// reset the reminder timer.
	}

	public override void Evaluate()
	{
		// The timer keeps running after the count is reached, but no reminders are shown once
		// EvalutionCondition is set.
		mMessageTimer += World.DeltaTime;

		if(!EvalutionCondition)
		{
			if(ConditionComplete())
			{
				ScriptManager.ShowMessage(EndMsg, new System.Action(EndMessageClosedCallback));
				EvalutionCondition = true;
				ScriptManager.HideIndicator();
			}

			if(mMessageTimer > MESSAGE_REMINDER_TIME)
			{
				ScriptManager.ShowMessage("TXT_TUTORIAL_CANNON_SHOT_TAP_ANYWHERE", new System.Action(FeedbackComplete));
				// Resetting here starts a new interval at once; FeedbackComplete resets it again
				// when a message closes.
				mMessageTimer = 0f;
			}
		}
	}

	void OnWorldExplosion(Vector2 centerCell, float radius, float magnitude, ExplosionParams explosionParams)
	{
		if (mBunkerTurret != null && explosionParams.Source == mBunkerTurret)
		{
			// Refills the turret's bursts after each of its shots so it can keep firing.
			mBunkerTurret.EntityState.BurstsAvailable = mBunkerTurret.EntityDefinition.BurstCapacity;

			if (mRequiredCharge == true)
			{
				if (explosionParams.TaperedExplosionParams != null)
				{
					// Only a shot at full charge counts; with three required, the completion
					// message key ends in 1, 2 and then 3.
					if (explosionParams.ChargeLevel == explosionParams.MaxChargeLevel)
					{
						mExplosionCount++;
						ScriptManager.ShowMessage("TXT_TUTORIAL_CANNON_COMPLETION_" + mExplosionCount, new System.Action(FeedbackComplete));
					}
					else
					{
						ScriptManager.ShowMessage("TXT_TUTORIAL_CANNON_SHOT_CHARGE_LONGER", new System.Action(FeedbackComplete));
					}
				}
				else
				{
					// In charge mode, a shot without tapered parameters is never counted.
					ScriptManager.ShowMessage("TXT_TUTORIAL_CANNON_SHOT_CHARGE", new System.Action(FeedbackComplete));
				}
			}
			else
			{
				// Without the charge requirement, every turret shot counts.
				ScriptManager.ShowMessage("TXT_TUTORIAL_GENERIC_COMPLETION", new System.Action(FeedbackComplete));

				mExplosionCount++;
			}
		}
	}

	private bool ConditionComplete()
	{
		return (mExplosionCount >= mExplosionsForCompletion);
	}

	public override void End()
	{
		ScriptManager.World.ExplosionEvent -= new World.AoeHandler(OnWorldExplosion);

		if (ScriptManager.BuildMode.gameObject.activeSelf)
		{
			// Only the recall-shot permission is reset; the defender input enabled in Start is
			// left active.
			ScriptManager.BuildMode.ActiveMission.SetShotsAllowedDuringRecall(false);
		}
	}

	public void FeedbackComplete()
	{
		mMessageTimer = 0f;
	}
}
