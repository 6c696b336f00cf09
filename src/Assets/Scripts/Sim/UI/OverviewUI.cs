/*
 * Drives the race overview screen. SyncChildren reads the main driver, the simulator's flags and a
 * private Mode, then sets which child panels are active and pushes data into them. The mode
 * changes in two ways: ChangeModeTo, which also selects the matching tab, and OnTabChanged, which
 * the tab set calls back after OnReset registers it. Each frame, Update counts down the drag-pause
 * and rewind timers and raises tutorial popups when the main driver's fuel, tires or integrity
 * first drop below their thresholds. During a caution the current mode is saved, the pit options
 * are shown, and the saved mode is restored afterwards; Setup must supply a GameState before
 * rewind or the energy bar can work.
 */
using UnityEngine;

public class OverviewUI : MonoBehaviour
{
	/// <summary>
	/// Seconds the rewind button stays unlocked; SyncRewindButton resets rewindTimeRemaining to
	/// this once per OnVisible.
	/// </summary>
	private const float rewindTimeAllowed = 5.0f;
	// the tutorial triggerings for overview ui have some custom handling, so we need special enum options
	private const OwnerCrewChiefPopup.TriggerOptions kOverviewTutorialOptions = OwnerCrewChiefPopup.TriggerOptions.ForceUseOfPopupBackdrop | OwnerCrewChiefPopup.TriggerOptions.UseTapToContinue | OwnerCrewChiefPopup.TriggerOptions.PauseSimulatorWhileActive;

	public IPlayState playState;
	public DriverState mainDriver;

	public RaceDetails raceDetails;

	public UICamera uiCamera;

	public OverviewFuelPanel fuelPanel;
	public OverviewDriverStatsPanel mainStatsPanel;
	public OverviewCarConditionPanel conditionPanel;
	public OverviewPlaybackControlsPanel playbackControlsPanel;

	public OverviewMap overviewMap;

	public OverviewTabSet tabSet;
	public OverviewOpponentPanel opponentPanel;

	public SegmentedEnergyBar energyBar;

	public GameObject   pitOptionsPanel;
    public GameObject   ordersPanel;
    public GameObject   statusPanel;
    public GameObject   racePanel;
    public GameObject   standingsPanel;
    public GameObject   mapPanel;

    public OverviewStatsPanel          secondaryStatsPanel;

    public OverviewRaceInfoPanel       raceInfoPanel;
    public OverviewPittingInfoPanel    pittingInfoPanel;
    public OverviewCautionInfoPanel    cautionInfoPanel;
    public GameObject                  greenFlagPanel;

    public PittingOptions              pittingOptions;
    public OrdersOptions               ordersOptions;

    public GameObject      normalPitButtonPanel;
    public GameObject      cautionPitButtonPanel;

    public MenuButton2[]   pitButtons;
    public MenuButtonFlasher[] pitButtonFlashers;

    public bool            flashPauseButton;

	/// <summary>
	/// Set by OnVisible and consumed by SyncRewindButton, so the rewind countdown restarts at most
	/// once per showing, and only at a moment when rewinding is possible.
	/// </summary>
	private bool canResetRewind = false;
	public MenuButton2 rewindButton;

	/// <summary>
	/// Mode saved by StartShowingCaution; None means there is nothing to restore, and
	/// ReturnToPreCautionMode clears it after restoring.
	/// </summary>
	private Mode preCautionMode = Mode.None;
	/// <summary>
	/// Caution flag seen on the previous CheckForTabSync, kept only to detect a change.
	/// </summary>
	private bool underCaution = false;
	
	/// <summary>
	/// None is never shown as a panel; DesiredMode uses it for "nothing to flash" and ModeForTab
	/// returns it for an unmapped tab.
	/// </summary>
	private enum Mode
	{
		None = 0,
		ShowingMap,
		ShowingRace,
		ShowingPitOptions,
		ShowingOrders,
		ShowingOpponent
	}

	/// <summary>
	/// Compared with strict greater-than, so a car integrity of exactly 60 or fuel of exactly 25
	/// already counts as not good.
	/// </summary>
	public const float kCarIntegrityThreshold  = 60.0f;
	public const float kTireIntegrityThreshold = 75.0f;
	public const float kFuelThreshold          = 25.0f;

	public enum StatusInfoPanelState
	{
		ShowingDriverStats = 0,
		ShowingCaution,
		ShowingPitting,
		ShowingGreenFlag
	}

	public enum RaceInfoPanelState
	{
		ShowingRace,
		ShowingDriver
	}
	
	public enum Playback
	{
		Paused = 0,
		Playing
	}

	public RaceEventUI raceEventUI;
	public UISlicedSprite eventBackdrop;
	public RaceSimulator simulator;
	
	/// <summary>
	/// DesiredMode as it was at the last RefreshTabAvailability; CheckForTabSync compares against
	/// it to avoid resyncing tabs every call.
	/// </summary>
	private Mode desiredModeAtLastTabSetSync = Mode.None;

	private GameState gameState;
	private UserProfile userProfile;

	private void Swap<T>(ref T valueA, ref T valueB)
	{
		T temp = valueA;
		valueA = valueB;
		valueB = temp;
	}

