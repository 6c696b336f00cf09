/*
 * Provides a developer screen that draws an immediate-mode GUI column of buttons and toggles for
 * editing saved player and career state, alongside NGUI panels and labels that show profile stats.
 * When the screen becomes active, it enables only the selected panel and refreshes the labels from
 * the screen size, the career state and the user profile. Each button edits the relevant state
 * object and calls its Save at once, so changes persist without a separate commit step. Handlers
 * that change displayed values call SyncLabels afterwards so the labels match. The static
 * s_enableHud flag holds the HUD toggle and can be read without a reference to this screen.
 */
using UnityEngine;

public class DebugScreen : BasicScreen {
    /// <summary>
    /// Shared by all instances and starts true; the Toggle HUD control in OnGUI writes it on every
    /// OnGUI call.
    /// </summary>
    public static bool s_enableHud = true;
	
	public UIPanel[] panels;
	
	/// <summary>
	/// Index into panels of the single panel SyncPanelState leaves enabled; 0 selects the first.
	/// </summary>
	public int selectedPanel = 0;
	
	public GameData gameData;
	public UserProfile userProfile;
	public CareerState careerState;
	public SeasonState seasonState;
	
	public SequencePlaybackHelper sequencePlaybackHelper;
	public FPSHelper framerateHelper;
	
	public UILabel screenDimensions;
	public UILabel screenAspect;
	public UILabel experience;
	public UILabel credits;
	public UILabel bucks;
	public UILabel chassis;
	public UILabel rewinds;
	
	// Called each time the Debug screen is loaded
	void Awake() {
		
		// Disable FPS helper and framerate overlay if we're in a final build.
		if (Game.finalBuild) {
			// The null check lets a scene with no FPS helper load in final builds; disabling both
			// the component and its GameObject hides the overlay.
			if (framerateHelper != null) {
				framerateHelper.enabled = false;
				framerateHelper.gameObject.SetActive(false);
			}
		}
	}

	private void SyncPanelState()
	{
		// Enables panels[selectedPanel] and disables every other panel; if selectedPanel is
		// outside the array range, every panel ends up disabled.
		for(int i = 0; i < panels.Length; i++) {
			panels[i].enabled = (i == selectedPanel);
		}
	}
	
	/// <summary>
	/// Panel visibility and label text only change through these two calls, so they are redone each
	/// time the screen is shown.
	/// </summary>
	protected override void OnBecameActive ()
	{
		SyncPanelState();
		SyncLabels();
	}
	
	public override void OnBackButton ()
	{
		FrontEnd.ChangeScreen("main");
	}
	
