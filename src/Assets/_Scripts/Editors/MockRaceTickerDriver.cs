/*
 * Prepares a race order and a career weekend for testing the race ticker on its own. Start throws
 * if raceOrder, careerState or ticker is unassigned. It then seeds the race order from randomSeed
 * with the career's excluded drivers, puts the player in position 5, turns off career saving, and
 * starts a new weekend with the same seed.
 */
using UnityEngine;

public class MockRaceTickerDriver : MonoBehaviour 
{
    public RaceOrder    raceOrder = null;
    public CareerState  careerState = null;
    public DriverState  mockDriverState = null;
    public RaceTicker   ticker = null;

    public int          randomSeed = 0;
    public int          lapCount = 0;

    // Use this for initialization
    void Start () 
    {
        if (raceOrder == null)
            throw new MissingReferenceException("Missing raceOrder");

        if (careerState == null)
            throw new MissingReferenceException("Missing careerState");

        if (ticker == null)
            throw new MissingReferenceException("Missing ticker");

        // Init the race order
        raceOrder.InitialiseForRace(randomSeed, mockDriverState, careerState.DriversToExclude);
        raceOrder.ForcePlayerPosition(5);

        careerState.allowSaving = false;

        careerState.StartNewRaceWeekend(randomSeed, 200);
    }
	
}
