/*
 * Shows one unit group in an army storage list: the small portrait sprite for the unit's type and
 * level, a count label and a level label. The removal button hands the group's unit type back to
 * the owning upgrade screen.
 */
using UnityEngine;
using System;

namespace TorviVia
{
  public class UiArmyStoragePortrait : MonoBehaviour
  {
    //------------------------------------------------------------------
    //------------------------------------------------------------------
    private static string ASSET_PREFIX_PORTRAIT = "ui_unit_portrait_small_";
    /// <summary>
    /// Both colours are read from the UiUtil singleton once, during static initialisation of this
    /// class.
    /// </summary>
    private static readonly Color COLOUR_UNITS = UiUtil.Instance().ColorTextStandard;
    private static readonly Color COLOUR_UNITS_REMOVED = UiUtil.Instance().ColorTextAlert;

    public UI2DSprite Portrait;
    public UILabel UnitCountLabel;
    public UILabel LevelCountLabel;

    private UnitCount mUnitCount;
    private UiUpgradeRaidBuilding mUpgradeScreen;

    //------------------------------------------------------------------
    public void Initialize(UnitCount unitCount, UiUpgradeRaidBuilding upgradeScreen, Int32 removalAmount = 0)
    {
      mUnitCount = unitCount;
      mUpgradeScreen = upgradeScreen;

      // The portrait is set only when both the template and the level definition are found.
      // Otherwise the sprite keeps whatever it held before.
      var template = UnitTemplateModel.Instance().GetTemplateByName(unitCount.UnitType);
      if (template != null)
      {
        var definition = template.FindDefinitionByLevel(unitCount.Level);
        if (definition != null)
          Portrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_PREFIX_PORTRAIT + definition.UiAssetId);
      }

      if (removalAmount > 0)
      {
        // A positive removal amount shows the count left after removal in the alert colour. For
        // example, Count 10 and removalAmount 3 display 7 through the TIMES_NUMBER format.
        this.UnitCountLabel.text = LocalizationUtil.LocPrint(LocalizationKeys.TIMES_NUMBER, (mUnitCount.Count - removalAmount).ToString());
        this.UnitCountLabel.color = COLOUR_UNITS_REMOVED;
      }
      else
      {
        this.UnitCountLabel.text = LocalizationUtil.LocPrint(LocalizationKeys.TIMES_NUMBER, mUnitCount.Count.ToString());
        this.UnitCountLabel.color = COLOUR_UNITS;
      }
      this.LevelCountLabel.text = LocalizationUtil.LocPrint(LocalizationKeys.LEVEL_ABBR, mUnitCount.Level.ToString());
    }

    //------------------------------------------------------------------
    public void OnRemovalButtonPressed()
    {
      // Only the unit type is passed back, not the level or the count.
      mUpgradeScreen.OnArmyGroupRemoveButtonPressed(mUnitCount.UnitType);
    }
  }
}
