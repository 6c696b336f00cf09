/*
 * Presents one real-money bucks pack and runs its in-app purchase. The popup fills it through
 * SetupFromPurchasableBucksPack, then assigns frontEnd, userProfile and a discount, and calls
 * SyncChildren to push the title, amount, price, lock state and image into the UI. A purchase
 * click shows the communicating popup and sets up the IAP validator; once setup succeeds, the
 * pack's StoreID is bought. PurchaseResult hides the communicating popup, dismisses the front-end
 * popup, credits and saves bucks on success and reports the transaction. processingTransaction
 * blocks overlapping purchases between the click and the result.
 */
using UnityEngine;
using System.Collections.Generic;


public class BucksPack : MonoBehaviour
{
    public FrontEnd                 frontEnd;
    public UserProfile              userProfile;
    public BasicPopup               communicatingPopup;
    /// <summary>
    /// Invoked after every purchase result, whatever the outcome.
    /// </summary>
    public BucksPurchasePopup.OnBucksPurchasedDelegate    purchasedDelegate;

    public        PurchasableBucksPack pack;

    public MenuButton2              purchaseButton;
    public UILabel                  titleLabel;
    public UILabel                  bucksLabel;
    public UITexture                image;

    public DiscountOverlay          discount;
    public string                   title;
    public string                   imageAsset;
    public int                      bucksAmount;
    public int                      discountFromBase;
    public float                    price;
    public string                   priceAsString;

    /// <summary>
    /// True from a purchase click until PurchaseResult runs; clicks made in between return early.
    /// </summary>
    private bool processingTransaction = false;

    private void Start()
    {
        // Start replaces any profile assigned earlier with the one from the root game object's
        // state.
        userProfile = Game.FindRootGameObject(gameObject).State.Profile;
        SyncChildren();
    }

    public void Deactivate()
    {
        gameObject.SetActive( false );
    }

    public void SetupFromPurchasableBucksPack( PurchasableBucksPack _pack, BucksPurchasePopup.OnBucksPurchasedDelegate _purchasedDelegate, StoreCommunicationPopup _communicatingPopup )
    {
        gameObject.SetActive( true );
        
        pack = _pack;
        purchasedDelegate = _purchasedDelegate;
        communicatingPopup = _communicatingPopup;
        title = pack.Title;
        price = pack.Price;
        priceAsString = pack.DisplayPrice;
        bucksAmount = pack.NumBucks;
        // Reset to zero here; the popup later sets the real value using CalculateDiscount.
        discountFromBase = 0;
    }
    
    public void SyncChildren()
    {
        if ( titleLabel != null )
        {
            titleLabel.text = StringDB.Get( title );
        }

        if ( bucksLabel != null )
        {
            bucksLabel.text = bucksAmount.ToString();
        }
        
        if ( purchaseButton != null && userProfile != null )
        {
            // The button is locked whenever the profile reports that this many more bucks cannot
            // be bought.
            purchaseButton.locked = !userProfile.CanBuyMoreBucks(bucksAmount);
            purchaseButton.labelText = priceAsString;
            purchaseButton.target = gameObject;
            purchaseButton.SyncChildren();
        }
        
        if ( discount != null )
        {
            discount.discountPercentage = discountFromBase;
            discount.SyncChildren();
        }
        
        if ( communicatingPopup != null )
        {
            communicatingPopup.enabled = false;
            communicatingPopup.MakeActive( false );
        }

        // The image is loaded only while none is set; Unload clears it, so the next sync reloads
        // it from imageAsset.
        if ( image != null && image.mainTexture == null )
        {
            image.mainTexture = Resources.Load( imageAsset ) as Texture2D;
        }
    }

    public void Unload()
    {
        if ( image != null )
        {
            Texture  tex = image.mainTexture;
            image.mainTexture = null;

            // The texture is held in a local so the UI reference is cleared before the asset is
            // unloaded.
            Resources.UnloadAsset( tex );
        }
    }

    /// <summary>
    /// The guard stops a second store request from starting while one is still pending.
    /// </summary>
    private void OnPurchaseClick()
    {
        if (processingTransaction)
        {
            DebugOut.Log("Already processing");
            return;
        }
        
        if (communicatingPopup != null)
        {
            DebugOut.Log("Has communicating popup");
            communicatingPopup.enabled = true;
            communicatingPopup.MakeActive( true );
        }
        
        DebugOut.Log("On purchase click");
                
        processingTransaction = true;
        DebugOut.Log("Setting up IAP On purchase click!!");
        // The purchase itself starts in OnSetupSuccess, once the validator signals that setup is
        // done.
        InAppPurchaseValidator.S_Instance().SetupIAP(OnSetupSuccess);
    }
    
