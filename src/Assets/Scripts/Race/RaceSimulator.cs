/*
 * Plays back a race simulation frame by frame, switching between a map-style overview and 3D
 * action sequences. Each Update does one of three things, unless a popup is open: it ticks the
 * single active RaceEvent through its pre, during and post phases; it drains events the simulation
 * has queued; or it advances the simulation in fixed 1/16 steps scaled by the playback rate. An
 * event that needs attention (caution, green flag, pit, sequence) stops tick accumulation and
 * becomes activeEvent until it completes. 3D sequences start and stop behind transitionHelperUI
 * wipes through flags that the wipe-in callback consumes. Setup must run as SetupForRace, then
 * SetupWithTrack, then SetupRaceInProgress. After each tick a tutorial state machine can hold the
 * simulation paused until a phase is reached.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Start throws unless raceSequences, raceOrder, transitionHelperUI and driverStandingsUI are
/// assigned; actionSimulator, pittingUI, overviewUI and raceTicker are null-checked in some paths
/// but dereferenced unchecked in others.
/// </summary>
public class RaceSimulator : MonoBehaviour
{
	/// <summary>
	/// Used by the tutorial progressions below; it is kOverviewTutorialOptions plus ForceTutorial.
	/// </summary>
	public const OwnerCrewChiefPopup.TriggerOptions kForceOverviewTutorialOptions = OwnerCrewChiefPopup.TriggerOptions.ForceUseOfPopupBackdrop |
		OwnerCrewChiefPopup.TriggerOptions.UseTapToContinue |
		OwnerCrewChiefPopup.TriggerOptions.PauseSimulatorWhileActive |
		OwnerCrewChiefPopup.TriggerOptions.ForceTutorial;
	/// <summary>
	/// Used for general overview prompts (DNF, caution pit advice, map speed) that pause the
	/// simulator and wait for a tap.
	/// </summary>
	const OwnerCrewChiefPopup.TriggerOptions kOverviewTutorialOptions = OwnerCrewChiefPopup.TriggerOptions.ForceUseOfPopupBackdrop |
		OwnerCrewChiefPopup.TriggerOptions.UseTapToContinue |
		OwnerCrewChiefPopup.TriggerOptions.PauseSimulatorWhileActive;

	/// <summary>
	/// Rate 8 maps to a 32x time multiplier in PlaybackMultiplierForRate, and it is also the lowest
	/// rate used while a skippable event is ticking.
	/// </summary>
	const int kDefaultPlaybackRate = 8;
	/// <summary>
	/// Changed only by doubling or halving, so it stays a power of two when the starting speed is
	/// one; SetupRaceInProgress resets it to raceDetails.defaultSpeed.
	/// </summary>
	int playbackRate = kDefaultPlaybackRate;
	readonly float nominalSimulationRate = 1;
	/// <summary>
	/// Each TickSimulation call advances by exactly this step; leftover frame time carries over in
	/// simulationTickRemaining.
	/// </summary>
	readonly float fixedSimulationTickLength = (1f / 16f);
	/// <summary>
	/// FIFO of events produced by TickSimulation, drained from index 0 by ProcessRaceEvents and by
	/// the two Jump methods.
	/// </summary>
	List<RaceEvent> raceEventsToProcess = new List<RaceEvent>();

	#region Component References
	public RaceSimulation raceSimulation;
	public PittingUI pittingUI;

	public RaceActionSimulator actionSimulator;
	public RaceSequences raceSequences;
	public RaceOrder raceOrder;

	public SimulationState simulationState;

	public SequenceTransitionHelper transitionHelperUI;
	public StandingsListControl driverStandingsUI;
	public OverviewUI overviewUI;
	
	/// <summary>
	/// Taken from overviewUI in Start, so it stays null without an overviewUI; text presentation,
	/// CanPresentNextTextEvent and the driver list refresh all need it.
	/// </summary>
	RaceEventUI raceEventUI;

	public RaceTicker raceTicker;
	#endregion

	#region Message Senders
	/// <summary>
	/// Receives onRaceCompleteMessage through SendMessage exactly once per race, guarded by
	/// notifiedRaceCompletion.
	/// </summary>
	public GameObject target;
	
	public string onTuningCompleteMessage;
	public string onRaceCompleteMessage;
	#endregion

	GameState gameState;
	UserProfile profile;
	FrontEnd frontEnd;
	private IPersistentKeyStore keyStore;

	/// <summary>
	/// Set by TogglePausePlayback during a skippable event; the next TickRaceSimulation consumes it
	/// and runs the event to its end in one step.
	/// </summary>
	bool forceSkipEvent = false;

	/// <summary>
	/// When true, events with sequences fall through to the text branch of ProcessRaceEvents
	/// instead of becoming active.
	/// </summary>
	readonly bool disableInteractivity = false;

	#region Race State
	IPlayState playState;
	RaceDetails raceDetails;
	DriverState playerDriver;
	TrackSetup trackSetup;

	/// <summary>
	/// Pending actions for the next wipe-in: Queue3DSequence sets the start flag,
	/// OnSequenceCompleted sets the stop flag, and OnTransitionWipeInCompleted clears each one as
	/// it acts on it.
	/// </summary>
	bool startSequenceOnWipeIn;
	bool stopSequenceOnWipeIn;
	/// <summary>
	/// Blocks SkipSequence from running twice for the same sequence; Start3DSequence clears it when
	/// the next sequence begins.
	/// </summary>
	bool skippingSequence;

	/// <summary>
	/// Ensures target gets the completion message once even if both the victory callback and the
	/// transition-to-action path fire.
	/// </summary>
	bool notifiedRaceCompletion;
	/// <summary>
	/// Set when a victory sequence starts and the player is not at racePosition 0, so completion is
	/// reported when the transition to action finishes, not when the sequence ends.
	/// </summary>
	bool notifyCompletionOnTransitionToAction;

	/// <summary>
	/// Limits the map fast-playback tutorial to one trigger per race setup.
	/// </summary>
	bool triggeredFastPlaybackTutorial;

	/// <summary>
	/// paused is only the explicit, player-controlled pause; the Paused property also folds in
	/// overview and tutorial pauses.
	/// </summary>
	bool paused;
	/// <summary>
	/// Scaled time not yet consumed by fixed ticks; zeroed when an event that will become active is
	/// queued, so the simulation does not run past it.
	/// </summary>
	float simulationTickRemaining;

	/// <summary>
	/// Prompt state for a fuel-forced pit: while shown and not yet acknowledged, TickRaceSimulation
	/// neither processes events nor advances the simulation.
	/// </summary>
	bool shownForcedPitRewindPrompt;
	bool acknowledgedForcedPitRewindPrompt;

	/// <summary>
	/// Wait times indexed by interest threshold: the longer since the last text event finished, the
	/// further the threshold drops. The loop in TextEventPriorityThresholdAfterTime stops at 0, so
	/// it reads indices 1 to 3.
	/// </summary>
	readonly TimeSpan kTimeBeforeAllowingMessagesOfPriority0 = new TimeSpan(0, 0, 0, 3);
	readonly TimeSpan kTimeBeforeAllowingMessagesOfPriority1 = new TimeSpan(0, 0, 0, 2);
	readonly TimeSpan kTimeBeforeAllowingMessagesOfPriority2 = new TimeSpan(0, 0, 0, 1);
	readonly TimeSpan kTimeBeforeAllowingMessagesOfPriority3 = new TimeSpan(0, 0, 0, 0, 500);

	readonly TimeSpan kImmediate = new TimeSpan(0, 0, 0, 0, 0);
	readonly bool debugTextEventThresholding = false;
	/// <summary>
	/// Set to now plus the minimum display duration when a text event is shown, so the elapsed time
	/// is negative while that text is still on screen; MinValue at setup makes the first text event
	/// count as long overdue.
	/// </summary>
	DateTime timeLastTextEventFinishedPresenting;
	/// <summary>
	/// Read only by the debug logging in ShouldPresentEvent.
	/// </summary>
	RaceEvent lastPresentedTextEvent;
	#endregion
	
	/// <summary>
	/// At most one event is active; while it is null the simulation is free to advance or drain
	/// queued events.
	/// </summary>
	RaceEvent activeEvent;
	public CameraSwitcher ActiveSequence
	{
		get	{ return activeEvent != null ? activeEvent.Sequence : null; }
	}
	bool ActiveSequenceIsPitting
	{
		get { return activeEvent != null && activeEvent.Sequence != null && activeEvent.IsPitEvent; }
	}
	#region Setup
	/// <summary>
	/// Runs after Awake, so the transition handlers are already subscribed. MaxPlaybackRate is
	/// assigned only when a Game with a profile is found: 64 with debugUI, otherwise 32.
	/// </summary>
	void Start ()
	{
		if(raceSequences == null)
		{
			throw new System.Exception("RaceSimulator can't function without raceSequences set");
		}
		if(raceOrder == null)
		{
			throw new Exception("RaceSimulator can't function without raceOrder set");
		}
		if(transitionHelperUI == null)
		{
			throw new MissingReferenceException("RaceSimulator can't function without transitionHelperUI set");
		}
		if(driverStandingsUI == null)
		{
			throw new MissingReferenceException("RaceSimulator can't function without driverStandingsUI set");
		}
		if(actionSimulator != null)
		{
			actionSimulator.OnResultDetermined = OnRaceResultDetermined;
		}
		else
		{
			DebugOut.LogWarning("No actionSimulator found, assuming testing environment");
		}

		if(overviewUI != null)
		{
			raceEventUI = overviewUI.raceEventUI;
		}
		
		// Without a Game root, frontEnd and gameState stay null, so Update never waits on popups
		// and later code that uses gameState or profile cannot run.
		Game game = Game.FindRootGameObject( gameObject );
		if ( game != null )
		{
			frontEnd = game.FrontEnd;
			gameState = game.State;

			if ( game.State != null && game.State.Profile != null )
			{
				profile = game.State.Profile;
				MaxPlaybackRate = profile.debugUI ? 64 : 32;
			}
		}
	}

	/// <summary>
	/// First setup call; it stores the race context and seeds the running order from the weekend
	/// seed with the excluded drivers removed. Both later setup calls read playState and
	/// raceDetails from here.
	/// </summary>
	public void SetupForRace( IPlayState _playState, RaceDetails _raceDetails, DriverState _playerDriver, IPersistentKeyStore _keyStore )
	{
		playState = _playState;
		raceDetails = _raceDetails;
		playerDriver = _playerDriver;

		raceOrder.InitialiseForRace(playState.RaceWeekendSeed, _playerDriver, playState.DriversToExclude);

		keyStore = _keyStore;
	}

	/// <summary>
	/// Needs playState and raceDetails from SetupForRace; the same weekend seed goes into the track
	/// sequences.
	/// </summary>
	public void SetupWithTrack( TrackSetup _trackSetup )
	{
		trackSetup = _trackSetup;
		raceSequences.SetupOnTrack(playState.RaceWeekendSeed, _trackSetup, raceDetails);
	}

	/// <summary>
	/// Builds runtime state for a fresh or resumed race. A fresh race (no stage results) is started
	/// and saved first. On resume the last result is reapplied to the simulation; a stage whose
	/// action sequence was left unfinished is recorded as a failure and marked completed first. All
	/// per-race flags, timers and the event queue are then cleared and the view is forced to the
	/// overview, so this can also reset after a rewind.
	/// </summary>
	public void SetupRaceInProgress( bool rewinding )
	{
		bool freshRace = ( playState.RaceStageResults == null );
		if ( freshRace )
		{
			playState.StartRaceInProgress();
			playState.Save();
		}

		if (TutorialIndex != null)
		{
			SetupTutorial();
		}
		else
		{
			ClearTutorial();
		}

		if(raceSimulation != null)
		{
			raceSimulation.Initialise(raceDetails, trackSetup, playState, simulationState, playState.RaceWeekendSeed);
			// The simulation is initialised before any stage results are reapplied below, so
			// ReapplyLastSequenceResults acts on freshly loaded state.
			raceSimulation.m_rewindTriggered = rewinding;
		}

		if(overviewUI != null)
		{
			overviewUI.Setup(gameState);
			overviewUI.playState = playState;
			overviewUI.mainDriver = raceOrder.CurrentDriver;
			overviewUI.raceDetails = raceDetails;
			// A rewind resets the overview with caution display disabled.
			bool enableCaution = !rewinding;
			overviewUI.OnReset(enableCaution);
			overviewUI.SyncChildren();
		}

		if ( rewinding )
		{
		}
		else if ( !freshRace )
		{
			// When CurrentRaceStage equals NextRaceStage and is above 0, the current stage has
			// begun, so the last finished one is the previous stage. For example Current 3 and
			// Next 3 give 2, while Current 3 and Next 4 give 3.
			bool hasAlreadyBegunProcessingNextSequence =  ( playState.CurrentRaceStage == playState.NextRaceStage && playState.CurrentRaceStage > 0 );
			int lastCompletedSequenceIndex = hasAlreadyBegunProcessingNextSequence ? playState.CurrentRaceStage-1 : playState.CurrentRaceStage;

			int lastResult;
			if ( !playState.FullyCompletedPreviousActionSequence )
			{
				DebugOut.LogWarning( string.Format( "Race Stage {0} (N:{1}) was not completed, marking as failed",
					playState.CurrentRaceStage, playState.NextRaceStage ) );

				lastResult = RaceActionSimulator.kResultFailure;

				// An unfinished stage 0 leaves the simulation before the race phase, so it is
				// pushed into the race phase and that state is saved under the play state's key
				// prefix before the failure is recorded.
				if ( playState.CurrentRaceStage == 0 )
				{
					DebugOut.Log( "Forcing simulation into race-phase due to non-completion of first sequence" );
					raceSimulation.ForceIntoRacePhase();
					simulationState.SaveToPrefs(keyStore, playState.PrefsKeyPrefix);
				}

				playState.RecordResultForCurrentRaceStage( lastResult );
				playState.MarkCurrentRaceStageAsCompleted();
			}
			else
			{
				// Reached when the previous action sequence was fully completed, so the index
				// computed above points at a recorded result.
				lastResult = playState.RaceStageResults[lastCompletedSequenceIndex];
			}

			// reapplying result
			bool lastResultSuccessful = RaceActionSimulator.ResultSuccess(lastResult);
			raceSimulation.ReapplyLastSequenceResults(lastResultSuccessful, lastResult);
		}

		// Runs after any reapply above, so no event from the previous session stays active or
		// queued.
		paused = false;
		playbackRate = raceDetails.defaultSpeed;
		simulationTickRemaining = 0;
		raceEventsToProcess.Clear();
		activeEvent = null;
		notifiedRaceCompletion = false;

		startSequenceOnWipeIn = false;
		stopSequenceOnWipeIn = false;

		triggeredFastPlaybackTutorial = false;

		shownForcedPitRewindPrompt = false;
		acknowledgedForcedPitRewindPrompt = false;

		lastPresentedTextEvent = null;
		timeLastTextEventFinishedPresenting = DateTime.MinValue;

		// Cuts straight to the overview with no wipe, so neither wipe flag cleared above can fire.
		transitionHelperUI.ForceToOverview();

		if(raceTicker != null)
		{
			// The order must be derived from the restored simulation state before the ticker
			// caches it.
			raceOrder.DeriveFromSimulationState(simulationState);
			raceTicker.ClearPlaceControlWidthCache();
			raceTicker.RecacheDriverOrder(raceOrder);

			RefreshRaceTicker();
		}
	}
	
	/// <summary>
	/// The lap count is floored for display, so a race of 200.5 laps shows as 200.
	/// </summary>
	void RefreshRaceTicker()
	{
		if(raceTicker != null)
		{
			raceTicker.SyncPlayerPositionAndRaceProgress(raceOrder, raceSimulation.CurrentLap, Mathf.FloorToInt(raceDetails.m_numberofLaps), raceSimulation.UnderCaution);
		}
	}

	/// <summary>
	/// Replays the victory from saved state: the simulation is reinitialised, the drivers sorted,
	/// and a victory event generated. It bypasses Start3DSequence and clears OnCompletion, so the
	/// replay never reaches OnVictorySequenceCompleted or NotifyRaceCompletion.
	/// </summary>
	public void ReshowVictorySequence()
	{
		transitionHelperUI.ForceToAction();
		raceSimulation.Initialise(raceDetails, trackSetup, playState, simulationState, playState.RaceWeekendSeed);
		simulationState.SortRacingDrivers();

		RaceEvent raceEvent = raceSimulation.GenerateVictoryEvent();

		if ( raceEvent != null )
		{
			activeEvent = raceEvent;
			raceEvent.Sequence.OnCompletion = null;
			trackSetup.ChangeActionSequence( raceEvent.Sequence, raceEvent.Cars );
		}
	}
	#endregion

	#region Per-Frame Update
	/// <summary>
	/// An open popup freezes both simulation ticking and tutorial progression until it is
	/// dismissed.
	/// </summary>
	void Update()
	{
		// wait until a popup has been dismissed
		if(frontEnd != null && frontEnd.ActivePopup != null)
		{
			return;
		}

		TickRaceSimulation();
		ProgressTutorialState();
	}

	/// <summary>
	/// Moves the active event forward one phase per call; called only when the event's Update
	/// reports its current phase has elapsed. Completing the post phase clears activeEvent.
	/// </summary>
	void ProgressEvent()
	{
		if ( activeEvent.CurrentPhase == RaceEvent.Phase.PreEvent )
		{
			ProgressToEventInProgress( activeEvent );
		}
		else if ( activeEvent.CurrentPhase == RaceEvent.Phase.EventInProgress )
		{
			ProgressToPostEvent( activeEvent );
		}
		else if ( activeEvent.CurrentPhase == RaceEvent.Phase.PostEvent )
		{
			OnRaceEventComplete( activeEvent );
		}
	}

	/// <summary>
	/// Asks raceEventUI whether the current text has been visible for its minimum duration;
	/// ShouldPresentEvent discards text events while this is false.
	/// </summary>
	public bool CanPresentNextTextEvent
	{
		get { return raceEventUI.HasPresentationDelayElapsed( raceEventUI.textEventMinimumDisplayDuration ); }
	}
	#endregion
	#region Event Management


	/// <summary>
	/// Events with a pre duration start in the pre phase. Without one, ProgressToPreEvent sees the
	/// same zero and goes straight to the in-progress phase.
	/// </summary>
	void StartEvent( RaceEvent raceEvent )
	{
		RefreshRaceTicker();

		if ( raceEvent.PreDuration > 0 )
		{
			raceEvent.StartPreEvent(raceEventUI, raceOrder, raceEvent.PreDuration);
		}
		else
		{
			ProgressToPreEvent(raceEvent);
		}
	}

	/// <summary>
	/// Shared fallback for StartEvent; with PreDuration 0 it skips to the in-progress phase.
	/// </summary>
	void ProgressToPreEvent( RaceEvent raceEvent )
	{
		if ( raceEvent.PreDuration > 0 )
		{
			raceEvent.StartPreEvent(raceEventUI, raceOrder, raceEvent.PreDuration);
		}
		else
		{
			ProgressToEventInProgress( raceEvent );
		}
	}

	/// <summary>
	/// Sequence events hand control to the 3D sequence with wipe handling, and their completion
	/// then comes through OnSequenceCompleted. Other events simply run for DuringDuration.
	/// </summary>
	void ProgressToEventInProgress( RaceEvent raceEvent )
	{
		if ( raceEvent.HasSequence )
		{
			raceEvent.SetSequenceEventInProgress(raceEventUI);
			Queue3DSequence(true);
		}
		else
		{
			raceEvent.SetEventInProgress( raceEventUI, raceEvent.DuringDuration );
		}
	}

	/// <summary>
	/// For pit events the first car's driver performs the pit stop when the event leaves its
	/// in-progress phase; the post phase then runs for PostDuration.
	/// </summary>
	void ProgressToPostEvent( RaceEvent raceEvent )
	{
		if ( raceEvent.Type == RaceEvent.EventType.InteractiveSequence )
		{
			RefreshRaceTicker();
		}

		if ( raceEvent.IsPitEvent )
		{
			raceEvent.Cars[0].driver.DoPitStop();
		}

		raceEvent.StartPostEvent(raceEventUI, raceEvent.PostDuration);
	}

	/// <summary>
	/// With a wipe requested and a pre phase already shown, the sequence start waits for
	/// OnTransitionWipeInCompleted. Otherwise the view cuts to action at once and the sequence
	/// starts in this call.
	/// </summary>
	void Queue3DSequence( bool handleWipeTransition )
	{
		if ( handleWipeTransition )
		{
			if ( activeEvent.PreDuration > 0 )
			{
				transitionHelperUI.StartTransitionToAction();
				startSequenceOnWipeIn = true;
			}
			else
			{
				transitionHelperUI.ForceToAction();
				Start3DSequence();
			}
		}
		else
		{
			// we're probably jumping in and out of an auto sequence; to lazy to handle wipes; just start now
			Start3DSequence();
		}
	}

	/// <summary>
	/// Requires activeEvent with a Sequence and throws otherwise. Interactive non-pit sequences
	/// reset the action simulator with seed plus stage (seed 1000 at stage 3 gives 1003) and save
	/// the stage as started. Interactive pit sequences show the pitting UI instead. The completion
	/// callback is chosen by event type before the sequence is handed to trackSetup.
	/// </summary>
	void Start3DSequence()
	{
		skippingSequence = false;
		if ( activeEvent.Sequence == null )
		{
			throw new Exception( "Can't call Start3DSequence on an event without a sequence" );
		}

		if(activeEvent.Type == RaceEvent.EventType.InteractiveSequence)
		{
			if(ActiveSequenceIsPitting)
			{
				actionSimulator.ShowUI(false);

				if(pittingUI != null)
				{
					pittingUI.ShowUI(raceOrder.CurrentDriver.ActualPitTime);
				}
			}
			else
			{
				actionSimulator.Reset(playState.RaceWeekendSeed + playState.CurrentRaceStage, playState.EngineSensitivity, raceOrder.CurrentDriver);
				MarkRaceStageAsStarted();

				if(pittingUI != null)
				{
					pittingUI.HideUI();
				}
			}
		}
		else
		{
			actionSimulator.ShowUI(false);

			if(pittingUI != null)
			{
				pittingUI.HideUI();
			}
		}

		// The race ticker is hidden for the victory sequence and shown for all other events.
		ShowRaceTicker(activeEvent.Type != RaceEvent.EventType.Victory);

		// set some data
		actionSimulator.engineResponse.gearRatio = trackSetup.gearRatio;
		
		// The gear ratio is set first so the simulator attached here uses the current track setup.
		activeEvent.Sequence.SetSimulator( actionSimulator );

		if ( activeEvent.Type == RaceEvent.EventType.Victory )
		{
			activeEvent.Sequence.OnCompletion = OnVictorySequenceCompleted;
			// racePosition 0 adds the "hasWonRaces" tag outside tutorial mode; any other position
			// postpones the race-completion message until the transition to action completes.
			if ( playerDriver.racePosition == 0 )
			{
				if ( !gameState.InTutorialMode && Appoxee.instance != null )
				{
					Appoxee.instance.AddTag( "hasWonRaces" );
				}
			}
			else
			{
				notifyCompletionOnTransitionToAction = true;
			}
		}
		else
		{
			notifyCompletionOnTransitionToAction = false;
			activeEvent.Sequence.OnCompletion = OnSequenceCompleted;
		}


		// trackSetup plays the chosen sequence with this event's cars.
		trackSetup.ChangeActionSequence( activeEvent.Sequence, activeEvent.Cars );
		
		// With the debug HUD flag off, the overlays shown above are hidden again after the
		// sequence has started.
		if(!DebugScreen.s_enableHud)
		{
			ShowRaceTicker(false);
			actionSimulator.ShowUI(false);
			pittingUI.HideUI();
		}
	}

	/// <summary>
	/// Runs from the wipe-in callback while the screen is covered; passing nulls leaves the last
	/// rendered frame visible.
	/// </summary>
	void Stop3DSequence()
	{
		actionSimulator.Stop();

		if(pittingUI != null)
		{
			pittingUI.HideUI();
		}

		// leave the view on the last frame
		trackSetup.ChangeActionSequence( null, null );
	}

	/// <summary>
	/// Called when the wipe fully covers the screen. A pending start runs before a pending stop,
	/// and the ticker is rebuilt from the current order. An intro event then jumps to the start
	/// sequence, and a finished final sequence marks its stage complete before jumping to the
	/// victory sequence.
	/// </summary>
	void OnTransitionWipeInCompleted()
	{
		if( startSequenceOnWipeIn )
		{
			startSequenceOnWipeIn = false;
			Start3DSequence();
		}

		if ( stopSequenceOnWipeIn )
		{
			stopSequenceOnWipeIn = false;
			Stop3DSequence();
		}

		if(raceTicker != null)
		{
			raceTicker.RecacheDriverOrder(raceOrder);
			RefreshRaceTicker();
		}

		// Some events need some extra handling after the wipe-in is done
		if ( activeEvent != null )
		{
			if ( activeEvent.Type == RaceEvent.EventType.Intro )
			{
				// since we want the start sequence to play, and it hasn't been explicitly generated by the simulation
				// we keep ticking until it appears (should only be a tick or two; don't want to pre-emptively generate since that would disturb the flow of the simulation)
				JumpFromIntroToStartSequence();
			}
			else if ( activeEvent.IsFinalSequence && activeEvent.Sequence.IsFinished )
			{
				MarkRaceStageComplete();
				// we want the victory sequence to play, and it hasn't been explicitly generated by the simulation
				// we keep ticking until it appears (don't want to pre-emptively generate since that would disturb the flow of the simulation)
				JumpFromFinalSequenceToVictory();
			}
		}
	}

	/// <summary>
	/// Steps the simulation until the engine queues the start sequence event. It throws if that
	/// event is not found within 6 calls, since the check after a 7th call throws even when that
	/// call found it. Queued events ahead of it are discarded, and it is forced active without a
	/// wipe, which completes the intro event.
	/// </summary>
	void JumpFromIntroToStartSequence()
	{
		int elapsedSimTime = 0;
		const int kMaxSimulationTicksToLoad = 6;
		RaceEvent startRaceEvent;
		do
		{
			ProgressRaceSimulation();
			elapsedSimTime++;
			// Each call advances by the current frame's scaled delta time, not by one fixed tick,
			// so how many fixed ticks each step runs depends on the frame rate and playback rate.
			startRaceEvent = raceEventsToProcess.Find( raceEvent => raceEvent.Type == RaceEvent.EventType.InteractiveSequence && raceEvent.Sequence == trackSetup.startSequence );

			if ( elapsedSimTime > kMaxSimulationTicksToLoad )
			{
				throw new Exception( string.Format( "Failed to generate a start sequence within {0} ticks of starting the simulation", kMaxSimulationTicksToLoad ) );
			}
		}
		while ( startRaceEvent == null );

		while ( raceEventsToProcess.Count > 0 && raceEventsToProcess[0] != startRaceEvent )
		{
			raceEventsToProcess.RemoveAt( 0 );
		}

		MakeSequenceEventActive(startRaceEvent, false, true);
		// After the loop above the start event sits at index 0, so this removes exactly that
		// event.
		raceEventsToProcess.RemoveAt( 0 );
	}

	/// <summary>
	/// Same pattern as the intro jump, but it looks for any Victory event and allows up to 3000
	/// simulation steps before throwing.
	/// </summary>
	void JumpFromFinalSequenceToVictory()
	{
		const int kMaxSimulationTicksToLoad = 3000; // this is a meaningless end-condition
		int elapsedSimTime = 0;
		RaceEvent victoryRaceEvent;
		do
		{
			ProgressRaceSimulation();
			elapsedSimTime++;
			victoryRaceEvent = raceEventsToProcess.Find( raceEvent => raceEvent.Type == RaceEvent.EventType.Victory );

			if ( elapsedSimTime > kMaxSimulationTicksToLoad )
			{
				throw new Exception( string.Format( "Failed to generate a victory sequence within {0} ticks of the final sequence the simulation", kMaxSimulationTicksToLoad ) );
			}
		}
		while ( victoryRaceEvent == null );

		while ( raceEventsToProcess.Count > 0 && raceEventsToProcess[0] != victoryRaceEvent )
		{
			raceEventsToProcess.RemoveAt( 0 );
		}

		MakeSequenceEventActive(victoryRaceEvent, false, true);
		raceEventsToProcess.RemoveAt(0);
	}

	/// <summary>
	/// Completion handling by type: interactive pit sequences restore the race display, other
	/// interactive sequences except the final one mark their stage complete (the final one is
	/// marked in the wipe-in handler), non-interactive pits stop the pitting display, and an
	/// unanswered caution prompt counts as declined. activeEvent is cleared before the green-flag
	/// cleanup runs.
	/// </summary>
	void OnRaceEventComplete( RaceEvent raceEvent )
	{
		RaceEvent completedEvent = raceEvent;

		if(completedEvent.Type == RaceEvent.EventType.InteractiveSequence)
		{
			if(completedEvent.IsPitEvent)
			{
				overviewUI.RevertToRaceDisplay();
			}
			else if(!raceEvent.IsFinalSequence)
			{
				MarkRaceStageComplete();
			}
		}
		else if(completedEvent.Type == RaceEvent.EventType.NonInteractivePit)
		{
			HandleNonInteractivePitComplete();
		}
		else if(completedEvent.Type == RaceEvent.EventType.CautionPitDecisionNeeded)
		{
			HandleCautionPitDecisionIgnored();
		}

		activeEvent = null;

		if(completedEvent.Type == RaceEvent.EventType.GreenFlag)
		{
			HandleGreenFlagComplete();
		}
	}

	/// <summary>
	/// Only an intro event that has a sequence can be skipped.
	/// </summary>
	public bool CurrentSequenceIsSkippable
	{
		get
		{
			if( ActiveSequence != null && activeEvent.Type == RaceEvent.EventType.Intro )
			{
				return true;
			}
			
			return false;
		}
	}

	/// <summary>
	/// Resets time scale to normal, reports an interactive sequence as successful with the value 3,
	/// cuts to action, then completes the sequence as if it had finished. The stop happens on the
	/// next wipe-in.
	/// </summary>
	public void SkipSequence()
	{
		if( activeEvent != null && !skippingSequence)
		{
			Time.timeScale = 1f;
			skippingSequence = true;
			if(activeEvent.Sequence != null && activeEvent.Type == RaceEvent.EventType.InteractiveSequence)
			{
				raceSimulation.OnInteractiveSequenceResultDetermined( activeEvent, true, 3 );
			}

			transitionHelperUI.ForceToAction();

			OnSequenceCompleted();
		}
	}

	/// <summary>
	/// Saves play state and simulation state together, so a resumed race sees this stage as
	/// started; SetupRaceInProgress reads that to decide whether the stage finished.
	/// </summary>
	void MarkRaceStageAsStarted()
	{
		playState.MarkCurrentRaceStageAsStarted();
		playState.Save( keyStore );
		simulationState.SaveToPrefs(keyStore, playState.PrefsKeyPrefix);
	}

	/// <summary>
	/// Callback wired in Start from actionSimulator. For a non-pit active sequence the result goes
	/// to the simulation, and it is recorded only if the event's stage matches the current stage.
	/// The sequence then learns its success and the event's post text is rebuilt from it.
	/// </summary>
	void OnRaceResultDetermined( bool success, int result )
	{
		if ( AnEventIsActive && !ActiveSequenceIsPitting )
		{
			raceSimulation.OnInteractiveSequenceResultDetermined(activeEvent, success, result);

			// super insanity
			if ( activeEvent.StageIndex != playState.CurrentRaceStage )
			{
				DebugOut.LogWarning( string.Format( "Somehow completing a sequence for a stage other than the current one: (Completing {0} instead of {1}",
					activeEvent.StageIndex, playState.CurrentRaceStage ) );
			}
			else
			{
				playState.RecordResultForCurrentRaceStage( result );
			}
		}
		else if ( !AnEventIsActive )
		{
		}

		if ( ActiveSequence != null )
		{
			ActiveSequence.MarkAsSuccessful( success );
			if ( activeEvent != null )
			{
				activeEvent.ModifyPostDescription( raceSimulation.PostSequenceDescription( ActiveSequence, activeEvent.RandomDescriptionIndex, success, activeEvent.Cars ) );
			}
			else
			{
				DebugOut.LogWarning( string.Format( "Unexpected state: ActiveSequence = {0} but no current race event", ActiveSequence.name ) );
			}
		}
	}

	void ShowRaceTicker( bool showTicker )
	{
		if(raceTicker != null)
		{
			raceTicker.gameObject.SetActive( showTicker );
		}
	}

	/// <summary>
	/// Deferred through Invoke by method name, so renaming NotifyRaceCompletion breaks this call
	/// without a compile error.
	/// </summary>
	void OnVictorySequenceCompleted()
	{
		Invoke( "NotifyRaceCompletion", 0.001f );
	}

	/// <summary>
	/// Queues the 3D stop for the next wipe-in. Intro and final sequences force a transition back
	/// to action so the wipe-in handler can jump to the next sequence; all others wipe back to the
	/// overview.
	/// </summary>
	void OnSequenceCompleted()
	{
		stopSequenceOnWipeIn = true;

		ShowRaceTicker( true );

		if ( activeEvent.Type == RaceEvent.EventType.Intro || activeEvent.IsFinalSequence )
		{
			transitionHelperUI.ForceTransitionToAction();
		}
		else
		{
			transitionHelperUI.StartTransitionToOverview();
		}
	}

	/// <summary>
	/// Pit sequences are not race stages, so they never advance or save the stage counter.
	/// </summary>
	public void MarkRaceStageComplete()
	{
		if(!ActiveSequenceIsPitting)
		{
			playState.MarkCurrentRaceStageAsCompleted();
			playState.Save();
		}
	}

	void NotifyRaceCompletion()
	{
		if ( !notifiedRaceCompletion )
		{
			notifiedRaceCompletion = true;
			if ( target != null )
			{
				target.SendMessage( onRaceCompleteMessage );
			}
		}
	}

	/// <summary>
	/// Subscribes only if transitionHelperUI is assigned; Start throws afterwards when it is
	/// missing.
	/// </summary>
	void Awake()
	{
		if(transitionHelperUI != null)
		{
			transitionHelperUI.OnTransitionToOverviewComplete += OnTransitionToOverviewCompleted;
			transitionHelperUI.OnTransitionToActionComplete += OnTransitionToActionCompleted;
			transitionHelperUI.OnWipeInComplete += OnTransitionWipeInCompleted;
		}
	}

	/// <summary>
	/// The first tutorial popup takes precedence; the tutorial 3 line is tried only when that call
	/// returns false and tutorial 3 is at phase 0.
	/// </summary>
	void TriggerNextOverviewTutorial()
	{
		if(Game.TriggerTutorialPopupWithLines("TUTORIAL1_A", kOverviewTutorialOptions))
		{
			// Don't do anything else
		}
		else if(IsInTutorialPhase(kTutorial3, 0))
		{
			Game.TriggerTutorialPopupWithLines("TUTORIAL3_G", kOverviewTutorialOptions);
		}
	}

	/// <summary>
	/// An event still in its sequence phase is switched to a zero-length in-progress phase, so its
	/// next Update moves it to the post phase.
	/// </summary>
	void OnTransitionToOverviewCompleted()
	{
		TriggerNextOverviewTutorial();

		trackSetup.StopActionSequences();

		if ( activeEvent != null && activeEvent.SequenceEventInProgress )
		{
			activeEvent.SetEventInProgress( raceEventUI, 0f );
		}
		overviewUI.OnVisible();
	}
	
	/// <summary>
	/// Sends the deferred completion message for a victory without a first place.
	/// </summary>
	void OnTransitionToActionCompleted()
	{
		if ( notifyCompletionOnTransitionToAction )
		{
			notifyCompletionOnTransitionToAction = false;
			NotifyRaceCompletion();
		}

		if ( actionSimulator )
		{
			actionSimulator.ScreenTransitionFullyOff();
		}
	}
	#endregion

	#region Pitting / Caution Handling
	/// <summary>
	/// Only a driver still running can pit. During a caution prompt, pitting answers the prompt;
	/// otherwise it orders a voluntary pit.
	/// </summary>
	public void TriggerPitting()
	{
		if(playerDriver.stillRunning)
		{
			if ( WaitingForCautionPitDecision )
			{
				// wave you flag goodbye...
				HandleCautionPitDecision();
			}
			else
			{
				playerDriver.OrderToPit(playState.RaceWeekendSeed, DriverState.PitReason.PR_Voluntary);
			}
		}
	}
	#endregion

	#region Playback Speed
	/// <summary>
	/// Upper clamp for playback rates; it is set only in Start when a profile exists.
	/// </summary>
	int MaxPlaybackRate
	{
		get;
		set;
	}

	/// <summary>
	/// Halves the rate and unpauses, for example 8 to 4; from 1 the result 0 clamps back to 1.
	/// </summary>
	public void SlowPlayback()
	{
		if(SpeedControlsLocked)
		{
			return;
		}

		paused = false;
		playbackRate = Mathf.Clamp( playbackRate / 2, 1, MaxPlaybackRate );
	}

	/// <summary>
	/// Doubles the rate and unpauses, for example 32 to 64, which clamps to 32 without debugUI. The
	/// map-mode speed tutorial fires once, the first time the rate passes 4.
	/// </summary>
	public void SpeedPlayback()
	{
		if(SpeedControlsLocked)
		{
			return;
		}

		paused = false;
		playbackRate = Mathf.Clamp( playbackRate * 2, 1, MaxPlaybackRate );


		if(!triggeredFastPlaybackTutorial && playbackRate > 4 && overviewUI.InMapMode)
		{
			triggeredFastPlaybackTutorial = true;
			Game.TriggerTutorialPopupWithLines("RACEMAPTIME_TUTORIAL", kOverviewTutorialOptions);
		}
	}

	/// <summary>
	/// The static multiplier for the default rate 8, which is 32.
	/// </summary>
	public static float DefaultPlaybackMultiplier
	{
		get { return PlaybackMultiplierForRate( kDefaultPlaybackRate ); }
	}

	public int PlaybackRate { get { return playbackRate; } }

	/// <summary>
	/// Speed changes are blocked while a caution pit decision or a non-interactive pit timer is
	/// active.
	/// </summary>
	public bool SpeedControlsLocked
	{
		get
		{
			return WaitingForCautionPitDecision || ShowingNonInteractivePitTimer;
		}
	}
	#endregion

	#region Time Flow
	/// <summary>
	/// True for an explicit pause, an overview playback pause, or while waiting for a tutorial
	/// phase; TickRaceSimulation checks it before advancing events or the simulation.
	/// </summary>
	public bool Paused
	{
		get {
			if(paused)
			{
				return true;
			}
			if(overviewUI.PlaybackState == OverviewUI.Playback.Paused)
			{
				return true;
			}

			if(PausedBecauseTutorialPhaseIsNotRight)
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Paused for a reason other than the player's explicit pause.
	/// </summary>
	public bool ImplicitlyPaused
	{
		get { return Paused && !paused; }
	}

	public bool ExplicitlyPaused
	{
		get { return paused; }
	}
	
	/// <summary>
	/// Resolves in priority order: clear the explicit pause, else restart a paused overview
	/// playback, else skip the current skippable event, else pause explicitly.
	/// </summary>
	public void TogglePausePlayback()
	{
		if(paused)
		{
			overviewUI.flashPauseButton = false;
			paused = false;
		}
		else if(overviewUI.PlaybackState == OverviewUI.Playback.Paused)
		{
			overviewUI.flashPauseButton = false;
			overviewUI.ForcePlaybackRestart();
		}
		else if(activeEvent != null && InSkippableEvent)
		{
			forceSkipEvent = true;
		}
		else
		{
			paused = true;
		}
	}	
	#endregion

	/// <summary>
	/// The pause argument is not read, so both leaving and returning to the app leave playback
	/// explicitly paused with the pause button flashing.
	/// </summary>
	void OnApplicationPause( bool pause )
	{
		paused = true;

		if(overviewUI != null)
		{
			overviewUI.flashPauseButton = true;
		}
	}

	#region Simulation Handling
	/// <summary>
	/// Does nothing until the simulation is running. With an active event, that event is advanced
	/// by frame time unless paused. With none, queued events are drained first, and only an empty
	/// queue lets an unpaused simulation advance. A shown but unacknowledged fuel-rewind prompt
	/// blocks both.
	/// </summary>
	void TickRaceSimulation()
	{
		if ( raceSimulation == null || !raceSimulation.IsRunning )
		{
			return;
		}

		if ( AnEventIsActive )
		{
			// don't tick the event if we're in the middle of a pause
			if ( !Paused || ActiveEventShouldBeTickedWhilePaused )
			{
				float timePeriod = Time.deltaTime;

				if ( InSkippableEvent )
				{
					// Skippable events run at the playback rate clamped into the default-to-max
					// range: rate 2 becomes 8 for a 32x multiplier, and rate 64 gives 2048x.
					timePeriod *= PlaybackMultiplierForRate( Mathf.Clamp( playbackRate, kDefaultPlaybackRate, MaxPlaybackRate ) );
				}

				// super hack for catching victory sequences in skip-to-victory situations (where the game isn't sufficiently fast-forwarded)
				if ( forceSkipEvent )
				{
					forceSkipEvent = false;
					// force the change to post-phase, and avoid making an event live and ticking the default behavior
					activeEvent.Update( activeEvent.TimeRemaining );
					ProgressEvent();
				}
				else
				if ( activeEvent.Update( timePeriod ) )
				{
					ProgressEvent();
				}
			}

			if ( overviewUI.gameObject.activeInHierarchy )
			{
				overviewUI.SyncChildren();
			}
		}
		else
		{
			// AnEventIsActive is false; either between sequences, processing race events, or waiting for a new result
			if ( !ForcedPitRewindPromptIsActive )
			{
				// Queued events are handled before new ticks, so an event that becomes active
				// halts simulation progress until it completes.
				if ( raceEventsToProcess.Count > 0 )
				{
					ProcessRaceEvents();
				}
				else
				{
					if ( !Paused )
					{
						ProgressRaceSimulation();
					}
					else
					{
						overviewUI.SyncChildren();
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps playback rate to time multiplier: 1, 2, 4, 8, 16, 32, 64 give 1, 4, 16, 32, 128, 1024,
	/// 2048; any other rate falls to 128.
	/// </summary>
	static float PlaybackMultiplierForRate( int _playbackRate )
	{
		switch ( _playbackRate )
		{
			case 1: return 1;
			case 2: return 4;
			case 4: return 16;
			case 8: return 32;
			case 16:
			default: return 128;
			case 32: return 1024;
			case 64: return 2048;
		}
	}

	float PlayTimeElapsed()
	{
		return Time.deltaTime * PlaybackMultiplierForRate( playbackRate );
	}

	/// <summary>
	/// nominalSimulationRate is 1, so race time equals scaled play time.
	/// </summary>
	float RaceTimeElapsed()
	{
		return PlayTimeElapsed() * nominalSimulationRate;
	}

	/// <summary>
	/// Uses no energy under caution. Otherwise energy drains in proportion to scaled time, for
	/// example 0.64 units at 0.5 per second uses 0.32. On depletion the player's driver is forced
	/// to low aggression.
	/// </summary>
	void UpdateEnergyUsage( float timePeriod )
	{
		// For now assuming that we don't drain energy during cautions; can change later
		if ( raceSimulation.UnderCaution )
			return;

		float energyUsed = timePeriod * raceOrder.CurrentDriver.EnergyUsagePerSecond( profile.energyMechanics );

		profile.UseEnergy( energyUsed );

		// The energy remaining could run out at any point in the simualaton (which is pretty loosely tied to time)
		// since it'll happen pretty rarely, and its not a "important" event for the game design/aesthetic, we can just kick drivers into "normal"
		// aggression at the time the race is advanced
		if ( profile.energyRemaining < float.Epsilon )
		{
			// The popup is pushed only when the driver was not already on low aggression, so later
			// frames after depletion do not push it again.
			if ( !raceOrder.CurrentDriver.StrategyIncludes( DriverState.Strategy.AggressionLow ) )
			{
				frontEnd.PushPopup( "EnergyOutPopup" );
			}
			raceOrder.CurrentDriver.SetAggressionStrategy( DriverState.Strategy.AggressionLow );
		}
	}

	/// <summary>
	/// Charges energy for the full scaled period, then runs whole fixed ticks and queues their
	/// events. It stops early, dropping leftover time, once the queue holds an event that will
	/// become active. Order, ticker and overview refresh only when at least one tick ran.
	/// </summary>
	void ProgressRaceSimulation()
	{
		float timePeriod = RaceTimeElapsed();
		int ticksInPeriod = 0;

		bool wasUnderCaution = raceSimulation.UnderCaution;

		UpdateEnergyUsage( timePeriod );

		// Example: a 0.02 s frame at rate 8 adds 0.64; with nothing left over that gives 10 ticks
		// of 0.0625 and carries 0.015. The comparison is strictly greater, so exactly 0.0625 waits
		// for the next frame.
		simulationTickRemaining += timePeriod;

		// Spin the simulation until we've played everything we need to; this isn't strictly necessary; we could just use Time.smoothDeltaTime and get similar results;
		// this way prevents us from doing the weird chopping/skipping with the race time that may otherwise occur
		while ( simulationTickRemaining > fixedSimulationTickLength )
		{
			simulationTickRemaining -= fixedSimulationTickLength;

			ticksInPeriod++;

			raceEventsToProcess.AddRange( raceSimulation.TickSimulation( fixedSimulationTickLength, playState.RaceWeekendSeed ) );

			// Here, we'd like to confirm that the simulation hasn't generated any events that would make them the active one
			// eg: mid pit stop, emergency; pit menu; big race event
			// if an event would be made active, we're done accumulating simulation ticks until that event is finshed;
			// additionally, we should make the current accumulated ticks 0 so that we don't skip ahead through events that should be shown as things happen
			foreach ( RaceEvent nextEvent in raceEventsToProcess )
			{
				// The whole queue is scanned, including events kept from earlier ticks, and one
				// match is enough to stop this frame's ticking.
				if ( EventWillBeMadeActive( nextEvent ) )
				{
					simulationTickRemaining = 0;
					break;
				}
			}
		}

		if ( ticksInPeriod > 0 )
		{
			// When a caution ends, the text timer restarts, so text events face the full interest
			// threshold again.
			if ( wasUnderCaution && !raceSimulation.UnderCaution )
			{
				ResetLastTextEventPresentedTimer();
			}

			if ( raceOrder != null )
			{
				raceOrder.DeriveFromSimulationState( simulationState );
			}
			// Runs after the order is derived, so the fuel-forced pit check sees this tick's
			// state.
			HandleForcedPitRewind();
			raceEventUI.UpdateDriverList();

			overviewUI.SyncChildren();

			RefreshRaceTicker();
		}
	}

	bool ForcedPitRewindPromptIsActive
	{
		get
		{
			return shownForcedPitRewindPrompt && !acknowledgedForcedPitRewindPrompt;
		}
	}

	/// <summary>
	/// Shows the rewind prompt once per fuel-forced pit. Both flags reset as soon as the driver is
	/// no longer forced, so a later forced pit prompts again.
	/// </summary>
	void HandleForcedPitRewind()
	{
		if ( playerDriver.IsBeingForcedToPitDueToFuel )
		{
			if ( !shownForcedPitRewindPrompt )
			{
				shownForcedPitRewindPrompt = true;
				acknowledgedForcedPitRewindPrompt = false;

				RewindConfirmPopup popup = RewindConfirmPopup.FindInstance( frontEnd );
				if ( popup != null )
				{
					popup.Activate( "OVERVIEW_FUELOUT_REWIND_TITLE", "OVERVIEW_FUELOUT_REWIND_PROMPT", profile,
							OnForcedPitRewindConfirmed, OnForcedPitRewindCancelled );
				}
				else
				{
					DebugOut.LogError( "Could not find a RewindConfirmPopup to use" );
				}
			}
		}
		else
		{
			shownForcedPitRewindPrompt = false;
			acknowledgedForcedPitRewindPrompt = false;
		}
	}

	/// <summary>
	/// Accepting cancels the tow back to the pits, turns the stop into a voluntary one, and
	/// consumes a rewind from the profile.
	/// </summary>
	void OnForcedPitRewindConfirmed()
	{
		acknowledgedForcedPitRewindPrompt = true;

		playerDriver.StopTowingBackToPits();
		playerDriver.pitReason = DriverState.PitReason.PR_Voluntary;

		if ( profile != null )
		{
			profile.UseRewind();
		}
	}

	void OnForcedPitRewindCancelled()
	{
		// IF we ignore the prompt, its assumed that we're cool with the fuel out penalty
		acknowledgedForcedPitRewindPrompt = true;
	}
	#endregion
	
	#region Event processing
	/// <summary>
	/// Covers the types that ProcessRaceEvents activates and returns on, which
	/// ProgressRaceSimulation uses to stop ticking as soon as one is queued.
	/// </summary>
	bool EventWillBeMadeActive(RaceEvent raceEvent)
	{
		return raceEvent.Type == RaceEvent.EventType.CautionPitDecisionNeeded //always prioritise a caution needing the player to make a decision
			|| raceEvent.Type == RaceEvent.EventType.NonInteractivePit
			|| raceEvent.Type == RaceEvent.EventType.GreenFlag
			|| raceEvent.CausedCaution
			|| raceEvent.HasSequence;
	}

	/// <summary>
	/// Drains the queue front to back and returns at the first event that becomes active, leaving
	/// the rest for later frames. The branch order decides precedence, so a green flag that also
	/// caused a caution is handled as a green flag. A DNF shows its text without becoming active.
	/// Text descriptions that fail the throttle, and any other types, are dropped.
	/// </summary>
	void ProcessRaceEvents()
	{
		while ( raceEventsToProcess.Count > 0 )
		{
			RaceEvent raceEvent = raceEventsToProcess[0];

			raceEventsToProcess.RemoveAt( 0 );

			if ( raceEvent.Type == RaceEvent.EventType.PlayerWentDNF )
			{
				HandleDNF();
				PresentTextEvent( raceEvent, false, raceEvent.DuringDuration, raceEvent.DuringDuration ); // just show the damage message; don't change the active race event
			}
			else if ( raceEvent.Type == RaceEvent.EventType.GreenFlag )
			{
				HandleGreenFlag( raceEvent );
				return;
			}
			else if ( raceEvent.Type == RaceEvent.EventType.NonInteractivePit )
			{
				HandleNonInteractivePit( raceEvent );
				return; // always make any notification events active - they should appear at the time they're handled
			}
			else if ( raceEvent.Type == RaceEvent.EventType.CautionPitDecisionNeeded )
			{
				HandleCautionPitDecisionNeeded( raceEvent );
				return; // Always appear NOW
			}
			else if ( raceEvent.CausedCaution )
			{
				HandleCautionEvent( raceEvent );
				return; // always make caution events active; for the players pit decisions
			}
			else if ( !disableInteractivity && raceEvent.HasSequence )
			{
				MakeEventActive( raceEvent, false );
				return; // always make events with sequences active
			}
			else
			{
				// some events can't be presented directly; for the text events, we check to see if the delay has passed; else we discard it
				if( raceEvent.Type == RaceEvent.EventType.TextDescription && ShouldPresentEvent( raceEvent ) )
				{
					PresentTextEvent( raceEvent, false );
				}
			}
		}
	}

	/// <summary>
	/// Minimum interest at full wait, rising with speed: rate 1 gives 0, 2 gives 1, 4 or 8 give 2,
	/// 16 and any other rate give 3.
	/// </summary>
	int TextEventPriorityThreshold
	{
		get
		{
			switch(playbackRate)
			{
			case 1: return 0;
			case 2: return 1;
			case 4:
			case 8: return 2;
			case 16:
			default: return 3;
			}
		}
	}
	TimeSpan TimeBeforeAllowingMessagesOfPriority( int priority )
	{
		switch( priority )
		{
		case 0: return kTimeBeforeAllowingMessagesOfPriority0;
		case 1: return kTimeBeforeAllowingMessagesOfPriority1;
		case 2: return kTimeBeforeAllowingMessagesOfPriority2;
		case 3: return kTimeBeforeAllowingMessagesOfPriority3;
		default: return kImmediate;
		}
	}
	/// <summary>
	/// Lowers the threshold one step each time the elapsed time exceeds that step's wait. At rate
	/// 16 with 1.5 s elapsed: 3 drops to 2 (0.5 s), 2 drops to 1 (1 s), and stays at 1 because 2 s
	/// is not below 1.5 s. A negative elapsed time keeps the full threshold.
	/// </summary>
	int TextEventPriorityThresholdAfterTime( TimeSpan timeSinceLastPresentation )
	{
		int threshold = TextEventPriorityThreshold;
		while( threshold > 0 && TimeBeforeAllowingMessagesOfPriority( threshold ) < timeSinceLastPresentation )
		{
			threshold--;
		}
		return threshold;
	}

	void ResetLastTextEventPresentedTimer()
	{
		timeLastTextEventFinishedPresenting = DateTime.Now;
	}

	void PresentTextEvent( RaceEvent raceEvent, bool darkBackdrop )
	{
		PresentTextEvent(raceEvent, darkBackdrop, raceEventUI.textEventDuration, raceEventUI.textEventMinimumDisplayDuration);
	}

	/// <summary>
	/// The minimum display duration is floored to milliseconds, so 2.5 s gives 2500 ms after now,
	/// and the throttle measures from that point.
	/// </summary>
	void PresentTextEvent( RaceEvent raceEvent, bool darkBackdrop, float eventDuration, float minimumDisplayDuration )
	{
		lastPresentedTextEvent = raceEvent;
		timeLastTextEventFinishedPresenting = DateTime.Now + new TimeSpan(0, 0, 0, 0, Mathf.FloorToInt( minimumDisplayDuration * 1000 ) );
		raceEvent.ProcessTextEvent2(raceEventUI, eventDuration, darkBackdrop);
	}

	/// <summary>
	/// Forced active, so any current event completes first and its type handlers run.
	/// </summary>
	void MakeNotificationEventActive( RaceEvent raceEvent )
	{
		ActivateEvent( raceEvent, true );

		raceEvent.ProcessNotificationEvent(raceEventUI, raceEvent.DuringDuration);
	}

	/// <summary>
	/// Drops a text event while the previous text is within its minimum display time. Otherwise it
	/// compares interest with the threshold for the time since the last text finished. Example at
	/// rate 8: the threshold starts at 2, and after 1.2 s it falls to 1 because 1 s is below 1.2 s,
	/// so an event with interest 1 is shown.
	/// </summary>
	bool ShouldPresentEvent( RaceEvent raceEvent )
	{
		if ( raceEvent.CausedCaution )
		{
			return true; // yellows always show if they aren't dropped due to processing speed
		}

		if ( !CanPresentNextTextEvent )
		{
			if ( debugTextEventThresholding )
			{
				if ( !raceEventUI.CurrentlyDisplayingSomething || raceEvent.InterestLevel > lastPresentedTextEvent.InterestLevel )
				{
					DebugOut.Log( string.Format( "Discarding {0}; with interest {1}, still displaying {2}/{3}",
						raceEvent.ToString(), raceEvent.InterestLevel, lastPresentedTextEvent.ToString(), lastPresentedTextEvent.InterestLevel ) );
				}
			}

			return false;
		}

		// the longer an event has to wait to be presented to the user, the less intersted we are in throttling by event quality;
		// when a low quality event sits waiting for its turn to be presented, effectively our threshold needs to drop

		DateTime currentTime = DateTime.Now;
		TimeSpan timeSinceLastPresentation = currentTime - timeLastTextEventFinishedPresenting;
		int effectiveInterestThreshold = TextEventPriorityThresholdAfterTime( timeSinceLastPresentation );

		if ( raceEvent.InterestLevel >= effectiveInterestThreshold )
		{
			if ( debugTextEventThresholding && raceEvent.InterestLevel < TextEventPriorityThreshold )
			{
				DebugOut.Log( string.Format( "Dropped threshold to {1} rather than stay static, showing {0}", raceEvent.ToString(), raceEvent.InterestLevel ) );
			}
			return true;
		}

		if ( debugTextEventThresholding )
		{
			DebugOut.Log( string.Format( "Discarding {0} ; below threshold of {1}, {2} after last presentation finished", raceEvent.ToString(), effectiveInterestThreshold, timeSinceLastPresentation ) );
		}

		return false;
	}

	/// <summary>
	/// With forceActive the current event completes first through OnRaceEventComplete; without it
	/// the error is logged and the current event is replaced anyway.
	/// </summary>
	void ActivateEvent( RaceEvent raceEvent, bool forceActive )
	{
		if ( activeEvent != null )
		{
			if ( forceActive )
			{
				OnRaceEventComplete( activeEvent );
			}
			else
			{
				DebugOut.LogError( "Trying to make a second event active" );
			}
		}

		activeEvent = raceEvent;
	}

	/// <summary>
	/// Skips the pre phase and goes straight into the sequence; inStartEvent is set when the
	/// sequence is the engine-start or intro sequence.
	/// </summary>
	void MakeSequenceEventActive( RaceEvent raceEvent, bool handleWipeTransition, bool forceActive )
	{
		raceSimulation.inStartEvent = raceEvent.Sequence == trackSetup.engineStartSequence || raceEvent.Sequence == trackSetup.introSequence;
		ActivateEvent( raceEvent, forceActive );
		// effectively a hack
		raceEvent.SetSequenceEventInProgress( raceEventUI );
		Queue3DSequence( handleWipeTransition );
	}

	/// <summary>
	/// Runs the full phase sequence from StartEvent, so the pre phase and any wipe apply.
	/// </summary>
	void MakeEventActive( RaceEvent raceEvent, bool forceActive )
	{
		raceSimulation.inStartEvent = raceEvent.Sequence == trackSetup.engineStartSequence || raceEvent.Sequence == trackSetup.introSequence;
		ActivateEvent( raceEvent, forceActive );

		StartEvent( raceEvent );
	}

	/// <summary>
	/// The same duration is used for display and for the minimum, so the throttle waits for the
	/// whole text.
	/// </summary>
	void MakeTextEventActive( RaceEvent raceEvent, bool forceActive, bool darkBackdrop, float duration )
	{
		ActivateEvent(raceEvent, forceActive);
		PresentTextEvent(raceEvent, darkBackdrop, duration, duration);
	}

	bool AnEventIsActive
	{
		get
		{
			return ( activeEvent != null );
		}
	}

	bool CurrentlyShowingSequenceEvent
	{
		get
		{
			return ( activeEvent != null && activeEvent.HasSequence );
		}
	}

	void HandleDNF()
	{
		Game.TriggerTutorialPopupWithLines("TUTORIAL_DAMAGE_ONDNF", kOverviewTutorialOptions);
	}

	/// <summary>
	/// Forced active so the pit timer shows at once; HandleNonInteractivePitComplete undoes the
	/// display when the event completes.
	/// </summary>
	void HandleNonInteractivePit( RaceEvent raceEvent )
	{
		MakeEventActive( raceEvent, true );
		overviewUI.StartShowingPitting();
	}

	void HandleNonInteractivePitComplete()
	{
		overviewUI.StopShowingPitting();
		overviewUI.RevertToRaceDisplay();
	}

	public bool ShowingNonInteractivePitTimer
	{
		get
		{
			return activeEvent != null && activeEvent.Type == RaceEvent.EventType.NonInteractivePit;
		}
	}

	public bool WaitingForCautionPitDecision
	{
		get
		{
			return activeEvent != null && activeEvent.Type == RaceEvent.EventType.CautionPitDecisionNeeded;
		}
	}

	bool ActiveEventShouldBeTickedWhilePaused
	{
		get { return false; }
	}

	/// <summary>
	/// The caution text stays active for PostDuration with no dark backdrop; while it is active,
	/// InSkippableEvent lets the pause button skip it.
	/// </summary>
	void HandleCautionEvent( RaceEvent raceEvent )
	{
		MakeTextEventActive( raceEvent, true, false, raceEvent.PostDuration );

		overviewUI.SyncChildren();
	}

	void HandleCautionPitDecisionNeeded( RaceEvent raceEvent )
	{
		MakeNotificationEventActive( raceEvent );

		overviewUI.StartShowingCaution( raceEvent );
	}

	/// <summary>
	/// activeEvent is cleared directly, without OnRaceEventComplete, so the declined-caution path
	/// does not run. The overview switches to pitting if a pit has already succeeded, otherwise it
	/// just drops the caution display.
	/// </summary>
	void HandleCautionPitDecision()
	{
		playerDriver.OrderToPit( playState.RaceWeekendSeed, DriverState.PitReason.PR_Voluntary );
		activeEvent = null;

		if ( simulationState.successfulPitCount > 0 )
		{
			overviewUI.StartShowingPitting();
		}
		else
		{
			overviewUI.StopShowingCaution();
		}
	}

	void HandleCautionPitDecisionIgnored()
	{
		CautionPitDecisionDeclined();
	}

	// this exists since the tutorial triggers no really matter what (the player pits or not),
	// and HandleCautionPitDecisionIgnored doesn't always get called when the player decides to pit
	public void CautionPitDecisionDeclined()
	{
		// After the caution display stops, the advice popup fires only if the car would have
		// gained from pitting: integrity under 75, fuel under 50, or any wheel under 75. The event
		// is then cleared.
		overviewUI.StopShowingCaution();

		// don't prompt on taking a risk that paid off in the end
		if ( playerDriver.carIntegrity < 75 || playerDriver.fuelRemaining < 50 || playerDriver.LowestWheelIntegrity() < 75 )
		{
			Game.TriggerTutorialPopupWithLines("TUTORIAL_CAUTIONPIT", kOverviewTutorialOptions);
		}

		activeEvent = null;
	}

	/// <summary>
	/// Shown with a dark backdrop for PostDuration; on completion HandleGreenFlagComplete clears
	/// the text.
	/// </summary>
	void HandleGreenFlag( RaceEvent raceEvent )
	{
		MakeTextEventActive( raceEvent, true, true, raceEvent.PostDuration );

		overviewUI.SyncChildren();
	}

	void HandleGreenFlagComplete()
	{
		raceEventUI.ClearText();
		overviewUI.SyncChildren();
	}

	public bool ShowingGreenFlag
	{
		get
		{
			return activeEvent != null && activeEvent.Type == RaceEvent.EventType.GreenFlag;
		}
	}

	public bool ShowingYellowFlag
	{
		get
		{
			return activeEvent != null && activeEvent.CausedCaution;
		}
	}

	/// <summary>
	/// These events tick at least at the default rate and can be skipped through
	/// TogglePausePlayback.
	/// </summary>
	public bool InSkippableEvent
	{
		get
		{
			return ShowingYellowFlag || ShowingGreenFlag || ShowingNonInteractivePitTimer;
		}
	}
	#endregion Interaction

	/// <summary>
	/// Opens the add-energy popup with a null argument.
	/// </summary>
	public void OnAddEnergyButton()
	{
		Game.ShowAddEnergyPopup(null);
	}

	#region Tutorial

	/// <summary>
	/// Tutorial indices compared with TutorialIndex; phase constants are compared with &lt; in the
	/// pause and reached checks, so their numeric order is the tutorial's order.
	/// </summary>
	public const int kTutorial1 = 0;
	public const int kTutorial2 = 1;
	public const int kTutorial3 = 2;

	public const int kTutorial1Intro = 0;
	public const int kTutorial1WaitingForPlaybackSpeedChange = 1;
	public const int kTutorial1PlaybackSpeedChanged = 2;
	public const int kTutorial1HighlightingTactics = 5;
	public const int kTutorial1ViewingTactics = 6;
	public const int kTutorial1ChangeFuelTactic = 7;
	public const int kTutorial1ChangeTiresTactic = 8;
	public const int kTutorial1TacticsChanged = 9;
	public const int kTutorial1WaitingToGoAllOut = 10;
	public const int kTutorial1GoneAllOut = 11;

	public const int kTutorial2Intro = 0;
	public const int kTutorial2WaitingForFuelTacticChange = 1;
	public const int kTutorial2BadTacticChoice = 2;
	public const int kTutorial2WaitingForLowFuel = 3;
	public const int kTutorial2WaitingForPitDecisions = 4;
	public const int kTutorial2WaitingForPitOrdered = 5;
	public const int kTutorial2WaitingForPit = 6;
	public const int kTutorial2WaitingForOutOfPits = 7;
	public const int kTutorial2WaitingForAggressiveTactics = 8;
	public const int kTutorial2UsingAggressiveTactics = 9;
	public const int kTutorial2AfterWarningAboutDamage = 10;

	/// <summary>
	/// Null when there is no play state, no requested tutorial, or the requested tutorial is
	/// already completed; tutorial logic is skipped in all three cases.
	/// </summary>
	int? TutorialIndex
	{
		get
		{
			if (playState == null)
			{
				return null;
			}

			int? tutorialRequested = playState.TutorialInProgress;
			if (tutorialRequested == null || playState.TutorialAlreadyCompleted(tutorialRequested.Value))
			{
				return null;
			}

			return tutorialRequested;
		}
	}

	public int TutorialPhase
	{
		get;
		private set;
	}

	/// <summary>
	/// While set and the current phase is below it, Paused is true. It is only replaced or cleared
	/// by setup, so a phase moving backwards below it pauses play again.
	/// </summary>
	public int? WaitingForTutorialPhase
	{
		get;
		private set;
	}

	public void SetupTutorial()
	{
		TutorialPhase = kTutorial1Intro;
		WaitingForTutorialPhase = null;
	}

	public void ClearTutorial()
	{
		TutorialPhase = -1;
		WaitingForTutorialPhase = null;
	}

	bool PausedBecauseTutorialPhaseIsNotRight
	{
		get
		{
			return WaitingForTutorialPhase != null && 
				WaitingForTutorialPhase != null &&
					TutorialPhase < WaitingForTutorialPhase;
		}
	}

	public void PauseUntilTutorialPhaseIs( int expectedPhase )
	{
		WaitingForTutorialPhase = expectedPhase;
	}


	public void ChangeTutorialPhase( int tutorialPhase )
	{
		DebugOut.Log( string.Format( "Changing from tutorial phase {0} to {1}", TutorialPhase, tutorialPhase ) );
		TutorialPhase = tutorialPhase;
	}

	/// <summary>
	/// True with no tutorial running or once the running tutorial is past the given one. For the
	/// same tutorial it is true once its phase is at least the given phase; for example tutorial 1
	/// running makes (0, 5) true.
	/// </summary>
	public bool HasReachedTutorialPhase( int tutorialIndex, int tutorialPhase )
	{
		if(TutorialIndex != null)
		{
			if(TutorialIndex.Value < tutorialIndex)
			{
				// not even on the right tutorial
				return false;
			}

			if(TutorialIndex == tutorialIndex && TutorialPhase < tutorialPhase)
			{
				// on a tutorial; but haven't reached this phase
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Exact match on both tutorial and phase; always false with no tutorial running.
	/// </summary>
	public bool IsInTutorialPhase( int tutorialIndex, int tutorialPhase )
	{
		if(TutorialIndex != null)
		{
			if(TutorialIndex == tutorialIndex && TutorialPhase == tutorialPhase)
			{
				// this is it!
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Runs after the simulation tick each frame; only tutorials 0 and 1 are progressed here.
	/// </summary>
	void ProgressTutorialState()
	{
		if(TutorialIndex != null)
		{
			switch(TutorialIndex.Value)
			{
			case kTutorial1: ProgressTutorial1(); break;
			case kTutorial2: ProgressTutorial2(); break;
			// leaving out tutorial 3; its done outside this object
			}
		}
	}

	/// <summary>
	/// Advances on lead-lap milestones 2, 10 and 30 and on the player's strategy choices, pausing
	/// play at each step until the phase it waits for is reached. HighlightingTactics and
	/// ViewingTactics are not advanced here; this method waits until ChangeTutorialPhase sets
	/// ChangeFuelTactic.
	/// </summary>
	void ProgressTutorial1()
	{
		switch(TutorialPhase)
		{
		case kTutorial1Intro:
		{
			if(simulationState.leadLap >= 2)
			{
				ChangeTutorialPhase(kTutorial1WaitingForPlaybackSpeedChange);
				PauseUntilTutorialPhaseIs(kTutorial1PlaybackSpeedChanged);
				Game.TriggerTutorialPopupWithLines("TUTORIAL1_B_IN", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial1WaitingForPlaybackSpeedChange:
		{
			// waiting for speed change
			int expectedPlaybackRate = raceDetails.defaultSpeed * 2;
			if(playbackRate >= expectedPlaybackRate)
			{
				ChangeTutorialPhase(kTutorial1PlaybackSpeedChanged);
				Game.TriggerTutorialPopupWithLines("TUTORIAL1_B_DONE", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial1PlaybackSpeedChanged:
		{
			if(simulationState.leadLap >= 10)
			{
				// handling your drivers: WE CAN CONTROL OUR DRIVERS (aggression)
				ChangeTutorialPhase(kTutorial1HighlightingTactics);
				PauseUntilTutorialPhaseIs(kTutorial1TacticsChanged); // only skip ahead if you change everything
				Game.TriggerTutorialPopupWithLines("TUTORIAL1_E", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial1HighlightingTactics:
			break;
		case kTutorial1ChangeFuelTactic:
		{
			if(playerDriver.StrategyIncludes(DriverState.Strategy.FuelUse))
			{
				ChangeTutorialPhase(kTutorial1ChangeTiresTactic);
				Game.TriggerTutorialPopupWithLines("TUTORIAL1_G", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial1ChangeTiresTactic:
		{
			if(playerDriver.StrategyIncludes(DriverState.Strategy.FuelUse) && playerDriver.StrategyIncludes(DriverState.Strategy.TiresUse))
			{
				ChangeTutorialPhase(kTutorial1TacticsChanged);
				Game.TriggerTutorialPopupWithLines("TUTORIAL1_H", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial1TacticsChanged: // try to go all out and expect consequences
		{
			if(simulationState.leadLap >= 30)
			{
				ChangeTutorialPhase(kTutorial1WaitingToGoAllOut);
				PauseUntilTutorialPhaseIs(kTutorial1GoneAllOut);
				Game.TriggerTutorialPopupWithLines("TUTORIAL1_I", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial1WaitingToGoAllOut:
		{
			if(playerDriver.StrategyIncludes(DriverState.Strategy.FuelUse)
				&& playerDriver.StrategyIncludes(DriverState.Strategy.TiresUse)
				&& playerDriver.StrategyIncludes(DriverState.Strategy.AggressionHigh))
			{
				ChangeTutorialPhase(kTutorial1GoneAllOut);
				Game.TriggerTutorialPopupWithLines("TUTORIAL1_J", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial1GoneAllOut:
			// done
			break;
		}
	}

	/// <summary>
	/// Advances through fuel tactics, a low-fuel pit, and aggressive driving, using the strategy
	/// and pit order from DesiredStrategy and DesiredPitOrders.
	/// </summary>
	void ProgressTutorial2()
	{
		switch(TutorialPhase)
		{
		case kTutorial2Intro:
		{
			if(simulationState.leadLap >= 1)
			{
				ChangeTutorialPhase(kTutorial2WaitingForFuelTacticChange);
				PauseUntilTutorialPhaseIs(kTutorial2WaitingForLowFuel);
				Game.TriggerTutorialPopupWithLines("TUTORIAL2_A", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial2WaitingForFuelTacticChange:
		{
			if(playerDriver.StrategyIncludes(DesiredStrategy))
			{
				ChangeTutorialPhase(kTutorial2WaitingForLowFuel);
				Game.TriggerTutorialPopupWithLines("TUTORIAL2_B", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial2BadTacticChoice:
		{
			if(playerDriver.StrategyIncludes(DesiredStrategy))
			{
				ChangeTutorialPhase(kTutorial2WaitingForLowFuel);
				Game.TriggerTutorialPopupWithLines("TUTORIAL2_D", kForceOverviewTutorialOptions);
			}
		} break;
		// Both checks can fire in the same frame; the low-fuel check runs second, so its phase and
		// pause win over the bad-tactic prompt.
		case kTutorial2WaitingForLowFuel:
		{
			if(playerDriver.StrategyIncludes(DriverState.Strategy.AggressionNormal | DriverState.Strategy.AggressionHigh))
			{
				// The pause waits for WaitingForLowFuel, which is above BadTacticChoice, so play
				// stays paused until the player picks the desired strategy.
				ChangeTutorialPhase(kTutorial2BadTacticChoice);
				PauseUntilTutorialPhaseIs(kTutorial2WaitingForLowFuel);// let them make the change to a good option
				Game.TriggerTutorialPopupWithLines("TUTORIAL2_C", kForceOverviewTutorialOptions);
			}

			if(playerDriver.fuelRemaining < 25)
			{
				ChangeTutorialPhase(kTutorial2WaitingForPitDecisions);
				PauseUntilTutorialPhaseIs(kTutorial2WaitingForPit);
				Game.TriggerTutorialPopupWithLines("TUTORIAL2_E", kForceOverviewTutorialOptions);

				overviewUI.RefreshTabAvailability();

				// Pit orders are cleared so the next phase waits for the player to set full fuel
				// and all tires.
				playerDriver.SetPitFuelOrder( DriverState.PitOrders.FuelNone );
				playerDriver.SetPitTiresOrder( DriverState.PitOrders.TiresNone );
				playerDriver.SetPitRepairOrder( DriverState.PitOrders.RepairNone );
			}
		} break;
		case kTutorial2WaitingForPitDecisions:
		{
			if(playerDriver.PitOrdersInclude(DesiredPitOrders))
			{
				ChangeTutorialPhase(kTutorial2WaitingForPitOrdered);
				Game.TriggerTutorialPopupWithLines("TUTORIAL2_F", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial2WaitingForPitOrdered:
		{
			if(playerDriver.PitOrdersInclude(DriverState.PitOrders.PitAsSoonAsPossible))
			{
				ChangeTutorialPhase(kTutorial2WaitingForPit);
			}
		} break;
		case kTutorial2WaitingForPit:
		{
			if(playerDriver.m_pitting)
			{
				ChangeTutorialPhase(kTutorial2WaitingForOutOfPits);
			}
		} break;
		case kTutorial2WaitingForOutOfPits:
		{
			if(!playerDriver.m_pitting)
			{
				ChangeTutorialPhase(kTutorial2WaitingForAggressiveTactics);
				PauseUntilTutorialPhaseIs(kTutorial2UsingAggressiveTactics);
				Game.TriggerTutorialPopupWithLines("TUTORIAL2_G", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial2WaitingForAggressiveTactics:
		{
			if(playerDriver.StrategyIncludes(DesiredStrategy))
			{
				ChangeTutorialPhase(kTutorial2UsingAggressiveTactics);
			}
		} break;
		case kTutorial2UsingAggressiveTactics:
		{
			if(playerDriver.CarDamage > 60)
			{
				ChangeTutorialPhase(kTutorial2AfterWarningAboutDamage);
				Game.TriggerTutorialPopupWithLines("TUTORIAL2_H", kForceOverviewTutorialOptions);
			}
		} break;
		case kTutorial2AfterWarningAboutDamage:
		{
			// done; closing phases isn't optional
		} break;
		}
	}

	/// <summary>
	/// The strategy the current tutorial phase waits for; None outside those phases.
	/// </summary>
	public DriverState.Strategy DesiredStrategy
	{
		get
		{
			if(IsInTutorialPhase(kTutorial1, kTutorial1ChangeFuelTactic)) return DriverState.Strategy.FuelUse;
			if(IsInTutorialPhase(kTutorial1, kTutorial1ChangeTiresTactic)) return DriverState.Strategy.TiresUse;
			if(IsInTutorialPhase(kTutorial1, kTutorial1WaitingToGoAllOut)) return DriverState.Strategy.FuelUse | DriverState.Strategy.TiresUse | DriverState.Strategy.AggressionHigh;

			if(IsInTutorialPhase(kTutorial2, kTutorial2WaitingForFuelTacticChange)) return DriverState.Strategy.FuelUse;
			if(IsInTutorialPhase(kTutorial2, kTutorial2WaitingForAggressiveTactics)) return DriverState.Strategy.FuelUse | DriverState.Strategy.TiresUse | DriverState.Strategy.AggressionHigh;

			return DriverState.Strategy.None;
		}
	}

	/// <summary>
	/// The pit orders the current tutorial 2 phase waits for; None in any other phase.
	/// </summary>
	public DriverState.PitOrders DesiredPitOrders
	{
		get
		{
			if(IsInTutorialPhase(kTutorial2, kTutorial2WaitingForPitDecisions)) return DriverState.PitOrders.FuelFull | DriverState.PitOrders.TiresAll;
			if(IsInTutorialPhase(kTutorial2, kTutorial2WaitingForPitOrdered)) return DriverState.PitOrders.PitAsSoonAsPossible;
			return DriverState.PitOrders.None;
		}
	}
	#endregion
}
