using UnityEngine;

/// <summary>
/// The pre-race map: the first screen of a race weekend. Coming here from the pre-race setup starts the weekend
/// (energy spent, boosts consumed, the weekend seeded); the track's map is shown behind it. Going on takes the player
/// to the infield garage for tuning. A weekend saved in its PreSetup phase is restored to this screen ("map.screen").
/// </summary>
public class MapScreen : BasicScreen
{
    public TuningScreen tuningScreen;

    public UILabel raceNameLabel;
    public UILabel trackNameLabel;
    public UILabel lapsLabel;
    public UITexture raceLogo;

    /// <summary>
    /// Start the race weekend for the current race and show the map
    /// </summary>
    public void TransitionToScreen()
    {
        GameState.StartNewRaceWeekend(true, true, null);

        frontEnd.ChangeScreen(name);
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        frontEnd.EnableMapBackdrop(true);

        SyncChildren();
    }

    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();

        frontEnd.EnableMapBackdrop(false);
    }

    private void SyncChildren()
    {
        RaceDetails raceDetails = (GameState.RaceWeekend != null) ? GameState.RaceWeekend.RaceDetails : null;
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
            lapsLabel.text = StringDB.Get("STANDINGS_RACE_LAPS").Replace("%LAPS%", ((int)raceDetails.m_numberofLaps).ToString());
        }

        if (raceLogo != null)
        {
            raceLogo.mainTexture = raceDetails.RaceLogo;
        }
    }

    // Go on to the infield garage and tuning
    void OnContinueButton()
    {
        if (tuningScreen == null)
        {
            tuningScreen = frontEnd.FindScreen("tuning.stages") as TuningScreen;
        }

        if (tuningScreen != null)
        {
            tuningScreen.TransitionToScreen();
        }
        else
        {
            DebugOut.LogError("No tuning screen to go on to from the map");
        }
    }
}
