/*
 * Restock-all button whose label shows the combined primary resource cost of a list of buildings.
 * A press dispatches a restock-all event and asks the menu to rebuild once on the next update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
  public class ScmRestockAllButton : SelectionContextMenuButtonBase
  {
    private UiEventProxy mUiEventProxy = null;
    private bool mWasPressedLastFrame = false;
    
    public UILabel CostLabel;

    public void Initialize(List<BuildingBase> buildings)
    {
      mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
      ResourceCount cost = new ResourceCount();
      // Each building's LoadCost is folded into one ResourceCount; an empty list leaves the
      // freshly constructed count.
      foreach(BuildingBase b in buildings)
      {
        cost.Add(b.EntityDefinition.LoadCost);
      }
      CostLabel.text = cost.PrimaryResourceCount.ToString();
    }
    
    public override void UpdateButton(SelectionContextMenu menu)
    {
      if (mButtonEnabled && mWasPressedLastFrame)
      {
        mWasPressedLastFrame = false;
        menu.Refresh();
      }
    }
    
    public override void OnButtonPressed()
    {
      if (mButtonEnabled && mUiEventProxy != null)
      {
        base.OnButtonPressed();
        
        mUiEventProxy.Dispatch_RestockAllBuildingsEvent();
        // The next enabled UpdateButton consumes and clears this flag, so Refresh runs only once
        // per press.
        mWasPressedLastFrame = true;
      }
    }
  }
}
