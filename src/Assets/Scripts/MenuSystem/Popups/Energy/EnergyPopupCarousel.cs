/*
 * Carousel form of the energy popup: it builds one EnergyPackTwo per chassis energy data entry and
 * hands the list to PurchaseCarousel, where the selected pack runs its own bucks purchase. Show or
 * ShowNeededForRace picks the prompt and whether energy costs bucks, then pushes the popup, and
 * OnBecameActive starts GetEnergyData to build the packs. Each pack gets the public profile field,
 * not GameState.Profile, and the replenish text also reads it, so that field must be assigned
 * before showing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Collections;

public class EnergyPopupCarousel : PurchaseCarousel 
{
    const string kDefaultPromptText         = "ENERGYSCREEN_PROMPTLABEL";
    const string kDefaultWaitText           = "ENERGYSCREEN_PROMPTWAIT";
	const string kNeedEnergyToRacePromptText = "ENERGYSCREEN_NEEDEDFORRACE_PROMPTLABEL";
    const string kNeedEnergyToRaceFirstTime = "ENERGYSCREEN_NEEDEDFORRACE_FIRSTTIME";

	const string kTutorialKey = "TUTORIAL_OUTOFENERGY";	
	const string kHighlightButtonLine = "TUTORIAL_OUTOFENERGY_LINE2";
		
	string promptText;
	
	List<PurchaseablePack> activePacks = new List<PurchaseablePack>();
	IInAppPurchaseValidator validatorInstance;

	EnergyPopup.OnDismissedDelegate onDismissedDelegate;
	bool energyShouldCostBucks;
	public UserProfile profile;
		
	public void Show(EnergyPopup.OnDismissedDelegate _onDismissedDelegate)
	{	
		energyShouldCostBucks = true;
		
		if (GameState.Profile.EnergyOverNominal > 0.0f)
		{
			Show(_onDismissedDelegate, kDefaultPromptText);
		}
		else
		{
			Show(_onDismissedDelegate, kDefaultWaitText);
		}
	}

	public void ShowNeededForRace()
	{
		// As in EnergyPopup, energy is free until the player has bought some once; while the flag
		// is false every pack's price becomes 0.
		energyShouldCostBucks = GameState.Profile.energyPurchased > 0.0f;
        
        string promptText = energyShouldCostBucks ? kNeedEnergyToRacePromptText : kNeedEnergyToRaceFirstTime;
		
		Show(null, promptText);
	}
	
	void Show(EnergyPopup.OnDismissedDelegate _onDismissedDelegate, string _promptText)
	{
		promptText = _promptText;
		
		onDismissedDelegate = _onDismissedDelegate;
		
		validatorInstance = InAppPurchaseValidator.S_Instance();
		
		frontEnd.PushPopup(name, true);
	}
	
	protected override void OnBecameActive ()
	{
		base.OnBecameActive ();
		StartCoroutine("GetEnergyData");
	}
	
	IEnumerator GetEnergyData ()
	{
		if (communicatingPopup)
		{
			communicatingPopup.enabled = true;
			communicatingPopup.MakeActive(true);
		}
		if (validatorInstance != null && this.GameState.Profile != null)
		{
			while(this.GameState.Data.chassisMechanics.energyData == null)
			{
				yield return new WaitForSeconds(1.0f);
			}
			int numPacks = this.GameState.Data.chassisMechanics.energyData.Length;
			
			// Clearing first lets a repeated activation rebuild the list instead of appending to
			// it.
			activePacks.Clear();
			DebugOut.Log("Building " + numPacks + " packs");
			//NGUI doesn't like calling GetComponent on this instance, so we do it in advance
			PurchaseConfirmPopup confirmPopup = frontEnd.FindPopup("PurchaseConfirmPopup") as PurchaseConfirmPopup;
			BucksPurchasePopupCarousel bucksPopup = frontEnd.FindPopup("BucksPurchasePopupCarousel") as BucksPurchasePopupCarousel;
			for (int i = 0; i < numPacks ; i++)
			{
				int costInBucks = this.GameState.Data.chassisMechanics.energyData[i].bucksCost;
				int unitsInPack =  this.GameState.Data.chassisMechanics.energyData[i].energy;
				bool purchasable = this.GameState.Profile.CanBuyMoreEnergy(unitsInPack);
				// A zero price sends the pack through the first branch of
				// PurchasableForBucksPack.Purchase, which confirms without a popup or a balance
				// prompt.
				if (energyShouldCostBucks == false)
				{
					costInBucks = 0;
				}
				EnergyPackTwo newPack = new EnergyPackTwo();
				newPack.Setup(purchasable, costInBucks, unitsInPack, energyShouldCostBucks);
				newPack.profile = profile;
				newPack.bucksPopup = bucksPopup;
				newPack.confirmPopup = confirmPopup;
				// Pack keys are 1-based: entry 0 becomes ENERGY_PACK_1, which serves as the title,
				// the description key and the texture path BucksPurchase/ENERGY_PACK_1.
				string packNum = ("ENERGY_PACK_" + (i + 1));
				newPack.packTexture = "BucksPurchase/" + packNum;
				newPack.packDescription = StringDB.Get(packNum);
				// With energy at or below nominal, each description also says when the next free
				// energy arrives.
				if (profile.EnergyOverNominal <= 0.0f)
				{
					newPack.packDescription += StringDB.Get("ENERGY_REPLENISH").Replace("%TIMETILLNEXTDELIVERY%", TimeFormatter.FormattedTime(profile.TimeUntilNextEnergyDelivery, TimeFormatter.TimeFormatStyle.Full));
				}
				newPack.packTitle = packNum;
				activePacks.Add(newPack);
			}
			DebugOut.Log("Has " + activePacks.Count + " active packs");
			// InitalisePacks reads the first pack directly as the discount base, so energyData
			// must hold at least one entry.
			InitalisePacks(activePacks);
		} 
		
		if (communicatingPopup)
		{
			communicatingPopup.enabled = false;
			communicatingPopup.MakeActive(false);
		}
	}
	
	public override void OnBackButton ()
	{
 		base.OnBackButton();

		if (onDismissedDelegate != null) {
			onDismissedDelegate();
		}
	
	}

}
