/*
 * Connects the shared purchase validator base to Google's in-app billing plugin. Awake subscribes
 * to the plugin's static events and Close removes them, and PlatformSpecificSetup initializes the
 * plugin. Once billing is reported as supported, an inventory query returns store SKUs and
 * existing purchases. These are matched by external product id against m_data entries, which are
 * marked validated and keep the store product info. Outstanding purchases are then consumed and
 * credited as bucks, the stage becomes success, and the first-time setup delegate fires once.
 * Purchases start in InternalPurchaseThing and finish in the success event, which reports through
 * the stored result delegate; the price, title and currency getters read cached store data only
 * for validated entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidInAppPurchaseValidator : MobileInAppPurchaseValidator
{
	/// <summary>
	/// KeyToStoreID maps config keys to numbers through this enum, so ids follow declaration order:
	/// IAP_MIN is 0 and IAP_BUCKS_TEIR3 is 3. Reordering or inserting members changes every id.
	/// </summary>
	enum IAP_ID_e
	{
		IAP_MIN,
		IAP_BUCKS_TEIR1,
		IAP_BUCKS_TEIR2,
		IAP_BUCKS_TEIR3,
		IAP_BUCKS_TEIR4,
		IAP_BUCKS_TEIR5,
		IAP_BUCKS_TEIR6,
		IAP_BUCKS_TEIR7,
		IAP_BUCKS_TEIR8,
		IAP_BUCKS_TEIR9,
		IAP_BUCKS_TEIR10,
		IAP_MAX,
	};

	/// <summary>
	/// Starts false and is only set by the billing events, so product requests and purchases are
	/// skipped or refused until billingSupportedEvent has fired.
	/// </summary>
	bool IABSupported;

	protected override TextAsset InAppPurchaseConfig
    {
        // Loads the asset from Resources on every access; the as-cast yields null when the asset
        // is missing or is not a TextAsset.
        get { return Resources.Load("androidInAppPurchases") as TextAsset; }
    }
	
	protected override void Awake () 
	{
		// Every handler added here has a matching removal in Close; a handler left on these static
		// events would keep being called after this component is gone.
		GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += productPurchaseAwaitingConfirmationEvent;
        GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailed;
        GoogleIABManager.queryInventorySucceededEvent += productListRequestSucceeded;
		GoogleIABManager.queryInventoryFailedEvent += productListRequestFailed;
	}

	protected override void PlatformSpecificSetup()
	{
		// Replace key with your public key. MUST be set before using plugin
        GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
	}

	public void BillingSupportedEvent()
	{
        IABSupported = true;
	}
	public void BillingNotSupportedEvent( string error )
	{
		Log( error );
		IABSupported = false;
	}
	
	/// <summary>
	/// Does not query the store: it invokes any pending restore delegate and clears it so it cannot
	/// fire twice, then marks authentication as succeeded.
	/// </summary>
	protected override void PlatformSpecificRestoreTransactions()
	{
		if (m_restoreTransactionCompleteDelegate != null)
		{
			m_restoreTransactionCompleteDelegate();
			m_restoreTransactionCompleteDelegate = null;
		}
	
		m_authenticationStage = AuthenticationStage_e.AS_SUCCESS;
	}
	
	protected override void Close()
	{
		// Remove all event handlers
        GoogleIABManager.billingSupportedEvent -= BillingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= BillingNotSupportedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= productPurchaseAwaitingConfirmationEvent;
        GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailed;
        GoogleIABManager.queryInventorySucceededEvent -= productListRequestSucceeded;
        GoogleIABManager.queryInventoryFailedEvent -= productListRequestFailed;
        // Unbinds the billing service only after all handlers are removed, so no late event
        // reaches this component.
        GoogleIAB.unbindService();
	}
	
	protected override int KeyToStoreID(string key)
	{
		// Enum.Parse is case-sensitive and throws ArgumentException for a key that is not an enum
		// member name; for example "IAP_BUCKS_TEIR3" returns 3.
		return (int)Enum.Parse(typeof(IAP_ID_e), key);
	}
	
	protected override void PlatformSpecificRequestProductData(string[] productIdentifiers)
	{
		// When billing is unsupported nothing is sent and no result event follows. Otherwise
		// results arrive later through productListRequestSucceeded or productListRequestFailed,
		// and the loop only logs the requested ids.
		if (IABSupported)
		{
            GoogleIAB.queryInventory(productIdentifiers);

			for(int i=0; i<productIdentifiers.Length; i++)
			{
                DebugOut.Log("Product found: " + productIdentifiers[i]);
			}
		}
		
	}

	/// <summary>
	/// Runs after the SKU matching, because a purchase whose m_data entry is not validated throws.
	/// For each purchase, the first m_data entry with the same external id is used and any purchase
	/// with no entry is ignored. Only purchases in the Purchased state are consumed, credited and
	/// counted.
	/// </summary>
	void RefreshTransactionsList(List<GooglePurchase> purchases)
    {
        Log("Found " + purchases.Count + " existing transations");

        //Find anything that is awaitingDownload and it is from the same account the user is now logged in as and Finish the transaction
        foreach(GooglePurchase purchase in purchases)
        {
            foreach (KeyValuePair<int, InAppPurchaseData_c> kvp in m_data)
            {
                if (kvp.Value.m_inAppPurchaseExternalId == purchase.productId)
                {
                    if (!kvp.Value.m_validated)
                    {
                        throw new System.Exception("Have bought a product that no longer exists? " + kvp.Value.m_inAppPurchaseExternalId);
                    }
                    if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
                    {
                        //This product was in the previous basket, this is a new login session so consume this product
                        GoogleIAB.consumeProduct(purchase.productId);

                        Game game = Game.FindRootGameObject(gameObject);
                        // Bucks are credited and saved only when the game, its state and the
                        // profile are all reachable; the consume call and the m_numPurchased
                        // increment happen either way.
                        if (game != null && game.State != null && game.State.Profile != null)
                        {
                            game.State.Profile.AddBucks(kvp.Value.m_numBucks);
                            game.State.Profile.Save();
                        }

                        kvp.Value.m_numPurchased++;
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Order matters: the count check throws before anything is marked, matching sets m_validated
    /// and m_googleProduct, RefreshTransactionsList relies on those flags, every configured id is
    /// consumed, and only then does the stage become success.
    /// </summary>
    void productListRequestSucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        Log("productListReceivedEvent productList.Count: " + skus.Count);

        // Example: with 10 entries in m_data and 9 SKUs returned, this throws, nothing is
        // validated and the stage is left unchanged.
        if (skus.Count != m_data.Count)
        {
            throw new System.Exception("The number of products returned from the store(" + skus.Count + ")does not match the number we read from our setup file(" + m_data.Count + ")");
        }

        //Lets make sure all our products are now available in the cached list from the web and make note of the price of the item and store them in our list
        int validationCount = 0;
        foreach (GoogleSkuInfo googleProduct in skus)
        {
            foreach (KeyValuePair<int, InAppPurchaseData_c> kvp in m_data)
            {
                if (kvp.Value.m_inAppPurchaseExternalId == googleProduct.productId)
                {
                    Log(string.Format("{0} progress authenticated.", kvp.Value.m_inAppPurchaseExternalId));
                    kvp.Value.m_validated = true;
                    kvp.Value.m_googleProduct = googleProduct;
                    validationCount++;
                    break;
                }
            }
        }
        //Find anything awaitingDownload, these were not finished last time so should be processed now
        RefreshTransactionsList(purchases);

        // Collects the external id of every configured entry in dictionary enumeration order, so
        // every configured product is consumed whether or not it is owned.
        string[] originalProductIDs = new string[m_data.Count];
        int i = 0;
        foreach (KeyValuePair<int, InAppPurchaseData_c> kvp in m_data)
        {
            originalProductIDs[i++] = kvp.Value.m_inAppPurchaseExternalId;
        }
        GoogleIAB.consumeProducts(originalProductIDs);

        // Reached when the counts matched but fewer SKUs matched a configured id, for example
        // because of a duplicate or unknown productId.
        if (validationCount != m_data.Count)
        {
            throw new System.Exception("The number of products validated(" + skus.Count + ")does not match the number we read from our setup file(" + m_data.Count + ")");
        }

        m_authenticationStage = AuthenticationStage_e.AS_SUCCESS;

        // The setup delegate is cleared after its call, so it runs at most once.
        if (m_firstTimeSetupCompleteDelegate != null)
        {
            m_firstTimeSetupCompleteDelegate();
            m_firstTimeSetupCompleteDelegate = null;
        }
    }

	protected override void InternalPurchaseThing(int thingToPurchase, int numberToPurchase, InAppPurchaseResultDelegate purchaseResultDelegate)
	{
		// Stored before any checks, so the success event and the early no-connect path both report
		// through the latest caller's delegate.
		m_purchaseResultDelegate = purchaseResultDelegate;

		// After a failed restoration no purchase is started: the request is kept as
		// m_pendingInAppPurchase, the store is read again and the stage moves to AS_RESTORING.
		// m_data[thingToPurchase] throws KeyNotFoundException for an unknown id.
		if (m_authenticationStage == AuthenticationStage_e.AS_FAIL_RESTORATION)
		{
			Log("Tried to buy something wehn we don't have purchase history, attempting to grab it now");
			m_pendingInAppPurchase = new InAppPurchaseData_c();
			m_pendingInAppPurchase.m_inAppPurchaseInternalId = thingToPurchase;
			m_pendingInAppPurchase.m_inAppPurchaseExternalId = m_data[thingToPurchase].m_inAppPurchaseExternalId;
			m_pendingInAppPurchase.m_numPurchased = numberToPurchase;
			
			ReadInAppPurchasesFromStore();
			
			m_authenticationStage = AuthenticationStage_e.AS_RESTORING;
			return;
		}
		else if (m_authenticationStage != AuthenticationStage_e.AS_SUCCESS || (!IABSupported))
		{
			// Any stage other than success, or unsupported billing, is reported as no connection
			// to the servers.
			if (m_purchaseResultDelegate != null)
			{
				m_purchaseResultDelegate(InAppPurchaseResult_e.IAR_NO_CONNECT_TO_SERVERS);
			}
			
			return;
		}

		Log("Trying to purchase product: " + m_data[thingToPurchase].m_inAppPurchaseExternalId);
		
		// Only one unit is ever requested from the store; a larger count is just logged.
		if (numberToPurchase > 1)
		{
			DebugOut.LogError ("Can only purchase one thing at a time on android!!!!");
		}
		GoogleIAB.purchaseProduct(m_data[thingToPurchase].m_inAppPurchaseExternalId);
	}
	
	/// <summary>
	/// Builds a receipt holding the purchase's package name, product id and purchase token;
	/// PurchaseSucceededEvent stores it in purchaseReciept.
	/// </summary>
	Dictionary<string, object> CreatedeltaDNARecipet(GooglePurchase purchase)
	{
		Dictionary<string, object> recipet = new Dictionary<string, object>();
		
		recipet.Add("googlePackageName",purchase.packageName);
		recipet.Add("googleProductID", purchase.productId);
		recipet.Add("googlePurchaseToken", purchase.purchaseToken);
		
		return recipet;
	}
	
	public override string ServerName()
	{
		return "GOOGLE";
	}
	
	
	/// <summary>
	/// The first m_data entry with the purchased id gets its count raised, and the product is
	/// consumed at once. A stage of AS_SUCCESS reports IAR_SUCCESS. AS_RESTORING reports
	/// IAR_ALREADY_PURCHASED only when the pending request has the same id, then clears it. Other
	/// stages report nothing, but the receipt is still replaced.
	/// </summary>
	void PurchaseSucceededEvent(GooglePurchase purchase)
    {
        Log("purchased product: " + purchase);

        foreach (KeyValuePair<int, InAppPurchaseData_c> kvp in m_data)
        {
            if (kvp.Value.m_inAppPurchaseExternalId == purchase.productId)
            {
                kvp.Value.m_numPurchased++;
                break;
            }
        }

        //All purchases are consumable in this case, and we are management consumption so consume immediatetley
        GoogleIAB.consumeProduct(purchase.productId);

        if (m_purchaseResultDelegate != null)
        {
            if (m_authenticationStage == AuthenticationStage_e.AS_SUCCESS)
            {
                m_purchaseResultDelegate(InAppPurchaseResult_e.IAR_SUCCESS);
            }
            else if (m_authenticationStage == AuthenticationStage_e.AS_RESTORING)
            {
                if (m_pendingInAppPurchase != null)
                {
                    if (m_pendingInAppPurchase.m_inAppPurchaseExternalId == purchase.productId)
                    {
                        Log("purchaseSuccessful while AS_RESTORING so telling the game it's already purchased");
                        m_purchaseResultDelegate(InAppPurchaseResult_e.IAR_ALREADY_PURCHASED);
                        m_pendingInAppPurchase = null;
                    }
                }
            }
        }
        purchaseReciept = CreatedeltaDNARecipet(purchase);
    }
    /// <summary>
    /// Only logs; no state changes while verification is pending.
    /// </summary>
    void productPurchaseAwaitingConfirmationEvent(string purchaseData, string signature)
    {
        Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
    }

	/// <summary>
	/// Returns the store's display price string unchanged, or empty with a warning when the id is
	/// unknown or not validated.
	/// </summary>
	protected override string InternalGetPriceAsString(int thingToPurchase)
	{
		string ret = string.Empty;
		
		if (m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			ret = m_data[thingToPurchase].m_googleProduct.price;			
		}
		else if (m_data.ContainsKey(thingToPurchase))
		{
			DebugOut.LogWarning(string.Format("Couldn't get privce for item #{0}, not validated",  thingToPurchase));
		}
		else
		{
			DebugOut.LogWarning(string.Format("Couldn't get price for item #{0}, not in m_data",  thingToPurchase));
		}
		
		return ret;
	}

    /// <summary>
    /// Micros are preferred: "990000" parses to 990000 and divides to 0.99. Failing that, the
    /// display price is parsed with currency style and invariant culture; when both fail, the
    /// result is 0.
    /// </summary>
    protected override float InternalGetPrice(int thingToPurchase)
    {
        float price = 0.0f;

        if (m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
        {
            float valueFromMicros = 0.0f;
            if(float.TryParse(m_data[thingToPurchase].m_googleProduct.priceAmountMicros, out valueFromMicros))
            {
                price = valueFromMicros / 1000000.0f;
            }
            else if(float.TryParse(m_data[thingToPurchase].m_googleProduct.price, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture, out price))
            {
                
            }
            else
            {
                DebugOut.Log("Unable to parse price from micros or price.");
            }
        }
        else if (m_data.ContainsKey(thingToPurchase))
        {
            DebugOut.LogWarning(string.Format("Couldn't get privce for item #{0}, not validated", thingToPurchase));
        }
        else
        {
            DebugOut.LogWarning(string.Format("Couldn't get price for item #{0}, not in m_data", thingToPurchase));
        }

        return price;
    }

	protected override string InternalGetTitle(int thingToPurchase)
	{
		string ret = string.Empty;
		
		if (m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			ret = m_data[thingToPurchase].m_googleProduct.title;
		}
		else if (m_data.ContainsKey(thingToPurchase))
		{
			DebugOut.LogWarning(string.Format("Couldn't get title for item #{0}, not validated",  thingToPurchase));
		}
		else
		{
			DebugOut.LogWarning(string.Format("Couldn't get title for item #{0}, not in m_data",  thingToPurchase));
		}
		
		return ret;
	}

	protected override int InternalGetNumBucks(int thingToPurchase)
	{
		int ret = 0;
		
		// One warning covers both an unknown id and an unvalidated entry, and 0 is returned.
		if ( m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			ret = m_data[thingToPurchase].m_numBucks;
		}
		else 
		{
			DebugOut.LogWarning(string.Format("Couldn't get num Bucks for item #{0}",  thingToPurchase));
			
		}
		
		return ret;
	}

    protected override string InternalGetCurrencyCode(int thingToCheck)
    {
        // Unknown or unvalidated ids return an empty code without any warning.
        if (m_data.ContainsKey(thingToCheck) && m_data[thingToCheck].m_validated)
        {
            return m_data[thingToCheck].m_googleProduct.priceCurrencyCode;
        }
        return string.Empty;
    }

	/// <summary>
	/// Returns internal ids of entries flagged m_active, in dictionary enumeration order, and
	/// queries nothing.
	/// </summary>
	public List<int> GetActivePurchases()
	{
		List<int> ret = new List<int>();
		
		//Query the store to find out if we have bought anything
		foreach (KeyValuePair<int, InAppPurchaseData_c> kvp in m_data)
		{
			if (kvp.Value.m_active)
			{
				ret.Add(kvp.Value.m_inAppPurchaseInternalId);
			}
		}
		
		return ret;
	}
}
