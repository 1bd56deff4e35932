/*
 * Builds the info popup for a basic building. Show stores the building and its current level, sets
 * the portrait, description and HP meter, then opens the popup titled with the localized name and
 * the bracketed level. Update re-titles the popup when the building's level differs from the
 * stored one.
 */
using UnityEngine;

public class UiInfoBuildingBasic : ActivatedBehavior
{
  private string PORTRAIT_ASSET_TYPE = "portrait_";
  private string ICON_ASSET_HP = "icon_stat_hp";

  private BuildingBase mBuilding;
  private int mPreviousLevel;

  public PopupWindow PopupWindow;
  public UILabel DescriptionLabel;
  public UI2DSprite BuildingPortrait;
  public UiStatMeter StatMeterHP;

  protected override void OnActivated()
  {
  }

  protected override void OnDeactivated()
  {
  }

  public void Show(BuildingBase building)
  {
    mBuilding = building;
    // This snapshot of the level is what Update compares against on each frame.
    mPreviousLevel = mBuilding.EntityDefinition.Level;
    BuildingPortrait.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(PORTRAIT_ASSET_TYPE + mBuilding.EntityDefinition.UiAssetId);
    DescriptionLabel.text = LocalizationUtil.LocPrint(mBuilding.EntityDefinition.LocDesc);

    StatMeterHP.SetIcon(ICON_ASSET_HP);
    // Health values are floored to whole numbers for both the meter text and the meter fill.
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
    // mPreviousLevel is set only in Show, so after a level change the title is set again on every
    // frame until Show runs again.
    if (mBuilding != null && mPreviousLevel != mBuilding.EntityDefinition.Level)
    {
      PopupWindow.SetTitle(GetWindowTitle());
    }
	}

  string GetWindowTitle()
  {
    // The title is the localized name, a space, then the level in the INFO_LEVEL_BRACKETS format.
    return Localization.Get(mBuilding.EntityDefinition.LocName) + " " +
      LocalizationUtil.LocPrint(LocalizationKeys.INFO_LEVEL_BRACKETS, LocalizationUtil.LocalizeNumber(mBuilding.EntityDefinition.Level));
  }
}