    private void OnSetupSuccess()
    {
        DebugOut.Log("Set up success");
        InAppPurchaseValidator.S_Instance().PurchaseThing(pack.StoreID, 1, PurchaseResult );
    }

    private void PurchaseResult(InAppPurchaseResult_e result)
    {
        if (communicatingPopup != null)
        {
            communicatingPopup.enabled = false;
            communicatingPopup.MakeActive( false );
        }
        
        processingTransaction = false;
        // The popup is dismissed for every result, failures included.
        frontEnd.DismissPopup();

        DebugOut.Log("Purchase result: " + result);        
        
        switch(result)
        {
            case InAppPurchaseResult_e.IAR_SUCCESS:
            {
                userProfile.AddBucks( bucksAmount );
                userProfile.Save();
                TriggerAnalytics();
                break;
            }
            case InAppPurchaseResult_e.IAR_ALREADY_PURCHASED:
            {
                // An already-purchased result restarts the whole purchase from the click handler.
                // processingTransaction was cleared above, so the guard lets the retry through.
                OnPurchaseClick();
                break;
            }
        }
        
        if ( purchasedDelegate != null )
        {
            purchasedDelegate();
        }
    }
    
    private void TriggerAnalytics()
    {
        if (Appoxee.instance != null)
        {
            Appoxee.instance.AddTag("hasPurchasedEbucks");
            Appoxee.instance.UpdateBucksCount(bucksAmount);
        }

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
            // Receipt entries are added only under keys not already present, so the transaction
            // fields set above keep their values.
            eventParams = MergeDictionaries(eventParams,InAppPurchaseValidator.S_Instance().GetPurchaseReciept());
        }
        
        eventParams.Add("transactionServer",InAppPurchaseValidator.S_Instance().ServerName());
        
        deltaDNA.DDProductSet products_received = new deltaDNA.DDProductSet();
        products_received.AddVirtualCurrency( "eBucks", "PREMIUM", bucksAmount );
        
        deltaDNA.DDProductSet products_spent = new deltaDNA.DDProductSet();
        // The real-money price is sent as minor units with the fraction truncated by the cast, so
        // 2.50 is sent as 250.
        products_spent.SetRealCurrency(pack.CurrencyCode, (int)(pack.Price * 100));
        
        eventParams.Add("productsReceived", products_received.GetAsDict());
        eventParams.Add("productsSpent", products_spent.GetAsDict());
        
        Dictionary<string,object> customeParams = null;
        // "Unknown" is used as the purchase screen when there is no front end or no current
        // screen.
        if(frontEnd != null && frontEnd.CurrentScreen != null)
        {
            customeParams = new Dictionary<string,object>()
            {
                {"purchaseScreen", frontEnd.CurrentScreenName}
            };
        }
        else
        {
            customeParams = new Dictionary<string,object>()
            {
                {"purchaseScreen", "Unknown"}
            };
        }

        DebugOut.Log("Tracking event");

        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, "eBucksPurchase", "IAP", bucksAmount, "transaction", eventParams, customeParams);
    }
    
    private Dictionary<string,object> MergeDictionaries(Dictionary<string,object> d1, Dictionary<string,object> d2)
    {
        // Copies d2's entries into d1 in place and returns d1; where a key is in both, d1's value
        // is kept.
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

    /// <summary>
    /// Returns how much cheaper per buck pack is than basePack, in whole 5% steps rounded down.
    /// Example: base 0.99 for 100 bucks and pack 4.99 for 600 bucks give unit prices of 0.0099 and
    /// about 0.00832. The ratio is about 1.19, so the discount is 0.19; times 20 that floors to 3,
    /// which returns 15.
    /// </summary>
    public static int CalculateDiscount( BucksPack basePack, BucksPack pack )
    {
        // The base pack compared with itself returns zero without doing the division.
        if ( basePack == pack )
        {
            return 0;
        }
        
        float basePricePerUnit = basePack.price / basePack.bucksAmount;
        float packPricePerUnit = pack.price / pack.bucksAmount;
        
        float packValue = basePricePerUnit / packPricePerUnit;
        float discount = packValue - 1.0f;
        
        // A pack that costs more per buck than the base gives a negative discount, and so a
        // negative result.
        int segment = Mathf.FloorToInt( discount * 20.0f );
        
        return segment * 5;
    }
}
