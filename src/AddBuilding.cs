/*
 * Buys and places buildings. TryToBuyBuilding checks builders, premium currency and resources,
 * then deducts costs and calls PlaceBuilding. PlaceBuilding creates the building on a free grid
 * cell near the camera, registers it and hands it to the selection and move tools. If every
 * builder is busy, a popup offers HurryConstructionCallback. That method pays premium currency to
 * finish the cheapest construction and then retries the purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class AddBuilding : ActivatedBehavior
{
    private BuildingFactory mFactory;
    public BuildingList BuildingList; // Injected
    public SelectBuilding SelectBuilding; // Injected
    public ResourceManager ResourceManager; // Injected
    public BuildMode BuildMode; // Injected
    public UiNavigator UiNavigator; // Injected

    protected override void Start()
    {
        base.Start();
        // Both lookups search the scene by object name, so they must run after those objects
        // exist. The navigator found here replaces any value injected into UiNavigator.
        mFactory = GameObject.Find("BuildingFactory").GetComponent<BuildingFactory>();
        UiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }

    protected override void OnActivated()
    {
    }

    protected override void OnDeactivated()
    {
    }

    /// <summary>
    /// The receipt and discount flag are stored on the new building's entity state. The building is
    /// selected and put in moving mode, and it is dropped at once only when the move tool says the
    /// spot is valid. Otherwise it stays selected and moving so the player can position it.
    /// </summary>
    protected BuildingBase PlaceBuilding(string buildingname, int level = 1, SpentResourcesReceipt receipt = null, bool applyDiscount = false)
    {
        BuildingList bldgList = World.GetInstance().BuildingList;
        Vector2 buildingPosition = new Vector2(0.0f, 0.0f);
        BuildingTemplate bTemplate = BuildingTemplateModel.Instance().GetTemplateByName(buildingname);
        BuildingDefinition bdef = bTemplate.FindDefinitionByLevel(level);

        // The camera container's local position is converted to grid space and snapped, so the
        // search for free space starts under the current view.
        Vector2 cameraWorldPosition = World.GetInstance().WorldToGridPosition(World.GetInstance().CameraContainer.transform.localPosition);
        Vector2 snappedPosition = World.GetInstance().SnapPositionToGrid(cameraWorldPosition);

        // Searches outward from the snapped cell for a spot that fits this level's definition.
        buildingPosition = BuildingList.FindEmptyBuildingLocation(snappedPosition, bdef, null);

        BuildingBase newBuilding = mFactory.CreateNewBuilding(buildingname, level, buildingPosition, EntityGroup.Build);
        newBuilding.EntityState.ConstructionCosts = receipt;
        newBuilding.EntityState.ConstructionDiscountApplied = applyDiscount;
        bldgList.AddBuilding(newBuilding);
        // Roads are refreshed and the resource manager is told right after the list changes, so
        // road links and totals include the new building.
        World.Instance.Terrain.RefreshRoadsImmediate();
        ResourceManager.OnBuildingsUpdated();

        SelectBuilding.SetSelection(newBuilding);
        newBuilding.IsMoving = true;

        if (SelectBuilding.MoveBuilding.CanPlaceBuilding())
        {
            SelectBuilding.MoveBuilding.DropSelectedBuilding(buildingPosition);
        }

        return newBuilding;
    }

    /// <summary>
    /// Returns true only when the purchase went through and the building was placed. A missing
    /// builder, busy builders, too little premium currency or too few resources each return false.
    /// The builders-busy case also returns false; that popup's callback retries the purchase after
    /// hurrying a construction. The "Builder Trailer" is exempt from both builder checks.
    /// </summary>
    public bool TryToBuyBuilding(string buildingName, int level = 1, bool requestDiscount = false, bool isFree = false)
    {
        BuildingTemplate bTemplate = BuildingTemplateModel.Instance().GetTemplateByName(buildingName);
        BuildingDefinition bdef = bTemplate.FindDefinitionByLevel(level);
        ResourceCount cost = bdef.BuildCosts;
        int discountPercent = 0;

        bool enoughResources = false;

        if (requestDiscount)
        {
            // The discount is a percentage read from tuning (default 0). It is passed both to the
            // affordability check and to the spend call.
            discountPercent = TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0);
        }

        if (BuildingList.GetTotalNumBuilders() == 0 && buildingName != "Builder Trailer")
        {
            UiNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_BUILD_A_BUILDER_TITLE", new string[] { }),
                                         LocalizationUtil.LocPrint("TXT_BUILD_A_BUILDER_DESC", new string[]{}),
                                         true, true);

            return false;
        }
        else if (BuildingList.GetAvailableBuilders() == 0 && BuildingList.GetTotalNumBuilders() > 0 && buildingName != "Builder Trailer")
        {
            UiNavigator.ShowPopupBuildersBusy(new EventDelegate(() =>
            {
                HurryConstructionCallback(buildingName, level, requestDiscount, isFree);
            }));
        }
        else if (bdef.PremiumCurrencyBuildCost > 0)
        {
            if (ResourceManager.PremiumCurrencyBalance >= bdef.PremiumCurrencyBuildCost)
            {
                enoughResources = true;
            }
            else
            {
                UiNavigator.ShowPopupInsufficientPremiumCurrency();
            }
        }
        else if (isFree || ResourceManager.CanSpendResources(cost, discountPercent, true))
        {
            enoughResources = true;
        }

        if (enoughResources)
        {
            SpentResourcesReceipt receipt = null;
            // Avoid spending resources for free buildings
            if (! isFree)
            {
                if (requestDiscount)
                {
                    // The discount itself costs a flat premium-currency amount from tuning, taken
                    // before the discounted resources are spent.
                    int pcCost = TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0);
                    ResourceManager.PremiumCurrencyBalance -= pcCost;
                    Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(pcCost, "PurchaseBuildingDiscount-" + buildingName));
                }
                receipt = ResourceManager.SpendResources(cost, discountPercent, true);
                // SpendResources can cover a shortfall with premium currency. That supplement is
                // reported separately from the discount and build-cost spends.
                if (receipt.SpentPremiumCurrency > 0)
                {
                    Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(receipt.SpentPremiumCurrency, "PurchaseBuildingSupplement-" + buildingName));
                }
             
                int pcBuildCost = bdef.PremiumCurrencyBuildCost;
                if (pcBuildCost > 0)
                {
                    ResourceManager.PremiumCurrencyBalance -= pcBuildCost;
                    // This overwrites any supplement amount already on the receipt with the
                    // premium build cost.
                    receipt.SpentPremiumCurrency = pcBuildCost;
                    Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(pcBuildCost, "PurchaseBuilding-" + buildingName));
                }
            }
            PlaceBuilding(bTemplate.Name, 1, receipt, requestDiscount);
        }

        return enoughResources;
    }

    /// <summary>
    /// Spends the level-1 build cost without checking affordability. It then places a level-1
    /// building with no discount flag and returns it.
    /// </summary>
    public BuildingBase AddRewardBuilding(string buildingName)
    {
        BuildingTemplate bTemplate = BuildingTemplateModel.Instance().GetTemplateByName(buildingName);
        BuildingDefinition bdef = bTemplate.FindDefinitionByLevel(1);
        ResourceCount cost = bdef.BuildCosts;
        int discountPercent = 0;
        SpentResourcesReceipt receipt = null;

        // Just spend the resources, no checks for "CanSpendResources"
        receipt = ResourceManager.SpendResources(cost, discountPercent, true);
        return PlaceBuilding(buildingName, 1, receipt, false);
    }

    /// <summary>
    /// Does nothing unless every builder is busy and at least one exists.
    /// </summary>
    public void HurryConstructionCallback(string buildingName, int level = 1, bool requestDiscount = false, bool isFree = false)
    {
        if (BuildingList.GetAvailableBuilders() == 0 && BuildingList.GetTotalNumBuilders() > 0)
        {
            List<BuildingBase> builders = BuildingList.FindAllBuilders();

            // Picks the builder whose target has the lowest hurry cost. For costs 30, 12 and 45 it
            // keeps 12 and the second builder.
            int cost = builders[0].EntityState.TargetEntity.GetHurryCost();
            BuildingBase foundBuilding = builders[0];
            foreach (BuildingBase builder in builders)
            {
                int tempCost = builder.EntityState.TargetEntity.GetHurryCost();
                if (tempCost < cost)
                {
                    cost = tempCost;
                    foundBuilding = builder;
                }
            }
          
            BuildingBase castedBuilding = foundBuilding.EntityState.TargetEntity as BuildingBase;
            if (ResourceManager.PremiumCurrencyBalance >= cost)
            {
                // The player has enough PC to hurry the construction.
                int pcAmount = castedBuilding.GetHurryCost();
                World.GetInstance().ResourceManager.PremiumCurrencyBalance -= pcAmount;
                castedBuilding.FinishConstruction(false);

                if (pcAmount > 0)
                {
                    Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(pcAmount, "HurryBuilding-" + castedBuilding.EntityDefinition.Name));
                }

                // The hurry is queued for the server as a transaction that carries the building ID
                // and the amount paid.
                Transaction t = TransactionFactory.CreateBuildingHurryTransaction(castedBuilding.ID, pcAmount);
                World.GetInstance().ServerSync.EnqueueTransaction(t);

                // Retry the purchase now that a builder is free
                TryToBuyBuilding(buildingName, level, requestDiscount, isFree);
            }
            else
            {
                UiNavigator.ShowPopupInsufficientPremiumCurrency();
            }
        }
    }
}