	/// <summary>
	/// Subscribes once, and only when raceEventUI, its driver list control and secondaryStatsPanel
	/// are all assigned; picking a driver in the list opens the opponent view and resyncs
	/// everything.
	/// </summary>
	private void Awake()
	{
		if (raceEventUI != null && secondaryStatsPanel != null && raceEventUI.driverListControl != null)
		{
			raceEventUI.driverListControl.SelectionChanged += (DriverState selectedDriver) =>
			{
				ActivateOpponentView(selectedDriver);
				SyncChildren();
			};
		}
	}

	/// <summary>
	/// Skips all panel work when mainDriver is null, but still updates the flag backdrop, the
	/// rewind button and the playback controls.
	/// </summary>
	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{
		// Enabled
		if (mainDriver != null)
		{
			// Corrects the mode first so every panel toggle below sees the final mode for this
			// pass.
			HandleInaccessibleModes();
			
			CheckForTabSync();

			// Pit orders panel
			if (pitOptionsPanel != null)
			{
				bool shouldEnablePitting = (currentMode == Mode.ShowingPitOptions);
				pitOptionsPanel.gameObject.SetActive(shouldEnablePitting);
				
				if (pittingOptions != null)
				{
					pittingOptions.driver = mainDriver;
					pittingOptions.playState = this.playState;
					pittingOptions.desiredPitOrders = DesiredPitOrders;
					pittingOptions.SyncChildren();
				}
				
				
				if (normalPitButtonPanel != null)
				{
					// The normal and caution pit button panels both need pitting mode, and the
					// caution state picks one of them, so at most one is active.
					bool shouldEnableNormal = shouldEnablePitting && currentStatusInfoPanelState != StatusInfoPanelState.ShowingCaution;
					normalPitButtonPanel.SetActive(shouldEnableNormal);
				}

				if (cautionPitButtonPanel != null)
				{
					bool shouldEnableCaution = shouldEnablePitting && currentStatusInfoPanelState == StatusInfoPanelState.ShowingCaution;
					cautionPitButtonPanel.SetActive(shouldEnableCaution);
				}

				foreach (MenuButton2 button in pitButtons)
				{
					// Pit buttons stay visible but are locked when pitting is not allowed.
					button.locked = !IsAllowedToPit;
					button.SyncChildren();
				}

				foreach (MenuButtonFlasher flasher in pitButtonFlashers)
				{
					flasher.SetFlashing(ShouldFlashPitButton);
				}
			}

			// Left panel
			if (statusPanel != null)
			{
				// The status panel is always shown; only its sub-panels switch.
				bool shouldEnable = true;
				statusPanel.gameObject.SetActive(shouldEnable);

				if (shouldEnable)
				{
					if (cautionInfoPanel != null)
					{
						bool shouldEnableCaution = (currentStatusInfoPanelState == StatusInfoPanelState.ShowingCaution);
						cautionInfoPanel.gameObject.SetActive(shouldEnableCaution);
					}

					if (greenFlagPanel != null)
					{
						bool shouldEnableGreenFlag = (currentStatusInfoPanelState == StatusInfoPanelState.ShowingGreenFlag);
						greenFlagPanel.SetActive(shouldEnableGreenFlag);
					}

					if (pittingInfoPanel != null)
					{
						// currentStatusInfoPanelState yields one value, so exactly one of the
						// caution, green flag, pitting and driver stats panels is active, while
						// fuel and condition are synced in every state.
						bool shouldEnable2 = (currentStatusInfoPanelState == StatusInfoPanelState.ShowingPitting);

						pittingInfoPanel.gameObject.SetActive(shouldEnable2);
						pittingInfoPanel.driver = mainDriver;
						pittingInfoPanel.SyncChildren();
					}

					if (mainStatsPanel != null)
					{
						bool shouldEnable2 = (currentStatusInfoPanelState == StatusInfoPanelState.ShowingDriverStats);

						mainStatsPanel.gameObject.SetActive(shouldEnable2);
						mainStatsPanel.driver = mainDriver;
						mainStatsPanel.SyncChildren();
					}
					
					if (fuelPanel != null)
					{	
						fuelPanel.driver = mainDriver;
						fuelPanel.SyncChildren();
					}

					if (conditionPanel != null)
					{
						conditionPanel.driver = mainDriver;
						conditionPanel.SyncChildren();
					}

				}
			}

		    // Right panel
			if (racePanel != null)
			{
				// Race and map modes share the right-hand panel; standings show in race mode and
				// the map in map mode.
				bool shouldEnable = (currentMode == Mode.ShowingRace || currentMode == Mode.ShowingMap);

				racePanel.gameObject.SetActive(shouldEnable);
				
				if ( shouldEnable )
				{
					if (standingsPanel != null)
					{
						bool shouldEnable2 = (currentMode == Mode.ShowingRace);

						standingsPanel.gameObject.SetActive(shouldEnable2);
					}

					if (mapPanel != null)
					{
						bool shouldEnable2 = (currentMode == Mode.ShowingMap);

						mapPanel.gameObject.SetActive(shouldEnable2);
						
						// The map is only configured while visible and focuses on SecondaryDriver,
						// which may be null.
						if (shouldEnable2 && overviewMap != null)
						{
							overviewMap.driverManager = simulator.simulationState.driverManager;

							overviewMap.hideWithGreenFlag = simulator.ShowingGreenFlag;
							overviewMap.hideWithYellowFlag = simulator.ShowingYellowFlag;
							
							overviewMap.trackDetails = raceDetails.trackDetails;
							overviewMap.trackDefinition = simulator.raceSimulation.Definition;
							overviewMap.highlightZoomButton = false;
							overviewMap.FocusOnDriver(SecondaryDriver);
							overviewMap.SyncChildren();
						}
					}
							
					if (raceInfoPanel != null)
					{
						// With a driver selected in the list, the selected driver's stats replace
						// the race info; without one, the race info shows.
						bool shouldEnable2 = (currentRaceInfoPanelState == RaceInfoPanelState.ShowingRace);
						
						raceInfoPanel.gameObject.SetActive(shouldEnable2);
						raceInfoPanel.raceDetails = raceDetails;
						raceInfoPanel.SyncChildren();
					}
					
					if (secondaryStatsPanel != null)
					{
						bool shouldEnable2 = (currentRaceInfoPanelState == RaceInfoPanelState.ShowingDriver);

						secondaryStatsPanel.gameObject.SetActive(shouldEnable2);
						
						// The secondary panel is toggled even with no driver but is only fed and
						// synced when one exists.
						if ( SecondaryDriver != null )
						{
							secondaryStatsPanel.driver = SecondaryDriver;
							secondaryStatsPanel.SyncChildren();
						}
					}
				}
			}
			
			if (ordersPanel != null)
			{
				bool shouldEnable = (currentMode == Mode.ShowingOrders);
				ordersPanel.gameObject.SetActive(shouldEnable);
				
				if ( ordersOptions != null)
				{
					ordersOptions.driver = mainDriver;
					ordersOptions.desiredStrategy = DesiredStrategy;
					ordersOptions.SyncChildren();
				}
			}

			if (opponentPanel != null)
			{
				bool shouldEnable = (currentMode == Mode.ShowingOpponent);
				opponentPanel.gameObject.SetActive(shouldEnable);
				if (shouldEnable)
				{
					opponentPanel.SyncChildren();
				}
			}
		}

		if (eventBackdrop != null)
		{
			// Green flag takes priority over caution; with neither active the backdrop stays
			// white.
			string flagName = "BAR_WHITE";
			if (simulator.ShowingGreenFlag)
				flagName = "BAR_GREEN";
			else if (simulator.raceSimulation.UnderCaution)
				flagName = "BAR_YELLOW";

			eventBackdrop.spriteName = flagName;
		}

		if (rewindButton != null)
		{
			SyncRewindButton();
		}

		SyncPlaybackControls();

	}

