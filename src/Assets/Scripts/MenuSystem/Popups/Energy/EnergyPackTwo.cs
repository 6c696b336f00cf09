/*
 * Describes one energy pack sold for bucks. PurchasableForBucksPack runs the payment and then
 * calls OnPurchaseWithBucksConfirmed, which grants the energy on the stored profile. UnitCount,
 * GetDisplayUnitCount and AnalyticsData report the pack, and Setup must run before it is shown.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class EnergyPackTwo : PurchasableForBucksPack
{
	const string kTutorialKey = "TUTORIAL_OUTOFENERGY";	
	public IPlayState playState;
	public int unitsInPack;
	public bool purchasable;

	public override int UnitCount() 
	{
		return unitsInPack;
	}
	
	public override string GetDisplayUnitCount () 
	{
		// The "##,#" pattern groups thousands in the current culture, so 1500 shows as 1,500 in
		// en-US; it has no zero digit, so a count of 0 prints nothing after the icon.
		return StringDB.Get("EMBEDDED_ENERGY_ICON") + unitsInPack.ToString("##,#", CultureInfo.CurrentCulture);
	}

	public void Setup(bool _purchasable, int _priceInBucks, int _unitsInPack, bool _shouldCostBucks) 
	{
		shouldCostBucks = _shouldCostBucks;
		
		purchasable = _purchasable;
		
		priceInBucks = _priceInBucks;
		unitsInPack = _unitsInPack;

	}

	public override Dictionary<string, object> AnalyticsData () 
	{
		deltaDNA.DDProductSet ddItems = new deltaDNA.DDProductSet();
		ddItems.AddItem("Energy", "PREMIUM",unitsInPack);
		
		deltaDNA.DDProductSet ddSpend = new deltaDNA.DDProductSet();
		ddSpend.AddVirtualCurrency("eBucks", "PREMIUM", priceInBucks);
		
		Dictionary<string, object> eventParams = new Dictionary<string, object>() 
		{
			{"transactionName" , "EnergyRefill"},
			{"transactionID" , "InGame"},
			{"transactorID" , "Player"},
			{"productID" , unitsInPack.ToString()},
			{"transactionType", "PURCHASE" },
			{"productsReceived" , ddItems.GetAsDict()},
			{"productsSpent" , ddSpend.GetAsDict()}
		};	
		return eventParams;
	}
		
	protected override void OnPurchaseWithBucksConfirmed() 
	{
		// Runs after the bucks have been deducted and saved; the tutorial is marked even for a
		// pack that is not purchasable, but profile.Save below runs only in the purchasable
		// branch.
		profile.MarkTutorialAsSeen(kTutorialKey);	
		
		if (purchasable)
		{
			if (shouldCostBucks)
			{
				profile.PurchaseEnergy(unitsInPack);
			}
			else
			{
				profile.RefillEnergy();
			}
		profile.Save();
		}
	}



}
