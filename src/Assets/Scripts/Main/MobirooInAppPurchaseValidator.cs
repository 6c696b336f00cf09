/*
 * Connects the shared validator flow to the Mobiroo billing SDK. Awake subscribes handlers to
 * static MobirooIAPManager events, and Close removes the same set. The product data reply goes to
 * itemDataRequestFinishedEvent, which validates every configured product and ends setup.
 * Purchase-update callbacks count earlier purchases and decide whether a restore can succeed.
 * Purchase callbacks update counts, build a receipt and report the result through the stored
 * delegate, and the getters read store price and title strings from each entry's MobirooItem.
 */
using UnityEngine;
using System.Collections.Generic;
using SWTComponents.Mobiroo.Billing;

public class MobirooInAppPurchaseValidator : MobileInAppPurchaseValidator
{

	/// <summary>
	/// Holds the store item returned by the SDK, set during validation and read by the price and
	/// title getters.
	/// </summary>
	protected class MobirooInAppPurchaseData_c : MobileInAppPurchaseValidator.InAppPurchaseData_c
	{
		public MobirooItem mobirooProduct;

		public MobirooInAppPurchaseData_c ()
		{
		}
	}
	
	protected override InAppPurchaseData_c MakeNewInAppPurchaseData()
	{
		return new MobirooInAppPurchaseData_c();
	}
	
	/// <summary>
	/// Loaded from a Resources asset named androidInAppPurchases. A missing asset gives null, and
	/// the base reader keeps waiting.
	/// </summary>
	protected override TextAsset InAppPurchaseConfig
	{
		get {return Resources.Load("androidInAppPurchases") as TextAsset;}
	}
	
	private bool IABSupported;
	
	protected override void Awake ()
	{
        // These are subscriptions to static events, so Close must remove each one to stop
        // callbacks from reaching this object.
        MobirooIAPManager.onSdkAvailableEvent += BillingSupportedEvent;
        MobirooIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;
		MobirooIAPManager.itemDataRequestFinishedEvent += itemDataRequestFinishedEvent;
		MobirooIAPManager.purchaseSuccessfulEvent += PurchaseSucceededEvent;
        MobirooIAPManager.purchaseFailedEvent += purchaseFailed;
        MobirooIAPManager.purchaseUpdatesRequestFailedEvent += purchaseUpdatesRequestFailedEvent;
		MobirooIAPManager.purchaseUpdatesRequestSuccessfulEvent += purchaseUpdatesRequestSuccessfulEvent;
        MobirooIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;
	}
	
	protected override void Close ()
	{
		MobirooIAPManager.onSdkAvailableEvent -= BillingSupportedEvent;
        MobirooIAPManager.itemDataRequestFailedEvent -= itemDataRequestFailedEvent;
		MobirooIAPManager.itemDataRequestFinishedEvent -= itemDataRequestFinishedEvent;
		MobirooIAPManager.purchaseSuccessfulEvent -= PurchaseSucceededEvent;
        MobirooIAPManager.purchaseFailedEvent -= purchaseFailed;
        MobirooIAPManager.purchaseUpdatesRequestFailedEvent -= purchaseUpdatesRequestFailedEvent;
		MobirooIAPManager.purchaseUpdatesRequestSuccessfulEvent -= purchaseUpdatesRequestSuccessfulEvent;
        MobirooIAPManager.onGetUserIdResponseEvent -= onGetUserIdResponseEvent;
	}
	
	protected override void PlatformSpecificSetup ()
	{
        IABSupported = true;               
	}
    
    private string userId = null;
    
    /// <summary>
    /// Also asks the SDK for the user id. The answer arrives in onGetUserIdResponseEvent and is
    /// later put into receipts.
    /// </summary>
    public void BillingSupportedEvent(bool isTestMode)
    {
        IABSupported = true;
        MobirooIAP.initiateGetUserIdRequest();
    }
    
    public string UserId
    {
        get { return userId; }
    }
    
    public void onGetUserIdResponseEvent(string id)
    {
        userId = id;
    }

