/*
 * Post-race standings screen. On activation it copies the game data, race index and season from
 * the game state and feeds the race details panel. It then titles the race, clears the selection,
 * resets the main panel and calls SyncChildren to push state to the subpanels. Selecting a driver
 * in the main list shows the driver details panel instead of the race details panel, and clearing
 * the selection reverses this. OnContinue leads to the season victory screen after the season's
 * last race, and to the race shop otherwise.
 */
using UnityEngine;

public class PostRaceStandingsScreen : BasicScreen
{
    public bool allowLastRace;

    public StandingsMainPanel mainPanel;

    public GameData gameData;
    public int raceIndex;
    public int seasonNumber;
    public DriverState selectedDriver;

    public StandingsDriverDetailsPanel detailsPanel;
    public StandingsRaceDetailsPanel raceDetailsPanel;
    public UILabel raceLabel;

    // Use this for initialization
    public void Awake()
    {
        if (mainPanel != null && detailsPanel != null)
        {
            // Wired only when both panels exist. The handler reads mainPanel.SelectedDriver rather
            // than the delegate argument, then resyncs.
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

        if (GameState != null && GameState.PlayState != null)
        {
            gameData = GameState.Data;
            raceIndex = GameState.PlayState.CurrentRace;
            seasonNumber = GameState.PlayState.CurrentSeason;
        }

        if (raceDetailsPanel != null)
        {
            raceDetailsPanel.playState = GameState.PlayState;
            raceDetailsPanel.driverManager = GameState.driverManager;
            raceDetailsPanel.raceDetails = CurrentRaceDetails;

            raceDetailsPanel.SyncChildren();
        }

        // The selection is cleared before mainPanel.Reset, so every activation starts with no
        // driver chosen and the race details showing.
        selectedDriver = null;

        if (raceLabel != null && CurrentRaceDetails != null)
        {
            // Replaces the %RACE_NUMBER% token in the localized title with the race's number.
            raceLabel.text = StringDB.Get("RACE_TITLE").Replace("%RACE_NUMBER%", CurrentRaceDetails.raceNumber.ToString());
        }

        mainPanel.Reset(selectedDriver);
        SyncChildren();
    }

    public override void OnBackButton()
    {
        base.OnBackButton();
    }

    void OnContinue()
    {
        if (GameState.CurrentRaceIsLastOfSeason)
        {
            frontEnd.ChangeScreen("season.victory");
        }
        else
        {            
            GameState.ProgressToRaceShop();
        }
    }

    [ContextMenu("Setup")]
    public override void Setup()
    {
        base.Setup();

        if (mainPanel != null)
        {
            mainPanel.Setup(GameState);
        }
    }

    RaceDetails CurrentRaceDetails
    {
        get
        {
            // Needs gameData assigned (OnBecameActive copies it from GameState) and raceIndex
            // within races.
            return gameData.races[raceIndex];
        }
    }

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
		if (mainPanel != null)
		{
            mainPanel.gameData = gameData;
            mainPanel.raceIndex = raceIndex;
            mainPanel.seasonNumber = seasonNumber;
            // The player's driver comes from GameState on every sync, not from a stored field.
            mainPanel.playerDriver = GameState.CurrentDriver;
			mainPanel.SyncChildren();
		}

        if (detailsPanel != null)
        {
            if (selectedDriver != null)
            {
                detailsPanel.gameObject.SetActive(true);
                detailsPanel.driverState = selectedDriver;
                detailsPanel.SyncChildren();
            }
            else
            {
                detailsPanel.gameObject.SetActive(false);
            }
        }

        if (raceDetailsPanel != null)
        {
            // The race details panel shows only while nothing is selected and game data exists, so
            // it and the details panel alternate.
            if (selectedDriver == null && GameState != null && GameState.Data != null)
            {
                raceDetailsPanel.gameObject.SetActive(true);
                raceDetailsPanel.SyncChildren();
            }
            else
            {
                raceDetailsPanel.gameObject.SetActive(false);
            }
        }
    }
}
