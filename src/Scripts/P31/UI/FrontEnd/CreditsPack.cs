/*
 * Shows one credits pack in CreditsPurchasePopup and sells it for bucks. The popup sets
 * imageAsset, calls SetupFromPurchasableCreditsPack, then assigns frontEnd and playState before
 * SyncChildren, which fills the label, button price and image. A purchase logs an analytics
 * transaction, adds the credits to playState, saves it and dismisses the top popup.
 */
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;

public class CreditsPack : MonoBehaviour
{
    public FrontEnd frontEnd;
    public IPlayState playState;
    public PurchaseButtonPair purchaseButton;
    public UILabel creditsLabel;
    public UITexture image;
	
	public PurchasableBucksPack pack;

    public string imageAsset;
    public int creditsAmount;
    public int priceInBucks;

    private void Start()
    {
        SyncChildren();
    }

    public void Deactivate()
    {
        this.gameObject.SetActive(false);
    }
	
	/// <summary>
	/// Reactivates a slot that Deactivate hid and copies the price and credit count; the display
	/// changes only on a later SyncChildren.
	/// </summary>
	public void SetupFromPurchasableCreditsPack (PurchasableCreditsPack pack)
	{
        this.gameObject.SetActive(true);
		
		priceInBucks = pack.Price;
		creditsAmount = pack.NumCredits;
	}

    /// <summary>
    /// Syncs all the children of this object.
    /// </summary>
    public void SyncChildren ()
    {
        if (creditsLabel != null)
        {
            // Uses currency format with no decimals in the current culture, e.g. 5000 shows as
            // $5,000 under en-US.
            creditsLabel.text = creditsAmount.ToString ("C0", CultureInfo.CurrentCulture);
        }

        if (purchaseButton != null)
        {
            purchaseButton.bucksAmount = priceInBucks;
            purchaseButton.SyncChildren();
        }

        // Loads the image only while none is set, so repeated syncs don't reload it; after Unload
        // clears it, the next sync loads it again.
        if (image != null && image.mainTexture == null)
        {
            image.mainTexture = Resources.Load(imageAsset) as Texture2D;
        }
    }
	
	public void Unload ()
	{
		if (image != null)
		{
			Texture texture = image.mainTexture;
			image.mainTexture = null;
			Resources.UnloadAsset (texture);
		}
	}
	
	private void OnPurchaseWithBucks()
	{
        DebugOut.Log("On purchase click");
		
		var grindProductsSet = new deltaDNA.DDProductSet();
		grindProductsSet.AddItem("Credits", "GRIND", creditsAmount);
		
		var premiumProductsSet = new deltaDNA.DDProductSet();
		premiumProductsSet.AddVirtualCurrency("eBucks", "PREMIUM", priceInBucks);
		
		var analyticsData = new Dictionary<string, object>
		{
			{"transactionName", "CreditsPack"},
			{"transactionID", "InGame"},
			{"transactorID", "Player"},
			{"productID", name},
			{"transactionType", "PURCHASE"},
			{"productsReceived", grindProductsSet.GetAsDict()},
			{"productsSpent", premiumProductsSet.GetAsDict()},
		};
		
		Analytics.S_Instance().TrackEvent(	Analytics.TrackingEventCategories_e.TEC_BUCKS, 
		                                  	"PURCHASE", 
		                                  	"CreditsPack", 
		                                  	creditsAmount, 
		                                  	"transaction", 
		                                  	analyticsData, 
		                                  	new Dictionary<string, object> { { "purchaseScreen", FrontEnd.S_Instance().CurrentScreenName } });
		
		
		// frontEnd and playState must already be assigned; the popup does this for every active
		// pack.
		this.playState.AddCredits(this.creditsAmount);
        this.playState.Save();
        this.frontEnd.DismissPopup();
    }
			
}
