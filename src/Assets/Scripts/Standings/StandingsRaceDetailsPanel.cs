/*
 * Fills the race panel's labels and logo from raceDetails each time SyncChildren is called, so the
 * caller sets raceDetails (and, for the winner line, playState and driverManager) first. The
 * winner text comes from the play state's record of previous winners, which gives a driver number
 * that is then looked up in the driver manager.
 */
using UnityEngine;

/// <summary>
/// Details of one race of the season for the standings screens: its name, track, length and logo,
/// and its winner once it has been run.
/// </summary>
public class StandingsRaceDetailsPanel : MonoBehaviour
{
    public IPlayState playState;
    public DriverManager driverManager;
    public RaceDetails raceDetails;

    public UILabel raceNameLabel;
    public UILabel trackNameLabel;
    public UILabel lapsLabel;
    public UILabel winnerLabel;
    public UITexture raceLogo;

    [ContextMenu("Sync Children")]
    public void SyncChildren()
    {
        // With no race set, every label and the logo keep whatever they showed before.
        if (raceDetails == null)
        {
            return;
        }

        if (raceNameLabel != null)
        {
            raceNameLabel.mPreLocalised = true;
            raceNameLabel.text = StringDB.Get(raceDetails.raceName);
        }

        if (trackNameLabel != null && raceDetails.trackDetails != null)
        {
            trackNameLabel.mPreLocalised = true;
            trackNameLabel.text = StringDB.Get(raceDetails.trackDetails.displayName);
        }

        if (lapsLabel != null)
        {
            lapsLabel.mPreLocalised = true;
            // The lap count goes through an int cast, so the label shows a whole number in place
            // of %LAPS%.
            lapsLabel.text = StringDB.Get("STANDINGS_RACE_LAPS").Replace("%LAPS%", ((int)raceDetails.m_numberofLaps).ToString());
        }

        if (raceLogo != null)
        {
            raceLogo.mainTexture = raceDetails.RaceLogo;
        }

        if (winnerLabel != null)
        {
            winnerLabel.mPreLocalised = true;
            winnerLabel.text = WinnerText;
        }
    }

    private string WinnerText
    {
        get
        {
            // playState is only an interface here; the winner can be named only when it is the
            // concrete PlayState, and any other implementation gives the not-run text.
            PlayState state = playState as PlayState;
            if (state != null && driverManager != null)
            {
                int winnerNumber = state.PreviousWinnerForRaceNumber(raceDetails.raceNumber);
                // A negative number means no winner is recorded for that race; that case and a
                // driver number the manager doesn't know both fall through to the not-run text.
                if (winnerNumber >= 0)
                {
                    DriverState winner = driverManager.GetDriverByNumber(winnerNumber);
                    if (winner != null)
                    {
                        return StringDB.Get("STANDINGS_RACE_WINNER").Replace("%DRIVER%", winner.DisplayName);
                    }
                }
            }

            return StringDB.Get("STANDINGS_RACE_NOT_RUN");
        }
    }
}
