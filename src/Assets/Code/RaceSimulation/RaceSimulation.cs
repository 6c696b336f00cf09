/*
 * Runs a race as a phase-driven state machine and turns simulation progress into a list of race
 * events each time it is ticked. TickSimulation moves through the phases in order: intro, first
 * interactive sequence, in-race, finish sequence, victory, over. During the race TickRace advances
 * SimulationState, then checks for DNF, green flag, pit, interactive-sequence, damage, draft,
 * passing and fastest-lap events. Lap, caution, phase and fastest-lap data live in the shared
 * SimulationState and are reached through wrapper properties. Initialise must run first; it also
 * sets the static instance. Random choices reseed from the per-race seed, so replays give the same
 * picks.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

public class RaceSimulation : MonoBehaviour
{
    // Interest types
    const int kEventInterestPassing = 0;
    const int kEventInterestDraft = 1;
    const int kEventInterestDamage = 2;
	
	// Defaults
	const float kDefaultPreDuration = 0.0f;
	/// <summary>
	/// Lead-in and follow-on durations given to every interactive event, both track sequences and
	/// the interactive pit stop.
	/// </summary>
	const float kDefaultInteractivePreDuration = 3.0f;
	const float kDefaultDuringDuration = 0.0f;
	const float kDefaultPostDuration = 0.0f;
	const float kDefaultInteractivePostDuration = 1.0f;
    /// <summary>
    /// Options shared by the two pit tutorials: they force a backdrop, wait for a tap and pause the
    /// simulator while shown.
    /// </summary>
    const OwnerCrewChiefPopup.TriggerOptions kOverviewTutorialOptions = 
        OwnerCrewChiefPopup.TriggerOptions.ForceUseOfPopupBackdrop |
        OwnerCrewChiefPopup.TriggerOptions.UseTapToContinue |
        OwnerCrewChiefPopup.TriggerOptions.PauseSimulatorWhileActive;

    // Position deltas
    const int kPositiveDelta = -1;
    /// <summary>
    /// kPositiveDelta is -1 because a lower racePosition is better (index 0 leads). A car gaining a
    /// place therefore has a negative delta, which matches delta = new position - previous
    /// position.
    /// </summary>
    const int kNegativeDelta = 1;
	
    /// <summary>
    /// The last entry is treated as the finish-line sequence. Index 0 is the sequence played on lap
    /// 0, and the entries in between are spread over the race.
    /// </summary>
    public RaceSequences raceSequences;
    private RaceDetails raceDetails;
    private TrackSetup trackSetup;
    
    private IPlayState playState;
    private SimulationState simulationState; 
    private ITrackDefinition trackDefinition;
    
    /// <summary>
    /// Lap on which each sequence index plays, built by SpaceInteractiveSequencesOutOverRace. It
    /// holds one entry fewer than raceSequences.sequences because the final sequence is not
    /// lap-scheduled. Caution can push entries later.
    /// </summary>
    private List<int> m_interactiveSequenceLaps = new List<int>();
    /// <summary>
    /// Passed to SimulationState.BeginCaution. CurrentCautionLap is derived from it as this value
    /// minus the laps remaining.
    /// </summary>
    public readonly float NUM_CAUTION_LAPS = 5.0f;
    
    /// <summary>
    /// These damage flags are set at most once per lap change by GenerateDamageAndDraftEvents.
    /// CheckForDamageAndDraftEvents clears them when two cars come close enough to apply the
    /// damage.
    /// </summary>
    private bool m_pendingSmallCrash = false;
    private bool m_pendingMediumCrash = false;
    private bool m_pendingBigCrash = false;
    private bool m_pendingBump = false;
    private bool m_pendingDraft = false;
    /// <summary>
    /// Sequence waiting for the player to be near enough to other cars. It is set by
    /// QueueInteractiveEvent and cleared by TryToGeneratePendingInteractiveEvent together with its
    /// index below.
    /// </summary>
    private CameraSwitcher m_pendingInteractiveEvent = null;
    /// <summary>
    /// Set by TiggerPlayerCautionPitDecision. The next caution tick turns it into a
    /// CautionPitDecisionNeeded notification and clears it.
    /// </summary>
    public bool m_pendingCautionPitChoice = false;
    
    /// <summary>
    /// Set by TriggerPlayerPit and consumed by the next TickRace, in either the caution or the
    /// green-flag branch, through GeneratePittingEvent.
    /// </summary>
    public bool m_pendingPlayerPit = false;
    /// <summary>
    /// When set, the next TickRace skips the simulation step and only re-emits the sequence that
    /// was most recently scheduled.
    /// </summary>
    public bool m_rewindTriggered = false;
    
    /// <summary>
    /// Cleared by SetCurrentLap on the lap where a pit decision is due, so that the lap changes
    /// caused by the pit stop do not also move the scheduled sequence. It is set again when the pit
    /// notification is emitted.
    /// </summary>
    bool m_canHandleCautionLapChange = true;
    /// <summary>
    /// Upper bound, from 2 to 12, on the number of consecutive race positions a pending big crash
    /// can touch, starting at the car that triggers it.
    /// </summary>
    int m_maxNumberOfDriversInvolvedInCrash = 0;
    
    private int m_pendingInteractiveEventIndex = -1;
    /// <summary>
    /// Index of a sequence scheduled on the final lap. It is held back until the leader is about to
    /// finish, because queuing it as soon as the lap starts would be too early.
    /// </summary>
    private int? pendingFinalSequence;
    
    /// <summary>
    /// Cache of how many lettered variants each string prefix has. Counts of zero are cached too,
    /// so a prefix is only probed once.
    /// </summary>
    private Dictionary<string, int> variantsForPrefix = new Dictionary<string, int>();
    
    /// <summary>
    /// Per-race seed from Initialise. Fixed offsets from it reseed Unity's Random so that sequence
    /// scheduling, intro cars and per-stage descriptions repeat for the same seed.
    /// </summary>
    private int randomSeed;
    public bool inStartEvent = false;

    public RaceSimulation()
    {
    }

    // Singleton pattern implementation
    private static RaceSimulation s_instance = null;
    /// <summary>
    /// Returns null until Initialise has run at least once. After that it returns the most recently
    /// initialised simulation.
    /// </summary>
    public static RaceSimulation S_Instance()
    {
        return s_instance;
    }

    // Initialise the simulation with the stats for the next race
    public void Initialise(RaceDetails _raceDetails, TrackSetup _trackSetup, IPlayState _playState, SimulationState _simulationState, int seed)
    {
        // The instance is published before anything else, so code called during setup can already
        // reach it through S_Instance.
        s_instance = this;
        raceDetails = _raceDetails;
        trackSetup = _trackSetup;
        playState = _playState;
        simulationState = _simulationState;
        randomSeed = seed;

        // Must come after raceDetails and randomSeed are assigned, because the lap spacing reads
        // the lap count and reseeds from the seed.
        SpaceInteractiveSequencesOutOverRace();

        simulationState.SortRacingDrivers();

        // Runs after the sort because it walks the racing-driver list to cache each driver's pit
        // lane.
        LoadTrackDefinition(raceDetails.trackDetails);

        m_canHandleCautionLapChange = true;

        // Clears every pending event and flag so nothing queued in a previous race fires in this
        // one.
        m_pendingSmallCrash = false;
        m_pendingMediumCrash = false;
        m_pendingBigCrash = false;
        m_pendingBump = false;
        m_pendingDraft = false;
        m_pendingInteractiveEvent = null;
        m_pendingInteractiveEventIndex = -1;
        pendingFinalSequence = null;
        m_pendingCautionPitChoice = false;
        m_pendingPlayerPit = false;

        m_maxNumberOfDriversInvolvedInCrash = 0;
    }

    // Are we all setup and ready to go?
    public bool IsRunning
    {
        get
        {
            // TickRace only advances the simulation when this is true. A rewind request is served
            // even when it is false.
            return raceDetails != null &&
                   trackSetup != null &&
                   playState != null &&
                   simulationState != null;
        }
    }

    /// <summary>
    /// Builds up to two candidate intro events, the intro sequence and the engine-start sequence,
    /// whichever the track provides, and picks one at random. It returns null when the track has
    /// neither; TickSimulation adds that null to the event list.
    /// </summary>
    RaceEvent GenerateIntroEvent()
    {
        List<RaceEvent> possibleEvents = new List<RaceEvent>();
        
        if(trackSetup.introSequence != null)
        {
            possibleEvents.Add(new RaceEvent(RaceEvent.EventType.Intro, simulationState.driverManager.PlayerDriver.racePosition, string.Empty, string.Empty, string.Empty, -1, IntroCarList, 0.0f, 0.0f, 0.0f, trackSetup.introSequence, -1));
        }

		if (trackSetup.engineStartSequence != null)
		{
        	possibleEvents.Add(new RaceEvent(RaceEvent.EventType.Intro, simulationState.driverManager.PlayerDriver.racePosition, string.Empty, string.Empty, string.Empty, -1, IntroCarList, 0.0f, 0.0f, 0.0f, trackSetup.engineStartSequence, -1));
		}

        if(possibleEvents.Count > 0)
        {
			// use the seed which was resolved and assigned when we initialised the simulation
            simulationState.ReseedRandomnessBasedOnIncrement();
            // Range's integer upper bound is exclusive, so with two candidates this picks index 0
            // or 1.
            return possibleEvents[UnityEngine.Random.Range(0, possibleEvents.Count)];
        }
        else
        {
            return null;
        }
    }
    
    /// <summary>
    /// Adds the last sequence in raceSequences as a finish event, but only when the race is not
    /// under caution and InteractiveEventIsAppropriate allows it in final-sequence mode. That mode
    /// rejects a race where the player leads and needs one running car ahead of the player within
    /// reach.
    /// </summary>
    void AddFinishLineEventIfAppropriate(List<RaceEvent> eventsThisUpdate)
    {
        int finalIndex = raceSequences.sequences.Length - 1;
        CameraSwitcher finalSequence = raceSequences.sequences[finalIndex];
        
        if(!UnderCaution && 
           InteractiveEventIsAppropriate(finalIndex, true))
        {
            RaceEvent e = GenerateInteractiveSequenceEvent(CurrentLap, finalSequence, finalIndex, true);
            eventsThisUpdate.Add(e);
        }
    }
    
    /// <summary>
    /// Uses a random variant of the victory line with [Driver01] filled in with the leader's name.
    /// It returns null when the track has no victory sequence.
    /// </summary>
    public RaceEvent GenerateVictoryEvent()
    {
        if(trackSetup.victorySequence != null)
        {
            string descLine = ChooseLineVariant("RACE_VICTORY_01_LINE02");
            string desc = SubstitutedDescription(descLine, WinnerCarList);
            return new RaceEvent(RaceEvent.EventType.Victory, simulationState.driverManager.PlayerDriver.racePosition, desc, desc, string.Empty, -1, WinnerCarList, 0.05f, 0.0f, 0.0f, trackSetup.victorySequence, -1);
        }
        else
        {
            return null;
        }
    }
    
    /// <summary>
    /// Builds a new list on every read. Edits to a returned list never carry over to the next read.
    /// </summary>
    List<RaceEvent.Car> PlayerOnlyCarList
    {
        get
        {
            List<RaceEvent.Car> cars = new List<RaceEvent.Car>();
            cars.Add(new RaceEvent.Car(true, 0, simulationState.driverManager.PlayerDriver));
            return cars;
        }
    }
    
    /// <summary>
    /// Same as PlayerOnlyCarList, but the player is marked as having lost a place (+1). It is used
    /// for DNF and pit events.
    /// </summary>
    List<RaceEvent.Car> PlayerOnlyCarListWithNegativeDelta
    {
        get
        {
            List<RaceEvent.Car> cars = new List<RaceEvent.Car>();
            cars.Add(new RaceEvent.Car(true, kNegativeDelta, simulationState.driverManager.PlayerDriver));
            return cars;
        }
    }
    
    /// <summary>
    /// Drivers are matched by DriverNumber rather than by reference.
    /// </summary>
    bool CarListContainsDriver(IList<RaceEvent.Car> carList, DriverState driver)
    {
        foreach(RaceEvent.Car car in carList)
        {
            if(driver.DriverNumber == car.driver.DriverNumber)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Draws drivers at random until it finds one not in carsToExclude. At least one racing driver
    /// must be outside that list, otherwise the loop cannot end.
    /// </summary>
    public DriverState GetRandomDriver(IList<RaceEvent.Car> carsToExclude)
    {
		// use the seed which was resolved and assigned when we initialised the simulation
        simulationState.ReseedRandomnessBasedOnIncrement();
        
        DriverState driver=null;
        do
        {
            driver = simulationState.driverManager.m_racingDrivers[UnityEngine.Random.Range(0, simulationState.driverManager.m_racingDrivers.Count)];
        } while(CarListContainsDriver(carsToExclude, driver));
        
        return driver;
    }
    
    /// <summary>
    /// The player comes first, followed by three other distinct drivers. The race needs at least
    /// four racing drivers, or GetRandomDriver runs out of candidates.
    /// </summary>
    List<RaceEvent.Car> IntroCarList
    {
        get
        {
            UnityEngine.Random.seed = randomSeed + 30;
            List<RaceEvent.Car> raceEventCarList = new List<RaceEvent.Car>();
            raceEventCarList.Add(new RaceEvent.Car(true, 0, simulationState.driverManager.PlayerDriver));
            for(int i=1; i<4; ++i)
            {
                raceEventCarList.Add(new RaceEvent.Car(true, 0, GetRandomDriver(raceEventCarList)));
            }
            
            return raceEventCarList;
        }
    }
        
    /// <summary>
    /// Assumes m_racingDrivers is sorted, so index 0 is the leader.
    /// </summary>
    List<RaceEvent.Car> WinnerCarList
    {
        get
        {
            List<RaceEvent.Car> raceEventCarList = new List<RaceEvent.Car>();
            raceEventCarList.Add(new RaceEvent.Car(true, 0, simulationState.driverManager.m_racingDrivers[0]));
            return raceEventCarList;
        }
    }
    
    /// <summary>
    /// Schedules a lap for each middle sequence index. For i of N sequences the target lap is
    /// floor(i/N * laps), shifted by a random amount of up to 5% of the race either way, then
    /// clamped to [1, laps-2]. Example: 5 sequences and 100 laps give i=1 a target of 20, a factor
    /// of 5 and a lap from 15 to 24. The first entry is lap 0 and the final sequence gets no entry.
    /// </summary>
    void SpaceInteractiveSequencesOutOverRace()
    {
        m_interactiveSequenceLaps.Clear();
        
        m_interactiveSequenceLaps.Add(0); // First sequence always occurs on lap 0
        
        // Stops before the last index because the final sequence is driven by the finish phase,
        // not by a lap number.
        for(int i=1; i<(raceSequences.sequences.Length - 1); ++i)
        {
            float wholeRaceProportion = ((float)(i) / (float)(raceSequences.sequences.Length));
            int targetLap = Mathf.FloorToInt(wholeRaceProportion * raceDetails.m_numberofLaps);
            
            // With fewer than 20 laps this factor is 0. Range(target, target) then returns target,
            // so there is no scatter.
            int quantisationFactor = Mathf.FloorToInt(raceDetails.m_numberofLaps * 0.05f);
            // sequences and race length can never change once generated, so take advantage of a 
            // per-race seed - the only randomness here is the scatter factor.
            UnityEngine.Random.seed = randomSeed + 17;
            int fullyQuantisedLap = UnityEngine.Random.Range((targetLap - quantisationFactor), (targetLap + quantisationFactor));
            // The upper clamp keeps middle sequences off the last lap, leaving room for the finish
            // sequence.
            int clampedLap = Mathf.Clamp(fullyQuantisedLap, 1, ((int)raceDetails.m_numberofLaps - 2));
            
            m_interactiveSequenceLaps.Add(clampedLap);
        }
    }
    
    /// <summary>
    /// Returns the first index scheduled on this lap, or -1 if none. If two entries share a lap,
    /// only the lower index is returned.
    /// </summary>
    int SequenceThatOccursOnThisLap(int lap)
    {
        for(int i=0; i<m_interactiveSequenceLaps.Count; ++i)
        {
            if(m_interactiveSequenceLaps[i] == lap)
            {
                return i;
            }
        }
        
        return -1;
    }
    
    /// <summary>
    /// Returns the index with the latest lap at or before the given lap. Equal laps keep the lower
    /// index. Because entry 0 is lap 0, any lap of 0 or more returns a valid index.
    /// </summary>
    int PreviousSequence(int lap)
    {
        int best = -1;
        for(int i=0; i<m_interactiveSequenceLaps.Count; ++i)
        {
            if(m_interactiveSequenceLaps[i] <= lap)
            {
                if((best == -1) || (m_interactiveSequenceLaps[i] > m_interactiveSequenceLaps[best]))
                {
                    best = i;
                }
            }
        }
        
        return best;
    }
    
	/// <summary>
	/// Shifts every entry on the given lap. Under caution the shift is the caution laps remaining +
	/// 1, so a sequence due on lap 30 with 5 laps left moves to lap 36.
	/// </summary>
	void MoveSequenceThatOccursOnThisLap(int lap, int lapsToMove)
    {
        for(int i=0; i<m_interactiveSequenceLaps.Count; ++i)
        {
            if(m_interactiveSequenceLaps[i] == lap)
            {
                m_interactiveSequenceLaps[i] = lap + lapsToMove;
            }
        }
    }
    
    /// <summary>
    /// The DNF line and the car list both mark the player as having lost a place.
    /// </summary>
    RaceEvent GenerateDNFEvent(int lap)
    {
        DriverState playerDriver = simulationState.driverManager.PlayerDriver;
        float duration = 5.0f * RaceSimulator.DefaultPlaybackMultiplier;
        return RaceEvent.MakePlayerWentDNF(
            playerDriver,
            lap,
            SubstitutedDescription(StringDB.Get("RACEEVENT_DNFOUT_LINE"), PlayerOnlyCarListWithNegativeDelta),
            PlayerOnlyCarListWithNegativeDelta,
            duration
        );
    }
    
    /// <summary>
    /// Picks uniformly among every string whose key starts with prefix. The caller reseeds first,
    /// so the pick is repeatable.
    /// </summary>
    string RandomDescription(string prefix)
    {
        IList<string> options = StringDB.Instance.GetStringsWithPrefix(prefix);
        return options[UnityEngine.Random.Range(0, options.Count)];     
    }
    
    /// <summary>
    /// Fires once, on the tick where SimulationState reports that the caution has just finished.
    /// </summary>
    RaceEvent GenerateGreenFlagEvent(int lap)
    {
        // use the seed which was resolved and assigned when we initialised the simulation
        simulationState.ReseedRandomnessBasedOnIncrement();
        float duration = 2.0f * RaceSimulator.DefaultPlaybackMultiplier;
        IList<RaceEvent.Car> playerOnlyCarList = PlayerOnlyCarList;
        string desc = SubstitutedDescription(RandomDescription("RACEEVENT_GREENFLAG"), playerOnlyCarList);
        return RaceEvent.MakeGreenFlagEvent(lap, duration, desc, playerOnlyCarList);
    }
    
    static void ConvertDriverListToCarList(List<RaceEvent.Car> cars, DriverManager driverManager, IList<DriverState> drivers)
    {
        // Convert drivers to RaceEvent.Car
        foreach(DriverState driver in drivers)
        {
            bool isPlayer = driver == driverManager.PlayerDriver;
            RaceEvent.Car car = new RaceEvent.Car(isPlayer, 0, driver);
            cars.Add(car);
        }
    }
    
    /// <summary>
    /// Collects the drivers the sequence selects, converts them to cars with zero delta, and picks
    /// a description index seeded only by stage. Replaying or reapplying the same stage therefore
    /// shows the same description. Events are stamped with CurrentLap.
    /// </summary>
    RaceEvent GenerateInteractiveSequenceEvent(int lap, CameraSwitcher sequence, int stageIndex, bool isFinalSequence)
    {
        // create the list of involved cars
        List<RaceEvent.Car> cars = new List<RaceEvent.Car>();
        ConvertDriverListToCarList(cars, simulationState.driverManager, RaceEvent.SelectDriversForSequence(simulationState.driverManager, sequence));
        
        sequence.DiscoverDescriptions();

        // choose the description, seeded per stage
        UnityEngine.Random.seed = randomSeed + stageIndex + 38;
        // A sequence with no descriptions gives Range(0, 0), which is 0. PreSequenceDescription
        // then falls back to a generic line.
        int variableDescIndex = UnityEngine.Random.Range(0, sequence.Descriptions.Count);

        RaceEvent raceEvent = RaceEvent.MakeInteractiveEvent(simulationState.driverManager.PlayerDriver,
                                                             CurrentLap,
                                                             PreSequenceDescription(sequence, variableDescIndex, cars),
                                                             variableDescIndex,
                                                             kDefaultInteractivePreDuration,
                                                             kDefaultInteractivePostDuration,
                                                             cars,
                                                             sequence,
                                                             stageIndex,
                                                             false,
                                                             false);
        // Set after construction because MakeInteractiveEvent takes no flag for it. It is true
        // only for the finish-line sequence.
        raceEvent.IsFinalSequence = isFinalSequence;
        return raceEvent;
    }
    
    /// <summary>
    /// The modulo keeps a stored description index valid even if the description count differs.
    /// Example: index 5 with 3 descriptions uses index 2.
    /// </summary>
    public string PreSequenceDescription(CameraSwitcher sequence, int randomDescriptionIndex, List<RaceEvent.Car> cars)
    {
        IList<CameraSwitcher.SequenceDescription> descriptions = sequence.Descriptions;
        if(descriptions.Count > 0)
        {
            CameraSwitcher.SequenceDescription desc = descriptions[randomDescriptionIndex % descriptions.Count];
            return SubstitutedDescription(desc.PreDescription, cars);
        }
        
        return string.Format("About to start {0}!", sequence.name);
    }
    
    /// <summary>
    /// The fallback line reads cars[0], so the list must not be empty when the sequence has no
    /// descriptions.
    /// </summary>
    public string PostSequenceDescription(CameraSwitcher sequence, int randomDescriptionIndex, bool success, List<RaceEvent.Car> cars)
    {
        IList<CameraSwitcher.SequenceDescription> descriptions = sequence.Descriptions;
        if(descriptions.Count > 0)
        {
            CameraSwitcher.SequenceDescription desc = descriptions[randomDescriptionIndex % descriptions.Count];
            string line = success ? desc.WinDescription : desc.LoseDescription;
            return SubstitutedDescription(line, cars);
        }
        
        return string.Format("That was {0} {1}!", (success ? "good" : "bad"), cars[0].driver.DisplayName);
    }


    /// <summary>
    /// Only moves on from the first-sequence phase. From any other phase it does nothing.
    /// </summary>
    public void ForceIntoRacePhase()
    {
        if(RacePhase == SimulationState.RacePhase.RP_RaceFirstInteractiveSequence) //Must be in RaceFirstInteractiveSequence
        {
            DebugOut.Log("Forcing the simulation into the in-race phase");
            RacePhase = SimulationState.RacePhase.RP_InRace;
        }
    }
    
    /// <summary>
    /// Rebuilds the event for the latest sequence at or before the current lap, with its per-stage
    /// description seed, and applies a result to it again.
    /// </summary>
    public void ReapplyLastSequenceResults(bool success, int result)
    {
        int moreRecentSequence = PreviousSequence(CurrentLap);
        
        RaceEvent raceEvent = GenerateInteractiveSequenceEvent(CurrentLap, raceSequences.sequences[moreRecentSequence], moreRecentSequence, false);
        OnInteractiveSequenceResultDetermined(raceEvent, success, result);
    }
    
    /// <summary>
    /// Records each involved car's position, applies the sequence's position changes, re-sorts,
    /// runs the result callbacks, then stores the change in car.delta. Example: a car going from 7
    /// to 5 gets delta -2. Cars whose position did not change keep their existing delta. The
    /// race-day form update runs even when raceEvent is null.
    /// </summary>
    public void OnInteractiveSequenceResultDetermined(RaceEvent raceEvent, bool success, int result)
    {
        if(raceEvent != null)
        {
            // The snapshot has to be taken before ApplySequenceDeltas, otherwise the later
            // comparison would see no movement.
            foreach (var car in raceEvent.Cars)
            {
                car.driver.previousRacePosition = car.driver.racePosition;
            }
            
            if(s_debugPerSequenceChanges)
            {
                DebugOut.Log("Before");
                RaceEvent.LogDriversNearPlayerInRaceOrder(simulationState.driverManager, 10);
            }
            
            raceEvent.ApplySequenceDeltas(simulationState.driverManager, simulationState.driverManager.PlayerDriver, success);
            
            // Sorting comes before the callbacks and the delta step, so both see the new race
            // order.
            simulationState.SortRacingDrivers();
            
            raceEvent.CallSequenceResultFunctions(success);
            
            foreach(var car in raceEvent.Cars)
            {
                if(car.driver.previousRacePosition != car.driver.racePosition)
                {
                    car.delta = car.driver.racePosition - car.driver.previousRacePosition;
                }
            }
            
            if(s_debugPerSequenceChanges)
            {
                DebugOut.Log("After");
                RaceEvent.LogDriversNearPlayerInRaceOrder(simulationState.driverManager, 10);
            }

            // Finishing the lap-0 sequence is what moves the race into the in-race phase. Until
            // then TickSimulation keeps waiting in the first-sequence phase.
            if(RacePhase == SimulationState.RacePhase.RP_RaceFirstInteractiveSequence)
            {
                RacePhase = SimulationState.RacePhase.RP_InRace;
            }
        }
        else
        {
            DebugOut.LogWarning("Null race event passed to OnInteractiveSequenceResultDetermined");
        }
        
        FeedInteractiveResultIntoSimulation(result);
    }

    // Feed result of interactive sequence into driver's race day form
    void FeedInteractiveResultIntoSimulation(int result)
    {
        // Turns a sequence score into m_raceDayForm. A result above 3 adds a bonus, a result below
        // 3 subtracts baseExpected/(result+1), and 3 gives no change. The sum with the expected
        // performance is then clamped into [0, 1]. Example: result 1 with base 0.6 gives -0.3, and
        // result 0 gives -base, exactly 0 in total.
        float effect = 0.0f;
        float baseExpectedPerformance = simulationState.driverManager.PlayerDriver.ExpectedPerformanceBasedOnUpgrades;

        if (result > 3)
        {
            // [3; 7] -> [0; 0.2]
            effect = (result - 3.0f) * 0.05f;
        }
        else if (result < 3)
        {
            effect = -baseExpectedPerformance / (result + 1.0f);
        }

        // Do not allow action to put pushing performance below 0 or above 1
        if ((baseExpectedPerformance + effect) < 0.0f)
        {
            // This leaves base + effect at exactly 0. Example: base 0.2 with effect -0.3 becomes
            // effect -0.2.
            effect -= (baseExpectedPerformance + effect);
        }
        else if ((baseExpectedPerformance + effect) > 1.0f)
        {
            // This leaves base + effect at exactly 1. Example: result 5 gives 0.1, and with base
            // 0.95 it is cut to 0.05.
            effect += (1.0f - (baseExpectedPerformance + effect));
        }

        simulationState.driverManager.PlayerDriver.m_raceDayForm = effect;
        // The lap time is rebuilt so the new form takes effect on the next simulation tick.
        simulationState.driverManager.PlayerDriver.GenerateBaseLapTime();
    }

    /// <summary>
    /// Advances the race phase and returns the events produced in this tick. Except in the in-race
    /// phase, each phase runs once and moves on. The first-sequence phase waits until a result or
    /// ForceIntoRacePhase moves it on, and RaceOver and any unlisted phase produce nothing.
    /// </summary>
    public List<RaceEvent> TickSimulation(float simulationDelta, int weekendSeed)
    {
        List<RaceEvent> eventsThisUpdate = new List<RaceEvent>();
        
        switch(RacePhase)
        {
            case SimulationState.RacePhase.RP_PreRace:
            {
				// Lap 0 and a cleared lap-change flag are set here, so the next phase emits the
				// lap-0 sequence exactly once.
				RaceEvent _introRaceEvent=GenerateIntroEvent();
                eventsThisUpdate.Add(_introRaceEvent);
                RacePhase = SimulationState.RacePhase.RP_RaceFirstInteractiveSequence;
                
                HandledLapChange = false;
                CurrentLap = 0;
                break;
            }
            case SimulationState.RacePhase.RP_RaceFirstInteractiveSequence:
            {
                // Guarded by HandledLapChange so the lap-0 sequence is emitted once, even though
                // this phase repeats every tick until a result arrives.
                if(!HandledLapChange)
                {
					RaceEvent raceEvent = GenerateInteractiveSequenceEvent(0, 
                                                 raceSequences.sequences[SequenceThatOccursOnThisLap(0)], 									0, false);
                    eventsThisUpdate.Add(raceEvent);
                    HandledLapChange = true;
                }
                break;
                
            }
            case SimulationState.RacePhase.RP_InRace:
                eventsThisUpdate = TickRace(simulationDelta, weekendSeed);
                
                // Checked after the tick, so the lap change that reaches the lap count is still
                // handled by TickRace before the finish phase starts.
                if(CurrentLap >= raceDetails.m_numberofLaps)
                {
                    RacePhase = SimulationState.RacePhase.RP_FinishSequence;
                }           
                break;
            case SimulationState.RacePhase.RP_FinishSequence:
            {
                AddFinishLineEventIfAppropriate(eventsThisUpdate);
                RacePhase = SimulationState.RacePhase.RP_PostRace;
                break;
            }
            // GenerateVictoryEvent can return null when the track has no victory sequence, and
            // that null is added as it is.
            case SimulationState.RacePhase.RP_PostRace:
                eventsThisUpdate.Add(GenerateVictoryEvent());
                RacePhase = SimulationState.RacePhase.RP_RaceOver;
                break;
            default:
            break;
        }
        
        return eventsThisUpdate;
    }

    /// <summary>
    /// Serves a rewind request, or advances the simulation and derives events. Under caution it
    /// handles only pits, the pit-decision prompt and moving the sequence due this lap. Under green
    /// it handles pits, final-lap and lap-change sequences, damage and draft rolls, and then a
    /// per-driver pass for pending interactive, damage, draft, passing and fastest-lap events.
    /// </summary>
    List<RaceEvent> TickRace(float simulationDelta, int weekendSeed)
    {
        List<RaceEvent> eventsThisUpdate = new List<RaceEvent>();
            
        // A rewind bypasses the simulation step entirely and just re-emits the sequence for the
        // current lap's stage.
        if (m_rewindTriggered)
        {
            m_rewindTriggered = false;

            int previousSequenceIndex = PreviousSequence(CurrentLap);

            // The mismatch is only logged. The simulation's own index is the one used to build the
            // event.
            if (previousSequenceIndex != (int)playState.CurrentRaceStage)
            {
                DebugOut.LogWarning((string.Format("Simulation and play-state disagree on the race stage being rewound / replayed: S: #{0} P: {1}", previousSequenceIndex, playState.CurrentRaceStage)));
            }

            eventsThisUpdate.Add(GenerateInteractiveSequenceEvent(CurrentLap, raceSequences.sequences[previousSequenceIndex], previousSequenceIndex, false));
        }
        else if(IsRunning)
        {
            // Running status is read before and after the tick, so a DNF event is raised only on
            // the transition into DNF.
            DriverState playerDriver = simulationState.driverManager.PlayerDriver;
            bool playerWasStillRunningPreUpdate = playerDriver.stillRunning;

            // Drivers are re-sorted straight away because the checks below index m_racingDrivers
            // by racePosition.
            simulationState.TickSimulation(simulationDelta, weekendSeed);
            simulationState.SortRacingDrivers();

            bool playerIsStillRunning = playerDriver.stillRunning;
            if (playerWasStillRunningPreUpdate && (playerIsStillRunning == false))
            {
                eventsThisUpdate.Add(GenerateDNFEvent(CurrentLap));
            }

			if(simulationState.justFinishedCaution)
			{
				eventsThisUpdate.Add(GenerateGreenFlagEvent(CurrentLap));
				simulationState.justFinishedCaution = false;
			}
            
            if(UnderCaution)
            {
                if(m_pendingPlayerPit)
                {
                    GeneratePittingEvent(playerDriver, eventsThisUpdate);
                }
				
				// The pit prompt takes priority over moving the sequence. Clearing the prompt also
				// re-enables the lap-change handling that SetCurrentLap suspended.
				if(m_pendingCautionPitChoice)
				{
					eventsThisUpdate.Add(RaceEvent.MakeNotificationEvent(RaceEvent.EventType.CautionPitDecisionNeeded, CurrentLap, 20.0f));
					m_pendingCautionPitChoice = false;
					m_canHandleCautionLapChange = true;
				}
                else if(!HandledLapChange && m_canHandleCautionLapChange)
                {
                    // Pushes a sequence due this lap past the end of the caution. Nothing is lost
                    // because the same lap-change flag stops it from being moved twice.
                    MoveSequenceThatOccursOnThisLap(CurrentLap, (int)simulationState.cautionLapsRemaining + 1);
                    HandledLapChange = true;
                }
            }
            else 
            {
                if(m_pendingPlayerPit)
                {
                    GeneratePittingEvent(playerDriver, eventsThisUpdate);
                }

                // Once a final-lap sequence is held back, normal lap-change handling is skipped
                // until the leader is at the line.
                if (WatchingForEndOfFinalLap)
                {
                    // Queued rather than emitted, so it still has to pass the proximity check when
                    // the player's entry is processed below.
                    if (LeaderHasAlmostReachedEndOfFinalLap && playerIsStillRunning)
                    {
                        QueueInteractiveEvent(pendingFinalSequence.Value);
                        pendingFinalSequence = null;
                    }
                }
                else if(!HandledLapChange)
                {
                    // Index 0 is the lap-0 sequence, so this test only counts sequences scheduled
                    // later in the race.
                    int sequenceIndex = SequenceThatOccursOnThisLap(CurrentLap);
                    if(sequenceIndex > 0)
                    {
                        // Don't force the player through interactive sequences after DNF
                        if (playerIsStillRunning)
                        {
                            // A sequence on the last lap is deferred to the finish line. Any other
                            // sequence is queued at once.
                            if (IsFinalLap(CurrentLap))
                            {
                                pendingFinalSequence = sequenceIndex;
                            }
                            else
                            {
                                QueueInteractiveEvent(sequenceIndex);
                            }
                        }
                        else
                        {
                            DebugOut.Log("Suppressing further interactive events because player has already DNFed");
                        }
                    }
                    else
                    {
                        // Don't generate events on the interactive laps
                        GenerateDamageAndDraftEvents(weekendSeed);
                    }
                    HandledLapChange = true;
                }
                
                // Relies on the list being sorted, since driver.racePosition is used as an index
                // into the same list.
                foreach(DriverState driver in simulationState.driverManager.m_racingDrivers)
                {
                    RaceEvent previouslyGeneratedInteractiveEvent = null;
                    // The pending sequence is retried only while the player's entry is processed,
                    // so there is at most one attempt per tick. If it fires, damage and draft
                    // checks are skipped for the player on that tick.
                    if(driver.PlayerControlled && m_pendingInteractiveEvent != null)
                    {
                        previouslyGeneratedInteractiveEvent = TryToGeneratePendingInteractiveEvent();
                    }

                    if(previouslyGeneratedInteractiveEvent != null)
                    {
                        eventsThisUpdate.Add(previouslyGeneratedInteractiveEvent);
                    }
                    else if(driver.currentLap > 0.0f)
                    {
                        // Returns at most one damage or draft event per driver.
                        RaceEvent damageDraftEvent = CheckForDamageAndDraftEvents(driver);
                        if(damageDraftEvent != null)
                        {
                            eventsThisUpdate.Add(damageDraftEvent);
                        }
                    }
                    
                    // A driver who moved up looks down the order for the first running car that
                    // dropped back. It reports one pass against that car and stops.
                    if(driver.racePosition < driver.previousRacePosition)
                    {
                        for(int i=driver.racePosition+1; i<simulationState.driverManager.m_racingDrivers.Count; ++i)
                        {
                            var driverB = simulationState.driverManager.m_racingDrivers[i];
                            // has this driver passed the driver who is now behind them?
                            if((driverB.stillRunning && driver.stillRunning) && 
                               (driverB.racePosition > driverB.previousRacePosition))
                            {
                                List<RaceEvent.Car> cars = new List<RaceEvent.Car>();
                                cars.Add(new RaceEvent.Car(true, driver.racePosition - driver.previousRacePosition, driver));
                                cars.Add(new RaceEvent.Car(true, driverB.racePosition - driverB.previousRacePosition, driverB));

                                string desc = SubstitutedDescription(ChooseLineVariant("RACEEVENT_PASSING"), cars);

                                eventsThisUpdate.Add(RaceEvent.MakeTextEvent(driver, CurrentLap, desc, cars, false, kEventInterestPassing));

                                // Nudges lap times apart when the two cars are effectively level,
                                // so they stop swapping places every tick.
                                SpotAndCorrectCloseIdenticalDrivers(driver, driverB);

                                break;
                            }
                        }
                    }
                    
                    // A negative record means no fastest lap has been recorded yet. Because the
                    // record is updated straight away, later drivers in the same loop are compared
                    // against the new time.
                    if(driver.m_bestLapTime < RaceFastestLap || RaceFastestLap < 0.0f)
                    {
                        List<RaceEvent.Car> cars = new List<RaceEvent.Car>();
                        cars.Add(new RaceEvent.Car(true, -1, driver));

                        RecordFastestLap(driver.m_bestLapTime, driver);

                        string desc = StringDB.Get("RACEEVENT_FASTEST_LAP_01").Replace("[Driver]", driver.DisplayName);
                        desc = desc.Replace("[Time]", RaceFastestLap.ToString());

                        eventsThisUpdate.Add(new RaceEvent(RaceEvent.EventType.FastestLap, driver.racePosition, CurrentLap, cars, desc));
                    }
                }
            }
        }
        
        return eventsThisUpdate;
    }
    
    /// <summary>
    /// CurrentLap counts from 0, so with 100 laps the final lap is 99.
    /// </summary>
    bool IsFinalLap(int lap)
    {
        return lap == raceDetails.m_numberofLaps-1;
    }

    bool WatchingForEndOfFinalLap
    {
        get { return pendingFinalSequence != null; }
    }
    
    bool LeaderHasAlmostReachedEndOfFinalLap
    {
        get
        {
            // With 100 laps the leader must pass 99.99 laps. That last hundredth of a lap is when
            // every car has at least started the final lap.
            float rnoeps = raceDetails.m_numberofLaps - 0.01f;
            
            // we wait for the final frame of the final lap, so that we know all drivers have hit at least the 
            // start of the final lap, but now can potentially advance to the finish line.
            return LeadCar.currentLap > rnoeps;
        }
    }
    
    /// <summary>
    /// Replaces any sequence already waiting, so only the latest queued sequence can fire.
    /// </summary>
    void QueueInteractiveEvent(int sequenceIndex)
    {
        m_pendingInteractiveEvent = raceSequences.sequences[sequenceIndex];
        m_pendingInteractiveEventIndex = sequenceIndex;
    }
    
    /// <summary>
    /// Shows a tutorial only for the forced fuel and tyre pits. Voluntary pits show none.
    /// </summary>
    void TriggerPittingRelatedTutorials(DriverState.PitReason pitReason)
    {
        switch (pitReason)
        {
            case DriverState.PitReason.PR_ForcedFuel:
            {
                Game.TriggerTutorialPopupWithLines("TUTORIAL_FUEL_ONRANOUT", kOverviewTutorialOptions);
                break;
            }

            case DriverState.PitReason.PR_ForcedTyres:
            {
                Game.TriggerTutorialPopupWithLines("TUTORIAL_TIRES_ONCRITICAL", kOverviewTutorialOptions);
                break;
            }

            default:
            {
                break;
            }
        }
    }

    /// <summary>
    /// Clears the request flag, then emits either an interactive pit or a plain pit event for a
    /// player who is still running. A pit is interactive only if it is the first pit of the race
    /// and it is voluntary. Every pit that emits an event increases successfulPitCount, so all
    /// later pits are non-interactive. An unrecognised pit reason throws.
    /// </summary>
    void GeneratePittingEvent(DriverState playerDriver, List<RaceEvent> eventsThisUpdate)
    {
        m_pendingPlayerPit = false;
        if(playerDriver.stillRunning)
        {
            // The caution-pit choice is consumed here and passed on as the event's caution flag,
            // so it applies to one pit only.
            bool userSelectedPit = playerDriver.wantsToPitDuringCaution;
            playerDriver.wantsToPitDuringCaution = false;

            // Only the very first voluntary pit of the race is interactive.
            bool nextPitingInteractive = (simulationState.successfulPitCount == 0) && (simulationState.unsuccessfulPitCount == 0) && (playerDriver.pitReason == DriverState.PitReason.PR_Voluntary);
            bool inCaution = userSelectedPit;
            if(nextPitingInteractive)
            {
                CameraSwitcher pittingSequence = trackSetup.pittingSequence;
                List<RaceEvent.Car> cars = PlayerOnlyCarListWithNegativeDelta;
                pittingSequence.DiscoverDescriptions();

				// use the seed which was resolved and assigned when we initialised the simulation
                simulationState.ReseedRandomnessBasedOnIncrement();
                int randomDescriptionIndex = UnityEngine.Random.Range(0, pittingSequence.Descriptions.Count);

                string instructions = string.Empty;
                switch (playerDriver.pitReason)
                {
                    case DriverState.PitReason.PR_Voluntary:
                    {
                        instructions = PreSequenceDescription(pittingSequence, randomDescriptionIndex, cars);
                        break;
                    }

                    case DriverState.PitReason.PR_ForcedFuel:
                    {
                        instructions = SubstitutedDescription(StringDB.Get("RACEEVENT_FUELOUT_LINE"), cars);
                        break;
                    }

                    case DriverState.PitReason.PR_ForcedTyres:
                    {
                        instructions = SubstitutedDescription(StringDB.Get("RACEEVENT_TIREOUT_LINE"), cars);
                        break;
                    }

                    default:
                    {
                        throw new Exception("Unhandled pit reason: " + playerDriver.pitReason.ToString());
                    }
                }
                // The tutorial is raised before the event is queued, and it pauses the simulator
                // while it is shown.
                TriggerPittingRelatedTutorials(playerDriver.pitReason);

                eventsThisUpdate.Add(RaceEvent.MakeInteractiveEvent(
                                            simulationState.driverManager.PlayerDriver,
                                            CurrentLap,
                                            instructions,
                                            randomDescriptionIndex,
                                            kDefaultInteractivePreDuration,
                                            kDefaultInteractivePostDuration,
                                            cars,
                                            pittingSequence,
                                            -1,
                                            true, // require a pit
                                            inCaution
                                        ));
            }
            else
            {
                // Forced pits reuse the same out-of-fuel and worn-tyre lines as the interactive
                // branch. Voluntary pits use a random uneventful-pit variant.
                float duration = 5.0f * RaceSimulator.DefaultPlaybackMultiplier;
                string desc = string.Empty;
                switch (playerDriver.pitReason)
                {
                    case DriverState.PitReason.PR_Voluntary:
                    {
                        desc = SubstitutedDescription(ChooseLineVariant("RACEEVENT_UNEVENTFUL_PIT"), PlayerOnlyCarList);
                        break;
                    }

                    case DriverState.PitReason.PR_ForcedFuel:
                    {
                        desc = SubstitutedDescription(StringDB.Get("RACEEVENT_FUELOUT_LINE"), PlayerOnlyCarList);
                        break;
                    }

                    case DriverState.PitReason.PR_ForcedTyres:
                    {
                        desc = SubstitutedDescription(StringDB.Get("RACEEVENT_TIREOUT_LINE"), PlayerOnlyCarList);
                        break;
                    }

                    default:
                    {
                        throw new Exception("Unhandled pit reason: " + playerDriver.pitReason.ToString());
                    }
                }
                TriggerPittingRelatedTutorials(playerDriver.pitReason);
                eventsThisUpdate.Add(RaceEvent.MakeNonInteractivePit(playerDriver, CurrentLap, desc, PlayerOnlyCarListWithNegativeDelta, duration, inCaution));
            }
            
            simulationState.successfulPitCount++;
        }     
    }
    
    /// <summary>
    /// Called once per non-sequence lap change. One roll places the lap into one of four quarter
    /// bands, and within its band a pending damage kind is set with a probability of about
    /// chancesPerRace divided by laps. Example: with 100 laps, a small crash happens below 0.08, a
    /// big crash on [0.25, 0.27), a bump on [0.5, 0.6) and a medium crash on [0.75, 0.77). A
    /// separate roll sets a pending draft below 0.07, on plate tracks only.
    /// </summary>
    void GenerateDamageAndDraftEvents(int weekendSeed)
    {
		// use the seed which was resolved and assigned when we initialised the simulation
        simulationState.ReseedRandomnessBasedOnIncrement();

        float damageRoll = UnityEngine.Random.Range(0.0f, 1.0f);
        float draftRoll = UnityEngine.Random.Range(0.0f, 1.0f);
        if(raceDetails.allowDamageEvents)
        {
            // When chancesPerRace/laps reaches the band width (8 or fewer laps here), every roll
            // in the band succeeds.
            if(damageRoll < 0.25f)
            {
                float chancesPerRace = 8.0f;
                if(damageRoll < (chancesPerRace / raceDetails.m_numberofLaps))
                {
                    m_pendingSmallCrash = true;
                }
            }
            else if(damageRoll < 0.5f)
            {
                float chancesPerRace = 2.0f;
                if(damageRoll < (0.25f + chancesPerRace / raceDetails.m_numberofLaps))
                {
                    // Big crashes are not armed within the last six laps.
                    // CheckForDamageAndDraftEvents repeats the same lap test before applying one.
                    if(CurrentLap < raceDetails.m_numberofLaps-6)
                    {
                        m_pendingBigCrash = true;
                        // The integer upper bound of Range is exclusive, so between 2 and 12
                        // positions may be involved.
                        m_maxNumberOfDriversInvolvedInCrash = UnityEngine.Random.Range(2, 13);
                    }
                }
            }
            else if(damageRoll < 0.75f)
            {
                float chancesPerRace = 10.0f;
                if(damageRoll < (0.5f + chancesPerRace / raceDetails.m_numberofLaps))
                {
                    m_pendingBump = true;                
                }
            }
            else
            {
                float chancesPerRace = 2.0f;
                if(damageRoll < (0.75f + chancesPerRace / raceDetails.m_numberofLaps))
                {
                    m_pendingMediumCrash = true;
                }
            }
        }
        
        // draft events only generated on plate tracks.
        float draftChancesPerRace = 7.0f;
        if((raceDetails.trackDetails.trackType == TrackType.Plate) && (draftRoll < (draftChancesPerRace / raceDetails.m_numberofLaps)))
        {
            m_pendingDraft = true;
        }
    }
    
    /// <summary>
    /// Compares a driver with the car directly behind in race order. If a damage kind is pending
    /// and the gap is under the threshold, the pending kind is applied in this order: bump, big
    /// crash, medium crash, small crash. That returns a damage event. Otherwise it tries a pending
    /// draft under a tighter gap, and it returns null if neither applies.
    /// </summary>
    RaceEvent CheckForDamageAndDraftEvents(DriverState driverState)
    {
        if(m_pendingBump || m_pendingSmallCrash || m_pendingMediumCrash || m_pendingBigCrash) // If we can possibly generate a damage event
        {
            // The last car in the order has no one behind it, so it can never start a damage or
            // draft event.
            if(driverState.racePosition+1 < simulationState.driverManager.m_racingDrivers.Count)
            {
                // The distance between the cars is track length times their lap difference, and it
                // is compared with this threshold as it is. The check is one-sided, so a car
                // behind that is ahead on distance also passes.
                float damageThresholdInCircuitProportion = 0.0028f;
                DriverState driverB = simulationState.driverManager.m_racingDrivers[driverState.racePosition+1];
                float distanceDriversAreIntoRace = raceDetails.trackDetails.length * driverState.currentLap;
                float distanceToDriverB = raceDetails.trackDetails.length * driverB.currentLap;
                
                bool damageInvolvesPlayer = driverState.PlayerControlled || driverB.PlayerControlled;
                
                if(distanceDriversAreIntoRace - distanceToDriverB < damageThresholdInCircuitProportion)
                {
                    // If the player is one of the pair while a big crash is pending, no damage is
                    // applied in this check. The draft check below still runs.
                    if(!damageInvolvesPlayer || !m_pendingBigCrash) // can't take 2 damage events, so if player is in big crash ignore
                    {
                        bool caution = false;
                        string baseDesc = ChooseLineVariant("RACEEVENT_DMGSTR");

                        if(m_pendingBump)
                        {
                            driverState.ApplyDamage(2.0f);
                            driverB.ApplyDamage(2.0f);
                            driverState.m_currentLapTime += 0.5f;
                            driverB.m_currentLapTime += 0.5f;
                            m_pendingBump = false;
                            
                            baseDesc = ChooseLineVariant("RACEEVENT_PUMPSTR");
                        }
                        else if(m_pendingBigCrash && (CurrentLap < raceDetails.m_numberofLaps-6))
                        {
                            // The first position in the range, this driver, is wrecked and marked
                            // DNF. The following non-player drivers take 40 damage and lose 7
                            // seconds, and a player further down the range is untouched. Example:
                            // position 10 with a maximum of 4 wrecks index 10 and hits indices 11
                            // to 13.
                            m_pendingBigCrash = false;
                            
                            baseDesc = ChooseLineVariant("RACEEVENT_CRASHSTR");
                            
                            // The count is capped at the field size, so a crash near the back
                            // never indexes past the list.
                            int driverEndIndex = Math.Min(simulationState.driverManager.m_racingDrivers.Count, driverState.racePosition + m_maxNumberOfDriversInvolvedInCrash);
                            int recentlyCrashed = 0;
                            
                            for(int i=driverState.racePosition; i<driverEndIndex; ++i)
                            {
                                DriverState driver = simulationState.driverManager.m_racingDrivers[i];
                                if(recentlyCrashed++ < 1)
                                {
                                    driver.ApplyDamage(100.0f);
                                    driver.SetDNF();
                                }
                                else if(!driver.PlayerControlled)
                                {
                                    driver.ApplyDamage(40.0f);
                                    driver.m_currentLapTime += 7.0f;
                                }
                            }
                            
                            // Both crash kinds that start a caution flag the event as a caution
                            // event.
                            caution = true;
                            BeginCaution();
                        }
                        else if(m_pendingMediumCrash)
                        {
                            // A medium crash also clears any pending small crash, so the pair is
                            // not hit twice.
                            baseDesc = ChooseLineVariant("RACEEVENT_CAUTIONSTR");
                            
                            driverState.ApplyDamage(35.0f);
                            driverB.ApplyDamage(35.0f);
                            driverState.m_currentLapTime += 2.0f;
                            driverB.m_currentLapTime += 2.0f;
                            m_pendingSmallCrash = false;
                            m_pendingMediumCrash = false;
                            
                            caution = true;
                            BeginCaution();
                        }
                        else
                        {
                            // Reached only when the small-crash flag is the one pending, or when a
                            // big crash is pending inside the last six laps.
                            driverState.ApplyDamage(10.0f);
                            driverB.ApplyDamage(10.0f);
                            driverState.m_currentLapTime += 1.5f;
                            driverB.m_currentLapTime += 1.5f;
                            m_pendingSmallCrash = false;
                        }
                        
						// Both cars are shown as losing a place, whichever damage kind was
						// applied.
						List<RaceEvent.Car> cars = new List<RaceEvent.Car>();
                        cars.Add(new RaceEvent.Car(true, kNegativeDelta, driverState));
                        cars.Add(new RaceEvent.Car(true, kNegativeDelta, driverB));

                        string desc = SubstitutedDescription(baseDesc, cars);

                        return RaceEvent.MakeTextEvent(driverState, CurrentLap, desc, cars, caution, kEventInterestDamage);
                    }
                }
            }
        }
        
        // Both cars must be eligible, and the gap threshold is tighter than the one used for
        // damage.
        if(m_pendingDraft && (driverState.racePosition+1 < simulationState.driverManager.m_racingDrivers.Count) && driverState.IsEligableForDrafting)
        {
            float draftThresholdInCircuitProportion = 0.0022f; 
            DriverState driverB = simulationState.driverManager.m_racingDrivers[driverState.racePosition+1];
            float distanceDriversAreIntoRace = raceDetails.trackDetails.length * driverState.currentLap;
            float distanceToDriverB = raceDetails.trackDetails.length * driverB.currentLap;
            
            if(distanceDriversAreIntoRace - distanceToDriverB < draftThresholdInCircuitProportion && driverB.IsEligableForDrafting)
            {
                // One pending draft pairs up exactly two cars. The car in front is shown gaining a
                // place and the car behind losing one.
                m_pendingDraft = false;
                driverState.StartDraft(2.0f, driverB);
                driverB.StartDraft(2.0f, driverState);
				
				List<RaceEvent.Car> cars = new List<RaceEvent.Car>();
                cars.Add(new RaceEvent.Car(true, kPositiveDelta, driverState));
                cars.Add(new RaceEvent.Car(true, kNegativeDelta, driverB));
				string desc = SubstitutedDescription(ChooseLineVariant("RACEEVENT_DRAFT"), cars);

                return RaceEvent.MakeTextEvent(driverState, CurrentLap, desc, cars, false, kEventInterestDraft);
            }
        }
        
        return null;
    }
    
    bool InteractiveEventIsAppropriate(int index, bool isFinalSequence)
    {
        return InteractiveEventIsAppropriate(index, 
                                             raceSequences.sequences[index], 
                                             simulationState.driverManager.PlayerDriver, 
                                             raceDetails,
                                             simulationState.driverManager.m_racingDrivers,
                                             isFinalSequence);
    }
    
    /// <summary>
    /// Checks whether the player is in the sequence's track window and near enough other running
    /// cars. Negative window bounds mean any point of the track. A window whose end is before its
    /// start wraps the line, so 0.9 to 0.1 accepts 0.95 or 0.05. Normal sequences need two other
    /// cars within DRIVER_PROXIMITY on within-lap distance. The finish sequence is refused while
    /// the player leads; otherwise it ignores the window and needs one car ahead on total race
    /// distance.
    /// </summary>
    static bool InteractiveEventIsAppropriate(int index, CameraSwitcher sequence, DriverState playerDriver, RaceDetails raceDetails, IEnumerable<DriverState> racingDrivers, bool isFinalSequence)
    {
        float DRIVER_PROXIMITY = 0.113636f;
        // The fractional part of the lap count gives how far round the current lap the player is,
        // from 0 up to just under 1.
        float trackProportionComplete = playerDriver.currentLap % 1.0f;
        float bestStartProportion = sequence.proportionsOfTrackValidBetween.x;
        float bestEndProportion = sequence.proportionsOfTrackValidBetween.y;
        
        bool inSequenceLine = bestStartProportion < 0.0f || bestEndProportion < 0.0f;
        if(!inSequenceLine)
        {
            if(bestEndProportion < bestStartProportion) // sequence line wraps around the finish line
            {
                inSequenceLine = trackProportionComplete >= bestStartProportion || trackProportionComplete <= bestEndProportion;
            }
            else
            {
                inSequenceLine = trackProportionComplete >= bestStartProportion && trackProportionComplete <= bestEndProportion;
            }
        }
        
        if (isFinalSequence)
        {
            if(playerDriver.racePosition == 0)
            {
                DebugOut.Log(string.Format("Prohibiting finish sequence because the player is in the lead"));
                return false;
            }
            else
            {
                inSequenceLine = true;
            }
        }
        
        if(inSequenceLine)
        {
			// Normal sequences compare positions within the lap only, so cars on either side of
			// the line, at 0.99 and 0.01 of a lap, appear far apart.
			float playerDistance = raceDetails.trackDetails.length * (playerDriver.currentLap % 1.0f);
			
            if (isFinalSequence)
			{
	            // The finish sequence uses total race distance instead, so lapped cars are not
	            // counted as close.
	            playerDistance = raceDetails.trackDetails.length * playerDriver.currentLap;
            }

            int closeEnoughCount = 0;
            int numberRequiredClose = isFinalSequence ? 1 : 2;
            Dictionary<DriverState, float> distanceList = new Dictionary<DriverState, float>();
            foreach(DriverState driver in racingDrivers)
            {
                if(driver == playerDriver)
                {
                    continue;
                }
                
                if(!driver.stillRunning)
                {
                    continue;
                }
                
                float driverDistance = -1.0f;
                // Cars behind the player are skipped for the finish sequence, so only cars the
                // player could still catch count.
                if(isFinalSequence)
                {
                    driverDistance = raceDetails.trackDetails.length * driver.currentLap;
                    if(driverDistance < playerDistance)
                    {
                        continue;
                    }
                }
                else
                {
                    driverDistance = raceDetails.trackDetails.length * (driver.currentLap % 1.0f);
                }
                
                float distance = Mathf.Abs(playerDistance - driverDistance);
                if(distance < DRIVER_PROXIMITY)
                {
                    distanceList.Add(driver, distance);
                    ++closeEnoughCount;
                    // Returns as soon as enough cars qualify, without scanning the rest of the
                    // field.
                    if(closeEnoughCount >= numberRequiredClose)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Builds and clears the queued sequence once the player is near enough other cars. Otherwise
    /// the sequence stays queued for a later tick.
    /// </summary>
    private RaceEvent TryToGeneratePendingInteractiveEvent()
    {
        if(InteractiveEventIsAppropriate(m_pendingInteractiveEventIndex, false))
        {
            RaceEvent raceEvent = GenerateInteractiveSequenceEvent(CurrentLap, m_pendingInteractiveEvent, m_pendingInteractiveEventIndex, false);
            m_pendingInteractiveEvent = null;
            m_pendingInteractiveEventIndex = -1;
            return raceEvent;
        }
        
        return null;
    }

    public void SortDrivers()
    {
        simulationState.SortRacingDrivers();
    }
    
    /// <summary>
    /// Races that disallow damage events ignore cautions too, even when one is requested directly.
    /// </summary>
    public void BeginCaution()
    {
        if(raceDetails.allowDamageEvents)
        {
            simulationState.BeginCaution(NUM_CAUTION_LAPS);
        }
        else
        {
            DebugOut.Log("Ignoring a caution as the race doesn't allow it");
        }
    }
    
    void EndCaution(int weekendSeed)
    {
        simulationState.EndCaution(weekendSeed);
    }

	public bool IsDriverEligibleForWaveAround(DriverState driver)
	{
		return simulationState.IsDriverEligibleForWaveAround(driver);
	}
	
	/// <summary>
	/// Clears any earlier pit order before raising the prompt, so only the decision made in
	/// response to the prompt applies.
	/// </summary>
	public void TiggerPlayerCautionPitDecision()
	{
		// if we had previously ordered to pit then reset the flags (as multiple pendings still apply).
		simulationState.driverManager.PlayerDriver.ClearOrderToPit();

		// this is the only thing we can pit for at this point in the code
		m_pendingCautionPitChoice = true;
		
		simulationState.TiggerPlayerCautionPitDecision();
	}
    
    /// <summary>
    /// No event is produced here. The pit is generated on the next TickRace.
    /// </summary>
    public void TriggerPlayerPit()
    {
        m_pendingPlayerPit = true;
    }
    
    public void SetPlayerCautionTickTimeRemaining(float remainingTime)
    {
        simulationState.SetPlayerCautionTickTimeRemaining(remainingTime);
    }
    
    /// <summary>
    /// Read once and cleared by GeneratePittingEvent, which uses it as the caution flag of the pit
    /// event.
    /// </summary>
    public void PlayerChoseToPitDuringCaution()
    {
        simulationState.driverManager.PlayerDriver.wantsToPitDuringCaution = true;
    }
    
	/// <summary>
	/// When two cars have almost the same lap progress and lap time, it moves their lap times 0.01
	/// in opposite directions, for a gap of 0.02. The direction follows which car is slightly
	/// further round the lap.
	/// </summary>
	void SpotAndCorrectCloseIdenticalDrivers(DriverState driverA, DriverState driverB)
	{
		if(Mathf.Approximately(driverA.currentLap, driverB.currentLap) &&
		   Mathf.Approximately(driverA.m_currentLapTime, driverB.m_currentLapTime))
		{
			if(driverA.currentLap > driverB.currentLap)
			{
				driverA.m_currentLapTime += 0.01f;
				driverB.m_currentLapTime -= 0.01f;
			}
			else
			{
				driverA.m_currentLapTime -= 0.01f;
				driverB.m_currentLapTime += 0.01f;
			}
		}
	}
	
	private string SubstitutedDescription(string stringKey)
	{
		return SubstitutedDescription(stringKey, new List<RaceEvent.Car>());
    }

    /// <summary>
    /// Looks the key up in StringDB and fills [Driver01] to [Driver04] with the display names of
    /// the first four cars, in order. Placeholders beyond the number of cars stay in the text.
    /// </summary>
    private string SubstitutedDescription(string stringKey, IList<RaceEvent.Car> cars)
    {
        string toSet = StringDB.Get(stringKey);

        if(cars.Count > 0) toSet = toSet.Replace("[Driver01]", cars[0].driver.DisplayName);
        if(cars.Count > 1) toSet = toSet.Replace("[Driver02]", cars[1].driver.DisplayName);
        if(cars.Count > 2) toSet = toSet.Replace("[Driver03]", cars[2].driver.DisplayName);
        if(cars.Count > 3) toSet = toSet.Replace("[Driver04]", cars[3].driver.DisplayName);		

        return toSet;
    }
    
    // Finds the number of variants in the string DB for a given prefixed string eg:
    //  RACE_VICTORY_01_LINE01A
    //  RACE_VICTORY_01_LINE01B
    int AnalyseVariants(string prefix)
    {
        // Probes prefix+'A', prefix+'B' and so on, stopping at the first missing key. Example: A,
        // B and C exist but D does not, so the count is 3. The count is cached even when it is
        // zero.
        int count = 0;
        for(char c = 'A'; c != 'Z'; ++c)
        {
            string key = prefix + c;
            string s = StringDB.GetStrict(key);
            
            if(s == null)
            {
                break;
            }
            
            ++count;
        }
        
        variantsForPrefix[prefix] = count;
        return count;
    }
    
    /// <summary>
    /// Picks a random lettered variant, using the cached count or probing on first use. Example: 3
    /// variants give a number from 0 to 2, and 2 maps to 'C'. A prefix with no variants is logged
    /// as an error.
    /// </summary>
    string ChooseLineVariant(string prefix)
    {
        int variantCount = 0;
        if(variantsForPrefix.ContainsKey(prefix))
        {
            variantCount = variantsForPrefix[prefix];
        }
        else
        {
            variantCount = AnalyseVariants(prefix);
        }
        
        if(variantCount > 0)
        {
            // use the seed which was resolved and assigned when we initialised the simulation
            simulationState.ReseedRandomnessBasedOnIncrement();
            
            int variantNo = UnityEngine.Random.Range(0, variantCount);
            char variantCode = (char)((int)'A' + variantNo);
            return StringDB.GetStrict(prefix + variantCode);
        }
        else
        {
            DebugOut.LogError(string.Format("No line variants for {0}", prefix));
            return string.Empty;
        }
    }

    /// <summary>
    /// Called on each lead-lap change. Under caution it first counts down by the number of laps
    /// advanced, so going from lap 20 to 21 with 5 left leaves 4 and CurrentCautionLap 1. At zero
    /// the caution ends. Otherwise sequence moving is suspended on caution lap 1 for a player on
    /// the lead lap, or on lap 2 for a lapped player. It then stores the lap and clears the
    /// lap-change flag.
    /// </summary>
    public void SetCurrentLap(int lap)
    {
        if(UnderCaution)
        {
            simulationState.cautionLapsRemaining -= lap - CurrentLap; // Caution counts down.
            if(!UnderCaution)
            {
                // Ends the caution with the per-race seed rather than the weekend seed passed to
                // ticks.
                EndCaution(randomSeed);
            }
            else
            {
                DriverState playerDriver = simulationState.driverManager.PlayerDriver;
                
                // Pit stops will cause new sequence of lap changes, so prevent those from occuring
                // when the player makes a pit decision.
                
                if(((playerDriver.LapsDown < 1.0f) && (CurrentCautionLap ==  1.0f)) ||
                   ((playerDriver.LapsDown >= 1.0f) && (CurrentCautionLap ==  2.0f)))
                {
                    // Stops TickRace from moving the sequence on the lap where the pit decision is
                    // due. Emitting the pit notification turns this back on.
                    m_canHandleCautionLapChange = false;
                }
            }
        }
        CurrentLap = lap;
        HandledLapChange = false;
    }
    
    public DriverManager DriverMan
    {
        get{ return simulationState.driverManager; }
    }
    
    /// <summary>
    /// Under caution the pace car leads, otherwise the first car in the sorted list does. The
    /// final-lap check uses this to decide when the leader is about to finish.
    /// </summary>
    public DriverState LeadCar
    {
        get
        {
            // We have to support pitting for the player.
            // This can cause lap changes, which would normally backshift the pace car
            // if the player pits, that would be bad, because some pit strategies could theoretically overtake the pace car.
            return UnderCaution ? simulationState.driverManager.m_paceCar : simulationState.driverManager.m_racingDrivers[0];
        }
    }
    
    /// <summary>
    /// Stored in SimulationState, so the simulation's own tick and this class share one lead-lap
    /// value.
    /// </summary>
    public int CurrentLap
    {
        get{ return simulationState.leadLap; }
        set{ simulationState.leadLap = value; }
    }
    
    /// <summary>
    /// Counts up as cautionLapsRemaining counts down. Example: 5 total laps with 4 remaining gives
    /// caution lap 1.
    /// </summary>
    public float CurrentCautionLap
    {
        get{ return NUM_CAUTION_LAPS - simulationState.cautionLapsRemaining; }
    }
    
    /// <summary>
    /// Reset to false by each lap change and by the pre-race phase. TickRace sets it once it has
    /// dealt with the lap, so per-lap work runs only once.
    /// </summary>
    bool HandledLapChange
    {
        get{ return simulationState.handledLapChange; }
        set{ simulationState.handledLapChange = value; }
    }
    
    /// <summary>
    /// Ends as soon as the remaining count is zero or below, including when a multi-lap jump makes
    /// it negative.
    /// </summary>
    public bool UnderCaution
    {
        get{ return simulationState.cautionLapsRemaining > 0; }
    }
    
    //
    // Fastest Lap
    //
    public float RaceFastestLap
    {
        // Negative until the first fastest lap is recorded. TickRace treats that as having no
        // record.
        get{ return simulationState.fastestLapTime; }
    }
    
    public DriverState RaceFastestLapDriver
    {
        get{ return simulationState.driverManager.GetDriverByNumber(simulationState.fastestLapDriverNumber); }
    }
    
    /// <summary>
    /// Stores the driver's number rather than a reference. RaceFastestLapDriver looks the driver up
    /// again when it is read.
    /// </summary>
    void RecordFastestLap(float lapTime, DriverState driver)
    {
        simulationState.fastestLapTime = lapTime;
        simulationState.fastestLapDriverNumber = driver.DriverNumber;
    }
    
    // The consumers of this class have no need to modify this directly - we already have public functions
    // for resetting.
    public SimulationState.RacePhase RacePhase
    {
        get{ return simulationState.racePhase; }
        set{ simulationState.racePhase = value; }
    }
    
    public ITrackDefinition Definition
    {
        get { return trackDefinition; }
    }

    void LoadTrackDefinition(TrackDetails _trackDetails)
    {
        if (_trackDetails != null)
        {
        TextAsset trackDefAsset = _trackDetails.TrackDefinition;
        
        if(trackDefAsset != null && _trackDetails != null)
        {
            trackDefinition = new TrackDefinition(trackDefAsset);
        }
        else
        {
            trackDefinition = new FakeTrackDefinition();
        }
        
        // Every racing driver gets a cached pit lane, which is why Initialise calls this after the
        // drivers are set up and sorted.
        foreach(DriverState driver in simulationState.driverManager.m_racingDrivers)
        {
            driver.cachedPitLane = trackDefinition.PitLaneForStall(driver.pitBox);
        }
    }
    }

    // Debug per-interactive-sequence tracking - for flagging up driver ordering errors.
    public static readonly bool s_debugPerSequenceChanges = false;
}
