// Stand-in for the EA Nimble SDK's billing and notifications (NimbleBridge_MTX, NimbleBridge_MTXCatalogItem,
// NimbleBridge_MTXTransaction, NimbleBridge_NotificationCenter, NimbleBridge_NotificationListener). The store
// sells the premium-currency packs below; billing answers unpaid: a purchase fails unless a test sets
// NimbleBridge_MTX.PayPurchases. Replies and notifications come on a later frame (NimbleBridge_Pump).
using System;
using System.Collections.Generic;
using System.Globalization;

public delegate void NimbleBridge_NotificationListener(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener);

public static class NimbleBridge_NotificationCenter
{
    static readonly List<KeyValuePair<string, NimbleBridge_NotificationListener>> sListeners = new List<KeyValuePair<string, NimbleBridge_NotificationListener>>();

    public static void RegisterListener(string name, NimbleBridge_NotificationListener listener) =>
        sListeners.Add(new KeyValuePair<string, NimbleBridge_NotificationListener>(name, listener));

    public static void UnregisterListener(NimbleBridge_NotificationListener listener) => sListeners.RemoveAll(l => l.Value == listener);

    internal static void Post(string name, Dictionary<string, object> userData) => NimbleBridge_Pump.Post(() =>
    {
        foreach (var l in sListeners.ToArray()) if (l.Key == name) l.Value(name, userData, l.Value);
    });
}

public class NimbleBridge_MTXCatalogItem
{
    public enum Type { CONSUMABLE }

    readonly string mSku, mTitle;
    internal readonly decimal mPrice;

    internal NimbleBridge_MTXCatalogItem(string sku, string title, decimal price)
    {
        mSku = sku;
        mTitle = title;
        mPrice = price;
    }

    public string GetSku() => mSku;
    public string GetTitle() => mTitle;
    public Type GetItemType() => Type.CONSUMABLE;
    public string GetPriceWithCurrencyAndFormat() => "$" + mPrice.ToString("0.00", CultureInfo.InvariantCulture);
}

public class NimbleBridge_MTXTransaction
{
    public enum State { PURCHASING, PURCHASED, GRANTED, FINALIZED }

    readonly string mId, mSku, mReceipt, mInfo;
    readonly float mPrice;
    internal State mState;
    internal NimbleBridge_Error mError = NimbleBridge_Error.None;

    internal NimbleBridge_MTXTransaction(string id, string sku, float price, string receipt, string info)
    {
        mId = id;
        mSku = sku;
        mPrice = price;
        mReceipt = receipt;
        mInfo = info;
    }

    public string GetTransactionId() => mId;
    public string GetItemSku() => mSku;
    public float GetPriceDecimal() => mPrice;
    public string GetReceipt() => mReceipt;
    /// <summary>JSON: orderId, purchaseTime (unix ms), localCurrency.</summary>
    public string GetAdditionalInfo() => mInfo;
    public State GetTransactionState() => mState;
    public NimbleBridge_Error GetError() => mError;
}

public class NimbleBridge_MTX
{
    /// <summary>Off: every purchase fails unpaid. Only a test's own call turns it on.</summary>
    public static bool PayPurchases;

    static readonly NimbleBridge_MTX sInstance = new NimbleBridge_MTX();
    /// <summary>The store's products: the premium-currency packs (storeCategories "PC" entries name them by GooglePlayId).</summary>
    readonly NimbleBridge_MTXCatalogItem[] mCatalog =
    {
        new NimbleBridge_MTXCatalogItem("pc_pack_1", "Fuel Pack 1", 0.99m),
        new NimbleBridge_MTXCatalogItem("pc_pack_2", "Fuel Pack 2", 4.99m),
        new NimbleBridge_MTXCatalogItem("pc_pack_3", "Fuel Pack 3", 9.99m),
        new NimbleBridge_MTXCatalogItem("pc_pack_4", "Fuel Pack 4", 19.99m),
    };
    readonly List<NimbleBridge_MTXTransaction> mPending = new List<NimbleBridge_MTXTransaction>();
    int mLastId;

    public static NimbleBridge_MTX GetComponent() => sInstance;

    public void RefreshAvailableCatalogItems() => Finished("nimble.notification.mtx.refreshcatalogfinished");

    public NimbleBridge_MTXCatalogItem[] GetAvailableCatalogItems() => (NimbleBridge_MTXCatalogItem[])mCatalog.Clone();

    /// <summary>Every product is consumable, so there is nothing to restore.</summary>
    public void RestorePurchasedTransactions() => Finished("nimble.notification.mtx.restorepurchasedtransactionsfinished");