	/// <summary>
	/// rewindTimeRemaining starts at -1, so the button stays locked until OnVisible arms a reset at
	/// a moment when rewinding is allowed. While time remains, the label blinks: at 4.3 s left,
	/// duration is 4.5 and t is 2.8, so 2.8/4.5 is about 0.62 and the label shows. At 1.2 s left,
	/// duration is 1.5 and t is 15.2, so 0.2/1.5 is about 0.13 and the label hides. The shrinking
	/// duration makes the blinking speed up near the end.
	/// </summary>
	private void SyncRewindButton() 
	{
		if (CanRewindToPreviousActionSequence)
		{
			if (canResetRewind)
			{
				rewindTimeRemaining = rewindTimeAllowed;
				canResetRewind = false;
			}
		}

		// Once time runs out, or rewinding is not possible, the label is left fully opaque and the
		// button is locked.
		if (rewindTimeRemaining < 0.0f || !CanRewindToPreviousActionSequence)
        {
			rewindButton.normalLabelColour.a = 1.0f;
			rewindButton.locked = true;
		}
		else
		{
			float duration = (int)rewindTimeRemaining + 0.5f;
			float t = (rewindTimeAllowed - rewindTimeRemaining)*4.0f;
			rewindButton.normalLabelColour.a = ((t % duration) / duration) > 0.5f ? 1.0f : 0.0f;
			rewindButton.locked = false;
		}

		rewindButton.SyncChildren();

	}

	/// <summary>
	/// Priority order is caution pit decision, then non-interactive pit timer, then green flag,
	/// with driver stats as the default.
	/// </summary>
	private StatusInfoPanelState currentStatusInfoPanelState
	{
		get
		{
			if (simulator.WaitingForCautionPitDecision)
				return StatusInfoPanelState.ShowingCaution;
			else if (simulator.ShowingNonInteractivePitTimer)
				return StatusInfoPanelState.ShowingPitting;
			else if (simulator.ShowingGreenFlag)
				return StatusInfoPanelState.ShowingGreenFlag;
			
			return StatusInfoPanelState.ShowingDriverStats;
		}
	}
	
	private RaceInfoPanelState currentRaceInfoPanelState
	{
		get
		{
			if (SecondaryDriver != null)
				return RaceInfoPanelState.ShowingDriver;
			return RaceInfoPanelState.ShowingRace;
		}
	}
	
	/// <summary>
	/// Uses a looser integrity bound of 20 instead of kCarIntegrityThreshold, together with the
	/// normal fuel threshold; ShouldFlashPitButton relies on it. Returns false with no main driver.
	/// </summary>
	private bool MainDriverInGoodOrder
	{
		get 
		{
			if (mainDriver != null)
			{
				return ((mainDriver.carIntegrity > 20.0f) && (mainDriver.fuelRemaining > kFuelThreshold));
			}
			
			return false;	
		} 
	}
	
	private bool MainDriverHasGoodIntegrity
	{
		get 
		{
			if (mainDriver != null)
			{
				return mainDriver.carIntegrity > kCarIntegrityThreshold;
			}
			
			return false;	
		} 
	}

