/*
 * Shows the energy popup with a prompt chosen from the player's energy state, then fills its fixed
 * set of pack widgets from the chassis energy data. Show or ShowNeededForRace stores the prompt,
 * the dismissal callback and whether energy costs bucks, then pushes the popup. OnBecameActive
 * starts GetEnergyData, which waits for the data, configures each pack and updates the prompt
 * label. OnPackPurchased grants the energy, saves and closes through OnBackButton, which runs the
 * stored callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class EnergyPopup : BasicPopup
{
	
    const string kDefaultPromptText         = "ENERGYSCREEN_PROMPTLABEL";
    const string kDefaultWaitText           = "ENERGYSCREEN_PROMPTWAIT";
	const string kNeedEnergyToRacePromptText = "ENERGYSCREEN_NEEDEDFORRACE_PROMPTLABEL";
    const string kNeedEnergyToRaceFirstTime = "ENERGYSCREEN_NEEDEDFORRACE_FIRSTTIME";

	const string kTutorialKey = "TUTORIAL_OUTOFENERGY";	
	const string kHighlightButtonLine = "TUTORIAL_OUTOFENERGY_LINE2";
		
	public UILabel promptLabel;
	
	string promptText;

	public EnergyPack[] packs;

	IInAppPurchaseValidator validatorInstance;

	public delegate void OnDismissedDelegate();
	OnDismissedDelegate onDismissedDelegate;
	bool energyShouldCostBucks;
	
	public StoreCommunicationPopup communicatingPopup;

	public void Show(OnDismissedDelegate _onDismissedDelegate)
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
		// Energy is free until the player has bought some once: while energyPurchased is 0, pack
		// costs become 0 and the first-time prompt is used.
		energyShouldCostBucks = GameState.Profile.energyPurchased > 0.0f;
        
        string promptText = energyShouldCostBucks ? kNeedEnergyToRacePromptText : kNeedEnergyToRaceFirstTime;
		
		Show(null, promptText);
	}
	
	void Show(OnDismissedDelegate _onDismissedDelegate, string _promptText)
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

		if (validatorInstance != null && this.GameState.Profile != null) {
			// Polls once a second until the energy data arrives, with the communicating popup
			// shown meanwhile.
			while (this.GameState.Data.chassisMechanics.energyData == null)
				yield return new WaitForSeconds(1f);

			int packNum = 0;
			// Packs are matched to energyData entries by position, so energyData needs at least as
			// many entries as there are packs.
			foreach (EnergyPack pack in packs) {
				int costInBucks = this.GameState.Data.chassisMechanics.energyData[packNum].bucksCost;
				int unitsInPack =  this.GameState.Data.chassisMechanics.energyData[packNum].energy;

				packNum++;
				
				if (energyShouldCostBucks == false)
				{
					costInBucks = 0;
				}

				bool purchasable = this.GameState.Profile.CanBuyMoreEnergy(unitsInPack);
				pack.Setup(purchasable, costInBucks, unitsInPack);
			}	
			
		} 
		
		// Runs even when the validator or profile was missing, and in that case the packs keep
		// their earlier setup.
		SyncChildren ();
		
		if (communicatingPopup)
		{
			communicatingPopup.enabled = false;
			communicatingPopup.MakeActive(false);
		}
	}
	
	void SyncChildren ()
	{
		if (promptLabel != null)
		{
			// The prompt may contain %TIMETILLNEXTDELIVERY%, which is replaced with the time until
			// the profile's next energy delivery.
			promptLabel.text = StringDB.Get(promptText).Replace("%TIMETILLNEXTDELIVERY%", TimeFormatter.FormattedTime(this.GameState.Profile.TimeUntilNextEnergyDelivery, TimeFormatter.TimeFormatStyle.Full));
		}
	}

	public void OnPackPurchased(EnergyPack pack) 
	{
		UserProfile userProfile = this.GameState.Profile;
		userProfile.MarkTutorialAsSeen(kTutorialKey);	
		 
		if (energyShouldCostBucks)
		{
			userProfile.PurchaseEnergy(pack.unitsInPack);
		}
		else
		{
			userProfile.RefillEnergy();
		}
		
		userProfile.Save();

		// Closing through OnBackButton also runs the stored dismissal callback.
		OnBackButton();
	}

	public override void OnBackButton ()
	{
 		base.OnBackButton();

		if (onDismissedDelegate != null) {
			onDismissedDelegate();
		}

		
	}

}
