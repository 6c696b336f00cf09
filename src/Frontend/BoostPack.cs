/*
 * Drives one boost-pack option inside a boost purchase popup. Setup stores the pack's cost, race
 * count and attribute type and loads a backdrop texture named from the attribute and race count.
 * SyncChildren then pushes the selection state and cost into the highlight and the purchase
 * button. The button is wired to call OnPurchaseClick on this game object, which logs an economy
 * event and hands the pack to the nearest BoostPurchasePopup ancestor. Setup must run before
 * SyncChildren so that the cost and type are set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BoostPack : MonoBehaviour
{
    /// <summary>
    /// Read by SyncChildren to show or hide the highlight; Setup clears it.
    /// </summary>
    public bool             selected;

    // Children.
    public PurchaseButtonPair   purchaseButton;
    public UITexture            backdrop;
    public UISprite             highlight;
    
    // Settings.
    private int                 costInBucks;
    private int                 racesInPack;
	private UpgradeAttributeType typeBeingPurchased;

    /// <summary>
    /// Kept so SyncChildren can switch this popup off whenever the children are synced.
    /// </summary>
    private BasicPopup          communicatingPopup;
    
    public void Setup(
        int _costInBucks, 
        int _racesInPack, 
		UpgradeAttributeType _typeBeingPurchased,
        BasicPopup _communicatingPopup)
    {
        // Make active.
        gameObject.SetActive( true );
        
        // Store.
        costInBucks = _costInBucks;
        racesInPack = _racesInPack;
		typeBeingPurchased = _typeBeingPurchased;
        communicatingPopup = _communicatingPopup;        
        selected = false;

		// Releases any texture from a previous Setup before loading the new one, so a pack reused
		// for another attribute or race count does not keep the old asset loaded.
		Unload();

        // Backdrop.
        if ( backdrop != null )
        {
            // The icon name is the attribute's boost-pack id, then "_x", then the race count: an
            // id "<pack>" with 3 races gives "<pack>_x3", which is loaded from Consumables/.
            string packIcon = UpgradeAttribute.BoostPackForAttribute( typeBeingPurchased ) + "_x" + racesInPack.ToString();
            backdrop.mainTexture = LoadIconResource( packIcon );
        }
    }

    private static Texture2D LoadIconResource(string _packIcon)
    {
        // The "as" cast yields null when the loaded asset is not a Texture2D, leaving the backdrop
        // without a texture.
        return Resources.Load(string.Format("Consumables/{0}", _packIcon)) as Texture2D;
    }

	public void Unload()
    {
        if ( backdrop != null && backdrop.mainTexture != null )
        {
            // Unloads the texture asset itself and then clears the field, so a second Unload finds
            // nothing to do.
            Resources.UnloadAsset( backdrop.mainTexture );
            backdrop.mainTexture = null;
        }
    }

    public int RacesInPack
    {
        get
        {
            return racesInPack;
        }
    }

        
    public void SyncChildren()
    {
        // Highlight.
        if ( highlight != null )
        {
            highlight.enabled = selected;
        }
        
        // Purchase.
        if ( purchaseButton != null )
        {
            purchaseButton.bucksAmount = costInBucks;
            purchaseButton.target = gameObject;
            // The callback is given as a method name, so it must match the private OnPurchaseClick
            // below exactly.
            purchaseButton.onSuccessfulBucksPurchase = "OnPurchaseClick";
            purchaseButton.SyncChildren();
        }

        if ( communicatingPopup != null )
        {
            communicatingPopup.enabled = false;
            communicatingPopup.MakeActive( false );
        }
    }

    public string PackDescription
    {
        get
        {
            // Looks up the localized description for the attribute and replaces every %RACES%
            // token with the race count.
            return StringDB.Get( UpgradeAttribute.BoostPackDescriptionForAttribute( typeBeingPurchased ) ).Replace( "%RACES%", racesInPack.ToString() );
        }
    }
    
    private BoostPurchasePopup ParentPopup
    {
        get
        {
            // Searched again on each access rather than cached; callers treat a null result as
            // having no popup to notify.
            return IterationTools.FindComponentInParents<BoostPurchasePopup>( gameObject );
        }
    }
    
    /// <summary>
    /// Reached through the button's onSuccessfulBucksPurchase hook. It only records the analytics
    /// transaction and passes this pack to the popup, so granting the boosts is left to
    /// OnPackPurchased.
    /// </summary>
    private void OnPurchaseClick()
    {
        string boostPackForAttribute = UpgradeAttribute.BoostPackForAttribute( typeBeingPurchased );
        
        deltaDNA.DDProductSet products_received = new deltaDNA.DDProductSet();
        products_received.AddItem(boostPackForAttribute, "PREMIUM", racesInPack);
        
        deltaDNA.DDProductSet products_spent = new deltaDNA.DDProductSet();
        products_spent.AddVirtualCurrency("eBucks", "PREMIUM", costInBucks);
        
        Dictionary<string,object> eventParams = new Dictionary<string,object>() 
        {
            {"transactionName", "BoostPack"},
            {"transactionID", "InGame"},
            {"transactorID", "Player"},
            {"productID", boostPackForAttribute + "X" + racesInPack},
            {"transactionType", "PURCHASE"},
            {"productsReceived", products_received.GetAsDict()},
            {"productsSpent", products_spent.GetAsDict()}
        };
        
        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, "BOOSTPACK", boostPackForAttribute, racesInPack, "transaction", eventParams, new Dictionary<string, object>() { {"purchaseScreen", FrontEnd.S_Instance().CurrentScreenName} });
        
        BoostPurchasePopup popup = ParentPopup;
        if ( popup != null )
        {
            popup.OnPackPurchased( this );
        }
    }
    
    /// <summary>
    /// Forwards a selection of this pack to the parent popup, which decides how selection changes.
    /// </summary>
    private void OnSelectionClick()
    {
        BoostPurchasePopup popup = ParentPopup;
        if ( popup != null )
        {
            popup.OnPackSelected( this );
        }
    }
}
