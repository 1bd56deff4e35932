/*
 * Connects the game's in-app purchases to the NimbleBridge_MTX component and turns store results
 * into premium currency. A lazily created singleton is set up once through Initialize, which
 * finalizes leftover pending transactions, listens for three MTX notifications and asks for a
 * catalog refresh. Direct flows pair a request with its bridge callback
 * (PurchaseItem/OnPurchaseComplete, ItemGranted/OnItemGranted, Finalize/OnFinalize), and caller
 * callbacks wait in dictionaries keyed by SKU or transaction id. Recovery handles one transaction
 * at a time through mCurrentRecoveryTransaction: resume, verify with the game server, grant,
 * finalize, then HandleRecoveredTransactions again. Receipts, the catalog and the transaction
 * lists are shared state across these chains.
 */
using System.Collections.Generic;
using TorviVia;
using Telemetry;

public class SundownNimbleMTXManager
{
    public static string DEBUG_TRANSACTION_ID = "DEBUG_TRANSACTION";
    /// <summary>
    /// Initialize registers these three notification names with one shared listener, and
    /// MTXNotificationCallback tells them apart by plain string equality.
    /// </summary>
    private const string NIMBLE_MTX_REFRESH_CATALOG_FINISHED = "nimble.notification.mtx.refreshcatalogfinished";
    private const string NIMBLE_MTX_RESTORE_PURCHASED_TRANSACTIONS_FINISHED = "nimble.notification.mtx.restorepurchasedtransactionsfinished";
    private const string NIMBLE_MTX_TRANSACTIONS_RECOVERED = "nimble.notification.mtx.transactionsrecovered";
    /// <summary>
    /// Receipts keyed by transaction id. OnUnverifiedReceiptReceived adds them, and a successful
    /// purchase completion or a recovery finalize removes them. Dictionary.Add throws on a
    /// duplicate id, so an id has to be removed before its receipt can be stored again.
    /// </summary>
    private Dictionary<string, string> mReceipts = new Dictionary<string, string>();
    
    // SINGLETON
    private static SundownNimbleMTXManager sInstance;

