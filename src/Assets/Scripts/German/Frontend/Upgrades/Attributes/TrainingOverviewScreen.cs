/*
 * Runs the training screen. It owns the focused attribute, feeds the main panel and every side
 * panel from the driver state, and handles the screen's button messages. Becoming active resets
 * focus to tire training, wires the boost button to this object, then syncs. Start and fast-track
 * clicks send an analytics purchase event, start or finish the upgrade on the focused attribute,
 * save it under the driver's prefs key and resync. Each frame it also clears the driver's recently
 * completed upgrades and saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

    public class TrainingOverviewScreen : BasicScreen
{
    public DriverState driverState;
    public TrainingMainPanel mainPanel;
    public TrainingSidePanel[] sidePanels;

    public UpgradeAttributeState focusedAttribute;

    public CrewChiefHelper crewChiefHelper;

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        if (crewChiefHelper != null)
        {
            crewChiefHelper.SetText("CONVERSATION_TRAINING_01_CREWCHIEF");
        }

        // Focus is reset to tire training on every activation, so the previous selection is not
        // kept.
        focusedAttribute = driverState.AttributeWithType(UpgradeAttributeType.TrainingTires);

        if (mainPanel != null)
        {
            if (mainPanel.boostButton != null)
            {
                mainPanel.boostButton.target = gameObject;
                // The button calls this method by name on the target object, so renaming
                // OnBoostButton means changing this string too.
                mainPanel.boostButton.functionName = "OnBoostButton";
            }
        }

        SyncChildren();
    }

    public override void OnBackButton()
    {
        FrontEnd.ChangeScreen("raceshop");
    }

    [ContextMenu("SyncChildren")]
    private void SyncChildren()
    {
        if (driverState != null)
        {
            // The main panel is synced first. Then each side panel gets its own attribute by type
            // and is marked selected when that attribute is the focused one.
            mainPanel.driverState = driverState;
            mainPanel.attributeBeingModified = focusedAttribute;
            mainPanel.SyncChildren();

            foreach (TrainingSidePanel panel in sidePanels)
            {
                panel.driverState = driverState;
                panel.attribute = driverState.AttributeWithType(panel.attributeType);
                panel.playState = GameState.PlayState;
                // This is a reference comparison, so a panel is selected only when
                // AttributeWithType returns the same object that is held as focused.
                panel.selected = focusedAttribute == panel.attribute;
                panel.SyncChildren();
            }
        }
    }

    void Update()
    {
        // Clear recently completed upgrades that the user should now have seen
        if (GameState != null && GameState.CurrentDriver != null && GameState.CurrentDriver.RecentlyCompletedUpgrades.Count > 0)
        {
            // Clearing and saving happen only when the list is non-empty, so prefs are not written
            // every frame.
            GameState.CurrentDriver.ClearRecentlyCompletedUpgrades();
            GameState.SaveCurrentDriverState();
        }
    }

    public void OnSidePanelClicked(TrainingSidePanel panel)
    {
        focusedAttribute = panel.attribute;
        if (crewChiefHelper != null)
        {
            crewChiefHelper.SetText(focusedAttribute.CrewChiefTextForSpecialisation(UpgradeSpecialisation.Type.General));
        }
        SyncChildren();
    }

    /// <summary>
    /// Fast track spends premium currency and completes the upgrade at once. The product ID is the
    /// attribute type name plus the current General level, e.g. "TrainingTires.2". Both it and the
    /// cost are read before the upgrade changes them.
    /// </summary>
    void OnFastTrackClicked()
    {
        if (Appoxee.instance != null)
        {
            Appoxee.instance.AddTag("hasTrained");
        }

        deltaDNA.DDProductSet upgradeSet = new deltaDNA.DDProductSet();
        upgradeSet.AddItem(mainPanel.attributeBeingModified.attributeType.ToString() + "." + mainPanel.attributeBeingModified.LevelForSpecialisation(UpgradeSpecialisation.Type.General).ToString(), "AttributeUpgrade", 1);

        deltaDNA.DDProductSet setForeBucks = new deltaDNA.DDProductSet();
        setForeBucks.AddVirtualCurrency("eBucks", "PREMIUM", mainPanel.attributeBeingModified.CostToBuy(UpgradeSpecialisation.Type.General));
       
        Dictionary<string, object> trackingEventPurchase = new Dictionary<string, object>() {
            { "transactionName", "Training" },
            { "transactionID", "InGame" },
            { "transactorID", "Player" },
            { "productID", mainPanel.attributeBeingModified.attributeType.ToString() + "." + mainPanel.attributeBeingModified.LevelForSpecialisation(UpgradeSpecialisation.Type.General).ToString() },
            { "transactionType", "PURCHASE" },
            { "productsReceived", upgradeSet.GetAsDict() },
            { "productsSpent", setForeBucks.GetAsDict() }
        };
        Dictionary<string, object> gameParams = new Dictionary<string, object>() { 
            {"purchaseScreen", GameState.FrontEnd.CurrentScreenName}
        };
        // Used to show use of eBucks
        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, "UseBucks", GameState.FrontEnd.CurrentScreenName, mainPanel.attributeBeingModified.CostToBuy(UpgradeSpecialisation.Type.General), "transaction", trackingEventPurchase, gameParams);
            
        // The upgrade is applied only after the analytics event, so the event records the
        // pre-upgrade level and price.
        mainPanel.attributeBeingModified.ImmediateUpgrade(UpgradeSpecialisation.Type.General, false);
        // Persists the attribute under the driver's prefs prefix, which is derived from the play
        // state's prefix.
        mainPanel.attributeBeingModified.SaveToPrefs(Game.DefaultKeyStore, driverState.PrefsKeyPrefix(GameState.PlayState.PrefsKeyPrefix));
        SyncChildren();
    }

    void OnStartTrainingClicked()
    {
        if (Appoxee.instance != null)
        {
            Appoxee.instance.AddTag("hasTrained");
        }

        deltaDNA.DDProductSet upgradeSet = new deltaDNA.DDProductSet();
        upgradeSet.AddItem(mainPanel.attributeBeingModified.attributeType.ToString() + "." + mainPanel.attributeBeingModified.LevelForSpecialisation(UpgradeSpecialisation.Type.General).ToString(), "AttributeUpgrade", 1);
        
        deltaDNA.DDProductSet setForCredits = new deltaDNA.DDProductSet();
        setForCredits.AddVirtualCurrency("Credits", "GRIND", mainPanel.attributeBeingModified.CostToResearch(UpgradeSpecialisation.Type.General));

        Dictionary<string, object> trackingEventPurchase = new Dictionary<string, object>() {
            { "transactionName", "Training" },
            { "transactionID", "InGame" },
            { "transactorID", "Player" },
            { "productID", mainPanel.attributeBeingModified.attributeType.ToString() + "." + mainPanel.attributeBeingModified.LevelForSpecialisation(UpgradeSpecialisation.Type.General).ToString() },
            { "transactionType", "PURCHASE" },
            { "productsReceived", upgradeSet.GetAsDict() },
            { "productsSpent", setForCredits.GetAsDict() }
        };
        // Used to track use of in game currency
        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, "UseCredits", GameState.FrontEnd.CurrentScreenName, mainPanel.attributeBeingModified.CostToResearch(UpgradeSpecialisation.Type.General), "transaction", trackingEventPurchase, null);

        // Starts a timed upgrade lasting the research time. The resync then shows the in-progress
        // pane in place of the offered pane.
        mainPanel.attributeBeingModified.StartUpgrading(UpgradeSpecialisation.Type.General, mainPanel.attributeBeingModified.TimeToResearch(UpgradeSpecialisation.Type.General));
        mainPanel.attributeBeingModified.SaveToPrefs(Game.DefaultKeyStore, driverState.PrefsKeyPrefix(GameState.PlayState.PrefsKeyPrefix));
        SyncChildren();
    }

    void OnBoostButton()
    {
        UpgradeAttributeType pendingType = mainPanel.attributeBeingModified.attributeType;
        // The attribute type is captured before the popup lookup; if no popup is found, nothing
        // happens.
        BoostPurchasePopup popup = BoostPurchasePopup.FindInstance(this.frontEnd);
        if (popup != null)
        {
            popup.Activate(pendingType);
        }
    }

    /// <summary>
    /// Any dismissed popup triggers a resync, so a boost bought in the popup shows on the side
    /// panels.
    /// </summary>
    public override void OnPopupDismissed(BasicPopup popupBeingDismissed)
    {
        SyncChildren();
    }
}
