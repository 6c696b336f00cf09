/// <summary>
/// Asks the player to confirm spending a rewind. Activate stores the title and prompt keys, the
/// profile and both callbacks, then pushes the popup. OnBecameActive fills the labels, locks the
/// confirm button when no rewinds remain and updates the balance. Confirm proceeds only with
/// rewinds left, purchase-more opens the rewind purchase popup, and cancel and back both run
/// CancelPopup.
/// </summary>
public class RewindConfirmPopup : BasicPopup
{
	public UILabel titleLabel;
	public UILabel promptLabel;
	public MenuButton2 confirmButton;
	public RewindsBalance rewindsBalance;

	string titleText;
	string promptText;
	UserProfile userProfile;

	public delegate void OnConfirmedDelegate();
	OnConfirmedDelegate onConfirmed;	

	public delegate void OnCancelledDelegate();
	OnCancelledDelegate onCancelled;	

	public static RewindConfirmPopup FindInstance(FrontEnd frontEnd)
	{
		return frontEnd.FindPopup("RewindConfirmPopup") as RewindConfirmPopup;
	}

	public void Activate(string _titleText, string _promptText, UserProfile _userProfile, OnConfirmedDelegate _onConfirmed, OnCancelledDelegate _onCancelled)
	{
		titleText = _titleText;
		promptText = _promptText;
		userProfile = _userProfile;
		
		onConfirmed = _onConfirmed;
		onCancelled = _onCancelled;

		frontEnd.PushPopup(name, true);
	}

	protected override void OnBecameActive ()
	{
		base.OnBecameActive ();
		SyncChildren();
	}

	bool CanConfirm {
		get {
			// Reads the profile stored by Activate, so Activate must run before any sync or click.
			return userProfile.rewindsRemaining > 0;
		}
	}
	
	void SyncChildren ()
	{
		if (titleLabel != null) {
			string theText = StringDB.Get(titleText);
			
			titleLabel.text = theText;
		}		

		if (promptLabel != null) {
			string theText = StringDB.Get(promptText);
			
			promptLabel.text = theText;
		}
		
		if (confirmButton != null) {
			confirmButton.locked = !CanConfirm;
			confirmButton.SyncChildren();
		}
		
		if (rewindsBalance != null) {
			rewindsBalance.userProfile = userProfile;
			rewindsBalance.SyncChildren();
		}
	}

	void OnConfirmButtonClick ()
	{
		// The click checks the count itself, in addition to the button lock, and does nothing with
		// zero rewinds.
		if (CanConfirm) {
			DebugOut.Log("RewindConfirmPopup.OnConfirmButtonClick");
			
			DismissSelf();
			
			if (onConfirmed != null) {
				onConfirmed();
			}
		}
	}
	
	void OnPurchaseMoreClick ()
	{
		DebugOut.Log("RewindConfirmPopup.OnPurchaseMoreClick");

		RewindPurchasePopup rewindPurchasePopup = RewindPurchasePopup.FindInstance(frontEnd);
		
		if (rewindPurchasePopup != null) {
			// SyncChildren serves as both callbacks, so the lock and balance refresh whichever one
			// the purchase popup calls.
			rewindPurchasePopup.Activate(
				userProfile,
		 		SyncChildren,
		 		SyncChildren
		 	);
		} else {
			UnityEngine.Debug.LogError("No purchase popup available");
		}
	}
	
	void OnCancelButtonClick ()
	{
		DebugOut.Log("RewindConfirmPopup.OnCancelButtonClick");

		CancelPopup();
	}
	
	void CancelPopup ()
	{
		if (onCancelled != null) {
			onCancelled();
		}
		
		// Goes to the base handler because this class's OnBackButton calls CancelPopup.
		base.OnBackButton();
	}

	public override void OnBackButton ()
	{
		CancelPopup();
	}
}
