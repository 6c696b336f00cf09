/*
 * Base for packs paid in bucks. Purchase either grants at once, asks for confirmation or sends the
 * player to buy more bucks. Every accepted path ends in PurchaseWithBucksConfirmed, which deducts
 * the price, saves, calls the subclass hook and then the completion callback stored by
 * PurchaseablePack.
 */
using System.Globalization;
using UnityEngine;

public abstract class PurchasableForBucksPack : PurchaseablePack
{
	public int priceInBucks;
	public PurchaseConfirmPopup confirmPopup;
	public BucksPurchasePopupCarousel bucksPopup;
	public UserProfile profile;
	protected abstract void OnPurchaseWithBucksConfirmed ();
	public bool shouldCostBucks = true;
	
	public override string GetDisplayPrice()
	{
		return StringDB.Get("EMBEDDED_BUCKS_ICON") + priceInBucks.ToString("##,#", CultureInfo.CurrentCulture);
	}
	
	public override float Price () 
	{
		return priceInBucks;
	}

	public override void Purchase(PurchaseComplete success) 
	{
		base.Purchase(success);

		DebugOut.Log("On purchase click");
		
		// A price of 0 or less is granted with no popup and no balance prompt.
		if (priceInBucks <= 0) 
		{
		    PurchaseWithBucksConfirmed(priceInBucks);
		}
		else if (!shouldCostBucks) 
		{
			// Packs flagged as free skip the balance check and the confirm popup; the deduction
			// that follows still uses priceInBucks.
			PurchaseWithBucksConfirmed(0);
		}
		else if (priceInBucks > profile.playerBucks)
		{
			//No Bucks - show buy bucks popup
			PromptForBucksPurchase();
		} 
		else if (confirmPopup != null) 
		{
			confirmPopup.Activate(priceInBucks, PurchaseWithBucksConfirmed, OnPurchaseWithBucksCancelled);
			
		}
		//Should never happen unless you try to use this Pack with no confirmPopup set
		else 
		{
			PurchaseWithBucksConfirmed(priceInBucks);
		}
	}
	
	void PromptForBucksPurchase ()
	{
		if (bucksPopup != null) {
			bucksPopup.purchasedDelegate = OnBucksPurchased;
			bucksPopup.frontEnd.PushPopup(bucksPopup.name); 
		} else {
			DebugOut.LogError("No BucksPurchasePopupCarousel available");
		}
	}
	
	/// <summary>
	/// Called by the bucks popup, and the balance is checked again: with a price of 50 and a
	/// balance of 30, the player must reach at least 50 before the 50 are deducted.
	/// </summary>
	void OnBucksPurchased ()
	{
		if (priceInBucks > profile.playerBucks) {
			//Guess the purchase didn't work out...
			DebugOut.Log("Still not enough bucks after purchase");
			OnPurchaseWithBucksCancelled();
		} else {
			PurchaseWithBucksConfirmed(priceInBucks);
		}
	}
	
	protected virtual void OnPurchaseWithBucksCancelled ()
	{
	}

	/// <summary>
	/// A null profile skips the deduction but still signals completion; a cancelled purchase never
	/// gets here, so its completion callback does not run.
	/// </summary>
	void PurchaseWithBucksConfirmed (int _amount)
	{
		if (profile != null)
		{
			if (priceInBucks <= profile.playerBucks)
			{
				profile.UseBucks(priceInBucks);
				profile.Save();	
				OnPurchaseWithBucksConfirmed();
			}
			else
			{
				DebugOut.LogError("Somehow confirmed the bucks purchase without enough bucks to satisfy it");
			}
		}
		
		OnPurchaseComplete();
	}
}
