/*
 * Train button that opens the unit training menu for the bound building when no screen or popup is
 * open.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmTrainButton : SelectionContextMenuButtonBase
  {
    private Barracks mBarracks = null;
    private UiNavigator mNavigator = null;
    
    public void Initialize(BuildingBase building)
    {
      // The cast gives null for buildings that are not Barracks; the navigator is found here, not
      // in Start.
      mBarracks = building as Barracks;
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }
    
    // no updates, doesn't have any special conditions
    
    public override void ClearEntityReferences()
    {
      mBarracks = null;
    }
    
    public override void OnButtonPressed()
    {
      if (!mNavigator.AreScreensOrPopupsOpen() && mButtonEnabled)
      {
        base.OnButtonPressed();
        
        mNavigator.ShowUnitTrainingMenu(mBarracks);
      }
    }
    
  }
}
