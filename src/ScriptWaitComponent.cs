/*
 * A script command that finishes a set number of seconds after the thread starts it, timed on
 * ServerClock; the first Evaluate call after that moment marks it complete.
 */
using System;
using UnityEngine;
using TorviVia;

/// <summary>
/// Script command to Wait.
/// </summary>
public class ScriptWaitComponent : ScriptComponent
{
	//------------------------------------
	// Member Varaibles
	//------------------------------------
	private double mTimeToWait;
	private System.DateTime mTimerFinished;
	
	//------------------------------------
	// Constructors
	//------------------------------------
	public ScriptWaitComponent(ScriptArguments args) : base(args)
	{
		// The first argument is the wait in seconds and may be fractional.
		mTimeToWait = Convert.ToDouble(args.Args[0]);
	}
	
	//------------------------------------
	// Methods
	//------------------------------------
	
	override public void Start()
	{
		mTimerFinished = ServerClock.Now;
		mTimerFinished = mTimerFinished.AddSeconds(mTimeToWait);
	}
	
	
	override public void Evaluate()
	{
		if(!EvalutionCondition)
		{
			// The comparison is strict, so completion comes on the first Evaluate after the
			// deadline.
			if(ServerClock.Now > mTimerFinished)
			{
				EvalutionCondition = true;
				Complete = true;
			}
		}
	}
}
