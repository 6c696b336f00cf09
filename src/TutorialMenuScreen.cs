/*
 * Runs the tutorial selection screen and the flow around a tutorial race. On activation it reads
 * the career state to focus the highest unlocked tutorial and refreshes each pane's lock, focus
 * and best rating. A first tap on a pane focuses it, and a second tap on the focused pane starts
 * it if the profile has at least one unit of energy. Starting dispatches on the tutorial index,
 * either to a delayed first-tutorial race or to the race shop. When results are acknowledged, it
 * decides the next step, saves, loads the race shop level and then shows follow-up popups in
 * sequence.
 */
using System.Collections.Generic;

using UnityEngine;

public class TutorialMenuScreen : BasicScreen {
	/// <summary>
	/// PlayerPrefs key; any nonzero stored value shows the debug buttons.
	/// </summary>
	public const string kTutorialSkipDebugSetting = "debug.allowtutorialskip";
	private const string kScreenName = "tutorial.select";
	
	public CrewChiefHelper crewChiefHelper;
	public TutorialMenuPane[] tutorialPanes;
	public RatingPopup ratingPopup;
	public EnergyPopup energyPopup;
	
	public GameObject debugButtons;
	
	private int focusedPane;
		
	private enum PostTutorialAction {
		ProgressToNextTutorial, FailFinalTutorial, ReturnToMainMenu
	}
	private PostTutorialAction postTutorialAction;
	
	/// <summary>
	/// Set when the first tutorial's delayed start is scheduled and reset on activation. While it
	/// is set, further start requests are ignored, so energy is not charged twice during the
	/// half-second delay.
	/// </summary>
	private bool startingTutorial = false;
	
	/// <summary>
	/// Set true by the race button and false by the reshow button; ShowTutorialsForTutorial reads
	/// it.
	/// </summary>
	bool forceShowOfTutorials = false;
	
