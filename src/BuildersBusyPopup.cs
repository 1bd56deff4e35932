/*
 * Offers to spend premium currency to hurry the cheapest builder job when all builders are busy.
 * It passes that cost, and whether the balance covers it, to the shared confirmation popup.
 */
using System.Collections.Generic;

public class BuildersBusyPopup : SpendPCConfirmationPopup
{
    public void Show(EventDelegate onOk, EventDelegate onCancel = null)
    {
        var cost = CalculateLowestBuildCost();
        var isBalanceSufficient = World.Instance.ResourceManager.PremiumCurrencyBalance >= cost;

        Show(LocalizationUtil.LocPrint("TXT_POPUP_BUILDERS_ARE_BUSY_TITLE"),
            LocalizationUtil.LocPrint("TXT_POPUP_BUILDERS_ARE_BUSY_MSG"),
            cost,
            isBalanceSufficient,
            SpendPCConfirmationPopup.CurrencyType.Fuel,
            onOk, onCancel);
    }

    private int CalculateLowestBuildCost()
    {
        List<BuildingBase> builders = World.Instance.BuildingList.FindAllBuilders();
        // The minimum is seeded from the first builder, so at least one builder must exist; the
        // loop then keeps the lowest cost, for example 30, 12 and 25 give 12.
        int lowestCost = builders[0].EntityState.TargetEntity.GetHurryCost();
        foreach (BuildingBase building in builders)
        {
            int cost = building.EntityState.TargetEntity.GetHurryCost();
            if (cost < lowestCost)
            {
                lowestCost = cost;
            }
        }
        return lowestCost;
    }
}
