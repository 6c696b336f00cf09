/*
 * Plays a qualifying session back one driver at a time at an accelerated rate and queues
 * commentary strings for the caller to read. Reset must run first: it stores the weekend data,
 * seeds Random, orders the drivers and queues an intro line. TickSimulation is then called each
 * frame with real time, scaled by playbackRate, and moves through WaitingToStart, InProgress,
 * WaitingAfter and Complete. While InProgress, the current driver's scaled time is compared with
 * their two precomputed lap times; after lap two the driver is marked qualified, the field is
 * resorted and the next driver starts. PopTextEvent drains the queued lines, and SkipToComplete
 * qualifies everyone left at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class QualifyingSimulator : MonoBehaviour
{
    public enum Phase
    {
        WaitingToStart,
        InProgress,
        WaitingAfter,
        Complete,
    }
    
    private const float kTimeBeforeStart = 1.0f;
    private const float kTimeAfterComplete = 5.0f;
    
    private DriverState currentDriver;
    private DriverState playerDriver;
    private DriverManager driverManager;
    private RaceDetails raceDetails;
    private int raceWeekendSeed;
    
    private Phase phase;
    
    public float totalSessionTime;

    /// <summary>
    /// Scaled seconds per real second; it stays at 20 until SetPlaybackRate replaces it.
    /// </summary>
    private float playbackRate = 20f;

    private float currentDriverTime;

    private List<string> textEvents = new List<string>();

    private float pauseTimeRemaining;

    public DriverState CurrentDriver { get { return currentDriver; } }
    public Phase CurrentPhase { get { return phase; } }
    
    private DriverState previousLeader;
    
    /// <summary>
    /// Counts down once per posted time; a good or bad day line is posted only when it goes below
    /// zero.
    /// </summary>
    private int lapTimesToIgnore;
    private int lapTimesPosted;
    
    public void Reset(DriverManager _driverManager, DriverState _playerDriver, RaceDetails _raceDetails, int _raceWeekendSeed)
    {
        driverManager = _driverManager;
        playerDriver = _playerDriver;
        raceDetails = _raceDetails;
        raceWeekendSeed = _raceWeekendSeed;
        
        totalSessionTime = 0.0f;
        phase = Phase.WaitingToStart;
        pauseTimeRemaining = kTimeBeforeStart;
        LastDriverToPostATime = null;
        lapTimesPosted = 0;
        lapTimesToIgnore = 2;
        
        // Each kind of random pick reseeds with the weekend seed plus its own offset, so the same
        // weekend repeats the same choices. Random.Range with int bounds excludes the maximum, so
        // this yields 2 or 3.
        Random.seed = raceWeekendSeed + 37;
        lapTimesToIgnore = Random.Range(2, 4);
        
        DriverState.OrderDriversForQualification(driverManager.m_racingDrivers);

        // Ordering for qualification comes first, then the field is sorted as it stands before the
        // race.
        ResortDrivers();
        
        currentDriver = null;
        
        PostStartDescription();
    }
    
    private void ResortDrivers()
    {
        // The leader is remembered only once it has a completed time, so previousLeader stays null
        // until the first driver qualifies and no pole line can fire before then.
        if(LeadingDriver.HasQualified)
        {
            previousLeader = LeadingDriver;
        }
        SimulationState.SortRacingDrivers(driverManager, SimulationState.RacePhase.RP_PreRace);
    }
    
    private void StartDriverQualifying( DriverState driver )
    {
        currentDriver = driver;
        currentDriverTime = 0.0f;
        driver.MarkAsQualifying();
    }
    
    public void SetPlaybackRate(float secondsPerDriver, TrackDetails trackDetails)
    {
        const int kNumLaps = 2;
        
        // Takes the midpoint of the two track times. For example, 80 s and 70 s give 75 s, two
        // laps need 150 s, and 5 s per driver gives a rate of 30.
        float referenceTime = Mathf.Lerp(trackDetails.lowEndLapTimeQualifying, trackDetails.fastestLapQualifying, 0.5f);
        
        float secondsPerDriverNeeded = (float)kNumLaps * referenceTime;
        playbackRate = secondsPerDriverNeeded / secondsPerDriver;
    }
    
    public DriverState LastDriverToPostATime { get; private set; }
    
    public bool TickSimulation(float deltaTime)
    {
        // Pauses count down in scaled time as well, so they shrink as playbackRate rises.
        float playTime = deltaTime * playbackRate;
        
        switch(phase)
        {
            case Phase.WaitingToStart:
            case Phase.WaitingAfter:
            {
                pauseTimeRemaining -= playTime;
                if (pauseTimeRemaining < 0.0f)
                {
                    switch(phase)
                    {
                        case Phase.WaitingToStart:
                            phase = Phase.InProgress;
                            ProgressToNextDriver();
                            break;
                        case Phase.WaitingAfter:
                            phase = Phase.Complete;
                            break;
                    }
                    
                    // Returns true only on the tick that changes phase.
                    pauseTimeRemaining = -1.0f;
                    return true;
                }
                return false;
            }
            case Phase.InProgress:
            {
                return TickInProgress(playTime);
            }
        }
        // Complete falls through here, so ticking after the end does nothing.
        return false;
    }
    
    private DriverState NextDriverToStartQualifying
    {
        get
        {
            List<DriverState> possibleDrivers = driverManager.m_racingDrivers.FindAll( driver =>
            {
                return !driver.HasQualified;
            });
            
            possibleDrivers.Sort( (driverA, driverB) =>
            {
                // The comparison is negated, so the driver with the highest qualifyingOrder goes
                // first.
                return -driverA.qualifyingOrder.CompareTo(driverB.qualifyingOrder);
            } );
            
            if(possibleDrivers.Count > 0) return possibleDrivers[0];
            return null;
        }
    }
    
    public DriverState LeadingDriver
    {
        get
        {
            if(driverManager != null && driverManager.m_racingDrivers.Count > 0)
            {
                return driverManager.m_racingDrivers[0];
            }
            return null;
        }
    }
    
    /// <summary>
    /// Lines come out first in, first out, and null means the queue is empty.
    /// </summary>
    public string PopTextEvent()
    {
        if(textEvents.Count > 0)
        {
            string event_ = textEvents[0];
            textEvents.RemoveAt(0);
            return event_;
        }
        return null;
    }
    
    private void PostLapTime()
    {
        LastDriverToPostATime = currentDriver;
        lapTimesPosted++;
        lapTimesToIgnore--;
        
        // Position 0 is the front of the field. racePosition here still reflects the resort done
        // when lap one ended, because this runs before MarkAsQualified and the next resort.
        if(currentDriver.racePosition == 0 && previousLeader != null)
        {
            PostTookPoleEvent(currentDriver);
            IgnoreNextFewDrivers();
        }
        else if(lapTimesToIgnore < 0)
        {
            PostTextEventForDriver(currentDriver);
            IgnoreNextFewDrivers();
        }
    }
    
    private void IgnoreNextFewDrivers()
    {
        // The offset includes lapTimesPosted, so each gap between commentary lines gets its own
        // draw of 2 or 3.
        Random.seed = raceWeekendSeed + 33 + lapTimesPosted;
        lapTimesToIgnore = Random.Range(2, 4);
    }
    
    private string RandomDriverEventLine(string prefix, DriverState driver)
    {
        // Picks a random key with the prefix and fills the leader, previous leader, driver and
        // placing tokens.
        return StringDB.Get( StringDB.Instance.RandomStringWithPrefix(prefix) )
                .Replace("%LEADER%", LeadingDriver.DisplayName)
                .Replace("%PREVIOUSLEADER%", previousLeader.DisplayName)
                .Replace("[Driver01]", driver.DisplayName)
                .Replace("%PLACING%", PositionFormatter.FormattedPlacing(driver.racePosition) );
    }
    
    private void PostTookPoleEvent(DriverState driver)
    {
        Random.seed = raceWeekendSeed + 35;
        textEvents.Add( RandomDriverEventLine("QUALIFYING_TOOK_POLE", driver) );
    }
    
    private void PostTextEventForDriver( DriverState driver )
    {
        Random.seed = raceWeekendSeed + 36;
        // Positive form picks a good day line; zero or negative form picks a bad day line.
        if(driver.m_raceDayForm > 0)
        {
            textEvents.Add( RandomDriverEventLine("QUALIFYING_GOOD_DAY", driver) );
        }
        else
        {
            textEvents.Add( RandomDriverEventLine("QUALIFYING_BAD_DAY", driver) );
        }
    }
    
    private void PostStartDescription()
    {
        Random.seed = raceWeekendSeed + 34;
        string key = StringDB.Instance.RandomStringWithPrefix("QUALIFYING_INTRO");
        textEvents.Add( StringDB.Get(key)
            .Replace("%RACENAME%", raceDetails.raceName)
            .Replace("%TRACKNAME%", raceDetails.trackDetails.displayName) );
    }
    
    private void PostCompletionDescription()
    {
        Random.seed = raceWeekendSeed + 32;
        textEvents.Add( RandomDriverEventLine("QUALIFYINGSUMMARY_FIELD", playerDriver) );
    }
    
    private bool TickInProgress( float playTime )
    {
        // Lap one's state is read before time is added, so its transition is caught on exactly one
        // tick.
        bool startedLap1 = LapOneComplete;

        totalSessionTime += playTime;
        currentDriverTime += playTime;
        // If one large tick passes both laps, this branch wins and the lap one mark is skipped.
        if(LapTwoComplete)
        {
            PostLapTime();
            currentDriver.MarkAsQualified();
            ResortDrivers();
            // When no driver is left this calls OnFinish, which moves on to the closing pause.
            ProgressToNextDriver();
            return true;
        }
        else if(!startedLap1 && LapOneComplete)
        {
            currentDriver.MarkQualifyingLap1Complete();
            ResortDrivers();
            return true;
        }
        return false;
    }
    
    private void ProgressToNextDriver()
    {
        DriverState driver = NextDriverToStartQualifying;
        if(driver != null)
        {
            StartDriverQualifying( driver );
        }
        else
        {
            OnFinish();
        }
    }
    
    private void OnFinish()
    {
        phase = Phase.WaitingAfter;
        pauseTimeRemaining = kTimeAfterComplete;
        PostCompletionDescription();
    }
    
    public bool LapOneComplete
    {
        get
        {
            if(currentDriver != null)
            {
                // The comparison is strict, so a time exactly equal to the lap does not yet count.
                return currentDriverTime > currentDriver.qualifyingLap1;
            }
            return false;
        }
    }
    
    public bool LapTwoComplete
    {
        get
        {
            if(currentDriver != null)
            {
                return currentDriverTime > currentDriver.qualifyingLap1 + currentDriver.qualifyingLap2;
            }
            return false;
        }
    }
    
    public void SkipToComplete()
    {
        // Clearing the current driver makes both lap properties report false.
        currentDriver = null;
        
        foreach(DriverState driver in driverManager.m_racingDrivers)
        {
            if(!driver.HasQualified)
            {
                totalSessionTime += driver.qualifyingLap1 + driver.qualifyingLap2;
                driver.MarkAsQualified();
            }
        }
        
        ResortDrivers();
        
        // The phase jumps straight to Complete, so the closing pause and the completion summary
        // line are skipped.
        phase = Phase.Complete;
    }
        
}
