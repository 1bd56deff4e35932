/*
 * Counts a UILabel's number from a start value to an end value, one fixed integer step per frame,
 * after a delay of some frames. Play sets up the run and shows the start value at once. Update
 * fires AnimationBegin when the delay ends, then steps and clamps the value, and fires
 * AnimationComplete when the target is reached or passed. Each shown value goes through
 * LocFormatId when one is set.
 */
using UnityEngine;

public class AnimTextCount : MonoBehaviour
{
	public delegate void AnimBeginHandler();

	public delegate void AnimCompleteHandler();

	private bool isPlaying;

	private bool isDelaying;

	private int currentValue;

	private int targetValue;

	private int step;

	private int delayFramesRemaining;

	private bool isCountingUp = true;

	private string formatString;

	public int NumDurationFrames;

	public int NumDelayFrames;

	public string LocFormatId;

	public UILabel Label;

	public event AnimBeginHandler AnimationBegin;

	public event AnimCompleteHandler AnimationComplete;

	private void OnAnimBegin()
	{
		if (this.AnimationBegin != null)
		{
			this.AnimationBegin();
		}
	}

	private void OnAnimComplete()
	{
		if (this.AnimationComplete != null)
		{
			this.AnimationComplete();
		}
	}

	public void Play(int startValue, int endValue, string numericFormatString = "N0")
	{
		formatString = numericFormatString;
		string text = "";
		if (!string.IsNullOrEmpty(LocFormatId))
		{
			text = LocalizationUtil.LocPrint(LocFormatId, startValue.ToString(formatString));
		}
		else
		{
			text = startValue.ToString(formatString);
		}
		Label.text = text;
		currentValue = startValue;
		targetValue = endValue;
		isCountingUp = endValue >= startValue;
		// Integer division. For example, 0 to 1000 over 30 frames gives a step of 33: 30 frames
		// reach 990, and the 31st reaches 1023, which is clamped to 1000. NumDurationFrames must
		// not be zero, or this throws.
		step = (endValue - startValue) / NumDurationFrames;
		// A gap smaller than the frame count divides to 0. For example, 0 to 10 over 30 frames is
		// forced to a step of 1, so it takes 10 frames.
		if (step == 0)
		{
			step = (isCountingUp ? 1 : (-1));
		}
		delayFramesRemaining = NumDelayFrames;
		isPlaying = true;
		isDelaying = true;
	}

	private void Update()
	{
		if (!isPlaying)
		{
			return;
		}
		if (isDelaying)
		{
			// The count is decremented before it is checked, so even with NumDelayFrames at 0 the
			// first Update is spent here and counting starts on the next frame.
			delayFramesRemaining--;
			if (delayFramesRemaining <= 0)
			{
				isDelaying = false;
				OnAnimBegin();
			}
			return;
		}
		currentValue += step;
		// Reaching the target stops playback, but the label is still written below in the same
		// frame. AnimationComplete fires before the final value is written.
		if ((isCountingUp && currentValue >= targetValue) || (!isCountingUp && currentValue <= targetValue))
		{
			isPlaying = false;
			isDelaying = false;
			currentValue = targetValue;
			OnAnimComplete();
		}
		string text = "";
		if (!string.IsNullOrEmpty(LocFormatId))
		{
			text = LocalizationUtil.LocPrint(LocFormatId, currentValue.ToString(formatString));
		}
		else
		{
			text = currentValue.ToString(formatString);
		}
		Label.text = text;
	}
}
