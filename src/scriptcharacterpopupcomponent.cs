/*
 * Finds a unit whose definition name starts with the given character name, shows a character popup
 * for it and pauses the world, then keeps an indicator on that unit until the popup is closed.
 * When the muteadvisor preference is above zero, the step completes on its first evaluation
 * without searching. Evaluate retries the search while no target is found, and End unpauses the
 * world.
 */
using System;
using UnityEngine;

//------------------------------------------------------------------------------
//	ScriptCharacterPopupComponent
//------------------------------------------------------------------------------
public class ScriptCharacterPopupComponent : ScriptComponent
{
	private const int AGENT_SMASH = 6;
	private const int AGENT_BH_SMASH = 7;
	private const int AGENT_BH_SUPSMASH = 8;
	private const int AGENT_HABALLOON_MOLOTOV = 18;

	private EntityBase mTarget;
	private string mCharacterName;
	private string mCharacterLocName;
	private string mCharacterLocDescription;
	private bool mShouldSkip;
	private bool mIsVignetteEnabled = true;

	public ScriptCharacterPopupComponent(TorviVia.ScriptArguments args) : base(args)
	{
		mCharacterName = Convert.ToString(Args.Args[0]);
		mCharacterLocName = Convert.ToString(Args.Args[1]);
		mCharacterLocDescription = Convert.ToString(Args.Args[2]);
		// The optional fourth argument turns the vignette on only when it is exactly "vignette".
		// Any other value turns it off, and leaving the argument out keeps it on.
		if(args.Args.Count > 3)
		{
			var enableVignette = Convert.ToString(args.Args[3]);
			if(enableVignette == "vignette")
			{
				mIsVignetteEnabled = true;
			}
			else
			{
				mIsVignetteEnabled = false;
			}
		}
		mShouldSkip = PlayerPrefs.GetInt("muteadvisor")>0;
	}

	public override void Start()
	{
		if (!mShouldSkip)
		{
			FindTarget();
		}
	}

	public override void Evaluate()
	{
		if (mShouldSkip)
		{
			Complete = true;
		}
		else
		{
			if (mTarget == null)
			{
				FindTarget();
			}
			else
			{
				this.ScriptManager.ShowIndicator(mTarget.gameObject, mIsVignetteEnabled);
				// Completes once after the popup's close callback sets StartMessageDismissed,
				// hiding the indicator; EvalutionCondition keeps this from running again.
				if (StartMessageDismissed && !EvalutionCondition)
				{
					EvalutionCondition = true;
					Complete = true;
					this.ScriptManager.HideIndicator();
				}
			}
		}
	}

	private void FindTarget()
	{
		foreach (UnitBase unit in this.ScriptManager.World.AttackerTroops.Units)
		{
			if (unit.EntityDefinition.Name.StartsWith(mCharacterName))
			{
				mTarget = unit;
				break;
			}
		}
		// The defender search runs even after an attacker matched, so a matching defender replaces
		// an attacker match.
		foreach (UnitBase unit in this.ScriptManager.World.DefenderTroops.Units)
		{
			if (unit.EntityDefinition.Name.StartsWith(mCharacterName))
			{
				mTarget = unit;
				break;
			}
		}
		if (!mTarget)
		{
			foreach (UnitBase unit in this.ScriptManager.World.Townsfolk.Units)
			{
				if (unit.EntityDefinition.Name.StartsWith(mCharacterName))
				{
					mTarget = unit;
					break;
				}
			}
		}
		if (!mTarget)
		{
			// Horde units are searched twice. The first pass wants a unit below the focus camera's
			// altitude limit whose current agent is one of the listed IDs; the second takes any
			// matching unit below that limit.
			foreach (UnitBase unit in this.ScriptManager.World.Horde.Units)
			{
				if (unit.EntityDefinition.Name.StartsWith(mCharacterName))
				{
          				if(unit.EntityState.Altitude < ScriptFocusCameraComponent.SCRIPT_FOCUS_CAMERA_MAX_ALTITUDE)
					{
						// make priority for smashers, bad hamsters, or hamster balloons
						if (unit.EntityState.AgentStrategy.CurrentAgentID == AGENT_SMASH ||
							unit.EntityState.AgentStrategy.CurrentAgentID == AGENT_BH_SMASH ||
							unit.EntityState.AgentStrategy.CurrentAgentID == AGENT_BH_SUPSMASH ||
							unit.EntityState.AgentStrategy.CurrentAgentID == AGENT_HABALLOON_MOLOTOV)
						{
							mTarget = unit;
							break;
						}
					}
				}
			}
		}
		if (!mTarget)
		{
			foreach (UnitBase unit in this.ScriptManager.World.Horde.Units)
			{
				if (unit.EntityDefinition.Name.StartsWith(mCharacterName))
				{
          				if(unit.EntityState.Altitude < ScriptFocusCameraComponent.SCRIPT_FOCUS_CAMERA_MAX_ALTITUDE)
					{
						mTarget = unit;
						break;
					}
				}
			}
		}

		// The popup and pause happen only when a target was found; the popup's close callback is
		// what Evaluate waits for.
		if (mTarget)
		{
			this.ScriptManager.ShowCharacterPopup(
				mCharacterName,
				mCharacterLocName,
				mCharacterLocDescription,
				StartMessageClosedCallback,
                false);
			this.ScriptManager.World.Pause();
		}
	}


	/// <summary>
	/// Unpauses even when the step was skipped and the world was never paused here.
	/// </summary>
	public override void End()
	{

		this.ScriptManager.World.Unpause();
	}


}