	private bool MainDriverHasGoodFuel
	{
		get 
		{
			if (mainDriver != null)
			{
				return mainDriver.fuelRemaining > kFuelThreshold;
			}
			
			return false;	
		} 
	}

	private bool MainDriverHasGoodTires
	{
		get 
		{
			if (mainDriver != null)
			{
				// The worst wheel decides, so one worn tire is enough to fail the check.
				float tireIntegrity = mainDriver.LowestWheelIntegrity();
				return tireIntegrity > kTireIntegrityThreshold;
			}
			
			return false;	
		} 
	}

	/// <summary>
	/// Requires all three stricter thresholds at once.
	/// </summary>
	private bool MainDriverIsInGoodOrder
	{
		get 
		{
			return MainDriverHasGoodIntegrity && MainDriverHasGoodTires && MainDriverHasGoodFuel;
		} 
	}
	
	/// <summary>
	/// Values from the previous status check, used by ChangeModeBasedOnStatus to detect a
	/// good-to-bad transition. They start true, and OnReset sets them back to true, so a driver who
	/// is already low fires the popup once.
	/// </summary>
	private bool mainDriverHadGoodTires = true; 
	private bool mainDriverHadGoodFuel = true; 
	private bool mainDriverHadGoodIntegrity = true;
	
	/// <summary>
	/// Turns the UI camera component on or off; with no camera assigned this does nothing.
	/// </summary>
	public void AllowInteraction(bool allow)
	{
		if (uiCamera != null)
		{
			uiCamera.enabled = allow;
		}
	}
	
	/// <summary>
	/// Only orders, map and pit options are gated; the race and opponent modes are always
	/// accessible.
	/// </summary>
	private bool ModeAccessible(Mode mode)
	{
		switch (mode)
		{
		case Mode.ShowingOrders:
			return OrdersPaneAccessible;
			
		case Mode.ShowingMap:
			return MapPanelAccessible;
			
		case Mode.ShowingPitOptions:
			return PittingPanelAccessible;
		}
		
		return true;
	}
	
	private bool MapPanelAccessible
	{
		get
		{
			return true;
		}
	}

	private bool PittingPanelAccessible
	{
		get
		{
			// The pitting tab stays disabled until the simulator reports tutorial phase (1, 4)
			// reached.
			if (!simulator.HasReachedTutorialPhase(1, 4))
				return false;
			
			return true;
		}
	}
	
	private bool OrdersPaneAccessible
	{
		get
		{
			// The orders tab stays disabled until tutorial phase (0, 5) is reached, which is the
			// phase where DesiredMode starts pointing at it.
			if (!simulator.HasReachedTutorialPhase(0, 5))
				return false;
			
			return true;
		}
	}
	
	/// <summary>
	/// Driver-level vetoes are checked first, and are skipped when mainDriver is null. A pit in
	/// progress always blocks, a pending caution pit decision allows pitting even under caution,
	/// and otherwise any caution blocks it.
	/// </summary>
	private bool IsAllowedToPit
	{
		get
		{
			if (mainDriver != null)
			{
				if (!mainDriver.stillRunning)
					return false;
				
				if (mainDriver.OrderedToPit)
					return false;
				
				if (mainDriver.PitOrdersAreEmpty)
					return false;
				
				if (mainDriver.PittingIsUseless)
					return false;
			}
			
			if (currentStatusInfoPanelState == StatusInfoPanelState.ShowingPitting)
				return false;
			
			if (currentStatusInfoPanelState == StatusInfoPanelState.ShowingCaution)
				return true;
			
			if (simulator.raceSimulation.UnderCaution)
				return false;
			
			return true;
		}
	}

	private bool ShouldShowPlaybackRateDisplay
	{
		get
		{
			return true;
		}
	}
	
	/// <summary>
	/// Copies the simulator's pause, rate and lock state into the controls; the speed buttons flash
	/// only during tutorial phase (0, 1).
	/// </summary>
	private void               SyncPlaybackControls()
	{
		if (playbackControlsPanel != null)
		{
			playbackControlsPanel.paused = simulator.Paused;
			playbackControlsPanel.playbackRate = simulator.PlaybackRate;
            playbackControlsPanel.speedControlsLocked = simulator.SpeedControlsLocked;
            playbackControlsPanel.showPlaybackRate = ShouldShowPlaybackRateDisplay;
			playbackControlsPanel.flashPauseButton = flashPauseButton;
			playbackControlsPanel.flashSpeedButtons = simulator.IsInTutorialPhase(0, 1);
			
			playbackControlsPanel.SyncChildren();
		}
	}
	
	/// <summary>
	/// Backed by the driver list's interestingDriver; the setter also resyncs the list. Reads as
	/// null when there is no list.
	/// </summary>
	private DriverState SecondaryDriver
	{
		get
		{
			if (raceEventUI != null && raceEventUI.driverListControl != null)
			{
				return raceEventUI.driverListControl.interestingDriver;
			}
			
			return null;
		}
		
		set
		{
			if (raceEventUI != null && raceEventUI.driverListControl != null)
			{
				raceEventUI.driverListControl.interestingDriver = value;
				raceEventUI.driverListControl.SyncChildren();
			}
		}
	}
	
