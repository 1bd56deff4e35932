/*
 * Lets the player pay premium currency to complete the selected building's construction at once. A
 * UI event triggers FinishSelectedBuildingNow, which checks the balance and then either asks for
 * confirmation or, at zero cost, proceeds directly. HurryConstructionCallback then deducts the
 * cost, finishes the building, reports telemetry and queues a transaction for the server.
 */
using UnityEngine;

/// <summary>
///  Provides PremiumCurrency to finish the current build process.
/// </summary>
public class FinishConstruction : MonoBehaviour
{
    private SelectBuilding mSelectBuilding;
    private TorviVia.UiEventProxy mUiEventProxy;
    private TorviVia.UiNavigator mUiNavigator;

    private void Start()
    {
        // Collaborators are looked up by scene object name in Start, so those objects must exist
        // in the scene when this component starts.
        mSelectBuilding = GameObject.Find("SelectBuilding").GetComponent<SelectBuilding>();

        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<TorviVia.UiEventProxy>();
        if (mUiEventProxy != null)
        {
            mUiEventProxy.FinishConstructionRequested += FinishSelectedBuildingNow;
        }

        mUiNavigator = GameObject.Find("UINavigator").GetComponent<TorviVia.UiNavigator>();
    }

    private void OnDestroy()
    {
        if (mUiEventProxy != null)
        {
            // Unsubscribing here keeps the proxy from calling into a destroyed component.
            mUiEventProxy.FinishConstructionRequested -= FinishSelectedBuildingNow;
        }
    }

    public void FinishSelectedBuildingNow()
    {
        if ((mSelectBuilding.CurrentSelection != null) &&
            (mSelectBuilding.CurrentSelection.EntityState.ConstructionState == ConstructionState.State_InProgress))
        {
            if (mSelectBuilding.CurrentSelection.GetHurryCost() > World.GetInstance().ResourceManager.PremiumCurrencyBalance)
            {
                mUiNavigator.ShowPopupInsufficientPremiumCurrency(null, null);
                return;
            }

            int hurryCost = mSelectBuilding.CurrentSelection.GetHurryCost();
            if (hurryCost > 0)
            {
                // The popup calls back by the method name "HurryConstructionCallback" given as a
                // string, so renaming that method would break the binding.
                mUiNavigator.ShowConfirmationPopupSpendPremiumCurrency(
                        LocalizationUtil.LocPrint("TXT_POPUP_HURRY_CONSTRUCTION_TITLE"),
                        LocalizationUtil.LocPrint("TXT_POPUP_HURRY_CONSTRUCTION_MSG"),
                        hurryCost,
                        new EventDelegate(this, "HurryConstructionCallback"));
            }
            else
            {
                HurryConstructionCallback();
            }
        }
    }

    public void HurryConstructionCallback()
    {
        // The selection and its state are checked again because confirmation arrives later, when
        // the selected building may have changed or already finished.
        if ((mSelectBuilding.CurrentSelection != null) &&
            (mSelectBuilding.CurrentSelection.EntityState.ConstructionState == ConstructionState.State_InProgress))
        {
            mUiNavigator.HideSelectionContextMenu();

            // The cost is read again rather than reusing the popup's amount, so the charge
            // reflects the moment of confirmation.
            int hurryCost = mSelectBuilding.CurrentSelection.GetHurryCost();
            World.GetInstance().ResourceManager.PremiumCurrencyBalance -= hurryCost;
            mSelectBuilding.CurrentSelection.FinishConstruction(false);
            if (hurryCost > 0)
            {
                Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
                        SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(hurryCost, "HurryConstruction"));
            }

            Transaction t = TransactionFactory.CreateBuildingHurryTransaction(mSelectBuilding.CurrentSelection.ID, hurryCost);
            World.GetInstance().ServerSync.EnqueueTransaction(t);
        }
    }
}
