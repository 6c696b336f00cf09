/*
 * Carousel variant of a bucks pack built on PurchaseablePack. It supplies the unit count, price
 * and display strings the base class asks for, and runs a store flow without any UI of its own.
 * SetupFromPurchasableBucksPack copies the store data in. Purchase passes the completion callback
 * to the base, then sets up the IAP validator and buys the pack's StoreID once setup succeeds.
 * PurchaseResult credits and saves bucks on success, then calls the owner's delegate and
 * OnPurchaseComplete. Analytics data is built on request by AnalyticsData rather than sent from
 * here.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// An option to buy bucks.
/// </summary>
public class BucksPackTwo : PurchaseablePack
{
    public FrontEnd                 frontEnd;
    public UserProfile              userProfile;
    public BucksPurchasePopupCarousel.OnBucksPurchasedDelegate   purchasedDelegate;

    public PurchasableBucksPack pack;

    public int bucksAmount;
    public float price;

    /// <summary>
    /// Set while a store request is pending, so repeated Purchase calls return early.
    /// </summary>
    private bool processingTransaction = false;

    public override int UnitCount()
    {
        return bucksAmount;
    }

    public override string GetDisplayUnitCount()
    {
        // Puts the localized bucks icon in front of the amount, which uses the current culture's
        // group separator (12000 becomes 12,000 in en-US). Because the pattern has only # digits,
        // an amount of 0 formats as an empty string.
        return StringDB.Get("EMBEDDED_BUCKS_ICON") + bucksAmount.ToString( "##,#", System.Globalization.CultureInfo.CurrentCulture );
    }

    public override float Price()
    {
        return price;
    }

    public override string GetDisplayPrice()
    {
        return pack.DisplayPrice;
    }

    private void Start()
    {
        // The profile comes from the top-level game object's state.
        userProfile = Game.FindTopLevelGameObject().State.Profile;
    }

    public void SetupFromPurchasableBucksPack( PurchasableBucksPack _pack, BucksPurchasePopupCarousel.OnBucksPurchasedDelegate _purchasedDelegate)
    {
        pack = _pack;
        purchasedDelegate = _purchasedDelegate;
        packTitle = pack.Title;
        // The description key uses the one-based store id, so StoreID 0 gives EBUCK_PACK_1.
        packDescription = "EBUCK_PACK_"+(pack.StoreID+1);
        price = pack.Price;
        bucksAmount = pack.NumBucks;
    }

    public override void Purchase(PurchaseablePack.PurchaseComplete success)
    {
        // The base call runs first, even when a transaction is already pending and the method then
        // returns.
        base.Purchase(success);
        
        if (processingTransaction)
        {
            DebugOut.Log("Already processing");
            return;
        }

        DebugOut.Log("On purchase click");
                
        processingTransaction = true;
        DebugOut.Log("Setting up IAP On purchase click!!");
        InAppPurchaseValidator.S_Instance().SetupIAP(OnSetupSuccess);
    }
    
    private void OnSetupSuccess()
    {
        DebugOut.Log("Set up success");
        InAppPurchaseValidator.S_Instance().PurchaseThing(pack.StoreID, 1, PurchaseResult );
    }

    private void PurchaseResult(InAppPurchaseResult_e result)
    {
        processingTransaction = false;

        DebugOut.Log("Purchase result: " + result);        
        
        switch(result)
        {
            case InAppPurchaseResult_e.IAR_SUCCESS:
            {
                userProfile.AddBucks( bucksAmount );
                userProfile.Save();
                break;
            }
            case InAppPurchaseResult_e.IAR_ALREADY_PURCHASED:
            {

                        // An already-purchased result restarts setup and purchase directly and
                        // marks the transaction pending again; the delegate and OnPurchaseComplete
                        // below still run for this result.
                        DebugOut.Log("On purchase click");
                        
                        processingTransaction = true;
                        DebugOut.Log("Setting up IAP On purchase click!!");
                        InAppPurchaseValidator.S_Instance().SetupIAP(OnSetupSuccess);
                break;
            }
        }
        
        if ( purchasedDelegate != null )
        {
            purchasedDelegate();
        }

        // Runs after every result, once the owner's delegate has been called.
        OnPurchaseComplete();
    }

    public override Dictionary<string, object> AnalyticsData()
    {
        var eventParams = new Dictionary<string, object>() 
        {
            {"transactionName", "purchase eBucks"},
            {"transactionID", deltaDNA.DD.Instance.GetUserID()},
            {"transactorID", deltaDNA.DD.Instance.GetUserID()},
            {"productID", pack.StoreID.ToString()},
            {"transactionType", "PURCHASE"}
        };       
        
        //Merge dictionaries
        if(InAppPurchaseValidator.S_Instance().GetPurchaseReciept() != null)
        {
            // Receipt keys never replace the transaction keys already in the dictionary.
            eventParams = MergeDictionaries(eventParams,InAppPurchaseValidator.S_Instance().GetPurchaseReciept());
        }
        
        eventParams.Add("transactionServer",InAppPurchaseValidator.S_Instance().ServerName());
        
        deltaDNA.DDProductSet products_received = new deltaDNA.DDProductSet();
        products_received.AddVirtualCurrency( "eBucks", "PREMIUM", bucksAmount );
        
        deltaDNA.DDProductSet products_spent = new deltaDNA.DDProductSet();
        // The price is sent as minor units with the fraction truncated by the cast, so 2.50 is
        // sent as 250.
        products_spent.SetRealCurrency(pack.CurrencyCode, (int)(pack.Price * 100));
        
        eventParams.Add("productsReceived", products_received.GetAsDict());
        eventParams.Add("productsSpent", products_spent.GetAsDict());
        
        return eventParams;
    }
    
    /// <summary>
    /// Modifies d1 in place and returns it; on duplicate keys, d1's existing value is kept.
    /// </summary>
    private Dictionary<string,object> MergeDictionaries(Dictionary<string,object> d1, Dictionary<string,object> d2)
    {
        foreach(KeyValuePair<string, object> data in d2)
        {
            if (d1.ContainsKey(data.Key))
            {
                continue;
            }
            d1.Add(data.Key, data.Value);
        }
        return d1;
    }

}
