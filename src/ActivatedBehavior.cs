/*
 * Runs OnActivated after Start sets the started flag and again on each later enable, and runs
 * OnDeactivated on disable or Stop only once started.
 */
using UnityEngine;

public abstract class ActivatedBehavior : MonoBehaviour
{
	private bool mStarted = false;

	protected abstract void OnActivated();
	protected abstract void OnDeactivated();

	protected virtual void Start()
	{
		// Prevent this from running more then once.
		mStarted = true;
		OnActivated();
	}

	protected virtual void Stop()
	{
		OnDisable();
		mStarted = false;
	}

	protected virtual void OnEnable()
	{
		if (mStarted)
		{
			OnActivated();
		}
	}

	protected virtual void OnDisable()
	{
		if (mStarted)
		{
			OnDeactivated();
		}
	}
}
