/*
 * Suggests one upgrade for a driver's part and lets the player pay with credits, which starts
 * research, or with bucks, which buys it outright. Show stores the driver, part and race details,
 * resets the research flag, then pushes the popup. SyncChildren fills the prompt, crew chief text,
 * prices, progress bar and image from the part's attribute and specialisation. Paying with credits
 * keeps the popup open and switches from the prompt panels to the acknowledged panels. Buying,
 * continuing, cancelling or finishing research dismisses it.
 */
using UnityEngine;
using System;

public class UpgradeSuggestionPopup : BasicPopup {
	/// <summary>
	/// Null until Show is called. Attribute and Specialisation read through part, so they need Show
	/// to have run first.
	/// </summary>
	private DriverState driver = null;
	private UpgradeMechanics.UpgradeablePart part = null;
	private RaceDetails raceDetails;
	
	public GameObject[] promptPanels;
	public GameObject[] acknowledgedPanels;
	
	//The state of the pending upgrade state -- if true, the user pressed the -Credits button on the first panel.
	private bool startedResearch = false;
	
	public UILabel promptLabel;
	public CrewChiefHelper crewChiefHelper;
	public PurchaseButtonPair purchaseButton;
	public UITexture attributeImage;
	public ResearchProgressBar researchProgressBar;
	
	public void Show(DriverState _driver, UpgradeMechanics.UpgradeablePart _part, RaceDetails _raceDetails)
	{
		// Reset before SyncChildren so a reopened popup starts on the prompt panels rather than
		// the acknowledged ones.
		startedResearch = false;
		driver = _driver;
		part = _part;
		raceDetails = _raceDetails;
		SyncChildren();
		frontEnd.PushPopup(name);
	}
	
	public UpgradeAttributeState Attribute {
		get { return part.Attribute; }
	}

	public UpgradeSpecialisation.Type Specialisation {
		get { return part.Specialisation; }
	}

	private void SyncChildren()
	{
		// Does nothing until a part has been set.
		if(part !=null){
			foreach (GameObject panel in promptPanels) {
				// Prompt and acknowledged panels are shown exclusively, chosen by startedResearch.
				panel.SetActive(!startedResearch);
			}
			foreach (GameObject panel in acknowledgedPanels) {
				panel.SetActive(startedResearch);
			}
			
			if(promptLabel != null)
			{
				promptLabel.text = SwapLabelText("UPGRADESUGGESTPOPUP_PROMPT");
			}
			
			if(researchProgressBar != null)
			{
				// The progress text depends on whether the specialisation is already unlocked.
				if(Attribute.SpecialisationUnlocked(Specialisation)) {
					researchProgressBar.upgradingProgressText = "UPGRADE_DEVELOPING";
				}
				else {
					researchProgressBar.upgradingProgressText = "UPGRADE_RESEARCHING";
				}
				researchProgressBar.driver = driver;
				researchProgressBar.attribute = Attribute;
				researchProgressBar.specialisation = Specialisation;
				researchProgressBar.SyncChildren();
			}
			
			if(crewChiefHelper != null)
			{
				crewChiefHelper.SetText(SwapLabelText("UPGRADESUGGESTPOPUP_CREWCHIEF"));
			}
			
			if(purchaseButton != null)
			{
				// The credits price is the research cost and the bucks price is the cost to buy
				// outright.
				purchaseButton.creditsAmount = Attribute.CostToResearch(Specialisation);
				purchaseButton.bucksAmount = Attribute.CostToBuy(Specialisation);
				purchaseButton.SyncChildren();
			}
			
			if(attributeImage != null)
			{
				attributeImage.mainTexture = Attribute.Type.ShortImage;
			}
		}
	}
	
	//-----
	// Popup handlers:    (denoted by name)
	//-----
	// Called when upgrade research completes.
	private void OnUpgradeResearched()
	{
		frontEnd.DismissPopup();
	}
	
	// Starts research paid with credits.
	private void OnCreditsPurchase()
	{
		GameState.StartResearching(Game.DefaultKeyStore, driver, Attribute, Specialisation);
		// Set after research starts, so SyncChildren swaps to the acknowledged panels while the
		// popup stays up.
		startedResearch = true;
		SyncChildren();
	}

	// Buys the upgrade outright with bucks.
	private void OnBucksPurchase()
	{
		GameState.PurchaseUpgrade(Game.DefaultKeyStore, driver, Attribute, Specialisation);
		frontEnd.DismissPopup();
	}
	
	private void OnContinue()
	{
		frontEnd.DismissPopup();
	}
	
	private void OnCancel()
	{
		frontEnd.DismissPopup();
	}
	
	private string SwapLabelText(string key)
	{
		string label = StringDB.Get(key);
		if(part != null)
		{
			int levelNumber = Attribute.LevelForSpecialisation(Specialisation) + 1;
			// The attribute name is lower-cased here, and the level is shown 1-based.
			label = label.Replace("%ATTRIBUTE_NAME%", StringDB.Get(Attribute.Type.displayName).ToLower());
			label = label.Replace("%SPECIALISATION%", Attribute.TitleForSpecialisation(Specialisation));
			label = label.Replace("%LEVEL_NUMBER%", levelNumber.ToString());
			label = label.Replace("%AREA1%", Attribute.AreaLabel1);
			label = label.Replace("%AREA2%", Attribute.AreaLabel2);
			label = label.Replace("%AREA3%", Attribute.AreaLabel3);
		}
		// Race placeholders are replaced only when race details were given; otherwise they stay in
		// the text as written.
		if(raceDetails != null)
		{
			label = label.Replace("%RACE_NAME%", raceDetails.raceName);
			label = label.Replace("%TRACK_NAME%", raceDetails.trackDetails.displayName);
		}
		return label;
	}
}
