/*
 * Offers a sponsor for credits, which starts a timed negotiation, or for bucks, which buys it at
 * once. Show stores the sponsor and two callbacks and pushes the popup only when
 * GameState.PlayState is a CareerState. Activation fills in the button amounts, the negotiation
 * length and the top labels. A credits purchase works out the end time, sets a notification,
 * starts the negotiation and saves before dismissing and calling the negotiation callback. A bucks
 * purchase buys through the play state, dismisses the popup and calls the purchase callback.
 */
using UnityEngine;


public class SponsorPurchasePopup : BasicPopup {

    public delegate void ResultDelegate();
	
	const string kPopupName = "SponsorPurchasePopup";
	
	public UILabel promptLabel;
	public PurchaseButtonPair purchaseButton;
	
	public UILabel creditsButtonTopLabel;
	public UILabel bucksButtonTopLabel;

	private SponsorDetails sponsorBeingPurchased;
	
	private ResultDelegate onNegotiationStartDelegate;
	private ResultDelegate onPurchasedDelegate;
	
	public static SponsorPurchasePopup FindInstance(FrontEnd frontEnd)
    {
		return frontEnd.FindPopup(kPopupName) as SponsorPurchasePopup;
	}
	
	public void Show(SponsorDetails _sponsorBeingPurchased, 
        ResultDelegate _onNegotiationStartDelegate, 
        ResultDelegate _onPurchasedDelegate)
    {
		sponsorBeingPurchased = _sponsorBeingPurchased;
		onNegotiationStartDelegate = _onNegotiationStartDelegate;
		onPurchasedDelegate = _onPurchasedDelegate;
		
		if (this.PlayState != null) {
			frontEnd.PushPopup(this.name);
		}
        else
        {
			DebugOut.LogError("Can't show Sponsor purchase popup for non-career play modes");
		}
	}
	
	override protected void OnBecameActive() {
		base.OnBecameActive();
		SyncChildren();
	}
	
	/// <summary>
	/// The cast yields null outside career play, and Show checks for that before pushing.
	/// </summary>
	private CareerState PlayState {
		get {
			return GameState.PlayState as CareerState;
		}
	}
	
	private void SyncChildren() {
		if (sponsorBeingPurchased != null) {
			if (promptLabel != null) {
				promptLabel.text = "PURCHASE_SPONSOR_PROMPT";
			}

			if (purchaseButton != null) {
				purchaseButton.creditsAmount = sponsorBeingPurchased.creditsCost;
				purchaseButton.bucksAmount = sponsorBeingPurchased.bucksCost;
				// The credits option is locked while the play state reports a negotiation in
				// progress.
				purchaseButton.lockCreditsButton = PlayState.SponsorNegotiationInProgress;
				purchaseButton.SyncChildren();
			}

			if(creditsButtonTopLabel != null)
			{
                creditsButtonTopLabel.mPreLocalised = true;
				// The formatted NegotiationTime replaces %DAYS% and the whole string is then
				// upper-cased.
				creditsButtonTopLabel.text = StringDB.Get("PURCHASE_SPONSOR_NEGOTIATION").Replace("%DAYS%", TimeFormatter.FormattedLargeTime(sponsorBeingPurchased.NegotiationTime)).ToUpper();
			}
			if(bucksButtonTopLabel != null)
			{
                bucksButtonTopLabel.mPreLocalised = true;
				bucksButtonTopLabel.text = StringDB.Get("PURCHASE_SPONSOR_INSTANT");
			}
		}
	}

	private void OnCreditsPurchase() {
		// Uses the local clock, so for example 10:00 now plus a two-hour negotiation gives 12:00,
		// and that one value goes to both the notification and the play state.
		System.DateTime negotiationEnd = System.DateTime.Now + sponsorBeingPurchased.NegotiationTime;

		if(Notification.S_Instance() != null)
		{
			Notification.S_Instance().SetNegotiationMessage(sponsorBeingPurchased.displayName, negotiationEnd);
		}

		PlayState.StartSponsorNegotiation(sponsorBeingPurchased.name, negotiationEnd);
		PlayState.Save();
	
		// The popup is dismissed after the save and before the callback.
		frontEnd.DismissPopup();
		
		if (onNegotiationStartDelegate != null) {
			onNegotiationStartDelegate();
		}
	}
	
	private void OnBucksPurchase() {
		PlayState.PurchaseSponsor(sponsorBeingPurchased.name);
		frontEnd.DismissPopup();
		
		if (onPurchasedDelegate != null) {
			onPurchasedDelegate();
		}
	}
	
	/// <summary>
	/// Cancelling calls neither callback.
	/// </summary>
	private void OnCancel() {
		frontEnd.DismissPopup();
	}
}
