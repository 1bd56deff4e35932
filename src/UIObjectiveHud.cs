/*
 * Drives the objectives HUD: a button that opens the objective list, a badge with the unviewed
 * count, and a queue of pop-up notifications shown one at a time. The button and badge stay hidden
 * until a script variable enables the HUD, which Update polls each frame. Notifications are
 * dequeued only while the list is closed and the notifier is idle. When the notifier finishes
 * hiding, the next dequeue waits for the following Update; when the list finishes hiding, it
 * dequeues directly. The list's shown and hidden states are mirrored onto this screen.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class UIObjectiveHud : UiScreenBase
{
	public UIObjectiveList ObjectiveList;
	public UIObjectiveNotification ObjectiveNotifier;
	public UILabel ObjectiveCount;
	public GameObject ObjectiveCountBacking;
	/// <summary>
	/// Tracks whether the list was opened through this HUD. It blocks a second open and decides
	/// whether a HIDDEN event from the list still needs HideObjectiveList.
	/// </summary>
	public bool mObjectiveScreenOpen;
	public GameObject OpenObjectivesButton;
	/// <summary>
	/// Stays false until the script variable UI_EnableObjectiveButton reads 1. Nothing here sets it
	/// back to false, so once it is true Update stops polling.
	/// </summary>
	private bool mEnabled = false;
	/// <summary>
	/// The queue handed in by SetNotificationList; ProcessNotifications removes at most one entry
	/// per call.
	/// </summary>
	private Queue<ObjectiveNotificationOccurrence> mNotificationsToDisplay;
	/// <summary>
	/// Set by the notifier's animate-out callback, so the next notification starts in Update rather
	/// than inside the notifier's own completion handler.
	/// </summary>
	private bool mShouldProcessOnNextUpdate;
	private int mNumUnviewedObjectives = 0;
	public UIGrid ScrollViewGrid;
	private UiNavigator mNavigator;	

	public void Start()
	{
		mObjectiveScreenOpen = false;
		OpenObjectivesButton.gameObject.SetActive(false);
		ObjectiveList.gameObject.SetActive(false);
		ObjectiveCountBacking.SetActive(false);
		ObjectiveCount.gameObject.SetActive(false);
		
		// The notifier finishing its hide starts the next queued notification one frame later. The
		// list finishing its hide dequeues at once, because notifications are held back while the
		// list is open.
		ObjectiveNotifier.SetAnimOutCompleteCallback(this.OnNotificationAnimatedOut);
		ObjectiveList.SetAnimOutCompleteCallback(this.ProcessNotifications);
		// Removed in OnDestroy, so the list keeps no handler pointing at a destroyed HUD.
		ObjectiveList.AnimationStateChanged += this.OnObjectivesListAnimStateChanged;

		if(mNavigator == null)
		{
			// Looked up by name only once; OnObjectivesButtonPressed depends on it.
			mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}

	}
	
	public void OnDestroy()
	{
		ObjectiveList.AnimationStateChanged -= this.OnObjectivesListAnimStateChanged;
	}

	public void Update()
	{
		if (mEnabled)
		{
			if (!OpenObjectivesButton.gameObject.activeSelf)
			{
				OpenObjectivesButton.gameObject.SetActive(true);
			}
			// Badge visibility is reapplied every frame from the last count stored by
			// UpdateNewObjectiveCount.
			if (mNumUnviewedObjectives > 0)
			{
				ObjectiveCountBacking.SetActive(true);
				ObjectiveCount.gameObject.SetActive(true);
			}
			else
			{
				ObjectiveCountBacking.SetActive(false);
				ObjectiveCount.gameObject.SetActive(false);
			}
		}
		else
		{
			// Polled; once this turns true, the button appears on the next frame.
			mEnabled = World.Instance.ScriptManager.GetScriptVariable("UI_EnableObjectiveButton") == 1;
		}

		if (mShouldProcessOnNextUpdate)
		{
			mShouldProcessOnNextUpdate = false;
			ProcessNotifications();
		}
	}

	/// <summary>
	/// Re-broadcasts only the list's SHOWN and HIDDEN states as this screen's own and ignores the
	/// animating states. A HIDDEN that arrives while mObjectiveScreenOpen is still true means the
	/// list closed without going through HideObjectiveList, so that method runs to bring the flag
	/// and notifications in line.
	/// </summary>
	private void OnObjectivesListAnimStateChanged(UiScreenBase sender, UiAnimationStateBasic newState)
	{
		if (newState == UiAnimationStateBasic.SHOWN)
		{
			AnimationState = UiAnimationStateBasic.SHOWN;
			DispatchAnimationState();
		}
		else if (newState == UiAnimationStateBasic.HIDDEN)
		{
			AnimationState = UiAnimationStateBasic.HIDDEN;
			DispatchAnimationState();
			if (mObjectiveScreenOpen)
			{
				HideObjectiveList();
			}
		}
	}

    public override void HandleEscapePressed()
    {
		OnCloseButtonPressed();
    }

	public void HideObjectiveList()
	{
		// Cleared before Hide, so the HIDDEN event after the list's animation does not call back
		// into this method.
		mObjectiveScreenOpen = false;
		ObjectiveList.Hide();
		ProcessNotifications();
		DispatchEscapePressed();
	}

	public void ShowObjectiveList()
	{
		// Repeated calls while the list is open are ignored, so the claimable focus is applied
		// only on the first open.
		if(!mObjectiveScreenOpen)
		{
			mObjectiveScreenOpen = true;
			ObjectiveList.Show();
			ObjectiveList.FocusFirstClaimableObjective();
		}
	}

	public void ShowObjectiveListFocusNew()
	{
		ObjectiveList.FocusFirstNewObjective();
		ShowObjectiveList();
	}
	
	public void ShowObjectiveListFocusSpecificObjective(Objective focus)
	{
		ObjectiveList.FocusObjective(focus);
		ShowObjectiveList();
	}

	public void OnCloseButtonPressed()
	{
		HideObjectiveList();
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}

	public void OnObjectivesButtonPressed()
	{
		if(mObjectiveScreenOpen)
		{
			HideObjectiveList();
		}
		else if(!mNavigator.AreScreensOrPopupsOpen())
		{
			mNavigator.ShowObjectiveHud();
		}
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}

	public void UpdateObjectives(ObjectiveManager manager)
	{
		ObjectiveList.UpdateObjectives(manager);
		UpdateNewObjectiveCount(manager);
	}

	public void UpdateNewObjectiveCount(ObjectiveManager manager)
	{
		// The bool cast uses Unity's object test, so a destroyed label skips the update. Counts
		// are also ignored until the HUD is enabled.
		if(mEnabled && (bool)ObjectiveCount)
		{
			mNumUnviewedObjectives = manager.UnviewedObjectiveCount;
			
			// At bunker level 3 or below the badge counts all incomplete objectives instead of
			// unviewed ones; for example, 2 unviewed and 5 incomplete shows 5.
			if(World.Instance.Bunker.Level <= 3) {
				mNumUnviewedObjectives = manager.GetIncompleteObjectiveCount();
			}
			ObjectiveCount.text = mNumUnviewedObjectives.ToString();
			if (mNumUnviewedObjectives > 0)
			{
				ObjectiveCountBacking.SetActive(true);
				ObjectiveCount.gameObject.SetActive(true);
			}
			else
			{
				ObjectiveCountBacking.SetActive(false);
				ObjectiveCount.gameObject.SetActive(false);
			}
		}
	}

	public void SetNotificationList(Queue<ObjectiveNotificationOccurrence> notificationOccurences)
	{
		// Replaces the queue reference and tries to show its first entry at once.
		mNotificationsToDisplay = notificationOccurences;
		ProcessNotifications();
	}

	private void OnNotificationAnimatedOut()
	{
		mShouldProcessOnNextUpdate = true;
	}

	private void ProcessNotifications()
	{
		// Every condition must hold for one entry to show. Otherwise entries stay queued until a
		// later trigger: a new list, the list hiding, or the notifier finishing.
		if (mEnabled && mNotificationsToDisplay != null && mNotificationsToDisplay.Count > 0 && !mObjectiveScreenOpen && !ObjectiveNotifier.IsActive())
		{
			ObjectiveNotifier.Show(mNotificationsToDisplay.Dequeue());
		}
	}
}