    /// <summary>
    /// Set by the purchase-update callbacks. A restore succeeds only if the last update request
    /// succeeded.
    /// </summary>
    bool restoreSucceeded = false;
    /// <summary>
    /// Leaves the stage at the AS_RESTORING value set by the base class unless an update request
    /// has already succeeded.
    /// </summary>
    protected override void PlatformSpecificRestoreTransactions ()
	{
        if(restoreSucceeded)
        {
            m_authenticationStage = AuthenticationStage_e.AS_SUCCESS;
        }
	}
    /// <summary>
    /// Counts each receipt against the entry with the same sku. A receipt matching an entry that
    /// was not validated throws. revokedSkus is not read.
    /// </summary>
    private void purchaseUpdatesRequestSuccessfulEvent(List<string> revokedSkus, List<MobirooReceipt> receipts)
    {
        Log("Found " + receipts.Count + " existing transations");
		foreach(MobirooReceipt purchase in receipts)
		{
			foreach(KeyValuePair<int, InAppPurchaseData_c> thing in m_data)
			{
				if(thing.Value.m_inAppPurchaseExternalId == purchase.sku)
				{
					if(!thing.Value.m_validated)
					{
						throw new System.Exception("Have bought a product that no longer exists? " + thing.Value.m_inAppPurchaseExternalId);
					}
					
					thing.Value.m_numPurchased++;
					
					break;
				}
			}
        }
		restoreSucceeded = true;
    }
    
	/// <summary>
	/// AS_FAIL_RESTORATION makes the setup coroutine call the fail delegate and makes
	/// InternalPurchaseThing take its recovery path.
	/// </summary>
	private void purchaseUpdatesRequestFailedEvent()
	{
        restoreSucceeded = false;
		m_authenticationStage = AuthenticationStage_e.AS_FAIL_RESTORATION;
	}
	
	/// <summary>
	/// The key must exactly match an IAP_ID_e name, or Enum.Parse throws. For example,
	/// IAP_BUCKS_TEIR3 gives 3.
	/// </summary>
	protected override int KeyToStoreID(string key)
	{
		//Turn key into int via enum algorithm
		return (int)System.Enum.Parse(typeof(IAP_ID_e), key);
	}
	
	/// <summary>
	/// Sends no request unless billing was flagged as supported, and the base class moves to
	/// AS_PENDING either way.
	/// </summary>
	protected override void PlatformSpecificRequestProductData (string[] productIdentifiers)
	{
		DebugOut.Log("Mobiroo retreiving product data");
		
		if(IABSupported)
		{
			MobirooIAP.initiateItemDataRequest(productIdentifiers);
		}
	}
	
    /// <summary>
    /// Setup finishes only if the store returned exactly as many items as the config holds and each
    /// item matched an entry by sku. If either check throws, the stage stays at AS_PENDING and the
    /// setup delegate is not called.
    /// </summary>
    private void itemDataRequestFinishedEvent(List<string> unavailableSkus, List<MobirooItem> availableItems)
    {
        Log("productListReceivedEvent productList.Count: " + availableItems.Count);
     
		if(availableItems.Count != m_data.Count)
		{
			throw new System.Exception("The number of products returned from the store(" + availableItems.Count + ")does not match the number we read from our setup file(" + m_data.Count + ")");
		}
		
		int numValidated = 0;
        foreach (MobirooItem product in availableItems)
        {
			foreach(KeyValuePair<int, InAppPurchaseData_c> thing in m_data)
			{
				if(thing.Value.m_inAppPurchaseExternalId == product.sku)
				{
					Log(string.Format("{0} progress authenticated.", thing.Value.m_inAppPurchaseExternalId));
					thing.Value.m_validated = true;
					// Entries are created by MakeNewInAppPurchaseData, so the cast succeeds for
					// items read from the file.
					MobirooInAppPurchaseData_c downCast = thing.Value as MobirooInAppPurchaseData_c;
					if(downCast != null)
					{
						downCast.mobirooProduct = product;
					}
					++numValidated;
					
					break;
				}
			}
		}
		
		string[] productIdentifiers = new string[m_data.Count];
		int i = 0;
		foreach(KeyValuePair<int, InAppPurchaseData_c> thing in m_data)
		{
			productIdentifiers[i++] = thing.Value.m_inAppPurchaseExternalId;
		}
		
		if(numValidated != m_data.Count)
		{
			throw new System.Exception("The number of products validated(" + numValidated + ")does not match the number we read from our setup file(" + m_data.Count + ")");
		}
		
		// AS_SUCCESS ends the base coroutine's loop. The completion delegate is cleared so that it
		// runs only once.
		m_authenticationStage = AuthenticationStage_e.AS_SUCCESS;

        if (m_firstTimeSetupCompleteDelegate != null)
        {
            m_firstTimeSetupCompleteDelegate();
            m_firstTimeSetupCompleteDelegate = null;
        }
        else
        {
        }
    }
    
