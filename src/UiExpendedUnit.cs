/*
 * Shows one unit type's portrait, level and remaining count in the replay HUD. Each call to
 * UpdateRemainingCount lowers the count by one and greys the sprites once the count reaches zero.
 */
using UnityEngine;

public class UiExpendedUnit : MonoBehaviour 
{
	#region PUBLIC

	public UI2DSprite Portrait;
	public UILabel CountLabel;
	public UILabel LevelLabel;
	public TorviVia.UiSpriteGrayscaleSwitcher[] GrayScaleSwitchers;
	#endregion PUBLIC


	#region PRIVATE
	private static string ASSET_PREFIX_PORTRAIT = "ui_unit_portrait_small_";

	private int mLastRemaining;
	#endregion PRIVATE


	#region PUBLIC_METHODS
	public void Initialize(string portraitId, int initialCount, int level)
	{
		Portrait.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(ASSET_PREFIX_PORTRAIT + portraitId);
        
        CountLabel.text = LocalizationUtil.LocPrint("TXT_TIMES_NUMBER", new string[] { initialCount.ToString() });
        LevelLabel.text = LocalizationUtil.LocPrint("TXT_LEVEL_ABBR", new string[] { level.ToString() });
		mLastRemaining = initialCount;
	}

	/// <summary>
	/// Starting from 2, the first call shows 1 and the second shows 0 and greys the sprites. A
	/// third call goes to -1, leaves the label unchanged and sets grayscale again.
	/// </summary>
	public void UpdateRemainingCount()
	{
		mLastRemaining--;
        if (mLastRemaining >= 0)
        {
            CountLabel.text = LocalizationUtil.LocPrint("TXT_TIMES_NUMBER", new string[] { mLastRemaining.ToString() });
        }
		if (mLastRemaining <= 0)
		{
			foreach (TorviVia.UiSpriteGrayscaleSwitcher switcher in GrayScaleSwitchers)
			{
				switcher.SetGrayscale(true);
			}
		}
	}
	#endregion PUBLIC_METHODS

}