    public NimbleBridge_MTXTransaction[] GetPurchasedTransactions() => new NimbleBridge_MTXTransaction[0];

    /// <summary>Nothing outlives the run, so nothing is recovered.</summary>
    public NimbleBridge_MTXTransaction[] GetRecoveredTransactions() => new NimbleBridge_MTXTransaction[0];

    /// <summary>Paid transactions not yet finalized.</summary>
    public NimbleBridge_MTXTransaction[] GetPendingTransactions() => mPending.ToArray();

    public NimbleBridge_Error PurchaseItem(string sku, Action<NimbleBridge_MTXTransaction> unverifiedReceiptCallback, Action<NimbleBridge_MTXTransaction> purchaseCallback)
    {
        NimbleBridge_MTXCatalogItem item = Array.Find(mCatalog, i => i.GetSku() == sku);
        if (item == null) return new NimbleBridge_Error(NimbleBridge_ErrorCodes.MTX_PLATFORM_ERROR, "No such item in the catalog: " + sku);
        string id = "GPA." + ++mLastId;
        long time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        string receipt = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "orderId", id }, { "productId", sku }, { "purchaseTime", time } });
        string info = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "orderId", id }, { "purchaseTime", time }, { "localCurrency", "USD" } });
        NimbleBridge_MTXTransaction t = new NimbleBridge_MTXTransaction(id, sku, (float)item.mPrice, receipt, info);
        NimbleBridge_Pump.Post(() =>
        {
            if (!PayPurchases)
            {
                t.mError = new NimbleBridge_Error(NimbleBridge_ErrorCodes.MTX_BILLING_NOT_AVAILABLE, "Unpaid: this store takes no payment");
                purchaseCallback?.Invoke(t);
                return;
            }
            t.mState = NimbleBridge_MTXTransaction.State.PURCHASED;
            mPending.Add(t);
            unverifiedReceiptCallback?.Invoke(t);
            purchaseCallback?.Invoke(t);
        });
        return NimbleBridge_Error.None;
    }

    public NimbleBridge_Error ItemGranted(string transactionId, NimbleBridge_MTXCatalogItem.Type itemType, Action<NimbleBridge_MTXTransaction> callback)
    {
        NimbleBridge_MTXTransaction t = mPending.Find(x => x.GetTransactionId() == transactionId);
        if (t == null) return NoTransaction(transactionId);
        t.mState = NimbleBridge_MTXTransaction.State.GRANTED;
        NimbleBridge_Pump.Post(() => callback?.Invoke(t));
        return NimbleBridge_Error.None;
    }

    /// <summary>Ends a pending transaction; for an unknown id the callback's transaction carries the error.</summary>
    public void FinalizeTransaction(string transactionId, Action<NimbleBridge_MTXTransaction> callback)
    {
        NimbleBridge_MTXTransaction t = mPending.Find(x => x.GetTransactionId() == transactionId);
        if (t != null)
        {
            mPending.Remove(t);
            t.mState = NimbleBridge_MTXTransaction.State.FINALIZED;
        }
        else t = new NimbleBridge_MTXTransaction(transactionId, null, 0f, null, null) { mError = NoTransaction(transactionId) };
        NimbleBridge_Pump.Post(() => callback?.Invoke(t));
    }

    /// <summary>Picks a pending transaction up where it stopped: a purchased one reports its purchase again,
    /// a granted one its grant.</summary>
    public NimbleBridge_Error ResumeTransaction(string transactionId, Action<NimbleBridge_MTXTransaction> unverifiedReceiptCallback, Action<NimbleBridge_MTXTransaction> purchaseCallback,
        Action<NimbleBridge_MTXTransaction> itemGrantedCallback, Action<NimbleBridge_MTXTransaction> finalizeCallback)
    {
        NimbleBridge_MTXTransaction t = mPending.Find(x => x.GetTransactionId() == transactionId);
        if (t == null) return NoTransaction(transactionId);
        NimbleBridge_Pump.Post(() => (t.mState == NimbleBridge_MTXTransaction.State.GRANTED ? itemGrantedCallback : purchaseCallback)?.Invoke(t));
        return NimbleBridge_Error.None;
    }

    static void Finished(string notification) => NimbleBridge_NotificationCenter.Post(notification, new Dictionary<string, object> { { "result", "1" } });

    static NimbleBridge_Error NoTransaction(string id) => new NimbleBridge_Error(NimbleBridge_ErrorCodes.MTX_PLATFORM_ERROR, "No pending transaction " + id);
}
