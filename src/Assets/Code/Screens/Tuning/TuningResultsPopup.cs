/*
 * Shows the crew chief's verdict after tuning and lets the player either rewind tuning or go on to
 * qualifying. Activation sets two flags that decide which buttons and text appear. On the first
 * tutorial race, the first Continue press only acknowledges the result, which reveals the rewind
 * button and a different crew chief line, and a second press starts qualifying. Rewinding and
 * progressing both log an analytics event before dismissing the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class TuningResultsPopup : BasicPopup
{
    public CrewChiefHelper crewChiefHelper;

    public ButtonBar buttonBar;
    public MenuButton2 rewindButton;

    private bool showingFirstTimeResult;
    private bool firstRace;
	
	protected override void OnBecameActive()
	{
		base.OnBecameActive();
        // Both flags start true only in the first tutorial. firstRace keeps its value while the
        // popup is open, but the acknowledge step clears showingFirstTimeResult.
        showingFirstTimeResult = firstRace = GameState.InTutorialMode && GameState.PlayState.TutorialInProgress == 1;
		SyncChildren();
	}
  
    private void SyncChildren()
    {
        bool IsThisMissionOCTestEvent = !showingFirstTimeResult;
        // The button bar is laid out again only when the rewind button's visibility actually
        // changes, so repeated syncs don't redo the layout.
        if (rewindButton != null && IsThisMissionOCTestEvent != rewindButton.gameObject.activeSelf)
        {
            rewindButton.gameObject.SetActive(IsThisMissionOCTestEvent);

            if (buttonBar != null)
                buttonBar.Relayout();
        }

        RefreshText();
    }

    public void RefreshText()
    {
        if (crewChiefHelper != null)
        {
            // On the first race this line appears only after acknowledgement. Before that, and in
            // every other race, the text is picked from the last tuned position.
            if (firstRace && !showingFirstTimeResult)
            {
                crewChiefHelper.SetText("CONVERSATION_QUALIFYING_FIRSTCOMPLETION_01_CREWCHIEF");
            }
            else
            {
                ExpectedPlacingHelper helper = new ExpectedPlacingHelper(GameState.driverManager);
                string qualToUse = helper.GetRandomTuningResultText(GameState.raceWeekend.tuningSimulator.getLastTunedPosition());
                crewChiefHelper.SetText(qualToUse);
            }
        }
    }

    void OnContinueButton()
    {
        if (showingFirstTimeResult)
        {
            // Just show the first-race results
            OnAcknowledgeResultButton();
        }
        else
        {
            // Proceed to the race
            OnProgressButton();
        }
    }

    void OnAcknowledgeResultButton()
    {
        showingFirstTimeResult = false;
        SyncChildren();
    }

    void OnSuccessfulRewind()
    {
		
		string missionName = GameState.CurrentDriver.m_raceDetails.raceName;
		int calculatedPoints = 0;
		
		// The stage results are summed into one score for the analytics event, and they are read
		// before RewindTuning is called.
		for(int index = 0; index < GameState.PlayState.TuningStageResults.Length; index++)
		{
			calculatedPoints += ( GameState.PlayState.TuningStageResults[index] );
		}
		
		Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_QUALIFYING, "Rewind-Tuning" + ( GameState.InCareerMode ? "-Career" : "-Season" ), missionName, calculatedPoints);

        // Dismisses the popup, spends one rewind, restarts tuning and then saves the profile.
        frontEnd.DismissPopup();
        GameState.Profile.UseRewind();
        GameState.RaceWeekend.RewindTuning(true);
        GameState.Profile.Save();
    }
	
    void OnProgressButton()
    {
        // Start the qualifying session
        GameState.CurrentDriver.racePosition = GameState.raceWeekend.tuningSimulator.getLastTunedPosition();
        GameState.CurrentDriver.startPosition = GameState.raceWeekend.tuningSimulator.getLastTunedPosition();
		
		Dictionary<string, object> eventDetails = new Dictionary<string, object>()
		{
			{ "missionName", GameState.CurrentDriver.m_raceDetails.raceNumber + " " +  GameState.CurrentDriver.m_raceDetails.raceName},
			{ "missionID", GameState.CurrentDriver.m_raceDetails.raceNumber
				.ToString() },
            { "isTutorial", GameState.InTutorialMode }
		};
		
		Dictionary<string, object> upgradeData = GameState.CurrentDriver.GetUpgradeDataForAnalytics();
		upgradeData.Add("qualifyingPosition",GameState.CurrentDriver.racePosition);


        if(GameState.InCareerMode)
        {
            upgradeData.Add("raceMode", "CAREER");
        }
        else if (GameState.InSeasonMode)
        {
            upgradeData.Add("raceMode", "SEASON");
            upgradeData.Add("proDriverName", GameState.CurrentDriver.DisplayName);
        }
        else //tut mode
        {
            upgradeData.Add("raceMode", "TUTORIALS");
            // Tutorial events replace the mission name with the tutorial number. For example, a
            // TutorialInProgress of 1 gives "tutorial1".
            eventDetails["missionName"] = "tutorial" + GameState.PlayState.TutorialInProgress;
        }
		
		Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, "Qualified"
			, GameState.CurrentDriver.m_raceDetails.trackDetails.displayName, GameState.CurrentDriver.racePosition, "missionStarted", eventDetails, upgradeData);
		
        frontEnd.DismissPopup();
        GameState.RaceWeekend.StartQualifying();
        GameState.OnQualifyingComplete();
    }
}
