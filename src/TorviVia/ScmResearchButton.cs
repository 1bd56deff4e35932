/*
 * Research button that opens the unit research menu for the bound building when no screen or popup
 * is open.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmResearchButton : SelectionContextMenuButtonBase
  {
    private ResearchBuilding mResearchLab = null;
    private UiNavigator mNavigator = null;
    
    public void Initialize(BuildingBase building)
    {
      // The cast gives null for anything that is not a ResearchBuilding. The navigator is found
      // here rather than in Start, so it is ready as soon as Initialize returns.
      mResearchLab = building as ResearchBuilding;
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    // no updates, doesn't have any special conditions
    
    public override void ClearEntityReferences()
    {
    }
    
    public override void OnButtonPressed()
    {
      if (!mNavigator.AreScreensOrPopupsOpen() && mButtonEnabled)
      {
        base.OnButtonPressed();

        mNavigator.ShowUnitResearchMenu(mResearchLab);
      }
    }
    
  }
}
