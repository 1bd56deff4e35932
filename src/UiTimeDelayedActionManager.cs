/*
 * Runs a single action after a delay, counted down in Update with either Unity's frame time or the
 * world's delta time. AddDelayedAction accepts a new action only when none is pending, and runs it
 * at once when the delay is zero or negative. ClearDelayedAction drops the pending action without
 * running it.
 */
using TorviVia;
using System;
using UnityEngine;

public class UiTimeDelayedActionManager : MonoBehaviour
{
	private Action mAction;
	private float mCountdownTimer;
	private bool mIsRealTime;

	public bool IsDelayingAction
	{
		get;
		private set;
	}

	//----------------------------------------
	public void Update()
	{
		if(this.IsDelayingAction && this.mCountdownTimer > 0f)
		{
			// Real-time delays use Time.deltaTime; the others use World.DeltaTime.
			this.mCountdownTimer -= (this.mIsRealTime ? Time.deltaTime : World.DeltaTime);
			
			if(this.mCountdownTimer <= 0f)
			{
				// The flag and field are cleared before the action is invoked, so the action
				// itself can call AddDelayedAction to schedule the next one.
				this.IsDelayingAction = false;
				Action action = this.mAction;
				this.mAction = null;
				if(action != null)
				{
					action();
				}
			}
		}
	}

	//----------------------------------------
	public bool AddDelayedAction(Action action, float secondsToDelay, bool isRealTime = false)
	{
		// Returns false while another action is pending or when action is null. A true result
		// means the action was either scheduled or already run.
		if(!this.IsDelayingAction && action != null)
		{
			if(secondsToDelay > 0)
			{
				this.mAction = action;
				this.mCountdownTimer = secondsToDelay;
				this.IsDelayingAction = true;
			}
			else
			{
				action();
			}
			this.mIsRealTime = isRealTime;
			return true;
		}
		return false;
	}

	//----------------------------------------
	public void ClearDelayedAction()
	{
		this.mAction = null;
		this.IsDelayingAction = false;
	}
}