    /// <summary>
    /// Created on first access, with no locking. Getting the instance does not initialize it, so
    /// Initialize must still be called before purchases.
    /// </summary>
    public static SundownNimbleMTXManager Instance
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = new SundownNimbleMTXManager();
            }
            return sInstance;
        }
    }
    
    /// <summary>
    /// Guarded by mIsInitialized, so repeated calls do nothing until Shutdown clears the flag.
    /// </summary>
    public void Initialize()
    {
        if (!mIsInitialized)
        {
            // Runs before the callback dictionaries and the listener exist. Transactions left
            // pending by an earlier session are finalized with ResumeOnFinalize, not sent through
            // the per-id Finalize callbacks.
            FinalizePendingRequest();
            
            mPurchaseCompleteSuccessCallback = new Dictionary<string, System.Action<string, string>>();
            mPurchaseCompleteFailureCallback = new Dictionary<string, System.Action<string, string>>();

            mItemGrantedSuccessCallback = new Dictionary<string, System.Action<string, string>>();
            mItemGrantedFailureCallback = new Dictionary<string, System.Action<string, string>>();

            mFinalizeSuccessCallback = new Dictionary<string, System.Action<string, string>>();
            mFinalizeFailureCallback = new Dictionary<string, System.Action<string, string>>();
            
            mHasCatalog = false;
            
            mNotificationListener = new NimbleBridge_NotificationListener(MTXNotificationCallback);
            
            NimbleBridge_NotificationCenter.RegisterListener (NIMBLE_MTX_REFRESH_CATALOG_FINISHED, mNotificationListener);
            NimbleBridge_NotificationCenter.RegisterListener (NIMBLE_MTX_RESTORE_PURCHASED_TRANSACTIONS_FINISHED, mNotificationListener);
            NimbleBridge_NotificationCenter.RegisterListener (NIMBLE_MTX_TRANSACTIONS_RECOVERED, mNotificationListener);
            
            // The catalog does not arrive here. It comes back through the refresh-finished
            // notification, and until then mHasCatalog stays false and catalog lookups return "not
            // found".
            RefreshCatalog();
            
            DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "Show Catalog", DEBUG_DisplayCatalog, true);
            DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "Show Purchases", DEBUG_DisplayPurchasedTransactions, true);
            DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "Show Recovered Transactions", DEBUG_DisplayRecoveredTransactions, true);
            // Needs an active scene object named "UINavigator". GameObject.Find returns null
            // otherwise, and the GetComponent call then throws.
            mUiNavigator = UnityEngine.GameObject.Find ("UINavigator").GetComponent<UiNavigator>();

            // If several categories have ID "PC", the last one wins. If none does, the field stays
            // null, and the recovery code that scans its Contents cannot run.
            foreach (StoreCategory category in StoreDefinitionsModel.Instance().GetCategories())
            {
                if (category.ID == "PC")
                {
                    mPremiumCurrencyStoreCategory = category;
                }
            }

            // Set only after every step above succeeds, so an exception midway leaves the manager
            // uninitialized and a later call repeats the whole setup.
            mIsInitialized = true;
        }
    }

    public void Shutdown()
    {
        if (mIsInitialized)
        {
            // Cleared first so a nested Initialize can run again at once. The callback
            // dictionaries and catalog lookup are kept, and Initialize recreates only the
            // dictionaries.
            mIsInitialized = false;

            FinalizePendingRequest();
            // unregister nimble notifications
            NimbleBridge_NotificationCenter.UnregisterListener (mNotificationListener);
            mNotificationListener= null;
            mHasCatalog = false; 
            mUiNavigator = null;
            mPurchasedTransactions = null;
            mRecoveredTransactions = null;
            mCurrentRecoveryTransaction = null;
        }
    }

    public void RefreshCatalog()
    {
        NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
        MTXComponent.RefreshAvailableCatalogItems ();
    }
    
    /// <summary>
    /// Results come back through the restore-finished notification, which refreshes
    /// mPurchasedTransactions and then starts recovery.
    /// </summary>
    public void RestorePurchasedTransactions(bool force=false)
    {
        NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
        MTXComponent.RestorePurchasedTransactions ();
    }
    
    /// <summary>
    /// Rebuilds both the ordered list used by the debug display and the SKU lookup. When two items
    /// share a SKU, the later one replaces the earlier in the dictionary while the list keeps both.
    /// </summary>
    private void UpdateCatalogInfo()
    {
        NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
        mCatalogItemList  = new List<NimbleBridge_MTXCatalogItem> (MTXComponent.GetAvailableCatalogItems ());
        mCatalogItemDict = new Dictionary<string, NimbleBridge_MTXCatalogItem>();
        for (int i=0; i<mCatalogItemList.Count; i++)
        {
            mCatalogItemDict[mCatalogItemList[i].GetSku()] = mCatalogItemList[i];
        }
    }
    
    /// <summary>
    /// Copies the bridge's array into a List so ResumeOnFinalize can remove finished entries
    /// without touching the bridge's data.
    /// </summary>
    private void UpdatePurchases()
    {
        NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
        mPurchasedTransactions = new List<NimbleBridge_MTXTransaction> (MTXComponent.GetPurchasedTransactions());
    }
    
    private void FinalizePendingRequest()
    {
        NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
        NimbleBridge_MTXTransaction[] pendingTransactions = MTXComponent.GetPendingTransactions();
        foreach (NimbleBridge_MTXTransaction transaction in pendingTransactions)
        {
            MTXComponent.FinalizeTransaction (transaction.GetTransactionId (), ResumeOnFinalize);
        }
    }
    
    /// <summary>
    /// Stores the receipt the bridge reports before verification, so it can be dropped once the
    /// purchase or recovery completes.
    /// </summary>
    private void OnUnverifiedReceiptReceived(NimbleBridge_MTXTransaction transaction)
    {
        mReceipts.Add(transaction.GetTransactionId(), transaction.GetReceipt());
    }
    
    /// <summary>
    /// For the refresh and restore notifications, a "result" of "0" means failure and anything else
    /// means success. The cast on "result" requires that entry to be a string.
    /// </summary>
    private void MTXNotificationCallback(string name, Dictionary<string,object> userData, NimbleBridge_NotificationListener listener)
    {
        string debugText = string.Empty;
        if(name == SundownNimbleMTXManager.NIMBLE_MTX_REFRESH_CATALOG_FINISHED)
        {
            if((string)userData["result"] == "0")
            {
                string error = userData["error"].ToString();
                // The error is compared as text through ToString, so it matches whether the bridge
                // boxes it as a number or a string.
                if(error == 10001.ToString())
                {
                    debugText = "Billing is not available on this device.";
                }
                else
                {
                    debugText = "Refresh catalog items error: "+error;
                }
            }
            else
            {
                UpdateCatalogInfo();
                debugText = "Catalog refreshed";
                // Set only after the lookup is rebuilt, so HasCatalog never reports true while
                // mCatalogItemDict is still missing.
                mHasCatalog = true;
            }
            
        }
        else if(name == SundownNimbleMTXManager.NIMBLE_MTX_RESTORE_PURCHASED_TRANSACTIONS_FINISHED)
        {
            if((string)userData["result"] == "0")
            {
                debugText = "Restore purchases error: "+userData["error"];
            }
            else
            {
                UpdatePurchases();
                debugText = "Purchases restored";
            }
             
            // Runs after both success and failure, so recovery of pending or recovered
            // transactions still starts when the restore itself failed.
            HandleRecoveredTransactions();
        }

        else if(name == SundownNimbleMTXManager.NIMBLE_MTX_TRANSACTIONS_RECOVERED)
        {
            debugText = "Transactions Recovered";
            HandleRecoveredTransactions();
        }
    }
    
    /// <summary>
    /// The flag stays raised until OnPurchaseComplete or an immediate bridge error lowers it.
    /// Callers can read it through FirstPartyPurchaseInProgress.
    /// </summary>
    public void PurchaseItem(string itemId, System.Action<string, string> successCallback=null, System.Action<string, string> failureCallback=null)
    {
        mFirstPartyPurchaseInProgress = true;
        NimbleBridge_MTX MTXComponent = NimbleBridge_MTX.GetComponent();
        NimbleBridge_Error error = MTXComponent.PurchaseItem(itemId, OnUnverifiedReceiptReceived, OnPurchaseComplete);
        if (!error.IsNull())
        {
            string debugText = "Error making purchase item call, "+GetHumanReadableError(error);
            mFirstPartyPurchaseInProgress = false;

            if(failureCallback != null)
            {
                // No transaction exists when the call itself fails, so the failure callback
                // receives the literal "NULL" as its transaction id.
                failureCallback("NULL", GetHumanReadableError(error));
            }
        }
        else
        {
            // Keyed by itemId, while OnPurchaseComplete looks up transaction.GetItemSku(), so
            // itemId must be the store SKU. A second purchase of the same SKU replaces the first
            // one's callbacks.
            mPurchaseCompleteSuccessCallback[itemId] = successCallback;
            mPurchaseCompleteFailureCallback[itemId] = failureCallback;
        }
    }
    
    /// <summary>
    /// Expects PurchaseItem to have stored an entry for this SKU. The dictionary indexer throws
    /// KeyNotFoundException for a SKU that was never registered.
    /// </summary>
    private void OnPurchaseComplete(NimbleBridge_MTXTransaction transaction)
    {
        mFirstPartyPurchaseInProgress = false;
        string debugText = string.Empty;
        if (transaction.GetError().IsNull())
        {
            mReceipts.Remove(transaction.GetTransactionId());
            debugText = "Purchase success";
            if(mPurchaseCompleteSuccessCallback[transaction.GetItemSku()] != null)
            {
                // The error passed to the success callback is null, so GetHumanReadableError turns
                // it into "Success".
                mPurchaseCompleteSuccessCallback[transaction.GetItemSku()](transaction.GetTransactionId(), GetHumanReadableError(transaction.GetError()));
                // Nulling the entry makes the callback one-shot while keeping the key, so a later
                // completion for the same SKU finds the key and skips the call.
                mPurchaseCompleteSuccessCallback[transaction.GetItemSku()] = null;
            }
            
        }
        else
        {
            debugText = "Purchase failed, SKU: "+transaction.GetItemSku()+", "+GetHumanReadableError(transaction.GetError());
            if(mPurchaseCompleteFailureCallback[transaction.GetItemSku()] != null)
            {
                mPurchaseCompleteFailureCallback[transaction.GetItemSku()](transaction.GetTransactionId(), GetHumanReadableError(transaction.GetError()));
                mPurchaseCompleteFailureCallback[transaction.GetItemSku()] = null;
            }
        }
    }
    
    /// <summary>
    /// Finds the pending transaction with this id to learn its catalog type. If no pending
    /// transaction matches, or its SKU is not in the catalog, it is granted as CONSUMABLE.
    /// </summary>
    public void ItemGranted(string transactionId, System.Action<string, string> successCallback=null, System.Action<string, string> failureCallback=null)
    {
        string debugText = string.Empty;
        NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
        NimbleBridge_MTXTransaction[] pendingTransactions = MTXComponent.GetPendingTransactions();
        NimbleBridge_MTXTransaction transaction = null;
        foreach (NimbleBridge_MTXTransaction curTransaction in pendingTransactions)
        {
            // Takes the last match if the pending array ever lists the same id twice, since the
            // loop does not stop at the first hit.
            if (curTransaction.GetTransactionId () == transactionId)
            {
                transaction = curTransaction;
            }
        }
        NimbleBridge_MTXCatalogItem catalogItem = null;
        if(transaction != null && CatalogContainsItem(transaction.GetItemSku()))
        {
            catalogItem = mCatalogItemDict[transaction.GetItemSku()];
        }
        NimbleBridge_MTXCatalogItem.Type catalogItemType = catalogItem == null ? NimbleBridge_MTXCatalogItem.Type.CONSUMABLE : catalogItem.GetItemType();
        
        NimbleBridge_Error error = MTXComponent.ItemGranted (transactionId, catalogItemType, OnItemGranted);
        if (!error.IsNull())
        {
            debugText = "Error making itemGranted call, "+GetHumanReadableError(error);
            if(failureCallback != null)
            {
                failureCallback(transactionId, GetHumanReadableError(error));
            }
        }
        else
        {
            debugText = "itemGranted call succeded";
        }
        
        // Keyed by transaction id, which is what OnItemGranted reads, unlike the purchase
        // callbacks that are keyed by SKU.
        mItemGrantedSuccessCallback[transactionId] = successCallback;
        mItemGrantedFailureCallback[transactionId] = failureCallback;
        
    }
    /// <summary>
    /// Follows the same one-shot pattern as OnPurchaseComplete, but looks up callbacks by
    /// transaction id, so ItemGranted must have run for that id first.
    /// </summary>
    private void OnItemGranted(NimbleBridge_MTXTransaction transaction)
    {
        string debugText = string.Empty;
        if (transaction.GetError().IsNull())
        {
            debugText = "Item grant success";
            if(mItemGrantedSuccessCallback[transaction.GetTransactionId()] != null)
            {
                mItemGrantedSuccessCallback[transaction.GetTransactionId()](transaction.GetTransactionId(), GetHumanReadableError(transaction.GetError()));
                mItemGrantedSuccessCallback[transaction.GetTransactionId()] = null;
            }
        }
        else
        {
            debugText = "Item grant error"+GetHumanReadableError(transaction.GetError());
            if(mItemGrantedFailureCallback[transaction.GetTransactionId()] != null)
            {
                mItemGrantedFailureCallback[transaction.GetTransactionId()](transaction.GetTransactionId(), GetHumanReadableError(transaction.GetError()));
                mItemGrantedFailureCallback[transaction.GetTransactionId()] = null;
            }
        }
    }
    
    /// <summary>
    /// Finalizing hands the transaction back to the bridge. OnFinalize then calls the stored
    /// callback for this id once and clears it.
    /// </summary>
    public void Finalize(string transactionId, System.Action<string, string> successCallback=null, System.Action<string, string> failureCallback=null)
    {
        NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
        MTXComponent.FinalizeTransaction(transactionId, OnFinalize);
        mFinalizeSuccessCallback[transactionId] = successCallback;
        mFinalizeFailureCallback[transactionId] = failureCallback;
        
    }
    private void OnFinalize(NimbleBridge_MTXTransaction transaction)
    {
        string debugText = string.Empty;
        if (transaction.GetError().IsNull())
        {
            debugText = "Finalize successful for transaction for SKU, "+transaction.GetItemSku();
            if(mFinalizeSuccessCallback[transaction.GetTransactionId()] != null)
            {
                mFinalizeSuccessCallback[transaction.GetTransactionId()](transaction.GetTransactionId(), GetHumanReadableError(transaction.GetError()));
                mFinalizeSuccessCallback[transaction.GetTransactionId()] = null;
            }
        }
        else
        {
            debugText = "Finalized transaction with error for SKU, "+transaction.GetItemSku()+GetHumanReadableError(transaction.GetError());
            if(mFinalizeFailureCallback[transaction.GetTransactionId()] != null)
            {
                mFinalizeFailureCallback[transaction.GetTransactionId()](transaction.GetTransactionId(), GetHumanReadableError(transaction.GetError()));
                mFinalizeFailureCallback[transaction.GetTransactionId()] = null;
            }
        }
    }
    
    /// <summary>
    /// Drives recovery one transaction at a time and picks its source by priority. While any
    /// transaction is pending it only lists them. Otherwise it resumes the first restored purchase,
    /// and only when none are left the first recovered one. For example, with nothing pending and
    /// purchases [A, B], it resumes A, and when A finalizes, ResumeOnFinalize removes A and calls
    /// back here to resume B.
    /// </summary>
    public void HandleRecoveredTransactions()
    {
        NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
        // Refreshed on every pass, so a recovered transaction removed in ResumeOnFinalize comes
        // back if the bridge still reports it.
        mRecoveredTransactions = new List<NimbleBridge_MTXTransaction> (MTXComponent.GetRecoveredTransactions ());
        NimbleBridge_MTXTransaction[] pendingTransactions = MTXComponent.GetPendingTransactions ();
        if(pendingTransactions.Length > 0)
        {
            DebugLogIncompleteTransactions(pendingTransactions);
        }
        else if(mPurchasedTransactions != null && mPurchasedTransactions.Count > 0)
        {
            DebugLogIncompleteTransactions(mPurchasedTransactions.ToArray());
            NimbleBridge_MTXTransaction transaction = mPurchasedTransactions[0];
            // Recorded before resuming, because the verify and finalize callbacks read the
            // transaction from this field instead of from their arguments.
            mCurrentRecoveryTransaction = transaction;
            NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().ResumeTransaction(transaction.GetTransactionId(), OnUnverifiedReceiptReceived, ResumeOnPurchaseComplete, ResumeOnItemGranted, ResumeOnFinalize);
            
        }
        else if(mRecoveredTransactions != null && mRecoveredTransactions.Count > 0)
        {
            DebugLogIncompleteTransactions(mRecoveredTransactions.ToArray());
            NimbleBridge_MTXTransaction transaction = mRecoveredTransactions[0];
            mCurrentRecoveryTransaction = transaction;
            NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().ResumeTransaction(transaction.GetTransactionId(), OnUnverifiedReceiptReceived, ResumeOnPurchaseComplete, ResumeOnItemGranted, ResumeOnFinalize);
        }
    }
    
    /// <summary>
    /// Describes each transaction as a line of text, using the premium-currency option's localized
    /// name when one matches the SKU and the raw SKU otherwise. It needs
    /// mPremiumCurrencyStoreCategory to have been found in Initialize.
    /// </summary>
    private void DebugLogIncompleteTransactions(NimbleBridge_MTXTransaction[] recoveredTransactions)
    {
        string str = string.Empty;
        foreach (var transaction in recoveredTransactions)
        {
            PurchaseOptionPremiumCurrency option = null;
            foreach (PurchaseOption purchaseOption in mPremiumCurrencyStoreCategory.Contents)
            {
                PurchaseOptionPremiumCurrency pcOption = purchaseOption as PurchaseOptionPremiumCurrency;
                if (pcOption != null && pcOption.FirstPartyStoreId == transaction.GetItemSku())
                {
                    option = pcOption;
                    break;
                }
            }


            if (option != null)
            {
                str += option.LocName + " " + transaction.GetTransactionState() + "\n";
            }
            else
            {
                str += transaction.GetItemSku() + " " + transaction.GetTransactionState() + "\n";
            }


        }
    }
    /// <summary>
    /// The purchase step of a resumed transaction. On success, only SKUs matching a
    /// premium-currency option continue to server verification, with this class's verify handlers
    /// as callbacks. On error, the transaction is finalized straight away, which moves recovery on
    /// to the next one.
    /// </summary>
    private void ResumeOnPurchaseComplete(NimbleBridge_MTXTransaction transaction)
    {
        if (transaction.GetError().IsNull())
        {
            mReceipts.Remove(transaction.GetTransactionId());
            NimbleBridge_MTXCatalogItem catalogItem = null;
            if(transaction != null && CatalogContainsItem(transaction.GetItemSku()))
            {
                catalogItem = mCatalogItemDict[transaction.GetItemSku()];
            }

            PurchaseOptionPremiumCurrency option = null;
            // The option is matched by FirstPartyStoreId against the transaction's SKU, the same
            // lookup DebugLogIncompleteTransactions uses, and the first match wins.
            foreach (PurchaseOption purchaseOption in mPremiumCurrencyStoreCategory.Contents)
            {
                PurchaseOptionPremiumCurrency pcOption = purchaseOption as PurchaseOptionPremiumCurrency;
                if (pcOption != null && pcOption.FirstPartyStoreId == transaction.GetItemSku())
                {
                    option = pcOption;
                    break;
                }
            }

            if(option != null)
            {
                AwardPremiumCurrencyThroughPurchase(option, transaction.GetTransactionId(), ResumeOnPurchaseVerifiedSuccess,  ResumeOnPurchaseVerifiedFailure);
            }
        }
        else
        {
            NimbleBridge_MTX MTXComponent =  NimbleBridge_MTX.GetComponent();
            MTXComponent.FinalizeTransaction(transaction.GetTransactionId(), ResumeOnFinalize);
        }

    }
    
    /// <summary>
    /// Called with "Success" after the game server accepts the purchase. The string argument is
    /// ignored, and the transaction comes from mCurrentRecoveryTransaction.
    /// </summary>
    public void ResumeOnPurchaseVerifiedSuccess(string error)
    {
        string debugText = string.Empty;
        NimbleBridge_MTXCatalogItem catalogItem = null;
        if(mCurrentRecoveryTransaction != null && CatalogContainsItem(mCurrentRecoveryTransaction.GetItemSku()))
        {
            catalogItem = mCatalogItemDict[mCurrentRecoveryTransaction.GetItemSku()];
        }
        NimbleBridge_MTXCatalogItem.Type catalogItemType = catalogItem == null ? NimbleBridge_MTXCatalogItem.Type.CONSUMABLE : catalogItem.GetItemType();

        // Granting leads to ResumeOnItemGranted, which finalizes the transaction and so continues
        // the recovery loop.
        NimbleBridge_Error createPythonObjectError = NimbleBridge_MTX.GetComponent().ItemGranted (mCurrentRecoveryTransaction.GetTransactionId(), catalogItemType, ResumeOnItemGranted);
        if (!createPythonObjectError.IsNull())
        {
            debugText = "Error making itemGranted call, "+createPythonObjectError.GetReason();
        }
        else
        {
            debugText = "itemGranted call succeded";
        }
    }

    /// <summary>
    /// The server rejected verification, so the player sees a popup and the transaction is
    /// finalized without a grant. Finalizing still lets ResumeOnFinalize move on to the next
    /// transaction.
    /// </summary>
    public void ResumeOnPurchaseVerifiedFailure(string error)
    {
        mUiNavigator.ShowPopupGeneric(
           LocalizationUtil.LocPrint("TXT_RESUME_PC_VERIFY_FAILURE_TITLE"),
           LocalizationUtil.LocPrint("TXT_RESUME_PC_ITEM_VERIFY_FAILURE_MESSAGE"),
           false,
           true,
           new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), null)
        );

        NimbleBridge_MTXCatalogItem catalogItem = null;
        if (mCurrentRecoveryTransaction != null && CatalogContainsItem(mCurrentRecoveryTransaction.GetItemSku()))
        {
            catalogItem = mCatalogItemDict[mCurrentRecoveryTransaction.GetItemSku()];
        }
        NimbleBridge_MTXCatalogItem.Type catalogItemType = catalogItem == null ? NimbleBridge_MTXCatalogItem.Type.CONSUMABLE : catalogItem.GetItemType();
        NimbleBridge_MTX.GetComponent().FinalizeTransaction(mCurrentRecoveryTransaction.GetTransactionId(), ResumeOnFinalize);
    }

    /// <summary>
    /// Finalizes in both branches, so a failed grant still ends this transaction and lets the
    /// recovery loop go on.
    /// </summary>
    public void ResumeOnItemGranted(NimbleBridge_MTXTransaction transaction)
    {
        if (transaction.GetError().IsNull())
        {
            NimbleBridge_MTX.GetComponent().FinalizeTransaction(transaction.GetTransactionId(), ResumeOnFinalize);
        }
        else
        {
            NimbleBridge_MTX.GetComponent().FinalizeTransaction(transaction.GetTransactionId(), ResumeOnFinalize);
        }
    }
    
    /// <summary>
    /// Cleans up using mCurrentRecoveryTransaction rather than the argument, removing its receipt
    /// and list entries so HandleRecoveredTransactions picks a different transaction next.
    /// </summary>
    public void ResumeOnFinalize(NimbleBridge_MTXTransaction transaction)
    {
        mReceipts.Remove(mCurrentRecoveryTransaction.GetTransactionId());
        if(mRecoveredTransactions != null)
        {
            mRecoveredTransactions.Remove(mCurrentRecoveryTransaction);
        }
        if(mPurchasedTransactions != null)
        {
            mPurchasedTransactions.Remove(mCurrentRecoveryTransaction);
        }
        
        HandleRecoveredTransactions();
    }

    #region Premium Currency

    /// <summary>
    /// Sends the purchase to the game server for verification and crediting. Store data comes from
    /// the matching pending transaction when one exists. Otherwise the defaults below go out, such
    /// as receipt "NOT_FOUND" and price -1, with the SKU taken from the option.
    /// </summary>
    public void AwardPremiumCurrencyThroughPurchase(PurchaseOptionPremiumCurrency option, string transactionId, System.Action<string> successCallback = null, System.Action<string> failureCallback = null)
    {
        StoreRewardManager _rewardManager = StoreRewardManager.Instance;

        NimbleBridge_MTXTransaction[] pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();
        NimbleBridge_MTXTransaction mtxTransaction = null;
        foreach (NimbleBridge_MTXTransaction tcurTransaction in pendingTransactions)
        {
            if (tcurTransaction.GetTransactionId() == transactionId)
            {
                mtxTransaction = tcurTransaction;
            }
        }

        string mTXReceipt = "NOT_FOUND";
        float price = -1;
        string orderId = string.Empty;
        string itemSku = option.FirstPartyStoreId;
        double nativePurchaseTime = 0;
        string hwid = SundownNimbleLoginConductor.Instance.HWID;
        string openUdid = SundownNimbleLoginConductor.Instance.SynergyId;
        string localCurrency = "???";
        string storeKitTransid = string.Empty;
        if (mtxTransaction != null)
        {
            mTXReceipt = mtxTransaction.GetReceipt();
            price = mtxTransaction.GetPriceDecimal();
            // Overwrites the parameter and SKU with the bridge's values, which for a matched
            // transaction are the same id and the store's own SKU.
            transactionId = mtxTransaction.GetTransactionId();
            itemSku = mtxTransaction.GetItemSku();
            string extraInfo = mtxTransaction.GetAdditionalInfo();
            // The additional info is a JSON object, and each of the four optional keys below
            // overrides its default only when present.
            Dictionary<string, object> parsedInfo =  MiniJSON.Json.Deserialize(extraInfo) as Dictionary<string, object>;
            object data = null;
            if (parsedInfo.TryGetValue("orderId", out data))
            {
                orderId = System.Convert.ToString(data);
            }
            if (parsedInfo.TryGetValue("purchaseTime", out data))
            {
                nativePurchaseTime = System.Convert.ToDouble(data);
            }
            if (parsedInfo.TryGetValue("localCurrency", out data))
            {
                localCurrency = System.Convert.ToString(data);
            }
            if (parsedInfo.TryGetValue("storeKitTransactionId", out data))
            {
                storeKitTransid = System.Convert.ToString(data);
            }

        }
        // Kept so PurchasePC_TransactionSucceeded can send telemetry for this option. A second
        // call before the server answers replaces it.
        mCurrentOption = option;

        // Adds a percentage bonus from the reward manager. For example, Amount 500 with a modifier
        // of 10 gives 500 * 10 * 0.01 = 50, for a total of 550. Convert.ToInt32 rounds the bonus
        // to the nearest whole number, with halves going to the even neighbour.
        int amount = option.Amount + System.Convert.ToInt32(option.Amount * _rewardManager.PremiumCurrencyPurchaseModifier * 0.01);
        Transaction trans = TransactionFactory.CreateRequestPremiumCurrencyPurchaseTransaction(amount, mTXReceipt, price, orderId, itemSku, hwid, openUdid, nativePurchaseTime, localCurrency);
        // Handlers are attached before enqueuing, so the server result cannot arrive before anyone
        // is listening.
        trans.TransactionSucceeded += PurchasePC_TransactionSucceeded;
        trans.TransactionFailed += PurchasePC_TransactionFailed;
        World.Instance.ServerSync.EnqueueTransaction(trans);
        // Single slots rather than dictionaries, so only the most recent verification's callbacks
        // are kept.
        mPurchaseVerifySuccessCallback = successCallback;
        mPurchaseVerifyFailureCallback = failureCallback;

        // The tracker is looked up by name once and cached. Unity's object-to-bool conversion also
        // treats a destroyed component as missing.
        if (mMobileAppTracker == null)
        {
            UnityEngine.GameObject go = UnityEngine.GameObject.Find("MobileAppTracker");
            if (go)
            {
                mMobileAppTracker = go.GetComponent<SundownMobileAppTracker>();
            }
        }
        if (mMobileAppTracker)
        {
            // Reports both the base amount and the bonus-inclusive amount.
            mMobileAppTracker.RecordPurchase(option.LocName, mTXReceipt, price, orderId, itemSku, localCurrency, option.Amount, amount);
        }
    }

    /// <summary>
    /// Handles the server's acceptance of the premium currency purchase. It shows reward-point
    /// popups, updates the currency balance, calls the verify success callback once and sends
    /// telemetry.
    /// </summary>
    private void PurchasePC_TransactionSucceeded(Transaction sender, TransactionResultEventArgs e)
    {
        // Remove our event listener
        sender.TransactionSucceeded -= PurchasePC_TransactionSucceeded;
        sender.TransactionFailed -= PurchasePC_TransactionFailed;  // Just in case

        StoreRewardManager _rewardManager = StoreRewardManager.Instance;

        // Grab initial points before they get awarded to calculate difference
        int originalPoints = _rewardManager.CurrentRewardPoints;

        var Response = e.ParsedResponse;
        if (Response != null)
        {
            if (Response.ContainsKey("rewardpoints"))
            {
                int receivedPoints = System.Convert.ToInt32(Response["rewardpoints"]);

                // Find the delta between the foreign model and ours
                int awardedPoints = receivedPoints - originalPoints;

                if (awardedPoints > 0)
                {
                    // Grab number of unlocked tiers
                    int tiersUnlocked = _rewardManager.GetNumTiersUnlockedForAmount(awardedPoints);

                    mUiNavigator.ShowPopupAdvisor(
                        LocalizationUtil.LocPrint("TXT_POPUP_FUEL_REWARDS_ADVISOR_TITLE"),
                        LocalizationUtil.LocPrint("TXT_POPUP_FUEL_REWARDS_ADVISOR_MESSAGE_1"),
                        1,
                        () => 
                        {
                            // If tier unlocked show the second popup
                            if (tiersUnlocked == 1)
                            {
                                mUiNavigator.ShowPopupAdvisor(
                                    LocalizationUtil.LocPrint("TXT_POPUP_FUEL_REWARDS_ADVISOR_TITLE"),
                                    LocalizationUtil.LocPrint("TXT_POPUP_FUEL_REWARDS_ADVISOR_MESSAGE_2"),
                                    3,
                                    () =>
                                    {
                                        // Award the points once the advisors are done playing
                                        _rewardManager.AwardPoints(awardedPoints);
                                    },
                                    false,
                                    0,
                                    true);
                            }
                            else if (tiersUnlocked > 1)
                            {
                                mUiNavigator.ShowPopupAdvisor(
                                    LocalizationUtil.LocPrint("TXT_POPUP_FUEL_REWARDS_ADVISOR_TITLE"),
                                    LocalizationUtil.LocPrint("TXT_POPUP_FUEL_REWARDS_ADVISOR_MESSAGE_3"),
                                    3,
                                    () =>
                                    {
                                        // Award the points once the advisors are done playing
                                        _rewardManager.AwardPoints(awardedPoints);
                                    },
                                    false,
                                    0,
                                    true);
                            }
                            else
                            {
                                // No tier crossed, so points are awarded as soon as the first
                                // advisor closes, with no second popup.
                                _rewardManager.AwardPoints(awardedPoints);
                            }
                        },
                        false,
                        0,
                        true);
                }
            }

            // Response that returns the users total PC balance
            if (Response.ContainsKey("pc"))
            {
                // Sets the balance to the server's total rather than adding the purchased amount.
                World.Instance.ResourceManager.PremiumCurrencyBalance = System.Convert.ToInt32(Response["pc"]);
            }
        }
        
        if (mPurchaseVerifySuccessCallback != null)
        {
            mPurchaseVerifySuccessCallback("Success");
            mPurchaseVerifySuccessCallback = null;
        }
        if (mCurrentOption != null)
        {
            // Telemetry records the option's base Amount, without the bonus added in
            // AwardPremiumCurrencyThroughPurchase.
            TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencyEarnedEvent(mCurrentOption.Amount, "Store"));
            mCurrentOption = null;
        }
    }

    /// <summary>
    /// Reports a server rejection to the stored verify failure callback once, passing the server's
    /// "errorMessage" when there is one.
    /// </summary>
    private void PurchasePC_TransactionFailed(Transaction sender, TransactionResultEventArgs e)
    {
        // Remove our event listener
        sender.TransactionSucceeded -= PurchasePC_TransactionSucceeded;
        sender.TransactionFailed -= PurchasePC_TransactionFailed;  // Just in case

        string error = "unknown error";
        if (e != null && e.ParsedResponse != null && e.ParsedResponse.ContainsKey("errorMessage"))
        {
            // The "as string" conversion gives null when the message is present but not a string,
            // so callbacks must accept a null error.
            error = e.ParsedResponse["errorMessage"] as string;
        }

        if (mPurchaseVerifyFailureCallback != null)
        {
            mPurchaseVerifyFailureCallback(error);
            mPurchaseVerifyFailureCallback = null;
        }
    }
    #endregion

    /// <summary>
    /// Returns false before the first successful catalog refresh, when the lookup has not been
    /// built yet.
    /// </summary>
    public bool CatalogContainsItem(string itemId)
    {
        return mCatalogItemDict != null && mCatalogItemDict.ContainsKey(itemId);
    }
    
    /// <summary>
    /// Returns the literal "ItemNotFound" instead of null for unknown SKUs, so callers can show the
    /// result directly.
    /// </summary>
    public string GetItemName(string itemId)
    {
        if(CatalogContainsItem(itemId))
        {
            NimbleBridge_MTXCatalogItem catalogItem = mCatalogItemDict[itemId];
            return catalogItem.GetTitle();
        }
        return "ItemNotFound";
    }

    /// <summary>
    /// Uses the same "ItemNotFound" fallback as GetItemName when the SKU is not in the catalog.
    /// </summary>
    public string GetItemPriceString(string itemId)
    {
        if (CatalogContainsItem(itemId))
        {
            NimbleBridge_MTXCatalogItem catalogItem = mCatalogItemDict[itemId];
            return catalogItem.GetPriceWithCurrencyAndFormat();
        }
        return "ItemNotFound";
    }

    /// <summary>
    /// Turns a bridge error into display text. A null error gives "Success", which is why the
    /// success callbacks receive that word.
    /// </summary>
    public string GetHumanReadableError(NimbleBridge_Error error)
    {
        string humanReadableError = "Success";

        if (!error.IsNull())
        {
            switch (error.GetCode())
            {
                case NimbleBridge_ErrorCodes.MTX_BILLING_NOT_AVAILABLE:
                    humanReadableError = LocalizationUtil.LocPrint("TXT_MTX_BILLING_NOT_AVAILABLE");
                    break;
                case NimbleBridge_ErrorCodes.MTX_ITEM_ALREADY_OWNED:
                    humanReadableError = LocalizationUtil.LocPrint("TXT_MTX_ITEM_ALREADY_OWNED");
                    break;
                case NimbleBridge_ErrorCodes.MTX_USER_CANCELLED:
                    humanReadableError = LocalizationUtil.LocPrint("TXT_MTX_ERROR_USER_CANCELLED");
                    break;
                // A network failure and a timeout share one message.
                case NimbleBridge_ErrorCodes.NETWORK_ERROR:
                case NimbleBridge_ErrorCodes.REQUEST_TIMEOUT:
                    humanReadableError = LocalizationUtil.LocPrint("TXT_MTX_NETWORK_ERROR");
                    break;
                case NimbleBridge_ErrorCodes.MTX_NON_CRITICAL_INTERRUPTION:
                    humanReadableError = LocalizationUtil.LocPrint("TXT_MTX_NON_CRITICAL_INTERRUPTION");
                    break;
                case NimbleBridge_ErrorCodes.MTX_TRANSACTION_PENDING:
                    humanReadableError = LocalizationUtil.LocPrint("TXT_MTX_TRANSACTION_PENDING");
                    break;
                case NimbleBridge_ErrorCodes.MTX_PLATFORM_ERROR:
                    humanReadableError = LocalizationUtil.LocPrint("TXT_MTX_PLATFORM_ERROR");
                    break;
                case NimbleBridge_ErrorCodes.MTX_IOS_DEFERRED_PURCHASE:
                    humanReadableError = LocalizationUtil.LocPrint("TXT_MTX_IOS_DEFERRED_PURCHASE");
                    break;
                default:
                    // Unmapped codes fall back to the raw code followed by the bridge's reason
                    // text.
                    humanReadableError = error.GetCode() + " " + error.GetReason();
                    break;
            }
        }


        return humanReadableError;
    }
    
    /// <summary>
    /// Shows nothing until a catalog refresh has succeeded and the UI navigator has been found.
    /// </summary>
    public void DEBUG_DisplayCatalog(DebugMenuButtonInfo buttonInfo)
    {
        if(mUiNavigator && mHasCatalog)
        {
            string items = string.Empty;
            foreach(NimbleBridge_MTXCatalogItem catalogItem in mCatalogItemList)
            {
                items+=catalogItem.GetSku()+" "+catalogItem.GetTitle()+" "+catalogItem.GetPriceWithCurrencyAndFormat()+"\n";
            }
            mUiNavigator.ShowPopupGeneric("Catalog", items, false, true, new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), null));
        }
    }
    
    public void DEBUG_DisplayPurchasedTransactions(DebugMenuButtonInfo buttonInfo)
    {
        // Replaces mPurchasedTransactions with a fresh snapshot, which is also the list
        // HandleRecoveredTransactions resumes from.
        UpdatePurchases();
        if(mUiNavigator && mHasCatalog && mPurchasedTransactions != null)
        {
            string items = string.Empty;
            foreach(NimbleBridge_MTXTransaction transaction in mPurchasedTransactions)
            {
                items+=transaction.GetItemSku()+" "+transaction.GetTransactionState()+"\n";
            }
            mUiNavigator.ShowPopupGeneric("Purchased", items, false, true, new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), null));
        }
    }
    
    /// <summary>
    /// Shows the list as HandleRecoveredTransactions last fetched it, minus entries already removed
    /// by ResumeOnFinalize.
    /// </summary>
    public void DEBUG_DisplayRecoveredTransactions(DebugMenuButtonInfo buttonInfo)
    {
        if(mUiNavigator && mHasCatalog && mRecoveredTransactions != null)
        {
            string items = string.Empty;
            foreach(NimbleBridge_MTXTransaction transaction in mRecoveredTransactions)
            {
                items+=transaction.GetItemSku()+" "+transaction.GetTransactionState()+"\n";
            }
            mUiNavigator.ShowPopupGeneric("Recovered", items, false, true, new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), null));
        }
    }

    /// <summary>
    /// Keyed by item SKU and used by OnPurchaseComplete. Entries are nulled after use but never
    /// removed.
    /// </summary>
    private Dictionary<string, System.Action<string, string>> mPurchaseCompleteSuccessCallback;
    private Dictionary<string, System.Action<string, string>> mPurchaseCompleteFailureCallback;

    /// <summary>
    /// Single slots filled by AwardPremiumCurrencyThroughPurchase and cleared by the server-result
    /// handlers.
    /// </summary>
    private System.Action<string> mPurchaseVerifySuccessCallback;
    private System.Action<string> mPurchaseVerifyFailureCallback;

    /// <summary>
    /// Keyed by transaction id, as are the finalize callbacks below.
    /// </summary>
    private Dictionary<string, System.Action<string, string>> mItemGrantedSuccessCallback;
    private Dictionary<string, System.Action<string, string>> mItemGrantedFailureCallback;
    
    private Dictionary<string, System.Action<string, string>> mFinalizeSuccessCallback;
    private Dictionary<string, System.Action<string, string>> mFinalizeFailureCallback;
    
    private List<NimbleBridge_MTXTransaction> mRecoveredTransactions;
    private List<NimbleBridge_MTXCatalogItem> mCatalogItemList;
    private Dictionary<string, NimbleBridge_MTXCatalogItem> mCatalogItemDict;
    private List<NimbleBridge_MTXTransaction> mPurchasedTransactions;
    /// <summary>
    /// The one transaction the recovery chain is currently resuming. The verify and finalize
    /// handlers read it instead of their arguments.
    /// </summary>
    private NimbleBridge_MTXTransaction  mCurrentRecoveryTransaction;
    private NimbleBridge_NotificationListener mNotificationListener;
    private bool mHasCatalog;
    private bool mIsInitialized;
    private bool mFirstPartyPurchaseInProgress;
    private UiNavigator mUiNavigator;
    private StoreCategory mPremiumCurrencyStoreCategory;
    private PurchaseOptionPremiumCurrency mCurrentOption;

    private SundownMobileAppTracker mMobileAppTracker;
    
    public bool HasCatalog { get {return mHasCatalog;} }
    /// <summary>
    /// True from PurchaseItem until its completion callback or an immediate bridge error.
    /// </summary>
    public bool FirstPartyPurchaseInProgress { get {return mFirstPartyPurchaseInProgress;} }
    
}
