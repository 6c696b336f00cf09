/*
 * Prefab component showing one pack: SetPackData stores the pack and fills the discount overlay,
 * background texture and quantity label, and selecting it forwards to the owning carousel.
 */
using UnityEngine;

public class PurchaseablePackDisplay : MonoBehaviour 
{
	public PurchaseablePack packData
	{
		get;
		private set;
	}	
	
	public DiscountOverlay discountDisplay;
	public UITexture backgroundTexture;

	public PurchaseCarousel carousel;
    public UILabel packQuantity;

	// Use this for initialization
	public void SetPackData(PurchaseablePack pack)
	{
		packData = pack;
		SyncData();
	}
	
	public void SyncData () 
	{
		discountDisplay.discountPercentage = packData.discountPercentage;
		discountDisplay.SyncChildren();

		if (backgroundTexture != null)
		{
			DebugOut.Log("Setting background texture to " + packData.packTexture);
			// packTexture is a Resources path, such as BucksPurchase/ENERGY_PACK_1 from the energy
			// carousel.
			backgroundTexture.mainTexture = Resources.Load(packData.packTexture) as Texture2D;
		}

		if (packQuantity != null)
		{
			packQuantity.text = packData.GetDisplayUnitCount();
		}
	}
	
	public void PackSelected () 
	{
		carousel.OnPackSelected(this);
	}
	
	public void Unload() 
	{
		// Unlike SyncData, this reads backgroundTexture without a null check, so that field must
		// be assigned.
		if (backgroundTexture.mainTexture != null) 
		{
			Resources.UnloadAsset(backgroundTexture.mainTexture);
		}
	}
}
