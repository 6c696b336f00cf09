/*
 * Runs one race weekend as a phase-driven flow: setup, a staged tuning mini-game, qualifying, the
 * race and its result screens. The weekend's progress lives in the shared IPlayState, which is
 * saved after most phase changes, while driver and race data live in SimulationState and are
 * persisted through the key store under the play state's prefix. Scene loads are asynchronous: a
 * level is requested from BackgroundLevelManager, and its completion callback dispatches on the
 * saved phase to rebuild the right screen. SetPlayState must be called before SetupForRace or
 * OnWeekendStart, because both read the play state at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class RaceWeekend : MonoBehaviour
{
    /// <summary>
    /// Passed to StartTuningInProgress whenever tuning begins or restarts.
    /// </summary>
    private const int kNumTuningStages = 3;

    private IPlayState playState;

    private DriverState playerDriver;

    public FrontEnd frontEnd;

    public BackgroundLevelManager backgroundLevelManager;

    public SimulationState simulationState;

    public TuningSimulator tuningSimulator;

    public RaceSimulator raceSimulator;

    public RaceActionSimulator raceActionSimulator;

    public UserProfile userProfile;

    /// <summary>
    /// Stays null until OnTrackAwake hands over the loaded track, so TrackLoaded and OnTrackLoaded
    /// both depend on that call coming first.
    /// </summary>
    private TrackSetup trackSetup;

    private IPersistentKeyStore keyStore;

    private RaceDetails raceDetails;

    /// <summary>
    /// Fails fast if any of the three simulators is unassigned; frontEnd and tuningSimulator are
    /// optional and are null-checked where they are used.
    /// </summary>
    void Start()
    {
        if (raceSimulator == null)
        {
            throw new System.Exception("RaceWeekend can't function without raceSimulator set");
        }

        if (raceActionSimulator == null)
        {
            throw new System.Exception("RaceWeekend can't function without raceActionSimulator set");
        }

        if (simulationState == null)
        {
            throw new MissingReferenceException("RaceWeekend needs a simulationState to function");
        }
    }

    public void SetPlayState(IPlayState _playState)
    {
        playState = _playState;
    }

    /// <summary>
    /// Stores the weekend's inputs and activates the object. It then passes
    /// playState.RaceWeekendSeed into the simulation, so a new weekend's seed has to be set in the
    /// play state first.
    /// </summary>
    public void SetupForRace(RaceDetails _raceDetails, DriverState _playerDriver, IPersistentKeyStore _keyStore)
    {
        raceDetails = _raceDetails;

        playerDriver = _playerDriver;

        keyStore = _keyStore;

        gameObject.SetActive(true);

        DebugOut.Log(string.Format("Setting up race weekend on {0} for {1}", _raceDetails.raceName, playerDriver.DisplayName));

        if (simulationState != null)
        {
            simulationState.SetupForRace(raceDetails, playerDriver, playState.RaceWeekendSeed);

            raceSimulator.SetupForRace(playState, _raceDetails, _playerDriver, _keyStore);
        }

        if(frontEnd != null && frontEnd.mapBackdropUI != null)
            frontEnd.mapBackdropUI.SetBackdropTexture(TrackDetails.MapBackdrop);
    }

    /// <summary>
    /// When frontEnd is null this logs an error and returns instead of throwing, so callers carry
    /// on without a screen change.
    /// </summary>
    private void SafeChangeScreen(string newScreenName)
    {
        if (frontEnd != null)
        {
            // avoid flickering and re-instantiation in case screen not actually changing
            if (!frontEnd.CurrentScreenName.Equals(newScreenName))
            {
                frontEnd.ChangeScreen(newScreenName);
            }
        }
        else
        {
            DebugOut.LogError("Can't change screen without a frontEnd");
        }
    }

    /// <summary>
    /// Chooses what to reload from the saved phase. PreSetup only goes back to the map screen. The
    /// three race phases load the track scene. Every other phase loads the garage scene with the UI
    /// hidden. Both loads end in CompleteSetup through OnSceneLoaded.
    /// </summary>
    public void RestoreFromSavedState()
    {
        DebugOut.Log("Starting: " + TrackDetails.sceneName);

        if (playState.CurrentRaceWeekendPhase == RaceWeekendPhase.PreSetup)
        {
            RestorePreSetup();
        }
        else if (playState.CurrentRaceWeekendPhase == RaceWeekendPhase.RaceInProgress ||
            playState.CurrentRaceWeekendPhase == RaceWeekendPhase.RaceResults ||
            playState.CurrentRaceWeekendPhase == RaceWeekendPhase.PostRace)
        {
            SetupRaceLevel(OnSceneLoaded);
        }
        else
        {
            LoadInfieldGarage(true, OnSceneLoaded);
        }
    }

    private void RestorePreSetup()
    {
        SafeChangeScreen("map.screen");
    }

    public void LoadInfieldGarage(bool hideUIWhileLoading, BackgroundLevelManager.LoadCompleteDelegate completionDelegate)
    {
        // The loading screen appears only when LoadLevelAsync returns true; if it returns false,
        // the current screen stays up.
        if (backgroundLevelManager.LoadLevelAsync("InfieldGarage", completionDelegate))
        {
            // send to loading screen and wait
            if(hideUIWhileLoading)
                SafeChangeScreen("race.loading");
        }
    }

    public void SetupRaceLevel(BackgroundLevelManager.LoadCompleteDelegate completionDelegate)
    {
        if (backgroundLevelManager.LoadLevelAsync(TrackDetails.sceneName, completionDelegate))
        {
            // send to loading screen and wait
            SafeChangeScreen("race.loading");
        }
    }

    private void OnSceneLoaded(string levelName)
    {
        CompleteSetup();
    }

    /// <summary>
    /// Reloads simulation data saved for this weekend, then maps the phase to a setup step.
    /// TuningResults reopens the tuning stages rather than the results screen, and Qualifying and
    /// PreRace both go straight to starting the race.
    /// </summary>
    public void CompleteSetup()
    {
        if (simulationState != null)
        {
            simulationState.LoadFromPrefs(keyStore, playState.PrefsKeyPrefix);
        }

        switch (playState.CurrentRaceWeekendPhase)
        {
            default:
                DebugOut.LogError(string.Format("Unexpected RaceWeekendPhase: {0}", playState.CurrentRaceWeekendPhase));
                break;
            case RaceWeekendPhase.PreTuning:
            case RaceWeekendPhase.TuningInProgress:
                SetupPreTuning();
                break;
            case RaceWeekendPhase.TuningResults:
                SetupTuningInProgress();
                break;
            case RaceWeekendPhase.Qualifying:
            case RaceWeekendPhase.PreRace:
                SetupQualifying();
                break;
            case RaceWeekendPhase.RaceInProgress:
                SetupRaceInProgress(false);
                break;
            case RaceWeekendPhase.RaceResults:
                RestoreRaceResults();
                break;
            case RaceWeekendPhase.PostRace:
                RestorePostRace();
                break;
        }
    }

    public void Stop()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The default seed is the number of milliseconds since startup, floored; for example, 12.3456
    /// s gives 12345. An explicit override replaces it, which makes the weekend repeatable. The
    /// play state is started and saved before SetupForRace so the simulation receives the new seed.
    /// </summary>
    public void OnWeekendStart(RaceDetails _raceDetails, DriverState _playerDriver, IPersistentKeyStore _keyStore, int? seedOverride)
    {
        int seed = Mathf.FloorToInt(Time.realtimeSinceStartup * 1000);

        if (seedOverride.HasValue)
        {
            seed = seedOverride.Value;
        }

        playState.StartNewRaceWeekend(seed, (int)_raceDetails.m_numberofLaps);

        playState.Save();

        SetupForRace(_raceDetails, _playerDriver, _keyStore);

        simulationState.StartNewRace(playState.RaceWeekendSeed, playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedDamage), playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedFuel), playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedTires));
        simulationState.SaveToPrefs(keyStore, playState.PrefsKeyPrefix);
    }

    public TrackSetup TrackSetup
    {
        get
        {
            return trackSetup;
        }
    }

	public RaceDetails RaceDetails
	{
		get
		{
			return raceDetails;
		}
	}

	public TrackDetails TrackDetails
	{
		get
		{
			return raceDetails.trackDetails;
		}
	}

    public bool TrackLoaded
    {
        get
        {
            return trackSetup != null;
        }
    }

    /// <summary>
    /// Called as the track scene wakes up, ahead of the load-complete callback, which is why
    /// OnTrackLoaded can require trackSetup to be set.
    /// </summary>
    public void OnTrackAwake(TrackSetup _trackSetup, bool skipToVictory)
    {
        DebugOut.Log("OnTrackAwake");

        trackSetup = _trackSetup;

        raceSimulator.SetupWithTrack(trackSetup);
    }

    public void SetupPreTuning()
    {
        StartTuning();
    }
    float m_startTuningTime;

    /// <summary>
    /// Records when tuning started, so OnTuningComplete can report how long it took.
    /// </summary>
    public void StartTuning()
    {
        playState.StartTuningInProgress(kNumTuningStages);
        playState.Save();

        m_startTuningTime = Time.time;

        SetupTuningInProgress();
    }

    public void SetupTuningInProgress()
    {
        SafeChangeScreen("tuning.stages");

        if (tuningSimulator != null)
        {
            // When the restart is taken, CompleteSetup sees PreTuning and calls SetupPreTuning,
            // then StartTuning, which re-enters this method with fresh results.
            if (playState.TuningStageResults == null && playState.CurrentTuningStage > 0)
            {
                // this is an edge case where tuning is being set to start from scratch,
                // but the completion of an individual tuning stage was saved
                // drop back to start of tuning and try again
                playState.CurrentRaceWeekendPhase = RaceWeekendPhase.PreTuning;
                playState.ClearTuningResults();

                playState.StartTuningInProgress(kNumTuningStages);
                playState.Save();

                m_startTuningTime = Time.time;
                
                CompleteSetup();

                return;
            }

            int tuningDifficultyLevel = userProfile.tuningDifficultyLevel;

            tuningSimulator.enabled = true;
            // Passing the saved stage, results and score lets a restored weekend resume part-way
            // through tuning.
            tuningSimulator.Reset(tuningDifficultyLevel, playState.CurrentTuningStage, playState.TuningStageResults, playState.RaceWeekendSeed, playState.EngineSensitivity, 
                playState.TuningPercentageScore);
        }
        else
        {
            // Without a tuning simulator, each stage finishes at once with result 0.
            // ProgressToNextTuningStage calls back in here, so the stages are worked through one
            // after another until the last one completes.
            SimulateTuningStageComplete(0, 0.0f);
        }
    }

    public void SimulateTuningStageComplete(int result, float percent)
    {
        OnTuningResultDetermined(playState.CurrentTuningStage, result, percent);
    }

    /// <summary>
    /// A stage-index mismatch is only logged. The result is still written at stageIndex when that
    /// index is within the array, and progression then advances from the play state's own counter.
    /// Returns true once the last stage has finished.
    /// </summary>
    public bool OnTuningResultDetermined(int stageIndex, int result, float currentPercent)
    {
        if (stageIndex != playState.CurrentTuningStage)
        {
            DebugOut.LogError(string.Format("Completed tuning stage {0} but state suggests stage is {1}", stageIndex, playState.CurrentTuningStage));
        }

        if (stageIndex < playState.TuningStageResults.Length)
        {
            playState.TuningStageResults[stageIndex] = result;
        }

        if (tuningSimulator != null)
            playState.DidAutoTune = tuningSimulator.DidAutoTune;
        playState.TuningPercentageScore = currentPercent;

        return ProgressToNextTuningStage();
    }

    private bool ProgressToNextTuningStage()
    {
        // After the increment, reaching TuningStageResults.Length ends tuning. For example, with
        // three stages, finishing stage 2 makes the counter 3, and OnTuningComplete runs.
        playState.CurrentTuningStage++;

        if (playState.CurrentTuningStage >= playState.TuningStageResults.Length)
        {
            OnTuningComplete(true);
            playState.Save();
            return true;
        }

        DebugOut.Log(string.Format("Progressing to stage {0} of {1}", playState.CurrentTuningStage, playState.TuningStageResults.Length));

        SetupTuningInProgress();
        playState.Save();

        return false;
    }

    /// <summary>
    /// Fills every stage with the same result and completes tuning with playedProperly false, so no
    /// achievement or duration analytics are sent. No Save is made here.
    /// </summary>
    public void SkipTuning(int fakeResult)
    {
        m_startTuningTime = Time.time;

        playState.StartTuningInProgress(kNumTuningStages);

        for (int i = 0; i < playState.TuningStageResults.Length; i++)
        {
            playState.TuningStageResults[i] = fakeResult;
        }

        OnTuningComplete(false);
    }

    private void OnTuningComplete(bool playedProperly)
    {
        // The loop starts with isPerfect true, so an empty results array also counts as perfect.
        bool isPerfect = true;
        for (int i = 0; i < playState.TuningStageResults.Length; i++)
		{
            if (playState.TuningStageResults[i] != 4)
            {
                isPerfect = false;
                break;
            }
		}

        if (playedProperly && isPerfect)
        {
            SocialProfile.S_Instance().EarnedAchievementProgress((int)SocialProfile.AchievementID_e.A_AWESOME_QUALIFYING, 100.0f);
        }

        FeedTuningResultsIntoSimulation();

        // The check that time has moved on keeps zero-length intervals out of analytics.
        if (playedProperly && Time.time > m_startTuningTime)
            Analytics.S_Instance().TrackTimeInterval(Analytics.TrackingEventCategories_e.TEC_QUALIFYING, (Time.time - m_startTuningTime), "OnTuningComplete", "Tuning Duration");
    }

    /// <summary>
    /// Adjusts the difficulty step by the sum of the stage results. For example, results 2,2,2 give
    /// 6, which is one step up, and 4,4,4 give 12, two steps up. A total of 2 is one step down, 1
    /// is two steps down, and 0 or below is three steps down. Totals from 3 to 5 leave it
    /// unchanged. The level is then clamped to the valid indices of difficultySettings and saved.
    /// </summary>
    private void UseTuningResultsToSetNextTuningDifficulty()
    {
        int totalTuningResult = 0;

        for (int i = 0; i < playState.TuningStageResults.Length; i++)
        {
            totalTuningResult += playState.TuningStageResults[i];
        }

        if (totalTuningResult >= 0x6)
        {
            userProfile.tuningDifficultyLevel++;

            if (totalTuningResult >= 0xA)
            {
                userProfile.tuningDifficultyLevel++;
            }
        }
        else if (totalTuningResult <= 0x2)
        {
            userProfile.tuningDifficultyLevel--;

            if (totalTuningResult <= 0x1)
            {
                userProfile.tuningDifficultyLevel--;

                if (totalTuningResult <= 0x0)
                {
                    userProfile.tuningDifficultyLevel--;
                }
            }
        }

        userProfile.tuningDifficultyLevel = Mathf.Clamp(userProfile.tuningDifficultyLevel, 0, TuningSimulator.difficultySettings.Length - 1);
        userProfile.Save();
    }

    private void FeedTuningResultsIntoSimulation()
    {
        // test result at 5 should have no effect
        
        float playerTuningScore = playState.TuningPercentageScore * 12.0f;       // normalized to 12 points
        float raceDayFormOffset = 0.0f;

        float expectedPerformance = simulationState.driverManager.PlayerDriver.ExpectedPerformanceBasedOnUpgrades;

        // Scores from 3 up to 5 leave the offset at zero. For example, a percentage of 0.5 gives a
        // score of 6 and an offset of 1 × 0.014285714 ≈ 0.0143. A score of 12 gives 7 ×
        // 0.014285714 ≈ 0.1.
        if (playerTuningScore >= 5.0f)
        {
            raceDayFormOffset = (playerTuningScore - 5.0f) * 0.014285714f; 
        }
        else if (playerTuningScore < 3.0f)
        {
            // The penalty is larger for lower scores. For example, with an expected performance of
            // 0.6 and a score of 1.2, the offset is -0.6 / 2.2 ≈ -0.273.
            raceDayFormOffset = -expectedPerformance / (playerTuningScore + 1.0f);
        }

        // The correction makes expected plus offset land exactly on 0 or 1. For example, expected
        // 0.95 with offset 0.1 becomes offset 0.05.
        if (expectedPerformance + raceDayFormOffset < 0.0f)
        {
            // Ensures expected performance is not offsetted into negative numbers.
            raceDayFormOffset -= expectedPerformance + raceDayFormOffset;
        }
        else if (expectedPerformance + raceDayFormOffset > 1.0f)
        {
            raceDayFormOffset += 1.0f - (expectedPerformance + raceDayFormOffset);
        }

        simulationState.driverManager.PlayerDriver.m_raceDayForm = raceDayFormOffset;

        // Recalculate the base lap time based on new race day form number.
        simulationState.driverManager.PlayerDriver.GenerateBaseLapTime();
    }

    private void Swap<T>(ref T valueA, ref T valueB)
    {
        T temp = valueA;
        valueA = valueB;
        valueB = temp;
    }

    public void ProgressToTuningResults()
    {
        playState.CurrentRaceWeekendPhase = RaceWeekendPhase.TuningResults;

        SetupTuningResults();
    }

    private void SetupTuningResults()
    {
        SafeChangeScreen("tuning.results");
    }

    /// <summary>
    /// Resets every piece of tuning progress and saves. It then restarts the simulated race with
    /// the same weekend seed, so the replay starts from the same generated field before tuning
    /// begins again.
    /// </summary>
    public void RewindTuning(bool postAnalytics=true)
    {
        playState.CurrentRaceWeekendPhase = RaceWeekendPhase.PreTuning;
        playState.ClearTuningResults();
        playState.CurrentTuningStage = 0;
        playState.TuningPercentageScore = 0.0f;

        playState.Save();

        simulationState.StartNewRace(playState.RaceWeekendSeed, playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedDamage), playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedFuel), playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedTires));
        simulationState.SaveToPrefs(keyStore, playState.PrefsKeyPrefix);

        StartTuning();
        SetupTuningInProgress();

        if (postAnalytics)
        {
            Dictionary<string, object> facts = new Dictionary<string, object>
            {
				{"gameMode", (playState.GetType() == typeof(CareerState)) ? "CAREER" : (playState.GetType() == typeof(SeasonState)) ? "SEASON" : "TUTORIAL" },
				{"rewindType", "RACEEVENT"}
			};

            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_QUALIFYING, "Rewind Tuning", "Rewind", (int)TrackTypes.TrackType_e.TT_USER_ACTION, "rewindGameplay", null, facts);
        }
    }

    /// <summary>
    /// Boosting runs between generating qualifying and recording start positions, so any swap made
    /// by the boost is what the grid keeps.
    /// </summary>
    private void SetupSimStateForQualifying()
    {
        simulationState.GenerateQualifyingResults(playState.RaceWeekendSeed);

        HandleLastPlaceBoosting();

        simulationState.RecordStartPositions();
    }

	public void StartQualifying()
	{
        // Difficulty is adjusted from the results just played, before qualifying is generated, so
        // the change applies to the next tuning session.
        UseTuningResultsToSetNextTuningDifficulty();
        SetupSimStateForQualifying();
        SetupQualifying();
    }

    private void HandleLastPlaceBoosting()
    {
        // Positions are zero-based here, so the player is last when their position equals Count -
        // 1. The driver just ahead is looked up by indexing m_racingDrivers with the position,
        // which relies on the list being in position order.
        if (playerDriver.racePosition == simulationState.driverManager.m_racingDrivers.Count - 1)
        {
            DriverState previousDriver = simulationState.driverManager.m_racingDrivers[playerDriver.racePosition - 1];

            if (playState.QualifiesForLastPlaceBoost)
            {
                // always matches the previous driver
                Swap(ref playerDriver.qualifyingLap1, ref previousDriver.qualifyingLap1);
                Swap(ref playerDriver.qualifyingLap2, ref previousDriver.qualifyingLap2);
                // Re-sorting after the lap swap updates the order, so the player moves ahead of
                // the driver they traded laps with.
                simulationState.SortRacingDrivers();
            }
        }
    }

    public void SetupQualifying()
    {
        StartRaceInProgress();
    }

    public void ProgressToRace()
    {
        playState.CurrentRaceWeekendPhase = RaceWeekendPhase.PreRace;
        playState.Save();

        SetupPreRace();
    }

    private void SetupPreRace()
    {
        SafeChangeScreen("race.prerace");
    }

    /// <summary>
    /// Start positions are recorded and saved as soon as the load is requested, without waiting for
    /// the scene; the race screen itself comes from OnTrackLoaded.
    /// </summary>
    public void StartRaceInProgress()
    {
        backgroundLevelManager.LoadLevelAsync(TrackDetails.sceneName, OnTrackLoaded);

        simulationState.RecordStartPositions();
        simulationState.SaveToPrefs(keyStore, playState.PrefsKeyPrefix);
    }

    void OnTrackLoaded(string levelName)
    {
        DebugOut.Log("OnTrackLoaded: " + levelName);
        if (trackSetup == null)
        {
            throw new System.Exception("Can't run the race without the track properly awake");
        }

        SetupRaceInProgress(false);
    }

    private void SetupRaceInProgress(bool rewinding)
    {        
        SafeChangeScreen("race.stages");
        
        raceSimulator.SetupRaceInProgress(rewinding);
    }

    void OnRaceComplete()
    {
        playState.CurrentRaceWeekendPhase = RaceWeekendPhase.RaceResults;
        playState.Save();

        SetupRaceResults();
    }

    public void OnSummaryAcknowledged()
    {
        // Goes through frontEnd directly, so frontEnd must be set here, unlike in
        // SafeChangeScreen.
        frontEnd.ChangeScreen(playState.ScreenToFollowRaceSummary);
    }

    /// <summary>
    /// Reuses the trackSetup kept from OnTrackAwake during the scene load to replay the victory
    /// sequence before showing the summary.
    /// </summary>
    private void RestoreRaceResults()
    {
        raceSimulator.SetupWithTrack(trackSetup);
        raceSimulator.ReshowVictorySequence();

        SetupRaceResults();
    }

    private void SetupRaceResults()
    {
        SafeChangeScreen("race.summary");
    }

    /// <summary>
    /// Rebuilds the race from the weekend seed, places the player at the tuning simulator's start
    /// position, and re-runs qualifying with boosting. It then marks every driver as qualified,
    /// saves, and clears earlier race results before restarting the race screen.
    /// </summary>
    public void RewindRace()
    {
        simulationState.StartNewRace(playState.RaceWeekendSeed, playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedDamage), playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedFuel), playState.HasPerRaceTuningUpgrade(TuningUpgrade.UnlimitedTires));

        // Set player starting position based on race day form offset.
        playerDriver.startPosition = tuningSimulator.GetPlayerStartPosition();
        playerDriver.racePosition = tuningSimulator.GetPlayerStartPosition();

        SetupSimStateForQualifying();

        simulationState.driverManager.MarkAllAsQualified();

        simulationState.SaveToPrefs(keyStore, playState.PrefsKeyPrefix);

        playState.WipeRaceResults();

        SetupRaceInProgress(false);
    }

    public void RewindEvent()
    {
        // there's no significant benefit in reloading sim state for first stage
        // of race
        if (playState.CurrentRaceStage <= 1)
        {
            RewindRace();
        }
        else
        {
            // Stepping back a stage and then reloading the simulation from the key store restores
            // the data saved for the earlier stage. The rewinding flag tells the race simulator it
            // is resuming, not starting fresh.
            playState.RevertLastCompletedRaceStage();

            DebugOut.Log(string.Format("RewindEvent: Reverted to race stage {0}/{1}", playState.CurrentRaceStage, playState.NextRaceStage));

            if (simulationState != null)
            {
                simulationState.LoadFromPrefs(keyStore, playState.PrefsKeyPrefix);
            }

            SetupRaceInProgress(true);
        }
    }

    /// <summary>
    /// Its signature matches the level-load delegate, so it can be passed as a load callback to
    /// restart tuning.
    /// </summary>
    public void OnRewindLoadComplete(string levelName)
    {
        SetupPreTuning();
    }

    /// <summary>
    /// Only records and saves the phase; the matching screen comes from RestorePostRace when the
    /// weekend is later restored.
    /// </summary>
    public void ProgressToPostRace()
    {
        playState.CurrentRaceWeekendPhase = RaceWeekendPhase.PostRace;
        playState.Save();
    }

    private void RestorePostRace()
    {
        raceSimulator.SetupWithTrack(trackSetup);
        raceSimulator.ReshowVictorySequence();

        SetupPostRace();
    }

    private void SetupPostRace()
    {
        SafeChangeScreen("race.results");
    }
}
