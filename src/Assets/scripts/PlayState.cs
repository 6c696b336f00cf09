/*
 * Keeps one career's progress and writes it to, and reads it from, an IPersistentKeyStore under
 * keys prefixed with the subclass's PrefsKeyPrefix. The progress covers race and season position,
 * credits, per-race tuning upgrades, previous race winners, race-weekend stage progress, rivalry
 * counters and consumable boost counters. WriteToPlayerPrefs stores a version number with the
 * data, and LoadFromPlayerPrefs uses it to fill defaults for keys that older saves lack. During a
 * race weekend, callers go through StartNewRaceWeekend, StartTuningInProgress and
 * StartRaceInProgress, then call the per-stage Mark/Record methods for each stage.
 * ProcessRivalryOnRaceEnd drives the rivalry cycle after each race, either counting down to a new
 * rival or advancing the current one through its taunt stages.
 */
using System;
using System.Text;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public abstract class PlayState : MonoBehaviour, IPlayState
{
    /// <summary>
    /// The version key is stored under the same prefix as every other value. Raising
    /// kCurrentVersion only works safely together with a matching storedVersion branch in
    /// LoadFromPlayerPrefs.
    /// </summary>
    private const string kVersionKey = "playstate_version";
    private const int kCurrentVersion = 4;

	protected abstract void CheckForCreditsAchievement();
	
	public bool allowSaving = true;
    /// <summary>
    /// Maps a race number to the driver number of its last recorded winner. It is saved as
    /// "race:driver" pairs joined by semicolons, for example "3:12;5:7".
    /// </summary>
    private Dictionary<int, int> previousWinners = new Dictionary<int, int>();
	/// <summary>
	/// Upper bound for credits: AddCredits clamps to it, and MaxAllStats sets credits straight to
	/// it.
	/// </summary>
	private const int kMaxCredits = 999999999;

    public abstract IList<int> DriversToExclude { get; }
    public abstract string PrefsKeyPrefix { get; }
    public abstract string ScreenToFollowRaceSummary { get; }

    /// <summary>
    /// Driver number of the active rival, or -1 when there is none. ProcessRivalryOnRaceEnd treats
    /// any value above zero as an active rivalry.
    /// </summary>
    public int currentRival = -1;
    /// <summary>
    /// EndRivalry schedules another rivalry only while rivalsThisSeason is below this limit.
    /// </summary>
    private const int kMaxRivalsPerSeason = 2;
    /// <summary>
    /// Passed to UnityEngine.Random.Range(int, int), whose upper bound is exclusive, so the gap
    /// between rivalries is 2 to 4 races.
    /// </summary>
    private const int kMinRacesBetweenRivals = 2;
    private const int kMaxRacesBetweenRivals = 5;
    private const int kNumStages = 3;

    public int rivalsThisSeason = 0;

    /// <summary>
    /// Countdown in race ends until the next rivalry starts. -1 means none is scheduled, and only
    /// values above zero are counted down by ProcessRivalryOnRaceEnd.
    /// </summary>
    public int racesBeforeNextRivalryStarts = -1;
    /// <summary>
    /// Driver numbers that StartNewRivalry refuses to pick; saved as a semicolon-separated list.
    /// </summary>
    private List<int> recentRivals = new List<int>();

    /// <summary>
    /// Per-side rivalry counters that StartNewRivalry sets to 21. Integer division by 10 gives the
    /// current rivalry stage (2, 1 or 0).
    /// </summary>
    public int rivalryLossesRemaining = 0;
    public int rivalryWinsRemaining = 0;

    protected PlayState() { }

    protected virtual void Start() { }

    /// <summary>
    /// Virtual so subclasses can wipe their own extra state; the base version only restores
    /// defaults.
    /// </summary>
    public virtual void WipeToDefaults()
    {
        InitialiseFromDefaults();
    }

    /// <summary>
    /// A fresh career starts in InitialSetup, so Started stays false until MarkAsStarted moves it
    /// to the shop phase.
    /// </summary>
    public virtual void InitialiseFromDefaults()
    {
        CurrentRace = 0;
        CurrentSeason = 0;
        PlayerCredits = 10000;
        CurrentPhase = CareerFlowPhase.InitialSetup;
        ClearPerRaceTuningUpgrades();
        // Resets the current rival and the season count, and schedules the first rivalry according
        // to RivalriesStartImmediately.
        ClearRivalryOnReset();
        RacesRemainingOfRefuelBoost = 0;
        RacesRemainingOfRepairBoost = 0;
        RacesRemainingOfTiresBoost = 0;
        
        Use2014Rules = true; // new restarts are always 2014 rules
        PromptedAbout2014Rules = true;
        NotifiedThat2014RulesAreInEffect = true;
    }

    public virtual void CheckForFixesNeededPostLoad(UserProfile userProfile)
    {
    }

	// Returns true on success, false on failure
    protected virtual bool LoadFromPlayerPrefs(IPersistentKeyStore keyStore)
    {
        // Read first so the version branches below know which keys the save actually contains.
        int storedVersion = keyStore.GetInt(PrefsKey(kVersionKey));

        CurrentRace = keyStore.GetInt(PrefsKey("current_race"));
        CurrentSeason = keyStore.GetInt(PrefsKey("current_season"));
        PlayerCredits = keyStore.GetInt(PrefsKey("player_credits"));
        PerRaceTuningUpgrades = (TuningUpgrade)keyStore.GetInt(PrefsKey("per_race_tuning_upgrades"));
        CurrentPhase = CareerFlowPhaseFromString(keyStore.GetString(PrefsKey("current_phase")));
        // On this early return, race, season, credits and upgrades have already been overwritten
        // from the store, so a failed load does not leave the previous state intact.
        if (CurrentPhase == CareerFlowPhase.Invalid)
        {
            DebugOut.LogWarning(string.Format("Unrecognised CareerFlowPhase: {0}", keyStore.GetString(PrefsKey("current_phase"))));
            return false;
        }

        LoadPreviousWinnersFromPrefsString(keyStore.GetString(PrefsKey("previous_winners")));

        // Race-weekend keys are always written, but they are only read back while the career is
        // mid-weekend. Otherwise the weekend properties keep whatever values they already had.
        if (CurrentPhase == CareerFlowPhase.InRaceWeekend)
        {
            if (!LoadRaceWeekendFromPlayerPrefs(keyStore))
                return false;
        }

        // Saves older than version 1 have no boost counters, so all three start at zero.
        if (storedVersion < 1)
        {
            RacesRemainingOfRefuelBoost = 0;
            RacesRemainingOfRepairBoost = 0;
            RacesRemainingOfTiresBoost = 0;
        }
        else
        {
            RacesRemainingOfRefuelBoost = keyStore.GetInt(PrefsKey("RacesRemainingOfRefuelBoost"));
            RacesRemainingOfRepairBoost = keyStore.GetInt(PrefsKey("RacesRemainingOfRepairBoost"));
            RacesRemainingOfTiresBoost = keyStore.GetInt(PrefsKey("RacesRemainingOfTiresBoost"));
        }

        if (storedVersion < 2)
        {
            // Saves from before this version are marked as on 2012 rules;
            // new players will set the rules to 2014 when they are first created
            Use2014Rules = false;
            PromptedAbout2014Rules = false;
            NotifiedThat2014RulesAreInEffect = false;
        }
        else
        {
            Use2014Rules = keyStore.GetInt(PrefsKey("Use2014Rules")) != 0;
            PromptedAbout2014Rules = keyStore.GetInt(PrefsKey("PromptedAbout2014Rules")) != 0;
            NotifiedThat2014RulesAreInEffect = keyStore.GetInt(PrefsKey("NotifiedThat2014RulesAreInEffect")) != 0;
        }

        // As a result, a version-2 save loads the Use and Prompted flags from the store but ends
        // with the Notified flag false. From version 3 on, all three flags come from the store.
        if (storedVersion < 3)
        {
            NotifiedThat2014RulesAreInEffect = false;
        }
        else
        {
            NotifiedThat2014RulesAreInEffect = keyStore.GetInt(PrefsKey("NotifiedThat2014RulesAreInEffect")) != 0;
        }

        // Rivalry keys exist only in version-4 saves; older saves get a freshly reset rivalry
        // instead.
        if (storedVersion < kCurrentVersion)
            FixRivalryState(); // a newly added part of the save file, as of this version
        else
            LoadRivalryState(keyStore);

        return true;
    }

    public virtual void CheckForTimedCompletions() { }

    /// <summary>
    /// For example, prefix "career" and key "current_race" give "career.current_race".
    /// </summary>
    protected string PrefsKey(string key)
    {
        return PrefsKeyPrefix + "." + key;
    }

    /// <summary>
    /// Uses the key exactly as given, without PrefsKey. A missing key yields null rather than a
    /// default int.
    /// </summary>
    protected int? LoadOptionalIntPreference(IPersistentKeyStore keyStore, string key) {
        return keyStore.HasKey(key) ? (int?)(keyStore.GetInt(key)) : null;
    }

    /// <summary>
    /// Deleting the key for null keeps the round trip exact, because LoadOptionalIntPreference then
    /// returns null again.
    /// </summary>
    protected void SaveOptionalIntPreference(IPersistentKeyStore keyStore, string key, int? value) {
        if (value.HasValue)
            keyStore.SetInt(key, value.Value);
        else
            keyStore.DeleteKey(key);
    }

    public int CurrentRace { get; set; }

    public int CurrentSeason { get; set; }

    public int PlayerCredits { get; protected set; }

    public CareerFlowPhase CurrentPhase { get; set; }

    /// <summary>
    /// True once the career has moved past InitialSetup into any valid phase.
    /// </summary>
    public bool Started { get { return ((CurrentPhase != CareerFlowPhase.Invalid) && (CurrentPhase != CareerFlowPhase.InitialSetup)); } }

    public void MarkAsStarted()
    {
        CurrentPhase = CareerFlowPhase.InRaceShop;
    }

    public CareerFlowPhase CareerFlowPhaseFromString(string value)
    {
        return CareerFlowPhaseFromString2(value);
    }

    /// <summary>
    /// Parses by enum member name, matching the ToString() form that WriteToPlayerPrefs stores.
    /// </summary>
    public static CareerFlowPhase CareerFlowPhaseFromString2(string value)
    {
        object phase = System.Enum.Parse(typeof(CareerFlowPhase), value);
        if (phase == null)
            return CareerFlowPhase.Invalid;

        return (CareerFlowPhase)phase;
    }

    public TuningUpgrade PerRaceTuningUpgrades { get; protected set; }

    #region RaceWeekend

    public RaceWeekendPhase CurrentRaceWeekendPhase { get; set; }

    public int RaceWeekendSeed { get; set; }

    public int CurrentTuningStage { get; set; }
    public int[] TuningStageResults { get; set; }
    public float TuningPercentageScore { get; set; }
    public bool DidAutoTune { get; set; }

    /// <summary>
    /// Averages every tuning stage result, and ClearTuningResults leaves -1 in unplayed stages. For
    /// example, {2, 1, 0} averages 1 and qualifies, while {2, -1, -1} averages 0 and does not.
    /// TuningStageResults must be non-null here.
    /// </summary>
    public bool QualifiesForLastPlaceBoost
    {
        get
        {
            double averageTuningResult = TuningStageResults.Average();
            return averageTuningResult >= 1;
        }
    }
    
    /// <summary>
    /// CurrentRaceStage counts completed stages, and NextRaceStage is one higher while a stage is
    /// being played.
    /// </summary>
    public int CurrentRaceStage { get; private set; }
    public int NextRaceStage { get; private set; }

    public bool RaceStageIsInProgress { get { return NextRaceStage > CurrentRaceStage; } }

    /// <summary>
    /// Example: with Current 2 and Next 3 (stage 2 in progress) it returns 2; with Current 2 and
    /// Next 2 (idle after two stages) it returns 1; with Current 0 it returns 0.
    /// </summary>
    public int RaceStageToRewindTo
    {
        get
        {
            // If we're in the middle of a stage, rewind to that stage
            // otherwise rewind to the previous completed ActionSequence
            if (RaceStageIsInProgress)
                return CurrentRaceStage;
            else if (CurrentRaceStage > 0)
                return CurrentRaceStage - 1;
            else
                return 0;
        }
    }
    
    /// <summary>
    /// Holds one result per completed race stage. It is null until StartRaceInProgress or a load
    /// creates it, and WipeRaceResults sets it back to null.
    /// </summary>
    private List<int> raceStageResults;

    public IList<int> RaceStageResults { get { return raceStageResults; } }

    public void WipeRaceResults()
    {
        raceStageResults = null;
    }

    /// <summary>
    /// Example: with Current 3 and Next 3, a previous sequence is fully done, so LastCompletedStage
    /// is 2. With Current 3 and Next 4 it is 3.
    /// </summary>
    public bool FullyCompletedPreviousActionSequence { get { return (CurrentRaceStage > 0) && !RaceStageIsInProgress; } }
    public int LastCompletedStage { get { return FullyCompletedPreviousActionSequence ? CurrentRaceStage - 1 : CurrentRaceStage; } }

    public void MarkCurrentRaceStageAsStarted()
    {
        NextRaceStage = CurrentRaceStage + 1;
    }

    /// <summary>
    /// Must follow MarkCurrentRaceStageAsStarted and come before MarkCurrentRaceStageAsCompleted,
    /// so that after the Add the count equals NextRaceStage. The list must already exist, or Add
    /// fails.
    /// </summary>
    public void RecordResultForCurrentRaceStage(int result)
    {
        raceStageResults.Add(result);
        if (raceStageResults.Count != NextRaceStage)
        {
            DebugOut.LogWarning(string.Format("Inconsistent number of results in the play-state ({0} instead of {1}) after completion",
                raceStageResults.Count, NextRaceStage));
        }
    }

    /// <summary>
    /// Closing a stage makes Current catch up with Next, so RaceStageIsInProgress becomes false.
    /// </summary>
    public void MarkCurrentRaceStageAsCompleted()
    {
        CurrentRaceStage = NextRaceStage;
    }

    public bool CanRewindToPreviousActionSequence { get { return CurrentRaceStage > RaceStageToRewindTo; } }

    /// <summary>
    /// Trace: with Current 3, Next 3 and three results, LastCompletedStage is 2. Current becomes 2
    /// and Next becomes 3, and the last result is removed, leaving two results, which matches
    /// Current.
    /// </summary>
    public void RevertLastCompletedRaceStage()
    {
        int lastStage = LastCompletedStage;
        CurrentRaceStage = lastStage;
        MarkCurrentRaceStageAsStarted();
        if (raceStageResults.Count > 0)
        {
            int resultIndexToRemove = raceStageResults.Count - 1;
            raceStageResults.RemoveAt(resultIndexToRemove);
        }
        else
        {
            DebugOut.LogWarning(string.Format("Reverting, but no stage results yet recorded (C: {0} N: {1})", CurrentRaceStage, NextRaceStage));
        }
        if (raceStageResults.Count != CurrentRaceStage)
        {
            DebugOut.LogWarning(string.Format("Inconsistent number of results in the play-state ({0} instead of {1}) after revert",
                raceStageResults.Count, NextRaceStage));
        }
    }

    public RaceWeekendPhase RaceWeekendPhaseFromString(string value)
    {
        return RaceWeekendPhaseFromString2(value);
    }

    public static RaceWeekendPhase RaceWeekendPhaseFromString2(string value)
    {
        object phase = System.Enum.Parse(typeof(RaceWeekendPhase), value);
        if (phase == null)
            return RaceWeekendPhase.Invalid;

        return (RaceWeekendPhase)phase;
    }

    /// <summary>
    /// Starts a weekend with tuning and racing not begun: both stage indices are -1 and the results
    /// are cleared. CurrentPhase itself is not changed here.
    /// </summary>
    public void StartNewRaceWeekend(int seed, int numberOfLaps)
    {
        CurrentRaceWeekendPhase = RaceWeekendPhase.PreSetup;
        RaceWeekendSeed = seed;

        CurrentTuningStage = -1;
        TuningStageResults = null;

        CurrentRaceStage = -1;
        WipeRaceResults();
    }

    /// <summary>
    /// The new array is filled with -1 by ClearTuningResults, which marks every stage as not yet
    /// played.
    /// </summary>
    public void StartTuningInProgress(int numberOfStages)
    {
        CurrentRaceWeekendPhase = RaceWeekendPhase.TuningInProgress;
        this.CurrentTuningStage = 0;
        this.TuningStageResults = new int[numberOfStages];
        ClearTuningResults();
    }

    public void StartRaceInProgress()
    {
        CurrentRaceWeekendPhase = RaceWeekendPhase.RaceInProgress;
        CurrentRaceStage = 0;
        NextRaceStage = 0;
        // The list has to exist before ClearRaceResults, because that method calls Clear on it
        // without a null check.
        raceStageResults = new List<int>();
        ClearRaceResults();
    }

    /// <summary>
    /// Returning to the shop also drops the per-race upgrades, so an AutoConfigure bought for one
    /// race does not carry over.
    /// </summary>
    public void CompleteRaceWeekend()
    {
        this.CurrentPhase = CareerFlowPhase.InRaceShop;
        ClearPerRaceTuningUpgrades();
    }

    public void ClearTuningResults()
    {
        if (null != TuningStageResults)
            for (int i = 0; i < TuningStageResults.Length; i++)
                TuningStageResults[i] = -1;
    }

    /// <summary>
    /// For example, results {3, 1} produce "2 stage results (3,1)".
    /// </summary>
    private string StageResultsDescription { get { return string.Format("{0} stage results ({1})", raceStageResults.Count, string.Join(",", Array.ConvertAll(raceStageResults.ToArray(), new Converter<int, string>((int x) => { return x.ToString(); })))); } }

    public void ClearRaceResults()
    {
        raceStageResults.Clear();
    }

    /// <summary>
    /// Parses semicolon-separated integers, for example "4;-1;2" gives {4, -1, 2}. An empty string,
    /// or any piece that is not an integer, returns null for the whole value.
    /// </summary>
    int[] IntArrayFromString(string storedValue)
    {
        if (storedValue.Length > 0)
        {
            string[] resultsText = storedValue.Split(';');
            int[] results = new int[resultsText.Length];
            for (int i = 0; i < resultsText.Length; i++)
            {
                int value;
                if (!int.TryParse(resultsText[i], out value))
                    return null;
                results[i] = value;
            }
            return results;
        }
        else
            return null;
    }

    /// <summary>
    /// Reads the keys that WriteRaceWeekendToPlayerPrefs writes. It returns true on every path,
    /// including when the result strings are empty.
    /// </summary>
    protected bool LoadRaceWeekendFromPlayerPrefs(IPersistentKeyStore keyStore)
    {
        CurrentRaceWeekendPhase = RaceWeekendPhaseFromString(keyStore.GetString(PrefsKey("race.phase")));
        RaceWeekendSeed = keyStore.GetInt(PrefsKey("race.seed"));

        CurrentTuningStage = keyStore.GetInt(PrefsKey("race.tuning_stage"));
        TuningStageResults = IntArrayFromString(keyStore.GetString(PrefsKey("race.tuning_results")));
        TuningPercentageScore = keyStore.GetFloat(PrefsKey("race.tuning_percentage"));
        CurrentRaceStage = keyStore.GetInt(PrefsKey("race.race_stage"));
        NextRaceStage = keyStore.GetInt(PrefsKey("race.next_race_stage"));
        int[] results = IntArrayFromString(keyStore.GetString(PrefsKey("race.race_results")));
        if (null != results)
        {
            raceStageResults = new List<int>(results);
            // The array might be padded with -1 to make the correct length, and this must be excluded from the loaded values
            int numberRemoved = 0;
            // Removes every -1 wherever it sits in the list, not only trailing padding.
            while (raceStageResults.Contains(-1))
            {
                ++numberRemoved;
                raceStageResults.Remove(-1);
            }
        }
        else
            raceStageResults = null;

        return true;
    }

    /// <summary>
    /// Joins values with the separator, for example {4, -1, 2} and ";" give "4;-1;2". A null
    /// sequence gives an empty string, which IntArrayFromString reads back as null, so null arrays
    /// round-trip.
    /// </summary>
    protected string StringFromObjectArray<T>(string separator, IEnumerable<T> values)
    {
        if (values != null)
        {
            var builder = new StringBuilder();
            foreach (T value in values)
            {
                if (builder.Length > 0)
                    builder.Append(separator);
                builder.Append(value.ToString());
                
            }
            return builder.ToString();
        }
        else
            return string.Empty;
    }

    /// <summary>
    /// Writes the weekend fields whatever the career phase is; LoadFromPlayerPrefs decides whether
    /// to read them back.
    /// </summary>
    protected void WriteRaceWeekendToPlayerPrefs(IPersistentKeyStore keyStore)
    {
        keyStore.SetString(PrefsKey("race.phase"), CurrentRaceWeekendPhase.ToString());
        keyStore.SetInt(PrefsKey("race.seed"), RaceWeekendSeed);
        keyStore.SetInt(PrefsKey("race.tuning_stage"), CurrentTuningStage);
        keyStore.SetString(PrefsKey("race.tuning_results"), StringFromObjectArray(";", TuningStageResults));
        keyStore.SetFloat(PrefsKey("race.tuning_percentage"), TuningPercentageScore);
        keyStore.SetInt(PrefsKey("race.race_stage"), CurrentRaceStage);
        keyStore.SetInt(PrefsKey("race.next_race_stage"), NextRaceStage);
        keyStore.SetString(PrefsKey("race.race_results"), StringFromObjectArray(";", RaceStageResults));
    }

    #endregion

    public void Save()
    {
        Save(Game.DefaultKeyStore);
    }

    /// <summary>
    /// With allowSaving false, every Save call does nothing and the store is left untouched.
    /// </summary>
    public void Save(IPersistentKeyStore keyStore)
    {
        if (allowSaving)
            WriteToPlayerPrefs(keyStore);
    }

    /// <summary>
    /// Writes every field under its prefixed key, including the version number that
    /// LoadFromPlayerPrefs checks. Key names here must stay identical to the ones read back on
    /// load.
    /// </summary>
    protected virtual void WriteToPlayerPrefs(IPersistentKeyStore keyStore)
    {
        // There's a new save point
        CloudSaveTracker.Instance.RecordNewSavePoint();
        
        keyStore.SetInt(PrefsKey(kVersionKey), kCurrentVersion);

        keyStore.SetInt(PrefsKey("current_race"), CurrentRace);
        keyStore.SetInt(PrefsKey("current_season"), CurrentSeason);
        keyStore.SetInt(PrefsKey("player_credits"), PlayerCredits);
        keyStore.SetInt(PrefsKey("per_race_tuning_upgrades"), (int)PerRaceTuningUpgrades);
        keyStore.SetString(PrefsKey("current_phase"), CurrentPhase.ToString());
        keyStore.SetString(PrefsKey("previous_winners"), PreviousWinnersToPrefsString());

        keyStore.SetInt(PrefsKey("RacesRemainingOfRefuelBoost"), RacesRemainingOfRefuelBoost);
        keyStore.SetInt(PrefsKey("RacesRemainingOfRepairBoost"), RacesRemainingOfRepairBoost);
        keyStore.SetInt(PrefsKey("RacesRemainingOfTiresBoost"), RacesRemainingOfTiresBoost);

        keyStore.SetInt(PrefsKey("Use2014Rules"), Use2014Rules ? 1 : 0);
        keyStore.SetInt(PrefsKey("PromptedAbout2014Rules"), PromptedAbout2014Rules ? 1 : 0);
        keyStore.SetInt(PrefsKey("NotifiedThat2014RulesAreInEffect"), NotifiedThat2014RulesAreInEffect ? 1 : 0);

        SaveRivalryState(keyStore);
        
        WriteRaceWeekendToPlayerPrefs(keyStore);
    }
    
    public virtual void MaxAllStats()
    {
        PlayerCredits = kMaxCredits;
    }
    
    /// <summary>
    /// When credits are short, the call only logs an error and the balance is unchanged. For
    /// example, a balance of 500 with a cost of 800 stays at 500.
    /// </summary>
    public void UseCredits(int creditsAmount)
    {
        if(PlayerCredits >= creditsAmount)
        {
            PlayerCredits = PlayerCredits - creditsAmount;
        }
        else
        {
            DebugOut.LogError(string.Format("Somehow using more credits than we have ({0} / {1})", PlayerCredits, creditsAmount));
        }
    }
	
	public void AddCredits(int numCredits)
	{
		// Example: 999,990,000 plus 20,000 is clamped to 999,999,999. The achievement check runs
		// after every addition.
		PlayerCredits = Mathf.Min(PlayerCredits + numCredits, kMaxCredits);
        DebugOut.Log("PlayerCredits now " + PlayerCredits);
		
		CheckForCreditsAchievement();
	}

    public void ResetCredits()
    {
        PlayerCredits = 0;
    }

    public void SetNextRace(int raceIndex, int seasonNumber)
    {
        CurrentRace = raceIndex;
        CurrentSeason = seasonNumber;
    }

    /// <summary>
    /// One-based display of the zero-based race index.
    /// </summary>
    public int CurrentWeek { get { return CurrentRace + 1; } }

    #region Training

    protected void ClearPerRaceTuningUpgrades()
    {
        PerRaceTuningUpgrades = TuningUpgrade.None;
    }

    public void AddPerRaceTuningUpgrade(TuningUpgrade upgrade)
    {
        // Upgrades are bit flags, so adding one keeps the flags already set.
        PerRaceTuningUpgrades |= upgrade;
    }

    public bool HasPerRaceTuningUpgrade(TuningUpgrade upgrade)
    {
        // True only when every bit of the argument is set, so a combined argument needs all its
        // flags present.
        return (PerRaceTuningUpgrades & upgrade) == upgrade;
    }

    public bool AutoConfigurePurchasedForThisRace { get { return HasPerRaceTuningUpgrade(TuningUpgrade.AutoConfigure); } }

    public void PurchaseAutoConfigure()
    {
        AddPerRaceTuningUpgrade(TuningUpgrade.AutoConfigure);
    }

    public abstract int CurrentDriverNumber { get; }

    /// <summary>
    /// Indexes Drivers directly by driver number. It returns null when the list is missing or the
    /// driver number is zero or negative.
    /// </summary>
    public DriverDetails CurrentDriver(DriverList driverList)
    {
        if (driverList != null && CurrentDriverNumber > 0)
            return driverList.Drivers[CurrentDriverNumber];
        
        return null;
    }

    /// <summary>
    /// These levels and the sensitivity are fixed values that do not depend on any saved state.
    /// </summary>
    public int CarUpgradeLevelChassis { get { return 0; } }
    public int CarUpgradeLevelEngine { get { return 0; } }
    public int CarUpgradeLevelTransmission { get { return 0; } }
    public int TrainingPitCrew { get { return 0; } }
    public int TrainingMechanics { get { return 0; } }
    public int TrainingSpotter { get { return 0; } }
    public float EngineSensitivity { get { return 0.5f; } }

    #endregion
    
    /// <summary>
    /// Example: {3→12, 5→7} gives "3:12;5:7", with pairs in dictionary enumeration order.
    /// </summary>
    string PreviousWinnersToPrefsString()
    {
        var builder = new StringBuilder();
        foreach (var pair in previousWinners)
        {
            if (builder.Length > 0)
                builder.AppendFormat(";");
            builder.AppendFormat("{0}:{1}", pair.Key, pair.Value);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Pieces without exactly one colon are skipped silently, so an empty string loads no winners.
    /// The first piece with a non-integer number stops parsing and logs a warning, keeping the
    /// entries parsed before it.
    /// </summary>
    void LoadPreviousWinnersFromPrefsString(string storedValue)
    {
        previousWinners.Clear();
        bool anyProblems = false;
        string[] winnerStrings = storedValue.Split(';');
        foreach (var winnerString in winnerStrings)
        {
            string[] winnerComponents = winnerString.Split(':');
            if (winnerComponents.Length == 2)
            {
                int raceNumber, winnerDriverNumber;
                if (int.TryParse(winnerComponents[0], out raceNumber) && int.TryParse(winnerComponents[1], out winnerDriverNumber))
                    previousWinners.Add(raceNumber, winnerDriverNumber);
                else
                {
                    anyProblems = true;
                    break;
                }
            }
        }
        if (anyProblems)
        {
            DebugOut.LogWarning(String.Format("Malformed previousWinners value: {0}", storedValue));
        }
    }

    /// <summary>
    /// Takes the driver at index 0 of m_racingDrivers as the winner. A repeat of the same race
    /// number overwrites the earlier winner.
    /// </summary>
    public void RecordRaceWinner(RaceDetails raceDetails, DriverManager driverManager)
    {
        int winnerDriverNumber = driverManager.m_racingDrivers[0].DriverNumber;
        var raceNumber = raceDetails.raceNumber;

        if (previousWinners.ContainsKey(raceNumber))
        {
            previousWinners[raceNumber] = winnerDriverNumber;
        }
        else
            previousWinners.Add(raceNumber, winnerDriverNumber);
    }
    
    /// <summary>
    /// Returns -1 when no winner has been recorded for that race number.
    /// </summary>
    public int PreviousWinnerForRaceNumber(int raceNumber)
    {
        if(previousWinners.ContainsKey(raceNumber))
        {
            return previousWinners[raceNumber];
        }
        return -1;
    }

    /// <summary>
    /// Sums RewardMechanics.ActionBonusForResult over each stored stage result. RaceStageResults
    /// must be non-null.
    /// </summary>
    public int ActionBonus
    {
        get
        {
            int result = 0;

            foreach (int stageTime in RaceStageResults)
                result += RewardMechanics.ActionBonusForResult(stageTime);

            return result;
        }
    }

    public bool HaveStandingsToShow { get { return CurrentRace > 0; } }

    /// <summary>
    /// These flags hold only in the first season (season 0), and races are zero-based, so
    /// OnSixthRace checks race index 5.
    /// </summary>
    public bool OnFirstRace { get { return CurrentSeason == 0 && CurrentRace == 0; } }
    public bool OnSecondRace { get { return CurrentSeason == 0 && CurrentRace == 1; } }
    public bool OnThirdRace { get { return CurrentSeason == 0 && CurrentRace == 2; } }
    public bool OnFourthRace { get { return CurrentSeason == 0 && CurrentRace == 3; } }
    public bool OnSixthRace { get { return CurrentSeason == 0 && CurrentRace == 5; } }

    /// <summary>
    /// The presence of the currentRival key decides the path: with it, all rivalry fields are read;
    /// without it, the rivalry is reset. An empty or unparsable recentRivals string gives an empty
    /// list.
    /// </summary>
    void LoadRivalryState(IPersistentKeyStore keyStore)
    {
        if (keyStore.HasKey(PrefsKey("currentRival")))
        {
            currentRival = keyStore.GetInt(PrefsKey("currentRival"));
            rivalsThisSeason = keyStore.GetInt(PrefsKey("rivalsThisSeason"));
            racesBeforeNextRivalryStarts = keyStore.GetInt(PrefsKey("racesBeforeNextRivalryStarts"));
            rivalryLossesRemaining = keyStore.GetInt(PrefsKey("rivalryLossesRemaining"));
            rivalryWinsRemaining = keyStore.GetInt(PrefsKey("rivalryWinsRemaining"));
            int[] rivals = IntArrayFromString(keyStore.GetString(PrefsKey("recentRivals")));
            if (null != rivals)
            {
                recentRivals = new List<int>(rivals);
            }
            else
            {
                recentRivals = new List<int>();
            }
        }
        else
        {
            ClearRivalryOnReset();
        }
    }

    void FixRivalryState()
    {
        DebugOut.LogWarning("Having to fix rivalry state");
        ClearRivalryOnReset();
    }

    /// <summary>
    /// Key names must match the ones LoadRivalryState reads.
    /// </summary>
    void SaveRivalryState(IPersistentKeyStore keyStore)
    {
        keyStore.SetInt(PrefsKey("currentRival"), currentRival);
        keyStore.SetInt(PrefsKey("rivalsThisSeason"), rivalsThisSeason);
        keyStore.SetInt(PrefsKey("racesBeforeNextRivalryStarts"), racesBeforeNextRivalryStarts);
        keyStore.SetInt(PrefsKey("rivalryLossesRemaining"), rivalryLossesRemaining);
        keyStore.SetInt(PrefsKey("rivalryWinsRemaining"), rivalryWinsRemaining);
        keyStore.SetString(PrefsKey("recentRivals"), StringFromObjectArray(";", recentRivals));
    }

    /// <summary>
    /// Sorts a copy of the racing drivers by expected performance and picks randomly within five
    /// places either side of the player. For example, with 20 drivers and the player at index 2,
    /// the window is indices 0 to 7. The pick is retried until it is neither the player nor a
    /// recent rival.
    /// </summary>
    public void StartNewRivalry(DriverManager driverManager, NotificationUI notificationUI)
    {
        if (driverManager.m_racingDrivers.Count > 0 && driverManager.PlayerDriver != null)
        {
            var sortedDrivers = new List<DriverState>(driverManager.m_racingDrivers);

            // new rivals are assumed to have the latest upgrades, then sorted based on their expected performance
            sortedDrivers.Sort(DriverState.CompareOnExpectedGeneralPerformanceBasedOnUpgrades);

            int playerIndex = sortedDrivers.IndexOf(driverManager.PlayerDriver);
            int minPlayerIndex = Math.Max(playerIndex - 5, 0);
            int maxPlayerIndex = Math.Min(playerIndex + 5, sortedDrivers.Count - 1);

            do
            {
                // Random.Range(int, int) excludes its upper bound, so the +1 makes maxPlayerIndex
                // itself selectable.
                var rivalIndex = UnityEngine.Random.Range(minPlayerIndex, maxPlayerIndex + 1);
                currentRival = sortedDrivers[rivalIndex].DriverNumber;
                DebugOut.Log(String.Format("Picking {0} as a rivalry", currentRival));
            } while (currentRival == CurrentDriverNumber || recentRivals.Contains(currentRival));
            // need to ignore aforementioned drivers

            TriggerOpeningTaunt(driverManager.GetDriverByNumber(currentRival).details, notificationUI);

            // 21 puts both counters in stage 2 (21 / 10), so the first result on either side
            // triggers the first taunt.
            rivalryLossesRemaining = 21;
            rivalryWinsRemaining = 21;
            DebugOut.Log(String.Format("Losses/Wins remaining: {0}/{1}", rivalryLossesRemaining, rivalryWinsRemaining));
        }
        else
        {
            DebugOut.LogWarning("Trying to start a rivalry when no drivers are racing");
        }
    }

    /// <summary>
    /// Picks one string at random among all entries with the prefix. If there are none, nothing is
    /// queued.
    /// </summary>
    private void TriggerTaunt(string prefix, DriverDetails fromDriver, NotificationUI notificationUI)
    {
        List<string> taunts = StringDB.Instance.GetStringsWithPrefix(prefix);
        if (taunts.Count > 0)
        {
            int entryNum = UnityEngine.Random.Range(0, taunts.Count);
            notificationUI.QueueNotification(taunts[entryNum], fromDriver);
        }
    }

    private void TriggerOpeningTaunt(DriverDetails fromDriver, NotificationUI notificationUI)
    {        
        TriggerTaunt("TAUNT_OPENINGLINE", fromDriver, notificationUI);
    }

    /// <summary>
    /// Stages 0, 1 and 2 select the first, second and final taunt of the rival winning.
    /// </summary>
    void TriggerWinTaunt(DriverDetails fromDriver, int stage, NotificationUI notificationUI)
    {
        if (stage == 0)
        {
            TriggerTaunt("TAUNT_FIRSTWIN", fromDriver, notificationUI);
        }
        else if (stage == 1)
        {
            TriggerTaunt("TAUNT_SECONDWIN", fromDriver, notificationUI);
        }
        else if (stage == 2)
        {
            TriggerTaunt("TAUNT_FINALWIN", fromDriver, notificationUI);
        }
        else
        {
            DebugOut.LogWarning("Trying to trigger an out of range taunt");
        }
    }

    void TriggerLossTaunt(DriverDetails fromDriver, int stage, NotificationUI notificationUI)
    {
        if (stage == 0)
        {
            TriggerTaunt("TAUNT_FIRSTLOSE", fromDriver, notificationUI);
        }
        else if (stage == 1)
        {
            TriggerTaunt("TAUNT_SECONDLOSE", fromDriver, notificationUI);
        }
        else if (stage == 2)
        {
            TriggerTaunt("TAUNT_FINALLOSE", fromDriver, notificationUI);
        }
        else
        {
            DebugOut.LogWarning("Trying to trigger an out of range taunt");
        }
    }

    /// <summary>
    /// Lets ProgressRivalryStage issue either the win or the loss taunt set through one code path.
    /// </summary>
    delegate void TauntIssuer(DriverDetails fromDriver, int stage, NotificationUI notificationUI);

    /// <summary>
    /// Trace: 21 has stage 2 and drops to 20; 20 % 10 is 0, so the first taunt fires and the
    /// counter becomes 12 to 14. From 12 it drops to 11 and then 10, firing the second taunt and
    /// resetting to 2 to 4. Reaching 0 fires the final taunt and ends the rivalry.
    /// </summary>
    void ProgressRivalryStage(ref int racesRemaining, DriverDetails fromDriver, TauntIssuer tauntIssuer, NotificationUI notificationUI)
    {
        // The stage is taken before the decrement, so the taunt matches the band the counter was
        // in when this race ended.
        var rivalryStage = racesRemaining / 10;
        var rivalryNextStage = rivalryStage - 1;
        --racesRemaining;

        // The counter is passed by ref and aliases one of these fields, so the log already shows
        // the decremented value.
        DebugOut.Log(String.Format("Losses/Wins remaining: {0}/{1}", rivalryLossesRemaining, rivalryWinsRemaining));

        if (racesRemaining % 10 == 0)
        {
            switch (rivalryStage)
            {
                case 2:
                    tauntIssuer(fromDriver, 0, notificationUI);
                    racesRemaining = rivalryNextStage * 10 + UnityEngine.Random.Range(2, 5);
                    DebugOut.Log(String.Format("2: racesRemaining: {0}", racesRemaining));
                    break;

                case 1:
                    tauntIssuer(fromDriver, 1, notificationUI);
                    racesRemaining = rivalryNextStage * 10 + UnityEngine.Random.Range(2, 5);
                    DebugOut.Log(String.Format("1: racesRemaining: {0}", racesRemaining));
                    break;

                case 0:
                    tauntIssuer(fromDriver, 2, notificationUI);
                    DebugOut.Log(String.Format("0: ending rivalry"));
                    EndRivalry();
                    break;

                default:
                    DebugOut.LogWarning(String.Format("Unexpected current rivalry stage ({0})", rivalryStage));
                    break;
            }
        }
    }

    /// <summary>
    /// A lower racePosition means further ahead. Each race advances exactly one of the two
    /// counters, and whichever counter reaches its final stage first ends the rivalry.
    /// </summary>
    public virtual void ProcessRivalryOnRaceEnd(DriverManager driverManager, NotificationUI notificationUI)
    {
        // called after the result received report has been shown, hence why the race positions are back into their pre-race state

        if (currentRival > 0)
        {
            // is a rivalry going on

            var playerDriver = driverManager.GetDriverByNumber(CurrentDriverNumber);
            var rivalDriver = driverManager.GetDriverByNumber(currentRival);

            // A tie counts as the player not being ahead, so it advances the rival's wins counter.
            bool playerIsAheadOfRival = playerDriver.racePosition < rivalDriver.racePosition;

            DebugOut.Log(String.Format("Player: {0}, Rival: {1}", playerDriver.racePosition, rivalDriver.racePosition));

            if (playerIsAheadOfRival)
            {
                DebugOut.Log(String.Format("Rival lost to player (Player: {0}, Rival: {1})", playerDriver.racePosition, rivalDriver.racePosition));
                ProgressRivalryStage(ref rivalryLossesRemaining, rivalDriver.details, TriggerLossTaunt, notificationUI);
                // Reports full progress toward this achievement every time the player beats the
                // rival.
                SocialProfile.S_Instance().EarnedAchievementProgress((int)Achievement.AchievementIDs.ON_THE_ROPES, 100f);
                                
            }
            else
            {
                DebugOut.Log(String.Format("Player lost to rival (Player: {0}, Rival: {1})", playerDriver.racePosition, rivalDriver.racePosition));
                ProgressRivalryStage(ref rivalryWinsRemaining, rivalDriver.details, TriggerWinTaunt, notificationUI);
            }
        }
        else
        {
            if (racesBeforeNextRivalryStarts > 0)
            {
                // is it time for a new rivalry? -> when it is time to start a new rivalry, this count-down ends, but is "-1" until the new rivalry becomes active

                racesBeforeNextRivalryStarts--;
                if (racesBeforeNextRivalryStarts == 0)
                {
                    DebugOut.Log(String.Format("Time to start a new rivalry"));

                    racesBeforeNextRivalryStarts = -1;
                    StartNewRivalry(driverManager, notificationUI);
                }
                else
                {
                    DebugOut.Log(String.Format("No current rivalry, {0} races till the next one", racesBeforeNextRivalryStarts));
                }
            }
        }
    }

    /// <summary>
    /// Random.Range(0, 5) gives a countdown of 0 to 4 races.
    /// </summary>
    public void ProcessRivalryOnSeasonEnd()
    {
        // end any existing rivalry
        currentRival = -1;

        // reset this counter
        rivalsThisSeason = 0;

        // start the count-down to the next one
        racesBeforeNextRivalryStarts = UnityEngine.Random.Range(0, 5);
    }

    /// <summary>
    /// Only the rival, the season count and the countdown are reset; recentRivals and the win/loss
    /// counters keep their values. When rivalries start immediately, the first one begins after
    /// three race ends.
    /// </summary>
    public void ClearRivalryOnReset()
    {
        currentRival = -1;
        rivalsThisSeason = 0;
        if (RivalriesStartImmediately)
            racesBeforeNextRivalryStarts = 3;
        else
            racesBeforeNextRivalryStarts = -1;
    }

    protected abstract bool RivalriesStartImmediately { get; }

    /// <summary>
    /// The next rivalry is scheduled 2 to 4 races later while the season limit has not been
    /// reached. Otherwise the countdown is set to -1 and no rivalry starts until
    /// ProcessRivalryOnSeasonEnd.
    /// </summary>
    void EndRivalry()
    {
        currentRival = -1;
        // only count those rivalries started via this mechanism
        if (rivalsThisSeason < kMaxRivalsPerSeason)
            racesBeforeNextRivalryStarts = UnityEngine.Random.Range(kMinRacesBetweenRivals, kMaxRacesBetweenRivals);
        else
        {
            DebugOut.Log(String.Format("Done with rivalries for this season"));
            racesBeforeNextRivalryStarts = -1;
        }
    }

    public virtual void HandleRaceEnd(DriverManager driverManager)
    {
    }

    /// <summary>
    /// Switches every career to the newer rules at each season end. Overrides must call the base
    /// method to keep this behaviour.
    /// </summary>
    public virtual void HandleSeasonEnd(DriverManager driverManager)
    {
        Use2014Rules = true;
    }

    /// <summary>
    /// Fills tuning with three results of 4 and racing with seven results of 3. The average of 4
    /// makes QualifiesForLastPlaceBoost true, and ActionBonus has data to sum.
    /// </summary>
    public void FakeRaceInformation()
    {
        TuningStageResults = new int[] { 4, 4, 4 };
        raceStageResults = new List<int>(new int[] { 3, 3, 3,     3, 3, 3,    3 });
    }

    #region Tutorial

    public virtual int HighestUnlockedTutorialIndex { get { return 0; } }
    public virtual int? TutorialInProgress { get { return null; } }

    public virtual bool FullPlayUnlocked { get { return true; } }

    /// <summary>
    /// An index counts as completed only when it is strictly below the highest unlocked index. With
    /// the base value of 0, no tutorial counts as completed.
    /// </summary>
    public bool TutorialAlreadyCompleted(int index)
    {
        return HighestUnlockedTutorialIndex > index;
    }

    #endregion

    #region Consumable Boosts

    public int RacesRemainingOfRefuelBoost { get; private set; }
    public int RacesRemainingOfRepairBoost { get; private set; }
    public int RacesRemainingOfTiresBoost { get; private set; }

    /// <summary>
    /// Each positive counter contributes its flag. For example, refuel 2, repair 0 and tires 1 give
    /// UnlimitedFuel | UnlimitedTires.
    /// </summary>
    public TuningUpgrade ActiveConsumableBoosts
    {
        get
        {
            TuningUpgrade result = TuningUpgrade.None;
            if (RacesRemainingOfRefuelBoost > 0)
                result |= TuningUpgrade.UnlimitedFuel;
            if (RacesRemainingOfRepairBoost > 0)
                result |= TuningUpgrade.UnlimitedDamage;
            if (RacesRemainingOfTiresBoost > 0)
                result |= TuningUpgrade.UnlimitedTires;
            return result;
        }
    }

    /// <summary>
    /// Attribute types other than the three training boosts always report 0.
    /// </summary>
    public int RacesRemainingOfBoostForAttribute(UpgradeAttributeType attributeType)
    {
        switch (attributeType)
        {
            case UpgradeAttributeType.TrainingRefuel:
                return RacesRemainingOfRefuelBoost;
            case UpgradeAttributeType.TrainingRepair:
                return RacesRemainingOfRepairBoost;
            case UpgradeAttributeType.TrainingTires:
                return RacesRemainingOfTiresBoost;
            default:
                return 0;
        }
    }

    /// <summary>
    /// A tag is added for analytics whenever any boost is active. Each positive counter then drops
    /// by one and never goes below zero, for example (2, 0, 1) becomes (1, 0, 0).
    /// </summary>
    public void UseOneRaceWorthOfConsumableBoosts()
    {
        if(RacesRemainingOfRefuelBoost > 0 || RacesRemainingOfRepairBoost > 0 || RacesRemainingOfTiresBoost > 0)
        {
            if(Appoxee.instance != null)
            {
                Appoxee.instance.AddTag("hasBoosted");
            }
        }
        
        if (RacesRemainingOfRefuelBoost > 0)
            --RacesRemainingOfRefuelBoost;
        if (RacesRemainingOfRepairBoost > 0)
            --RacesRemainingOfRepairBoost;
        if (RacesRemainingOfTiresBoost > 0)
            --RacesRemainingOfTiresBoost;
    }

    public void AddConsumableBoostsForRefuel(int numberOfRaces)
    {
        RacesRemainingOfRefuelBoost += numberOfRaces;
    }

    public void AddConsumableBoostsForRepair(int numberOfRaces)
    {
        RacesRemainingOfRepairBoost += numberOfRaces;
    }

    public void AddConsumableBoostsForTires(int numberOfRaces)
    {
        RacesRemainingOfTiresBoost += numberOfRaces;
    }

    /// <summary>
    /// Other attribute types are ignored, and no cap is applied to the totals.
    /// </summary>
    public void AddConsumableBoostsForAttribute(UpgradeAttributeType attributeType, int numberOfRaces)
    {
        switch (attributeType)
        {
            case UpgradeAttributeType.TrainingRefuel:
                RacesRemainingOfRefuelBoost += numberOfRaces;
                break;
            case UpgradeAttributeType.TrainingRepair:
                RacesRemainingOfRepairBoost += numberOfRaces;
                break;
            case UpgradeAttributeType.TrainingTires:
                RacesRemainingOfTiresBoost += numberOfRaces;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Adds ten races to each of the three boosts.
    /// </summary>
    public void AddConsumableBoostsForTest()
    {
        int amount = 10;
        AddConsumableBoostsForRefuel(amount);
        AddConsumableBoostsForRepair(amount);
        AddConsumableBoostsForTires(amount);
    }

    #endregion

    /// <summary>
    /// These three rules flags are saved as 1 or 0 integers, and LoadFromPlayerPrefs picks defaults
    /// for them by save version.
    /// </summary>
    public bool PromptedAbout2014Rules { get; set; }
    public bool NotifiedThat2014RulesAreInEffect { get; set; }
    public bool Use2014Rules { get; set; }
}