    private void itemDataRequestFailedEvent()
    {
    	DebugOut.Log("Mobiroo failed to retrieve items");
    	productListRequestFailed("Failed from Mobiroo!");
    }

	/// <summary>
	/// Stores the result delegate for the later SDK callback, then takes one of three paths
	/// depending on the stage. An id missing from m_data throws KeyNotFoundException in the first
	/// and third paths.
	/// </summary>
	protected override void InternalPurchaseThing(int thingToPurchase, int numberToPurchase, InAppPurchaseResultDelegate purchaseResultDelegate)
	{
		m_purchaseResultDelegate = purchaseResultDelegate;
		// After a failed history request, the requested item is kept as m_pendingInAppPurchase and
		// the stage becomes AS_RESTORING, so a later success for that sku is reported as already
		// purchased.
		if(m_authenticationStage == AuthenticationStage_e.AS_FAIL_RESTORATION)
		{
			Log("Tried to buy something wehn we don't have purchase history, attempting to grab it now");
			m_pendingInAppPurchase = new InAppPurchaseData_c();
			m_pendingInAppPurchase.m_inAppPurchaseInternalId = thingToPurchase;
			m_pendingInAppPurchase.m_inAppPurchaseExternalId = m_data[thingToPurchase].m_inAppPurchaseExternalId;
			m_pendingInAppPurchase.m_numPurchased = numberToPurchase;
			
			ReadInAppPurchasesFromStore();
            m_authenticationStage = AuthenticationStage_e.AS_RESTORING;
		} else if(m_authenticationStage != AuthenticationStage_e.AS_SUCCESS || !IABSupported)
		{
			if(m_purchaseResultDelegate != null)
			{
				m_purchaseResultDelegate(InAppPurchaseResult_e.IAR_NO_CONNECT_TO_SERVERS);
			}
		} else
		{
			Log("Trying to purchase product: " + m_data[thingToPurchase].m_inAppPurchaseExternalId);
			// Only one unit is requested from the SDK, whatever numberToPurchase is. A larger
			// number is only logged.
			if(numberToPurchase > 1)
			{
				DebugOut.LogError("Can only purchase one thing at a time on android!!!!");
			}
			
			MobirooIAP.initiatePurchaseRequest(m_data[thingToPurchase].m_inAppPurchaseExternalId);
		}
	}
	
    /// <summary>
    /// The receipt holds the purchase token and the user id, which is null until the user-id
    /// response has arrived.
    /// </summary>
    private Dictionary<string, object> CreatedeltaDNARecipet(MobirooReceipt purchase)
    {
        Dictionary<string, object> receiptFields = new Dictionary<string, object>();
        receiptFields.Add("mobirooPurchaseToken", purchase.token);
        receiptFields.Add("mobirooUserID", userId);
        
        return receiptFields;
    }
    
    public override string ServerName()
    {
        return "MOBIROO";
    }

    /// <summary>
    /// Increments the matching entry's count and replaces purchaseReciept with this purchase before
    /// reporting. Outside AS_SUCCESS, a callback happens only while AS_RESTORING for a sku that
    /// matches the pending item, and that pending item is then cleared. All other cases report
    /// nothing.
    /// </summary>
    private void PurchaseSucceededEvent(MobirooReceipt purchase)
    {
        Log("purchased product: " + purchase.sku);
		
		foreach(KeyValuePair<int, InAppPurchaseData_c> thing in m_data)
		{
			if(thing.Value.m_inAppPurchaseExternalId == purchase.sku)
			{
				thing.Value.m_numPurchased++;
				break;
			}
		}
        
        purchaseReciept = CreatedeltaDNARecipet(purchase);
        
        if(m_purchaseResultDelegate != null)
        {
        	if(m_authenticationStage == AuthenticationStage_e.AS_SUCCESS)
			{
				m_purchaseResultDelegate(InAppPurchaseResult_e.IAR_SUCCESS);
			} else if (m_authenticationStage == AuthenticationStage_e.AS_RESTORING
						&& m_pendingInAppPurchase != null
						&& m_pendingInAppPurchase.m_inAppPurchaseExternalId == purchase.sku)
			{
				Log("purchaseSuccessful while AS_RESTORING so telling the game it's already purchased");
				m_purchaseResultDelegate(InAppPurchaseResult_e.IAR_ALREADY_PURCHASED);
				m_pendingInAppPurchase = null;
			}
        }
    }
	
    private void productPurchaseAwaitingConfirmationEvent(string purchaseData, string signature)
    {
        Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
    }

