/*
 * Upgrade overview screen: a scroll pane of attribute panels, plus a lower pane that details the
 * pane currently in view. Activation does one of two things. If tutorial 2 still needs the initial
 * upgrade, it starts that tutorial step; otherwise it offers one affordable part upgrade, at most
 * once per race. Develop and import purchases are reported to analytics, applied through GameState
 * and followed by a resync. Pane or focus changes only refresh the lower pane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UpgradeOverviewScreen : BasicScreen
{
	/// <summary>
	/// Name FrontEnd uses to look this screen up in Find.
	/// </summary>
	private const string kScreenName = "upgrade.overview";
	
    public DriverState driverState;
    public FixedWidthScrollPane scrollPane;
    public UpgradeOverviewAttributePanel[] attributePanels;
    public UpgradeOverviewLowerPane lowerPane;
    
    public CrewChiefHelper crewChiefHelper;
    
    [ContextMenu("Setup")]
    public override void Setup()
    {
        base.Setup();
        // Order of collection sets each panel's paneIndex in SyncChildren.
        attributePanels = IterationTools.FindInChildren<UpgradeOverviewAttributePanel>(gameObject).ToArray();
    }

    
    /// <summary>
    /// Null until a suggestion is shown; compared with CurrentRaceID to suppress repeats.
    /// </summary>
    int? raceNumberWhenWeLastSuggestedAnUpgrade = null;
    /// <summary>
    /// In a tutorial, returns the negated tutorial number, so tutorial 2 gives -2, apart from race
    /// number 2.
    /// </summary>
    int CurrentRaceID
    {
        get
        {
            if(GameState.PlayState.TutorialInProgress != null)
            {
                return -GameState.PlayState.TutorialInProgress.Value;
            }
            else
            {
                return GameState.CurrentRaceDetails.raceNumber;
            }
        }
    }

    /// <summary>
    /// Records whether this visit opened with the initial upgrade still owed; SyncChildren uses it
    /// to flash the back button once the upgrade is bought.
    /// </summary>
    bool neededToPurchaseInitialUpgrade = false;
    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        
        if(driverState != null)
        {
            if (RequireInitialUpgradeBePurchased && !driverState.InitialUpgradePurchased)
            {
                neededToPurchaseInitialUpgrade = true;
                Game.TriggerTutorialPopupWithLines("TUTORIAL3_B", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
            }
            else
            {
                neededToPurchaseInitialUpgrade = false;
                // The race is recorded only when a suggestion is actually made, so a later visit
                // in the same race can still suggest once something becomes affordable.
                if(raceNumberWhenWeLastSuggestedAnUpgrade != CurrentRaceID)
                {
                    IList<UpgradeMechanics.UpgradeablePart> affordableParts = GetAffordableParts();
					if(affordableParts.Count > 0)
					{
                        raceNumberWhenWeLastSuggestedAnUpgrade = CurrentRaceID;
                        // Only the first affordable part in the track's list is suggested.
                        SuggestPartUpgrade(driverState, affordableParts[0], this.GameState.CurrentRaceDetails);
					}
                }
                else
                {
                    DebugOut.Log("Suppressing upgrade suggestion as we've already shown one for race #" + CurrentRaceID);
                }
            }
        }
        
        // Panels are synced before snapping, so pane 0 is current when the lower pane next
        // updates.
        SyncChildren();
        
        if(scrollPane != null)
        {
            scrollPane.SnapToPane(0);
        }
    }

    private bool RequireInitialUpgradeBePurchased
    {
        // Comparing the nullable tutorial number with 2 is false when no tutorial runs.
        get { return GameState.PlayState.TutorialInProgress == 2; }
    }

    public override void OnBackButton()
    {
        FrontEnd.ChangeScreen("raceshop");
    }

    [ContextMenu("SyncChildren")]
    void SyncChildren()
    {
        if(driverState != null)
        {
            foreach(UpgradeOverviewAttributePanel panel in attributePanels)
            {
                // While the initial upgrade is owed, only the panel for kInitialUpgradeAttribute
                // flashes and highlights; once it is bought, all three flags are cleared on every
                // panel.
                if (RequireInitialUpgradeBePurchased && !driverState.InitialUpgradePurchased)
                {
                    panel.flashTitle =
                        panel.highlightTitle =
                            panel.highlightInitialUpgrade = panel.attributeType == DriverState.kInitialUpgradeAttribute;
                }
                else
                {
                    panel.flashTitle = 
                        panel.highlightTitle =
                        panel.highlightInitialUpgrade = false;
                }

                // Position in attributePanels, used for the "n/count" label.
                panel.paneIndex = Array.IndexOf(attributePanels, panel);
                panel.paneCount = attributePanels.Length;
                panel.driverState = driverState;
                // This screen always shows upgrade potential and allows locked specialisations to
                // be chosen, whatever a panel was set to before.
                panel.showUpgradePotential = true;
                panel.allowSelectionOfLockedSpecialisations = true;               
                panel.SyncChildren();               
            }
        }

        // True only after the owed initial upgrade has been bought during this visit; flashing the
        // back button points the player onward.
        if (neededToPurchaseInitialUpgrade && driverState.InitialUpgradePurchased)
        {
            if(frontEnd.statusBarUI != null)
            {
                frontEnd.statusBarUI.flashBackButton = true;
                frontEnd.statusBarUI.SyncChildren();
            }
        }
        
        SyncLowerPane();
    }

    /// <summary>
    /// Stops the back-button flash before the screen leaves, so it does not carry over to other
    /// screens.
    /// </summary>
    protected override void OnBecameInactive()
    {
        if(frontEnd.statusBarUI != null)
        {
            frontEnd.statusBarUI.flashBackButton = false;
            frontEnd.statusBarUI.SyncChildren();
        }
        base.OnBecameInactive();
    }

    void SyncLowerPane()
    {
        // Skipped when there is no lower pane or the current index has no matching panel.
        if(lowerPane != null && CurrentAttributePane != null)
        {
            lowerPane.attribute = CurrentAttributePane.Attribute;
            lowerPane.specialisation = CurrentAttributePane.focusedSpecialisation;
            lowerPane.SyncChildren();
        }
    }
    
    UpgradeOverviewAttributePanel CurrentAttributePane
    {
        get
        {
            if(scrollPane != null)
            {
                int currentIndex = scrollPane.currentPane;
                // The index is checked only against the upper bound.
                if(currentIndex < attributePanels.Length)
                {
                    return attributePanels[currentIndex];
                }
            }
            
            return null;
        }
    }

    void Update()
    {
        if(GameState != null && GameState.CurrentDriver != null)
        {
            // While this screen is open, upgrade-complete notices are cleared and saved; the save
            // runs only on frames where there was something to clear.
            if(GameState.CurrentDriver.RecentlyCompletedUpgrades.Count > 0)
            {
                GameState.CurrentDriver.ClearRecentlyCompletedUpgrades();
                GameState.SaveCurrentDriverState(); //should save out the fact that we've dismissed upgrade notifications
            }
        }
    }
    
    /// <summary>
    /// The analytics event is built before StartResearching, so it records the level and research
    /// cost before the state changes. The product ID reads "attributeType.specialisation.level".
    /// The event is skipped when there is no analytics instance; the research still starts.
    /// </summary>
    public void OnDevelopPurchased(UpgradeAttributeState attribute, UpgradeSpecialisation.Type focusedSpecialisation)
    {
        Debug.Log("UpgradeOverviewScreen.OnDevelopPurchased");
        
        if (Analytics.S_Instance() != null)
        {
			
            deltaDNA.DDProductSet productsReceived = new deltaDNA.DDProductSet();
			productsReceived.AddItem(attribute.attributeType.ToString() + "." + focusedSpecialisation.ToString() + "." + attribute.LevelForSpecialisation(focusedSpecialisation), "AttributeUpgrade", 1);
			
            deltaDNA.DDProductSet pmProductsSpent = new deltaDNA.DDProductSet();
			pmProductsSpent.AddVirtualCurrency( "Credits", "GRIND", attribute.CostToResearch(focusedSpecialisation));

            Dictionary<string, object> transactionParams = new Dictionary<string, object>() {
                {"transactionName","UpgradeAttribute"},
                {"transactionID","InGame"},
                {"transactorID","Player"},
                {"productID",(attribute.attributeType.ToString() + "." + focusedSpecialisation.ToString() + "." + attribute.LevelForSpecialisation(focusedSpecialisation))},
                {"transactionType","PURCHASE"},
                {"productsReceived", productsReceived.GetAsDict() },
                {"productsSpent", pmProductsSpent.GetAsDict() }
            };
            
            var contextForEvent = new Dictionary<string, object>() {
                { "purchaseScreen", GameState.FrontEnd.CurrentScreenName }
            };

            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, "UseCredits", GameState.FrontEnd.CurrentScreenName, attribute.CostToResearch(focusedSpecialisation), "transaction", transactionParams, contextForEvent);
        }

        // Starts research and is followed by a resync, so the panels show the new state at once.
        GameState.StartResearching(Game.DefaultKeyStore, driverState, attribute, focusedSpecialisation);
        SyncChildren();
    }
    
    /// <summary>
    /// Same as OnDevelopPurchased, but it records premium currency at CostToBuy and buys the
    /// upgrade outright through PurchaseUpgrade.
    /// </summary>
    public void OnImportPurchased(UpgradeAttributeState attribute, UpgradeSpecialisation.Type focusedSpecialisation)
    {
        Debug.Log("UpgradeOverviewScreen.OnImportPurchased");

        if (Analytics.S_Instance() != null)
        {
			
            deltaDNA.DDProductSet productsReceived = new deltaDNA.DDProductSet();
			productsReceived.AddItem(attribute.attributeType.ToString() + "." + focusedSpecialisation.ToString() + "." + attribute.LevelForSpecialisation(focusedSpecialisation), "AttributeUpgrade", 1);
			
            deltaDNA.DDProductSet pmProductsSpent = new deltaDNA.DDProductSet();
			pmProductsSpent.AddVirtualCurrency( "eBucks", "PREMIUM", attribute.CostToBuy(focusedSpecialisation));

            Dictionary<string, object> transactionParams = new Dictionary<string, object>() {
                {"transactionName","UpgradeAttribute"},
                {"transactionID","InGame"},
                {"transactorID","Player"},
                {"productID",(attribute.attributeType.ToString() + "." + focusedSpecialisation.ToString() + "." + attribute.LevelForSpecialisation(focusedSpecialisation))},
                {"transactionType","PURCHASE"},
                {"productsReceived", productsReceived.GetAsDict() },
                {"productsSpent", pmProductsSpent.GetAsDict() }
            };
            
            var contextForEvent = new Dictionary<string, object>() {
                { "purchaseScreen", GameState.FrontEnd.CurrentScreenName }
            };

            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, "UseBucks", GameState.FrontEnd.CurrentScreenName, attribute.CostToBuy(focusedSpecialisation), "transaction", transactionParams, contextForEvent);
        }

        // Captured before the purchase, so the check below fires only when this purchase is the
        // one that set InitialUpgradePurchased.
        bool onInitialTutorialStep = (driverState.InitialUpgradePurchased == false);

        GameState.PurchaseUpgrade(Game.DefaultKeyStore, driverState, attribute, focusedSpecialisation);

        if (this.RequireInitialUpgradeBePurchased && onInitialTutorialStep && driverState.InitialUpgradePurchased)
        {
            // Moves tutorial 2 on to its next popup.
            Game.TriggerTutorialPopupWithLines("TUTORIAL3_C", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
        }

        SyncChildren();
    }
    
    /// <summary>
    /// Points the lower pane at whichever attribute pane is now current.
    /// </summary>
    void OnCurrentPaneChanged()
    {
        SyncLowerPane();
    }
    
    /// <summary>
    /// The arguments are ignored; the lower pane reads the current pane's attribute and focus.
    /// </summary>
    public void OnFocusedSpecialisationChanged(UpgradeAttributeState attribute, UpgradeSpecialisation.Type focusedSpecialisation)
    {
        SyncLowerPane();
    }
    
    public void OnUpgradeComplete()
    {
        SyncChildren();
    }
	
	public static UpgradeOverviewScreen Find(FrontEnd frontEnd)
	{       
	    return frontEnd.FindScreen(kScreenName) as UpgradeOverviewScreen;
	}

    /// <summary>
    /// Returns an empty list while a part upgrade is in progress. Otherwise it returns the parts
    /// the driver should upgrade for the current track, keeping only those the player's credits can
    /// cover.
    /// </summary>
    IList<UpgradeMechanics.UpgradeablePart> GetAffordableParts()
	{
        DriverState driver = GameState.CurrentDriver;
        if (driver.PartUpgradeInProgress)
        {
            return new List<UpgradeMechanics.UpgradeablePart>();
        }

        RaceDetails raceDetails = GameState.CurrentRaceDetails;
	    List<UpgradeMechanics.UpgradeablePart> partsToImprove = new List<UpgradeMechanics.UpgradeablePart>(driver.PartsToUpgradeForTrack(raceDetails.trackDetails));
	    return partsToImprove.FindAll(delegate(UpgradeMechanics.UpgradeablePart part)
	                                       {
	                                           return part.Attribute.CanAffordUpgrade(0, GameState.PlayState.PlayerCredits, part.Specialisation);
	                                       });

		
	}
	
	/// <summary>
	/// Count of affordable part upgrades for the current track; 0 while a part upgrade is running.
	/// </summary>
	public int CheckForAffordableUpgrades()
	{
        DriverState driver = GameState.CurrentDriver;
        if (driver.PartUpgradeInProgress)
        {
            return 0;
        }
      
        IList<UpgradeMechanics.UpgradeablePart> purchasableParts = GetAffordableParts();
        
        return purchasableParts.Count;
    }

    /// <summary>
    /// Does nothing until the initial upgrade is bought, so it never competes with the tutorial.
    /// Without the popup it only writes a log line.
    /// </summary>
    void SuggestPartUpgrade(DriverState driver, UpgradeMechanics.UpgradeablePart part, RaceDetails raceDetails)
    {
        if (driver.InitialUpgradePurchased)
        {
            UpgradeSuggestionPopup popup = frontEnd.FindPopup("UpgradeSuggestionPopup") as UpgradeSuggestionPopup;
            if (popup != null)
            {
                popup.Show(driver, part, raceDetails);
            }
            else
            {
                Debug.Log(string.Format("You should totally buy the {0} {1}", part.Attribute.TitleForSpecialisation(part.Specialisation), part.Attribute.Type.displayName));
            }
        }
    }

    /// <summary>
    /// Shows the crew chief text for the focused specialisation on the pane in view, through the
    /// tutorial popup.
    /// </summary>
    void OnCrewChiefTapped()
    {
        TutorialPopup popup = TutorialPopup.FindInstance(frontEnd);
        if(popup != null)
        {
            popup.TriggerWithLines(CurrentAttributePane.Attribute.CrewChiefTextForSpecialisation(CurrentAttributePane.focusedSpecialisation));
        }
    }
}
