/*
 * Renders one row of the objective list from an Objective and handles its claim and take-me-there
 * taps. Initialize binds the objective and calls RefreshInfo, which hides every optional element
 * and then turns on those for the row's layout. Value-based objectives show a title, a flower
 * meter, and either progress with a reward preview or a completed or claimable state. Other
 * objectives show a large description, an icon picked by type, and either a take-me-there button
 * or a completed marker with an optional claim button. Localized format strings are cached in
 * static fields shared by all rows.
 */
using UnityEngine;
using TorviVia;

public class UIObjectiveListItem : MonoBehaviour
{
	public UILabel TitleLabel;
	public UILabel DescriptionSmallLabel;
	public UILabel DescriptionLargeLabel;
	public UILabel CompleteLabel;
	public UI2DSprite CompleteButtonSmall;
	public UI2DSprite CompleteButtonLarge;
	public UI2DSprite TakeMeThereButton;
	public UiObjectiveFlowerMeter FlowerMeter;
	public GameObject RewardInfoContainer;
	public UILabel RewardInfoXpLabel;
	public UILabel RewardInfoPcLabel;
	public UiMeter ProgressBar;
	public UILabel ProgressBarLabel;
	public GameObject ClaimButton;
	public UILabel ClaimButtonXpLabel;
	public UILabel ClaimButtonPcLabel;
	public UI2DSprite BuildIcon;
	public UI2DSprite RescueIcon;
	public UI2DSprite UpgradeIcon;	
	
	public Objective Objective
	{
		get {return mObjective;}
	}
	private Objective mObjective;
	/// <summary>
	/// Static, loaded on the first Initialize of any row and reused by all rows afterward.
	/// </summary>
	private static string mLocalizedAdditiveValue;
	private static string mLocalizedFraction;
	

	public void Initialize(Objective objective)
	{
		LocalizeStrings();

		mObjective = objective;
		
		ProgressBar.Initialize();
		RefreshInfo(false);
	}

	private void RefreshInfo(bool animate)
	{
		int currLevel = mObjective.CurrentLevel;	
		// The target value is the only token substituted into the name and description.
		string[] tokens = new string[1] { mObjective.ValueTarget.ToString() };

		// First, Set all the fields inactive
		CompleteButtonSmall.gameObject.SetActive(false);
		CompleteButtonLarge.gameObject.SetActive(false);
		RewardInfoContainer.SetActive(false);
		ProgressBar.gameObject.SetActive(false);
		ClaimButton.SetActive(false);
		FlowerMeter.gameObject.SetActive(false);
		TitleLabel.gameObject.SetActive(false);
		TakeMeThereButton.gameObject.SetActive(false);

		DescriptionSmallLabel.gameObject.SetActive(false);
		DescriptionLargeLabel.gameObject.SetActive(false);
		CompleteButtonSmall.gameObject.SetActive(false);
		CompleteButtonLarge.gameObject.SetActive(false);
		BuildIcon.gameObject.SetActive(false);
		RescueIcon.gameObject.SetActive(false);
		UpgradeIcon.gameObject.SetActive(false);
		
		// May be null. In value-based rows, a null reward and a claimed one both give the
		// completed marker without a claim button.
		Objective.ObjectiveReward reward = mObjective.GetRewardForLevel(currLevel);
		if (mObjective.IsValueBased)
		{
			TitleLabel.text = LocalizationUtil.LocPrint(mObjective.Name, tokens);
			TitleLabel.gameObject.SetActive(true);
			DescriptionSmallLabel.text = LocalizationUtil.LocPrint(mObjective.Description, tokens);
			DescriptionSmallLabel.gameObject.SetActive(true);
			FlowerMeter.SetProgressForObjectiveLevel(mObjective, animate);
			FlowerMeter.gameObject.SetActive(true);
			
			if (mObjective.IsCurrentLevelComplete)
			{
				if (reward == null || reward.IsClaimed)
				{
					CompleteLabel.text = Localization.Get("TXT_OBJECTIVE_COMPLETE_MSG");
					CompleteButtonLarge.gameObject.SetActive(true);
				}
				else
				{
					PopulateClaimButton(reward);
					ClaimButton.SetActive(true);
				}
			}
			else
			{
				ProgressBar.gameObject.SetActive(true);
				PopulateProgressBar(mObjective.CurrentValue, mObjective.ValueTarget);
				if (reward != null)
				{
					PopulateRewardInfo(reward);
					RewardInfoContainer.SetActive(true);
				}
			}
		}
		else
		{
			DescriptionLargeLabel.text = LocalizationUtil.LocPrint(mObjective.Description, tokens);
			DescriptionLargeLabel.gameObject.SetActive(true);

			// Matched on the enum name as text; any value other than Build or Rescue gets the
			// upgrade icon.
			switch (mObjective.IconType.ToString())
			{
				case "Build":
					BuildIcon.gameObject.SetActive(true);
					break;
				case "Rescue":
					RescueIcon.gameObject.SetActive(true);
					break;
				default:
					UpgradeIcon.gameObject.SetActive(true);
					break;				
			}

			if (mObjective.IsCurrentLevelComplete)
			{
				TakeMeThereButton.gameObject.SetActive(false);
				// Non-value rows show the completed marker even while a claim is open, next to the
				// claim button.
				if(reward != null && !reward.IsClaimed)
				{
					PopulateClaimButton(reward);
					ClaimButton.SetActive(true);
				}
				CompleteLabel.text = Localization.Get("TXT_OBJECTIVE_COMPLETE_MSG");
				CompleteButtonSmall.gameObject.SetActive(true);
			}
			else
			{	
				TakeMeThereButton.gameObject.SetActive(true);
			}
		}
	}
	
