using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A simple script thread. This class manages a queue of script commands and evaluates them sequentially.
/// </summary>
public class ScriptThread
{
	//--------------------------------------------------------
	// Member Variables
	//--------------------------------------------------------
	private Queue<ScriptComponent> mScriptComponents;
	private ScriptComponent mCurrentScriptComponent;
	private bool mActive;
	private string mCompleteKey;

	// An identifying, human readable, key
	private string mKey;
	
	// The grouping field that is used with Wait(plural) operations.
	private List<string> mGroups;

	// A link back to our ScriptManager
	private ScriptManager mScriptManager;

	//--------------------------------------------------------
	// Constructors
	//--------------------------------------------------------
	public ScriptThread (ScriptManager scriptManager, string key, string group)
	{
 		mScriptComponents = new Queue<ScriptComponent>();
		mCurrentScriptComponent = null;
		mKey = key;
		mCompleteKey = key + "Complete";
		mGroups = new List<string>();
		mGroups.Add(group);
		mScriptManager = scriptManager;
	}
	
	//--------------------------------------------------------
	// Constructors
	//--------------------------------------------------------
	public ScriptThread (ScriptManager scriptManager, string key, List<string> groups)
	{
 		mScriptComponents = new Queue<ScriptComponent>();
		mCurrentScriptComponent = null;
		mKey = key;
		mCompleteKey = key + "Complete";
		mGroups = groups;
		mScriptManager = scriptManager;
	}

	//--------------------------------------------------------
	// Puts a new script component into the queue.
	//--------------------------------------------------------
	public void Enqueue(ScriptComponent component)
	{
		mScriptComponents.Enqueue(component);
		// Only Enqueue turns a thread on; Update turns it off once the queue drains or the
		// complete shortcut runs.
		mActive = true;
	}

	public ScriptComponent Dequeue()
	{
		return mScriptComponents.Dequeue();
	}

	//--------------------------------------------------------
	// Cycles thought the script commands updating the current command.
	//--------------------------------------------------------
	public void Update()
	{
		if (mActive)
		{
			if (!IsComplete())
			{
				// The current command is evaluated before a new one is pulled, so a freshly
				// started command gets its first Evaluate on the next Update, though IsComplete is
				// still checked right after Start.
				if (mCurrentScriptComponent != null)
				{
					mCurrentScriptComponent.Evaluate();
				}

				// Only one command runs at a time; the next starts once the current one has ended.
				if(mCurrentScriptComponent == null && mScriptComponents.Count > 0)
				{
					mCurrentScriptComponent = mScriptComponents.Dequeue();
					mCurrentScriptComponent.Start();
				}

				if(mCurrentScriptComponent != null && mCurrentScriptComponent.IsComplete())
				{
					mCurrentScriptComponent.End();
					mCurrentScriptComponent = null;
				}

				if(mCurrentScriptComponent == null && mScriptComponents.Count == 0)
				{
					mActive = false;
				}
			}
			// Complete Shortcut
			else
			{
				// The player's own mute setting is read first so it can be put back after the
				// forced muting below.
				bool muteAdvisor = PlayerPrefs.GetInt("muteadvisor") > 0;

				// Mute the advisor
				mScriptManager.SetAdvisorMute(true);

				// Make sure the current command is done
				if(mCurrentScriptComponent != null)
				{
					mCurrentScriptComponent.End();
					mCurrentScriptComponent = null;
				}

				// Execute the rest of the commands
				while (mScriptComponents.Count > 0)
				{
					mCurrentScriptComponent = mScriptComponents.Dequeue();
					mCurrentScriptComponent.Start();
					mCurrentScriptComponent.End();
				}

				mScriptManager.SetAdvisorMute(muteAdvisor);
				mActive = false;
			}
		}
	}



	//--------------------------------------------------------
	// Checks to see if the thread is done.
	//--------------------------------------------------------
	public bool IsComplete()
	{
		// Any nonzero value counts as complete.
		return (mScriptManager.GetScriptVariable(mCompleteKey) == 0) ? false : true;
	}



	//--------------------------------------------------------
	// Properties
	//--------------------------------------------------------
	public bool Active
	{
		get { return mActive; }
	}

	public ScriptComponent CurrentScriptComponent
	{
		get {return mCurrentScriptComponent;}
	}
	
	public string Key
	{
		get { return mKey;}
	}
	
	public List<string> Groups
	{
		get { return mGroups; }
	}

}
