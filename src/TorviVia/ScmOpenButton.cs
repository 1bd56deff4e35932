/*
 * Open-gate button. A press on a Gate entity shows a confirmation popup whose single option calls
 * OpenGate; for any other entity the press only plays the click. UpdateButton keeps watching the
 * gate afterwards.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmOpenButton : SelectionContextMenuButtonBase
  {
    private EntityBase mEntityRef = null;
    private UiNavigator mNavigator = null;
    
    public void Start()
    {
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    public void Initialize(EntityBase entity)
    {
      mEntityRef = entity;
    }
    
    public override void ClearEntityReferences()
    {
      mEntityRef = null;
    }
    
    public override void UpdateButton(SelectionContextMenu menu)
    {
      if (mButtonEnabled)
      {
        // Refresh is requested on every enabled update while the gate reads as open, not just
        // once, so the menu keeps rebuilding for as long as that state holds.
        Gate gate = mEntityRef as Gate;
        if (gate != null && !gate.IsClosed)
        {
          // clicked previously which just opened, when timer is done, need to fire update to hide button
          menu.Refresh();
        }
      }
    }
    
    public override void OnButtonPressed()
    {
      if (!mNavigator.AreScreensOrPopupsOpen() && mButtonEnabled && mEntityRef != null)
      {
        base.OnButtonPressed();
        
        Gate gate = mEntityRef as Gate;
        if (gate != null)
        {
          mNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_CONFIRM_OPEN_GATE_TITLE", new string[0]), 
                                      LocalizationUtil.LocPrint("TXT_POPUP_CONFIRM_OPEN_GATE_MESSAGE", new string[0]),
                                      true, true, 
                                      new GenericPopup.GenericPopupOption[] { new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OPEN"), OnOpenGateConfirmed)});
        }
      }
    }
    
    public void OnOpenGateConfirmed(int index)
    {
      // Re-casts at confirm time, so nothing happens if the reference was cleared or is not a
      // gate.
      Gate gate = mEntityRef as Gate;
      if (gate != null)
      {
        gate.OpenGate();
      }
    }
  }
}
