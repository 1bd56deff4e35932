/*
 * Moves the selection from a building up to the building stacked on top of it. The icon is chosen
 * from the top building's definition name.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmSwitchToStackedBuildingButton : SelectionContextMenuButtonBase
  {
    private SelectBuilding mSelectBuildingRef = null;
    private EntityBase mEntityRef = null;
    private UiNavigator mNavigator = null;

    public UI2DSprite CannonIcon;
    public UI2DSprite TurretIcon;
    
    public void Start()
    {
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    public void Initialize(EntityBase entity, SelectBuilding selectBuilding)
    {
      mSelectBuildingRef = selectBuilding;
      mEntityRef = entity;

      BuildingBase mBuilding = mEntityRef as BuildingBase;

      if (mBuilding != null && mBuilding.StackTop != null)
      {
        // This is an exact, case-sensitive match: a top named Howitzer shows the cannon icon and
        // any other name shows the turret icon. With no top building, both icons keep their
        // previous state.
        bool isCannon = (mBuilding.StackTop.EntityDefinition.Name.Equals("Howitzer"));
        CannonIcon.gameObject.SetActive(isCannon);
        TurretIcon.gameObject.SetActive(!isCannon);
      }
    }
    
    public override void ClearEntityReferences()
    {
      mSelectBuildingRef = null;
      mEntityRef = null;
    }
    
    public override void OnButtonPressed()
    {
      if (mButtonEnabled && mEntityRef != null)
      {
        base.OnButtonPressed();
        
        BuildingBase mBuilding = mEntityRef as BuildingBase;
        if (mBuilding != null && mBuilding.StackTop != null)
        {
          // StackTop is read again at press time rather than cached at Initialize.
          mSelectBuildingRef.SetSelection(mBuilding.StackTop);
        }
      }
    }
  }
}
