/*
 * Auto-tune purchase popup: on activation it puts the player's bucks balance into the prompt and
 * sets the button's cost, and on purchase it logs an economy event, confirms auto-tune on the
 * tuning screen and dismisses itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class PayToSkipTuningPopup : BasicPopup
{
	public UserProfile  userProfile; 
	public TuningScreen tuningScreen;
	public UILabel		promptLabel;
	
	public PurchaseButtonPair purchaseButton;
	
	public int	costInBucks = 1;
	
	
	protected override void OnBecameActive()
	{
		base.OnBecameActive();
		
		// Without a profile, neither the prompt nor the button is updated, so both keep their
		// previous contents.
		if ( userProfile != null )
		{
			if ( promptLabel != null )
			{
				promptLabel.text = StringDB.Get("AUTOTUNE_PURCHASE_PROMPT").Replace("%BUCKS_BALANCE%", userProfile.playerBucks.ToString());
			}
			
			if ( purchaseButton != null )
			{
				purchaseButton.bucksAmount = costInBucks;
				purchaseButton.SyncChildren();
			}
		}
	}
	
	
	/// <summary>
	/// No bucks are deducted in this method; it records the transaction and confirms the tune.
	/// </summary>
	private void OnPurchaseWithBucks()
	{
		deltaDNA.DDProductSet products_received = new deltaDNA.DDProductSet();
		products_received.AddItem("AutoTune", "Boost", 1);
		
		deltaDNA.DDProductSet products_spent = new deltaDNA.DDProductSet();
		products_spent.AddVirtualCurrency("eBucks", "PREMIUM", costInBucks);
		
		Dictionary<string,object> eventParams = new Dictionary<string,object>() 
		{
			{"transactionName", "AutoTune"},
			{"transactionID", "InGame"},
			{"transactorID", "Player"},
			{"productID", "AutoTune"},
			{"transactionType", "PURCHASE"},
			{"productsReceived", products_received.GetAsDict()},
			{"productsSpent", products_spent.GetAsDict()}
		};
		
		Dictionary<string,object> customeParams = new Dictionary<string,object>()
		{
			{"purchaseScreen", GameState.FrontEnd.CurrentScreenName}
		};
		
		Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, "Autotune", "Ebucks purchase", 1, "transaction", eventParams, customeParams);
		
		
		// The tuning screen is told before the popup is dismissed.
		tuningScreen.OnAutoTuneConfirmed();
		
		frontEnd.DismissPopup();
	}
	
	/// <summary>
	/// Cancelling takes the same path as the back button.
	/// </summary>
	private void OnCancelClicked()
	{
		OnBackButton();
	}
}
