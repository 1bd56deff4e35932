/*
 * Cancel-construction button for a building under construction. A press opens a confirmation popup
 * that quotes the refund percentage, and its single OK option calls CancelConstruction on the
 * bound building.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmCancelButton : SelectionContextMenuButtonBase
  {
    private BuildingBase mBuildingRef = null;
    private UiNavigator mNavigator = null;
    
    public void Start()
    {
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    // no update required
    
    public void Initialize(BuildingBase building)
    {
      mBuildingRef = building;
    }
    
    public override void ClearEntityReferences()
    {
      mBuildingRef = null;
    }
    
    public override void OnButtonPressed()
    {
      if (mButtonEnabled && mBuildingRef != null)
      {
        base.OnButtonPressed();
        
        // The tuning value is a fraction turned into a whole percent by truncation, so 0.5 gives
        // 50 and 0.755 gives 75.
        float cancelConstructionRefundVar = TuningVariables.Instance().GetVariableAsFloat("Building Construction Refund Modifier", 0.0f);
        int refundPctg = (int)(cancelConstructionRefundVar * 100.0f);
        
        mNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_CONFIRM_CANCEL_CONSTRUCTION_TITLE", new string[0]), 
                                    LocalizationUtil.LocPrint("TXT_POPUP_CONFIRM_CANCEL_CONSTRUCTION_MESSAGE", new string[] { refundPctg.ToString() }),
                                    true, true, 
                                    new GenericPopup.GenericPopupOption[] { new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), OnCancelConstructionConfirmed)});
      }
    }
    
    /// <summary>
    /// The option index is ignored because the popup offers only one option.
    /// </summary>
    public void OnCancelConstructionConfirmed(int index)
    {
      mBuildingRef.CancelConstruction();
    }
  }
}