	/// <summary>
	/// Unity can call OnGUI several times per frame for layout and repaint events, so every control
	/// is rebuilt on each call, and a button returns true only on the event where it was clicked.
	/// Controls stack in a left column 360 scaled units wide, separated by FlexibleSpace.
	/// </summary>
	public void OnGUI ()
	{
		GUILayout.BeginArea(new Rect(0,0,DebugUIHelper.ScaledValue(360),Screen.height));

		GUILayout.FlexibleSpace();

		// Flips and saves the profile's debugUI flag, then makes the FPS helper's enabled state
		// follow it.
		if(GUILayout.Button(userProfile.debugUI ? "Disable debug UI" : "Enable debug UI",GUILayout.Width(DebugUIHelper.ScaledValue(240)),GUILayout.Height(DebugUIHelper.ScaledValue(50))))
		{
			userProfile.debugUI = !userProfile.debugUI;
			userProfile.Save();
			framerateHelper.enabled = userProfile.debugUI;
		}

		GUILayout.FlexibleSpace();

		// The property reads and writes PlayerPrefs on each call, so this toggle's state survives
		// restarts.
		TutorialSkipDebugSetting = GUILayout.Toggle(TutorialSkipDebugSetting,"Allow Tutorial Skip",GUILayout.Width(DebugUIHelper.ScaledValue(240)),GUILayout.Height(DebugUIHelper.ScaledValue(50)));

		GUILayout.FlexibleSpace();

		// Nothing is saved here; this only sets the component's enabled flag for the running
		// session.
		framerateHelper.enabled = GUILayout.Toggle(framerateHelper.enabled,"Toggle FPS counter",GUILayout.Width(DebugUIHelper.ScaledValue(240)),GUILayout.Height(DebugUIHelper.ScaledValue(50)));
		
		if(GUILayout.Button("Unlock Season mode", GUILayout.Width(DebugUIHelper.ScaledValue(240)),GUILayout.Height(DebugUIHelper.ScaledValue(50))))
		{
			// Unlocks season mode at tier 0 and saves the profile.
			userProfile.unlockedSeasonMode = true;
			userProfile.unlockedSeasonTeir = 0;
			userProfile.Save();
		}
		
		GUILayout.FlexibleSpace();

		if (GUILayout.Button("Add Consumable Boosts", GUILayout.Width(DebugUIHelper.ScaledValue(240)),GUILayout.Height(DebugUIHelper.ScaledValue(50)))) {
			// Acts on the career state held by userProfile rather than the careerState field, and
			// saves that object.
			userProfile.careerState.AddConsumableBoostsForTest();
			userProfile.careerState.Save();
		}

		GUILayout.FlexibleSpace();
		
		// The label shows the race 1-based, so CurrentRace 0 reads "Skip race 1 (...)". The label
		// is rebuilt on every OnGUI call, which looks up the race details each time.
		if(GUILayout.Button(string.Format("Skip race {0} ({1})",careerState.CurrentRace+1,gameData.RaceDetailsForRaceIndex(careerState.CurrentRace, careerState.CurrentSeason).trackDetails.displayName), GUILayout.Width(DebugUIHelper.ScaledValue(360)),GUILayout.Height(DebugUIHelper.ScaledValue(50))))
		{
			SkipRace();
		}
		
		GUILayout.FlexibleSpace();
		
		// Same as the career skip, but it reads and advances seasonState.
		if(GUILayout.Button(string.Format("Skip season race {0} ({1})",seasonState.CurrentRace+1,gameData.RaceDetailsForRaceIndex(seasonState.CurrentRace, seasonState.CurrentSeason).trackDetails.displayName), GUILayout.Width(DebugUIHelper.ScaledValue(360)),GUILayout.Height(DebugUIHelper.ScaledValue(50))))
		{
			SkipSeasonRace();
		}
		
		GUILayout.FlexibleSpace();
		
		// Uses the same career race label as the skip button, but moves the career to the race
		// results instead of the next race.
		if(GUILayout.Button(string.Format("Skip to race summary {0} ({1})",careerState.CurrentRace+1,gameData.RaceDetailsForRaceIndex(careerState.CurrentRace, careerState.CurrentSeason).trackDetails.displayName), GUILayout.Width(DebugUIHelper.ScaledValue(360)),GUILayout.Height(DebugUIHelper.ScaledValue(50))))
		{
			SkipToRaceSummary();
		}

		GUILayout.FlexibleSpace();
		
		s_enableHud = GUILayout.Toggle(s_enableHud,"Toggle HUD",GUILayout.Width(DebugUIHelper.ScaledValue(240)),GUILayout.Height(DebugUIHelper.ScaledValue(50)));

		GUILayout.FlexibleSpace();

		// Keeps the prior index so SyncPanelState runs only when the grid selection changes, not
		// on every OnGUI call.
		int oldPanel = selectedPanel;
		selectedPanel = GUILayout.SelectionGrid(selectedPanel,new string[] {
			"Profile Stats"
		},1,GUILayout.Width(DebugUIHelper.ScaledValue(240)),GUILayout.Height(DebugUIHelper.ScaledValue(50)));
		if(oldPanel != selectedPanel)
		{
			SyncPanelState();
		}

		GUILayout.FlexibleSpace();
		
		if(GUILayout.Button("Award achievements", GUILayout.Width(DebugUIHelper.ScaledValue(240)),GUILayout.Height(DebugUIHelper.ScaledValue(50))))
		{
			SocialProfile.S_Instance().EarnedAchievementProgress(5,100);
		}

		GUILayout.FlexibleSpace();
		
		GUILayout.EndArea();
	}

