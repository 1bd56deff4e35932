/*
 * Shows a fading label with the number of population lost each time the Population raises an
 * attrition event with a positive value. On activation it subscribes to that event and caches the
 * label and its alpha and transform tweens. The handler sets the text, restarts both tweens and
 * resets a timer. Update counts world time once the label has faded in, and after three seconds
 * plays the fade in reverse; when that fade ends, DisableLabel hides the label and stops both
 * tweens.
 */
using TorviVia;
using UnityEngine;

public class UiPopulationDecrement : ActivatedBehavior
{
	private UILabel mLabel;

	private TweenAlpha mTweenAlpha;

	private TweenTransform mTweenTransform;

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
		this.mTweenTransform = base.GetComponent<TweenTransform>();
	}

	private void Update()
	{
		// The timer only advances once alpha is above 0.99, so the three seconds start when the
		// fade-in is essentially complete, not when the event fired.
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
		// A newly created delegate removes the earlier one because delegate equality compares
		// target and method.
		this.mPopulation.PopulationAttrition -= new Population.PopulationAttritionEventHandler(this.Population_PopulationAttrition);
	}

	private void DisableLabel()
	{
		this.mLabel.enabled = false;
		// DisableLabel unregisters itself from onFinished as it runs.
		EventDelegate.Remove(this.mTweenAlpha.onFinished, new EventDelegate.Callback(this.DisableLabel));
		this.mTweenAlpha.enabled = false;
		this.mTweenTransform.enabled = false;
	}

	private void Population_PopulationAttrition(Population sender, int value)
	{
		// Zero or negative attrition values leave the label untouched.
		if (value > 0)
		{
			this.mLabel.enabled = true;
			this.mTimer = 0f;
			this.mTweenAlpha.enabled = true;
			this.mTweenAlpha.PlayForward();
			this.mTweenTransform.enabled = true;
			// ResetToBeginning before PlayForward restarts the movement from its first position
			// for each new event, even in the middle of an animation.
			this.mTweenTransform.ResetToBeginning();
			this.mTweenTransform.PlayForward();
			this.mLabel.text = LocalizationUtil.LocPrint("TXT_HUD_POPULATION_LEAVING_DECREMENT", new string[]
			{
				value.ToString()
			});
		}
	}
}
