/*
 * Finish-construction button showing the premium cost to hurry a building. Initialize caches the
 * hurry cost and the balance, then draws the label. UpdateButton, called by the menu, redraws only
 * when either cached value has changed. A press plays the click and dispatches a
 * finish-construction event through UiEventProxy instead of acting on the building directly.
 */
using UnityEngine;

namespace TorviVia
{
  public class ScmFinishButton : SelectionContextMenuButtonBase
  {
    private static readonly Color TINT_COST_NORMAL = new Color(250f/255f, 250f/255f, 24f/255f);
    private static readonly Color TINT_COST_FREE = new Color(7f/255f, 221f/255f, 1f/255f);
    private static readonly Color TINT_COST_INSUFFICIENT_FUNDS = new Color(255f/255f, 50f/255f, 0);
    private static readonly Color TINT_COST_BORDER_NORMAL = new Color(101f/255f, 7f/255f, 43f/255f);
    private static readonly Color TINT_COST_BORDER_FREE = new Color(0f/255f, 0f/255f, 0f);

    private BuildingBase mBuildingRef = null;
    private UiEventProxy mUiEventProxy = null;
    private ResourceManager mResourceManager = null;
    
    /// <summary>
    /// These hold the last values drawn; UpdateButton compares against them so the label is not
    /// rebuilt on every call.
    /// </summary>
    private int mLastFinishCost;
    private int mLastBalance;
    
    public UILabel CostLabel;
    public GameObject Backing;
    public GameObject BackingWithBloom;
    
    public void Initialize(BuildingBase building)
    {
      mBuildingRef = building;
      mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
      mResourceManager = World.GetInstance().ResourceManager;
      
      mLastFinishCost = mBuildingRef.GetHurryCost();
      mLastBalance = mResourceManager.PremiumCurrencyBalance;
      UpdateCostLabel(mLastFinishCost, mLastBalance);
    }
    
    public override void ClearEntityReferences()
    {
      mBuildingRef = null;
    }
    
    public override void UpdateButton(SelectionContextMenu menu)
    {
      if (mButtonEnabled)
      {
        // Relies on Initialize having set mBuildingRef and mResourceManager before the first
        // enabled update.
        int finishCost = mBuildingRef.GetHurryCost();
        int balance = mResourceManager.PremiumCurrencyBalance;
        if (mLastFinishCost != finishCost || balance != mLastBalance)
        {
          UpdateCostLabel(finishCost, balance);
          mLastFinishCost = finishCost;
          mLastBalance = balance;
        }
      }
    }
    
    public override void OnButtonPressed()
    {
      if (mButtonEnabled && mUiEventProxy != null)
      {
        base.OnButtonPressed();
        mUiEventProxy.Dispatch_FinishConstructionEvent();
      }
    }

    /// <summary>
    /// Picks one of three looks. A zero cost shows the localized free text on the bloom backing at
    /// size 72. Otherwise the number is shown at size 46, yellow when the balance covers it and red
    /// when it does not. Example: a cost of 12 is yellow with a balance of 12 and red with 11.
    /// </summary>
    private void UpdateCostLabel(int finishCost, int balance)
    {
      if (finishCost == 0)
      {
        Backing.SetActive(false);
        BackingWithBloom.SetActive(true);
        
        CostLabel.color = TINT_COST_FREE;
        CostLabel.effectColor = TINT_COST_BORDER_FREE;
        CostLabel.text = LocalizationUtil.LocPrint("TXT_LABEL_FREE", new string[0]);
        CostLabel.fontSize = 72;
      }
      else if (balance >= finishCost)
      {
        Backing.SetActive(true);
        BackingWithBloom.SetActive(false);
        
        CostLabel.color = TINT_COST_NORMAL;
        CostLabel.effectColor = TINT_COST_BORDER_NORMAL;
        CostLabel.text = finishCost.ToString();
        CostLabel.fontSize = 46;
      }
      else
      {
        Backing.SetActive(true);
        BackingWithBloom.SetActive(false);
        
        CostLabel.color = TINT_COST_INSUFFICIENT_FUNDS;
        CostLabel.effectColor = TINT_COST_BORDER_NORMAL;
        CostLabel.text = finishCost.ToString();
        CostLabel.fontSize = 46;
      }
    }
    
  }
}
