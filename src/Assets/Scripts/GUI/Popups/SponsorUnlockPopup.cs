/*
 * Announces a sponsor that has just been unlocked. Set justUnlocked, unlockDescription and
 * promptTextKey before the popup becomes active. Activation looks up the sponsor by name, fills
 * the prompt from the StringDB template and sets the logo. Continue dismisses the popup and raises
 * continueDelgate.
 */
using UnityEngine;

public class SponsorUnlockPopup : BasicPopup {
	
	const string kPopupName = "SponsorUnlockPopup";
	
	public CarPrefabManager carPrefabManager;
	public string justUnlocked;
	public string unlockDescription;
	public string promptTextKey;
	
	public UILabel promptLabel;
	public UITexture sponsorLogo;
	
	/// <summary>
	/// Subscribers build up across shows, and every subscriber runs on each continue.
	/// </summary>
	public event System.Action continueDelgate;
	
	private SponsorDetails sponsorJustUnlocked;
	
	public static SponsorUnlockPopup Find(FrontEnd frontEnd)
    {
		return frontEnd.FindPopup(kPopupName) as SponsorUnlockPopup;
	}
	
	override protected void OnBecameActive() {
		base.OnBecameActive();
		// If no sponsor matches the name, SyncChildren leaves the prompt and logo as they were.
		sponsorJustUnlocked = carPrefabManager.FindSponsor(justUnlocked);
		SyncChildren();
	}
	
	private void SyncChildren() {
		if (sponsorJustUnlocked != null) {
			if (promptLabel != null) {
				promptLabel.text = StringDB.Get(promptTextKey)
					.Replace("%REASON%", unlockDescription)
					.Replace("%SPONSOR_NAME%", sponsorJustUnlocked.displayName);
			}
			
			if (sponsorLogo != null) {
				sponsorLogo.mainTexture = sponsorJustUnlocked.Logo;
			}
		}
	}
	
	private void OnContinue() {
		frontEnd.DismissPopup();
		
		if (continueDelgate != null) {
			continueDelgate();
		}
	}
}