	public void OnClaimButtonPressed()
	{
		if (mObjective != null)
		{
			// Claims only when the current level has a reward. The row is still refreshed with
			// animation after RefreshValue updates the objective.
			Objective.ObjectiveReward reward = mObjective.GetRewardForLevel(mObjective.CurrentLevel);
			if (reward != null)
			{
				mObjective.ClaimRewardForLevel(mObjective.CurrentLevel);
				SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIObjectiveClaim);
			}

			mObjective.RefreshValue();
			RefreshInfo(true);
		}
	}

    public void OnBackgroundPressed()
    {
		if (mObjective != null)
		{
			// Only acts once Initialize has bound an objective.
			mObjective.Navigate();
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIObjectiveTakeMeThere);
		}
    }

	private void PopulateProgressBar(int current, int max)
	{
		// Clamped so overshoot shows as full; for example, 12 of 10 reads "10/10"-style text and
		// fills 1.0.
		current = Mathf.Min(current, max);
		ProgressBar.SetValue((float)current / (float)max, -1, -1);
		// The fraction string takes current, then max, as its two tokens.
		ProgressBarLabel.text = LocalizationUtil.LocReplaceTokens(mLocalizedFraction, new string[2] { current.ToString(), max.ToString() });
	}

	private void PopulateRewardInfo(Objective.ObjectiveReward reward)
	{
		RewardInfoXpLabel.text = LocalizationUtil.LocReplaceTokens(mLocalizedAdditiveValue, new string[1] { reward.Xp.ToString() });
		RewardInfoPcLabel.text = LocalizationUtil.LocReplaceTokens(mLocalizedAdditiveValue, new string[1] { reward.PremiumCurrency.ToString() });
	}

	private void PopulateClaimButton(Objective.ObjectiveReward reward)
	{
		ClaimButtonXpLabel.text = LocalizationUtil.LocReplaceTokens(mLocalizedAdditiveValue, new string[1] { reward.Xp.ToString() });
		ClaimButtonPcLabel.text = LocalizationUtil.LocReplaceTokens(mLocalizedAdditiveValue, new string[1] { reward.PremiumCurrency.ToString() });
	}

	private void LocalizeStrings()
	{
		// Both strings are loaded together, so checking one is enough.
		if (mLocalizedAdditiveValue == null)
		{
			mLocalizedAdditiveValue = Localization.Get("TXT_ADDITIVE_VALUE");
			mLocalizedFraction = Localization.Get("TXT_FRACTION");
		}
	}
}	
