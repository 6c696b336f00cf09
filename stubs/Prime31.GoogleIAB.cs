// Stands in for Prime31's Google In-App Billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo),
// global namespace as AndroidInAppPurchaseValidator and MobileInAppPurchaseValidator use it. No store and no payment:
// init reports billing supported; an inventory query lists every queried product with a price and no owned purchases;
// a purchase always ends in purchaseFailedEvent (unpaid). Only a test's own call to GoogleIAB.TestSetNextPurchaseSucceeds(true)
// makes the next purchase succeed. Answers come on the next frame, as the plugin's did.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GooglePurchase
{
    public enum GooglePurchaseState
    {
        /// <summary>
        /// Only Purchased exists in this stub, while the plugin's purchase state also has canceled
        /// and refunded values.
        /// </summary>
        Purchased,
    }

    public string packageName;
    public string productId;
    public string purchaseToken;
    public GooglePurchaseState purchaseState;

    public override string ToString()
    {
        return string.Format("<GooglePurchase> productId: {0}, state: {1}, token: {2}", productId, purchaseState, purchaseToken);
    }
}

public class GoogleSkuInfo
{
    public string productId;
    public string title;
    public string price;
    public string priceCurrencyCode;
    public string priceAmountMicros;
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;

    static GoogleIABManager()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            billingSupportedEvent = null;
            billingNotSupportedEvent = null;
            queryInventorySucceededEvent = null;
            queryInventoryFailedEvent = null;
            purchaseCompleteAwaitingVerificationEvent = null;
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
        });
    }

    internal static void RaiseBillingSupported()
    {
        if (billingSupportedEvent != null) billingSupportedEvent();
    }

    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
    }

    internal static void RaiseQueryInventoryFailed(string error)
    {
        if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error);
    }

    internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
    {
        if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
    }

    internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
    {
        if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
    }

    internal static void RaisePurchaseFailed(string error)
    {
        if (purchaseFailedEvent != null) purchaseFailedEvent(error);
    }
}

public static class GoogleIAB
{
    // store prices by the product's place in the query, in US dollars
    static readonly string[] s_priceTiers = { "0.99", "1.99", "4.99", "9.99", "19.99", "49.99", "99.99" };

    static bool s_bound;
    static bool s_nextPurchaseSucceeds;
    static int s_orderCount;
    static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();

    static GoogleIAB()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            s_bound = false;
            s_nextPurchaseSucceeds = false;
            s_orderCount = 0;
            s_owned.Clear();
        });
    }

    /// <summary>
    /// Tests only: makes the next purchaseProduct succeed (purchaseSucceededEvent with a Purchased GooglePurchase)
    /// instead of failing unpaid. Nothing in the game or the player calls this.
    /// </summary>
    public static void TestSetNextPurchaseSucceeds(bool succeeds)
    {
        s_nextPurchaseSucceeds = succeeds;
    }

    public static void init(string publicKey)
    {
        s_bound = true;
        ServiceStandIns.NextFrame(GoogleIABManager.RaiseBillingSupported);
    }

    public static void unbindService()
    {
        s_bound = false;
    }

    public static void queryInventory(string[] skus)
    {
        if (!s_bound)
        {
            ServiceStandIns.NextFrame(delegate { GoogleIABManager.RaiseQueryInventoryFailed("Billing service is not bound: call init first"); });
            return;
        }

        List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
        for (int i = 0; i < skus.Length; i++)
        {
            // Every queried id gets an entry here, titled with the id itself, while the plugin
            // lists only products the Play store knows, with their store titles and prices.
            decimal amount = PriceForPosition(i);
            GoogleSkuInfo info = new GoogleSkuInfo();
            info.productId = skus[i];
            info.title = skus[i];
            info.price = "$" + amount.ToString("0.00", CultureInfo.InvariantCulture);
            info.priceCurrencyCode = "USD";
            info.priceAmountMicros = ((long)(amount * 1000000m)).ToString(CultureInfo.InvariantCulture);
            skuInfos.Add(info);
        }

        // products bought and not yet consumed are still owned
        List<GooglePurchase> owned = new List<GooglePurchase>();
        foreach (GooglePurchase purchase in s_owned)
        {
            if (Array.IndexOf(skus, purchase.productId) >= 0)
            {
                owned.Add(purchase);
            }
        }
        ServiceStandIns.NextFrame(delegate { GoogleIABManager.RaiseQueryInventorySucceeded(owned, skuInfos); });
    }

    public static void purchaseProduct(string sku)
    {
        bool succeeds = s_nextPurchaseSucceeds;
        s_nextPurchaseSucceeds = false;

        if (!s_bound)
        {
            ServiceStandIns.NextFrame(delegate { GoogleIABManager.RaisePurchaseFailed("Billing service is not bound: call init first"); });
            return;
        }
        // A product still owned can be bought again here and is then owned twice, while Google
        // Play refuses such a purchase as already owned until it is consumed.
        if (!succeeds)
        {
            ServiceStandIns.NextFrame(delegate { GoogleIABManager.RaisePurchaseFailed("Purchase of " + sku + " not made: no payment can be taken on this machine"); });
            return;
        }

        GooglePurchase purchase = new GooglePurchase();
        purchase.packageName = Application.bundleIdentifier;
        s_orderCount++;
        purchase.productId = sku;
        purchase.purchaseToken = "token." + s_orderCount + "." + sku;
        purchase.purchaseState = GooglePurchase.GooglePurchaseState.Purchased;
        s_owned.Add(purchase);

        string purchaseData = "{\"orderId\":\"GPA." + s_orderCount + "\",\"packageName\":\"" + purchase.packageName + "\",\"productId\":\"" + sku +
                              "\",\"purchaseState\":0,\"purchaseToken\":\"" + purchase.purchaseToken + "\"}";
        ServiceStandIns.NextFrame(delegate
        {
            // The signature is empty in this stub, while Google Play signs the purchase data it
            // returns.
            GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchaseData, string.Empty);
            GoogleIABManager.RaisePurchaseSucceeded(purchase);
        });
    }

    public static void consumeProduct(string sku)
    {
        // Consuming is immediate and raises no event in this stub, while the plugin reports the
        // result of consuming through events.
        s_owned.RemoveAll(delegate(GooglePurchase p) { return p.productId == sku; });
    }

    public static void consumeProducts(string[] skus)
    {
        foreach (string sku in skus)
        {
            consumeProduct(sku);
        }
    }

    static decimal PriceForPosition(int position)
    {
        if (position < s_priceTiers.Length)
        {
            return decimal.Parse(s_priceTiers[position], CultureInfo.InvariantCulture);
        }
        // Past the table each position adds 100, so position 8 gives 99.99 + 100 × 2 = 299.99,
        // which becomes "$299.99" and 299990000 micros.
        return decimal.Parse(s_priceTiers[s_priceTiers.Length - 1], CultureInfo.InvariantCulture) + 100m * (position - s_priceTiers.Length + 1);
    }
}
