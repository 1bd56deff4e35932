/*
 * Waits for the hero to be selected. Start sets the world hero button suppression flag, and the
 * step completes once that flag is false again, with the arrow on the local hero until then.
 */
using UnityEngine;
using TorviVia;

public class ScriptWaitOnHeroSelectedComponent : ScriptComponent
{
	public ScriptWaitOnHeroSelectedComponent(ScriptArguments args) : base(args)
	{
	}

	public override void Start()
	{
		ScriptManager.HeroHud.SuppressWorldHeroButton = true;
	}

	public override void Evaluate()
	{
		// EvalutionCondition is not set here, so this check runs on every evaluation.
		if (!EvalutionCondition)
		{
			if (ConditionComplete())
			{
				Complete = true;
			}
			else
			{
				ScriptManager.ShowIndicator(ScriptManager.World.LocalHero.gameObject, false);
			}
		}
	}

	bool ConditionComplete()
	{
		return ScriptManager.HeroHud.SuppressWorldHeroButton == false;
	}

	public override void End()
	{
		ScriptManager.HideIndicator();
	}
}
