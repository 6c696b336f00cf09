/*
 * Drives the main menu screen. Each time it becomes active it locks or unlocks the tutorial,
 * career and season panes from the player's profile, gives them their click handler names and
 * scroll positions, and snaps the scroll menu to the career pane or, if that is locked, to the
 * tutorial pane. The handlers named in those strings either record an analytics event and enter a
 * play mode on the game state, or show a crew chief popup saying why the pane is locked.
 * Deactivation unloads every pane. A daily reward check runs on the first activation only, and
 * OnGUI draws a build revision label outside final builds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MainMenuScreen : BasicScreen
{
	/// <summary>
	/// Revision number drawn in non-final builds and passed to analytics when a season session
	/// starts.
	/// </summary>
	public static readonly int BUILD_REVISION = 4666;
	
	public Camera menuUICamera;
	
	public FixedWidthScrollPane scrollMenu;
	public MainMenuPane tutorialPane;
	public MainMenuPane careerPane;
	public MainMenuPane[] seasonPanes;
	public MenuButton2 resetCareerButton;
	public MenuButton2 resetSeasonButton;
	public GameObject optionButtons;
		
	private readonly bool printDistroVersion = false;
	private readonly float DISTRO_VERSION = 1.287f;	
	
	/// <summary>
	/// Cleared on the first activation, so the consecutive-days reward popup is considered at most
	/// once for the lifetime of this component.
	/// </summary>
	private bool checkForDailyRewardOnNextActivation = true;
	
	/// <summary>
	/// Fixed pane order is tutorial, career, then the season panes in array order, and this order
	/// is what assigns paneIndex. Each access builds a new list, and a null seasonPanes array
	/// leaves the seasons out.
	/// </summary>
	IList<MainMenuPane> AllMenuPanes {
		get {
			var result = new List<MainMenuPane>();
			result.Add(tutorialPane);
			result.Add(careerPane);
			if(seasonPanes != null) {
				result.AddRange(seasonPanes);
			}
			return result;
		}
	}
	
	protected override void OnBecameActive() {
		base.OnBecameActive();
		
		if(checkForDailyRewardOnNextActivation) {
			checkForDailyRewardOnNextActivation = false;
			if(this.GameState.CheckForConsecutiveDaysReward()) {
				DebugOut.LogWarning(string.Format("You've logged in for {0} days in a row", this.GameState.Profile.consecutiveDaysPlayed));
				DailyRewardPopup popup = DailyRewardPopup.FindInstance(frontEnd);
				if(popup != null) {
					popup.Show();
				}
			}
		}
		optionButtons.SetActive(true);
		
		if(scrollMenu != null) {
			tutorialPane.locked = IsACareerRaceInProgress;
			// Each message string names a handler method defined further down this class.
			tutorialPane.onClickedMessage = "OnTutorialButtonClick";
			tutorialPane.onLockedClickMessage = "OnLockedTutorialButtonClick";
			
			careerPane.locked = !this.GameState.Profile.careerState.FullPlayUnlocked;
			careerPane.onClickedMessage = "OnCareerButtonClick";
			careerPane.onLockedClickMessage = "OnLockedCareerButtonClick";
			
			for(int paneIndex = 0; paneIndex < seasonPanes.Length; paneIndex++) {
				var pane = seasonPanes[paneIndex];
				var index = paneIndex;
				// A season pane is open when its index is at most unlockedSeasonTeir. For example,
				// tier 1 opens panes 0 and 1 and locks 2 onward. A negative tier locks every
				// season pane.
				if(this.GameState.Profile.unlockedSeasonTeir >= 0) {
					pane.locked = index > this.GameState.Profile.unlockedSeasonTeir;
				} else {
					pane.locked = true;
				}
				// Builds names such as OnSeasonTier2Click. Handlers exist here for indices 0 to 4,
				// and each forwards to PlaySeasonTier.
				pane.onClickedMessage = string.Format("OnSeasonTier{0}Click", index);
				pane.onLockedClickMessage = "OnLockedSeasonButtonClick";
			}
			
			// Indices follow AllMenuPanes order: the tutorial is 0, the career is 1 and the first
			// season pane is 2. SyncChildren runs after the index and count are set.
			foreach(var pane in AllMenuPanes) {
				pane.paneIndex = AllMenuPanes.IndexOf(pane);
				pane.paneCount = AllMenuPanes.Count;
				pane.SyncChildren();
			}
			
			if(!careerPane.locked) {
				scrollMenu.SnapToPane(careerPane.paneIndex);
			} else {
				scrollMenu.SnapToPane(tutorialPane.paneIndex);
			}
		}
		// Each reset button is enabled only once the matching career or season state reports
		// Started.
		if(resetCareerButton != null) {
			var careerState = this.GameState.Profile.careerState;
			var active = careerState.Started;
			resetCareerButton.locked = !active;
			resetCareerButton.SyncChildren();
		}

		if(resetSeasonButton != null) {
			var seasonState = this.GameState.Profile.seasonState;
			var active = seasonState.Started;
			resetSeasonButton.locked = !active;
			resetSeasonButton.SyncChildren();
		}
	}
	
	/// <summary>
	/// True only when the last play mode was Career and the career flow phase is InRaceWeekend;
	/// while it holds, the tutorial pane is locked.
	/// </summary>
	bool IsACareerRaceInProgress {
		get {
			if(this.GameState.Profile.careerState.lastPlayMode == global::GameState.PlayMode.Career &&
				this.GameState.Profile.careerState.CurrentPhase == CareerFlowPhase.InRaceWeekend) {
				return true;
			} else {
				return false;
			}
		}
	}

	protected override void OnBecameInactive() {
		base.OnBecameInactive();
		
		// Unloads every pane, season panes included, when the screen is left; OnBecameActive sets
		// their state again on the next activation.
		foreach(var pane in AllMenuPanes) {
			pane.Unload();
		}		
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
	}
	
	void OnTutorialButtonClick() {
		Analytics.S_Instance().TrackEvent(
			Analytics.TrackingEventCategories_e.TEC_GLOBAL, 
			"MainMenuScreen",
			"OnTutorialButtonClick", 
			0);
		this.GameState.EnterTutorialMode();
	}
	
	void OnLockedTutorialButtonClick() {
		Game.TriggerTutorialPopupWithLines("TUTORIAL_LOCKED_DUE_TO_CAREER_STATE", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
	}

	void OnCareerButtonClick() {
		Analytics.S_Instance().TrackEvent(
			Analytics.TrackingEventCategories_e.TEC_GLOBAL, 
			"MainMenuScreen",
			"OnCareerButtonClick", 
			0);
		this.GameState.EnterCareerMode();
	}
	
	void OnLockedCareerButtonClick() {
		Game.TriggerTutorialPopupWithLines("CAREER_LOCKED_MESSAGE", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
	}
	
	void OnLockedSeasonButtonClick() {
		Game.TriggerTutorialPopupWithLines("SEASON_LOCKED_MESSAGE", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
	}
	
	void OnSeasonTier0Click() { PlaySeasonTier(0); }
	void OnSeasonTier1Click() { PlaySeasonTier(1); }
	void OnSeasonTier2Click() { PlaySeasonTier(2); }
	void OnSeasonTier3Click() { PlaySeasonTier(3); }
	void OnSeasonTier4Click() { PlaySeasonTier(4); }
	
	/// <summary>
	/// Season play also requires unlockedSeasonMode, on top of the pane being unlocked. A new
	/// analytics session starts with the play state, profile and build revision before the click is
	/// tracked with the tier as its value, and then the game state enters that tier. Otherwise only
	/// an error sound plays.
	/// </summary>
	void PlaySeasonTier(int tier) {
		if (this.GameState.Profile.unlockedSeasonMode)
		{
			Analytics.S_Instance().StartNewSession(this.GameState.PlayState, this.GameState.Profile, BUILD_REVISION);
			Analytics.S_Instance().TrackEvent( 
			Analytics.TrackingEventCategories_e.TEC_GLOBAL, 
			"MainMenuScreen",
			"OnSeasonButtonClick", 
			tier);
			this.GameState.EnterSeasonMode(tier);
		}
		else
		{
			AudioController.PlayEvent("SFX_ERROR");
		}
	}
	
	/// <summary>
	/// Toggles the menu UI camera on and off, and does nothing when no camera is assigned.
	/// </summary>
	public void OnBackgroundDoubleTap()
	{
		if (menuUICamera != null)
		{
			menuUICamera.enabled = !menuUICamera.enabled;
		}
	}
	
	public void OnGUI()
	{
		if (printDistroVersion)
		{
			float h = 25.0f;
			GUILayout.BeginArea(new Rect(0, Screen.height - h, 50.0f, h));
			GUI.color = Color.black;
			GUILayout.Label("V" + DISTRO_VERSION.ToString());
			GUILayout.EndArea();
		}
		// Outside final builds the revision label sits one 25-pixel row above the bottom edge, at
		// the left of the screen.
		if (!Game.finalBuild)
		{
			float h = 25.0f;
			GUILayout.BeginArea(new Rect(0, Screen.height - h*2f, 50.0f, h));
			GUI.color = Color.black;
			GUILayout.Label("r: " + BUILD_REVISION.ToString());
			GUILayout.EndArea();
		}
	}
	
	/// <summary>
	/// Logs the press and asks the shared inbox instance to open its inbox.
	/// </summary>
	public void OnInboxButtonPress()
	{
		DebugOut.Log("Inbox button pressed!");
		Appoxee.instance.OpenInbox();
	}
}
