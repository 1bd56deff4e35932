/*
 * Single-building restock button. It shows the building's primary load cost and dispatches a
 * restock event when pressed. On any enabled update where the building reports itself stocked, it
 * asks the menu to rebuild.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmRestockButton : SelectionContextMenuButtonBase
  {
    private BuildingBase mBuildingRef = null;
    private UiEventProxy mUiEventProxy = null;
    
    public UILabel CostLabel;

    public void Initialize(BuildingBase building)
    {
      mBuildingRef = building;
      mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
      
      CostLabel.text = mBuildingRef.EntityDefinition.LoadCost.PrimaryResourceCount.ToString();
    }

    public override void ClearEntityReferences()
    {
      mBuildingRef = null;
    }

    public override void UpdateButton(SelectionContextMenu menu)
    {
      // The populator leaves this button out for stocked buildings, so the refresh removes it once
      // restocking has taken effect.
      if (mButtonEnabled && mBuildingRef.EntityState.IsStocked)
      {
        menu.Refresh();
      }
    }

    public override void OnButtonPressed()
    {
      if (mButtonEnabled && mUiEventProxy != null)
      {
        base.OnButtonPressed();
        mUiEventProxy.Dispatch_RestockBuildingEvent();
      }
    }
  }
}
