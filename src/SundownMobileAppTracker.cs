using UnityEngine;

/// <summary>
/// Sits on the "MobileAppTracker" object and records, for install attribution, the player's
/// Facebook login and each verified premium currency purchase.
/// </summary>
public class SundownMobileAppTracker : MonoBehaviour
{
    public void RecordFacebookLogin()
    {
        Debug.Log("MobileAppTracker: facebook_login");
    }

    public void RecordPurchase(string itemName, string receipt, float price, string orderId, string itemSku, string currency, int baseAmount, int totalAmount)
    {
        Debug.Log(string.Format("MobileAppTracker: purchase {0} sku={1} order={2} price={3} {4} amount={5} total={6}",
            itemName, itemSku, orderId, price, currency, baseAmount, totalAmount));
    }
}
