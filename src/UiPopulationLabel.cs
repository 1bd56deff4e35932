/*
 * Shows a fading message about population leaving whenever the Population raises an attrition
 * event with a positive value. It subscribes on activation and unsubscribes on deactivation. The
 * handler fades the label in, resets the hold timer, and picks the singular text for exactly one
 * and the numbered text otherwise. Update holds the label for three seconds of world time after it
 * is fully visible, then fades it out and lets DisableLabel hide it when the fade finishes.
 */
using TorviVia;
using UnityEngine;

public class UiPopulationLabel : ActivatedBehavior
{
	private UILabel mLabel;

	private TweenAlpha mTweenAlpha;

	private const float kDisableTime = 3f;

	private float mTimer;

	private Population mPopulation;

	protected override void Start()
	{
		base.Start();
	}

	protected override void OnActivated()
	{
		this.mPopulation = World.GetInstance().Population;
		this.mPopulation.PopulationAttrition += new Population.PopulationAttritionEventHandler(this.Population_PopulationAttrition);
		this.mLabel = base.GetComponent<UILabel>();
		this.mTweenAlpha = base.GetComponent<TweenAlpha>();
	}

	private void Update()
	{
		// mLabel.enabled serves as the visible flag: DisableLabel turns it off, so no timing
		// happens while the label is hidden.
		if (this.mLabel.enabled && this.mTweenAlpha.value > 0.99f)
		{
			this.mTimer += World.DeltaTime;
			if (this.mTimer > 3f)
			{
				this.mTweenAlpha.PlayReverse();
				EventDelegate.Add(this.mTweenAlpha.onFinished, new EventDelegate.Callback(this.DisableLabel));
			}
		}
	}

	protected override void OnDeactivated()
	{
		this.mPopulation.PopulationAttrition -= new Population.PopulationAttritionEventHandler(this.Population_PopulationAttrition);
	}

	private void DisableLabel()
	{
		this.mLabel.enabled = false;
		EventDelegate.Remove(this.mTweenAlpha.onFinished, new EventDelegate.Callback(this.DisableLabel));
		this.mTweenAlpha.enabled = false;
	}

	private void Population_PopulationAttrition(Population sender, int value)
	{
		if (value > 0)
		{
			this.mLabel.enabled = true;
			this.mTimer = 0f;
			this.mTweenAlpha.enabled = true;
			this.mTweenAlpha.PlayForward();
			// A value of 1 uses the singular text with no arguments; 2 or more pass the count, so
			// 5 fills the text with "5".
			if (value == 1)
			{
				this.mLabel.text = LocalizationUtil.LocPrint("TXT_HUD_POPULATION_LEAVING_SINGLE", new string[0]);
			}
			else
			{
				this.mLabel.text = LocalizationUtil.LocPrint("TXT_HUD_POPULATION_LEAVING", new string[]
				{
					value.ToString()
				});
			}
		}
	}
}
