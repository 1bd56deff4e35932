/*
 * Fills one small unit portrait in a raid log row with the sprite named by the small-portrait
 * prefix plus the asset id, and with localized level and count labels.
 */
using UnityEngine;

namespace TorviVia
{
  public class UiRaidLogEntryPortrait : MonoBehaviour
  {
    //------------------------------------------------------------------
    //------------------------------------------------------------------
    private static string ASSET_PREFIX_PORTRAIT = "ui_unit_portrait_small_";

    public UI2DSprite Portrait;
    public UILabel UnitLevel;
    public UILabel UnitCount;

    //------------------------------------------------------------------
    public void Initialize(string assetId, int level, int count)
    {
      Portrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_PREFIX_PORTRAIT + assetId);
      UnitLevel.text = LocalizationUtil.LocPrint(LocalizationKeys.LEVEL_ABBR, level.ToString());
      this.UnitCount.text = LocalizationUtil.LocPrint(LocalizationKeys.TIMES_NUMBER, count.ToString());
    }
  }
}
