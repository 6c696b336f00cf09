/*
 * Sets up a stand-alone race for testing without going through the front end. Start only checks
 * that every scene reference is assigned and throws if one is missing. The first Update then calls
 * Reset. Reset builds a default career with faked tuning, loads drivers from the "testSimState"
 * prefs entry, dresses driver 0 as the player, and walks simulationState and raceSimulator through
 * race setup. OnGUI always offers a Skip Sequence button, and once raceOver is set it also offers
 * a Restart button that reruns Reset with a new seed.
 */
using UnityEngine;
using System.Collections;

public class MockRaceSequencer : MonoBehaviour 
{
    public GameData                 gameData = null;
    public DriverManager            driverManager = null;
    public RaceDetails              raceDetails = null;
    public TrackSetup               trackSetup = null;
    public SimulationState          simulationState = null;
    public RaceSimulator            raceSimulator = null;
    public CareerState              careerState = null;
    public int                      fakeEngineLevel = 0;
    public int                      fakeTransmissionLevel = 0;
    public int                      fakeChassisLevel = 0;
    public int                      fakePitCrewLevel = 0;
    public int                      fakeSpotterLevel = 0;
    public int                      fakeMechanicLevel = 0;
    public Car.Manufacturer         fakeCarManufacturer = Car.Manufacturer.Chevy;

    public CarPrefabManager         carPrefabManager = null;

    bool                            raceOver = false;
    bool							initialised = false;

    // Use this for initialization
    void Start()
    {
        initialised = false;
        if (gameData == null)
        {
            throw new MissingReferenceException("Can't operate without gameData");
        }

        if (driverManager == null)
        {
            throw new MissingReferenceException("Can't operate without driverManager");
        }

        if (trackSetup == null)
        {
            throw new MissingReferenceException("Can't operate without trackSetup");
        }

        if (raceDetails == null)
        {
            throw new MissingReferenceException("Can't operate without raceDetails");
        }

        if (raceSimulator == null)
        {
            throw new System.Exception("Can't operate without raceSimulator");
        }

        if (careerState == null)
        {
            throw new System.Exception("Can't operate without careerState");
        }

        if (simulationState == null)
        {
            throw new System.Exception("Can't operate without simulationState");
        }
    }

    private int FakeRandomSeed
    {
        // Milliseconds of game time; for example, Time.time 2.5 gives 2500. Time.time does not
        // change within a frame, so every read during one Reset returns the same seed.
        get { return Mathf.FloorToInt(Time.time * 1000); }
    }

    void Reset(int weekendSeed)
    {
        // Set up the driver for this 'career'
        careerState.InitialiseFromDefaults();
        careerState.StartNewRaceWeekend(FakeRandomSeed, 200);
        // Starts tuning with 3 stages, fills in the stage results directly below, and then sets
        // the stage counter to 3.
        careerState.StartTuningInProgress(3);

        // Fake the tuning
        careerState.TuningStageResults[0] = 1;
        careerState.TuningStageResults[1] = 3;
        careerState.TuningStageResults[2] = 2;

        careerState.CurrentTuningStage = 3;

        driverManager.LoadFromPrefs(Game.DefaultKeyStore, "testSimState", 0);
        // The selector copies the full driver list, so every loaded driver is entered in the race.
        driverManager.ForceRebuildOfRacingDrivers((System.Collections.Generic.IList<DriverState> allDrivers) => new System.Collections.Generic.List<DriverState>(allDrivers));

        // Driver number 0 is treated as the player for the rest of the setup.
        DriverState playerDriver = driverManager.GetDriverByNumber(0);

        playerDriver.manufacturer = fakeCarManufacturer;
        playerDriver.sponsor = careerState.defaultSponsor;
        // Runs after the manufacturer and sponsor are assigned, so the cache is built from those
        // values.
        playerDriver.CachePrefabAndSponsor( carPrefabManager );

        // Init scene
        raceOver = false;

        if (raceSimulator != null && raceDetails != null)
        {
            // simulationState is set up and its race started before raceSimulator reads it.
            // Qualifying results are generated only after the track is attached, and start
            // positions are recorded from them before the race is put in progress.
            simulationState.SetupForRace(raceDetails, playerDriver, weekendSeed);
            simulationState.StartNewRace(FakeRandomSeed, false, false, false);

            raceSimulator.SetupForRace(careerState, raceDetails, playerDriver, Game.DefaultKeyStore);
            raceSimulator.SetupWithTrack(trackSetup);
            simulationState.GenerateQualifyingResults(FakeRandomSeed);
            simulationState.RecordStartPositions();
            raceSimulator.SetupRaceInProgress(false);
        }
    }

    void Update()
    {
		if ( !initialised )
		{
			// Reset waits for the first Update, after Start has checked the references, and the
			// flag limits this path to a single call. Later resets come only from the Restart
			// button.
			initialised = true;
			Reset(FakeRandomSeed);
		}
    }

    void OnRaceComplete()
    {
        raceOver = true;
    }
    
    void OnGUI()
    {
		// This area is offset 40 pixels from the top of the screen, and the Restart button is
		// centred in the space that remains.
		GUILayout.BeginArea(new Rect(0, 40, Screen.width, Screen.height));
		
		GUILayout.BeginVertical();
		
		GUILayout.FlexibleSpace();

        if (raceOver)
        {
            GUILayout.BeginHorizontal();
			
            GUILayout.FlexibleSpace();

            if (GUILayout.Button("Restart?", GUILayout.Height(DebugUIHelper.ScaledValue(30)), GUILayout.Width(DebugUIHelper.ScaledValue(90))))
            {
                Reset(FakeRandomSeed);
            }

			GUILayout.FlexibleSpace();
			
			GUILayout.EndHorizontal();
        }
		
		GUILayout.FlexibleSpace();
		
		GUILayout.EndVertical();
		
		GUILayout.EndArea();

		// A second, separate area in the top-left corner, with a scaled width and half the
		// screen's height. Its Skip Sequence button is drawn on every GUI pass, whatever the value
		// of raceOver.
		GUILayout.BeginArea( new Rect(0, 0, DebugUIHelper.ScaledValue(240), Screen.height/2f) );
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		
		if ( GUILayout.Button("Skip Sequence", GUILayout.Width(DebugUIHelper.ScaledValue(240)), GUILayout.Height(DebugUIHelper.ScaledValue(60))))
		{
			raceSimulator.SkipSequence();
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
    }

	void OnSkipButton()
	{
		raceSimulator.SkipSequence();
	}
}
