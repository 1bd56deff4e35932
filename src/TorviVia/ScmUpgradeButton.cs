/*
 * Upgrade button that shows the primary resource cost of upgrading the bound unit or building,
 * with a matching icon, and opens an upgrade screen when pressed. Cost, icon and colour are all
 * computed once, in Initialize.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmUpgradeButton : SelectionContextMenuButtonBase
  {
    private static readonly Color TINT_COST_NORMAL = new Color(248f/255f, 218f/255f, 23f/255f);
    private static readonly Color TINT_COST_INSUFFICIENT_FUNDS = new Color(255f/255f, 50f/255f, 0);

    private static string ASSET_NAME_STEEL_ICON = "ui_icon_steel";
    private static string ASSET_NAME_AMMO_ICON = "ui_icon_ammo";
    
    private EntityBase mEntityRef = null;
    private UiNavigator mNavigator = null;
    
    public UILabel CostLabel;
    public UI2DSprite ResourceIcon;
    
    public void Start()
    {
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    public void Initialize(EntityBase entity)
    {
      mEntityRef = entity;

      ResourceManager resMgr = World.GetInstance().ResourceManager;      
      ResourceCount upgradeCost;
      // Any entity not of type Unit goes through the BuildingBase path.
      if (entity.IsOfType(EntityType.Unit))
      {
        UnitBase unit = entity as UnitBase;
        upgradeCost = unit.GetUpgradeResourceCount();
      }
      else
      {
        BuildingBase building = entity as BuildingBase;
        upgradeCost = building.GetUpgradeResourceCount();
      }
      
      // Ammo selects the ammo icon; every other primary resource type falls back to the steel
      // icon.
      if (upgradeCost.PrimaryResource == ResourceType.Ammo)
      {
        ResourceIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_NAME_AMMO_ICON);
      }
      else
      {
        ResourceIcon.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_NAME_STEEL_ICON);
      }
      CostLabel.text = upgradeCost.PrimaryResourceCount.ToString();
      
      // The colour reflects affordability at Initialize time only. It is yellow when the resource
      // manager can spend the full cost and red otherwise.
      if (resMgr.CanSpendResources(upgradeCost))
      {
        CostLabel.color = TINT_COST_NORMAL;
      }
      else
      {
        CostLabel.color = TINT_COST_INSUFFICIENT_FUNDS;
      }
    }
    
    // this button will never need to be updated, it operates off static commands
    
    public override void OnButtonPressed()
    {
      if (!mNavigator.AreScreensOrPopupsOpen() && mButtonEnabled)
      {
        base.OnButtonPressed();
        
        // Heroes get their dedicated upgrade screen; every other entity, including other units,
        // gets the generic upgrade popup.
        if (mEntityRef.IsOfType(EntityType.Hero))
        {
          mNavigator.ShowHeroUpgradeScreen(mEntityRef as Hero);
        }
        else
        {
          mNavigator.ShowUpgradePopupForEntity(mEntityRef);
        }
      }
    }
    
    public override void ClearEntityReferences()
    {
      mEntityRef = null;
    }
  }
}
