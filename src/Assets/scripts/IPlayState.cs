/*
 * Declares what the rest of the game reads and changes about one mode of play, grouped by concern:
 * season and week progress, the player's credits, the race weekend phase, tuning, race stages,
 * per-race upgrades and consumable boosts, rivalries, chase rule options and tutorials. The
 * interface holds no state itself, so where values live and how they are kept is left to each
 * implementer.
 */
using System.Collections.Generic;

/// <summary>
/// The state of one mode of play (career, season, test) as the rest of the game sees it.
/// Implemented by PlayState and its subclasses.
/// </summary>
public interface IPlayState
{
    string PrefsKeyPrefix { get; }
    IList<int> DriversToExclude { get; }
    string ScreenToFollowRaceSummary { get; }

    void CheckForFixesNeededPostLoad(UserProfile userProfile);
    void CheckForTimedCompletions();

    void Save();
    /// <summary>
    /// The overload lets a caller choose the IPersistentKeyStore written to, while the
    /// parameterless Save leaves that choice to the implementer.
    /// </summary>
    void Save(IPersistentKeyStore keyStore);

    // progress through the seasons
    int CurrentRace { get; set; }
    int CurrentSeason { get; set; }
    /// <summary>
    /// Unlike CurrentRace and CurrentSeason, CurrentWeek has no setter, so callers can only read
    /// it.
    /// </summary>
    int CurrentWeek { get; }
    CareerFlowPhase CurrentPhase { get; set; }
    void MarkAsStarted();
    void SetNextRace(int raceIndex, int seasonNumber);
    bool HaveStandingsToShow { get; }
    bool OnFirstRace { get; }
    bool OnSecondRace { get; }
    bool OnThirdRace { get; }
    void RecordRaceWinner(RaceDetails raceDetails, DriverManager driverManager);
    void HandleRaceEnd(DriverManager driverManager);
    void HandleSeasonEnd(DriverManager driverManager);

    // the player
    int CurrentDriverNumber { get; }
    int PlayerCredits { get; }
    void AddCredits(int numCredits);
    void UseCredits(int creditsAmount);
    float EngineSensitivity { get; }

    // race weekend
    RaceWeekendPhase CurrentRaceWeekendPhase { get; set; }
    int RaceWeekendSeed { get; set; }
    void StartNewRaceWeekend(int seed, int numberOfLaps);
    void CompleteRaceWeekend();

    // tuning
    int CurrentTuningStage { get; set; }
    int[] TuningStageResults { get; set; }
    float TuningPercentageScore { get; set; }
    bool DidAutoTune { get; set; }
    bool QualifiesForLastPlaceBoost { get; }
    void StartTuningInProgress(int numberOfStages);
    void ClearTuningResults();

    // race stages
    int CurrentRaceStage { get; }
    int NextRaceStage { get; }
    IList<int> RaceStageResults { get; }
    bool FullyCompletedPreviousActionSequence { get; }
    bool CanRewindToPreviousActionSequence { get; }
    int ActionBonus { get; }
    void StartRaceInProgress();
    void MarkCurrentRaceStageAsStarted();
    void RecordResultForCurrentRaceStage(int result);
    void MarkCurrentRaceStageAsCompleted();
    void RevertLastCompletedRaceStage();
    void WipeRaceResults();

    // per race tuning upgrades and consumable boosts
    void AddPerRaceTuningUpgrade(TuningUpgrade upgrade);
    bool HasPerRaceTuningUpgrade(TuningUpgrade upgrade);
    bool AutoConfigurePurchasedForThisRace { get; }
    void PurchaseAutoConfigure();
    /// <summary>
    /// TuningUpgrade is a [Flags] enum, so the value may combine several boosts: UnlimitedFuel |
    /// UnlimitedTires is 2 | 8 = 10. Test for one boost with a bitwise AND, not ==.
    /// </summary>
    TuningUpgrade ActiveConsumableBoosts { get; }
    int RacesRemainingOfRefuelBoost { get; }
    int RacesRemainingOfRepairBoost { get; }
    int RacesRemainingOfTiresBoost { get; }
    /// <summary>
    /// Takes any UpgradeAttributeType, whereas the three properties above each name one boost.
    /// </summary>
    int RacesRemainingOfBoostForAttribute(UpgradeAttributeType attributeType);
    void AddConsumableBoostsForAttribute(UpgradeAttributeType attributeType, int numberOfRaces);
    void UseOneRaceWorthOfConsumableBoosts();

    // rivalries
    void ProcessRivalryOnRaceEnd(DriverManager driverManager, NotificationUI notificationUI);
    void ProcessRivalryOnSeasonEnd();

    // chase rules
    bool Use2014Rules { get; set; }
    bool PromptedAbout2014Rules { get; set; }
    bool NotifiedThat2014RulesAreInEffect { get; set; }

    // tutorial
    int? TutorialInProgress { get; }
    bool TutorialAlreadyCompleted(int index);
}
