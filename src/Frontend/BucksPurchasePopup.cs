/*
 * Bucks store popup. When it becomes active, it fetches purchase data from the IAP validator and
 * uses it to fill a fixed array of BucksPack slots. If the validator is already authenticated, the
 * data is parsed at once; otherwise a coroutine polls until it is, showing the communicating popup
 * meanwhile. Empty data dismisses the popup and shows a connectivity problem. GetIAPData assigns
 * packs in server order, deactivates unused slots, then gives each active slot its front end,
 * profile, communicating popup and discount against the first slot before syncing it. Going
 * inactive unloads every slot's image.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BucksPurchasePopup : BasicPopup
{
    public delegate void    OnBucksPurchasedDelegate();

    /// <summary>
    /// Cached on activation and reused by the coroutine and by GetIAPData.
    /// </summary>
    private IInAppPurchaseValidator validatorInstance = null;

    public BucksPack[]              packs;
    public UserProfile              userProfile;
    public OnBucksPurchasedDelegate purchasedDelegate;
    public UILabel 			        crewChieflabel;
    public StoreCommunicationPopup  communicatingPopup;
    
    protected override void OnBecameActive()
    {
        DebugOut.Log("BucksPurchasePopup.OnBecameActive");
        
        // Shown before any data is requested; each pack hides it again when it syncs.
        if(communicatingPopup)
        {
            communicatingPopup.enabled = true;
            communicatingPopup.MakeActive( true );
        }

        validatorInstance = InAppPurchaseValidator.S_Instance();
        
        if (validatorInstance != null)
        {
            DebugOut.Log("Validator instance not null!");
            
            string data = validatorInstance.GetPurchaseData();
            
            // Empty data is treated as no contact with the server. The method returns right after
            // dismissing, so the prompt label below is not set.
            if(string.IsNullOrEmpty(data))
            {
                DebugOut.Log("Cant contact server");
                //If we dont have data stored we couldnt connect!
                DismissAndShowConnectivityNotification();
                return;
            }
            
            if(validatorInstance.IsFullyAuthenticated())
            {
                DebugOut.Log("IsFullyAuthenticated already");
                GetIAPData(data);
            }
            else
            {
                DebugOut.Log("Wiating for authentiaction");
                // Polls in a coroutine rather than blocking, so the UI keeps running while
                // authentication completes.
                StartCoroutine(WaitForIAPAuthentiaction());
            }
        }
        else
        {
            DebugOut.LogError("Unable to access IAP validator instance!");
        }

        if ( crewChieflabel != null )
        {
            crewChieflabel.text = StringDB.Get( "BUCKS_PROMPT" );
        }
    }
    
    //This waits until the client has succesfully authenticated a purchase and then retrieves the data
    private IEnumerator WaitForIAPAuthentiaction()
    {
        communicatingPopup.enabled = true;
        communicatingPopup.MakeActive( true );
        
        if(validatorInstance != null)
        {
            // Checks every 0.1 seconds until the validator reports full authentication.
            while(!validatorInstance.IsFullyAuthenticated())
            {
                yield return new WaitForSeconds(0.1f);
            }
            string purchaseData = validatorInstance.GetPurchaseData();
            
            if(string.IsNullOrEmpty(purchaseData))
            {
                DismissAndShowConnectivityNotification();
            }
            else
            {
                DebugOut.Log("got data");
                GetIAPData(purchaseData);
            }
        }

        // Hides the popup once the data has been handled or the popup has been dismissed.
        communicatingPopup.enabled = false;
        communicatingPopup.MakeActive( false );
        
    }
    
    private void DismissAndShowConnectivityNotification()
    {
        DebugOut.Log("Can't contact server whilst waiting");        
        frontEnd.DismissPopup();
        frontEnd.statusBarUI.DisplayConnectivityProblem();
    
    }
    
    //Just a common function for getting the IAP data from the validator and doing stuff with it
    private void GetIAPData(string s)
    {
        // Leaves the slots untouched when the validator cannot parse the string.
        if (!validatorInstance.ReadIAPDataFromString(s))
        {
            return;
        }
        IList < PurchasableBucksPack > packsAvailable  = validatorInstance.PurchasableBucksPacks;
        DebugOut.Log("Has " + packsAvailable.Count + " active packs!");
        int packIndex = 0;
        for(packIndex = 0; packIndex < packsAvailable.Count; packIndex++)
        {
            // Server packs beyond the array are logged and skipped but still counted, so packIndex
            // ends at the server count.
            if (packIndex < packs.Length)
            {
                // The image is chosen by slot position, not by the pack's store id.
                packs[packIndex].imageAsset = ImageAssetForPack(packIndex);
                packs[packIndex].SetupFromPurchasableBucksPack(packsAvailable[packIndex], purchasedDelegate, communicatingPopup);
            }
            else
            {
                DebugOut.LogWarning(string.Format("Too many packs ({0}) returned from server, can't display them all.", packsAvailable.Count));
            }
        }

        // Continues from where the first loop stopped and hides the slots with no server pack: 4
        // server packs in 6 slots hide slots 4 and 5.
        for(; packIndex < packs.Length; packIndex++)
        {
            packs[packIndex].Deactivate();
        }
        BucksPack basePack = null;
        
        if ( packs.Length > 0 )
        {
            // Discounts are measured against slot 0, which holds the first server pack.
            basePack = packs[0];
        }
        
        if (packs.Length > 0)
        {
            foreach(var pack in packs)
            {
                // Deactivated slots are skipped, so they get no references and are not synced.
                if(pack.gameObject.activeSelf)
                {
                    pack.frontEnd = frontEnd;
                    pack.userProfile = userProfile;
                    pack.communicatingPopup = communicatingPopup;
                    pack.discountFromBase = BucksPack.CalculateDiscount( basePack, pack );
                    pack.SyncChildren();
                }
            }
        }
        else
        {
            DebugOut.Log("Has no packs!");
        }
    }
    
    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();
        
        foreach ( BucksPack entry in packs )
        {
            entry.Unload();
        }
    }
    
    public override void OnBackButton()
    {
        base.OnBackButton();
        
        if(communicatingPopup)
        {
            communicatingPopup.enabled = false;
            communicatingPopup.MakeActive( false );
        }
    }

    /// <summary>
    /// Maps a slot index to its image; any index outside 1 to 5 falls back to the first image.
    /// </summary>
    private string ImageAssetForPack( int packIndex )
    {
        switch ( packIndex )
        {
        case 0:
        default:
            return "BucksPurchase/EBUCKS_1";
        case 1:
            return "BucksPurchase/EBUCKS_2";
        case 2:
            return "BucksPurchase/EBUCKS_3";
        case 3:
            return "BucksPurchase/EBUCKS_4";
        case 4:
            return "BucksPurchase/EBUCKS_5";
        case 5:
            return "BucksPurchase/EBUCKS_6";
        }
    }
}
