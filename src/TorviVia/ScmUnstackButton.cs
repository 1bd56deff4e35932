/*
 * Unstack button that separates a stack of buildings and keeps the pressed building selected.
 * Until unstacking is unlocked, Initialize greys out and disables the UIButton for the building on
 * top of the bunker. A press unstacks starting from the stack's base.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmUnstackButton : SelectionContextMenuButtonBase
  {
    private SelectBuilding mSelectBuildingRef = null;
    private EntityBase mEntityRef = null;
    private UiNavigator mNavigator = null;
    
    public UIButton Button;
    public UI2DSprite Backing;
    public UI2DSprite Icon;

    public void Start()
    {
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    public void Initialize(EntityBase entity, SelectBuilding selectBuilding)
    {
      mSelectBuildingRef = selectBuilding;
      mEntityRef = entity;
      
      BuildingBase mBuilding = entity as BuildingBase;
      
      // if the building we are looking at is the bunker, and unstack has not been unlocked
      // we need to set the button to disabled
      if(mBuilding == World.Instance.Bunker.StackTop && !World.Instance.IsUnstackUnlocked())
      {
        // Both sprites take the UIButton's own disabled or default colour, so the look matches the
        // button's enabled state.
        Button.isEnabled = false;
        Backing.color = Button.disabledColor;
        Icon.color = Button.disabledColor;
      }
      else
      {
        Button.isEnabled = true;
        Backing.color = Button.defaultColor;
        Icon.color = Button.defaultColor;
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
        if (mBuilding != null)
        {
          // Unstack is always called on the base: a top building is swapped for its StackBase, and
          // a building with no base is used as it is.
          if (mBuilding.StackBase != null)
          {
            mBuilding = mBuilding.StackBase;
          }
          mBuilding.Unstack();
          // Selection is reapplied to the originally selected entity, not to the base.
          mSelectBuildingRef.SetSelection(mEntityRef as BuildingBase);
        }
      }
    }
  }
}
