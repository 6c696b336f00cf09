/*
 * Drives the current play session: it picks which persisted play state (season, career or
 * tutorial, or test) is active, sets up the driver roster for it, and moves the player between the
 * front-end screens, the race shop and the race weekend. Entering a mode runs SetupPlayMode, which
 * loads or resets the drivers and rebuilds the racing field through FilterDrivers. It then routes
 * to team select, the tutorial, the race shop or a restored weekend, depending on the saved phase.
 * After a race, ProgressToPostRace awards XP, credits and bucks and processes the race or season
 * end, and ProgressToRaceShop later advances the race index and returns to the shop. PlayState and
 * CurrentDriver both depend on CurrentPlayMode, so the mode must be set before most members are
 * used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

//
// GameState
// drive logic for the current advancement of the game
//
public class GameState : MonoBehaviour {

	/// <summary>
	/// Holds the season and career states that PlayState hands out; Awake logs an error when it is
	/// unassigned.
	/// </summary>
	public UserProfile Profile;

	/// <summary>
	/// Owns every driver's state, which is loaded, reset, saved and rebuilt into the racing field
	/// under the active play state's prefs key prefix.
	/// </summary>
	public DriverManager driverManager;

	/// Latest game data - should always be valid, following a A_InitGameData() message
	public GameData Data;

	/// <summary>
	/// Screen controller used for every screen change; Load skips the front-end scene when this is
	/// null.
	/// </summary>
	public FrontEnd FrontEnd;

	public RaceWeekend raceWeekend;

	/// <summary>
	/// Handed to the race weekend when a track wakes and reset to false straight after, so a value
	/// affects one track load.
	/// </summary>
	private bool skippingToVictory;
	/// <summary>
	/// Driver number used to dress the race shop cars when the current driver has no manufacturer
	/// or vinyl.
	/// </summary>
	private readonly int kFrontEndDriver = 2;

	// set this in the initial scene to set the play mode on startup
	public PlayMode initialMode;

	/// <summary>
	/// Play state returned by PlayState while the mode is Test.
	/// </summary>
	public TestState testState;
	/// <summary>
	/// Returned by CurrentDriver while the mode is Invalid, that is, outside any play mode.
	/// </summary>
	public DriverState frontEndDriver;

	/// <summary>
	/// Tutorial and Career share the profile's career state; Invalid means no mode is active, as
	/// after ExitPlayMode.
	/// </summary>
	public enum PlayMode {
		Invalid,
		Tutorial,
		Season,
		Career,
		Test,
	}
	/// <summary>
	/// Set from initialMode in Awake, by EnterPlayMode, and to Invalid by ExitPlayMode.
	/// </summary>
	public PlayMode CurrentPlayMode {
		get;
		private set;
	}

	/// <summary>
	/// Season maps to the season state, Tutorial and Career both map to the career state, Test maps
	/// to testState, and Invalid falls to the default and returns null, so members that dereference
	/// it unchecked need a mode set first.
	/// </summary>
	public IPlayState PlayState {
		get {
			switch (CurrentPlayMode) {
			default:
				return null;
			case PlayMode.Season:
				return Profile.seasonState;
			case PlayMode.Tutorial:
			case PlayMode.Career:
				return Profile.careerState;
			case PlayMode.Test:
				return testState;
			}
		}
	}

	//
	// initialisation
	//

	void Awake()
	{
		if (Profile == null)
		{
			DebugOut.LogError("Can't have a GameState object without a Profile");
			// this will fail shortly
		}

		// have to do this in awake so that it happens before RaceShop.Start
		CurrentPlayMode = initialMode;
	}

	// Use this for initialization
	void Start () {
		// Unity runs Start after every Awake in the scene, so the play mode is already set when
		// Load runs.
		Load();
	}

	// initialisation happening after the game data is available
	public void Load()
	{
		if (FrontEnd != null)
		{
			FrontEnd.LoadFrontEndScene();
		}
	}

	public RaceWeekend RaceWeekend { get { return raceWeekend; } }

	//
	// modes of play
	//
	public bool InCareerMode	    { get { return CurrentPlayMode == PlayMode.Career; } }
	public bool InSeasonMode	    { get { return CurrentPlayMode == PlayMode.Season; } }
	public bool InTutorialMode	    { get { return CurrentPlayMode == PlayMode.Tutorial; } }



	//
	// play state management
	//

	private void SetupPlayMode(IPlayState playState) 
	{
		// The order matters here: post-load fixes are applied before the race weekend and driver
		// manager read the state, and the drivers are loaded or reset before the field is rebuilt,
		// because FilterDrivers looks the player up by the state's driver number.
		playState.CheckForFixesNeededPostLoad(Profile);

		raceWeekend.SetPlayState(playState);

		// load the drivers if previously persisted. Otherwise just set them initial state
		if (!driverManager.LoadFromPrefs(Game.DefaultKeyStore, playState.PrefsKeyPrefix, playState.CurrentDriverNumber))
		{
			// When nothing was persisted under this prefix, the roster starts fresh around the
			// state's current driver number.
			driverManager.ResetState(playState.CurrentDriverNumber);
		}
		// FilterDrivers reads CurrentRaceDetails, so CurrentPlayMode must already be the new mode
		// when this runs.
		driverManager.ForceRebuildOfRacingDrivers(FilterDrivers);
	}

	public void EnterTutorialMode()
	{
		EnterPlayMode(PlayMode.Tutorial);

	}

	public void EnterCareerMode()
	{
		EnterPlayMode(PlayMode.Career);
	}

	public void EnterSeasonMode(int tier)
	{
		EnterPlayMode(PlayMode.Season);
	}

	/// <summary>
	/// rewinding is passed as true only by Rewind; it keeps a tutorial from reopening the tutorial
	/// screen and sends it down the restore path below instead.
	/// </summary>
	private void EnterPlayMode(PlayMode playMode, bool rewinding = false)
	{
		DebugOut.Log("GameState EnterPlayMode");
		// Set first, because PlayState, CurrentDriver and FilterDrivers all read the mode.
		CurrentPlayMode = playMode;

		SetupPlayMode(PlayState);


		if (Notification.S_Instance())
		{
			Notification.S_Instance().SetLongTermMessage(playMode, this);
		}

        // A season whose state yields no current driver from the data's driver list is sent to
        // team selection instead of the race shop.
        if (playMode == PlayMode.Season && Profile.seasonState.CurrentDriver(Data.driverList) == null)
        {
            SetupTeamSelect();
        }
        else if (playMode == PlayMode.Tutorial && !rewinding)
        {
            SetupTutorial();
            // Recording Tutorial here means a later entry into Career sees a different last mode
            // and resets the career race state.
            Profile.careerState.lastPlayMode = playMode;
        }
        else
        {
            if (playMode == PlayMode.Career)
            {
                // A career driver carries its chosen sponsor and manufacturer, so its prefab and
                // sponsor are cached before the shop cars are synced from it.
                CurrentDriver.CachePrefabAndSponsor(Data.carPrefabManager);
            }
            SyncRaceShopCars();

            if (playMode == PlayMode.Career)
            {
                // Career and tutorial share one state, so race progress left by another mode is
                // wiped on the first entry into career.
                if (Profile.careerState.lastPlayMode != PlayMode.Career)
                {
                    Debug.LogWarning("Having to wipe the career state because we weren't previously playing in career mode");
                    Profile.careerState.ResetRaceState();
                }
                Profile.careerState.lastPlayMode = playMode;
            }

            // Resumes where the saved state left off; any phase not listed here gets no screen
            // change.
            switch (PlayState.CurrentPhase)
            {
                case CareerFlowPhase.InRaceShop:
                    SetupForRaceShop(false);
                    break;
                case CareerFlowPhase.InRaceWeekend:
                    RestoreRaceWeekend();
                    break;
                // A brand-new career goes to the race shop like InRaceShop, but it also records
                // the new-career analytics event.
                case CareerFlowPhase.InitialSetup:
                    SetupForRaceShop(false);
                    Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_INTERSTITAL, "New Career", "Main Menu", 1,
                    "newCareer", null);
                    break;
            }
        }

        // Runs for every branch above, including team select and the tutorial.
        Analytics.S_Instance().StartNewSession(PlayState, Profile, MainMenuScreen.BUILD_REVISION);
    }

	/// <summary>
	/// Called once the player commits to a driver. Career only saves the roster, while any other
	/// mode stores the chosen details in the season state, syncs the shop cars, and resets and
	/// saves the roster. Both paths then mark the state as started, save it and open the race shop.
	/// </summary>
	public void StartPlayMode(DriverDetails playerDriverDetails) 
	{
		if (InCareerMode)
		{
			SaveDriverState();
		}
		else
		{
            Profile.seasonState.SetDriver(playerDriverDetails);

            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Chosen Driver", "MainMenuScreen", playerDriverDetails.driverNumber, "selectDriver", null, new Dictionary<string, object>() { 
                {"driverName", playerDriverDetails.displayName}, 
                {"teamName", playerDriverDetails.team.displayName} 
            });

            SyncRaceShopCars();
            // we still need to set up the RaceState because this the starting point of a season
            ResetDriverState(PlayState);
        }

        PlayState.MarkAsStarted();
        PlayState.Save();

        FrontEnd.ChangeScreen("raceshop");
    }

    /// <summary>
    /// Falls back to driver number kFrontEndDriver when there is no current driver, or when that
    /// driver lacks a manufacturer or vinyl, so the shop cars get a dressed driver.
    /// </summary>
    public void SyncRaceShopCars() {
        DriverState driverRepresentingPlayer = CurrentDriver;
        if (CurrentDriver == null || CurrentDriver.Manufacturer == Car.Manufacturer.Unknown || CurrentDriver.Vinyl == null) {
            driverRepresentingPlayer = driverManager.GetDriverByNumber(kFrontEndDriver);
        }

        // FindObjectsOfType scans the loaded scene and returns active RaceShopCar components only.
        UnityEngine.Object[] raceCars = GameObject.FindObjectsOfType(typeof(RaceShopCar));
        foreach(RaceShopCar car in raceCars) {
            car.SyncCar(driverRepresentingPlayer);
        }
    }
	
    public void ExitPlayMode() {
        // Set to Invalid first so that CurrentDriver, used by SyncRaceShopCars below, returns
        // frontEndDriver.
        CurrentPlayMode = PlayMode.Invalid;

        FrontEnd.ReloadMainMenu();

        SyncRaceShopCars();

        if (raceWeekend != null) {
            raceWeekend.Stop();
        }
    }

    private void SetupTutorial()
    {
        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_INTERSTITAL, "Starting Tutorial", "Main Menu", 1,
            "newTutorial", null);

        TutorialMenuScreen.ChangeToScreen(this.FrontEnd);
    }

    public void SetupForNextTutorialRace()
    {
        // Rebuilds the field so that FilterDrivers selects drivers for whichever tutorial race
        // CurrentRaceDetails now returns.
        driverManager.ForceRebuildOfRacingDrivers(FilterDrivers);
    }

	public void SetupCareer()
	{
        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_INTERSTITAL, "New Career", "Main Menu", 1,
            "newCareer", null);

		FrontEnd.ChangeScreen("raceshop");
	}

	public void SetupTeamSelect() {
        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_INTERSTITAL, "New Season", "Main Menu", 1,
            "newSeason", null);

        // Prefers the tier-select screen when the front end has one registered; otherwise it goes
        // straight to team select.
        if (FrontEnd.FindScreen("season.teirselect") != null)
        {
            FrontEnd.ChangeScreen("season.teirselect");
        }
        else
        {
            FrontEnd.ChangeScreen("season.teamselect");
        }
    }

	//
	// mode specific content
	//

	public RaceDetails CurrentRaceDetails {
		get {
			if (PlayState != null) {
                // Tutorial ignores the race and season indices: it returns the tutorial race in
                // progress, or the first tutorial race when none is marked.
                if (CurrentPlayMode == PlayMode.Tutorial)
                {
                    if (Profile.careerState.TutorialInProgress.HasValue)
                    {
                        return Data.tutorialRaces[Profile.careerState.TutorialInProgress.Value];
                    }
                    else
                    {
                        return Data.tutorialRaces[0];
                    }
                }
                // Other modes index by CurrentRace within CurrentSeason.
                return Data.RaceDetailsForRaceIndex(PlayState.CurrentRace, PlayState.CurrentSeason);
            }
            else
				return null;
		}
	}

	public RaceDetails NextRaceDetails {
		get {
			if (PlayState != null) {
				// At a season's last race this wraps to race 0 of the next season; otherwise it is
				// the next index in the same season.
				if (CurrentRaceIsLastOfSeason) {
					return Data.RaceDetailsForRaceIndex(0, PlayState.CurrentSeason + 1);
				}
				return Data.RaceDetailsForRaceIndex(PlayState.CurrentRace + 1, PlayState.CurrentSeason);
			}
			else
				return null;
		}
	}

	public bool CurrentRaceIsLastBeforeChase {
		get {
			// True only on the step from a non-chase race (round 0) into chase round 1.
			return CurrentRaceDetails != null && NextRaceDetails != null && CurrentRaceDetails.chaseRound == 0 && NextRaceDetails.chaseRound == 1;
		}
	}

	public bool NextRaceIsOnDifferentChaseRound {
		get {
			// True for any rise in chase round number, including the first step into the chase.
			return CurrentRaceDetails != null && NextRaceDetails != null && NextRaceDetails.chaseRound > CurrentRaceDetails.chaseRound;
		}
	}

	public bool NextRaceIsAChaseRace {
		get {
			return NextRaceDetails != null && NextRaceDetails.chaseRound > 0;
		}
	}

	public bool CurrentRaceIsLastOfSeason {
		get {	
			// Race indices are zero-based. Example: with a SeasonLength of 10, CurrentRace 9 gives
			// 9 + 1 >= 10, so it is the last race, and NextRaceDetails then returns race 0 of the
			// next season.
			return PlayState != null && PlayState.CurrentRace + 1 >= Data.SeasonLength(PlayState.CurrentSeason);
		}
	}

	public DriverState LeadingDriver {
		get {
			// find someone who hasn't got disqualified or eliminated - done by winning tiebreak in sorting by position
			if (driverManager != null && driverManager.DriversBySeasonRank.Count > 0) {
                // Leaves the choice of leader to the active chase rules; the result is null when
                // there is no driver manager or no ranked driver.
                return ChaseRules.CurrentChampionshipWinner(driverManager);
			}
			return null;
		}
	}

	//
	// race weekend
	//

	public void StartNewRaceWeekend(bool useEnergy, bool consumeBoosts, int? seedOverride) {
		// Uses the current race; the other overload lets the caller supply any race.
		StartNewRaceWeekend(CurrentRaceDetails, useEnergy, consumeBoosts, seedOverride);
	}

	public void StartNewRaceWeekend(RaceDetails raceDetails, bool useEnergy, bool consumeBoosts, int? seedOverride) {
		// Boosts are applied to this race's tuning and one race's worth is used up, then the state
		// is saved before the weekend starts, so the saved state already has the spent boosts.
		if (consumeBoosts)
		{
			PlayState.AddPerRaceTuningUpgrade(PlayState.ActiveConsumableBoosts);
			PlayState.UseOneRaceWorthOfConsumableBoosts();
			PlayState.Save();
		}

        raceWeekend.OnWeekendStart(raceDetails, CurrentDriver, Game.DefaultKeyStore, seedOverride);
        // Energy is charged only when the caller asks for it and the global energy mechanic is on.
        if (useEnergy && Game.energyMechanicsEnabled) {
			Profile.UseEnergy(Profile.energyMechanics.energyCostPerRace);
		}
    }

	public void ProgressToTuning(BackgroundLevelManager.LoadCompleteDelegate completionDelegate) {
		raceWeekend.LoadInfieldGarage(false, completionDelegate);

		// we can't make a quick save within the infield yet, so as soon as we load that we use this status to restore
		PlayState.CurrentPhase = CareerFlowPhase.InRaceWeekend;
		// Together with the phase above, this makes EnterPlayMode take the InRaceWeekend branch
		// and call RestoreRaceWeekend on the next entry.
		PlayState.CurrentRaceWeekendPhase = RaceWeekendPhase.TuningInProgress;
        Profile.Save();
	}

	public void OnQualifyingComplete() {

		// XP
		Profile.AddLevelProgress(RewardMechanics.ExperienceForQualifying(CurrentDriver.racePosition, PlayState.TuningStageResults));

        // Achievement
		if (CurrentDriver.racePosition == 0) {
            // A racePosition of 0 is treated as pole: it earns achievement progress and unlocks
            // the sponsor the career state sets for qualifying pole.
            Profile.SocialProfile.EarnedAchievementProgress(5, 100.0f);
            Profile.careerState.UnlockSponsor(Profile.careerState.unlockSponsorOnQualifyingPole.name);
		}

		// The cast truncates rather than rounds. Example: a score of 0.874 becomes 87.4 and then
		// 87.
		int tuningScore = (int)(PlayState.TuningPercentageScore * 100.0f);
		// Reads tuning stage results 0 to 2 by index, so at least three entries must be present
		// here.
		var eventProperties = new Dictionary<string, object>()
		{
			{"tuningStage1", PlayState.TuningStageResults[0].ToString()},
			{"tuningStage2", PlayState.TuningStageResults[1].ToString()},
			{"tuningStage3", PlayState.TuningStageResults[2].ToString()},
			{"tuningResult", tuningScore},
			{"qualifyingPosition", CurrentDriver.racePosition},
			{"autoTuned",PlayState.DidAutoTune}
		};

		Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_QUALIFYING, "OnQualifyingComplete", "Qualifying Complete", 0,
			"tuneEngine", null, eventProperties);
	}

	public bool CanRewindToPreviousActionSequence {
		get {
			return PlayState.CanRewindToPreviousActionSequence;
		}
	}

	public void Rewind() {


		// Any mode other than career or season is reported as TUTORIAL.
		var eventProperties = new Dictionary<string, object>()
		{
			{"gameMode", InCareerMode?"CAREER":(InSeasonMode?"SEASON":"TUTORIAL")},
			{"rewindType", "RACEEVENT"},
		};

		Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, "Rewind Event", "Rewind", 0,
										"rewindGameplay", null, eventProperties);

		// Re-entering the same mode with rewinding set reloads the drivers from prefs and skips
		// the tutorial screen; only then is the race weekend asked to rewind the event.
		EnterPlayMode(CurrentPlayMode, true);
		raceWeekend.RewindEvent();
	}
	
	public void RestoreRaceWeekend() {
		// The weekend is set up with the current race and driver before its saved state is
		// restored onto it.
		raceWeekend.SetupForRace(CurrentRaceDetails, CurrentDriver, Game.DefaultKeyStore);
		raceWeekend.RestoreFromSavedState();
	}

	public void ReturnToRaceShop() {
		// Only changes the phase; saving is left to the caller.
		PlayState.CurrentPhase = CareerFlowPhase.InRaceShop;
	}

	public int ExperienceAwardedThisRace {
		get {
			// The qualifying share comes from the driver's grid start position and the race share
			// from the finishing racePosition, each with its own stage results.
			return RewardMechanics.ExperienceForQualifying(CurrentDriver.startPosition, PlayState.TuningStageResults) 
				+ RewardMechanics.ExperienceForCompletingRace(CurrentDriver.racePosition, PlayState.RaceStageResults);
		}
	}

	// this is used before the post race screen exists
	public void ProgressToPostRace()
	{
		// The weekend's own post-race step runs before rewards are computed from racePosition and
		// the race stage results.
		raceWeekend.ProgressToPostRace();

        // we've got information about this now rather than having to pass around at this point
        Profile.AddLevelProgress(RewardMechanics.ExperienceForCompletingRace(
			CurrentDriver.racePosition, PlayState.RaceStageResults));

		// Credits are the sum of prize money, sponsor bonus, the state's action bonus and the
		// target bonus, added in one call.
		PlayState.AddCredits(CurrentDriver.PrizeMoney + CurrentDriver.SponsorBonus(Data.carPrefabManager) + PlayState.ActionBonus +
			CurrentDriver.TargetBonus(driverManager));

		int bucksEarned = RewardMechanics.BucksForCompletingRace(PlayState.RaceStageResults);
		Profile.AddBucks(bucksEarned); 

        // Season stats for every racing driver are updated before the race-end or season-end
        // processing below.
        DriverState.UpdateSeasonStatsAfterRace(driverManager.m_racingDrivers);

		// The race index is not advanced here; ProgressToRaceShop does that later, so both
		// branches still see the race just run.
		if (CurrentRaceIsLastOfSeason) {
			ProcessSeasonEnd();
		} else {
			ProcessRaceEnd();
		}

		// unlock season mode. Ensure that this happens after the race has been registered as complete and in the second race of career mode
		if (!Profile.unlockedSeasonMode && (PlayState.CurrentRace >= 2 || PlayState.CurrentSeason > 0)) {
			DebugOut.Log("Just unlocked season mode");
			Profile.UnlockSeasonMode();
		}

		//save
		Profile.Save();
		// Driver states are saved after the profile, so the rewards and the updated stats are both
		// persisted.
		SaveDriverState();


    }

	/// <summary>
	/// Progress the state and save before proceeding back to the race shop
	/// </summary>
	public void ProgressToRaceShop() {

		DebugOut.Log("Next race will be on: " + Data.TrackNameForRaceIndex(PlayState.CurrentRace, PlayState.CurrentSeason));

		// Recorded before the index moves, so CurrentRaceDetails still refers to the race just
		// run.
		PlayState.RecordRaceWinner(CurrentRaceDetails, driverManager);

		// Taken before the index advances; afterwards CurrentRaceIsLastOfSeason would describe the
		// next race.
		bool transitionToStandings = !CurrentRaceIsLastOfSeason;
		if (CurrentRaceIsLastOfSeason) {
			ProgressAfterSeasonEnd();
		} else {
			ProgressAfterRaceEnd();
		}

		PlayState.CompleteRaceWeekend();

		//save
		Profile.Save();
		SaveDriverState();
		// Standings are shown between races, but not after a season's last race.
		SetupForRaceShop(transitionToStandings);
	}

	private void ProcessSeasonEnd() {

		// saves having to recompute sorted on various drivers
		DriverState.UpdateSeasonRanking(driverManager);
		// Ranking is refreshed just above, so the chase rules pick the leader from up-to-date
		// standings.
		DriverState leader = LeadingDriver;
		DriverState.UpdateStatsAfterSeason(driverManager.m_racingDrivers, leader);

		// Achievement - complete a season in any mode - do this before we might unlock more seasons
		SocialProfile.S_Instance().EarnedAchievementProgress(14, 100.0f);

        // the leading driver wins the season and goes to the next tier
        if (leader == CurrentDriver) {
			// Only a player win gives the mode-specific achievement: one id in career, another in
			// any other mode.
			if (InCareerMode) {
				SocialProfile.S_Instance().EarnedAchievementProgress(19, 100.0f);
			} else {
				SocialProfile.S_Instance().EarnedAchievementProgress(20, 100.0f);
			}
		}
		
	}

	private void ProgressAfterSeasonEnd() 
	{
		// reset players performance stats - do this after determining XP so that season end XP reflects this season's performances
		DriverState.UpdateStatsForSeasonStart(driverManager.m_racingDrivers);
		
		// we've beaten this season, move onto the next one
		PlayState.SetNextRace(0, PlayState.CurrentSeason + 1);

		// These run after SetNextRace, so they see the new season's index.
		PlayState.ProcessRivalryOnSeasonEnd();
		PlayState.HandleSeasonEnd(driverManager);
        // If a consecutive-day reward is flagged here, the next call turns it into an earned
        // reward in the same call chain.
        CheckForConsecutiveDaysReward();
		
		EarnDailyRewardOnRaceCompletion();

	}

    public ChaseMechanics.IChaseRules ChaseRules
    {
        get
		{
            if (this.PlayState != null)
			{
                // The flag on the play state chooses the rules set; the result is null with no
                // play state, which ProcessRaceEnd and LeadingDriver rely on not happening.
                return ChaseMechanics.ChaseRules(PlayState.Use2014Rules);
            }
			else
			{
                return null;
            }
		}
    }

    private void ProcessRaceEnd()
	{
        // Called before the race index advances, so CurrentRaceDetails is the finished race and
        // NextRaceDetails the upcoming one.
        ChaseRules.ProcessRaceEnd(CurrentRaceDetails, NextRaceDetails, driverManager);
    }

	private void ProgressAfterRaceEnd() 
	{
		
		// Moves to the next race in the same season; the rivalry and race-end handlers below then
		// see the new index.
		PlayState.SetNextRace(PlayState.CurrentRace + 1, PlayState.CurrentSeason);

        PlayState.ProcessRivalryOnRaceEnd(driverManager, this.FrontEnd.notificationsUI);
        PlayState.HandleRaceEnd(driverManager);

        // The daily reward is checked and then earned, in the same order as at season end.
        CheckForConsecutiveDaysReward();
        EarnDailyRewardOnRaceCompletion();
	}

    private void SetupForRaceShop(bool transitionToStandings) {

        // Shared by both load paths, so the target screen opens whether or not an async load
        // starts.
        BackgroundLevelManager.LoadCompleteDelegate completionDelegate = delegate (string levelName) {
            // times when we need parameters: none currently
            {
                // With standings requested, the standings screen opens first and is given the
                // raceshop screen id.
                if (transitionToStandings) {
                    StandingsScreen.ChangeToScreen(FrontEnd, true, "raceshop");
				} else {
					FrontEnd.ChangeScreen("raceshop");
				}
            }
        };

        // The loading screen shows while the level loads; when LoadLevelAsync returns false, the
        // completion runs at once with a null level name.
        if (FrontEnd.backgroundLevelManager.LoadLevelAsync("RaceShop", completionDelegate)) {
            FrontEnd.ChangeScreen("race.loading");
        } else {
            completionDelegate(null);
        }

    }

	/// <summary>
	/// Runs every frame; both checks are skipped outside a play mode, because PlayState is then
	/// null.
	/// </summary>
	void Update() {
		// check the current upgrades on the player's driver for completion - this could move to components that are receiving the events
		if (CurrentDriver != null && PlayState != null) {
            CurrentDriver.CheckForUpgradeCompletion(
                Game.DefaultKeyStore,
                PlayState.PrefsKeyPrefix);
        }

		if (PlayState != null) {
			PlayState.CheckForTimedCompletions();
		}
	}

	public void OnTrackAwake(TrackSetup trackSetup) {
		if (raceWeekend != null) {
			// The flag is consumed here and reset, so it applies to this one track only.
			raceWeekend.OnTrackAwake(trackSetup, skippingToVictory);
			skippingToVictory = false;
		}
	}

    public void ResetCareer() {
        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Reset Career", "MainMenuScreen", 0, "resetCareer", null);

        // The profile's career is reset first, then the roster is reset and saved under the career
        // prefix so the old driver prefs are overwritten.
        Profile.ResetCareer();
        ResetDriverState(Profile.careerState);
    }

	public void ResetSeason() {
        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Reset Season", "MainMenuScreen", 0, "resetSeason", null);

        Profile.ResetSeason();
		// Same order as ResetCareer, using the season state's prefix.
		ResetDriverState(Profile.seasonState);
    }

	//
	// drivers
	//

	// this should be used for displaying info about the current driver - it will return the season driver
	// if we're in season mode etc.
	public DriverState CurrentDriver {
		get {

			// Outside any mode the front-end driver is used; otherwise the driver manager looks up
			// the play state's driver number.
			if (CurrentPlayMode == PlayMode.Invalid) {
				return frontEndDriver;
			}
			
			return driverManager.GetDriverByNumber(PlayState.CurrentDriverNumber);
		}
	}

	private void ResetDriverState(IPlayState playState) {

		// drivers need to show and store the correct settings while we're in the RaceShop. 
		driverManager.ResetState(playState.CurrentDriverNumber);
		// Saved straight away, so a later LoadFromPrefs in SetupPlayMode finds this reset roster
		// and not stale data.
		driverManager.SaveToPrefs(Game.DefaultKeyStore, playState.PrefsKeyPrefix);
    }

	public void SaveCurrentDriverState() {
		SaveIndividualDriverState(CurrentDriver);
	}

	public void SaveIndividualDriverState(DriverState driverState) {
		// Does nothing outside a play mode or when no driver is given.
		if (PlayState != null && driverState != null) {
			driverState.SaveToPrefs(Game.DefaultKeyStore, PlayState.PrefsKeyPrefix);
		}
	}

	public void SaveDriverState() {
		// Does nothing outside a play mode, because there is no prefix to save under.
		if (PlayState != null) {
			driverManager.SaveToPrefs(Game.DefaultKeyStore, PlayState.PrefsKeyPrefix);
		}
	}
	//
	// marketing
	//
	public void SetSponsorAndManufacturer(string sponsorName, Car.Manufacturer manufacturer, bool preview)
    {
        DebugOut.Log(string.Format("Choosing sponsor: {0}", sponsorName));
        DebugOut.Log(string.Format("Choosing manufacturer: {0}", manufacturer.ToString()));
		// Writes straight to the current driver, caches its prefab and sponsor, and restyles the
		// shop cars. In preview nothing is saved, so the choice lasts only until the drivers are
		// reloaded.
		CurrentDriver.sponsor = sponsorName;
		CurrentDriver.manufacturer = manufacturer;
        CurrentDriver.CachePrefabAndSponsor(Data.carPrefabManager);

		SyncRaceShopCars();
		
		if (!preview) {
			SaveDriverState();
		}
	}

    public void ChooseSponsor(SponsorDetails sponsor, bool preview) {
        // Previews and final choices log different analytics events; only the final one carries
        // the sponsor's payout figures.
        if (preview) {
            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Choose Sponsor: " + sponsor.displayName, "MainMenuScreen", 0);
        } else {
            var eventProperties = new Dictionary<string, object>() { 
                {"sponsorName", sponsor.displayName}, 
                {"racePayout", sponsor.perRaceBonus},
                {"raceBonus", sponsor.top10Bonus}
            };

            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Choose Sponsor: " + sponsor.displayName, "MainMenuScreen", 1,"selectSponsor", null, eventProperties);
        }

        // Keeps the driver's current manufacturer and changes only the sponsor.
        SetSponsorAndManufacturer(sponsor.name, CurrentDriver.manufacturer, preview);
    }

    public void ChooseManufacturer(Car.Manufacturer manufacturer) {
		// Keeps the current sponsor and always saves.
		SetSponsorAndManufacturer(CurrentDriver.sponsor, manufacturer, false);
	}
	
	public void SetDriverAndTeamName(string driverName, string teamName) {
		CurrentDriver.careerName = driverName;
		CurrentDriver.careerTeamName = teamName;

		// The names are written in memory first and then persisted with the whole roster.
		SaveDriverState();
	}

	//
	// achievements
	//
	public void OnUpgradeCompleted(UpgradeAttributeState attribute, UpgradeSpecialisation.Type specialisation, bool developed) {
        SocialProfile socialProfile = SocialProfile.S_Instance();
		// Achievements and economy analytics here are career-only; the fully-upgraded and
		// fully-trained checks below run in every mode.
		if (CurrentPlayMode == PlayMode.Career) {
			// Each of the three training attribute types counts towards one achievement; any other
			// attribute counts towards another only when it was developed rather than bought
			// outright.
			if (attribute.attributeType == UpgradeAttributeType.TrainingTires ||
				attribute.attributeType == UpgradeAttributeType.TrainingRefuel ||
				attribute.attributeType == UpgradeAttributeType.TrainingRepair) {
				socialProfile.EarnedAchievementProgress(9, 100.0f);
			} else if (developed) {
				socialProfile.EarnedAchievementProgress(7, 100.0f);
			}

            string upgradeTitle = attribute.TitleForSpecialisation(specialisation);
            string type = "Upgrade";
            if(attribute.IsTraining)
            {
                type = "Training";
            }
            if (developed)
            {
                // Developed upgrades report the research cost and instant ones the buy cost.
                Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, type + " Developed", upgradeTitle, attribute.CostToResearch(specialisation));
            }
            else
            {
                Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, type + " instant", upgradeTitle, attribute.CostToBuy(specialisation));
            }
		}
		
		if (CurrentDriver.IsFullyUpgraded()) {
			socialProfile.EarnedAchievementProgress(8, 100.0f);
		}
		if (CurrentDriver.IsFullyTrained()) {
			socialProfile.EarnedAchievementProgress(10, 100.0f);
		}
	}

	public IList<SponsorDetails> VisibleSponsors {
		get {
			var result = new List<SponsorDetails>();
			// Sponsor unlocks are read from the career state in every mode, season included.
			foreach (SponsorDetails sponsor in Data.carPrefabManager.Sponsors) {
				if (sponsor.visibleByDefault || Profile.careerState.SponsorUnlocked(sponsor.name)) {
					result.Add(sponsor);
				}
			}
			return result;
		}
	}

	public IList<SponsorDetails> UnlockedSponsors {
		get {
			var result = new List<SponsorDetails>();
			// The list stays empty outside career mode.
			if (InCareerMode) {
				foreach (SponsorDetails sponsor in Data.carPrefabManager.Sponsors) {
					if (Profile.careerState.SponsorUnlocked(sponsor.name)) {
						result.Add(sponsor);
					}
				}
			}
			return result;
		}
	}

	public SponsorDetails CanGetSponsor(int bucksAmount) {
		foreach (SponsorDetails sponsor in Data.carPrefabManager.Sponsors) {
			// Returns the first sponsor in list order that is still locked and whose cost is
			// strictly below the amount. Example: with 50 bucks, a sponsor costing 50 is skipped,
			// but one costing 49 matches.
			if (sponsor.bucksCost < bucksAmount && !Profile.careerState.SponsorUnlocked(sponsor.name)) {
				return sponsor;
			}
		}
		return null;
	}




    public bool NearLevelUp() {
		 return Profile.ProportionOfNextLevel >= 8f;
	}

	public void AwardXPForUpgrading(UpgradeAttributeState attribute, UpgradeSpecialisation.Type specialisation) {
		// The XP amount depends on whether the specialisation reports as unlocked when this is
		// called. PurchaseUpgrade calls it after upgrading and StartResearching before research
		// starts.
		if (attribute.SpecialisationUnlocked(specialisation)) {
			Profile.AddLevelProgress(RewardMechanics.ExperienceForUnlockingUpgradeSpecialisation);
		} else {
			Profile.AddLevelProgress(RewardMechanics.ExperienceForUpgradingSpecialisation);
		}
	}

    public void PurchaseUpgrade(IPersistentKeyStore keyStore, DriverState driver, UpgradeAttributeState attribute, UpgradeSpecialisation.Type specialisation) {
        // The tag is added only when that singleton instance exists.
        if (Appoxee.instance != null) {
            Appoxee.instance.AddTag("hasUpgraded");
        }

		// The upgrade is applied before XP is awarded, so the unlock check in AwardXPForUpgrading
		// sees the upgraded attribute.
		attribute.ImmediateUpgrade(specialisation, false);
		AwardXPForUpgrading(attribute, specialisation);

		// save so future races won't fast forward
		if (PlayState != null) {
			// Saved under the driver's own prefix, built from the play state prefix; outside a
			// play mode the change stays in memory only.
			attribute.SaveToPrefs(keyStore, driver.PrefsKeyPrefix(PlayState.PrefsKeyPrefix));
		}
	}

	public void StartResearching(IPersistentKeyStore keyStore, DriverState driver, UpgradeAttributeState attribute, UpgradeSpecialisation.Type specialisation) {
        if (Appoxee.instance != null) {
            Appoxee.instance.AddTag("hasUpgraded");
        }

		AwardXPForUpgrading(attribute, specialisation);

		// The research time comes from the attribute; completion is picked up later each frame by
		// Update through CheckForUpgradeCompletion.
		attribute.StartUpgrading(specialisation, attribute.TimeToResearch(specialisation));

		// save so future races won't fast forward
		if (PlayState != null) {
			attribute.SaveToPrefs(keyStore, driver.PrefsKeyPrefix(PlayState.PrefsKeyPrefix));
		}
	}


    /// <summary>
    /// Select the drivers for the Race
    /// Only called by driverManager.ForceRebuildOfRacingDrivers as the driver manager is the one deciding to re-choose drivers
    /// </summary>
    /// <param name="allDrivers"></param>
    /// <returns></returns>
    private IList<DriverState> FilterDrivers(IList<DriverState> allDrivers)
	{
        RaceDetails raceDetails = CurrentRaceDetails;
		if (raceDetails == null) {
            Debug.LogError(string.Format("Could not find raceDetails to use", PlayState.CurrentDriverNumber));
        }

        // A copy, so the finds and the sort below leave the caller's list untouched.
        List<DriverState> selectedDrivers = new List<DriverState>(allDrivers);

		// this will be the players driver
		DriverState playerDriver = selectedDrivers.Find(delegate (DriverState driver) { return driver.DriverNumber == PlayState.CurrentDriverNumber; });
		if (playerDriver == null) {
            Debug.LogError(string.Format("Could not find player driver {0} in list", PlayState.CurrentDriverNumber));
        }

		// now we need to pick a number of other drivers
		List<DriverState> picking = selectedDrivers.FindAll(delegate (DriverState driver) {
			if (driver == playerDriver) { return false; }
			// Drivers the play state excludes by number never enter the pool.
			if (PlayState.DriversToExclude.Contains(driver.DriverNumber)) { return false; }
			return true;
		});

		// sort them by their ability on the current track
		List<DriverState> sortedVersion = new List<DriverState>(picking);
		// Compares y to x, so the order is descending by ability on this race's track type.
		sortedVersion.Sort(delegate(DriverState x, DriverState y) {
			float attr1 = x.details.AbilityOnTrackType(raceDetails.trackDetails.trackType);
			float attr2 = y.details.AbilityOnTrackType(raceDetails.trackDetails.trackType);
			return attr2.CompareTo(attr1);
		});

		// just chose the N best ones per this pool
		List<DriverState> selected = new List<DriverState>();
		// The player always takes the first slot, whatever their ability.
		selected.Add(playerDriver);
		// Example: maxCompetitors 40 gives the player plus the 39 best candidates; GetRange needs
		// at least that many candidates after exclusions, or it throws.
		int otherDrivers = raceDetails.maxCompetitors - 1; // we already have 1 selected
		selected.AddRange(sortedVersion.GetRange(0, otherDrivers));

		return selected;
	}

    /// <summary>
    /// Set when the profile reports a consecutive-day reward, then turned into EarnedDailyReward on
    /// the next race completion.
    /// </summary>
    public bool DueANewDailyReward { get; private set; }
    /// <summary>
    /// Cleared by OnDailyRewardClaimed; it only controls whether the reward message shows.
    /// </summary>
    public bool EarnedDailyReward { get; private set; }

    public bool CheckForConsecutiveDaysReward()
    {
        // Returns true only when the profile reports a reward is due, and leaves the flag
        // unchanged otherwise.
        if (Profile.TestForConsecutiveDayReward())
        {
            DebugOut.LogWarning("Due a daily reward on next race completion");
            DueANewDailyReward = true;
            return true;
        }
        return false;
    }

    public void EarnDailyRewardOnRaceCompletion()
    {
        // this just determines whether the message will appear or not - Claiming it becomes separate
        if (DueANewDailyReward)
        {
            DebugOut.LogWarning("We were due a daily reward on next race completion, so now we've earned it");
            DueANewDailyReward = false;
            EarnedDailyReward = true;
        }
        else
        {
            DebugOut.LogWarning("We weren't due a daily reward");
        }
    }

    public void OnDailyRewardClaimed()
    {
        DebugOut.LogWarning("Claimed the daily reward");
        // Only clears the flag; granting the reward itself is not done here.
        EarnedDailyReward = false;
    }
}
