/*
 * Debug harness that loads a track scene and plays every action sequence of its TrackSetup in
 * order through a race simulator. Each sequence's completion forces a transition. When the wipe-in
 * finishes, the next index starts, and the chain stops after the last one. Simulator results mark
 * the running sequence successful, or the "Always succeed" toggle forces success. OnGUI buttons
 * jump between sequences.
 */
using UnityEngine;

public class SequenceActionTester : MonoBehaviour
{
    public BackgroundLevelManager levelManager;
    public RaceActionSimulator raceActionSimulator;
    public DriverState playerDriver;
    public SequenceTransitionHelper transitionHelperUI;
    public TrackDetails track;
    public float sensitivity = 0.5f;

    private bool forceSuccess = false;

    private TrackSetup trackSetup;
    private string sequenceName = string.Empty;
    private int currentlyTesting = -1;

    private static bool activelyTesting = false;

    void Awake()
    {
        // Keeps this tester alive when LoadLevel brings in the track scene.
        DontDestroyOnLoad(gameObject);

        levelManager.LoadLevel(track.sceneName);

        transitionHelperUI.OnWipeInComplete += OnTransitionWipeInCompleted;
        // Plain assignment replaces any earlier result handler on the simulator instead of adding
        // to it.
        raceActionSimulator.OnResultDetermined = OnRaceResultDetermined;

        activelyTesting = true;
    }

    void OnRaceResultDetermined(bool success, int result)
    {
        // The toggle overrides failure: success false with the toggle on still marks the sequence
        // successful.
        bool overriden = success || forceSuccess;

        CameraSwitcher currentSequence = trackSetup.sequences[currentlyTesting];

        if (currentSequence != null)
        {
            currentSequence.MarkAsSuccessful(overriden);
        }
    }

	public static bool ActivelyTesting
	{
		get
		{
			return activelyTesting;
		}
	}

    void Update()
    {
        // TrackSetup is looked up every frame until the track scene provides one. After that this
        // branch no longer runs, so testing starts only once.
        if (trackSetup == null)
        {
            trackSetup = FindObjectOfType(typeof(TrackSetup)) as TrackSetup;

            if (trackSetup != null)
            {
                transitionHelperUI.ForceToOverview();
                transitionHelperUI.ForceToAction();

                StartTestingSequence(0);
            }
        }
    }

    /// <summary>
    /// Intro, victory, pitting and engine-start sequences count as non-interactive, so the
    /// simulator UI is hidden for them.
    /// </summary>
    private bool IsInteractive(CameraSwitcher currentSequence)
    {
        if (currentSequence == trackSetup.introSequence)
        {
            return false;
        }

        if (currentSequence == trackSetup.victorySequence)
        {
            return false;
        }

        if (currentSequence == trackSetup.pittingSequence)
        {
            return false;
        }

        if (currentSequence == trackSetup.engineStartSequence)
        {
            return false;
        }

        return true;
    }

    private void StartTestingSequence(int sequenceIndex)
    {
        // An index at or past the end logs an error and leaves the running sequence unchanged.
        if (sequenceIndex < trackSetup.sequences.Length)
        {
            currentlyTesting = sequenceIndex;
            CameraSwitcher currentSequence = trackSetup.sequences[currentlyTesting];

            sequenceName = currentSequence.name;

            // Each sequence starts from a freshly reset simulator with the configured sensitivity.
            raceActionSimulator.Reset(0, sensitivity, playerDriver);
            raceActionSimulator.ShowUI(IsInteractive(currentSequence));
            raceActionSimulator.engineResponse.gearRatio = trackSetup.gearRatio;

            currentSequence.SetSimulator(raceActionSimulator);
            // Completion leads to OnSequenceComplete, whose transition later ends in
            // OnTransitionWipeInCompleted.
            currentSequence.OnCompletion = OnSequenceComplete;

            trackSetup.ChangeActionSequence(currentSequence, null);
        }
        else
        {
            DebugOut.LogError("Invalid sequence index");
        }
    }

    void OnSequenceComplete()
    {
        transitionHelperUI.ForceTransitionToAction();
    }

    void OnTransitionWipeInCompleted()
    {
        // After the last sequence nothing starts: with 5 sequences, finishing index 4 gives 5,
        // which is not below 5.
        int nextSequence = currentlyTesting + 1;
        if (nextSequence < trackSetup.sequences.Length)
        {
            StartTestingSequence(nextSequence);
        }
    }

    void ForceStartOf(int sequenceIndex)
    {
        // The transition UI is forced to the action state before jumping, so a manual jump does
        // not wait on a wipe.
        transitionHelperUI.ForceToAction();

        StartTestingSequence(sequenceIndex);
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, Screen.height * 0.1f, Screen.width * 0.25f, Screen.height * 0.3f));
        GUILayout.BeginVertical();

        GUILayout.FlexibleSpace();
        GUILayout.Label(sequenceName);

        if (GUILayout.Button("Previous", GUILayout.Height(DebugUIHelper.ScaledValue(20.0f))))
        {
            // Both ends clamp. Previous at index 0 restarts sequence 0, and Next at the last index
            // restarts that same sequence.
            if (currentlyTesting == 0)
            {
                ForceStartOf(0);
            }
            else
            {
                ForceStartOf(currentlyTesting - 1);
            }
        }
        if (GUILayout.Button("Next", GUILayout.Height(DebugUIHelper.ScaledValue(20.0f))))
        {
            if (currentlyTesting + 1 < trackSetup.sequences.Length)
            {
                ForceStartOf(currentlyTesting + 1);
            }
            else
            {
                ForceStartOf(currentlyTesting);
            }
        }
        GUILayout.FlexibleSpace();

        // OnRaceResultDetermined reads this value when the next result arrives.
        forceSuccess = GUILayout.Toggle(forceSuccess, "Always succeed", GUILayout.Height(DebugUIHelper.ScaledValue(20.0f)));

        GUILayout.FlexibleSpace();

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }
}
