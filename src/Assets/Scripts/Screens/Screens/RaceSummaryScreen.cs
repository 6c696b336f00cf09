/*
 * Shows the post-race summary screen. When the screen becomes active it resets the screen wipe,
 * fills in the crew chief line, player position, share text, track logo and standings, and shows a
 * banner sized to the screen aspect. It also reports achievement progress. Back leaves play mode,
 * and continue hands control to the race weekend. A rewind runs through the wipe:
 * OnSuccessfulRewind starts the wipe in, the race is rewound once the wipe reports its
 * in-transition complete while the screen is covered, and then the wipe plays out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaceSummaryScreen : BasicScreen
{
    public RaceWeekend raceWeekend;
    public UserProfile userProfile;
    public RaceOrder raceOrder;
    public CrewChiefHelper crewChiefHelper;
	public PositionDisplayHelper playerPositionHelper;
    
    public ScreenWipe wipeUI;
    
    public UITexture trackLogo;

    public StandingsListControl driverList;

    private ShareButton m_shareButton;

    public GameObject sponsorBar;

    /// <summary>
    /// Only the tablet aspect gets the wide banner in OnBecameActive.
    /// </summary>
    private bool isTablet() 
    {
		return (ScreenSizeIdentifier.Aspect == ScreenSizeIdentifier.ScreenAspect.Tablet);
	}
	
	protected override void OnBecameActive()
	{
        base.OnBecameActive();

        // Makes this object the wipe's observer, which the rewind sequence depends on, and puts
        // the wipe in its out state before the summary is shown.
        if(wipeUI != null)
        {
            wipeUI.observer = this.gameObject;
            wipeUI.ForceToOut();
        }
        
        RefreshText();
        
        // Init the Track Logo
        RefreshLogo();
        
        RefreshStandings();

        // The banner is 1024 wide on tablets and 320 otherwise, 50 high in both cases.
        // OnBecameInactive hides it again.
        if(isTablet())
		{
			FreeWheel.Plugin.Show(1024, 50);
		}
		else
		{
			FreeWheel.Plugin.Show(320, 50);
		}

        if(SocialProfile.S_Instance() != null)
        {
            // Full progress (100) toward the race weekend challenge is reported every time this
            // screen becomes active.
            SocialProfile.S_Instance().EarnedAchievementProgress((int)ProfileChallenges.ChallengeIndex.kRaceWeekend, 100);

            // The season counts as won only if every entry in RaceStageResults equals 5. An empty
            // list leaves the flag true.
            bool justWonSeason = true;
            for(int i = 0; i < GameState.PlayState.RaceStageResults.Count; ++i)
            {
                if(GameState.PlayState.RaceStageResults[i] != 5)
                {
                    justWonSeason = false;
                    break;
                }
            }

            if(justWonSeason)
            {
                SocialProfile.S_Instance().EarnedAchievementProgress((int)ProfileChallenges.ChallengeIndex.kWinSeason, 100);
            }
            
            Game game = Game.FindRootGameObject(this.gameObject);
            GameState state = game.State;
            RaceDetails raceData = state.Data.RaceDetailsForRaceIndex(GameState.PlayState.CurrentRace, GameState.PlayState.CurrentSeason);
            // First Race, First Place, NOT In Tutorial
            if(raceData.raceNumber == 1 && raceOrder.PlayerPosition == 0 && !state.InTutorialMode)
            {
                SocialProfile.S_Instance().EarnedAchievementProgress((int)ProfileChallenges.ChallengeIndex.kRaceIsland, 100);
            }
            
            // Finish higher than predicted by crew chief
            ExpectedPlacingHelper helper = new ExpectedPlacingHelper(state.driverManager);
            // A lower position index is a better finish, so only finishing strictly ahead of the
            // expected position counts.
            if(raceOrder.PlayerPosition < helper.CurrentExpectedPosition)
            {
                SocialProfile.S_Instance().EarnedAchievementProgress((int)ProfileChallenges.ChallengeIndex.kHighExpectations, 100);
            }
        }
    }
    
    /// <summary>
    /// The order is recomputed before the current driver is latched, so the highlighted row and the
    /// list both reflect the final standings.
    /// </summary>
    void RefreshStandings()
    {
       raceOrder.UpdateOrder();
       driverList.latchedDriver = raceOrder.CurrentDriver;
       driverList.RefreshItems();
       driverList.SyncChildren();
    }
    
    void RefreshLogo()
    {
        if(trackLogo != null)
        {
            trackLogo.mainTexture = GameState.RaceWeekend.RaceDetails.RaceLogo;
        }
    }
    
    /// <summary>
    /// In a tutorial, the crew chief line is a string key built from the tutorial rating and a
    /// random suffix. Otherwise the expected-placing helper picks a text from the finishing
    /// position and the stage results.
    /// </summary>
    public void RefreshText()
    {
        // Update the Crew Chiefs text
        if(crewChiefHelper != null)
        {
			if(GameState.PlayState.TutorialInProgress.HasValue)
			{
				int Rating = TutorialResultsScreen.CalculateRating(GameState.PlayState.TutorialInProgress.Value, GameState.RaceWeekend);
				
			    string rootTag;
				    
				// For example, rating 2 with suffix B looks up
				// "RESULTSUMMARY_INTERACTIVE_GREAT_B". Rating 0 or any other value leaves the root
				// empty, so the key becomes just "_A", "_B" or "_C".
				switch(Rating)
                {
                    case 0:
                    {
                        rootTag = string.Empty;
                        break;
                    }
                    
                    case 1:
                    {
                        rootTag = "RESULTSUMMARY_INTERACTIVE_GOOD";
                        break;
                    }
                    
                    case 2:
                    {
                        rootTag = "RESULTSUMMARY_INTERACTIVE_GREAT";
                        break;
                    }
                    
                    case 3:
                    {
                        rootTag = "RESULTSUMMARY_INTERACTIVE_AWESOME";
                        break;
                    }
                    
                    default:
                    {
                        rootTag = string.Empty;
                        break;
                    }
                }
                
                string suffix;
                
                // The integer overload of Random.Range excludes its maximum, so this yields 0, 1
                // or 2 and the default case is never hit.
                switch(UnityEngine.Random.Range(0,3))
                {
                    // A
                    case 0:
                    {
                        suffix = "A";
                        break;
                    }
                    
                    // B
                    case 1:
                    {
                        suffix = "B";
                        break;
                    }
                    
                    // C
                    case 2:
                    {
                        suffix = "C";
                        break;
                    }
                    
                    default:
                    {
                        suffix = "A";
                        break;
                    }
                }
                
                crewChiefHelper.SetText(StringDB.Get(rootTag + "_" + suffix));
			}
			else
			{
	            ExpectedPlacingHelper helper = new ExpectedPlacingHelper(GameState.driverManager);
	            string expectationText = helper.GetRandomRaceResultText(GameState.CurrentDriver.racePosition, GameState.PlayState.RaceStageResults);
	            crewChiefHelper.SetText(expectationText);
	        }
        }
        
		// Update any race position helpers
		if (playerPositionHelper != null)
		{
	        playerPositionHelper.position = GameState.CurrentDriver.racePosition;
	        playerPositionHelper.SyncChildren();			
		}
		
		// The share button is looked up once and cached. The lookup repeats on each refresh only
		// while none is found.
		if (m_shareButton == null)
		{
			m_shareButton = GetComponentInChildren<ShareButton>();
		}
		
		if (m_shareButton != null)
		{
			string trackname = GameState.CurrentDriver.m_raceDetails.trackDetails.displayName;
			// The template's [POSITION] is replaced by the formatted placing of the zero-based
			// racePosition, and [TRACK] by the track's display name.
			string posting = StringDB.Get("DEFAULT_SOCIAL_SHARE_RESULT").Replace("[POSITION]", PositionFormatter.FormattedPlacing(GameState.CurrentDriver.racePosition)).Replace("[TRACK]", trackname);
			m_shareButton.SetPostingText(posting);
		}
    }
	
	/// <summary>
	/// Hides the banner shown in OnBecameActive.
	/// </summary>
	protected override void OnBecameInactive() 
	{
		FreeWheel.Plugin.Hide();
	}
    
    public override void OnBackButton()
    {
        GameState.ExitPlayMode();
    }
    
    void OnSuccessfulRewind()
    {
        if(wipeUI != null)
        {
            wipeUI.StartTransitionIn();    
        }
    }
    
    /// <summary>
    /// The race is rewound while the wipe fully covers the screen, then the wipe is played out to
    /// reveal the restarted race.
    /// </summary>
    void OnScreenWipeInCompleted()
    {
        RewindToRaceStart();
        wipeUI.StartTransitionOut();
    }
    
    void RewindToRaceStart()
    {
		// Record analytics
		string raceName = GameState.CurrentDriver.m_raceDetails.raceName;
		// racePosition is zero-based, so 1 is added to report first place as 1.
		int placing = GameState.CurrentDriver.racePosition + 1;
		
		Dictionary<string, object> analyticsContext = new Dictionary<string, object>{
			{ "gameMode", GameState.InCareerMode ? "CAREER" : GameState.InSeasonMode ? "SEASON" : "TUTORIAL"}, 
			{ "rewindType", "FULLRACE"}, 
			};
		
		Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Rewind-Race" + (GameState.InCareerMode ? "-Career" : "-Season"), raceName, placing, "rewindGameplay", null, analyticsContext);		
		
        // A rewind is consumed and the race rewound before the profile is saved, so the saved
        // profile reflects the used rewind.
        userProfile.UseRewind();
        raceWeekend.RewindRace();
        
        userProfile.Save();
    }
	
	void OnContinueButton()
	{
		raceWeekend.OnSummaryAcknowledged();
	}
}
