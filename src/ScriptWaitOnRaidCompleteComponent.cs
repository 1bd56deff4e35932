/*
 * Waits for the raid-completed event of the current raid mode. SetupForRaidMode subscribes when
 * the active mode is a raid. Evaluate retries while no raid is hooked, and unsubscribes and
 * forgets the mode once it stops being a raid, so a later raid is hooked afresh.
 */
using UnityEngine;
using TorviVia;

public class ScriptWaitOnRaidCompleteComponent : ScriptComponent
{
	RaidModeBase mRaidMode = null;
	
	public ScriptWaitOnRaidCompleteComponent(ScriptArguments args) : base(args)
	{
	}

	public override void Start()
	{
		SetupForRaidMode();
	}

	public override void End()
	{
		if (null != mRaidMode)
		{
			mRaidMode.RaidCompleted -= RaidMode_RaidCompleted;
		}
	}
	
	public override void Evaluate()
	{
		if (null == mRaidMode)
		{
			SetupForRaidMode();
		}
		else if (!CheckForRaidMode())
		{
			mRaidMode.RaidCompleted -= RaidMode_RaidCompleted;
			mRaidMode = null;
		}
	}
	
	bool CheckForRaidMode()
	{
		return (CurrentGameMode.Instance.GameMode is RaidModeBase);
	}
	
	void SetupForRaidMode()
	{
		GameModeBase gameMode = CurrentGameMode.Instance.GameMode;
		if (gameMode is RaidModeBase)
		{
			mRaidMode = gameMode as RaidModeBase;
			mRaidMode.RaidCompleted += RaidMode_RaidCompleted;
		}
	}
	
	void RaidMode_RaidCompleted(RaidModeBase sender, RaidResultsInfo resultsInfo)
	{
		// Unsubscribes through the sender; the mode stays cached, so End removes the handler
		// again, which does nothing for a delegate already removed.
		sender.RaidCompleted -= RaidMode_RaidCompleted;
		Complete = true;
	}
}
