/*
 * Runs the race simulation without a player at high speed to count race events. Start loads a
 * saved simulation state from "testSimState" and enters every driver. It then sets up the first
 * race in data.races with driver 0 and a fixed seed, generates qualifying, and initialises the
 * RaceSimulation on the track. Each Update advances the simulation in fixed steps and totals
 * events and time only while in the race phase. The totals are logged once, when the race is over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MockRaceSimulationDriver : MonoBehaviour 
{
    /// <summary>
    /// The same seed is passed to every setup call and every tick.
    /// </summary>
    const int           kFakeRandomSeed = 5;

    public GameData     data = null;
    public CareerState  careerState = null;
    public SimulationState simulationState = null;
    public TrackSetup   trackSetup = null;
    public RaceSimulation raceSimulation = null;

    float               m_totalRaceTime = 0;
    int                 m_totalRaceEvents = 0;
    bool                m_reported = false;

    // Use this for initialization
    void Start()
    {
        simulationState.LoadFromPrefs(Game.DefaultKeyStore, "testSimState");

        simulationState.driverManager.ResetState(0);
        simulationState.driverManager.ForceRebuildOfRacingDrivers((IList<DriverState> allDrivers) => new System.Collections.Generic.List<DriverState>(allDrivers));

        simulationState.SetupForRace(data.races[0], simulationState.driverManager.drivers[0], kFakeRandomSeed);
        simulationState.StartNewRace(kFakeRandomSeed, false, false, false);
        simulationState.GenerateQualifyingResults(kFakeRandomSeed);

        raceSimulation.raceSequences.SetupOnTrack(kFakeRandomSeed, trackSetup, data.races[0]);

        raceSimulation.Initialise(data.races[0], trackSetup, careerState, simulationState, kFakeRandomSeed);
    }

    // Update is called once per frame
    void Update()
    {
        // Frame time is scaled by 10000 and cut into steps of 10. For example, deltaTime 0.016
        // gives 160: the first branch runs fifteen 10-unit ticks, and the second branch runs a
        // final tick for the last 10, because 10 - 10 is not greater than 0. A zero deltaTime runs
        // no tick at all.
        float totalDt = Time.deltaTime*10000;

        float remainingDt = totalDt;
        float stepDt = 10;
        while (remainingDt > 0)
        {
            List<RaceEvent>        eventsThisTick;
            if ((remainingDt - stepDt) > 0)
            {
                eventsThisTick = raceSimulation.TickSimulation(stepDt, kFakeRandomSeed);
                remainingDt -= stepDt;

                // Events and time are counted after each tick and only in RP_InRace, so ticks
                // before and after the race are left out of the totals.
                if (raceSimulation.RacePhase == SimulationState.RacePhase.RP_InRace)
                {
                    m_totalRaceEvents += eventsThisTick.Count;
                    m_totalRaceTime += stepDt;
                }
            }
            else
            {
                eventsThisTick = raceSimulation.TickSimulation(remainingDt, kFakeRandomSeed);
                
                if (raceSimulation.RacePhase == SimulationState.RacePhase.RP_InRace)
                {
                    m_totalRaceEvents += eventsThisTick.Count;
                    m_totalRaceTime += remainingDt;
                }
                remainingDt = 0;
            }
        }

        // Headless: nobody plays the first sequence, so the race is forced on as RaceSimulator does for an unfinished one
        raceSimulation.ForceIntoRacePhase();

        if (raceSimulation.RacePhase == SimulationState.RacePhase.RP_RaceOver && !m_reported)
        {
            // The flag is set before logging so the report is written just once, even though
            // RP_RaceOver lasts over later frames.
            m_reported = true;
            DebugOut.Log(string.Format("MockRaceSimulationDriver: {0} race events in {1} s of race time", m_totalRaceEvents, m_totalRaceTime));
        }
    }
}
