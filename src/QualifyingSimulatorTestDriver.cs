/*
 * Lets the qualifying screen run in a test scene without the normal game flow. In Awake, it
 * rebuilds the driver manager's racing list to contain every driver. It then prepares each driver
 * for the first race in the game data with a fixed seed, generating base lap and qualifying times.
 * Finally, it points the screen's override fields at that race, driver, manager and seed, so the
 * screen does not read them from GameState.
 */
using UnityEngine;
using System.Collections;

// Component to test the qualifying screen without worrying about setup/flow
// You can use this to start a qualifying session in a random track

public class QualifyingSimulatorTestDriver : MonoBehaviour
{
    public QualifyingScreen qualifyingScreen;
    public GameState gameState;
    public DriverManager driverManager;
    public DriverState currentDriver;

    private RaceDetails TestRace
    {
        get { return gameState.Data.races[0]; }
    }
    
    /// <summary>
    /// A fixed nonzero seed; QualifyingScreen treats 0 as unset and would fall back to GameState.
    /// </summary>
    private int FakeWeekendSeed
    {
        get { return 1; }
    }
    
    private void Awake()
    {

        if(driverManager != null)
        {
            // The selector returns a copy of the full driver list, so every driver takes part.
            driverManager.ForceRebuildOfRacingDrivers( delegate(System.Collections.Generic.IList<DriverState> allDrivers)
            {
                return new System.Collections.Generic.List<DriverState>(allDrivers);
            });
            
            foreach(DriverState driver in driverManager.m_racingDrivers)
            {
                // Drivers are set up for the race and given a base lap time before their
                // qualifying time is generated from the same seed.
                driver.SetupForRace( TestRace, FakeWeekendSeed );
                driver.GenerateBaseLapTime();
                driver.GenerateQualifyingTime( FakeWeekendSeed );
            }
        }

        if(qualifyingScreen != null)
        {
            qualifyingScreen.raceDetails = TestRace;
            qualifyingScreen.currentDriver = currentDriver;
            qualifyingScreen.driverManager = driverManager;
            qualifyingScreen.raceWeekendSeed = FakeWeekendSeed;
        }
    }
}
