/*
 * Sells a pack of rewinds for a fixed bucks price. Activate stores the profile and the two
 * callbacks, then pushes the popup. When the popup becomes active, SyncChildren sets up the
 * purchase button and fills in the prompt. A successful bucks purchase reaches
 * OnSuccessfulPurchaseWithBucks by name through the button's target; that method dismisses the
 * popup, adds the pack to the profile, saves it and calls the confirm callback. Cancel and back
 * both call the cancel callback before the base back handling runs.
 */
using UnityEngine;

public class RewindPurchasePopup : BasicPopup {

	public delegate void OnConfirmedDelegate();
	public delegate void OnCancelledDelegate();

	public UILabel promptLabel;

	public PurchaseButtonPair purchaseButton;
	public int costInBucks = 3;
	public int rewindsInPack = 4;

	private UserProfile userProfile;

	private OnConfirmedDelegate onConfirmed;
	private OnCancelledDelegate onCancelled;
	
	public static RewindPurchasePopup FindInstance(FrontEnd frontEnd) {
		return frontEnd.FindPopup("RewindPurchasePopup") as RewindPurchasePopup;
	}
	
	public void Activate(UserProfile _userProfile, OnConfirmedDelegate _onConfirmed, OnCancelledDelegate _onCancelled) {
		DebugOut.Log("RewindPurchasePopup.Activate");
		
		userProfile = _userProfile;
		onConfirmed = _onConfirmed;
		onCancelled = _onCancelled;
		frontEnd.PushPopup(this.name, true);
	}
	
	override protected void OnBecameActive() {
		base.OnBecameActive();
		SyncChildren();
	}
	
	private void SyncChildren() {
		// Nothing is set up until Activate has supplied a profile, so the button and prompt keep
		// their earlier state if the popup is shown some other way.
		if (userProfile != null) {
			if (purchaseButton != null) {
				purchaseButton.requireConfirmation = false;
				purchaseButton.bucksAmount = costInBucks;
				purchaseButton.target = this.gameObject;
				// The handler is given as a string with this object as the target, so this string
				// must stay in step with the method name below.
				purchaseButton.onSuccessfulBucksPurchase = "OnSuccessfulPurchaseWithBucks";
				purchaseButton.SyncChildren();
			}
			if (promptLabel != null) {
				string text = StringDB.Get("REWINDPROMPTSCREEN_PROMPTLABEL");
				// With the defaults of 4 rewinds and a cost of 3, the two tokens become "4" and
				// "3".
				text = text.Replace("%REWINDBATCHSIZE%", rewindsInPack.ToString());
				text = text.Replace("%COST%", costInBucks.ToString());
				promptLabel.text = text;
			}
		}
	}
	
	private void OnSuccessfulPurchaseWithBucks() {
		DebugOut.Log("RewindPurchasePopup.OnSuccessfulPurchase");
		DismissSelf();
		
		userProfile.AddBoughtRewinds(rewindsInPack);
		userProfile.Save();
		
		if (onConfirmed != null) {
			onConfirmed();
		}
	}

	private void OnCancelButtonClick() {
		DebugOut.Log("RewindPurchasePopup.OnCancelButtonClick");
		CancelPopup();
	}
	
	/// <summary>
	/// Both the cancel button and the back button come through here, so either path runs the cancel
	/// callback once before the base back handling.
	/// </summary>
	private void CancelPopup() {
		if (onCancelled != null) {
			onCancelled();
		}
		base.OnBackButton();
	}
	
	override public void OnBackButton() {
		CancelPopup();
	}
}
