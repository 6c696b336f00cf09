/*
 * Runs one scripted camera sequence. On Awake it makes sure the node and its cars carry
 * AnimatableObject components, gathers the cameras and car animatables into one set, builds string
 * keys from the object's name and loads the lettered description variants. Playback starts from
 * Start or OnEnable, hides every camera and plays start animations; Update then advances playback
 * time, applies the time scale, opens the action window and starts slow motion. Public callbacks
 * choose the active camera, record success and branch to win or fail animations, with the branch
 * held until OnRenderObject. With a RaceActionSimulator from SetSimulator, time scale, action
 * window and slow motion go through it; otherwise Time.timeScale is set directly and a local timer
 * drives the OnGUI preview label.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class exists on sequence nodes, plays (and branches from) the animation on the current node, and
/// shows cameras as appropriate.
/// </summary>
public class CameraSwitcher : MonoBehaviour
{
	// A list of cameras
	public AnimatableObject[] sequenceCameras;
	
	/// <summary>
	/// Paired by index with the event cars in MakeActive; every slot is dereferenced without a null
	/// check in the conversion and rebuild methods, so each one must be filled.
	/// </summary>
	public SwappableCar[] sequenceCars;
	
	// Was the action a success?
	public bool SequenceWasSuccessful {
		// Read by ActuallyBranch to choose win or fail animations; CommencePlayback does not reset
		// it, so it keeps its last value between playbacks.
		get; private set;
	}

    public class SequenceDescription
    {
        /// <summary>
        /// Parameter order is pre, win, lose, and DiscoverDescriptions passes the fail text third.
        /// </summary>
        public SequenceDescription(string _preDescription, string _winDescription, string _loseDescription)
        {
            PreDescription = _preDescription;
            LoseDescription = _loseDescription;
            WinDescription = _winDescription;
        }

        public string PreDescription { get; private set; }
        public string LoseDescription { get; private set; }
        public string WinDescription { get; private set; }
    }

    /// <summary>
    /// PittingSequence is the only value treated specially here: it is passed to the simulator as a
    /// flag and it suppresses the action-window slow motion in Update.
    /// </summary>
    public enum SequenceType
    {
        Unspecified = 0,
        StartSequence = 1,
        FinishSequence = 2,
        PittingSequence = 3,
        PassingSequence = 4,
        BigOneSequence = 5,
        DamageAvoidSequence = 6
    }

	// Which type of sequence this camera switcher represents
    public SequenceType sequenceType = SequenceType.Unspecified;
	
	public int playerPositionBias = 0;

    /// <summary>
    /// Filled once by DiscoverDescriptions, in variant order A, B, C and so on.
    /// </summary>
    private List<SequenceDescription> descriptions = new List<SequenceDescription>();
    /// <summary>
    /// Cameras first, then the animatables found under each car's carInstance; rebuilt by
    /// RebuildAnimatableObjectSet.
    /// </summary>
    private List<AnimatableObject> animatableObjects = new List<AnimatableObject>();
    /// <summary>
    /// Keeps the action-window slow motion to one start per playback; it is set only when a
    /// simulator exists.
    /// </summary>
    private bool doneSlomo = false;

    /// <summary>
    /// Overwritten by EstablishDefaults in Awake, so values set in the inspector are replaced at
    /// runtime.
    /// </summary>
    public string preDescriptionKey;
    public string winDescriptionKey;
    public string failDescriptionKey;
	
    /// <summary>
    /// A flag that can be turned off and on again to toggle wheel blur - handy in the previewer
    /// </summary>
	public bool blurWheels = true;
	
	/// <summary>
	/// A negative value means the window time is unknown. OpenActionWindow records it from playback
	/// time, and a positive value also turns on the slow-motion lead-in in Update.
	/// </summary>
	public float actionWindowOpenTime = -1f;
	public Vector2 proportionsOfTrackValidBetween = new Vector2(-1f, -1f);
	
	/// <summary>
	/// Set in Awake; together with playingBack it lets OnEnable restart playback when the object is
	/// re-enabled.
	/// </summary>
	private bool started;
	private bool playingBack = false;
	private bool actionWindowOpen;
	private RaceActionSimulator simulator;
	
    static bool enableDebugLogging = false;

    /// <summary>
    /// Sums Time.deltaTime, so it runs in scaled time and slows down under slow motion.
    /// </summary>
    private float playbackTime;
	/// <summary>
	/// Null until the first Update, so the first Update always pushes the blur state to WheelBlur.
	/// </summary>
	private bool? previousWheelBlurState = null;
	
	// Unity methods --------------------------------------------------------------------------------	
	
	AnimatableObject sequenceObject 
	{
		// Looked up on every access; Awake's conversion step makes sure the node has the
		// component.
		get {
			return gameObject.GetComponent<AnimatableObject>();
		}
	}

    /// <summary>
    /// Called by unity - prepares the animatable objects and the sequence descriptions
    /// </summary>
	void Awake() 
	{
        started = true;
        // Conversion runs before the rebuild so that the set can include components that
        // conversion adds.
        ConvertAnimatableObjectsIfNecessary();
        RebuildAnimatableObjectSet();
        // Keys must exist before DiscoverDescriptions, which builds its lookups from them.
        EstablishDefaults();
        DiscoverDescriptions();
	}

    //Called on awake, or from the inspector's context menu
    [ContextMenu("Establish defaults")]
    private void EstablishDefaults()
    {
        // For an object named "pit_1" the keys become SEQUENCE_PIT_1_PRE, SEQUENCE_PIT_1_WIN and
        // SEQUENCE_PIT_1_FAIL.
        preDescriptionKey = string.Format("SEQUENCE_{0}_PRE", name.ToUpper());
        winDescriptionKey = string.Format("SEQUENCE_{0}_WIN", name.ToUpper());
        failDescriptionKey = string.Format("SEQUENCE_{0}_FAIL", name.ToUpper());        
    }

    public void DiscoverDescriptions()
    {
        // Only loads when the list is empty, so repeated calls do not add duplicates.
        if (descriptions.Count == 0)
        {
            bool right = false;
            char variant = 'A';

            do
            {
                // Each variant appends a letter to a key, for example SEQUENCE_PIT_1_PRE_A; a null
                // result counts as a missing string.
                string preDescription = StringDB.GetStrict(string.Format("{0}_{1}", preDescriptionKey, variant));
                string winDescription = StringDB.GetStrict(string.Format("{0}_{1}", winDescriptionKey, variant));
                string failDescription = StringDB.GetStrict(string.Format("{0}_{1}", failDescriptionKey, variant));

                // A variant is kept only if all three strings exist. Loading stops at the first
                // incomplete letter, so if A and B are complete and C has only its pre text, two
                // descriptions load and a warning is logged for C; D is never tried.
                right = (preDescription != null && winDescription != null && failDescription != null);

                if (right)
                {
                    descriptions.Add(new SequenceDescription(
                        preDescription, winDescription, failDescription));
                    variant++;
                }
                else
                {
                    if (preDescription != null || winDescription != null || failDescription != null)
                    {
                        DebugOut.LogWarning(
                            string.Format("Description variant {0} for {1} is only partially defined ({2}/{3}/{4})",
                            variant, name,
                            preDescriptionKey, winDescriptionKey, failDescriptionKey));
                    }
                }
            }
            while (right);
        }
    }

    /// <summary>
    /// Returns the live internal list, not a copy.
    /// </summary>
    public IList<SequenceDescription> Descriptions { get { return descriptions; } }

    /// <summary>
    /// Pairs eventCars[i] with sequenceCars[i]; event cars beyond the slot count are ignored. With
    /// 3 event cars and 5 slots, slots 0–2 are restyled and shown, and the second loop continues
    /// from i = 3 to hide slots 3 and 4. A null eventCars leaves the cars untouched and only
    /// activates the node.
    /// </summary>
    public void MakeActive(List<RaceEvent.Car> eventCars, Cubemap cubeMap)
    {
        int i = 0;
        if (eventCars != null)
        {
            for (; i < eventCars.Count; i++)
            {
                if (i < sequenceCars.Length)
                {
                    SwappableCar car = sequenceCars[i];
                    RaceEvent.Car eventCar = eventCars[i];
                    if (car == null || eventCar.driver == null)
                    {
                        // A slot with a null car or driver is skipped and keeps whatever active
                        // state it had.
                        DebugOut.LogWarning("Invalid car reference found in " + name);
                    }
                    else
                    {
                        car.ChangeCarBasedOnDriverState(eventCar.driver, false);
                        if (cubeMap != null)
                        {
                            car.UpdateCubemap(cubeMap);
                        }
                        car.gameObject.SetActive(true);
                    }
                }
            }
            // Rebuilt after the cars change so the set is collected from each car's current
            // carInstance.
            RebuildAnimatableObjectSet();
        }
        gameObject.SetActive(true);
        if (eventCars != null)
        {
            for (; i < sequenceCars.Length; i++)
            {
                SwappableCar car = sequenceCars[i];
                car.gameObject.SetActive(false);
            }
        }
    }

    private void RebuildAnimatableObjectSet()
    {
        animatableObjects.Clear();
        foreach (AnimatableObject camera in sequenceCameras)
        {
            animatableObjects.Add(camera);
        }
        foreach (SwappableCar car in sequenceCars)
        {
            // A car without a carInstance adds nothing to the set and only logs a warning.
            if (car.carInstance != null)
            {
                animatableObjects.AddRange(AnimatableObject.CollectAll(car.carInstance.gameObject));
            }
            else
            {
                DebugOut.LogWarning(
                    string.Format("{0} has no carInstance set", DebugUIHelper.ScenePath(car.gameObject))
                );
            }
        }
    }

    /// <summary>
    /// Converts the node and each car root if they are not already animatable, then walks each
    /// car's hierarchy converting any descendant that CouldBeAnAnimateableObject accepts.
    /// </summary>
    public void ConvertAnimatableObjectsIfNecessary()
    {
        if (!AnimatableObject.IsAlreadyAnAnimatableObject(gameObject))
        {
            DebugOut.Log(string.Format(
                "Having to convert {0} into an animatable object", gameObject.name));
            AnimatableObject.ConvertToAnimatableObject(gameObject);
        }

        foreach (SwappableCar car in sequenceCars)
        {
            if (!AnimatableObject.IsAlreadyAnAnimatableObject(car.gameObject))
            {
                AnimatableObject.ConvertToAnimatableObject(car.gameObject);
            }
            ConvertChildAnimatableObjects(car.gameObject);
        }
    }

    /// <summary>
    /// Depth-first recursion over every descendant; the root is checked again here, but the
    /// IsAlreadyAnAnimatableObject test prevents a second conversion.
    /// </summary>
    private void ConvertChildAnimatableObjects(GameObject rootObject)
    {
        if (!AnimatableObject.IsAlreadyAnAnimatableObject(rootObject) && AnimatableObject.CouldBeAnAnimateableObject(rootObject))
        {
            AnimatableObject.ConvertToAnimatableObject(rootObject);
        }
        for (int i = 0; i < rootObject.transform.childCount; i++)
        {
            ConvertChildAnimatableObjects(rootObject.transform.GetChild(i).gameObject);
        }
    }

	void Start()
	{
        if (base.enabled)
        {
            CommencePlayback();
        }

        if (enableDebugLogging)
        {
            DebugOut.Log(
                string.Format("{0} cameras, {1} cars, {2} objects in total",
                sequenceCameras.Length, sequenceCars.Length, animatableObjects.Count)
            );
        }
	}
	
	public void SetSimulator(RaceActionSimulator _simulator)
	{
		simulator = _simulator;
		simulator.SetSequence(sequenceObject, sequenceType == SequenceType.PittingSequence);
	}
	
	void OnEnable()
	{
		// Skips the restart while playback is already running, so enabling an object that is
		// already playing does not rewind it.
		if (started && !playingBack)
		{
			CommencePlayback();
		}
	}
	
	void OnGUI()
	{
		// The preview label is drawn only outside the running game: "Finished" once FinishSequence
		// has run, otherwise "Awesome" while the result timer from ShowActionResult is still
		// counting down.
		if (!FrontEnd.IsRunningGame)
		{
			if (IsFinished || (timeToShowActionResult >= 0f))
			{
				// The flexible spaces on both sides of each group centre the box on the screen.
				GUILayout.BeginArea(new Rect(0f,0f,Screen.width,Screen.height));
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.BeginVertical();
				GUILayout.FlexibleSpace();
				GUILayout.BeginHorizontal("box");
				GUILayout.FlexibleSpace();
				if (IsFinished)
				{
					GUILayout.Label("Finished");
				}
				else
				{
					GUILayout.Label("Awesome");	
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.EndVertical();
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.EndArea();
			}
		}
	}
	
	void OnDisable()
	{
		// Disabling the node also puts the time scale back to 1.
		StopPlayback();
	}
	
	// Playback API ---------------------------------------------------------------------------------	
	
	private void StopPlayback()
	{
		playingBack = false;
        EnsureTimeScaleIs(1f);
	}
	
	/// <summary>
	/// Unloads audio on the collected objects and on the node itself.
	/// </summary>
	public void CleanupAfterSequence()
	{
        foreach (AnimatableObject animatableObject in animatableObjects)
        {
            animatableObject.UnloadAudio();
        }

        sequenceObject.UnloadAudio();
	}
	
	public void ResetPlayback()
	{
		StopPlayback();
		CommencePlayback();
	}

    /// <summary>
    /// Whether the sequence has finished.
    /// </summary>
	public bool IsFinished { get; private set; }
	
	/// <summary>
	/// Resets the per-playback state. It does not reset actionWindowOpenTime, so once
	/// OpenActionWindow has recorded a time, later playbacks open the window from Update at that
	/// time and OpenActionWindow returns early. SequenceWasSuccessful, deferredSuccessFlag and the
	/// result timer are also left as they were.
	/// </summary>
	private void CommencePlayback()
	{
		playingBack = true;
		playbackTime = 0f;
        branchAfterNextRender = false;
		IsFinished = false;
        doneSlomo = false;
		
		actionWindowOpen = false;

        foreach (AnimatableObject camera in sequenceCameras)
        {
            if (enableDebugLogging)
            {
                DebugOut.Log(string.Format("Initial deactivation of Camera {0}", camera.name));
            }
            // Every camera starts hidden, so nothing shows until SelectCamera runs.
            EnableCamera(camera.gameObject, false);
        }
        sequenceObject.PlayStartAnimation();
        
        foreach (AnimatableObject animatableObject in animatableObjects)
        {
            if (animatableObject != null)
            {
                animatableObject.PlayStartAnimation();
            }
            else
            {
                // Null entries are logged and skipped, not removed.
                DebugOut.LogWarning(
                    string.Format("Still have a trailing reference to an animatableObject in {0}",
                        DebugUIHelper.ScenePath(gameObject)));
            }
        }
	}
	
	/// <summary>
	/// Toggles only the camera object's direct children; the camera object's own active flag does
	/// not change.
	/// </summary>
	private void EnableCamera(GameObject camera, bool enable)
	{
		foreach (Transform child in camera.transform)
		{
            if (enableDebugLogging)
            {
                DebugOut.Log(string.Format("EnableCamera {0} ({1})",
                    child.name, enable));
            }
			child.gameObject.SetActive(enable);
		}
	}

    void UpdateWheelBlurIfNecessary()
    {
        // WheelBlur is called only when the flag changes, so toggling blurWheels in the previewer
        // takes effect on the next frame.
        if (!previousWheelBlurState.HasValue || previousWheelBlurState.Value != blurWheels)
        {
            previousWheelBlurState = blurWheels;
            WheelBlur.SetBlurred(blurWheels);
        }
    }

    public float TimeFactor = 1f;
    /// <summary>
    /// Static, so one previewer scale is shared by every switcher; the effective factor is the
    /// product, for example 0.5 × 2 = 1.
    /// </summary>
    public static float previewerTimeScale = 1f;

    private float AdjustedTimeFactor { get { return TimeFactor * previewerTimeScale; } }

    void Update()
    {
        EnsureTimeScaleIs(AdjustedTimeFactor);
		
        UpdateWheelBlurIfNecessary();

		// CurrentSequenceTime is 0 when not playing back, and 0 is never greater than a
		// non-negative window time, so in practice this opens the window only during playback.
		if ((actionWindowOpenTime >= 0f) && (!actionWindowOpen) && (CurrentSequenceTime > actionWindowOpenTime))
		{
			OnActionWindowOpen();
		}
		
		if (playingBack && !IsFinished)
		{
			playbackTime += Time.deltaTime;
			
			float slomoSpeed = RaceActionSimulator.m_slomoSpeed;
			if (simulator != null)
			{
				slomoSpeed = simulator.SlomoSpeed;
			}
			
			// Slow motion starts ahead of the window by ((1 + slomoSpeed) / 2) ×
			// m_slomoBlendRealTimeDuration. With slomoSpeed 0.2, a 1 s blend and the window at 3
			// s, it starts at 3 − 0.6 = 2.4 s of playback. A window time of exactly 0 gets no slow
			// motion.
			if ((sequenceType != SequenceType.PittingSequence) &&
				!doneSlomo &&
				(actionWindowOpenTime > 0f) &&
				(playbackTime >= (actionWindowOpenTime - (((1f + slomoSpeed) / 2f) * RaceActionSimulator.m_slomoBlendRealTimeDuration))))
			{
				StartActionWindowSlomo();
			}
		}

        // Counts down the preview result label; it stays negative, and so hidden, until
        // ShowActionResult sets it.
        if (timeToShowActionResult >= 0f)
        {
            timeToShowActionResult -= Time.deltaTime;
        }
    }

    void EnsureTimeScaleIs(float newValue)
    {        
        // Scale up to the factor unless we're (roughly) at the factor or if the factor is zero
        bool check = Mathf.Abs(newValue - Time.timeScale) > 0.01f || Mathf.Approximately(newValue, 0f);
		// If the simulator has control of time, the sequence only plays background audio (idle stuff)
        if (simulator == null || !simulator.m_doingManualSlomo)
        {
	        if (check)
	        {   
				if (simulator)
				{
		            simulator.SetCurrentTimeScale(newValue);
				}
				else
				{
	                Time.timeScale = newValue;
				}
                // Audio pitch follows the time scale so that sequence audio slows along with the
                // animation.
                sequenceObject.SetAudioPitch(newValue);
	        }
        }
    }
	
	// Callbacks ------------------------------------------------------------------------------------

	/// <summary>
	/// Call from a Unity Animatable Object to select a camera
	/// </summary>
	/// <param name="cameraName">Camera name.</param>
	public void SelectCamera(string cameraName)
	{
        if (enableDebugLogging)
        {
            DebugOut.Log(
                string.Format("SelectCamera event {0} at time {1} / {2}",
                              cameraName, Time.fixedTime, CurrentAnimationFrame)
            );
        }

        // Shows every camera whose name matches and hides all the others; a name that matches
        // nothing hides them all.
        foreach (AnimatableObject camera in sequenceCameras)
        {
            if (camera.name == cameraName)
            {
                if (enableDebugLogging && !camera.gameObject.activeSelf)
                {
                    DebugOut.Log(string.Format("Activating Camera {0}", camera.name));
                }
                EnableCamera(camera.gameObject, true);
            }
            else
            {
                if (enableDebugLogging && camera.gameObject.activeSelf)
                {
                    DebugOut.Log(string.Format("Deactivated Camera {0}", camera.name));
                }
                EnableCamera(camera.gameObject, false);
            }
        }
	}
	
	/// <summary>
	/// Call from Unity AnimatableObject to mark the pass/fail state of the current sequence
	/// </summary>
	/// <param name="successful">If set to <c>true</c> we're counting this action as a success.</param>
	public void MarkAsSuccessful(bool successful)
	{
		SequenceWasSuccessful = successful;
        // The outcome is always recorded, but win or fail audio is not queued while gameplay slow
        // motion is on and the simulator is running manual slow motion.
        if (!RaceActionSimulator.USE_GAMEPLAY_SLOMO || simulator == null || !simulator.m_doingManualSlomo)
        {
            if (successful)
            {
                sequenceObject.QueueWinAudio();
            }
            else
            {
                sequenceObject.QueueFailAudio();
            }
        }
	}

    /// <summary>
    /// Set by BranchToSuccessOrFail and consumed in OnRenderObject, so win or fail animations start
    /// only after a render has happened.
    /// </summary>
    bool branchAfterNextRender = false;

    /// <summary>
    /// Causes the sequence to branch to the win or fail (WasSuccessful flag dependent), as soon as possible.
    /// </summary>
    public void BranchToSuccessOrFail()
    {
        branchAfterNextRender = true;
    }

    void OnRenderObject()
    {
        if (branchAfterNextRender)
        {
            // Cleared before branching so each request branches only once.
            branchAfterNextRender = false;
            ActuallyBranch();
        }
    }

    /// <summary>
    /// Plays the win or fail animation on the node first, then on each collected object, chosen by
    /// SequenceWasSuccessful.
    /// </summary>
    void ActuallyBranch()
    {
        if (SequenceWasSuccessful)
        {
            if (enableDebugLogging)
            {
                DebugOut.Log(string.Format(
                    "{0} / {1}: Playing win animation on sequence node",
                    Time.fixedTime, CurrentAnimationFrame)
                );
            }
            sequenceObject.PlayWinAnimation();
        }
        else
        {
            if (enableDebugLogging)
            {
                DebugOut.Log(string.Format(
                    "{0} / {1}: Playing fail animation on sequence node",
                    Time.fixedTime, CurrentAnimationFrame)
                );
            }
            sequenceObject.PlayFailAnimation();
        }

        foreach (AnimatableObject animatableObject in animatableObjects)
        {
            if (SequenceWasSuccessful)
            {
                if (enableDebugLogging)
                {
                    DebugOut.Log(string.Format("Playing win animation on {0}", animatableObject.gameObject.name));
                }
                animatableObject.PlayWinAnimation();
            }
            else
            {
                if (enableDebugLogging)
                {
                    DebugOut.Log(string.Format("Playing fail animation on {0}", animatableObject.gameObject.name));
                }
                animatableObject.PlayFailAnimation();
            }

        }
    }

    // Sequence selection functions
    bool? deferredSuccessFlag;
    public void FlagSuccessOnWindowOpen(bool success)
    {
        deferredSuccessFlag = success;
    }
	
	public bool ActionWindowHasOpened
	{
		get
		{
			return (actionWindowOpen);
		}
	}
	
	public void OpenActionWindow(float durationInSeconds)
	{
        // Only the first call records a time, while actionWindowOpenTime is still negative; later
        // calls return without effect.
        if (actionWindowOpenTime < 0f)
        {
	        // Called from the animations - unity is in control
	        actionWindowOpenTime = CurrentSequenceTime;
	        OnActionWindowOpen();
         }
        else
        {
            // Ignore this this suggests the action window has been opened twice in a single sequence
            return;
        }
	}
	
	/// <summary>
	/// Reached either from OpenActionWindow or from Update once playback passes
	/// actionWindowOpenTime; actionWindowOpen stops Update from opening it again.
	/// </summary>
	private void OnActionWindowOpen()
	{
		actionWindowOpen = true;
        if (simulator != null)
        {
			simulator.OpenActionWindow();
        }
        if (deferredSuccessFlag.HasValue)
        {
            MarkAsSuccessful(deferredSuccessFlag.Value);
        }
	}
	
	public void StartActionWindowSlomo()
	{
        // Does nothing without a simulator, so doneSlomo stays false and Update keeps calling this
        // each frame after the lead-in time.
        if (simulator != null)
        {
            doneSlomo = true;
			simulator.StartActionWindowSlomo();
        }
	}
	
	public void ShowActionResult()
	{
        if (simulator != null)
        {
            simulator.ShowActionResult();
        }
        else
        {
            // Without a simulator, shows the preview label for one second of scaled time.
            timeToShowActionResult = display_action_result_default_time;
        }
	}

    float timeToShowActionResult = -1;
	const float display_action_result_default_time = 1;
	
	/// <summary>
	/// Returns the default clip's length minus its current time, for example 4 − 1.5 = 2.5 s; if
	/// the animation is not playing it logs and returns 0.
	/// </summary>
	private float AnimationTimeRemaining(Animation animation)
	{
		if (animation.isPlaying)
		{
			AnimationState state = animation[animation.clip.name];
			return (state.length - state.time);
		}
        DebugOut.Log(string.Format("Querying {0} but animation is not playing", animation.name));
		return 0f;
	}
	
	public void FinishSequence()
	{
		// Once IsFinished is set, Update stops advancing playbackTime.
		IsFinished = true;
        if (OnCompletion != null)
        {
            OnCompletion();   
        }
	}

    public delegate void OnCompletionDelegate();
    /// <summary>
    /// A single public delegate field, so assigning it replaces any earlier handler.
    /// </summary>
    public OnCompletionDelegate OnCompletion = null;
	
	public string CurrentAnimationName
	{
		get
		{
			return (sequenceObject.CurrentAnimation.name);
		}
	}

	public float CurrentAnimationTime
	{
		get
		{
            if (sequenceObject.CurrentAnimation != null)
            {
                // Reads the state of the node's legacy Animation component for the clip that is
                // currently playing.
                return gameObject.animation[sequenceObject.CurrentAnimation.name].time;
            }
            return 0;
		}
	}
	public float CurrentAnimationLength
	{
		get
		{
            if (sequenceObject.CurrentAnimation != null)
            {
                return gameObject.animation[sequenceObject.CurrentAnimation.name].length;
            }
            return 0;
		}
	}
	
	public uint CurrentAnimationFrame
	{
		get
		{
            if (sequenceObject.CurrentAnimation != null)
            {
                // The elapsed clip time is multiplied by the clip frame rate and truncated: 2.55 s
                // at 30 fps gives frame 76.
                uint result = (uint)(gameObject.animation[sequenceObject.CurrentAnimation.name].time * sequenceObject.CurrentAnimation.frameRate);
                return result;
            }

            return 0;
		}
	}
	
	public float CurrentSequenceTime
	{
		get
		{
			if (playingBack)
			{
				return playbackTime;
			}
			return 0;
		}
	}
}
