/*
 * On activation, shows the first-infield-garage tutorial popup if the profile has not seen it yet,
 * and shows the standings button only when there are standings to display.
 */
using UnityEngine;

public class PreTuningScreen : BasicScreen
{
    public UserProfile userProfile;
    public StandingsScreen standingsScreen;
    public MenuButton2 standingsButton;

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        if (userProfile != null && !GameState.Profile.TutorialAlreadySeen("CONVERSATION_FIRSTINFIELDGARAGE"))
        {
            Game.TriggerTutorialPopupWithLines("CONVERSATION_FIRSTINFIELDGARAGE") ;
        }
        if(standingsButton != null)
        {
            standingsButton.gameObject.SetActive( GameState.PlayState.HaveStandingsToShow );
        }
    }
    
    void OnStandingsButton()
    {
        // Before switching by name, the standings screen is allowed to show the last race and is
        // told to come back to this screen.
        standingsScreen.allowLastRace = true ;
        standingsScreen.returnScreen = this;
        frontEnd.ChangeScreen(standingsScreen.name);
    }

    void OnStartTuningButton()
    {
    }
}
