/*
 * Runs a timed pedal minigame in which the player brings the car's speed into a series of target
 * bands with the accelerator and brake, holding each one briefly before the next appears. Reset
 * loads tutorial progress and difficulty from the user profile, SetSequence derives the speed
 * scale from the engine and builds the targets, ScreenTransitionFullyOff either shows a tutorial
 * or starts the get-ready timer, and StartActionWindowSlomo and OpenActionWindow begin the slowed,
 * timed window. Update counts the window down in real time, tracks the hold on each target, and
 * drives the meter, hints, dials and time-scale blend. It calls FinishInteractiveSequence when
 * every target is hit or time runs out. That method turns hits and leftover time into a 0 to 5
 * score, reports it through OnResultDetermined and analytics, and moves the profile's difficulty
 * index within a static table that ParseRaceData can replace.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class RaceActionSimulator : MonoBehaviour
{
    /// <summary>
    /// Index into m_difficultySettings; Reset loads it from the profile and clamps it, and
    /// GetTargetLevels clamps it again in case the table was replaced with a shorter one.
    /// </summary>
    private int m_currentDifficulty = 0;
    
    public Camera uiCamera;

    public UISprite acceleratorPedalHighlight;
    public UISprite brakePedalHighlight;
	
    public ActionMeter combinedActionMeter;
	public Transform combinedCountdownPlacer;

    public RaceActionTimer timer;

    public DialResponse revDialResponse;
    public DialResponse speedoDialResponse;

    public EngineResponse engineResponse;
    public FeedbackLabel feedbackLabel;
    public UILabel reasonLabel;
    public UILabel currentSpeedLabel;

    public BrakeIndicator brakesHintLabel;
    public GasIndicator gasHintLabel;

    /// <summary>
    /// Speed scale of the meter in mph; SetSequence overwrites these defaults with the engine's
    /// speeds at 5000 and 9400 RPM, and every normalised meter position divides by their
    /// difference.
    /// </summary>
    private float maxSpeed = 200.0f;
    private float minSpeed = 80.0f;
    /// <summary>
    /// Speed of the target currently being chased; it indexes speedTargets through currentTarget.
    /// </summary>
    private float targetSpeed;
    /// <summary>
    /// Width of one meter bar in mph, set in SetSequence; target band sizes and hint ratios are
    /// expressed through it.
    /// </summary>
    private float mphPerBar;

    /// <summary>
    /// Parallel arrays with one entry per target, filled by GetTargetLevels; descriptions are
    /// passed through StringDB.Get, and %SPEED% is replaced with the target speed.
    /// </summary>
    float[] speedTargets;
    string[] speedDescriptions;

    private int currentTarget;
    
    public delegate void ActionResultDelegate(bool success, int result);
    /// <summary>
    /// Invoked once per sequence by FinishInteractiveSequence with (ResultSuccess(score), score),
    /// or with (true, 5) for a pitting sequence.
    /// </summary>
    public ActionResultDelegate OnResultDetermined;
    
    /// <summary>
    /// Both are -1 while idle, which makes WindowOpen and WindowClosed false; OpenActionWindow sets
    /// them, and Update counts the second down in real seconds.
    /// </summary>
    private float windowDuration = -1.0f;
    private float timeUntilWindowCloses = -1.0f;

    /// <summary>
    /// A countdown that is inactive while negative; Update forces ShowActionResult when it drops
    /// below zero.
    /// </summary>
    private float timeTillForceResultShow = -1.0f;
    /// <summary>
    /// Counts down the 3-second feedback display in scaled time; finalScore stays -1 until a
    /// sequence is scored, and ShowActionResult ignores it while it is negative.
    /// </summary>
    private float timeToShowFeedbackLabel = -1.0f;
    private int finalScore = -1;

    /// <summary>
    /// Real seconds the speed must stay in a band for it to count as a hit; m_timeInTargetRevRange
    /// resets whenever the speed leaves the band.
    /// </summary>
    private readonly float m_holdInTargetRevTime = 0.2f;
	private float m_timeInTargetRevRange = 0;

    private int m_numTargetsHit = 0;
    private int m_numTargetsToHit = 3;

    /// <summary>
    /// Real seconds left on the window at the moment the last target was hit; it stays -1
    /// otherwise, which denies the time bonus in WorkOutFinalScore.
    /// </summary>
    private float m_timeRemainingAfterAllTargetsHit = -1;

    private readonly float kFeedbackLabelDuration = 3.0f;

    /// <summary>
    /// Set when ScreenTransitionFullyOff showed a popup; Update then starts the get-ready timer
    /// once the popup stops pausing the game.
    /// </summary>
    private bool m_useDelayedGetReady = false;

    public static readonly float ActionWindowLength = 4.0f;	// seconds
    public static bool USE_GAMEPLAY_SLOMO = true;
    /// <summary>
    /// Only checked for being non-negative in Update, where it marks a time-scale blend in
    /// progress; it is reset to -1 when the blend completes.
    /// </summary>
    private float m_startSlomoBlendTime = -1;
    public static readonly float m_slomoSpeed = 0.1f;
    public static readonly float m_tutorialSlomoSpeed = 0.01f;
    private bool m_slomoBlendingIn = true; 
    public static readonly float m_slomoBlendRealTimeDuration = 0.7f;

    private bool m_sequenceSuccess = false;
    private bool acceleratorPressed = false;

    // It's possible to need 2 timescales at once, to avoid freezing the slomo music
    public bool m_doingManualSlomo = false;
    /// <summary>
    /// Unscaled seconds since the current blend began, accumulated as deltaTime divided by
    /// timeScale.
    /// </summary>
    private float m_realTimeSinceStartBlend = 0;

    //-------------tutorial fields-------------------//
    private const OwnerCrewChiefPopup.TriggerOptions kTutorialPopupOptions = OwnerCrewChiefPopup.TriggerOptions.PauseWhileActive | OwnerCrewChiefPopup.TriggerOptions.UseTapToContinue;

    /// <summary>
    /// Despite the defaults, these hold the mph bounds of the current target band once
    /// SetUpInitalTarget or ReconfigureActionMeters runs.
    /// </summary>
    public float minimumRange = 0.2f;
    public float maximumRange = 0.3f;

    public AnimatableObject m_currentSequenceObject = null;

    /// <summary>
    /// A pitting sequence skips the timed window and always reports success with score 5.
    /// </summary>
    private bool m_currentSequenceIsPitting = false;

    // TUTORIAL SETTINGS
    // 1st - 3, super slomo only, tutorial texts
    // 2nd - 1, get reved up, push accelerator
    // 3rd - 1, reved up push accelerators
    // ? - 1, wrong revs warning
    // if more than 3 displayed
    private enum TutorialType_e
    {
        /// <summary>
        /// The numeric values are saved in the profile's tutorialIDForInteractiveSequences;
        /// FIRST_TIME, SECOND_TIME and REMINDER are 1 to 3 and index m_tutorialData as value minus
        /// one.
        /// </summary>
        TT_MIN,
        TT_FIRST_TIME,
        TT_SECOND_TIME,
        TT_REMINDER,
        TT_NO_TUTORIAL,
        TT_MAX
    };
    /// <summary>
    /// Per-tutorial progress: the count of popups in the set, how many have fired, and the string
    /// prefix to which the 1-based popup number is appended.
    /// </summary>
    private class TutorialData_c
    {
        public int m_numTutorials;
        public int m_numTutorialsShown;
        public string m_tutorialTextPrefix;

        public TutorialData_c(int numTutorials, string prfix)
        {
            m_numTutorialsShown = 0;
            m_numTutorials = numTutorials;
            m_tutorialTextPrefix = prfix;
        }
    };
    /// <summary>
    /// Rebuilt by each Reset with 3, 1 and 1 popups, so shown counts restart for every sequence;
    /// NO_TUTORIAL has no entry and is never looked up.
    /// </summary>
    private TutorialData_c[] m_tutorialData = new TutorialData_c[3];

    public FullscreenEffectUI m_fullscreeneffect = null;
    public OwnerCrewChiefPopup tutorialPopup = null;
    public UserProfile userProfile = null;

    private TutorialType_e m_currentTutorialType;

    /// <summary>
    /// Guards the one-off three-target popup in ScreenTransitionFullyOff; it is loaded from and
    /// written back to the profile.
    /// </summary>
    private bool alreadySeenThreeTargetTutorial = false;

    /// <summary>
    /// Race-weekend seed; ChooseRandomTargetLevel adds 4 to it before seeding Random.
    /// </summary>
    private int randomSeed;

    public static int kResultFailure = 0;

    /// <summary>
    /// Each entry is (numTargetAreas, targetAreaBars, time), ordered from easiest at index 0 to
    /// hardest at the end; fewer bars make a narrower band, and time is the window length in real
    /// seconds.
    /// </summary>
    static RaceDifficultySetting[] m_difficultySettings =
    {
        // target areas, bars, time
        // easiest
        new RaceDifficultySetting(2, 10, 6.0f),
        new RaceDifficultySetting(2, 10, 5.9f),
        new RaceDifficultySetting(2, 10, 5.8f),
        new RaceDifficultySetting(2, 10, 5.7f),
        new RaceDifficultySetting(2, 10, 5.6f),
        new RaceDifficultySetting(2, 10, 5.5f),
        
        new RaceDifficultySetting(2, 9, 6.0f),		
        new RaceDifficultySetting(2, 9, 5.9f),
        new RaceDifficultySetting(2, 9, 5.8f),
        new RaceDifficultySetting(2, 9, 5.7f),
        new RaceDifficultySetting(2, 9, 5.6f),
        new RaceDifficultySetting(2, 9, 5.5f),		
        new RaceDifficultySetting(2, 9, 5.5f),
        new RaceDifficultySetting(2, 9, 5.5f),

        new RaceDifficultySetting(2, 8, 5.8f),
        new RaceDifficultySetting(2, 8, 5.7f),
        new RaceDifficultySetting(2, 8, 5.6f),		
        new RaceDifficultySetting(2, 8, 5.5f),		
        new RaceDifficultySetting(2, 8, 5.4f),
        new RaceDifficultySetting(2, 8, 5.3f),
        new RaceDifficultySetting(2, 8, 5.2f),		
        new RaceDifficultySetting(2, 8, 5.1f),		
        new RaceDifficultySetting(2, 8, 5.0f),

        new RaceDifficultySetting(2, 7, 5.2f),
        new RaceDifficultySetting(2, 7, 5.1f),
        new RaceDifficultySetting(2, 7, 5.0f),
        new RaceDifficultySetting(2, 7, 4.9f),
        new RaceDifficultySetting(2, 7, 4.8f),
        new RaceDifficultySetting(2, 7, 4.7f),
        new RaceDifficultySetting(2, 7, 4.6f),
        
        new RaceDifficultySetting(3, 7, 5.8f),
        new RaceDifficultySetting(3, 7, 5.7f),
        new RaceDifficultySetting(3, 7, 5.6f),
        new RaceDifficultySetting(3, 7, 5.5f),
        new RaceDifficultySetting(3, 7, 5.4f),
        new RaceDifficultySetting(3, 7, 5.3f),
        new RaceDifficultySetting(3, 7, 5.2f),
        new RaceDifficultySetting(3, 7, 5.1f),		
        new RaceDifficultySetting(3, 7, 5.0f),
        new RaceDifficultySetting(3, 7, 4.9f),		
        new RaceDifficultySetting(3, 7, 4.8f),
        
        new RaceDifficultySetting(3, 6, 5.5f),
        new RaceDifficultySetting(3, 6, 5.4f),
        new RaceDifficultySetting(3, 6, 5.3f),
        new RaceDifficultySetting(3, 6, 5.2f),
        new RaceDifficultySetting(3, 6, 5.1f),		
        new RaceDifficultySetting(3, 6, 5.0f),
        new RaceDifficultySetting(3, 6, 4.9f),
        new RaceDifficultySetting(3, 6, 4.8f),
        new RaceDifficultySetting(3, 6, 4.7f),
        new RaceDifficultySetting(3, 6, 4.6f),
        new RaceDifficultySetting(3, 6, 4.5f),

        new RaceDifficultySetting(3, 5, 4.8f),
        new RaceDifficultySetting(3, 5, 4.7f),
        new RaceDifficultySetting(3, 5, 4.6f),
        new RaceDifficultySetting(3, 5, 4.5f),
        new RaceDifficultySetting(3, 5, 4.4f),		
        new RaceDifficultySetting(3, 5, 4.3f),
        new RaceDifficultySetting(3, 5, 4.2f),		
        new RaceDifficultySetting(3, 5, 4.1f),
        new RaceDifficultySetting(3, 5, 4.0f),
        
        new RaceDifficultySetting(3, 4, 4.5f),
        new RaceDifficultySetting(3, 4, 4.4f),
        new RaceDifficultySetting(3, 4, 4.3f),
        new RaceDifficultySetting(3, 4, 4.2f),
        new RaceDifficultySetting(3, 4, 4.1f),
        new RaceDifficultySetting(3, 4, 4.0f),
        new RaceDifficultySetting(3, 4, 3.9f),
        new RaceDifficultySetting(3, 4, 3.8f),
        new RaceDifficultySetting(3, 4, 3.7f),		
        new RaceDifficultySetting(3, 4, 3.6f),		
        
        new RaceDifficultySetting(3, 3, 4.6f),
        new RaceDifficultySetting(3, 3, 4.5f),
        new RaceDifficultySetting(3, 3, 4.4f),
        new RaceDifficultySetting(3, 3, 4.3f),
        new RaceDifficultySetting(3, 3, 4.2f),
        new RaceDifficultySetting(3, 3, 4.1f),
        new RaceDifficultySetting(3, 3, 4.0f),
        new RaceDifficultySetting(3, 3, 3.9f),
        new RaceDifficultySetting(3, 3, 3.8f),
        new RaceDifficultySetting(3, 3, 3.7f),
        new RaceDifficultySetting(3, 3, 3.6f),
        new RaceDifficultySetting(3, 3, 3.5f),
        
        // hardest
    };

    /// <summary>
    /// Only logs when engineResponse is unset; execution continues, and many later methods use it
    /// without checking.
    /// </summary>
    void Awake()
    {
        if (engineResponse == null)
        {
            DebugOut.LogError("Can't operate without an engineReponse");
        }
    }

    /// <summary>
    /// Outside a running game, it initialises itself from the Game's play state, falling back to
    /// seed 0, sensitivity 0 and no driver when none is found. It then takes the first
    /// FullscreenEffectUI among its children, which must exist because of the [0] index, and
    /// matches its fade to the 0.7 s slomo blend.
    /// </summary>
    void Start()
    {
        if (!FrontEnd.IsRunningGame)
        {
            float playerSensitivity = 0;
            DriverState driver = null;
            Game game = Game.FindRootGameObject(this.gameObject);
            if (game != null && game.State.PlayState != null)
            {
                randomSeed = game.State.PlayState.RaceWeekendSeed;
                playerSensitivity = game.State.PlayState.EngineSensitivity;
                driver = game.State.driverManager.PlayerDriver;
            }
            Reset(randomSeed, playerSensitivity, driver);
        }

        m_fullscreeneffect = gameObject.GetComponentsInChildren<FullscreenEffectUI>()[0];
        
        m_fullscreeneffect.duration = m_slomoBlendRealTimeDuration;

        this.brakesHintLabel.enabled = false;
        this.brakesHintLabel.gameObject.SetActive(false);
        this.gasHintLabel.enabled = false;
        this.gasHintLabel.gameObject.SetActive(false);
    }

    private float ChooseRandomTargetLevel(int weekendSeed)
    {
        // set the seed for random, so the targets selected are the same for a race weekend
        UnityEngine.Random.seed = weekendSeed + 4; // just adding some bogus constant, so not identical to race wheather one - doesn't need to be, but because fields can be garbage and in case we use the same variables to choose primary target as well this could result in the same RNG equations (I think)
        // The target band stays hidden on the meter until OpenActionWindow turns it back on.
        CurrentActionMeter.m_drawTargetRange = false;
        // During the slow-motion tutorials, the first target is kept in the top fifth of the
        // range, 0.72 to 0.9.
        if (userProfile && UsingTutorialSuperSlomo)
            return UnityEngine.Random.Range(MaxTargetLevel*0.8f, MaxTargetLevel);

        return UnityEngine.Random.Range(MinTargetLevel, MaxTargetLevel);
    }

    /// <summary>
    /// Picks the next level at least 0.3 away from currentLevel, within 0.1 to 0.9. For example,
    /// 0.75 can only go down, to somewhere between 0.45 and 0.1, while 0.5 can go either way. Any
    /// input in range has at least one legal direction, because a level above 0.6 is also at least
    /// 0.4.
    /// </summary>
    private float ChooseRandomTargetLevel(float currentLevel)
    {
        float m_minRange = 0.3f;
       
        float wayUp = -1;
        if (currentLevel + m_minRange <= MaxTargetLevel)
            wayUp = UnityEngine.Random.Range(currentLevel + m_minRange, MaxTargetLevel);

        float wayDown = -1;
        if (currentLevel - m_minRange >= MinTargetLevel)
            wayDown = UnityEngine.Random.Range(currentLevel - m_minRange, MinTargetLevel);
        
        // first random number is on purpose becasue it doesnt matter based on what the range is
        if (wayUp == -1)
            return wayDown;
        if (wayDown == -1)
            return wayUp;

        // The integer overload excludes 10, so values 5 to 9 choose down and 0 to 4 choose up, an
        // even split.
        if (UnityEngine.Random.Range(0, 10) > 4)
            return wayDown;
        else
            return wayUp;
    }

    /// <summary>
    /// Restores normal time and returns the window and feedback timers to their idle -1 state;
    /// slomo blend state and target progress are left for Reset.
    /// </summary>
    public void Stop()
    {
        SetCurrentTimeScale(1.0f);
        // set up data to make a new one active
        timeUntilWindowCloses = -1;
        windowDuration = -1;
        timeToShowFeedbackLabel = -1;
        timeTillForceResultShow = -1;
    }

    void ShowAcceleratorPedalHighlight(bool show)
    {
        if (acceleratorPedalHighlight != null)
        {
            acceleratorPedalHighlight.enabled = show;
        }
    }

    void ShowBrakePedalHighlight(bool show)
    {
        if (brakePedalHighlight != null)
        {
            brakePedalHighlight.enabled = show;
        }
    }

    /// <summary>
    /// Prepares for a new sequence: it clears window, hold and hit state, reloads tutorial and
    /// difficulty from the profile, and resets the engine, dials, meter and labels. Targets are
    /// built later by SetSequence.
    /// </summary>
    public void Reset(int weekendSeed, float sensitivity, DriverState playerDriver)
    {
        acceleratorPressed = false;
        // set up data to make a new one active
        timeUntilWindowCloses = -1;
        windowDuration = -1;
        timeToShowFeedbackLabel = -1;
        m_timeRemainingAfterAllTargetsHit = -1;
        m_timeInTargetRevRange = 0f;
        m_numTargetsHit = 0;

        m_tutorialData[0] = new TutorialData_c(3, "TUTORIAL_INTERACTIVE_SEQUENCE_T1_");
        m_tutorialData[1] = new TutorialData_c(1, "TUTORIAL_INTERACTIVE_SEQUENCE_T2_");
        m_tutorialData[2] = new TutorialData_c(1, "TUTORIAL_INTERACTIVE_SEQUENCE_T3_");

        if (userProfile)
        {
            // A profile value of 0 or less means no tutorial stage has been recorded; other values
            // are cast directly, so 3 becomes TT_REMINDER and 4 becomes TT_NO_TUTORIAL.
            if (userProfile.tutorialIDForInteractiveSequences <= 0)
            {
                m_currentTutorialType = TutorialType_e.TT_FIRST_TIME;
            }
            else
            {
                m_currentTutorialType = (TutorialType_e)userProfile.tutorialIDForInteractiveSequences;
            }

            m_currentDifficulty = userProfile.interactiveDifficulty;
            m_currentDifficulty = Mathf.Clamp(m_currentDifficulty, 0, m_difficultySettings.Length - 1);

            alreadySeenThreeTargetTutorial = userProfile.TutorialAlreadySeen("CONVERSATION_THREETARGETS_INTERACTIVE");
        }

        engineResponse.sensitivity = sensitivity;
        engineResponse.Reset();
        engineResponse.m_allowBraking = true;
        
        randomSeed = weekendSeed;
        
        currentTarget = 0;

        SetupDialResponses();
        // This uses whatever targetSpeed remains from the previous sequence until SetSequence
        // builds new targets.
        ReconfigureActionMeters();
        finalScore = -1;
        // timeToShowFeedbackLabel is -1 at this point, so the label is cleared to None.
        SyncFeedbackLabel();
        reasonLabel.text = string.Empty;

        ShowUI(true);

        ShowBrakePedalHighlight(false);
        ShowAcceleratorPedalHighlight(false);

        this.brakesHintLabel.enabled = false;
        this.brakesHintLabel.gameObject.SetActive(false);
        this.gasHintLabel.enabled = false;
        this.gasHintLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Binds the animated sequence, fixes the meter's speed scale from engine RPM limits, places
    /// the engine at the sequence's starting speed and builds the targets.
    /// </summary>
    public void SetSequence(AnimatableObject sequence, bool pittingSequence)
    {
        m_currentSequenceObject = sequence;
        m_currentSequenceIsPitting = pittingSequence;
        
        maxSpeed = engineResponse.CalcSpeedMPH(9400.0f);
        minSpeed = engineResponse.CalcSpeedMPH(5000.0f);

        if (combinedActionMeter)
        {
            // If the speeds were 80 and 200 mph and the rev arc had 20 items, each bar would be 6
            // mph.
            mphPerBar = (maxSpeed - minSpeed) / combinedActionMeter.revArc.items.Length;
        }

        engineResponse.currentRPM = engineResponse.RPMFromMPH(sequence.startingSpeed);

        // Runs last because the bands it sizes use mphPerBar and the speed limits computed above.
        GetTargetLevels();
    }

    private void GetTargetLevels()
    {
        if (m_currentSequenceObject == null)
        {
            return;
        }

        if (m_currentDifficulty >= m_difficultySettings.Length)
        {
            m_currentDifficulty = m_difficultySettings.Length - 1;
        }

        // A sequence with no authored velocities gets 2 or 3 random targets from the difficulty
        // entry, each alternating up or down from the last by at least 0.3 of the level range.
        if (m_currentSequenceObject.targetVelocities.Count <= 0)
        {
            //base it on me!
            m_numTargetsToHit = m_difficultySettings[m_currentDifficulty].numTargetAreas;
            speedTargets = new float[m_numTargetsToHit];
            speedDescriptions = new string[m_numTargetsToHit];

            float randomSpeed = ChooseRandomTargetLevel(randomSeed);
            // Levels map to RPM and then to mph, so the random targets follow the engine's gearing
            // rather than a fixed mph scale.
            speedTargets[0] = engineResponse.CalcSpeedMPH(engineResponse.RPMFromLevel(randomSpeed));
            speedDescriptions[0] = "Accelerate to %SPEED%MPH";

            for (int i = 1; i < m_numTargetsToHit; i++)
            {
                // make the target either make you accel, or decel
                randomSpeed = ChooseRandomTargetLevel(randomSpeed);
                speedTargets[i] = engineResponse.CalcSpeedMPH(engineResponse.RPMFromLevel(randomSpeed));
                // The description compares each speed with the previous one, so a lower target
                // reads as "Slow to" and any other as "Accelerate to".
                if (speedTargets[i] < speedTargets[i - 1])
                {
                    speedDescriptions[i] = "Slow to %SPEED%MPH";
                }
                else
                {
                    speedDescriptions[i] = "Accelerate to %SPEED%MPH";
                }
            }

            // The early return skips the tutorial branch below, so a sequence without authored
            // velocities never gets the single first-time target.
            SetUpInitalTarget();

            return;
        }

        if (this.m_currentTutorialType == TutorialType_e.TT_FIRST_TIME)
        {
            m_numTargetsToHit = 1;
            speedTargets = new float[1];
            speedDescriptions = new string[1];

            // The first-time tutorial always uses one fixed 180 mph target with no description.
            speedTargets[0] = 180;
            speedDescriptions[0] = string.Empty;
        }
        else
        {
            m_numTargetsToHit = m_difficultySettings[m_currentDifficulty].numTargetAreas;
            // The number of targets is capped by the authored count, so 3 required areas but 2
            // authored velocities gives 2 targets.
            m_numTargetsToHit = Mathf.Clamp(m_numTargetsToHit, 0, m_currentSequenceObject.targetVelocities.Count);
            speedTargets = new float[m_numTargetsToHit];
            speedDescriptions = new string[m_numTargetsToHit];

            bool hasPrimaryTarget = false;

            for (int i = 0; i < m_numTargetsToHit; i++)
            {
                // Authored speeds outside the meter's scale are clamped onto it.
                speedTargets[i] = Mathf.Clamp(m_currentSequenceObject.targetVelocities[i], minSpeed, maxSpeed);
                speedDescriptions[i] = m_currentSequenceObject.descriptions[i];

                if (i == m_currentSequenceObject.primaryTarget)
                    hasPrimaryTarget = true;
            }

            // The primary target must appear, so if it falls beyond the copied prefix it replaces
            // the last slot; with 4 authored velocities, a primaryTarget of 3 and 2 targets, the
            // list becomes [v0, v3].
            if (!hasPrimaryTarget && m_currentSequenceObject.primaryTarget != -1)
            {
                speedTargets[m_numTargetsToHit - 1] = Mathf.Clamp(m_currentSequenceObject.targetVelocities[m_currentSequenceObject.primaryTarget], minSpeed, maxSpeed);
                speedDescriptions[m_numTargetsToHit - 1] = m_currentSequenceObject.descriptions[m_currentSequenceObject.primaryTarget];
            }
        }

        SetUpInitalTarget();
    }

    /// <summary>
    /// Starts the list at target 0, writes its label, and sizes its band as targetAreaBars bars
    /// centred on the target speed.
    /// </summary>
    private void SetUpInitalTarget()
    {
        currentTarget = 0;
        targetSpeed = speedTargets[currentTarget];
        reasonLabel.text = StringDB.Get(speedDescriptions[currentTarget]).Replace("%SPEED%", targetSpeed.ToString("F0"));

        // Example: 6 mph per bar with 10 bars gives a half-width of 30 mph, so a 150 mph target
        // spans 120 to 180.
        float halfAreaLength = mphPerBar * ((float)m_difficultySettings[m_currentDifficulty].targetAreaBars * 0.5f);
        minimumRange = targetSpeed - (halfAreaLength);
        maximumRange = targetSpeed + (halfAreaLength);

        ReconfigureActionMeters();
    }

    /// <summary>
    /// Pauses the sequence's audio and shows the popup lines under the given prefix; the wrapper
    /// runs the caller's callback and then resumes audio when the player taps through.
    /// </summary>
    void TriggerTutorial(string tutorialPrefix, OwnerCrewChiefPopup.TutorialAcknowledgedDelegate onAcknowledgedDelegate)
    {
        if (m_currentSequenceObject != null)
        {
            m_currentSequenceObject.SetAudioPause(true);
        }
        else
        {
            DebugOut.LogWarning(String.Format("No sequence object on which to pause audio"));
        }

        OwnerCrewChiefPopup.TutorialAcknowledgedDelegate onAcknowledgedWithResumeDelegate = () =>
        {
            if (onAcknowledgedDelegate != null)
            {
                onAcknowledgedDelegate();
            }
            this.ResumeAudio();
        };

        if (tutorialPopup != null)
        {
            tutorialPopup.TriggerWithLines(tutorialPrefix, onAcknowledgedWithResumeDelegate, kTutorialPopupOptions);
        }
    } 

    public void ScreenTransitionFullyOff()
    {
        bool showedSomething = false;
        // The || chain stops at the first popup shown, and only the type matching
        // m_currentTutorialType can fire, and only as its first popup, so at most one appears
        // here.
        if (ShowTutorialIfAppropriate(TutorialType_e.TT_FIRST_TIME, 1, null, null) ||
            ShowTutorialIfAppropriate(TutorialType_e.TT_SECOND_TIME, 1, null, null) ||
            ShowTutorialIfAppropriate(TutorialType_e.TT_REMINDER, 1, null, null))
        {
            showedSomething = true;
        }
        else if (m_numTargetsToHit == 3 && !alreadySeenThreeTargetTutorial)
        {
            TriggerTutorial("CONVERSATION_THREETARGETS_INTERACTIVE", null);
            if (userProfile)
            {
                userProfile.MarkTutorialAsSeen("CONVERSATION_THREETARGETS_INTERACTIVE");
            }
            showedSomething = true;
            alreadySeenThreeTargetTutorial = true;
        }

        // A popup pauses the game for an unknown time, so the get-ready timer is deferred to
        // Update instead of starting now.
        if (showedSomething)
        {
            // We want to wait until the pop-up's disappeared (doesn't matter how long the player takes), plus the duration of the 
            // corresponding bark
            m_useDelayedGetReady = true;
        }
        else
        {
            // We can just go straight on and start the timer
            m_useDelayedGetReady = false;
            timer.StartGetReady();
        }

    }

    /// <summary>
    /// Pushes the current target to the meter as a 0 to 1 position plus a bar count, recomputes the
    /// mph band and resyncs; for a 140 mph target on an 80 to 200 scale, the position is 0.5.
    /// </summary>
    void ReconfigureActionMeters()
    {
        if (CurrentActionMeter != null)
        {
            CurrentActionMeter.SetTargetAreaAndSize(
                (float)(targetSpeed - minSpeed) / (float)(maxSpeed - minSpeed),
                m_difficultySettings[m_currentDifficulty].targetAreaBars);
        }

        float halfAreaLength = mphPerBar * ((float)m_difficultySettings[m_currentDifficulty].targetAreaBars * 0.5f);
        minimumRange = targetSpeed - (halfAreaLength);
        maximumRange = targetSpeed + (halfAreaLength);

        if (combinedActionMeter != null)
        {
            combinedActionMeter.gameObject.SetActive(true);
        }

        if (timer != null)
        {
            // The countdown display is moved onto the combined meter's placer each time.
            timer.MoveToPlacer(combinedCountdownPlacer);
        }

        SyncActionMeters();
    }

    /// <summary>
    /// Refreshes the meter's needle and hold progress, the speed readout and the countdown from the
    /// engine's current RPM every frame.
    /// </summary>
    void SyncActionMeters()
    {
        float currentSpeed = engineResponse.CalcSpeedMPH(engineResponse.currentRPM);

        if (CurrentActionMeter != null)
        {
            CurrentActionMeter.SetCurrentLevel((float)(currentSpeed - minSpeed) / (float)(maxSpeed - minSpeed));
            CurrentActionMeter.timeInTargetArea = m_timeInTargetRevRange;
            CurrentActionMeter.SyncChildren();
        }

        if (currentSpeedLabel != null)
        {
            currentSpeedLabel.text = currentSpeed.ToString("F0");

            // The colour test uses strict bounds, while Update counts a hit on inclusive bounds,
            // so a speed exactly on a band edge shows red yet still accumulates hold time.
            if (currentSpeed < maximumRange && currentSpeed > minimumRange)
            {
                currentSpeedLabel.color = Color.green;
            }
            else
            {
                currentSpeedLabel.color = Color.red;
            }
        }

        if (timer != null)
        {
            // While a window is counting in the super-slow tutorial, the countdown text is blanked
            // instead of showing hundreds of seconds.
            if (timeUntilWindowCloses >= 0 && this.UsingTutorialSuperSlomo)
            {
                this.timer.label.text = string.Empty; // If we're in the normal slomo window of the first-time tutorial, don't show timer
            }
            else
            {
                timer.SetTimeRemaining(timeUntilWindowCloses);
            }
        }
    }
    
    public ActionMeter CurrentActionMeter
    {
        get { return combinedActionMeter; }
    }

    /// <summary>
    /// Begins blending time toward SlomoSpeed over 0.7 real seconds, which Update carries out, and
    /// starts the GO countdown, the fullscreen fade and the slomo audio.
    /// </summary>
    public void StartActionWindowSlomo()
    {
        if (USE_GAMEPLAY_SLOMO)
        {
            m_startSlomoBlendTime = Time.time;
            m_realTimeSinceStartBlend = 0;
            m_slomoBlendingIn = true;
            m_doingManualSlomo = true;

            m_fullscreeneffect.Fade(true);
            timer.StartGo();

            AudioController.PlayEvent("SFX_SLOMO_IN");
            AudioController.PlayEvent("SFX_SLOMO_LOOP");
        }
    }

    /// <summary>
    /// Starts blending time back to 1 and fades the effect out; outside pitting it queues win or
    /// fail audio from m_sequenceSuccess, which requires a bound sequence. The pedal hint labels
    /// are hidden whether or not slomo is enabled.
    /// </summary>
    public void EndActionWindowSlomo()
    {
        if (USE_GAMEPLAY_SLOMO)
        {
            m_startSlomoBlendTime = Time.time;
            m_realTimeSinceStartBlend = 0;
            m_slomoBlendingIn = false;
            m_fullscreeneffect.Fade(false);

            if (!m_currentSequenceIsPitting)
            {
                if (m_sequenceSuccess)
                {
                    m_currentSequenceObject.QueueWinAudio();
                }
                else
                {
                    m_currentSequenceObject.QueueFailAudio();
                }
                AudioController.StopEvent("SFX_SLOMO_LOOP");
                AudioController.PlayEvent("SFX_SLOMO_OUT");
            }
        }
        this.brakesHintLabel.enabled = false;
        this.brakesHintLabel.gameObject.SetActive(false);
        this.gasHintLabel.enabled = false;
        this.gasHintLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends one RaceSequenceFinished event with race, stage and tutorial measurements plus a mode
    /// attribute; it requires the root Game, its race details and a bound sequence object.
    /// </summary>
    void TriggerAnalytics()
    {
            
		Game game = Game.FindRootGameObject(this.gameObject);
        Dictionary<string, object> collectionOfMeasurements = new Dictionary<string, object>
            {
                { "missionName", game.State.CurrentRaceDetails.raceName},
                { "missionID", game.State.CurrentRaceDetails.raceNumber.ToString() },
                {"objectiveName", (m_currentSequenceObject.name)},
                { "objectiveID", game.State.PlayState.CurrentRaceStage.ToString() },
                { "isTutorial" , (m_currentTutorialType != TutorialType_e.TT_NO_TUTORIAL)}
            };

        Dictionary<string, object> collectionOfAttributes = new Dictionary<string, object>();
        if (game.State.InCareerMode)
        {
            collectionOfAttributes.Add("raceMode", "CAREER");
        }
        else if (game.State.InSeasonMode)
        {
            collectionOfAttributes.Add("raceMode", "SEASON");
            collectionOfAttributes.Add("proDriverName", game.State.CurrentDriver.DisplayName);
        }
        else
        {
            collectionOfAttributes.Add("raceMode", "TUTORIAL");
        }
        // The outcome is reported as the feedback grade of finalScore, so it must run after
        // WorkOutFinalScore.
        collectionOfAttributes.Add("raceSequenceOutcome", FeedbackForScore(this.finalScore).ToString());

        Analytics.S_Instance().TrackEvent(
            Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE,
            "RaceSequenceFinished",
            "RaceSequence",
            finalScore,
            "missionObjective",
            collectionOfMeasurements,
            collectionOfAttributes);
    }

    /// <summary>
    /// Called by Update once the blend out completes; it clears the manual slomo flag and restores
    /// normal speed.
    /// </summary>
    private void SlomoEnded()
    {
        m_doingManualSlomo = false;
        SetCurrentTimeScale(1.0f);
    }
    
    /// <summary>
    /// Starts the timed portion: pitting sequences finish at once, and others get a real-time
    /// window from the difficulty entry or from the tutorial length.
    /// </summary>
    public void OpenActionWindow()
    {
        if (m_currentSequenceIsPitting)
        {
            // just do what we do for getting a score of five, without actually doing anything to the engine
            FinishInteractiveSequence();
        }
        else
        {
            if (UsingTutorialSuperSlomo)
            {
                // 4 / 0.01 gives a 400-second real-time window, so in slow motion the tutorial
                // covers about the same game time as a normal window.
                windowDuration = ActionWindowLength / m_tutorialSlomoSpeed;
            }
            else
            {
                windowDuration = m_difficultySettings[m_currentDifficulty].time;
            }
            timeUntilWindowCloses = windowDuration;

            // If we're in the second bit of the window where they're getting it slomoed, 
            // allow the action meter to be readable
            CurrentActionMeter.m_drawTargetRange = true;
            CurrentActionMeter.holdTimeInTargetArea = m_holdInTargetRevTime;

            // Pedal presses before the window are ignored by the engine, so an accelerator already
            // held down is applied now.
            if (acceleratorPressed)
            {
                engineResponse.SetAccelerateInputActive(true);
            }
        }
    }

    /// <summary>
    /// Does nothing until a score exists; otherwise it starts the 3-second feedback display, which
    /// Update then counts down.
    /// </summary>
    public void ShowActionResult()
    {
        if (finalScore >= 0)
        {
            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, "RaceActionSimulator", "ShowActionResult-finalScore", finalScore);
            timeToShowFeedbackLabel = this.kFeedbackLabelDuration;
            SyncFeedbackLabel();
        }
    }

    /// <summary>
    /// Both properties are false while idle (windowDuration -1); after FinishInteractiveSequence
    /// zeroes the remaining time, only WindowClosed is true.
    /// </summary>
    bool WindowOpen
    {
        get { return windowDuration > 0.0f && timeUntilWindowCloses > 0; }
    }

    bool WindowClosed
    {
        get { return windowDuration > 0.0f && timeUntilWindowCloses < Mathf.Epsilon; }
    }

    public float SlomoSpeed
    {
        get { return UsingTutorialSuperSlomo ? m_tutorialSlomoSpeed : m_slomoSpeed; }
    }

    /// <summary>
    /// Both early tutorial stages run the window at 0.01 speed; REMINDER and NO_TUTORIAL use the
    /// normal 0.1.
    /// </summary>
    bool UsingTutorialSuperSlomo
    {
        get { return m_currentTutorialType == TutorialType_e.TT_FIRST_TIME || m_currentTutorialType == TutorialType_e.TT_SECOND_TIME;  }
    }

    /// <summary>
    /// Results from the slow-motion tutorials leave the saved difficulty unchanged.
    /// </summary>
    bool AllowedToChangeDifficulty
    {
        get { return !this.UsingTutorialSuperSlomo; }
    }

    /// <summary>
    /// Closes the window and scores it, reports the result, freezes the engine and adjusts the
    /// profile's difficulty from the score.
    /// </summary>
    private void FinishInteractiveSequence()
    {
        if (!m_currentSequenceIsPitting)
        {
            EndActionWindowSlomo();
        }
        // Zero rather than a negative value makes WindowOpen false and WindowClosed true, and
        // keeps Update's expiry check from calling this a second time in the same frame.
        timeUntilWindowCloses = 0.0f;

        // if we have time left for the target, that counts as a hit
        if (m_timeInTargetRevRange > 0 && m_numTargetsHit < m_numTargetsToHit)
        {
            m_numTargetsHit++;
        }

        // Example with 2 targets: one hit plus a partial hold at expiry gives 2 hits and score 2,
        // but with no recorded leftover time there is no bonus.
        finalScore = WorkOutFinalScore();

        TriggerAnalytics();

        // Pitting always reports success with 5 and does not touch the engine or difficulty.
        if (m_currentSequenceIsPitting)
        {
            m_currentSequenceIsPitting = false;

            if (OnResultDetermined != null)
            {
                OnResultDetermined(true, 5);
            }
        }
        else
        {
            // callback to tell anyone who's interested
            if (OnResultDetermined != null)
            {
                OnResultDetermined(ResultSuccess(finalScore), finalScore);
            }

            engineResponse.Freeze();
            
            // Scores of 4 and 5 raise the difficulty index by 1 and 2, scores of 2 and 1 lower it
            // by 1 and 2, and 0 also lowers it by 2; 3 leaves it unchanged. The index is then
            // clamped and saved.
            if (AllowedToChangeDifficulty && userProfile)
            {
                if (finalScore >= 4)
                {
                    userProfile.interactiveDifficulty++;
                    if (finalScore >= 5)
                    {
                        userProfile.interactiveDifficulty++;
                    }
                }
                else if (finalScore <= 2)
                {
                    userProfile.interactiveDifficulty--;

                    if (finalScore <= 1)
                    {
                        userProfile.interactiveDifficulty--;

                        // The counter reaches the threshold of 1 on its first increment, so every
                        // score of 0 or 1 resets it and tries the reminder stage.
                        if (++userProfile.numInteractiveAwfulsInARow >= 1)
                        {
                            userProfile.numInteractiveAwfulsInARow = 0;

                            if (!userProfile.TutorialAlreadySeen(m_tutorialData[2].m_tutorialTextPrefix))
                            {
                                userProfile.MarkTutorialAsSeen(m_tutorialData[2].m_tutorialTextPrefix);
                                // A value of 3 makes the next Reset select TT_REMINDER, which
                                // happens only once per profile because the prefix is marked as
                                // seen.
                                userProfile.tutorialIDForInteractiveSequences = 3;
                            }
                        }
                    }
                }

                userProfile.interactiveDifficulty = Mathf.Clamp(userProfile.interactiveDifficulty, 0, m_difficultySettings.Length - 1);
                userProfile.Save();
            }
        }

        ShowBrakePedalHighlight(false);
        ShowAcceleratorPedalHighlight(false);
    }

    /// <summary>
    /// Sets the global Time.timeScale and matches the sequence's audio pitch to it, so at 0.1 the
    /// audio plays at a tenth of its pitch.
    /// </summary>
    public void SetCurrentTimeScale(float scale)
    {
        Time.timeScale = scale;
        if (m_currentSequenceObject != null)
        {
            m_currentSequenceObject.SetAudioPitch(Time.timeScale);
        }
    }

    void Update()
    {
        // While the game is paused at timeScale 0 nothing runs, which also prevents the divisions
        // by timeScale below.
        if (Time.timeScale != 0)
        {
            // The deferred get-ready starts once the tutorial popup no longer holds the game
            // paused.
            if (m_useDelayedGetReady && !tutorialPopup.m_shouldPauseGame)
            {
                timer.StartGetReady();
                m_useDelayedGetReady = false;
            }
            
            if (WindowOpen)
            {
                // Dividing by timeScale turns scaled frame time into real seconds, so a 6-second
                // window lasts 6 real seconds even at 0.1 speed.
                timeUntilWindowCloses -= Time.deltaTime / Time.timeScale;

                float currentSpeed = engineResponse.CalcSpeedMPH(engineResponse.currentRPM);
                // Inclusive band test; time accumulates only while the speed stays inside, and any
                // exit resets it below.
                if (currentSpeed >= minimumRange && currentSpeed <= maximumRange)
                {
                    ShowBrakePedalHighlight(false);
                    ShowAcceleratorPedalHighlight(false);

                    m_timeInTargetRevRange += Time.deltaTime / Time.timeScale;
                    // After 0.2 real seconds in the band, the target counts as hit and the list
                    // advances to the next target.
                    if (m_timeInTargetRevRange >= m_holdInTargetRevTime)
                    {
                        AudioController.PlayEvent("SFX_RACE_POSITIVECONFIRM");
                        // one is about to be hit
                        currentTarget++;
                        m_timeInTargetRevRange = 0;

                        // The sequence is complete once either the hit count or the target index
                        // reaches the target count.
                        if (++m_numTargetsHit >= m_numTargetsToHit || currentTarget >= m_numTargetsToHit)
                        {
                            this.reasonLabel.text = string.Empty;

                            // when there are no more targets to hit, lets return all the remaining time in the slomo for a fixed period
                            m_timeRemainingAfterAllTargetsHit = timeUntilWindowCloses;

                            // Try and show tutorial, but on this, pass in an undefined option for inappropriate tutorial (last param)
                            // so we'll either click into the tutorial state, or clock out of this sequence, but don't progress (this is to 
                            // get around a timing issue where we're going to call off the sequence early before the second-appropriate 
                            // tutorial has had a chance to 
                            OwnerCrewChiefPopup.TutorialAcknowledgedDelegate onAcknowledgedDelegate = () => 
                                {
                                    FinishInteractiveSequence();
                                };
                            // FIRST_TIME has only three popups, so index 5 never matches and the
                            // delegate runs immediately as the inappropriate case, finishing the
                            // sequence.
                            ShowTutorialIfAppropriate(TutorialType_e.TT_FIRST_TIME, 5, onAcknowledgedDelegate, onAcknowledgedDelegate);
                        }
                        else
                        {
                            // The next target's label, meter band and mph range are set here to
                            // match the way SetUpInitalTarget sizes them.
                            targetSpeed = speedTargets[currentTarget];
                            this.reasonLabel.text = StringDB.Get(speedDescriptions[currentTarget]).Replace("%SPEED%", targetSpeed.ToString("F0"));

                            if (CurrentActionMeter != null)
                            {
                                CurrentActionMeter.SetTargetAreaAndSize(
                                    (float)(targetSpeed - minSpeed) / (float)(maxSpeed - minSpeed),
                                    m_difficultySettings[m_currentDifficulty].targetAreaBars);
                            }

                            float halfAreaLength = mphPerBar * ((float)m_difficultySettings[m_currentDifficulty].targetAreaBars * 0.5f);
                            minimumRange = targetSpeed - (halfAreaLength);
                            maximumRange = targetSpeed + (halfAreaLength);
                        }

                        // FIRST_TIME popup 3 follows the first hit; index 4 exceeds its three
                        // popups and is never shown.
                        if (!ShowTutorialIfAppropriate(TutorialType_e.TT_FIRST_TIME, 3, null, null))
                        {
                            ShowTutorialIfAppropriate(TutorialType_e.TT_FIRST_TIME, 4, null, null);
                        }
                    }
                    else
                    {
                        // FIRST_TIME popup 2 appears while the player is inside the band but has
                        // not yet held it long enough.
                        ShowTutorialIfAppropriate(TutorialType_e.TT_FIRST_TIME, 2, null, null);
                    }
                }
                else
                {
                    // Leaving the band discards partial hold time and lights the pedal that moves
                    // the speed back toward the band.
                    m_timeInTargetRevRange = 0;

                    if (currentSpeed > maximumRange)
                    {
                        ShowBrakePedalHighlight(true);
                        ShowAcceleratorPedalHighlight(false);
                        
                    }
                    else if (currentSpeed < minimumRange)
                    {
                        ShowAcceleratorPedalHighlight(true);
                        ShowBrakePedalHighlight(false);
                       
                    }

                    SyncHintLabels(currentSpeed, maximumRange, minimumRange);
                }

                // Window expiry finishes the sequence with whatever hits were collected.
                if (timeUntilWindowCloses < 0)
                {
                    FinishInteractiveSequence();
                }
            }

            // This fallback countdown uses scaled time, unlike the window.
            if (timeTillForceResultShow >= 0.0f)
            {
                timeTillForceResultShow -= Time.deltaTime;
                if (timeTillForceResultShow < 0.0f)
                {
                    DebugOut.LogWarning("Forcing show of action result as we've not received the animation event yet");
                    ShowActionResult();
                }
            }

            // Dials stop updating once the window has closed, leaving them at their final reading.
            if (!WindowClosed)
            {
                SyncDialResponses();
            }

            SyncActionMeters();

            // Feedback countdown uses scaled time; SyncFeedbackLabel shows the grade while it is
            // positive and None afterwards.
            if (timeToShowFeedbackLabel >= 0)
            {
                timeToShowFeedbackLabel -= Time.deltaTime;
                SyncFeedbackLabel();
            }

            if (USE_GAMEPLAY_SLOMO && m_startSlomoBlendTime >= 0)
            {
                // Blend progress is measured in real time so the 0.7 s fade is not stretched by
                // the slow motion it creates.
                m_realTimeSinceStartBlend += Time.deltaTime / Time.timeScale;

                if (m_realTimeSinceStartBlend <= m_slomoBlendRealTimeDuration)
                {
                    float timeScale = 1.0f;

                    if (m_slomoBlendingIn)
                    {
                        // Halfway through a blend in at normal slomo, the scale is Lerp(1, 0.1,
                        // 0.5) = 0.55.
                        timeScale = Mathf.Lerp(1.0f, SlomoSpeed, m_realTimeSinceStartBlend / m_slomoBlendRealTimeDuration);
                    }
                    else
                    {
                        timeScale = Mathf.Lerp(SlomoSpeed, 1.0f, m_realTimeSinceStartBlend / m_slomoBlendRealTimeDuration);
                    }

                    SetCurrentTimeScale(timeScale);
                }
                else
                {
                    // When the blend completes, blending in holds the slow speed, while blending
                    // out restores normal time through SlomoEnded.
                    m_startSlomoBlendTime = -1;
                    m_realTimeSinceStartBlend = 0;
                        
                    if (m_slomoBlendingIn)
                    {
                        SetCurrentTimeScale(SlomoSpeed);
                    }
                    else
                    {
                        SlomoEnded();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the brake or gas hint for the side the speed is on and passes how far outside the band
    /// it is, as a fraction of the whole meter.
    /// </summary>
    private void SyncHintLabels(float currentSpeed, float maxRange, float minRange)
    {
        if (currentSpeed > maxRange)
        {
            float distanceFromDesired = currentSpeed - maxRange;
            float numberOfBars = distanceFromDesired / mphPerBar;
            // Example: with 6 mph bars and 20 items, a speed 12 mph above the band is 2 bars, so
            // the ratio is 0.1.
            float speedRatio = numberOfBars / combinedActionMeter.revArc.items.Length;

            this.brakesHintLabel.enabled = true;
            this.gasHintLabel.enabled = false;
            this.gasHintLabel.gameObject.SetActive(false);
            this.brakesHintLabel.gameObject.SetActive(true);

            this.brakesHintLabel.UpdateSpeed(speedRatio);
        }
        else if (currentSpeed < minRange)
        {
            float distanceFromDesired = minRange - currentSpeed;
            float numberOfBars = distanceFromDesired / mphPerBar;
            float speedRatio = numberOfBars / combinedActionMeter.revArc.items.Length;

            this.gasHintLabel.enabled = true;
            this.brakesHintLabel.enabled = false;
            this.gasHintLabel.gameObject.SetActive(true);
            this.brakesHintLabel.gameObject.SetActive(false);

            this.gasHintLabel.UpdateSpeed(speedRatio);
        }
        else
        {
            gasHintLabel.gameObject.SetActive(false);
            brakesHintLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs when a tutorial popup is acknowledged, undoing the pause set by TriggerTutorial.
    /// </summary>
    private void ResumeAudio()
    {
        if (m_currentSequenceObject != null)
        {
            m_currentSequenceObject.SetAudioPause(false);
        }
        else
        {
            DebugOut.LogWarning(String.Format("Can't resume audio, no current sequence"));
        }
    }

    // shows tutorial if we've not already seen up to the one we're pretending to show
    // e.g. rather than checking has seen tutorial 3, you call this one after the player has accelerated correctly and the window closes)
    private bool ShowTutorialIfAppropriate(TutorialType_e tutorialType, int index, OwnerCrewChiefPopup.TutorialAcknowledgedDelegate onAcknowledgedDelegate, OwnerCrewChiefPopup.TutorialAcknowledgedDelegate onInappropriateDelegate)
    {
        // A popup fires only when the type is current and index equals the next unshown 1-based
        // number within the set; otherwise onInappropriateDelegate runs and false is returned.
        if (tutorialType == m_currentTutorialType)
        {
            TutorialData_c currentTutorial = m_tutorialData[(int)m_currentTutorialType - 1];
            int index2 = (currentTutorial.m_numTutorialsShown + 1);
            if (index == index2 && index2 <= currentTutorial.m_numTutorials)
            {
                TriggerTutorial(currentTutorial.m_tutorialTextPrefix + (index2), onAcknowledgedDelegate);
                currentTutorial.m_numTutorialsShown++;

                // Finishing FIRST_TIME advances the profile to SECOND_TIME, and finishing
                // SECOND_TIME or REMINDER ends the tutorials; both changes are saved at once.
                if (currentTutorial.m_numTutorialsShown == currentTutorial.m_numTutorials)
                {
                    // this means the next time we should be driving fast, but only if this was the first time
                    if (m_currentTutorialType == TutorialType_e.TT_FIRST_TIME)
                    {
                        userProfile.tutorialIDForInteractiveSequences = (int)TutorialType_e.TT_SECOND_TIME;
                    }
                    else // otherwise we're done
                    {
                        userProfile.tutorialIDForInteractiveSequences = (int)TutorialType_e.TT_NO_TUTORIAL;
                    }

                    userProfile.Save();
                }

                return true;
            }
        }

        if (onInappropriateDelegate != null)
        {
            onInappropriateDelegate();
        }

        return false;
    }

    /// <summary>
    /// Skips all staged interactive tutorials for this profile; the caller must save the profile.
    /// </summary>
    public static void MarkTutorialsAsSeen(UserProfile userProfile)
    {
        userProfile.tutorialIDForInteractiveSequences = (int)TutorialType_e.TT_NO_TUTORIAL;
    }

    /// <summary>
    /// Maps scores 0 to 5 to grades; any other value, including the unscored -1, reads as Awful.
    /// </summary>
    public static FeedbackLabel.Feedback FeedbackForScore(int score)
    {
        switch (score)
        {
            case 0: return FeedbackLabel.Feedback.Awful;
            case 1: return FeedbackLabel.Feedback.Poor;
            case 2: return FeedbackLabel.Feedback.OK;
            case 3: return FeedbackLabel.Feedback.Good;
            case 4: return FeedbackLabel.Feedback.Great;
            case 5: return FeedbackLabel.Feedback.Awesome;
            default: return FeedbackLabel.Feedback.Awful;
        }
    }

    /// <summary>
    /// Shows the grade while the feedback countdown is positive; otherwise it clears the label.
    /// </summary>
    void SyncFeedbackLabel()
    {
        if (feedbackLabel != null)
        {
            if (timeToShowFeedbackLabel > 0f)
            {
                feedbackLabel.SetFeedback(FeedbackForScore(finalScore));
            }
            else
            {
                feedbackLabel.SetFeedback(FeedbackLabel.Feedback.None);
            }
        }
    }

    /// <summary>
    /// Scores of 2 (OK) and above count as success.
    /// </summary>
    public static bool ResultSuccess(int score)
    {
        if (score < 2)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The press is remembered so that OpenActionWindow can apply a pedal already held when the
    /// window opens.
    /// </summary>
    void OnAcceleratorPedalPressed()
    {
        acceleratorPressed = true;

        if (WindowOpen)
        {
            engineResponse.SetAccelerateInputActive(true);
        }
    }

    /// <summary>
    /// Release always deactivates acceleration and logs how long it was active, if that was above
    /// zero.
    /// </summary>
    void OnAcceleratorPedalReleased()
    {
        acceleratorPressed = false;

        if (engineResponse.AcceleratorActivatedDuration() > 0f)
        {
            Analytics.S_Instance().TrackTimeInterval(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, engineResponse.AcceleratorActivatedDuration(), "RaceActionSimulator", "AcceleratorPedalActiveTime");
        }

        engineResponse.SetAccelerateInputActive(false);
    }

    /// <summary>
    /// Brake presses outside the window are not remembered, so the brake must be pressed again
    /// after the window opens.
    /// </summary>
    void OnBrakePedalPressed()
    {
        if (WindowOpen)
        {
            engineResponse.SetBrakeInputActive(true);
        }
    }

    void OnBrakePedalReleased()
    {
        if (engineResponse.BrakeActivatedDuration() > 0f)
        {
            Analytics.S_Instance().TrackTimeInterval(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, engineResponse.BrakeActivatedDuration(), "RaceActionSimulator", "BrakePedalActiveTime");
        }

        engineResponse.SetBrakeInputActive(false);
    }

    /// <summary>
    /// The base score comes from the fraction of targets hit, from 0 to 3; leftover real time after
    /// the final hit can raise it to 3, 4 or 5 against thresholds scaled from the difficulty's
    /// time.
    /// </summary>
    int WorkOutFinalScore()
    {
        // we should have completed all targets for the sequence, so an awful is 0%;
        float preBonusRating = (float)m_numTargetsHit / (float)m_numTargetsToHit;

        // consider that the max score for zero - 4 is 3, that leaves one more for the bonus score.
        // subtracting one from the preBonusRating calculation gets it to the right range
        int score = (int)(3.0f * preBonusRating) - 1; 

        // With 2 targets, 0, 1 and 2 hits give base scores 0, 0 and 2, and a single target hit
        // gives 2.
        score = Mathf.Clamp(score, 0, 3);

        float awesomeTime;
        float greatTime;
        float goodTime;
        // Two-target settings use the loosest thresholds; three-target settings tighten as the
        // window shortens, at 5 s and 4 s.
        if (m_difficultySettings[m_currentDifficulty].numTargetAreas <= 2)
        {
            awesomeTime = m_difficultySettings[m_currentDifficulty].time * 0.5f;
            greatTime = m_difficultySettings[m_currentDifficulty].time * 0.6f;
            goodTime = m_difficultySettings[m_currentDifficulty].time * 0.7f;
        }
        else if (m_difficultySettings[m_currentDifficulty].time >= 5)
        {
            awesomeTime = m_difficultySettings[m_currentDifficulty].time * 0.3f;
            greatTime = m_difficultySettings[m_currentDifficulty].time * 0.4f;
            goodTime = m_difficultySettings[m_currentDifficulty].time * 0.5f;
        }
        else if (m_difficultySettings[m_currentDifficulty].time >= 4)
        {
            awesomeTime = m_difficultySettings[m_currentDifficulty].time * 0.1f;
            greatTime = m_difficultySettings[m_currentDifficulty].time * 0.15f;
            goodTime = m_difficultySettings[m_currentDifficulty].time * 0.2f;
        }
        else
        {
            awesomeTime = m_difficultySettings[m_currentDifficulty].time * 0.05f;
            greatTime = m_difficultySettings[m_currentDifficulty].time * 0.075f;
            goodTime = m_difficultySettings[m_currentDifficulty].time * 0.1f;
        }

        // Example for (2, 10, 6.0): thresholds are 3.0, 3.6 and 4.2 s, so 4.5 s left gives 5, 3.3
        // s gives 3, and 2.0 s keeps the base score.
        if (m_timeRemainingAfterAllTargetsHit > awesomeTime)
        {
            score = 3;

            if (m_timeRemainingAfterAllTargetsHit > greatTime)
            {
                score = 4;

                if (m_timeRemainingAfterAllTargetsHit > goodTime)
                {
                    score = 5;
                }
            }
        }

        return score;
    }

    void SetupDialResponses()
    {
        if (revDialResponse != null)
        {
            revDialResponse.nominalLevel = 0.7f;
            revDialResponse.responseMin = 0f;
            revDialResponse.responseMax = 0.2f;
        }

        if (speedoDialResponse != null)
        {
            speedoDialResponse.nominalLevel = 0.0f;
            speedoDialResponse.responseMin = 0.0f;
            speedoDialResponse.responseMax = 1.0f;
        }
    }

    /// <summary>
    /// The rev dial follows the engine's output level; the speedometer uses a fixed 200 mph full
    /// scale, so 150 mph reads 0.75.
    /// </summary>
    void SyncDialResponses()
    {
        if (revDialResponse != null)
        {
            revDialResponse.currentLevel = engineResponse.OutputLevel;
        }

        if (speedoDialResponse != null)
        {
            speedoDialResponse.currentLevel = Mathf.Clamp(engineResponse.CalcSpeedMPH(engineResponse.currentRPM) / 200.0f, 0.0f, 1.0f);
        }
    }

    public void ShowUI(bool show)
    {
        if (uiCamera != null)
        {
            uiCamera.enabled = show;
        }
    }

    /// <summary>
    /// Level range passed to RPMFromLevel for random targets.
    /// </summary>
    public float MinTargetLevel
    {
        get { return 0.1f; }
    }

    public float MaxTargetLevel
    {
        get { return 0.9f; }
    }

    /// <summary>
    /// Replaces the shared difficulty table for all instances with flat comma-separated triples;
    /// null, empty or fewer than three fields leave it unchanged.
    /// </summary>
    public static void ParseRaceData(string data)
    {
        if (data == null || data == string.Empty)
        {
            return;
        }

        // data we expect - int int float,int int float,int int float
        string[] lines = data.Split(',');
        // Integer division drops trailing fields, so "2,10,6.0,3,3,3.5,4" gives two settings.
        int numSettings = lines.Length / 3;
        if (numSettings == 0)
        {
            return;
        }

        m_difficultySettings = new RaceDifficultySetting[numSettings];

        for (int i = 0; i < numSettings; i++)
        {
            int baseIndex = i * 3;
            // A malformed number throws from Parse, and the table has already been replaced at
            // that point.
            m_difficultySettings[i] = new RaceDifficultySetting(int.Parse(lines[baseIndex]), int.Parse(lines[baseIndex + 1]), float.Parse(lines[baseIndex + 2], CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Writes the current table as the flat triples ParseRaceData reads, with no trailing comma.
    /// </summary>
    public static string PrintRaceDataString()
    {
        string data = string.Empty;
        for (int i = 0; i < m_difficultySettings.Length; i++)
        {
            data += m_difficultySettings[i].numTargetAreas + ",";
            data += m_difficultySettings[i].targetAreaBars + ",";
            data += m_difficultySettings[i].time;
            if (i < m_difficultySettings.Length - 1)
            {
                data += ",";
            }
        }

        return data;
    }

}
