/*
 * Loads a platform's purchasable products from a text config, confirms them against the store, and
 * then exposes them as buck packs that the game can buy. Setup starts a coroutine that walks
 * m_authenticationStage from reading the file to requesting store data. It then idles while the
 * subclass's store callbacks set success or failure, and on AS_FAIL it goes back to the store
 * request. m_data, keyed by internal id, is the shared state: the file fills it, store callbacks
 * mark entries validated, and server purchase data marks entries active and sets their buck
 * counts. Subclasses supply the store calls and the per-product getters.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public abstract class MobileInAppPurchaseValidator : MonoBehaviour, IInAppPurchaseValidator
{
	/// <summary>
	/// The read steps advance stages with ++, so AS_READING_FROM_FILE, AS_VALIDATE_FROM_STORE and
	/// AS_PENDING must stay adjacent and in this order.
	/// </summary>
	protected enum AuthenticationStage_e
	{
		AS_MIN = 0,
				
		AS_READING_FROM_FILE,
		AS_VALIDATE_FROM_STORE,	
	
		AS_PENDING,
		AS_RESTORING,
		
		AS_SUCCESS,
		AS_FAIL,
		AS_FAIL_RESTORATION,
		
		AS_MAX
	}
	
	/// <summary>
	/// One configured product. m_validated is set by the store callbacks, while m_active and
	/// m_numBucks come from server purchase data, not from the store.
	/// </summary>
	protected class InAppPurchaseData_c
	{
		public int m_inAppPurchaseInternalId;
		public string m_inAppPurchaseExternalId;
		
		public bool m_validated;
		public int m_numPurchased;
		public GoogleSkuInfo m_googleProduct;
		public float m_price;
		public int m_numBucks;
		public bool m_active;
		
		public InAppPurchaseData_c()
		{
			m_validated = false;
			m_numPurchased = -1;
			m_active = false;
		}
	}
	
	public abstract string ServerName();
	
	protected abstract TextAsset InAppPurchaseConfig
	{
		get;
	}
	
	protected Dictionary<int, InAppPurchaseData_c> m_data = new Dictionary<int, InAppPurchaseData_c>();
	
	/// <summary>
	/// Seconds the setup coroutine waits after every pass, including between retries after AS_FAIL.
	/// </summary>
	protected const float m_authenticationRetryDelay = 5.0f;
	
	protected AuthenticationStage_e m_authenticationStage = AuthenticationStage_e.AS_READING_FROM_FILE;
	
	protected bool m_bIAPDebuggingEnabled = true;
	
	protected InAppPurchaseResultDelegate m_purchaseResultDelegate;
	protected Dictionary<string, object> purchaseReciept;
	
	public Dictionary<string, object> GetPurchaseReciept()
	{
		return purchaseReciept;
	}
	
	protected InAppPurchaseFirstTimeSetupCompleteDelegate m_firstTimeSetupCompleteDelegate = null;
	protected InAppPurchaseFirstTimeSetupCompleteDelegate m_restoreTransactionCompleteDelegate = null;
	protected InAppPurchaseFirstTimeSetupFailDelegate m_firstTimeSetupFailDelegate = null;
	
	protected InAppPurchaseData_c m_pendingInAppPurchase;
	
	/// <summary>
	/// Only a non-null completion delegate replaces the stored one, while the fail delegate is
	/// always replaced, even with null. The platform setup runs before the coroutine starts, so it
	/// is done before the first pass reads the file.
	/// </summary>
	public void Setup(InAppPurchaseFirstTimeSetupCompleteDelegate firstTimeSetupCompleteDelegate, InAppPurchaseFirstTimeSetupFailDelegate firstTimeSetupFailDelegate)
	{
		if(firstTimeSetupCompleteDelegate != null)
		{
			m_firstTimeSetupCompleteDelegate = firstTimeSetupCompleteDelegate;
		}
		
		m_firstTimeSetupFailDelegate = firstTimeSetupFailDelegate;
		
		PlatformSpecificSetup();
		
		StartCoroutine(Setup());
	}

    public string GetPurchaseData()
    {
        return ServerListener.Instance().GetPurchaseData();
    }
	
	/// <summary>
	/// True only after the subclass set AS_SUCCESS, either from store validation or from a restore.
	/// </summary>
	public bool IsFullyAuthenticated()
	{
		DebugOut.Log("MobileInAppPurchasalidator at stage: " + m_authenticationStage);
		return m_authenticationStage == AuthenticationStage_e.AS_SUCCESS;
	}
	
	/// <summary>
	/// The stage is set to AS_RESTORING before the platform call, so a subclass can overwrite it
	/// with AS_SUCCESS at once. While it stays AS_RESTORING, the setup coroutine idles.
	/// </summary>
	public void RestoreTransactions(InAppPurchaseFirstTimeSetupCompleteDelegate firstTimeSetupCompleteDelegate, InAppPurchaseFirstTimeSetupFailDelegate firstTimeSetupFail)
	{
		m_restoreTransactionCompleteDelegate = firstTimeSetupCompleteDelegate;
		m_firstTimeSetupFailDelegate = firstTimeSetupFail;
		m_authenticationStage = AuthenticationStage_e.AS_RESTORING;
		PlatformSpecificRestoreTransactions();
	}
	
	public void PurchaseThing(int thingToPurchase, int numberToPurchase, InAppPurchaseResultDelegate purchaseResultDelegate)
	{
		InternalPurchaseThing(thingToPurchase, numberToPurchase, purchaseResultDelegate);
	}
	
	
	/// <summary>
	/// Runs one step per pass until the stage is AS_SUCCESS. Trace: pass 1 reads the file and moves
	/// to AS_VALIDATE_FROM_STORE, and pass 2 requests store data and moves to AS_PENDING. Later
	/// passes idle until a callback sets AS_SUCCESS or AS_FAIL.
	/// </summary>
	IEnumerator Setup()
	{
		while(m_authenticationStage != AuthenticationStage_e.AS_SUCCESS)
		{
			switch(m_authenticationStage)
			{
			case AuthenticationStage_e.AS_READING_FROM_FILE:
				ReadInAppPurchasesFromLocalFile();
				break;
			
			case AuthenticationStage_e.AS_VALIDATE_FROM_STORE:
				ReadInAppPurchasesFromStore();
				break;
			
			case AuthenticationStage_e.AS_PENDING:
			case AuthenticationStage_e.AS_RESTORING:
				break;
			
			case AuthenticationStage_e.AS_FAIL:
				//retry
				m_authenticationStage = AuthenticationStage_e.AS_VALIDATE_FROM_STORE;
				break;
			
			// The fail delegate fires at most once and is then cleared. The loop keeps polling
			// because this stage is not AS_SUCCESS.
			case AuthenticationStage_e.AS_FAIL_RESTORATION:
				if(m_firstTimeSetupFailDelegate != null)
				{
					m_firstTimeSetupFailDelegate();
					m_firstTimeSetupFailDelegate = null;
				}
				
				break;
			}
			
			yield return new WaitForSeconds(m_authenticationRetryDelay);
		}
	}
	
	/// <summary>
	/// Subclasses override this so that entries parsed from the file carry their store-specific
	/// fields.
	/// </summary>
	protected virtual InAppPurchaseData_c MakeNewInAppPurchaseData()
	{
		return new InAppPurchaseData_c();
	}
	
	/// <summary>
	/// Acts only at AS_READING_FROM_FILE. If the config asset is null, the stage is unchanged and
	/// the next pass tries again.
	/// </summary>
	private void ReadInAppPurchasesFromLocalFile()
	{
		DebugOut.Log("Authentication stage: "+m_authenticationStage);
		
		TextAsset textAsset = InAppPurchaseConfig;
		
		if ( textAsset != null && m_authenticationStage == AuthenticationStage_e.AS_READING_FROM_FILE)
		{
			string[] lines = textAsset.text.Split('\n');
			char[] quotes = { '"' };
			
			foreach (string line in lines)
			{
				// Lines without '=' are skipped. Example: IAP_X = "abc";more gives key IAP_X and
				// external id abc, which is the text before the first ';' with spaces and double
				// quotes trimmed.
				int eqPos = line.IndexOf('=');
				if (eqPos >= 0)
				{
					string key = line.Substring(0, eqPos).Trim();
					string value = line.Substring(eqPos + 1);
					
					string[] values = value.Split(';');
					InAppPurchaseData_c iapData = MakeNewInAppPurchaseData();
					
					iapData.m_inAppPurchaseExternalId = values[0].Trim().Trim(quotes);
					iapData.m_inAppPurchaseInternalId = KeyToStoreID(key);
					// Dictionary.Add throws if two keys map to the same internal id.
					m_data.Add(iapData.m_inAppPurchaseInternalId, iapData);
					DebugOut.Log("Adding " + iapData.m_inAppPurchaseInternalId);
				}
			}

			Log(string.Format("{0} purchases loaded from {1}", m_data.Count, textAsset.name));
			// Throwing here leaves the stage at AS_READING_FROM_FILE, and because it happens
			// inside the coroutine, the coroutine ends.
			if(m_data.Count == 0)
			{
				throw new System.Exception("Read in 0 in app purchases from file");
			}
		
			m_authenticationStage++;
		}
	}
	
	/// <summary>
	/// Sends every external id in m_data to the store in one request, then moves to AS_PENDING to
	/// wait for the subclass callback. At any other stage it does nothing.
	/// </summary>
	protected void ReadInAppPurchasesFromStore()
	{
		if(m_authenticationStage == AuthenticationStage_e.AS_VALIDATE_FROM_STORE)
		{
		 	Log("InAppPurchaseValidatorBase ReadInAppPurchasesFromStore");
			string[] productIdentifiers = new string[m_data.Count];
			int i = 0;
			foreach(KeyValuePair<int, InAppPurchaseData_c> thing in m_data)
			{
				productIdentifiers[i++] = thing.Value.m_inAppPurchaseExternalId;
			}
			
			PlatformSpecificRequestProductData(productIdentifiers);
			m_authenticationStage++;
		}	
	}
	
	protected abstract void Awake();
	protected abstract void PlatformSpecificSetup();
	protected abstract void PlatformSpecificRestoreTransactions();
	protected abstract void InternalPurchaseThing(int thingToPurchase, int numberToPurchase, InAppPurchaseResultDelegate purchaseResultDelegate);
	
	/// <summary>
	/// Valid only while waiting for the store. AS_FAIL makes the coroutine repeat the request on
	/// its next pass. At any other stage it throws.
	/// </summary>
	protected void productListRequestFailed(string error)
    {
        Log("productListRequestFailed: " + error);
     
        if (m_authenticationStage == AuthenticationStage_e.AS_PENDING)
		{
			m_authenticationStage = AuthenticationStage_e.AS_FAIL;
		} else
		{
			throw new System.Exception("InAppPurchaseValidatorBase was in the wrong state when productListRequestFailed was called. Was in state" + m_authenticationStage.ToString());
		}
    }
	
	protected void purchaseFailed(string error)
	{
		if(m_purchaseResultDelegate != null)
		{
			m_purchaseResultDelegate(InAppPurchaseResult_e.IAR_USER_CANCELLED);
		}
	}

	protected void purchaseCancelled(string error)
    {
        Log("purchase cancelled with error: " + error);
		
		if(m_purchaseResultDelegate != null)
		{
			m_purchaseResultDelegate(InAppPurchaseResult_e.IAR_NO_CONNECT_TO_SERVERS);			
		}
    }
	
	protected abstract void Close();
	
	/// <summary>
	/// Returns text only for a known, validated item. Otherwise it logs which check failed and
	/// returns an empty string.
	/// </summary>
	protected string InternalGetNumBucksAsString(int thingToPurchase)
	{
		string returnVal = string.Empty;
		if(m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			returnVal = m_data[thingToPurchase].m_numBucks.ToString();
		} else if (m_data.ContainsKey(thingToPurchase))
		{
			DebugOut.LogWarning(string.Format("Couldn't get num bucks for item #{0}, not validated",thingToPurchase));
		} else
		{
			DebugOut.LogWarning(string.Format("Couldn't get num bucks for item #{0}, not in m_data",thingToPurchase));

		}
		
		return returnVal;
	}
	
	/// <summary>
	/// A result of -1 means unknown or not validated, which is also the constructor's default.
	/// </summary>
	protected int InternalGetNumberPurchased(int thingToPurchase)
	{
		if(m_data.ContainsKey(thingToPurchase) && m_data[thingToPurchase].m_validated)
		{
			return m_data[thingToPurchase].m_numPurchased;
		} 
		
		return -1;
		
	}
	
	protected void Log(string s)
	{
		if(m_bIAPDebuggingEnabled)
		{
			DebugOut.Log("In-app purchasing Debugging: " + s);
		}
	}
	
	protected abstract int KeyToStoreID(string key);
	protected abstract void PlatformSpecificRequestProductData(string[] productIdentifiers);
	
	/// <summary>
	/// Applies server data made of id,quantity entries joined by '/'. Example: "1,100/3,250" makes
	/// items 1 and 3 active with 100 and 250 bucks, and every other item inactive. An empty string
	/// returns false and changes nothing.
	/// </summary>
	public virtual bool ReadIAPDataFromString(string data)
	{
		if(data == string.Empty)
		{
			return false;
		}
		
		string[] values = data.Split('/');
		// Every entry is deactivated first, so only ids listed in this data end up active. Ids not
		// found in m_data are ignored.
		foreach(KeyValuePair<int, InAppPurchaseData_c> thing in m_data)
		{
			thing.Value.m_active = false;
		}
		
		DebugOut.Log("Has " + values.Length + " values!");
		foreach(string value in values)
		{
			Debug.Log("IAP value: " + value);
		
			string[] inValues = value.Split(',');
			int vanillaId = -1;
			if(int.TryParse(inValues[0], out vanillaId))
			{
				foreach(KeyValuePair<int, InAppPurchaseData_c> thing in m_data)
				{
					if(thing.Value.m_inAppPurchaseInternalId == vanillaId)
					{
						int quantity = -1;
						// Each entry needs a second comma-separated field. A parse failure returns
						// false after the flags were already cleared and earlier entries applied,
						// and bucksPacks is not rebuilt.
						if(int.TryParse(inValues[1], out quantity))
						{
							thing.Value.m_numBucks = quantity;
							thing.Value.m_active = true;
						} else
						{
							DebugOut.LogError("Failed to parse quantity: " + inValues[1]);
							return false;
						}
						
						break;
					}
				}
			} else
			{
				DebugOut.LogError("Failed to parse id: " + inValues[0]);
				return false;
			}
		}
		
		// Rebuilt from the active entries with the subclass getters, which return default values
		// for items the store has not validated yet.
		bucksPacks.Clear();
		foreach(InAppPurchaseData_c thing in m_data.Values)
		{
			Debug.Log("Buck pack value: " + thing.m_numBucks);
			
			if(thing.m_active)
			{
				PurchasableBucksPack p = new PurchasableBucksPack(thing.m_inAppPurchaseInternalId,
																 InternalGetTitle(thing.m_inAppPurchaseInternalId),
																 InternalGetPrice(thing.m_inAppPurchaseInternalId),
																 InternalGetPriceAsString(thing.m_inAppPurchaseInternalId),
																 InternalGetNumBucks(thing.m_inAppPurchaseInternalId),
																 InternalGetCurrencyCode(thing.m_inAppPurchaseInternalId));
				bucksPacks.Add(p);
			}
		}
		
		return true;
	}
	
	protected abstract string InternalGetPriceAsString(int thingToPurchase);
	protected abstract float InternalGetPrice(int thingToPurchase);
	
	public IList<PurchasableBucksPack> PurchasableBucksPacks
	{
    	get 
		{
			return bucksPacks;
		}
	}
	
	public int EnergyUnitCostInBucks
	{
		get
		{
			return energyUnitCostInBucks;
		}
	}
	
	/// <summary>
	/// With no ServerListener instance there is nothing to check, so the result is true.
	/// </summary>
	public bool CheckValidity()
	{
		if(ServerListener.Instance() != null)
		{
			return ReadIAPDataFromString(ServerListener.Instance().GetPurchaseData());
		}
		
		return true;
	}
	
	/// <summary>
	/// Only active entries count, so an id that the store validated but the server data did not
	/// list is rejected.
	/// </summary>
	public bool IsValidStoreID(int storeID)
	{
		foreach(InAppPurchaseData_c thing in m_data.Values)
		{
			if(thing.m_active && thing.m_inAppPurchaseInternalId == storeID)
			{
				return true;
			}
		}
		
		return false;
	}
	
	protected abstract string InternalGetCurrencyCode(int thingToPurchase);
	
	protected abstract string InternalGetTitle(int thingToPurchase);
	
	
	protected abstract int InternalGetNumBucks(int thingToPurchase);
	
	protected List<PurchasableBucksPack> bucksPacks = new List<PurchasableBucksPack>();
	
	private int energyUnitCostInBucks = 1;
	
	public void SetupIAP(InAppPurchaseFirstTimeSetupCompleteDelegate _setupComplete)
	{
		throw new NotImplementedException("Can't call SetupIAP on a worker InAppPurchaseValidator.");
	}
}
