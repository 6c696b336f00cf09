/*
 * Collects a driver name and an optional team name, saves both through GameState, then runs the
 * completion that was passed to ChangeToScreen. ChangeToScreen is how the completion gets stored.
 * If the front end has no such screen, the completion runs straight away.
 */
using UnityEngine;

/// <summary>
/// Asks a new player for their driver's (and team's) name after the first tutorial race, then hands back to the
/// tutorial results flow through the completion function.
/// </summary>
public class NameEntryScreen : BasicScreen
{
    public const string kScreenName = "name.entry";
    /// <summary>
    /// Used when the team field is left blank; the driver name has no such fallback.
    /// </summary>
    private const string kDefaultTeamName = "Team ELBETIA";

    public UIInput driverNameInput;
    public UIInput teamNameInput;
    public MenuButton2 confirmButton;

    private TutorialResultsScreen.CompletionFunction onCompleted;

    public static void ChangeToScreen(FrontEnd frontEnd, TutorialResultsScreen.CompletionFunction completion)
    {
        NameEntryScreen screen = frontEnd.FindScreen(kScreenName) as NameEntryScreen;
        if (screen != null)
        {
            // Stored before the screen change, so it is in place when the player confirms.
            screen.onCompleted = completion;
            frontEnd.ChangeScreen(screen.name);
        }
        else
        {
            DebugOut.LogError("No name entry screen (\"" + kScreenName + "\"); keeping the default name");
            if (completion != null)
            {
                completion();
            }
        }
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        if (driverNameInput != null)
        {
            // Both fields start empty on each activation, so earlier text never carries over.
            driverNameInput.text = string.Empty;
        }

        if (teamNameInput != null)
        {
            teamNameInput.text = string.Empty;
        }
    }

    private string DriverName
    {
        get { return (driverNameInput != null) ? driverNameInput.text.Trim() : string.Empty; }
    }

    private string TeamName
    {
        get
        {
            string teamName = (teamNameInput != null) ? teamNameInput.text.Trim() : string.Empty;
            return (teamName.Length > 0) ? teamName : kDefaultTeamName;
        }
    }

    void OnConfirmButton()
    {
        // A blank or all-space driver name only plays an error sound and leaves the screen open.
        if (DriverName.Length == 0)
        {
            AudioController.PlayEvent("SFX_ERROR");
            return;
        }

        GameState.SetDriverAndTeamName(DriverName, TeamName);

        // Cleared before running, so a second confirm press cannot run the completion twice.
        TutorialResultsScreen.CompletionFunction completion = onCompleted;
        onCompleted = null;

        if (completion != null)
        {
            completion();
        }
    }
}
