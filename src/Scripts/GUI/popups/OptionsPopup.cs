/*
 * Builds the options menu for the current game mode and runs the reset flows. On activation,
 * season mode hides the season, career and name buttons; career or tutorial mode shows only the
 * name button; any other mode shows the season and career buttons. A reset goes through the shared
 * confirmPopup: a confirm sends OnResetCareerConfirmed or OnResetSeasonConfirmed back here by
 * name. That handler resets the state and shows a completion message, and acknowledging it returns
 * to the main screen.
 */
using UnityEngine;

public class OptionsPopup : BasicPopup
{
    public ConfirmPopup confirmPopup;
    public MenuButton2 seasonButton;
    public MenuButton2 careerButton;
    public MenuButton2 nameButton;
    public UIGrid grid;
    public UILabel revisionLabel;

    private bool showSeasonButton = true;
    private bool showCareerButton = true;
    private bool showNameButton = true;

    protected override void OnBecameActive()
    {
        DebugOut.Log("Making active!");
        if (GameState != null)
		{
			if (GameState.InSeasonMode)
            {
                showSeasonButton = false;
                showCareerButton = false;
                showNameButton = false;
            }
            else if (GameState.InCareerMode || GameState.InTutorialMode)
			{
				showSeasonButton = false;
                showCareerButton = false;
				showNameButton = true;
			}
			else
            {
                showSeasonButton = true;
                showCareerButton = true;
				showNameButton = false;
			}

			if (seasonButton != null)
            {
                // Locked reflects whether there is a season to reset, which matches the Started
                // check in OnResetSeasonButtonClick.
                seasonButton.locked = !GameState.Profile.seasonState.Started;
				seasonButton.enabled = showSeasonButton;
				seasonButton.gameObject.SetActive(showSeasonButton);
                seasonButton.SyncChildren();
            }

            if (careerButton != null)
            {
                careerButton.locked = !GameState.Profile.careerState.Started;
                careerButton.enabled = showSeasonButton;
                careerButton.gameObject.SetActive(showSeasonButton);
                careerButton.SyncChildren();
            }

			if (nameButton != null)
			{
                nameButton.locked = !GameState.Profile.careerState.Started;
				nameButton.enabled = showNameButton;
				nameButton.gameObject.SetActive(showNameButton);
				nameButton.SyncChildren();
			}

            // Repositions after the visibility changes so hidden buttons don't leave gaps in the
            // grid.
            grid.Reposition();
		} 
		else 
		{
			DebugOut.LogError("No game state!!");
		}

        // Runs even when GameState is null, after only logging the error.
        revisionLabel.text = "r" + MainMenuScreen.BUILD_REVISION;
    }

    private void OnResetCareerButtonClick()
    {
        // Only a started career can be reset; otherwise the click does nothing.
        if (GameState.Profile.careerState.Started)
        {
            confirmPopup.BringUpDialog("RESET_CAREER_CONFIRM_PROMPT", gameObject, "OnResetCareerConfirmed");
            frontEnd.PushPopup(confirmPopup.name);
        }
    }

    private void OnResetSeasonButtonClick()
    {
        if (GameState.Profile.seasonState.Started)
        {
            confirmPopup.BringUpDialog("RESET_SEASON_CONFIRM_PROMPT", gameObject, "OnResetSeasonConfirmed");
            frontEnd.PushPopup(confirmPopup.name);
        }
    }

    private void OnResetCareerConfirmed()
    {
        GameState.ResetCareer();
        // Reuses the same confirmPopup for the completion notice, which targets
        // OnResetAcknowledged.
        confirmPopup.BringUpMessage("RESET_COMPLETED", gameObject, "OnResetAcknowledged");
    }

    private void OnResetSeasonConfirmed()
    {
        GameState.ResetSeason();
        confirmPopup.BringUpMessage("RESET_COMPLETED", gameObject, "OnResetAcknowledged");
    }

    private void OnResetAcknowledged()
    {
        // Closes one popup before switching to the main screen.
        frontEnd.DismissPopup();
        frontEnd.ChangeScreen("main");
    }

    private void OnNameButttonClicked()
    {
        frontEnd.PushPopup("NameChangePopup");
    }

    private void OnAudioButtonClick()
    {
        frontEnd.PushPopup("AudioOptionsPopup");
    }

    private void OnOptionsButtonClick()
    {
        frontEnd.PushPopup("OptionsPopup");
    }
} 
