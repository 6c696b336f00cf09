/*
 * Shows one energy pack inside an EnergyPopup with a count label, bucks price and image. Setup
 * activates the slot, stores the price, the unit count and whether the pack can be bought, and
 * then syncs the display. Buying logs an analytics transaction and hands the pack to the parent
 * popup's OnPackPurchased.
 */
using UnityEngine;

public class EnergyPack : MonoBehaviour
{
    public IPlayState playState;
    public PurchaseButtonPair purchaseButton;
    public UILabel unitsLabel;
    public UITexture image;
    public int unitsInPack;
    public bool purchasable;
    public int priceInBucks;
    public string imageAsset;

    // set this dynamically to find the parent
    EnergyPopup parentPopup;

    private void Awake()
    {
        // The parent is found once here, before Start's first SyncChildren; an error is logged if
        // the pack isn't placed under an EnergyPopup.
        parentPopup = IterationTools.FindComponentInParents<EnergyPopup>(
            gameObject);
        if(this.parentPopup == null)
        {
            Debug.LogError("EnergyPack not owned by an EnergyPopup");
        }
    }

    private void Start()
    {
        SyncChildren();
    }

    public void Deactivate()
    {
        this.gameObject.SetActive(false);
    }

    public void Setup(bool _purchasable, int _priceInBucks, int _unitsInPack)
    {
        this.gameObject.SetActive(true);
        purchasable = _purchasable;
        priceInBucks = _priceInBucks;
        unitsInPack = _unitsInPack;
        // Syncs immediately because Start runs only once per object, so later Setup calls would
        // otherwise leave the display stale.
        SyncChildren();
    }

    /// <summary>
    /// Syncs all the children of this object.
    /// </summary>
    public void SyncChildren()
    {
        if (unitsLabel != null)
        {
            // Shows the count with an x prefix, e.g. 5 units as x5.
            unitsLabel.text = string.Format("x{0}", unitsInPack);
        }

        if (purchaseButton != null)
        {
            purchaseButton.bucksAmount = priceInBucks;
            // A pack that isn't purchasable still gets its price set, but its bucks button is
            // locked.
            purchaseButton.lockBucksButton = !purchasable;
            purchaseButton.SyncChildren();
        }

        // The image is loaded only while none is set; Unload clears it so the next sync reloads
        // it.
        if (image != null && image.mainTexture == null)
        {
            image.mainTexture = Resources.Load(imageAsset) as Texture2D;
        }
    }

    public void Unload()
    {
        // Unload image asset
        if (image != null)
        {
            Texture texture = image.mainTexture;
            image.mainTexture = null;
            Resources.UnloadAsset(texture);
        }
    }

    #region iPhone event handlers

    private void OnPurchaseWithBucks()
    {
        DebugOut.Log("On purchase click");
		
		var grindProductsSet = new deltaDNA.DDProductSet();
		// Energy is logged as PREMIUM on the received side, and the unit count doubles as the
		// product ID.
		grindProductsSet.AddItem("Energy", "PREMIUM", unitsInPack);
		
		var premiumProductsSet = new deltaDNA.DDProductSet();
		premiumProductsSet.AddVirtualCurrency("eBucks", "PREMIUM", priceInBucks);
		
		var analyticsData = new System.Collections.Generic.Dictionary<string, object>
		{
			{"transactionName", "EnergyRefill"},
			{"transactionID", "InGame"},
			{"transactorID", "Player"},
			{"productID", unitsInPack.ToString()},
			{"transactionType", "PURCHASE"},
			{"productsReceived", grindProductsSet.GetAsDict()},
			{"productsSpent", premiumProductsSet.GetAsDict()},
			
		};
		
		Analytics.S_Instance().TrackEvent(	Analytics.TrackingEventCategories_e.TEC_BUCKS, 
		                                  	"PURCHASE", 
		                                  	"EnergyRefill", 
		                                  	unitsInPack, 
		                                  	"transaction", 
		                                  	analyticsData, 
		                                  	new System.Collections.Generic.Dictionary<string, object> { { "purchaseScreen", FrontEnd.S_Instance().CurrentScreenName } });

        // Anything beyond analytics is left to the parent's OnPackPurchased; without a parent only
        // the event is sent.
        if (parentPopup != null)
        {
            this.parentPopup.OnPackPurchased(this);
        }
    }

    #endregion
}
