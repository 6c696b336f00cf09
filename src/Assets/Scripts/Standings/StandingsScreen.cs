/*
 * Shows the season standings with either the selected driver's details or one race's details,
 * never both. ChangeToScreen sets the return target and switches to this screen, and
 * OnBecameActive hands the game state to the panels and picks the race to start from. A selection
 * in the standings list or a race picked in the season browser updates selectedDriver and redraws
 * through SyncChildren. Back goes to returnScreen when set, else to returnScreenName.
 */
using UnityEngine;

/// <summary>
/// The season standings, reached from the race shop's lower bar, the pre-tuning garage and after each race.
/// Shows the standings list, the selected driver's details or, with no driver selected, the race picked in the
/// season browser. Back returns to the screen that opened it.
/// </summary>
public class StandingsScreen : BasicScreen
{
    public const string kScreenName = "standings";

    // Whether the season browser may go back to the race just run
    public bool allowLastRace;

    // Where the back button goes: a screen set by the caller, else a screen id
    public BasicScreen returnScreen;
    public string returnScreenName = "raceshop";

    public StandingsMainPanel mainPanel;
    public StandingsDriverDetailsPanel detailsPanel;
    public StandingsRaceDetailsPanel raceDetailsPanel;
    public SeasonBrowser seasonBrowser;

    private DriverState selectedDriver;

    /// <summary>
    /// returnScreen is cleared here because OnBackButton prefers it over returnScreenName, so a
    /// screen object left by an earlier caller would otherwise win.
    /// </summary>
    public static void ChangeToScreen(FrontEnd frontEnd, bool allowLastRace, string returnScreenName)
    {
        StandingsScreen screen = frontEnd.FindScreen(kScreenName) as StandingsScreen;
        if (screen != null)
        {
            screen.allowLastRace = allowLastRace;
            screen.returnScreen = null;
            screen.returnScreenName = returnScreenName;
            frontEnd.ChangeScreen(screen.name);
        }
        else
        {
            DebugOut.LogError("No standings screen (\"" + kScreenName + "\") to change to");
        }
    }

    void Awake()
    {
        if (mainPanel != null && mainPanel.listControl != null)
        {
            // Subscribed once, in Awake. The handler ignores its argument and reads the list's
            // interestingDriver through mainPanel.SelectedDriver, then redraws so the details
            // panel and race panel swap over.
            mainPanel.listControl.SelectionChanged +=
                delegate(DriverState newlySelectedDriver)
                {
                    selectedDriver = mainPanel.SelectedDriver;
                    SyncChildren();
                };
        }
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        // Each activation starts with no driver selected, so the race details are what shows
        // first.
        selectedDriver = null;

        if (GameState != null && GameState.PlayState != null)
        {
            // With allowLastRace the browser starts one race back: CurrentRace 5 gives 4.
            // CurrentRace 0 stays at 0, since there is no earlier race.
            int firstRace = GameState.PlayState.CurrentRace;
            if (allowLastRace && firstRace > 0)
            {
                firstRace--;
            }

            if (mainPanel != null)
            {
                mainPanel.gameData = GameState.Data;
                // The main panel's title always uses the current race, even when the browser
                // starts one race earlier.
                mainPanel.raceIndex = GameState.PlayState.CurrentRace;
                mainPanel.seasonNumber = GameState.PlayState.CurrentSeason;
                mainPanel.playerDriver = GameState.CurrentDriver;
                mainPanel.Reset(null);
            }

            if (raceDetailsPanel != null)
            {
                raceDetailsPanel.playState = GameState.PlayState;
                raceDetailsPanel.driverManager = GameState.driverManager;
            }

            // The season browser's own race panel names the winners the same way
            if (seasonBrowser != null && seasonBrowser.raceInfoPanel != null)
            {
                seasonBrowser.raceInfoPanel.playState = GameState.PlayState;
                seasonBrowser.raceInfoPanel.driverManager = GameState.driverManager;
            }

            // When firstRace is not below the number of races, neither the browser nor the race
            // panel is given a race, and the race panel keeps its previous raceDetails.
            if (seasonBrowser != null && GameState.Data != null && firstRace < GameState.Data.races.Length)
            {
                seasonBrowser.gameData = GameState.Data;
                seasonBrowser.raceIndex = firstRace;
                seasonBrowser.seasonNumber = GameState.PlayState.CurrentSeason;
                seasonBrowser.Reset();
                seasonBrowser.StartBrowsing(firstRace);
            }
            else if (raceDetailsPanel != null && GameState.Data != null && firstRace < GameState.Data.races.Length)
            {
                raceDetailsPanel.raceDetails = GameState.Data.races[firstRace];
            }
        }

        SyncChildren();
    }

    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();

        if (seasonBrowser != null)
        {
            // The browser is unloaded whenever the screen is left; OnBecameActive sets it up
            // again.
            seasonBrowser.Unload();
        }
    }

    public void OnRaceBrowserSelectedNewRace(RaceDetails raceDetails)
    {
        // Picking a race drops the driver selection, so SyncChildren shows the race panel in place
        // of the driver details.
        selectedDriver = null;

        if (raceDetailsPanel != null)
        {
            raceDetailsPanel.raceDetails = raceDetails;
        }

        SyncChildren();
    }

    public override void OnBackButton()
    {
        string screenName = (returnScreen != null) ? returnScreen.name : returnScreenName;
        // returnScreen serves one back press only; afterwards back falls to returnScreenName
        // unless a caller sets returnScreen again.
        returnScreen = null;

        frontEnd.ChangeScreen(screenName);
    }

    void OnContinue()
    {
        // Continue leaves the screen the same way as the back button.
        OnBackButton();
    }

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        if (mainPanel != null)
        {
            mainPanel.SyncChildren();
        }

        if (detailsPanel != null)
        {
            // The two panels are exclusive: driver details while a driver is selected, race
            // details otherwise.
            detailsPanel.gameObject.SetActive(selectedDriver != null);
            if (selectedDriver != null)
            {
                detailsPanel.driverState = selectedDriver;
                detailsPanel.SyncChildren();
            }
        }

        if (raceDetailsPanel != null)
        {
            raceDetailsPanel.gameObject.SetActive(selectedDriver == null);
            if (selectedDriver == null)
            {
                raceDetailsPanel.SyncChildren();
            }
        }
    }
}
