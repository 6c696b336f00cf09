/*
 * Represents one combo pack slot in ComboPurchasePopup. It holds a RewardPack and the string-table
 * keys for its title and description, shows the pack's icon as a backdrop, and builds a localized
 * description from the pack's items. The popup calls Setup and then SyncChildren, which points the
 * purchase button at this object and OnPurchaseClick. Setup must come first because nearly every
 * member reads pack. Selection and purchase are reported to the enclosing ComboPurchasePopup,
 * which owns the selected flags and, on purchase, calls Apply, saves the profile and dismisses
 * itself.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A collection of items to be applied as a package when purchased.
/// </summary>
public class ComboPack : MonoBehaviour
{
    /// <summary>
    /// A list of RewardPack definitions in a compact form.
    /// - Packs are separated by semi-colons.
    /// - Each pack is: <name>/<cost in bucks>=<type>:<value>,[...]
    /// - The type is the ordinal of the RewardPack.Item.ItemType enumerated type.
    /// </summary>
	private const string kDefaultSpec3RaceComboPack = "combo_pack_x3/20=0:3,1:3,2:3";
	private const string kDefaultSpec10RaceComboPack = "combo_pack_x10/40=0:10,1:10,2:10";
	private const string kDefaultSpec25RaceComboPack = "combo_pack_x25/60=0:25,1:25,2:25";

    private const string kDefaultSpecStarterComboPack = "pack_championship/25=0:3,1:3,2:3,3:5,4:5,5:83250";
    private const string kDefaultSpecChaseComboPack = "pack_chase/50=0:10,1:10,2:10,3:10,4:10,5:200000";
    private const string kDefaultSpecChampionshipComboPack = "pack_starter/75=0:25,1:25,2:25,3:25,4:25,5:562000";
	
    /// <summary>
    /// All six packs are joined with semicolons in the order they are parsed; by the format above,
    /// the first entry combo_pack_x3/20=0:3,1:3,2:3 costs 20 bucks and holds item types 0, 1 and 2
    /// with value 3 each.
    /// </summary>
    private const string kDefaultPackSpecifications = "combo_pack_x3/20=0:3,1:3,2:3;"
                                                    + "combo_pack_x10/40=0:10,1:10,2:10;"
                                                    + "combo_pack_x25/60=0:25,1:25,2:25;"
                                                    + "pack_championship/25=0:3,1:3,2:3,3:5,4:5,5:83250;"
	                                                + "pack_chase/50=0:10,1:10,2:10,3:10,4:10,5:200000;"
                                                    + "pack_starter/75=0:25,1:25,2:25,3:25,4:25,5:562000";

    public PurchaseButtonPair purchaseButton;
    public UISprite highlight;
    public UITexture backdrop;
	
	public static IList<RewardPack> DefaultPackSpecifications
	{
		get
		{
			// Parses the constant on every access, so each caller gets a new list;
			// ComboPurchasePopup.SetPackSpecifications accepts a string in the same format.
			return RewardPack.ParsePackListFromString(kDefaultPackSpecifications);
		}
	}
    
    /// <summary>
    /// Set by ComboPurchasePopup when this pack is chosen; SyncChildren drives the highlight from
    /// it, and the popup shows PackDescription only for the selected pack.
    /// </summary>
    public bool selected;

    /// <summary>
    /// packTitle and packDescription are string-table keys, not display text: PackTitle resolves
    /// its key through StringDB, while packDescription is sent unchanged as the analytics
    /// productID.
    /// </summary>
    private string packTitle;
    private string packDescription;
    private RewardPack pack;

    // For controlling up a bit of a barrier screen whilst asking the server for stuff
    private BasicPopup communicatingPopup;

    /// <summary>
    /// Activates the slot, clears selection and releases any backdrop texture from an earlier pack
    /// before loading the new icon, so reusing a slot doesn't keep the old texture loaded.
    /// </summary>
    public void Setup(string _packTitle, string _packDescription, RewardPack _pack, BasicPopup _communicatingPopup)
    {
		this.gameObject.SetActive(true);
		packTitle = _packTitle;
		packDescription = _packDescription;
		pack = _pack;
		communicatingPopup = _communicatingPopup;
        
        this.selected = false;

        this.Unload();

        if (this.backdrop != null)
        {
            // _pack must not be null here whenever a backdrop is assigned, since its PackIcon is
            // read.
            this.backdrop.mainTexture = LoadIconResource(this.pack.PackIcon);
        }
    }

    private static Texture2D LoadIconResource(string _packIcon)
    {
        var pathFormat = "Consumables/{0}";
        // Loads Resources/Consumables/<icon>; the as-cast yields null when the asset is missing or
        // isn't a Texture2D, leaving the backdrop blank.
        return Resources.Load(string.Format(pathFormat, _packIcon)) as Texture2D;
    }

    public string PackTitle
    {
        get { return StringDB.Get(this.packTitle); }
    }

    public bool IsFuelTiresRepairOnly
    {
        get
        {
            // True only when refuel, repair and tires boosts are all present and credits, energy
            // and rewinds are all absent; other item types don't affect the result.
            return pack.FindItemWithType(RewardPack.Item.ItemType.Credits) == null &&
                   pack.FindItemWithType(RewardPack.Item.ItemType.Energy) == null &&
                   pack.FindItemWithType(RewardPack.Item.ItemType.Rewinds) == null &&
                   pack.FindItemWithType(RewardPack.Item.ItemType.RefuelBoost) != null &&
                   pack.FindItemWithType(RewardPack.Item.ItemType.RepairBoost) != null &&
                   pack.FindItemWithType(RewardPack.Item.ItemType.TiresBoost) != null;
        }
    }

    public string PackDescription
    {
        get
        {
            if (this.IsFuelTiresRepairOnly == true)
            {
                // Only the tires boost value fills the race count; the refuel and repair values
                // are not read.
                return StringDB.Get("COMBO_PACKFTC_DESC").Replace("%RACECOUNT%", pack.FindItemWithType(RewardPack.Item.ItemType.TiresBoost).Value.ToString());
            }
            else
            {
                // Build a string for the pack, it looks like:
                // {Number of item} {type of item (Energy, Rewind,...)} for {number of credits} credits
                // Also slams in the appropriate commas and and at the end of the string

                string packDesc = StringDB.Get("COMBO_PACKANY_DESC");

                // Separators go before every item after the first: middle items get a comma, the
                // last gets COMBO_PACKANY_DESC2. For [Energy 3, Rewinds 3, RefuelBoost 3] the text
                // is DESC, then the energy entry, a comma, the rewinds entry, DESC2, then the fuel
                // entry. A single item gets no separator.
                for (int i = 0; i < pack.Contents.Count; ++i)
                {
                    RewardPack.Item item = pack.Contents[i];
                    if (i > 0)
                    {
                        if (i < pack.Contents.Count - 1)
                        {
                            packDesc += ", ";
                        }
                        else if (i == pack.Contents.Count - 1)
                        {
                            packDesc += StringDB.Get("COMBO_PACKANY_DESC2");
                        }
                    }

                    if (item.Type != RewardPack.Item.ItemType.Credits)
                    {
                        // Non-credit items get a space-padded count first; a type missing from the
                        // switch below still gets its count but no name.
                        packDesc += " " + StringDB.Get("COMBO_PACK_COUNT").Replace("%COUNT%", item.Value.ToString()) + " ";
                        switch (item.Type)
                        {
                            case RewardPack.Item.ItemType.Energy:
                                packDesc += StringDB.Get("COMBO_PACK_ENERGY");
                                break;

                            case RewardPack.Item.ItemType.Rewinds:
                                packDesc += StringDB.Get("COMBO_PACK_REWINDS");
                                break;

                            case RewardPack.Item.ItemType.RefuelBoost:
                                packDesc += StringDB.Get("COMBO_PACK_FUEL");
                                break;

                            case RewardPack.Item.ItemType.RepairBoost:
                                packDesc += StringDB.Get("COMBO_PACK_CHASSIS");
                                break;

                            case RewardPack.Item.ItemType.TiresBoost:
                                packDesc += StringDB.Get("COMBO_PACK_TIRES");
                                break;
                        }
                    }
                    else
                    {
                        // Credits are formatted as currency with no decimals in the current
                        // culture, e.g. 5000 becomes $5,000 under en-US, and get no surrounding
                        // spaces.
                        packDesc += StringDB.Get("COMBO_PACK_CREDITS").Replace("%CREDITS%", item.Value.ToString("C0", CultureInfo.CurrentCulture));
                    }
                }

                return packDesc;
            }
        }
    }
	
	private int CreditsAmount
	{
		get
		{
			// Returns the value of the credits item FindItemWithType finds, or 0 when the pack has
			// none.
			var item = pack.FindItemWithType(RewardPack.Item.ItemType.Credits);
			
			if (item != null)
			{
				return item.Value;
			}
			
			return 0;
		}
	}

    /// <summary>
    /// Releases the backdrop texture through Resources.UnloadAsset and clears the reference, so a
    /// second call finds null and does nothing.
    /// </summary>
    public void Unload()
    {
        if ((this.backdrop != null) && (this.backdrop.mainTexture != null))
        {
            Resources.UnloadAsset(this.backdrop.mainTexture);
            this.backdrop.mainTexture = null;
        }
    }

    public void SyncChildren ()
    {
        if (highlight != null)
        {
            highlight.enabled = selected;
        }

        if (purchaseButton != null)
        {
			// Price and callback are rewired on every sync, so the button follows whichever pack
			// Setup last assigned.
			purchaseButton.bucksAmount = pack.CostInBucks;
            purchaseButton.target = gameObject;
            // The button is given this object and the method name as its success callback, which
            // is how the private OnPurchaseClick below is reached.
            purchaseButton.onSuccessfulBucksPurchase = "OnPurchaseClick";
            purchaseButton.SyncChildren();
        }

        if (communicatingPopup != null)
        {
            // The communicating barrier is hidden on each sync.
            communicatingPopup.enabled = false;
            communicatingPopup.MakeActive(false);
        }
    }

    private ComboPurchasePopup ParentPopup
    {
        // Walks up the hierarchy on each access; null when the pack isn't under a
        // ComboPurchasePopup.
        get { return IterationTools.FindComponentInParents<ComboPurchasePopup>(gameObject); }
    }

    private void OnPurchaseClick()
    {
        if (Appoxee.instance != null)
        {
            Appoxee.instance.AddTag("hasPurchasedCombos");
        }
        var popup = ParentPopup;

        // On the received side, credits are logged as GRIND and every other item type as PREMIUM,
        // each with its item value.
        var grindProductsSet = new deltaDNA.DDProductSet();
		foreach(var item in pack.Contents)
		{
			if(item.Type == RewardPack.Item.ItemType.Credits)
			{
				// Credits can never cost eBucks
				grindProductsSet.AddItem(item.Type.ToString(), "GRIND", item.Value);
			}
			else
			{
				grindProductsSet.AddItem(item.Type.ToString(), "PREMIUM", item.Value);
			}
		}
		
		
		var premiumProductsSet = new deltaDNA.DDProductSet();
		// The spent side is the pack's bucks cost, recorded as eBucks.
		premiumProductsSet.AddVirtualCurrency("eBucks", "PREMIUM", pack.CostInBucks);
		
		var analyticsData = new Dictionary<string, object>
		{
			{"transactionName", "ComboPack"},
			{"transactionID", "InGame"},
			{"transactorID", "Player"},
			{"productID", packDescription},
			{"transactionType", "PURCHASE"},
			{"productsReceived", grindProductsSet.GetAsDict()},
			{"productsSpent", premiumProductsSet.GetAsDict()},
			
		};
		
		// The event is logged before the pack is applied; productID and the label both carry the
		// description key rather than localized text.
		Analytics.S_Instance().TrackEvent(	Analytics.TrackingEventCategories_e.TEC_BUCKS, 
		                                  	"COMBOPACK", 
		                                  	packDescription, 
		                                  	1, 
		                                  	"transaction", 
		                                  	analyticsData, 
		                                  	new Dictionary<string, object> { { "purchaseScreen", FrontEnd.S_Instance().CurrentScreenName } });
		
        // Without an enclosing popup the contents are never applied.
        if (popup != null)
        {
            popup.OnPackPurchased(this);
        }
    }

    private void OnSelectionClick()
    {
        var popup = ParentPopup;
        if (popup != null)
        {
            popup.OnPackSelected(this);
        }
    }

    public void Apply (UserProfile userProfile, IPlayState playState)
    {
        // Applies items in list order to the given profile and play state; saving is left to the
        // caller, as ComboPurchasePopup.OnPackPurchased does after this.
        foreach (var item in pack.Contents)
        {
            item.Apply(userProfile, playState);
        }
    }
}
