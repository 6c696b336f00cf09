/*
 * Lets the player pick a tier driver before season play, much like the team select screen. Setup
 * also wires the driver list and bucks popup into the menu. Each activation looks up the bucks
 * popup again and refreshes the menu, and deactivation unloads it.
 */
using UnityEngine;

public class TeirSelectScreen : BasicScreen
{
    public SeasonState seasonState;
    public TeirSelectMenu menu;
    public DriverList drivers;
    public BucksPurchasePopup bucksPopup;
    public ConfirmPopup confirm;
    
    [ContextMenu("Setup")]
    public override void Setup()
    {
        // Run from the context menu; the menu's bucks button gets the popup reference the screen
        // holds at that moment.
        base.Setup();
        menu.driverList = drivers;
        menu.bucksButton.bucksPopup = bucksPopup;
    }

    public override void OnBackButton()
    {
        GameState.ExitPlayMode();
    }

    void OnDriverConfirmed()
    {
        // Confirming with no driver selected does nothing.
        if (menu.currentlySelectedDriver)
        {
            GameState.StartPlayMode(menu.currentlySelectedDriver);
            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Start-Season", menu.currentlySelectedDriver.displayName, 0);
        }
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        // This replaces only the screen's field; the menu's bucks button keeps the reference Setup
        // gave it.
        bucksPopup = frontEnd.FindPopup("BucksPurchasePopup") as BucksPurchasePopup;
        menu.SyncChildren();
    }

    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();
        menu.Unload();
    }
}
