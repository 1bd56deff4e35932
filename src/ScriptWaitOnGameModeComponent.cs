/*
 * Completes as soon as the current game mode equals the mode named by the single argument, which
 * is parsed once in the constructor.
 */
using UnityEngine;
using System;
using TorviVia;

public class ScriptWaitOnGameModeComponent : ScriptComponent
{
	GameModeType mGameMode;

	public ScriptWaitOnGameModeComponent(ScriptArguments args) : base(args)
	{
		mGameMode = EnumUtils<GameModeType>.FromString(System.Convert.ToString(args.Args[0]));
	}

	public override void Evaluate()
	{
		if (CurrentGameMode.Instance.GameModeType == mGameMode)
		{
			Complete = true;
		}
	}
}
