/*
 * Info button that opens the info popup for the bound entity, but only when no other screen or
 * popup is open and an entity is bound.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmInfoButton : SelectionContextMenuButtonBase
  {
    private EntityBase mEntityRef = null;
    private UiNavigator mNavigator = null;
    private bool mDisableInfoPopup = false;

    public bool DisableInfoPopup
    {
      set { mDisableInfoPopup = value; }
      get { return mDisableInfoPopup; }
    }
    
    public void Start()
    {
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    // no update required
    
    public void Initialize(EntityBase entity)
    {
      mEntityRef = entity;
    }
    
    public override void ClearEntityReferences()
    {
      mEntityRef = null;
    }
    
    public override void OnButtonPressed()
    {
      if (!mNavigator.AreScreensOrPopupsOpen() && mButtonEnabled && mEntityRef != null)
      {
        base.OnButtonPressed();
        
        // With DisableInfoPopup set, a press still plays the base click sound but opens nothing.
        if (!mDisableInfoPopup)
        {
          mNavigator.ShowInfoPopupForEntity(mEntityRef);
        }
      }
    }
  }
}
