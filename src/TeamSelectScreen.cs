/*
 * Lets the player pick a team driver for season play. The menu is refreshed when the screen
 * becomes active and unloaded when it goes inactive. Confirming with a driver selected starts play
 * mode and logs a season-start event.
 */
using System.Xml.Schema;

using UnityEngine;

public class TeamSelectScreen : BasicScreen
{
    public SeasonState seasonState;
    public TeamSelectMenu menu;
    
    public override void OnBackButton()
    {
        GameState.ExitPlayMode();
    }
    
    void OnDriverConfirmed()
    {
        // Uses Unity's object truth test, false for null or destroyed drivers, so confirming with
        // no selection does nothing.
        if(menu.currentlySelectedDriver)
        {
            GameState.StartPlayMode(menu.currentlySelectedDriver);
            
            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Start-Season",menu.currentlySelectedDriver.displayName,0);
        }
    }
    
    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        menu.SyncChildren();
    }
    
    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();
        menu.Unload();
    }
}
