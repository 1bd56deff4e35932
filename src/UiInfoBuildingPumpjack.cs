/*
 * Builds the info popup for a pumpjack building. It shows the portrait, description, HP meter and
 * a fuel label taken from the building state's CurrentPremiumCurrency, then opens the popup titled
 * with name and level. Update keeps the fuel label current on every frame and re-titles the popup
 * when the level differs from the one stored by Show.
 */
using UnityEngine;

public class UiInfoBuildingPumpjack : MonoBehaviour
{
  private string PORTRAIT_ASSET_TYPE = "portrait_";
  private string ICON_ASSET_HP = "icon_stat_hp";
  private BuildingBase mBuilding;
  private int mPreviousLevel;

  public PopupWindow PopupWindow;
  public UILabel DescriptionLabel;
  public UI2DSprite BuildingPortrait;
  public UILabel FuelLabel;
  public UiStatMeter StatMeterHP;

  public void Show(BuildingBase building)
  {
    mBuilding = building;
    mPreviousLevel = mBuilding.EntityDefinition.Level;
    BuildingPortrait.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(PORTRAIT_ASSET_TYPE + mBuilding.EntityDefinition.UiAssetId);
    DescriptionLabel.text = LocalizationUtil.LocPrint(mBuilding.EntityDefinition.LocDesc);

    // The fuel label concatenates fixed text with CurrentPremiumCurrency from the building's
    // state.
    FuelLabel.text = "Current Fuel: " + building.EntityState.CurrentPremiumCurrency;

    StatMeterHP.SetIcon(ICON_ASSET_HP);
    // Health values are floored to whole numbers before being shown and used as the meter range.
    var buildingCurrentHP = Mathf.FloorToInt(mBuilding.EntityState.CurrentHealth);
    var buildingMaxHP = Mathf.FloorToInt(mBuilding.EntityDefinition.MaxHealth);
    StatMeterHP.SetData(
      LocalizationUtil.LocPrint(LocalizationKeys.STAT_PROGRESS_LABEL_FRACTION, Localization.Get(LocalizationKeys.STAT_HP), LocalizationUtil.LocalizeNumber(buildingCurrentHP), LocalizationUtil.LocalizeNumber(buildingMaxHP)), buildingCurrentHP, buildingMaxHP);

    PopupWindow.Show(GetWindowTitle(), false, ScrimType.Standard);
  }

  public void Hide()
  {
  }

  public void Update()
  { 
    // Both refreshes wait until Show has stored a building.
    if(mBuilding != null)
    {
      // mPreviousLevel is not updated here, so after a level change the title is set again on
      // every frame.
      if (mPreviousLevel != mBuilding.EntityDefinition.Level)
      {
        PopupWindow.SetTitle(GetWindowTitle());
      }

      FuelLabel.text = "Current Fuel: " + mBuilding.EntityState.CurrentPremiumCurrency;
    }
  }

  string GetWindowTitle()
  {
    return Localization.Get(mBuilding.EntityDefinition.LocName) + " " +
      LocalizationUtil.LocPrint(LocalizationKeys.INFO_LEVEL_BRACKETS, LocalizationUtil.LocalizeNumber(mBuilding.EntityDefinition.Level));
  }
}
