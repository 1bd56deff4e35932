/*
 * Shows one objective pop-up at a time for new objectives, progress or a completion, then hides it
 * after a set time. Show hides every section, fills the ones for the occurrence type, tells the
 * occurrence it was displayed, and animates in. Tween completion must call OnAnimateComplete,
 * which starts the timer after showing, or after hiding deactivates the object and runs the
 * callback the HUD uses to show the next queued pop-up. Update counts the timer down only while
 * fully shown.
 */
using UnityEngine;
using TorviVia;
using System;

public class UIObjectiveNotification : MonoBehaviour
{
	public UIWidget NotificationWidget;
	public TweenScale ScaleTween;
	public TweenAlpha AlphaTween;
	/// <summary>
	/// Seconds the pop-up stays fully shown before Update starts the hide.
	/// </summary>
	public float NotificationDuration = 3;	
	public GameObject NewChallengesInfo;
	public UILabel NewChallengesNumber;
	public UiMeter ProgressBar;
	public UILabel ProgressBarLabel;
	public UI2DSprite CheckMarkIcon;
	public UILabel CompletionTitleLabel;
	public UILabel ProgressTitleLabel;
	public UILabel DescriptionLabel;

	private ObjectiveNotificationOccurrence mNotificationOccurrence;
	/// <summary>
	/// This class's own state, separate from any screen base; IsActive and Update read it.
	/// </summary>
	private UiAnimationStateBasic mAnimationState;
	private float mTimer;
	private Action mOnHideCompleteCallback;
	public enum ObjectiveNotificationType { NEW_OBJECTIVES, OBJECTIVE_PROGRESS, OBJECTIVE_COMPLETION };
	private static string mLocalizedLevel;
	private static string mLocalizedFraction;
	
	public void Show(ObjectiveNotificationOccurrence notificationOccurrence)
	{
		LocalizeStrings();
		mNotificationOccurrence = notificationOccurrence;

		NewChallengesInfo.SetActive(false);
		ProgressBar.gameObject.SetActive(false);	
		CheckMarkIcon.gameObject.SetActive(false);	
		CompletionTitleLabel.gameObject.SetActive(false);	
		ProgressTitleLabel.gameObject.SetActive(false);	
		DescriptionLabel.gameObject.SetActive(false);	

		ProgressBar.Initialize();
		Objective objective = mNotificationOccurrence.ReferredObjective;
		switch (notificationOccurrence.Type)
		{
			case ObjectiveNotificationType.NEW_OBJECTIVES:
				NewChallengesNumber.text = notificationOccurrence.NumNewObjectives.ToString();
				NewChallengesInfo.SetActive(true);
				// just set number
				break;
			case ObjectiveNotificationType.OBJECTIVE_PROGRESS:
				ProgressBar.gameObject.SetActive(true);		
				PopulateProgressBar(objective.CurrentValue, objective.ValueTarget);
				// The level is shown one-based, so CurrentLevel 0 reads as level 1, followed by
				// the localized name.
				ProgressTitleLabel.text = LocalizationUtil.LocReplaceTokens(mLocalizedLevel, new string[1] { (objective.CurrentLevel + 1).ToString() }) + " " + LocalizationUtil.LocPrint(objective.Name);
				ProgressTitleLabel.gameObject.SetActive(true);		
				break;
			case ObjectiveNotificationType.OBJECTIVE_COMPLETION:
				// A target of 0 is rewritten to 1 of 1 on the objective itself, so the bar shows
				// full; the objective's values change, not only the display.
				if (objective.ValueTarget == 0)
				{
					objective.CurrentValue = 1;
					objective.ValueTarget = 1;
				}

				PopulateProgressBar(objective.CurrentValue, objective.ValueTarget);
				CompletionTitleLabel.text = LocalizationUtil.LocPrint(objective.Name);
				// Levels are zero-based: with NumLevels 3, levels 0 and 1 get the claim-with-next
				// message and level 2 the final complete message.
				if (objective.CurrentLevel < (objective.NumLevels - 1))
				{
					DescriptionLabel.text = Localization.Get("TXT_OBJECTIVE_CLAIM_MSG_WITH_NEXT");
				}
				else
				{
					DescriptionLabel.text = Localization.Get("TXT_OBJECTIVE_COMPLETE_MSG");
				}
				
				CheckMarkIcon.gameObject.SetActive(true);	
				CompletionTitleLabel.gameObject.SetActive(true);
				DescriptionLabel.gameObject.SetActive(true);		
				break;
		}

		// Runs before the animation starts.
		mNotificationOccurrence.OnDisplay();
		this.gameObject.SetActive(true);
		AnimateIn();
	}

	public void Hide()
	{
		AnimateOut();
	}

	public void SetAnimOutCompleteCallback(Action onHideCompleteCallback)
	{
		mOnHideCompleteCallback = onHideCompleteCallback;
	}

	private void PopulateProgressBar(int current, int max)
	{
		current = Mathf.Min(current, max);
		ProgressBar.SetValue(0, -1, -1);
		ProgressBar.SetValue(current, max, 10, 10);
		// Activated here as well, so completion pop-ups show the bar too.
		ProgressBar.gameObject.SetActive(true);
		ProgressBarLabel.text = LocalizationUtil.LocReplaceTokens(mLocalizedFraction, new string[2] { current.ToString(), max.ToString() });
	}

	private void AnimateIn()
	{
		if ((mAnimationState == UiAnimationStateBasic.HIDDEN) || (mAnimationState == UiAnimationStateBasic.ANIMATING_OUT))
		{
			mAnimationState = UiAnimationStateBasic.ANIMATING_IN;
			NotificationWidget.alpha = 0;
			// Tweens are rewound before playing forward, so each pop-up animates from the start,
			// even after an interrupted hide.
			ScaleTween.ResetToBeginning();
			AlphaTween.ResetToBeginning();
			ScaleTween.PlayForward();
			AlphaTween.PlayForward();
		}
	}

	private void AnimateOut()
	{
		if ((mAnimationState == UiAnimationStateBasic.SHOWN) || (mAnimationState == UiAnimationStateBasic.ANIMATING_IN))
		{
			mAnimationState = UiAnimationStateBasic.ANIMATING_OUT;
			ScaleTween.PlayReverse();
			AlphaTween.PlayReverse();
		}
	}

	public void OnAnimateComplete()
	{
		if (mAnimationState == UiAnimationStateBasic.ANIMATING_OUT)
		{
			this.gameObject.SetActive(false);
			mAnimationState = UiAnimationStateBasic.HIDDEN;
			if (mOnHideCompleteCallback != null)
			{
				mOnHideCompleteCallback();
			}			
		}
		else
		{
			// The timer restarts on every completed show.
			mTimer = NotificationDuration;
			mAnimationState = UiAnimationStateBasic.SHOWN;
		}
	}

	public bool IsActive()
	{
		return mAnimationState != UiAnimationStateBasic.HIDDEN;
	}

	public void Update()
	{
		if (mAnimationState == UiAnimationStateBasic.SHOWN)
		{
			mTimer -= Time.deltaTime;
			// AnimateOut changes the state away from SHOWN, so this fires only once per pop-up.
			if (mTimer <= 0)
			{
				AnimateOut();
			}
		}
	}

	private void LocalizeStrings()
	{
		if(mLocalizedLevel == null)
		{
			mLocalizedLevel = Localization.Get("TXT_LEVEL_VALUE_COLON");
			mLocalizedFraction = Localization.Get("TXT_FRACTION");
		}
	}
}
