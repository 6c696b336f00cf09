/*
 * The MonoBehaviour the game talks to, which forwards almost every call to an Android validator it
 * creates on a child object in Awake and publishes itself through a static accessor. Start runs
 * SetupIAP, whose first call starts platform setup; on success it records verification in the user
 * profile and calls the stored completion delegate, while later calls go straight to that success
 * path. PurchaseThing keeps the caller's delegate and routes the platform result through
 * InternalPurchaseResult. Success and already-purchased results are passed through at once;
 * failures show a confirm popup and deliver the cached result once it is acknowledged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InAppPurchaseValidator : MonoBehaviour, IInAppPurchaseValidator
{
	public ConfirmPopup m_confirmPopup;
	public FrontEnd m_frontEnd;
    public UserProfile userProfile;
	
	InAppPurchaseResultDelegate m_externalpurchaseResultDelegate;
	InAppPurchaseResult_e m_cachedResult;
	IInAppPurchaseValidator platformSpecificValidator;

    InAppPurchaseFirstTimeSetupCompleteDelegate m_setUpComplete;
    bool initalSetupComplete;
	
	/// <summary>
	/// Set by Awake, so it is null before any instance wakes and holds the most recently woken one
	/// afterwards.
	/// </summary>
	private static IInAppPurchaseValidator s_instance = null;
	public static IInAppPurchaseValidator S_Instance ()
    {
        return s_instance;
    }
	
	//I realize this is all quite nasty, but leave the casing the same as it was in the inspector as this was quite annoying to setup
	
	void Awake ()
	{		
		s_instance = this;
		
		GameObject childObj = new GameObject("InAppPurchaseValidator");
		childObj.transform.parent = gameObject.transform;
		// AddComponent runs the child validator's Awake on an active object, so its plugin event
		// handlers exist before Start begins setup.
		platformSpecificValidator = (IInAppPurchaseValidator)childObj.AddComponent(typeof(AndroidInAppPurchaseValidator)) as AndroidInAppPurchaseValidator;
	}

    void Start()
    {
        DebugOut.Log("Setting up IAP on validator awake!!");
        SetupIAP(new InAppPurchaseFirstTimeSetupCompleteDelegate(OnWakeSetupComplete));
    }
	
	/// <summary>
	/// The delegate is replaced on every call. The first call starts platform setup and sets
	/// initalSetupComplete at once, before any result arrives; both branches start the same setup
	/// and differ only in the log. Later calls skip the store and run the success path directly.
	/// </summary>
	public void SetupIAP(InAppPurchaseFirstTimeSetupCompleteDelegate _setupComplete)
    {
        m_setUpComplete = _setupComplete;
        if (!initalSetupComplete)
        {
            if (userProfile.verifiedStorePurchases)
            {
                DebugOut.Log("Already verified");
                platformSpecificValidator.Setup(new InAppPurchaseFirstTimeSetupCompleteDelegate(FirstTimeAppPurchaseValidation), new InAppPurchaseFirstTimeSetupFailDelegate(FirstTimeAppPurchaseFail));
                initalSetupComplete = true;
            }
            else
            {
                DebugOut.Log("not already verified");
                platformSpecificValidator.Setup(new InAppPurchaseFirstTimeSetupCompleteDelegate(FirstTimeAppPurchaseValidation), new InAppPurchaseFirstTimeSetupFailDelegate(FirstTimeAppPurchaseFail));
                initalSetupComplete = true;
            }
        }
        else
        {
            FirstTimeAppPurchaseValidation();
        }
    }

    /// <summary>
    /// Success path: marks the profile verified, saves it, then calls the delegate from the latest
    /// SetupIAP call.
    /// </summary>
    void FirstTimeAppPurchaseValidation()
    {
        DebugOut.Log("FirstTimeAppPurchaseValidation");
        initalSetupComplete = true;
        userProfile.verifiedStorePurchases = true;
        userProfile.Save();
        if (m_setUpComplete != null)
        {
            m_setUpComplete();
        }
    }
    /// <summary>
    /// Failure clears the flag without saving the profile and does not call the completion
    /// delegate.
    /// </summary>
    void FirstTimeAppPurchaseFail()
    {
        DebugOut.Log("FirstTimeAppPurchaseFail!");
        userProfile.verifiedStorePurchases = false;
    }
    void OnWakeSetupComplete()
    {
        DebugOut.Log("OnWakeSetupComplete!");
    }
	
	public void PurchaseThing(int thingToPurchase, int numberToPurchase, InAppPurchaseResultDelegate purchaseResultDelegate)
	{
        DebugOut.Log("PurchaseThing: " + thingToPurchase);
        // Stored before the validity check, so even the not-validated result reaches the caller
        // through InternalPurchaseResult.
        m_externalpurchaseResultDelegate = purchaseResultDelegate;
		
		if (!platformSpecificValidator.IsValidStoreID(thingToPurchase))
		{
			InternalPurchaseResult(InAppPurchaseResult_e.IAR_PRODUCT_NOT_VALIDATED);
			return;
		}

		platformSpecificValidator.PurchaseThing(thingToPurchase, numberToPurchase, new InAppPurchaseResultDelegate(InternalPurchaseResult));
	}
	
	public Dictionary<string, object> GetPurchaseReciept()
	{
		return platformSpecificValidator.GetPurchaseReciept();
	}
	
	public string ServerName()
	{
		return platformSpecificValidator.ServerName();
	}
		
	/// <summary>
	/// Caches the result for OnPopupAcknowledged. Success and already-purchased reach the caller
	/// immediately, the listed failures go through a popup, and any other result produces no
	/// callback.
	/// </summary>
	void InternalPurchaseResult(InAppPurchaseResult_e result)
	{
		m_cachedResult = result;
		switch (result)
		{
		case InAppPurchaseResult_e.IAR_SUCCESS:
			m_externalpurchaseResultDelegate(result);
			break;
		case InAppPurchaseResult_e.IAR_ALREADY_PURCHASED:
			m_externalpurchaseResultDelegate(result);
			break;
		case InAppPurchaseResult_e.IAR_NO_CONNECT_TO_SERVERS:
			BringUpFailurePopup("BUY_BUCKS_FAILURE_NO_NETWORK");
			break;
		case InAppPurchaseResult_e.IAR_PRODUCT_NOT_VALIDATED:
			BringUpFailurePopup("BUY_BUCKS_FAILURE_MISC");
			break;
		case InAppPurchaseResult_e.IAR_USER_CANCELLED:
			BringUpFailurePopup("BUY_BUCKS_FAILURE_CANCELLED");
			break;
		default:
			break;
			
		}
	}
	
	public bool ReadIAPDataFromString(string data)
	{
		DebugOut.Log("Reading from string!");
		return platformSpecificValidator.ReadIAPDataFromString(data);
	}
	
	/// <summary>
	/// The popup calls back by the method name "OnPopupAcknowledged", so renaming that method
	/// breaks the callback. Without both popup and front end, the result is delivered at once.
	/// </summary>
	void BringUpFailurePopup(string failureReason)
	{
		if ((m_confirmPopup) && (m_frontEnd))
		{
			m_confirmPopup.BringUpMessage(failureReason, this.gameObject, "OnPopupAcknowledged");
			m_frontEnd.PushPopup(m_confirmPopup.name);
		}
		else
		{
			OnPopupAcknowledged();
		}
	}
	
	/// <summary>
	/// Dismisses the popup when there is a front end, then hands the cached failure result to the
	/// caller.
	/// </summary>
	void OnPopupAcknowledged()
	{
		if (m_frontEnd)
		{
			m_frontEnd.DismissPopup();
		}
		m_externalpurchaseResultDelegate(m_cachedResult);
	}
	
	public bool IsFullyAuthenticated()
	{
		return platformSpecificValidator.IsFullyAuthenticated();
	}
	
	public string GetPurchaseData()
	{
		return platformSpecificValidator.GetPurchaseData();
	}
	
	public bool CheckValidity()
	{
		return platformSpecificValidator.CheckValidity();
	}
	
	public bool IsValidStoreID (int storeID)
	{
		return platformSpecificValidator.CheckValidity();
	}
	
	public IList<PurchasableBucksPack> PurchasableBucksPacks
    {
        get { return platformSpecificValidator.PurchasableBucksPacks; }
	}

	public int EnergyUnitCostInBucks
	{
		get { return platformSpecificValidator.EnergyUnitCostInBucks; }
	}
	
	public void Setup (InAppPurchaseFirstTimeSetupCompleteDelegate firstTimeSetupCompleteDelegate, InAppPurchaseFirstTimeSetupFailDelegate firstTimeSetupFailDelegate)
	{
		platformSpecificValidator.Setup ( firstTimeSetupCompleteDelegate, firstTimeSetupFailDelegate);
	}
}