	/// <summary>
	/// Stored in PlayerPrefs as an int. Any nonzero value reads as true, and writes store 1 or 0.
	/// With no key set, GetInt returns 0, so the setting starts false.
	/// </summary>
	private bool TutorialSkipDebugSetting	{
		get { return PlayerPrefs.GetInt("debug.allowtutorialskip") != 0; }
		set { PlayerPrefs.SetInt("debug.allowtutorialskip", value?1:0); }
	}
	
	/// <summary>
	/// Sets the next career race to index 1 with a second argument of 0, moves the career to the
	/// InRaceShop phase, and saves.
	/// </summary>
	private void SkipPastSpeedweeks()
	{
		careerState.SetNextRace(1,0);
		careerState.CurrentPhase = CareerFlowPhase.InRaceShop;
		careerState.Save();
	}
	
	/// <summary>
	/// Same as SkipPastSpeedweeks, but the next race index is 2.
	/// </summary>
	private void SkipPastDaytona()
	{
		careerState.SetNextRace(2,0);
		careerState.CurrentPhase = CareerFlowPhase.InRaceShop;
		careerState.Save();
	}

	private void SkipRace()
	{
		// Advances by one: from CurrentRace 3 the next race becomes 4. The phase is then set to
		// InRaceShop and the state saved.
		careerState.SetNextRace(careerState.CurrentRace + 1,0);
		careerState.CurrentPhase = CareerFlowPhase.InRaceShop;
		careerState.Save();
	}
	
	private void SkipSeasonRace()
	{
		// Season counterpart of SkipRace; it changes and saves seasonState only.
		seasonState.SetNextRace(seasonState.CurrentRace + 1,0);
		seasonState.CurrentPhase = CareerFlowPhase.InRaceShop;
		seasonState.Save();
	}
	
	private void SkipToRaceSummary()
	{
		// Puts the career in a race weekend at the results step, and FakeRaceInformation runs
		// before the save so the faked data is saved with it.
		careerState.CurrentPhase = CareerFlowPhase.InRaceWeekend;
		careerState.CurrentRaceWeekendPhase = RaceWeekendPhase.RaceResults;
		
		careerState.FakeRaceInformation();
		careerState.Save();		
	}

	private void SyncLabels()
	{
		// Aspect is width divided by height to four decimals: 1920 x 1080 gives 1.7778.
		screenDimensions.text = string.Format("{0} x {1}",Screen.width,Screen.height);

		screenAspect.text = string.Format("{0:0.0000}",(float)Screen.width/(float)Screen.height);
		
		credits.text = careerState.PlayerCredits.ToString();
		bucks.text = userProfile.playerBucks.ToString();
		// The chassis label shows the profile's energyRemaining.
		chassis.text = userProfile.energyRemaining.ToString();
		rewinds.text = userProfile.rewindsRemaining.ToString();
		// The level is shown 1-based, followed by current progress over the amount needed for the
		// next level. For example, playerLevel 2, levelProgress 300 and ProgressForNextLevel 1000
		// read "3 (300 / 1000)".
		experience.text = string.Format("{0} ({1} / {2})",userProfile.playerLevel+1,userProfile.levelProgress,userProfile.ProgressForNextLevel,userProfile.ProportionOfNextLevel*100);
	}
	
	//-----
	// popup callbacks:    (denoted by name)
	//-----
	// PROFILE TAB DEBUGS
	