	/// <summary>
	/// Flashes when pit-as-soon-as-possible is part of the desired orders, or when the driver is in
	/// poor shape (integrity 20 or less, or fuel 25 or less) once tutorial phase (1, 7) is reached.
	/// </summary>
	private bool ShouldFlashPitButton
	{
		get
		{
			// Bit test on the flags enum, so other orders set alongside it do not matter.
			if ( ( DesiredPitOrders & DriverState.PitOrders.PitAsSoonAsPossible ) == DriverState.PitOrders.PitAsSoonAsPossible )
				return true;

			if (!MainDriverInGoodOrder) 
			{
				if (simulator.HasReachedTutorialPhase(1, 7))
					return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// The tab the player is being steered toward, which TabButtonStyle flashes. Caution, a
	/// flashing pit button or pit tutorial phases point to pit options, unless
	/// pit-as-soon-as-possible is already ordered, in which case nothing flashes. The listed orders
	/// tutorial phases point to orders.
	/// </summary>
	private Mode DesiredMode
    {
        get
        {
            if (currentStatusInfoPanelState == StatusInfoPanelState.ShowingCaution ||
                ShouldFlashPitButton ||
                simulator.IsInTutorialPhase(1, 4) ||    // wait for player to open pitting panel
                simulator.IsInTutorialPhase(1, 5))      // wait for player to continue after doing so
            {
                if (mainDriver.PitOrdersInclude(DriverState.PitOrders.PitAsSoonAsPossible))
                    return Mode.None;
                return Mode.ShowingPitOptions;
            }
            else if (simulator.IsInTutorialPhase(0, 5) ||  // wait for player to go into orders panel
                     simulator.IsInTutorialPhase(0, 10) ||  // wait for player to leave orders panel again                     
                     simulator.IsInTutorialPhase(1, 1) || // wait for player to go back into orders panel
                     simulator.IsInTutorialPhase(1, 8))    // wait for player to leave orders panel after sequence
            {
                return Mode.ShowingOrders;
            }
            else
            {
				return Mode.None;
            }
        }
    }
	
	/// <summary>
	/// Negative means the rewind window has expired; it starts expired.
	/// </summary>
	private float rewindTimeRemaining = -1.0f;

	// Currently active mode
	Mode currentMode = Mode.ShowingRace;
	
	/// <summary>
	/// Does not change the mode; it only raises tutorial popups. Each popup fires once when its
	/// check goes from good to bad, and can fire again only after the value recovers. Before
	/// tutorial phase (2, 0) it returns without updating the stored flags.
	/// </summary>
	void ChangeModeBasedOnStatus()
	{
		if (!simulator.HasReachedTutorialPhase(2, 0))
			return;

		bool noLongerHasGoodFuel = !MainDriverHasGoodFuel && mainDriverHadGoodFuel;
		bool noLongerHasGoodIntegrity = !MainDriverHasGoodIntegrity && mainDriverHadGoodIntegrity;
		bool noLongerHasGoodTires = !MainDriverHasGoodTires && mainDriverHadGoodTires;

		// Trigger the tutorial
		if (noLongerHasGoodIntegrity)
			Game.TriggerTutorialPopupWithLines("TUTORIAL_DAMAGE_ONHIGH", kOverviewTutorialOptions);

		if (noLongerHasGoodFuel)
			Game.TriggerTutorialPopupWithLines("TUTORIAL_FUEL_ONLOW", kOverviewTutorialOptions);

		if (noLongerHasGoodTires)
			Game.TriggerTutorialPopupWithLines("TUTORIAL_TIRES_ONWORN", kOverviewTutorialOptions);

		mainDriverHadGoodFuel = MainDriverHasGoodFuel;
		mainDriverHadGoodTires = MainDriverHasGoodTires;
		mainDriverHadGoodIntegrity = MainDriverHasGoodIntegrity;
	}
	
	/// <summary>
	/// Decrements every frame without a floor, so the value stays negative until SyncRewindButton
	/// resets it.
	/// </summary>
	void UpdateRewindButton()
	{
		rewindTimeRemaining -= Time.deltaTime;
	}
	
	/// <summary>
	/// Delay in seconds after a driver-list drag ends before playback counts as restarted.
	/// </summary>
	public float timeAfterDragCompleteToRemainPaused = 1.0f;
	/// <summary>
	/// Negative means no drag pause is pending; zero or more makes PlaybackState report Paused.
	/// </summary>
	private float timeRemainingTillUnpause = -1.0f;

	/// <summary>
	/// While the list is dragged in race mode, the timer is held at its full value. After the drag
	/// ends it counts down: with the default of 1.0, OnPlaybackRestart runs about one second later.
	/// Playback controls resync only on the first frame of a drag, when the timer was still
	/// negative.
	/// </summary>
	private void UpdatePlaybackState()
	{
		if (currentMode == Mode.ShowingRace && raceEventUI != null && raceEventUI.driverListControl != null && raceEventUI.driverListControl.Dragging)
		{
			bool wasObservingDrag = timeRemainingTillUnpause < 0.0f;
			
			timeRemainingTillUnpause = timeAfterDragCompleteToRemainPaused;
			
			if (wasObservingDrag)
			{
				SyncPlaybackControls();
			}
		}
		else
		{
			if (timeRemainingTillUnpause >= 0.0f)
			{
				timeRemainingTillUnpause -= Time.deltaTime;
				
				if (timeRemainingTillUnpause < 0.0f)
				{
					// Set back to exactly -1 so later frames treat the timer as idle.
					timeRemainingTillUnpause = -1.0f;
					OnPlaybackRestart();
				}
			}
		}
	}
	
	/// <summary>
	/// Re-centres the driver list on the interesting driver, passing 1.0 to
	/// FocusOnInterestingDriver, then refreshes the playback controls.
	/// </summary>
	private void OnPlaybackRestart()
	{
		if (raceEventUI != null && raceEventUI.driverListControl != null)
			raceEventUI.driverListControl.FocusOnInterestingDriver(1.0f);
		
		SyncPlaybackControls();
	}
	
	/// <summary>
	/// Cancels any pending drag countdown and restarts at once.
	/// </summary>
	public void ForcePlaybackRestart()
	{
		timeRemainingTillUnpause = -1.0f;
		OnPlaybackRestart();
	}
	
	/// <summary>
	/// Reflects only the drag pause; the simulator's own pause is reported by Paused.
	/// </summary>
	public Playback PlaybackState
	{
		get
		{
			if (timeRemainingTillUnpause >= 0.0f)
				return Playback.Paused;
			
			return Playback.Playing;	
		}
	}
	
	public UITexture backdrop;
	/// <summary>
	/// A null texture logs an error and leaves the current backdrop in place.
	/// </summary>
	public void              SetTrackSpecificTextures(Texture2D newBackdrop)
	{
		if (backdrop != null)
		{
			if (newBackdrop != null)
			{
				DebugOut.Log( string.Format("Changing transition UI backdrop texture to {0}", newBackdrop.name) );
				backdrop.mainTexture = newBackdrop;
			}
			else
			{
				DebugOut.LogError(string.Format("No OverviewUI backdrop texture"));
			}
		}
	}

    /// <summary>
    /// Pitting visuals come from simulator flags through currentStatusInfoPanelState, so a resync
    /// is all that is needed here and in StopShowingPitting.
    /// </summary>
    public void StartShowingPitting()
    {
        SyncChildren();
    }

    public void StopShowingPitting()
    {
        SyncChildren();
    }

    /// <summary>
    /// Switches to map mode, not race mode, through ChangeModeTo, which also selects the tab and
    /// may raise a tutorial popup.
    /// </summary>
    public void RevertToRaceDisplay()
    {
        ChangeModeTo(Mode.ShowingMap);
    }

    /// <summary>
    /// Saves the current mode before switching to pit options; calling this again before
    /// StopShowingCaution records pit options as the saved mode. The lucky dog popup takes
    /// precedence over wave around, and at most one of them fires.
    /// </summary>
    public void StartShowingCaution(RaceEvent raceEvent)
    {
        preCautionMode = currentMode;

		ChangeModeTo(Mode.ShowingPitOptions);
		Game.TriggerTutorialPopupWithLines("OVERVIEW_TUTORIALPIT", kOverviewTutorialOptions);

		if (mainDriver.m_luckyDog) 
		{
			Game.TriggerTutorialPopupWithLines("TUTORIAL_LUCKYDOG", kOverviewTutorialOptions);
		} 
		else if (mainDriver.m_waveAround) 
		{
			Game.TriggerTutorialPopupWithLines("TUTORIAL_WAVEAROUND", kOverviewTutorialOptions);
		}

        if (raceEventUI != null && raceEventUI.driverListControl != null)
        {
            raceEventUI.driverListControl.CenterDriver(mainDriver, 1.0f);
        }
		
        if (cautionInfoPanel != null)
            cautionInfoPanel.activeCautionEvent = raceEvent;

        SyncChildren();
    }

    /// <summary>
    /// Clears the caution event before restoring the saved mode, so the resync shows no stale
    /// caution.
    /// </summary>
    public void StopShowingCaution()
    {
        if (cautionInfoPanel != null)
            cautionInfoPanel.activeCautionEvent = null;

        ReturnToPreCautionMode();

        SyncChildren();
    }
    
    /// <summary>
    /// Does not resync; the opponent panel updates on the next SyncChildren.
    /// </summary>
    public void OnMapFocusChange(DriverState newFocus)
    {
        ActivateOpponentView(newFocus);
    }

	/// <summary>
	/// Falls back to race mode if the map becomes inaccessible while shown; MapPanelAccessible
	/// returns true as written.
	/// </summary>
	private void HandleInaccessibleModes()
	{
		if (!MapPanelAccessible)
		{
			if (currentMode == Mode.ShowingMap)
				ChangeModeTo(Mode.ShowingRace);
		}
	}
	
	public bool InMapMode
	{
		get
		{
			return currentMode == Mode.ShowingMap;
		}
	}	

	/// <summary>
	/// Needs tutorial phase (2, 0) and a GameState supplied by Setup; without either it returns
	/// false.
	/// </summary>
	private bool CanRewindToPreviousActionSequence
	{
		get
		{
			if (!simulator.HasReachedTutorialPhase(2, 0))
				return false;

			if (gameState != null)
			{
				return gameState.CanRewindToPreviousActionSequence;
			}
			
			return false;
		}
	}

	/// <summary>
	/// Order matters: the screen wipe starts, then the root object's game state rewinds, then the
	/// profile is charged one rewind and saved, and finally a paused simulator is resumed. The game
	/// state is looked up from the root object rather than taken from the cached field.
	/// </summary>
	private void OnRewindToPreviousActionSequence()
	{
		if (!CanRewindToPreviousActionSequence)
			return;

		transform.parent.gameObject.GetComponentInChildren<SequenceTransitionHelper>().screenWipe.StartTransitionIn();

		GameState newGameState = Game.FindRootGameObject(gameObject).State;
		
		newGameState.Rewind();
		
		newGameState.Profile.UseRewind();
		newGameState.Profile.Save();

		if (simulator.Paused)
		{
			simulator.TogglePausePlayback(); 
		}
	}

	/// <summary>
	/// TogglePausePlayback flips the state, so the checks here and in OnRewindPopupCancelled keep
	/// the toggle from inverting an already matching state.
	/// </summary>
	private void OnRewindPopupOpened()
	{
		if (!simulator.Paused)
		{
			simulator.TogglePausePlayback();
		}
	}

	private void OnRewindPopupCancelled()
	{
		if (simulator.Paused)
		{
			simulator.TogglePausePlayback();
		}
	}

	/// <summary>
	/// Unlike OnTabChanged, this pushes the new mode to the tab set and refreshes tab styles.
	/// </summary>
	private void ChangeModeTo(Mode mode)
	{
	    currentMode = mode;
		
		if (tabSet != null)
		{
			tabSet.currentlySelectedTab = TabForMode(mode);
			RefreshTabAvailability();
		}

        TriggerTutorialForMode(currentMode);
	}

    private void TriggerTutorialForMode(Mode mode)
    {
		if (mode == Mode.ShowingOrders)
            Game.TriggerTutorialPopupWithLines("OVERVIEW_TUTORIALORDERS", kOverviewTutorialOptions);
        else if (mode == Mode.ShowingRace)
            Game.TriggerTutorialPopupWithLines("TUTORIAL_GRID", kOverviewTutorialOptions);
    }

    /// <summary>
    /// Refreshes tab styles only when caution starts or ends, or when DesiredMode changes, rather
    /// than on every sync.
    /// </summary>
    private void CheckForTabSync()
    {
        var prevUnderCaution = underCaution;
        underCaution = simulator.raceSimulation.UnderCaution;
        if (prevUnderCaution != underCaution || DesiredMode != desiredModeAtLastTabSetSync)
        {
            RefreshTabAvailability();
        }
    }

    public void RefreshTabAvailability()
    {
        if (tabSet != null)
        {
            desiredModeAtLastTabSetSync = DesiredMode;
            tabSet.SyncChildren();
        }
    }

    /// <summary>
    /// Passed to the tab set in OnReset. A tab flashes only if it is accessible and matches a
    /// non-None DesiredMode; for example, under caution with pitting accessible the pitting tab
    /// flashes while the others stay enabled. An inaccessible tab is disabled even when desired.
    /// </summary>
    OverviewTabSet.ButtonStyle TabButtonStyle(OverviewTabSet.Tab tab)
    {
        Mode mode = ModeForTab(tab);
        bool accessible = ModeAccessible(mode);
        bool isFlashing = DesiredMode != Mode.None && DesiredMode == mode;
        if (accessible && isFlashing) {
            return OverviewTabSet.ButtonStyle.Flashing ;
        }
        else if (accessible) {
            return OverviewTabSet.ButtonStyle.Enabled;
        }
        else {
            return OverviewTabSet.ButtonStyle.Disabled;
        }
    }
    
    /// <summary>
    /// Inverse of TabForMode; unmapped values map to None on both sides.
    /// </summary>
    Mode ModeForTab(OverviewTabSet.Tab tab)
    {
        switch (tab) {
            case OverviewTabSet.Tab.Grid:
                return Mode.ShowingRace;
            case OverviewTabSet.Tab.Map:
                return Mode.ShowingMap;
            case OverviewTabSet.Tab.Tactics:
                return Mode.ShowingOrders;
            case OverviewTabSet.Tab.Pitting:
                return Mode.ShowingPitOptions;
            case OverviewTabSet.Tab.Opponent:
                return Mode.ShowingOpponent;
        }
        return Mode.None;
    }
    
    OverviewTabSet.Tab TabForMode(Mode mode)
    {
        switch (mode) {
            case Mode.ShowingRace:
                return OverviewTabSet.Tab.Grid;
            case Mode.ShowingMap:
                return OverviewTabSet.Tab.Map;
            case Mode.ShowingOrders:
                return OverviewTabSet.Tab.Tactics;
            case Mode.ShowingPitOptions:
                return OverviewTabSet.Tab.Pitting;
            case Mode.ShowingOpponent:
                return OverviewTabSet.Tab.Opponent;
        }
        return OverviewTabSet.Tab.None;
    }

    /// <summary>
    /// Called by the tab set, so it does not write the tab back. Leaving the opponent tab clears
    /// the selected driver, which returns the right-hand panel to race info.
    /// </summary>
    void OnTabChanged(OverviewTabSet.Tab oldTab, OverviewTabSet.Tab newTab)
    {
        currentMode = ModeForTab(newTab);
        TriggerTutorialForMode(currentMode);

        if (oldTab == OverviewTabSet.Tab.Opponent)
        {
            SecondaryDriver = null;
        }
    }

	/// <summary>
	/// Caches the profile that the energy bar needs, then sets the bar up.
	/// </summary>
	public void               Setup(GameState _gameState)
	{
		gameState = _gameState;
		userProfile = gameState.Profile;
		SetupEnergyBar();
	}

	/// <summary>
	/// Only arms the rewind reset; SyncRewindButton applies it.
	/// </summary>
	public void                OnVisible()
	{
		canResetRewind = true;
	}
	
	/// <summary>
	/// Starts in map mode and re-arms the status popups. The tab set is re-activated with this
	/// component's style and change callbacks on every reset, and the map is unloaded only when
	/// forceMapReload is true.
	/// </summary>
	public void               OnReset(bool forceMapReload)
	{
		currentMode = Mode.ShowingMap;
		
	    mainDriverHadGoodFuel = true;
	    mainDriverHadGoodTires = true;
	    mainDriverHadGoodIntegrity = true;

	    flashPauseButton = false;
		
        foreach (MenuButtonFlasher flasher in pitButtonFlashers)
        {
            flasher.DisableAndReset();
        }

		if (tabSet != null)
		{
            tabSet.Activate(TabButtonStyle, OnTabChanged);
			tabSet.currentlySelectedTab = TabForMode(currentMode);
            RefreshTabAvailability();
		}
		
		if (forceMapReload && overviewMap != null)
		{
			overviewMap.Unload();
		}
	}

    /// <summary>
    /// Tells the simulator the caution pit was declined, then restores the mode saved when the
    /// caution began.
    /// </summary>
    private void                OnStayOutButtonClick()
    {
        if (simulator != null)
        {
            simulator.CautionPitDecisionDeclined();
        }
        ReturnToPreCautionMode();
    }

    /// <summary>
    /// Does nothing if no mode was saved or if the saved mode is already showing; in the second
    /// case the saved value is kept.
    /// </summary>
    private void ReturnToPreCautionMode()
    {
        if (preCautionMode != Mode.None && currentMode != preCautionMode)
        {
            ChangeModeTo(preCautionMode);
            preCautionMode = Mode.None;
        }
    }

    /// <summary>
    /// Checks IsAllowedToPit again at click time, then resyncs in every case so the button locks
    /// update.
    /// </summary>
    private void                OnPitButtonClick()
    {
		if (IsAllowedToPit && simulator != null)
		{
			simulator.TriggerPitting();
		}
        SyncChildren();
    }

    private void                OnSlowButtonClick()
    {
	    if (simulator != null)
        {
            simulator.SlowPlayback();
			SyncPlaybackControls();
        }
    }

    private void                OnFastButtonClick()
    {
	    if (simulator != null)
        {
			simulator.SpeedPlayback();
			SyncPlaybackControls();
        }
    }

    public bool                Paused
    {
        get
        {
            if (simulator != null)
            {
                return simulator.Paused;
            }
            return false;
        }
    }

    public void                OnPauseButtonClick()
    {
        if (simulator != null)
        {
            simulator.TogglePausePlayback();
        }
    }

    public void                OnSkipTouchClicked()
    {
        if (simulator != null && simulator.CurrentSequenceIsSkippable)
        {
            simulator.SkipSequence();
        }
    }
    
    /// <summary>
    /// Order per frame: energy bar, drag pause, rewind timer, status popups, tutorial checks.
    /// </summary>
    void                       Update()
    {
        UpdateEnergyBar(true);

		UpdatePlaybackState();
        UpdateRewindButton();
        ChangeModeBasedOnStatus();

        CheckTutorialTriggers();
    }
	
	public void SetupEnergyBar()
	{
		// Initialize the energy ui based on current info
		if (energyBar != null && userProfile != null)
		{
            energyBar.Setup(userProfile);
		}
	}
	
	void OnAddEnergyButton ()
	{
		simulator.OnAddEnergyButton();
	} // OnAddEnergy
	
	/// <summary>
	/// Needs the profile from Setup; until then it does nothing.
	/// </summary>
	private void UpdateEnergyBar(bool animate)
	{
		if (energyBar != null && userProfile != null)
		{
			energyBar.SyncChildren( animate );
		}
	}

	
	/// <summary>
	/// During tutorial phase (0, 5), opening the orders tab moves the tutorial to phase 7 and
	/// forces its popup; because the phase then changes, this fires once.
	/// </summary>
	private void CheckTutorialTriggers()
	{
        if (simulator.IsInTutorialPhase(0, 5)) // first tactics-panel tutorial
        {
            if (currentMode == Mode.ShowingOrders)
            {
                simulator.ChangeTutorialPhase(7); // wait for the first tactics-panel popup confirmation
                Game.TriggerTutorialPopupWithLines("TUTORIAL1_F", kOverviewTutorialOptions | OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
            }
        }
    }
    
    /// <summary>
    /// Read from the simulator on each access, and the same holds for DesiredPitOrders.
    /// </summary>
    public DriverState.Strategy DesiredStrategy
    {
        get { return simulator.DesiredStrategy; }
    }
    
    public DriverState.PitOrders DesiredPitOrders
    {
        get { return simulator.DesiredPitOrders; }
    }
    
    private void DelayedTutorial1D()
    {
        Game.TriggerTutorialPopupWithLines("TUTORIAL1_D", kOverviewTutorialOptions | OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
    }
    
    /// <summary>
    /// The opponent panel is set up before the mode switch so that the next sync shows the new
    /// opponent.
    /// </summary>
    private void ActivateOpponentView(DriverState opponent)
    {
        if (opponentPanel != null)
            opponentPanel.Setup(simulator.simulationState.driverManager, opponent);
        ChangeModeTo(Mode.ShowingOpponent);
    }
}
