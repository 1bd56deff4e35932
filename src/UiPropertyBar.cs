/*
 * A stat row with an icon, a value label and a meter, working in one of two modes. Comparison mode
 * shows the current value plus a signed difference to an upgrade value, drawn as primary and
 * secondary meter fills. Fraction mode shows current out of max with no secondary fill. Integer
 * overloads convert to float and forward, and mIsFraction and mMaxValue keep the mode and maximum
 * so UpdateCurrentValue can later refresh only the label and primary fill.
 */
using UnityEngine;
using System;
using TorviVia;

public class UiPropertyBar : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel CurrentValueLabel;
	public UILabel UpgradeValueLabel;
	public UiMeter Meter;
	public UI2DSprite Icon;

	public const int DEFAULT_ICON_HEIGHT = 124;

	private const int BAR_LABEL_GAP = 20;
	private const float METER_OFFSET = 0.04f;

	private bool mIsFraction;
	private float mMaxValue;

	public void Initialize(string name, int currentValue, int upgradeValue, int maxValue, string iconAssetId, int iconHeight = DEFAULT_ICON_HEIGHT)
	{
		Initialize(name, (float)currentValue, (float)upgradeValue, (float)maxValue, iconAssetId, iconHeight);
	}

	/// <summary>
	/// A negative upgradeValue hides the difference label and makes SetMeter clear the secondary
	/// fill.
	/// </summary>
	public void Initialize(string name, float currentValue, float upgradeValue, float maxValue, string iconAssetId, int iconHeight = DEFAULT_ICON_HEIGHT)
	{
		NameLabel.text = name;
		mIsFraction = false;
		mMaxValue = maxValue;
		CurrentValueLabel.text = currentValue.ToString();
		if(upgradeValue >= 0)
		{
			string label = "TXT_ADDITIVE_VALUE";
			// For a decrease the values are swapped after the current label is written. Current
			// 100 with upgrade 80 prints "100" with a subtractive 20, and the meter then gets 80
			// as primary and 100 as secondary.
			if(upgradeValue < currentValue)
			{
				label = "TXT_SUBTRACTIVE_VALUE";

				// This swap is to print out value diffs correctly
				float temp = upgradeValue;
				upgradeValue = currentValue;
				currentValue = temp;
			}
				
			UpgradeValueLabel.text = LocalizationUtil.LocPrint(label, (upgradeValue - currentValue).ToString());
			// Placed BAR_LABEL_GAP to the right of the current value's printed width, so the
			// current label's text must be set before this line.
			UpgradeValueLabel.gameObject.transform.localPosition = new Vector3(CurrentValueLabel.gameObject.transform.localPosition.x + CurrentValueLabel.printedSize.x + BAR_LABEL_GAP, CurrentValueLabel.gameObject.transform.localPosition.y, 0.0f);
			UpgradeValueLabel.gameObject.SetActive(true);
		}
		else
		{
			UpgradeValueLabel.gameObject.SetActive(false);
		}

		SetIcon(iconAssetId, iconHeight);
		SetMeter(currentValue, upgradeValue, maxValue);
	}

	public void Initialize(string name, int currentValue, int maxValue, string iconAssetId, int iconHeight = DEFAULT_ICON_HEIGHT)
	{
		Initialize(name, (float)currentValue, (float)maxValue, iconAssetId, iconHeight);
	}

	public void Initialize(string name, float currentValue, float maxValue, string iconAssetId, int iconHeight = DEFAULT_ICON_HEIGHT)
	{
		mIsFraction = true;
		mMaxValue = maxValue;
		NameLabel.text = name;
		CurrentValueLabel.text = LocalizationUtil.LocPrint("TXT_FRACTION", currentValue.ToString(), maxValue.ToString());
		UpgradeValueLabel.gameObject.SetActive(false);
		SetIcon(iconAssetId, iconHeight);
		// Passing -1 makes SetMeter clear the secondary fill.
		SetMeter(currentValue, -1, maxValue);
	}

	public void UpdateCurrentValue(int currentValue)
	{
		UpdateCurrentValue((float)currentValue);
	}

	/// <summary>
	/// Keeps the mode and maximum set by the last Initialize call; the secondary fill is left as it
	/// is.
	/// </summary>
	public void UpdateCurrentValue(float currentValue)
	{
		if(mIsFraction)
		{
			CurrentValueLabel.text = LocalizationUtil.LocPrint("TXT_FRACTION", currentValue.ToString(), mMaxValue.ToString());
		}
		else
		{
			CurrentValueLabel.text = currentValue.ToString();
		}
		Meter.SetValueWithOffset(currentValue, mMaxValue, METER_OFFSET);
	}

	private void SetIcon(string iconAssetId, int iconHeight)
	{
		UnityEngine.Sprite sprite = UISpriteManager.Instance.FindSprite(iconAssetId);
		// Width follows the sprite's aspect ratio: a 64x32 sprite at height 124 gives a width of
		// 248.
		Icon.aspectRatio = sprite.rect.width / sprite.rect.height;
		Icon.height = iconHeight;
		Icon.width = Convert.ToInt32(Icon.height * Icon.aspectRatio);
		Icon.sprite2D = sprite;
	}

	private void SetMeter(float currentValue, float upgradeValue, float maxValue)
	{
		Meter.Initialize();
		Meter.SetValueWithOffset(currentValue, maxValue, METER_OFFSET);
		if(upgradeValue >= 0)
		{
			Meter.SetSecondaryValueWithOffset(upgradeValue, maxValue, METER_OFFSET);
		}
		else
		{
			Meter.SetSecondaryValue(0);
		}
	}
}