	protected override void OnBecameActive() {
		base.OnBecameActive();
		
		startingTutorial = false;
		
		if(debugButtons != null) {
			debugButtons.SetActive(PlayerPrefs.GetInt(kTutorialSkipDebugSetting) != 0);
		}
		
		var careerState = this.GameState.Profile.careerState;
		if(careerState != null) {
			// Focus starts on the highest unlocked tutorial and falls back to 0 if that index has
			// no pane.
			focusedPane = careerState.HighestUnlockedTutorialIndex;
			
			// Index 0 means no tutorial beyond the first is unlocked, so a default sponsor and
			// manufacturer are previewed. Otherwise the current driver's car and the race shop
			// cars are refreshed.
			if(careerState.HighestUnlockedTutorialIndex == 0) {
				this.GameState.SetSponsorAndManufacturer(TutorialState.defaultSponsor, Car.Manufacturer.Chevy, preview: true);
				// The personal assistant will want to welcome the player on tutorial 1
				Game.TriggerTutorialPopupWithLines("TUTORIAL_INTRO", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
			} else {
				this.GameState.CurrentDriver.CachePrefabAndSponsor(this.GameState.Data.carPrefabManager);
				this.GameState.SyncRaceShopCars();
			}
			
			if(focusedPane >= tutorialPanes.Length) {
				focusedPane = 0;
			}
			
			for(int paneIndex = 0; paneIndex < tutorialPanes.Length; paneIndex++) {
				var pane = tutorialPanes[paneIndex];
				
				pane.paneIndex = paneIndex;
				pane.paneCount = tutorialPanes.Length;
			}
		}
		energyPopup = frontEnd.FindPopup("EnergyPopup") as EnergyPopup;
		SyncChildren();
	}
	
	/// <summary>
	/// Sets the crew chief text from the focused pane, then every pane's lock, focus and best
	/// rating from the career state.
	/// </summary>
	void SyncChildren() {
		if(crewChiefHelper != null) {
			var pane = tutorialPanes[focusedPane];
			crewChiefHelper.SetText(pane.description);
		}
		var tutorialState = this.GameState.Profile.careerState;
		if(tutorialState != null && tutorialPanes != null) {
			for(int paneIndex = 0; paneIndex < tutorialPanes.Length; paneIndex++) {
				var pane = tutorialPanes[paneIndex];
				
				pane.locked = !tutorialState.TutorialUnlocked(paneIndex);
				pane.focused = (paneIndex == focusedPane);
				pane.rating = tutorialState.BestRatingForTutorial(paneIndex);
				pane.SyncChildren();
			}
		}
	}

	/// <summary>
	/// A missing or out-of-range pane logs an error and returns an empty title instead of throwing.
	/// </summary>
	public string TutorialTitle(int tutorialIndex) {
		if(tutorialPanes != null && tutorialIndex >= 0 && tutorialIndex < tutorialPanes.Length) {
			var pane = tutorialPanes[tutorialIndex];
			return pane.displayName;
		} else {
			DebugOut.LogError("Asking for the title of a non-existent tutorial #" + tutorialIndex);
			return string.Empty;
		}
	}

	public static void ChangeToScreen(FrontEnd frontEnd) {
		frontEnd.ChangeScreen(kScreenName);
	}	
	
	public static TutorialMenuScreen FindInstance(FrontEnd frontEnd) {
		return frontEnd.FindScreen(kScreenName) as TutorialMenuScreen;
	}
	
	void OnRaceButton() {
		if (this.GameState.Profile.energyRemaining >= 1.0f)
		{
			forceShowOfTutorials = true;
			StartTutorial(focusedPane);
		}
		else
		{
			energyPopup.ShowNeededForRace();
		}
	}
	
	void OnReshowTutorialButton() {
		if (this.GameState.Profile.energyRemaining >= 1.0f)
		{
			forceShowOfTutorials = false;
			StartTutorial(focusedPane);
		}
		else
		{
			energyPopup.ShowNeededForRace();
		}
	}
	
	/// <summary>
	/// A tap on a different pane only moves focus (and in editor, non-final builds logs the
	/// expected placing); a tap on the already focused pane acts as the race button.
	/// </summary>
	public void OnTutorialPaneClicked(TutorialMenuPane pane) {
		if(focusedPane != pane.paneIndex) {
			focusedPane = pane.paneIndex;
			SyncChildren();
			if(!Game.finalBuild && Application.isEditor) {
				CheckTutorialExpectedPlacings(focusedPane);
			}
		} else {
			OnRaceButton();
		}
	}
	
	private CareerState TutorialState {
		get {
			return this.GameState.PlayState as CareerState;
		}
	}
	
	/// <summary>
	/// Fixed seed per tutorial, so the same index always maps to the same seed; for example,
	/// tutorial 2 uses 39.
	/// </summary>
	private int RandomSeedForTutorial(int tutorialIndex) {
		return 37 + tutorialIndex;
	}
	
	/// <summary>
	/// Null when the play state is not a CareerState or no tutorial is in progress; otherwise the
	/// seed of the tutorial in progress.
	/// </summary>
	public int? CurrentRandomSeed {
		get {
			if(TutorialState != null) {
				if(TutorialState.TutorialInProgress.HasValue) {
					return RandomSeedForTutorial(TutorialState.TutorialInProgress.Value);
				}
			}
			return null;
		}
	}
	
	/// <summary>
	/// Marks the tutorial started before dispatching. Index 0 plays the scripted first race, 1 to 8
	/// go through the race shop, and any other index schedules completion after one second.
	/// </summary>
	void StartTutorial(int index) {
		TutorialState.MarkTutorialAsStarted(index);
		switch(index) {
		case 0:
			PlayTutorial1();
			break;
		default:  
			// If a tutorial is mis-configured, we'll just pretend the player won.
			Invoke("OnTutorialCompleteForCurrentWeekend", 1);
			break;
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7: 
		case 8: 
			PlayTutorialRace(index);
			break;
		}
	}
	
	/// <summary>
	/// Starts a race weekend with the tutorial's seed, sorts the racing drivers by expected
	/// performance, logs the player's position in that order, then resets the race state.
	/// </summary>
	private void CheckTutorialExpectedPlacings(int tutorialIndex) {
		var args = this.GameState.Data.tutorialRaces[tutorialIndex];
		this.GameState.StartNewRaceWeekend(args, false, false, RandomSeedForTutorial(tutorialIndex));
		var drivers = new List<DriverState>(this.GameState.driverManager.m_racingDrivers);
		drivers.Sort(DriverState.CompareOnExpectedPerformanceBasedOnUpgrades);
		var playerIndex = drivers.IndexOf(this.GameState.CurrentDriver);
		DebugOut.Log("Player expected to place around "+PositionFormatter.FormattedPlacing(playerIndex)+" out of "+drivers.Count+" drivers");
		TutorialState.ResetRaceState();
	}
	
	void PlayTutorial1() {
		if(!startingTutorial) {
			startingTutorial = true;
			// Energy is charged here, and the weekend later starts with useEnergy false.
			this.GameState.Profile.UseEnergy(this.GameState.Profile.energyMechanics.energyCostPerRace);
			Invoke("ActuallyStartTutorial1", 0.50f);
		} 
	}
	
	bool ShowTutorialsForTutorial(int index) {
		return forceShowOfTutorials || !TutorialState.TutorialAlreadyCompleted(index);
	}
	
	void ActuallyStartTutorial1() {
		this.GameState.SetupForNextTutorialRace();
		
		this.GameState.StartNewRaceWeekend(useEnergy: false, consumeBoosts: false, 
										   seedOverride: CurrentRandomSeed);
		
		var race = this.GameState.Data.tutorialRaces[0];
		// The player starts from the last grid slot; for example, a race with 43 competitors gives
		// start position 42. It is set on both the tuning simulator and the player driver.
		int grid = race.maxCompetitors-1;
		
		this.GameState.raceWeekend.tuningSimulator.SetStartPositionForTutorial(grid);
		this.GameState.RaceWeekend.simulationState.driverManager.PlayerDriver.startPosition = grid;
		
		this.GameState.RaceWeekend.SkipTuning(4);
		this.GameState.RaceWeekend.StartQualifying();
	}
	
	/// <summary>
	/// Unless a first-tutorial start is pending, prepares the next tutorial race and moves to the
	/// race shop screen.
	/// </summary>
	void PlayTutorialRace(int raceIndex) {
		if(!startingTutorial) {
			this.GameState.SetupForNextTutorialRace();
			frontEnd.ChangeScreen("raceshop");
		}
	}
	
	public void OnTutorialComplete(RaceWeekend raceWeekend) {
		TutorialResultsScreen.ChangeToScreen(frontEnd);
	}
	
	void OnTutorialCompleteForCurrentWeekend() {
		OnTutorialComplete(this.GameState.RaceWeekend);
	}
	
	/// <summary>
	/// Until full play is unlocked, tutorials 3 and above count as final. A rating above 0 unlocks
	/// the career and returns to the main menu, and any other rating fails the final tutorial; all
	/// other cases progress. For example, tutorial 3 with rating 0 gives FailFinalTutorial.
	/// </summary>
	public void OnTutorialResultsAcknowledged(int tutorialBeingCompleted, int rating) {
        var finalTutorialIndex = 3;
		if(!TutorialState.FullPlayUnlocked && tutorialBeingCompleted >= finalTutorialIndex) {
			if(rating > 0) {
				TutorialState.UnlockCareer();
				TutorialState.Save();
				postTutorialAction = PostTutorialAction.ReturnToMainMenu;
			} else {
				postTutorialAction = PostTutorialAction.FailFinalTutorial;
			}
		} else {
			postTutorialAction = PostTutorialAction.ProgressToNextTutorial;
		}
		TutorialState.CompleteRaceWeekend();
		TutorialState.Save();
		
		// If the async load does not start, the completion handler runs at once with a null level
		// name, so the post-tutorial step still happens.
		if(!this.FrontEnd.backgroundLevelManager.LoadLevelAsync("RaceShop", OnRaceShopLoadComplete)) {
			OnRaceShopLoadComplete(null);
		}
	}
	
	/// <summary>
	/// Acts on postTutorialAction. A career unlock exits play mode and shows the sharable unlock
	/// news, whose close goes to OnBackButton. The other two change to the screen named by this
	/// object's name, then show either the fail popup or the follow-up popups.
	/// </summary>
	private void OnRaceShopLoadComplete(string levelName) {
		if(postTutorialAction == PostTutorialAction.ReturnToMainMenu) {
			this.GameState.ExitPlayMode();
			var sharableNewsPopup = SharableNewsPopup.FindInstance(frontEnd);
			if(sharableNewsPopup != null) {
				sharableNewsPopup.Activate(OnBackButton,
											"CAREERUNLOCKED_TITLE",
											"CAREERUNLOCKED_SUBTITLE",
											"CAREERUNLOCKED_MESSAGE",
											"DEFAULT_SOCIAL_SHARE_CAREERUNLOCK");
			}
		} else if(postTutorialAction == PostTutorialAction.FailFinalTutorial) {
			frontEnd.ChangeScreen(name);
			Game.TriggerTutorialPopupWithLines("FAIL_FINAL_TUTORIAL", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
		} else {
			frontEnd.ChangeScreen(name);
			TriggerPopups();
		}
	}
	
	/// <summary>
	/// Shows at most one popup per call, in priority order: level up, then daily reward, then the
	/// rating prompt. Dismissing a level-up or daily reward popup calls this again via
	/// OnPopupDismissed, and the daily reward claim receives it as a callback, so the next popup in
	/// line can show.
	/// </summary>
	void TriggerPopups() {
		if(this.GameState.Profile.CanLevelUp) {
			LevelUpPopup.Show(frontEnd);
		} else if(DailyRewardMechanics.testDailyRewards || this.GameState.EarnedDailyReward) {
			DailyRewardMechanics.ClaimDailyReward(this.GameState, this.FrontEnd, TriggerPopups);
		} else {
			ratingPopup.ShowIfJustified();
		}
	}
	
	public override void OnPopupDismissed(BasicPopup popupBeingDismissed) {
		if(popupBeingDismissed.GetType() == typeof(LevelUpPopup) ||
			popupBeingDismissed.GetType() == typeof(DailyRewardPopup)) {
			TriggerPopups();
		}
	}
		
	/// <summary>
	/// Leaving the screen exits play mode instead of changing screens directly.
	/// </summary>
	public override void OnBackButton() {
		this.GameState.ExitPlayMode();
	}
	
	/// <summary>
	/// Wipes the career state to defaults and redraws the panes.
	/// </summary>
	void OnResetButton() {
		TutorialState.WipeToDefaults();
		SyncChildren();
	}
	
	/// <summary>
	/// Unlocks the tutorial at the last pane index and the career, applies fixed sponsor,
	/// manufacturer, driver and team names, and shows the career unlock news.
	/// </summary>
	void OnSkipButton() {
		TutorialState.UnlockTutorial(tutorialPanes.Length - 1);
		TutorialState.UnlockCareer();
		this.GameState.SetSponsorAndManufacturer("Sprint", Car.Manufacturer.Chevy, preview: true);
		this.GameState.SetDriverAndTeamName("Player", "Team NASCAR");
		
		var sharableNewsPopup = SharableNewsPopup.FindInstance(frontEnd);
		if(sharableNewsPopup != null) {
			sharableNewsPopup.Activate(OnBackButton,
										"CAREERUNLOCKED_TITLE",
										"CAREERUNLOCKED_SUBTITLE",
										"CAREERUNLOCKED_MESSAGE",
										"DEFAULT_SOCIAL_SHARE_CAREERUNLOCK");
		}
	}
}
