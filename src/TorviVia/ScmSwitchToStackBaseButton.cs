/*
 * Moves the selection from a stacked building down to the building it sits on. Initialize labels
 * the button with the localized name of that base, and a press hands the base to
 * SelectBuilding.SetSelection.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmSwitchToStackBaseButton : SelectionContextMenuButtonBase
  {
    private SelectBuilding mSelectBuildingRef = null;
    private EntityBase mEntityRef = null;
    private UiNavigator mNavigator = null;
    
    public UILabel ButtonLabel;

    public void Start()
    {
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    public void Initialize(EntityBase entity, SelectBuilding selectBuilding)
    {
      mSelectBuildingRef = selectBuilding;
      mEntityRef = entity;

      BuildingBase mBuilding = mEntityRef as BuildingBase;

      // Non-building entities, and buildings without a base, leave the label text unchanged.
      if (mBuilding != null && mBuilding.StackBase != null)
      {
        ButtonLabel.text = Localization.Get(mBuilding.StackBase.EntityDefinition.LocName);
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
        
        // The base is read again at press time, so any change to the stack after Initialize is
        // followed.
        BuildingBase mBuilding = mEntityRef as BuildingBase;
        if (mBuilding != null && mBuilding.StackBase != null)
        {
          mSelectBuildingRef.SetSelection(mBuilding.StackBase);
        }
      }
    }
  }
}
