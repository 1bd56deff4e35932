/*
 * Restocks completed, unstocked buildings for resources, either the currently selected one or
 * every restockable building at once, after a confirmation popup. UI proxy events start each
 * request; the cost is checked and a popup is shown whose confirm callback re-checks conditions
 * before spending. RestockSingleBuilding then spends the cost and queues a server transaction.
 * Unstocking reported by the base class also queues a transaction.
 */
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class RestockBuilding : RestockBuildingBase
{
    private SelectBuilding mSelectBuilding;
    private UiEventProxy mUiEventProxy;
    
    private UiNavigator mUiNavigator;  //Handles UI Prefab management
    
    /// <summary>
    /// Kept between RestockAllBuildingsNow and the confirmation callback DoRestockAll, which trims
    /// it to the buildings that are still restockable.
    /// </summary>
    private List<BuildingBase> mBuildingsToRestock;     //Hold references to all the buildings to restock
    private ResourceCount mMultiBuildingRestockCost;    //Total cost for all BuildingsToRestock

    void Start()
    {
        GameObject selectBuildingObj = GameObject.Find("SelectBuilding");
        // SelectBuilding may be absent at level load; mSelectBuilding then stays null and
        // RestockBuildingNow does nothing.
        if(selectBuildingObj)
            mSelectBuilding = GameObject.Find("SelectBuilding").GetComponent<SelectBuilding>();  //Be safe when restocking via update cycle at level load
        
        // Subscribed here and removed in OnDestroy, so the handlers live as long as this
        // component.
        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        if (mUiEventProxy != null)
        {
            mUiEventProxy.RestockBuildingRequested += RestockBuildingNow;
            mUiEventProxy.RestockAllBuildingsRequested += RestockAllBuildingsNow;
        }
        
        mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }    
    
    void OnDestroy()
    {
        if (mUiEventProxy != null)
        {
            mUiEventProxy.RestockBuildingRequested -= RestockBuildingNow;
            mUiEventProxy.RestockAllBuildingsRequested -= RestockAllBuildingsNow;
        }
    }

    //Preps restocking.  Checks availability, builds confirmation dialog.  
    //Will call DoRestockAll() if resources available
    public void RestockAllBuildingsNow()
    {
        mBuildingsToRestock = World.GetInstance().BuildingList.FindRestockableBuildings();    //Restock all traps and destructible walls

        // An empty list does nothing, with no popup or message.
        if (mBuildingsToRestock.Count > 0)
        {
            //Check total restock cost before doing them
            mMultiBuildingRestockCost = new ResourceCount();
            foreach (BuildingBase entity in mBuildingsToRestock)
            {
                mMultiBuildingRestockCost.Add(entity.EntityDefinition.LoadCost);
            }

            ResourceManager resourceManager = World.GetInstance().ResourceManager;
            if (resourceManager.CanSpendResources(mMultiBuildingRestockCost))
            {
                // When the total is affordable but its primary resource count is zero, no popup
                // appears and nothing is restocked.
                if (mMultiBuildingRestockCost.PrimaryResourceCount > 0)
                {
                    // The confirmation calls DoRestockAll through its name string, so that string
                    // must match the method name.
                    mUiNavigator.ShowConfirmationPopupSpendResource("TXT_POPUP_RESTOCK_ALL_TRAPS_TITLE".LocPrint(),
                                                                    "TXT_POPUP_RESTOCK_ALL_TRAPS_MSG".LocPrint(),
                                                                    mMultiBuildingRestockCost.PrimaryResourceCount,
                                                                    mMultiBuildingRestockCost.PrimaryResource,
                                                                    new EventDelegate(this, "DoRestockAll"));
                }
            }
            else
            {
                mUiNavigator.ShowPopupInsufficientResources(mMultiBuildingRestockCost.PrimaryResource);
            }
        }
    }

    //Performs restocking.  Iterates through mBuildingsToRestock and restocks them.
    private void DoRestockAll()
    {
        if (mBuildingsToRestock != null && mBuildingsToRestock.Count > 0 && 
            mMultiBuildingRestockCost != null)
        {
            //Check total restock cost 1 more time, just in case buildings were sold off after
            //    the confirmation dialog was presented.
            List<BuildingBase> restockable = World.GetInstance().BuildingList.FindRestockableBuildings();
            // Example: if three buildings were listed and one was sold before confirming, it is no
            // longer restockable, so only two are restocked and paid for.
            mBuildingsToRestock.RemoveAll(b => !restockable.Contains(b));
            mMultiBuildingRestockCost = new ResourceCount();
            foreach (BuildingBase entity in mBuildingsToRestock)
            {
                mMultiBuildingRestockCost.Add(entity.EntityDefinition.LoadCost);
            }
            ResourceManager resourceManager = World.GetInstance().ResourceManager;
            if (resourceManager.CanSpendResources(mMultiBuildingRestockCost))
            {
                //Restock each building
                foreach (BuildingBase entity in mBuildingsToRestock)
                {
                    // The total for all remaining buildings was checked just above, and each call
                    // spends one building's share of it.
                    RestockSingleBuilding(entity);
                }

                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIFinishConstruction, null);
            }
            else
            {
                mUiNavigator.ShowPopupInsufficientResources(mMultiBuildingRestockCost.PrimaryResource);
            }
        }
    }

    //Call this method to restock the building currently selected by the player
    public void RestockBuildingNow()
    {
        // Only a completed building that is not yet stocked can be restocked. A zero primary cost
        // again shows no popup.
        if (mSelectBuilding != null && mSelectBuilding.CurrentSelection != null && 
            mSelectBuilding.CurrentSelection.EntityState.ConstructionState == ConstructionState.State_Complete &&
            !mSelectBuilding.CurrentSelection.EntityState.IsStocked)
        {
            ResourceCount RestockCost = mSelectBuilding.CurrentSelection.EntityDefinition.LoadCost;
            ResourceManager resourceManager = World.GetInstance().ResourceManager;
            if (resourceManager.CanSpendResources(RestockCost))
            {
                if (RestockCost.PrimaryResourceCount > 0)
                {
                    mUiNavigator.ShowConfirmationPopupSpendResource("TXT_POPUP_RESTOCK_TRAP_TITLE".LocPrint(),
                                                                    "TXT_POPUP_RESTOCK_TRAP_MSG".LocPrint(),
                                                                    RestockCost.PrimaryResourceCount,
                                                                    RestockCost.PrimaryResource,
                                                                    new EventDelegate(this, "DoRestock"));
                }
            }
            else
            {
                mUiNavigator.ShowPopupInsufficientResources(RestockCost.PrimaryResource);
            }
        }
    }

    private void DoRestock()
    {
        // The conditions are checked again because the selection or its state can change while the
        // popup is open.
        if (mSelectBuilding.CurrentSelection != null && 
            mSelectBuilding.CurrentSelection.EntityState.ConstructionState == ConstructionState.State_Complete &&
            !mSelectBuilding.CurrentSelection.EntityState.IsStocked)
        {
            ResourceCount RestockCost = mSelectBuilding.CurrentSelection.EntityDefinition.LoadCost;

            ResourceManager resourceManager = World.GetInstance().ResourceManager;
            if (resourceManager.CanSpendResources(RestockCost))
            {
                RestockSingleBuilding(mSelectBuilding.CurrentSelection);
                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIFinishConstruction, null);
            }
            else
            {
                mUiNavigator.ShowPopupInsufficientResources(RestockCost.PrimaryResource);
            }
        }
    }

    private void RestockSingleBuilding(BuildingBase building)
    {
        // Marks the building stocked, pays its LoadCost and queues a restock transaction carrying
        // the same cost, so the local state and the server request agree.
        building.EntityState.IsStocked = true;
        ResourceCount RestockCost = building.EntityDefinition.LoadCost;
        World.Instance.ResourceManager.SpendResources(RestockCost);

        Transaction transaction = TransactionFactory.CreateBuildingRestockTransaction(building.ID, RestockCost);
        World.GetInstance().ServerSync.EnqueueTransaction(transaction);
    }

    /// <summary>
    /// Called by UnstockBuilding in the base class after the stocked flag is cleared. It sends an
    /// unstock transaction for the building's ID.
    /// </summary>
    protected override void OnBuildingUnstocked(EntityBase building)
    {
        Transaction transaction = TransactionFactory.CreateBuildingUnstockTransaction(building.ID);
        World.GetInstance().ServerSync.EnqueueTransaction(transaction);
    }
}
