// Stands in for the Mobiroo billing plugin (SWTComponents.Mobiroo.Billing: MobirooIAP, MobirooIAPManager, MobirooItem,
// MobirooReceipt), used by MobirooInAppPurchaseValidator, an alternative store the game does not select. No store and
// no payment, as with the Google stand-in: an item-data request lists every requested sku with a price; a purchase
// always ends in purchaseFailedEvent (unpaid). The SDK never announces itself (onSdkAvailableEvent), as nothing here
// starts it. Answers come on the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SWTComponents.Mobiroo.Billing
{
    public class MobirooItem
    {
        public string sku;
        public string title;
        public string price;     // plain amount: the caller parses it with the invariant culture
    }

    public class MobirooReceipt
    {
        public string sku;
        public string token;
    }

    public static class MobirooIAPManager
    {
        public static event Action<bool> onSdkAvailableEvent;
        public static event Action itemDataRequestFailedEvent;
        public static event Action<List<string>, List<MobirooItem>> itemDataRequestFinishedEvent;
        public static event Action<MobirooReceipt> purchaseSuccessfulEvent;
        public static event Action<string> purchaseFailedEvent;
        public static event Action purchaseUpdatesRequestFailedEvent;
        public static event Action<List<string>, List<MobirooReceipt>> purchaseUpdatesRequestSuccessfulEvent;
        public static event Action<string> onGetUserIdResponseEvent;

        static MobirooIAPManager()
        {
            ServiceStandIns.RegisterReset(delegate
            {
                onSdkAvailableEvent = null;
                itemDataRequestFailedEvent = null;
                itemDataRequestFinishedEvent = null;
                purchaseSuccessfulEvent = null;
                purchaseFailedEvent = null;
                purchaseUpdatesRequestFailedEvent = null;
                purchaseUpdatesRequestSuccessfulEvent = null;
                onGetUserIdResponseEvent = null;
            });
        }

        internal static void RaiseItemDataRequestFinished(List<string> unavailableSkus, List<MobirooItem> items)
        {
            if (itemDataRequestFinishedEvent != null) itemDataRequestFinishedEvent(unavailableSkus, items);
        }

        internal static void RaisePurchaseFailed(string error)
        {
            if (purchaseFailedEvent != null) purchaseFailedEvent(error);
        }

        internal static void RaiseGetUserIdResponse(string userId)
        {
            if (onGetUserIdResponseEvent != null) onGetUserIdResponseEvent(userId);
        }
    }

    public static class MobirooIAP
    {
        const string LocalUserId = "local_user";

        // store prices by the item's place in the request, in US dollars
        static readonly string[] s_priceTiers = { "0.99", "1.99", "4.99", "9.99", "19.99", "49.99", "99.99" };

        public static void initiateGetUserIdRequest()
        {
            ServiceStandIns.NextFrame(delegate { MobirooIAPManager.RaiseGetUserIdResponse(LocalUserId); });
        }

        public static void initiateItemDataRequest(string[] skus)
        {
            List<MobirooItem> items = new List<MobirooItem>();
            for (int i = 0; i < skus.Length; i++)
            {
                MobirooItem item = new MobirooItem();
                item.sku = skus[i];
                item.title = skus[i];
                item.price = PriceForPosition(i).ToString("0.00", CultureInfo.InvariantCulture);
                items.Add(item);
            }
            ServiceStandIns.NextFrame(delegate { MobirooIAPManager.RaiseItemDataRequestFinished(new List<string>(), items); });
        }

        public static void initiatePurchaseRequest(string sku)
        {
            ServiceStandIns.NextFrame(delegate { MobirooIAPManager.RaisePurchaseFailed("Purchase of " + sku + " not made: no payment can be taken on this machine"); });
        }

        static decimal PriceForPosition(int position)
        {
            if (position < s_priceTiers.Length)
            {
                return decimal.Parse(s_priceTiers[position], CultureInfo.InvariantCulture);
            }
            return decimal.Parse(s_priceTiers[s_priceTiers.Length - 1], CultureInfo.InvariantCulture) + 100m * (position - s_priceTiers.Length + 1);
        }
    }
}