	private void MaxAllStats()
	{
		// Maxes stats in both the profile and the career state, saves the profile, then refreshes
		// the labels.
		userProfile.MaxAllStats();
		careerState.MaxAllStats();
		userProfile.Save();
		SyncLabels();
	}

	// EXP Handlers.
	private void AddXP100()
	{
		// Each handler in these groups changes one value, saves the object that owns it, then
		// calls SyncLabels so the numbers on screen match.
		userProfile.AddLevelProgress(100);
		userProfile.Save();
		SyncLabels();
	}

	private void AddXP1000()
	{
		userProfile.AddLevelProgress(1000);
		userProfile.Save();
		SyncLabels();
	}
	
	private void AddXP5000()
	{
		userProfile.AddLevelProgress(5000);
		userProfile.Save();
		SyncLabels();
	}
	
	private void ResetXP()
	{
		userProfile.ResetLevels();
		userProfile.Save();
		SyncLabels();
	}
	
	// Rewinds Handlers.
	private void AddRewinds1()
	{
		// Rewinds are added as bought rewinds; the rewinds label shows rewindsRemaining.
		userProfile.AddBoughtRewinds(1);
		userProfile.Save();
		SyncLabels();
	}
	
	private void AddRewinds10()
	{
		userProfile.AddBoughtRewinds(10);
		userProfile.Save();
		SyncLabels();
	}
	
	private void AddRewinds50()
	{
		userProfile.AddBoughtRewinds(50);
		userProfile.Save();
		SyncLabels();
	}
	
	private void ResetRewinds()
	{
		userProfile.ResetRewinds();
		userProfile.Save();
		SyncLabels();
	}
	
	// $$$ Handlers.
	private void AddBucks1()
	{
		// Bucks live on userProfile, so these handlers save the profile.
		userProfile.AddBucks(1);
		userProfile.Save();
		SyncLabels();
	}
	
	private void AddBucks10()
	{
		userProfile.AddBucks(10);
		userProfile.Save();
		SyncLabels();
	}
	
	private void AddBucks100()
	{
		userProfile.AddBucks(100);
		userProfile.Save();
		SyncLabels();
	}
	
	private void ResetBucks()
	{
		userProfile.ResetBucks();
		userProfile.Save();
		SyncLabels();
	}
	
	// CHASSIS Handlers.
	private void AddChassis1()
	{
		// Chassis handlers change the profile's energy, which is the value the chassis label
		// shows.
		userProfile.AddEnergy(1);
		userProfile.Save();
		SyncLabels();
	}
	
	private void AddChassis10()
	{
		userProfile.AddEnergy(10);
		userProfile.Save();
		SyncLabels();
	}
	
	private void AddChassis50()
	{
		userProfile.AddEnergy(50);
		userProfile.Save();
		SyncLabels();
	}
	
	private void ResetChassis()
	{
		userProfile.ResetEnergy();
		userProfile.Save();
		SyncLabels();
	}
	
	// CASH Handlers.
	private void AddCredits1K()
	{
		// Credits live on careerState, so these handlers save careerState rather than the profile.
		careerState.AddCredits(1000);
		careerState.Save();
		SyncLabels();
	}
	
	private void AddCredits100K()
	{
		careerState.AddCredits(100000);
		careerState.Save();
		SyncLabels();
	}
	
	private void AddCredits10M()
	{
		careerState.AddCredits(10000000);
		careerState.Save();
		SyncLabels();
	}
	
	private void ResetCredits()
	{
		careerState.ResetCredits();
		careerState.Save();
		SyncLabels();
	}
	
	// Career Tab
	
	private void MarkTutorialsAsSeen()
	{
		// Delegates to RaceActionSimulator with the profile; no save or label refresh follows
		// here.
		RaceActionSimulator.MarkTutorialsAsSeen(userProfile);
	}
	
	
	// Race Tab
	
	private void FakeRace()
	{ 
	}
}
