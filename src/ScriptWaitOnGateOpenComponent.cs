/*
 * Opens a named gate and waits for its opened event, setting the volatile TutorialGateOpenEvent
 * variable to 1 for the step and back to 0 in End.
 */
using UnityEngine;
using TorviVia;

public class ScriptWaitOnGateOpenComponent : ScriptComponent
{
	World mWorld;

	string mGateName;

	Gate mGate;

	public ScriptWaitOnGateOpenComponent(ScriptArguments args) : base(args)
	{
		mWorld = ScriptManager.World;

		mGateName = System.Convert.ToString(args.Args[0]);
	}

	public override void Start()
	{
		ScriptManager.SetVolatileScriptVariable("TutorialGateOpenEvent", 1);

		mGate = mWorld.FindFirstEntityWithName(mGateName) as Gate;
		if (null != mGate)
		{
			// Subscribing before OpenGate means an opened event raised during that call is still
			// caught.
			mGate.GateOpened += new Gate.GateOpenedEventHandler(OnGateOpened);
			mGate.OpenGate();
		}
		else
		{
			// With no gate of that name, the step completes at once instead of waiting.
			Complete = true;
		}
	}

	public override void End()
	{
		ScriptManager.SetVolatileScriptVariable("TutorialGateOpenEvent", 0);

		if (null != mGate)
		{
			mGate.GateOpened -= new Gate.GateOpenedEventHandler(OnGateOpened);
		}
	}

	private void OnGateOpened(Gate sender, System.EventArgs e)
	{
		Complete = true;
	}
}