    /// <summary>
    /// Returns the store's price string unchanged for validated Mobiroo entries. Otherwise it logs
    /// a warning and returns an empty string.
    /// </summary>
    protected override string InternalGetPriceAsString(int thingToPurchase)
    {
        string returnVal = string.Empty;
		if(m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			MobirooInAppPurchaseData_c downCast = m_data[thingToPurchase] as MobirooInAppPurchaseData_c;
			if(downCast != null)
			{
				returnVal = downCast.mobirooProduct.price;
			} else 
			{
			DebugOut.LogWarning(string.Format("Not an Mobiroo product",thingToPurchase));
			}
		} else if (m_data.ContainsKey(thingToPurchase))
		{
			DebugOut.LogWarning(string.Format("Couldn't get privce for item #{0}, not validated",thingToPurchase));
		} else
		{
			DebugOut.LogWarning(string.Format("Couldn't get price for item #{0}, not in m_data",thingToPurchase));

		}
		
		return returnVal;
    }
	
    /// <summary>
    /// Parses the store price with currency style and the invariant culture, so "1.99" gives 1.99.
    /// A failed parse leaves 0, because TryParse sets its out value to 0.
    /// </summary>
    protected override float InternalGetPrice(int thingToPurchase)
    {
        float returnVal = 0.0f;
		if(m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			MobirooInAppPurchaseData_c downCast = m_data[thingToPurchase] as MobirooInAppPurchaseData_c;
			if(downCast != null)
			{
				if(float.TryParse(downCast.mobirooProduct.price, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture, out returnVal))
				{
					return returnVal;	
				}
				
				DebugOut.LogWarning("Unable to parse " + downCast.mobirooProduct.price);
			}
		} else if (m_data.ContainsKey(thingToPurchase))
		{
			DebugOut.LogWarning(string.Format("Couldn't get privce for item #{0}, not validated",thingToPurchase));
		} else
		{
			DebugOut.LogWarning(string.Format("Couldn't get price for item #{0}, not in m_data",thingToPurchase));

		}
		
		return returnVal;
    }
	
	/// <summary>
	/// Returns the store title only for a validated Mobiroo entry. Otherwise the result is an empty
	/// string.
	/// </summary>
	protected override string InternalGetTitle(int thingToPurchase)
	{
		string returnVal = string.Empty;
		if(m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			MobirooInAppPurchaseData_c downCast = m_data[thingToPurchase] as MobirooInAppPurchaseData_c;
			if(downCast != null)
			{
				returnVal = downCast.mobirooProduct.title;
			}
		} else if (m_data.ContainsKey(thingToPurchase))
		{
			DebugOut.LogWarning(string.Format("Couldn't get title for item #{0}, not validated",thingToPurchase));
		} else
		{
			DebugOut.LogWarning(string.Format("Couldn't get title for item #{0}, not in m_data",thingToPurchase));

		}
		
		return returnVal;
	}
	
	/// <summary>
	/// Buck counts come from server data, not from the store, but are returned only after the store
	/// has validated the item. Otherwise the result is 0.
	/// </summary>
	protected override int InternalGetNumBucks(int thingToPurchase)
	{
		int returnVal = 0;
		if(m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			returnVal = m_data[thingToPurchase].m_numBucks;
		} else
		{
			DebugOut.LogWarning(string.Format("Couldn't get num Bucks for item #{0}",thingToPurchase));
		}
		
		return returnVal;
	}
	
	/// <summary>
	/// Lists the internal ids marked active by the last ReadIAPDataFromString call, in m_data
	/// enumeration order.
	/// </summary>
	public List<int> GetActivePurchases()
	{
		List<int> returnVal = new List<int>();
		
		foreach(KeyValuePair<int, InAppPurchaseData_c> thing in m_data)
		{
			if(thing.Value.m_active)
			{
				returnVal.Add(thing.Value.m_inAppPurchaseInternalId);
			}
		}
		
		return returnVal;
	}
	
	/// <summary>
	/// Always empty, so buck packs built from this class get no currency code.
	/// </summary>
	protected override string InternalGetCurrencyCode(int thingToCheck)
	{
		return string.Empty;
	}
	
	/// <summary>
	/// Config keys map to these values, from IAP_BUCKS_TEIR1 as 1 up to IAP_BUCKS_TEIR10 as 10.
	/// </summary>
	private enum IAP_ID_e
	{
		IAP_MIN = 0,
		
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
		
		IAP_MAX
	}
	
}
