/*
 * Builds the info popup for a storage building. Show fills the resource meter from ammo when the
 * building has ammo capacity, otherwise from steel, then fills the HP meter and opens the popup
 * titled with name and level. Update re-titles the popup when the building's level differs from
 * the one stored by Show.
 */
using UnityEngine;

public class UiInfoBuildingStorage : MonoBehaviour
{
  private string PORTRAIT_ASSET_TYPE = "portrait_";
  private string ICON_ASSET_HP = "icon_stat_hp";
  private string ICON_ASSET_AMMO_STORAGE = "icon_stat_ammo_storage";
  private string ICON_ASSET_STEEL_STORAGE = "icon_stat_steel_storage";
  private BuildingBase mBuilding;
  private int mPreviousLevel;

  public PopupWindow PopupWindow;
  public UILabel DescriptionLabel;
  public UI2DSprite BuildingPortrait;
  public UiStatMeter StatMeterResource;
  public UiStatMeter StatMeterHP;

  public void Show(BuildingBase building)
  {
    mBuilding = building;
    mPreviousLevel = mBuilding.EntityDefinition.Level;
    BuildingPortrait.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(PORTRAIT_ASSET_TYPE + mBuilding.EntityDefinition.UiAssetId);
    DescriptionLabel.text = LocalizationUtil.LocPrint(mBuilding.EntityDefinition.LocDesc);

    // Ammo is checked first, so a building with both capacities shows only ammo. With neither,
    // StatMeterResource is left as it was.
    if (building.GetResourceCapacity(ResourceType.Ammo) > 0)
    {
      StatMeterResource.SetIcon(ICON_ASSET_AMMO_STORAGE);

      // The meter shows the stored amount against capacity. For example, 300 of 1000 ammo appears
      // as the fraction 300 over 1000 with the meter at that ratio.
      var resourceCurrent = building.EntityState.GetCurrentResources(ResourceType.Ammo);
      var resourceMax = building.GetResourceCapacity(ResourceType.Ammo);

      StatMeterResource.SetData(
        LocalizationUtil.LocPrint(LocalizationKeys.STAT_PROGRESS_LABEL_FRACTION, 
        Localization.Get(LocalizationKeys.STAT_STORAGE), 
        LocalizationUtil.LocalizeNumber(resourceCurrent), 
        LocalizationUtil.LocalizeNumber(resourceMax)), resourceCurrent, resourceMax);
    }
    else if (building.GetResourceCapacity(ResourceType.Steel) > 0)
    {
      // Reached only when ammo capacity is not above zero.
      StatMeterResource.SetIcon(ICON_ASSET_STEEL_STORAGE);

      var resourceCurrent = building.EntityState.GetCurrentResources(ResourceType.Steel);
      var resourceMax = building.GetResourceCapacity(ResourceType.Steel);

      StatMeterResource.SetData(
        LocalizationUtil.LocPrint(LocalizationKeys.STAT_PROGRESS_LABEL_FRACTION, 
          Localization.Get(LocalizationKeys.STAT_STORAGE), 
          LocalizationUtil.LocalizeNumber(resourceCurrent), 
          LocalizationUtil.LocalizeNumber(resourceMax)), resourceCurrent, resourceMax);
    }
    else
    {
      // neither ammo nor steel
    }

    StatMeterHP.SetIcon(ICON_ASSET_HP);
    // Health values are floored to whole numbers for the meter text and fill.
    var buildingCurrentHP = Mathf.FloorToInt(mBuilding.EntityState.CurrentHealth);
    var buildingMaxHP = Mathf.FloorToInt(mBuilding.EntityDefinition.MaxHealth);
    StatMeterHP.SetData(
      LocalizationUtil.LocPrint(LocalizationKeys.STAT_PROGRESS_LABEL_FRACTION, 
        Localization.Get(LocalizationKeys.STAT_HP), 
        LocalizationUtil.LocalizeNumber(buildingCurrentHP), 
        LocalizationUtil.LocalizeNumber(buildingMaxHP)), buildingCurrentHP, buildingMaxHP);

    PopupWindow.Show(GetWindowTitle(), false, ScrimType.Standard);
  }

  public void Hide()
  {
  }

  public void Update()
  {
    // mPreviousLevel is only set in Show, so once the level changes the title is set again on
    // every frame.
    if (mBuilding != null && mPreviousLevel != mBuilding.EntityDefinition.Level)
    {
      PopupWindow.SetTitle(GetWindowTitle());
    }
  }

  string GetWindowTitle()
  {
    return Localization.Get(mBuilding.EntityDefinition.LocName) + " " +
      LocalizationUtil.LocPrint(LocalizationKeys.INFO_LEVEL_BRACKETS, LocalizationUtil.LocalizeNumber(mBuilding.EntityDefinition.Level));
  }
}
