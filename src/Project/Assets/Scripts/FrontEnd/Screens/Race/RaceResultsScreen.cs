/*
 * Shows the post-race results and rewards one step at a time. On activation it snapshots the level
 * bar, moves the play state into the post-race phase if needed, and builds a list of string keys
 * for the summary text. It then starts a chain of Invoke calls that reveal prize, sponsor, action
 * and target money one second apart. After that, Update runs a timed tick-up of the total, which
 * leads to the bucks and XP reveals. exitedEarly and totalAnimationTime are the state these steps
 * share.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using deltaDNA;

public class RaceResultsScreen : BasicScreen
{
	public const string kScreenName = "race.results";

	/// <summary>
	/// Delay in seconds before the first reveal and between later steps: prize at 1s, sponsor at
	/// 2s, action at 3s, target at 4s and the total tick-up from 5s.
	/// </summary>
	const float kProgressionDelay = 1f;
	/// <summary>
	/// With the tick-up at 5s, bucks appear on the first frame past 7s and XP about a second later.
	/// </summary>
	const float kTotalAnimationDuration = 2f;

	public RaceWeekend raceWeekend;
	public RaceOrder raceOrder;

	public UILabel summaryLabel;
	public UILabel pitCrewFeedbackLabel;
	public PositionDisplayHelper playerPositionHelper;
	public UITexture trackLogo;

	// Reward labels and icons
	public UILabel prizeMoneyLabel;
	public UILabel actionBonusLabel;
	public UILabel sponsorPayoutLabel;
	public UILabel targetBonusLabel;
	public UILabel totalEarnedLabel;
	public UILabel bucksEarnedLabel;
	public UISprite bucksIcon;

	// XP bar
	public LevelBar levelBar;

	/// <summary>
	/// Holds string-table keys, not display text; only the first entry is shown, and the continue
	/// handler removes entries one at a time.
	/// </summary>
	private List<string> lines = new List<string>();
	private IPlayState playState;
	private ShareButton m_shareButton;
	private bool exitedEarly;
	/// <summary>
	/// ShowTotal sets this to 0 to start the tick-up, Update sets it back to -1 when finished, and
	/// OnBecameActive resets it so a reopened screen starts idle.
	/// </summary>
	private float totalAnimationTime = -1f;	// Counting from 0 ... stop when it passes kTotalAnimationDuration
	/// <summary>
	/// Set in OnBecameActive from the difference between profile progress and the level bar
	/// snapshot, and applied in the XP step.
	/// </summary>
	private int experienceGained;

	readonly bool debugForceShowStandings = false;	// Set to true to override standings not showing for non-season races

	/////////////////////////////
	// Screen lifecycle
	/////////////////////////////
	public static void ChangeToScreen(FrontEnd frontEnd)
	{
		frontEnd.ChangeScreen(kScreenName);
	}

	/// <summary>
	/// On a first career race there are two lines, so the first press shows the second line and the
	/// second press leaves. Setting exitedEarly before leaving makes every pending reveal step
	/// return without acting.
	/// </summary>
	void OnContinueButton()
	{
		if (lines.Count > 1)
		{
			lines.RemoveAt(0);
			RefreshText();
		}	
		else
		{
			exitedEarly = true;
			ProgressToNextScreen();
		}
	}

	private void ProgressToNextScreen()
	{
		string eventName = "RaceResult";

		// For career race 3 the event name becomes "RaceResult-Career3"; any mode that is neither
		// career nor season is labelled tutorial.
		if (GameState.InCareerMode)
		{
			eventName += "-Career";
			eventName += GameState.CurrentDriver.m_raceDetails.raceNumber;
		}
		else if (GameState.InSeasonMode)
		{
			eventName += "-Season";
		}
		else
		{
			eventName += "-Tutorial";
		}
		string track = GameState.CurrentDriver.m_raceDetails.raceNumber + " " + GameState.CurrentDriver.m_raceDetails.raceName;
		// racePosition is zero-based, so add one for the placing players see.
		int displayPlacing = GameState.CurrentDriver.racePosition + 1;
		TriggerAnalytics(eventName, track, displayPlacing);

		// A racePosition of 0 is a win, which unlocks the career's first-win sponsor; nothing
		// happens when there is no career state.
		if (GameState.CurrentDriver.racePosition == 0 && this.GameState.Profile.careerState != null)
		{
			this.GameState.Profile.careerState.UnlockSponsor(this.GameState.Profile.careerState.unlockSponsorOnFirstWin.name);
		}

		// Standings are shown only before a chase race or after the season's last race; otherwise
		// the player goes straight to the race shop.
		bool showStandings = debugForceShowStandings || GameState.NextRaceIsAChaseRace || GameState.CurrentRaceIsLastOfSeason;
		if (showStandings)
		{
			frontEnd.ChangeScreen("postrace.standings");
		}
		else
		{
			GameState.ProgressToRaceShop();
		}
	}

	/// <summary>
	/// Shows the localised text for the current key, or a blank label when no keys remain. It also
	/// refreshes the position display, the share text and the pit crew feedback.
	/// </summary>
	private void RefreshText()
	{
		if (lines.Count > 0)
		{
			summaryLabel.text = StringDB.Get(lines[0]);
		}
		else
		{
			summaryLabel.text = string.Empty;
		}

		if (playerPositionHelper != null)
		{
			playerPositionHelper.position = GameState.CurrentDriver.racePosition;
			playerPositionHelper.SyncChildren();
		}

		// The share button lookup is cached once it is found, so the child search repeats only
		// while no button is found.
		if (m_shareButton == null)
		{
			m_shareButton = GetComponentInChildren<ShareButton>();
		}
		if (m_shareButton != null)
		{
			string trackName = GameState.CurrentDriver.m_raceDetails.trackDetails.displayName;
			string post = StringDB.Get("DEFAULT_SOCIAL_SHARE_RESULT").Replace("[POSITION]", PositionFormatter.FormattedPlacing(GameState.CurrentDriver.racePosition)).Replace("[TRACK]", trackName);
			m_shareButton.SetPostingText(post);
		}
	
		if (pitCrewFeedbackLabel != null)
		{
			// Feedback is shown only when the average pit time is above zero. Training level is a
			// fraction scaled to a percentage, so 2.5 and 0.8 give "2.50s (80%)".
			if (GameState.CurrentDriver.AveragePitTime > 0.0f)
			{
				// Bear in mind we're fiddling with display values here (plus a conversion to %age): it should be possible to drive the % string
				// directly out of pit crew model
				string pitBonusString = string.Format("{0:0.00}s ({1:0}%)", GameState.CurrentDriver.AveragePitTime, GameState.CurrentDriver.AveragePitCrewTrainingLevel*100.0f);
 				string text = StringDB.Get("RACERESULTS_PITCREW_FEEDBACK").Replace("%PITCREW_FEEDBACK%", pitBonusString);
				pitCrewFeedbackLabel.text = text;
			}
			else
			{
				pitCrewFeedbackLabel.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Packs XP, premium bucks and credits (TotalEarned) into a reward product set. placesGained is
	/// racePosition minus startPosition, so starting 10th (9) and finishing 3rd (2) gives -7: a
	/// negative value means places were gained.
	/// </summary>
	private void TriggerAnalytics(string raceData, string track, int displayPlacing)
	{
		deltaDNA.DDProductSet productSet = new deltaDNA.DDProductSet();
		productSet.AddItem("xp", "experience", GameState.ExperienceAwardedThisRace);
		productSet.AddVirtualCurrency("eBucks", "PREMIUM", RewardMechanics.BucksForCompletingRace(GameState.PlayState.RaceStageResults));
		productSet.AddVirtualCurrency("credits", "GRIND", TotalEarned);

		Dictionary<string, object> parms;

		var rewardDict = new Dictionary<string, object>
		{
			{ "rewardName", "Reward" },
			{ "rewardProducts", productSet.GetAsDict() }
		};

		parms = new Dictionary<string, object>()
		{
			{ "missionName", track },
			{ "missionID", GameState.CurrentDriver.m_raceDetails.raceNumber.ToString() },
			{ "isTutorial", GameState.InTutorialMode },
			{ "reward", rewardDict }
		};

		Dictionary<string, object> customMetrics = GameState.CurrentDriver.GetUpgradeDataForAnalytics();
		customMetrics.Add("finishingPosition", displayPlacing);
		customMetrics.Add("placesGained", GameState.CurrentDriver.racePosition - GameState.CurrentDriver.startPosition);

		if (GameState.InCareerMode)
		{
			customMetrics.Add("raceMode", "CAREER");
		}
		else if (GameState.InSeasonMode)
		{
			customMetrics.Add("raceMode", "SEASON");
			customMetrics.Add("proDriverName", GameState.CurrentDriver.DisplayName);
		}
		else
		{
			customMetrics.Add("raceMode", "TUTORIAL");
		}

		// Only the player race result
		if (GameState.CurrentDriver.stillRunning)
		{
			Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, raceData, track, displayPlacing, "missionCompleted", parms, customMetrics);
		}
		else
		{
			Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, raceData, track, displayPlacing, "missionFailed", parms, customMetrics);
		}

		// this is a good time to post analytics data
		DeltaDNAInstance.S_Instance().StartUpload();
	}

	/// <summary>
	/// Blanks every reward label and hides the bucks icon so each value can appear on its own
	/// later; a label left unassigned is skipped.
	/// </summary>
	void ClearTotals()
	{
		if (prizeMoneyLabel != null)
		{
			prizeMoneyLabel.text = string.Empty;
		}

		if (actionBonusLabel != null)
		{
			actionBonusLabel.text = String.Empty;
		}

		if (sponsorPayoutLabel != null)
		{
			sponsorPayoutLabel.text = String.Empty;
		}

		if (targetBonusLabel != null)
		{
			targetBonusLabel.text = String.Empty;
		}

		if (totalEarnedLabel != null)
		{
			totalEarnedLabel.text = string.Empty;
		}

		if (bucksEarnedLabel != null)
		{
			bucksEarnedLabel.text = string.Empty;
		}

		if (bucksIcon != null)
		{
			bucksIcon.enabled = false;
		}
	}

	void RefreshLogo()
	{
		if (trackLogo != null)
		{
			trackLogo.mainTexture = GameState.RaceWeekend.RaceDetails.RaceLogo;
		}
	}

	// This is called when we're shown
	protected override void OnBecameActive()
	{
		playState = GameState.PlayState;

		// This snapshot must be taken before ProgressToPostRace so the bar still holds the
		// pre-race level and progress.
		if (levelBar != null)
		{
			UserProfile p = GameState.Profile;
			levelBar.currentLevel = p.playerLevel;
			levelBar.levelProgress = p.levelProgress;
			levelBar.SyncChildren();
		}

		// If the play state is already in PostRace, the transition is skipped when the screen is
		// shown again.
		if (GameState.PlayState.CurrentRaceWeekendPhase != RaceWeekendPhase.PostRace)
		{
			LevelMechanics.LogLevelStats("Progressing to PostRace: before", GameState.Profile);
			GameState.ProgressToPostRace();
			LevelMechanics.LogLevelStats("Progressing to PostRace: after", GameState.Profile);
		}
		
		// With progress 40 before and 65 after, experienceGained is 25; without a level bar it is
		// 0.
		experienceGained = (levelBar != null) ? GameState.Profile.levelProgress - levelBar.levelProgress : 0;

		lines.Clear();
		if ((GameState.InCareerMode) && (GameState.PlayState.OnFirstRace))
		{
			lines.Add("CONVERSATION_RACE_FIRSTRESULTS_01_CREWCHIEF");
			lines.Add("CONVERSATION_RACE_FIRSTRESULTS_02_CREWCHIEF");
		}	
		else
		{
		if (GameState.CurrentRaceIsLastBeforeChase)
			lines.Add("RACERESULTS_ABOUTTOSTARTCHASE");
		else if (GameState.CurrentRaceIsLastOfSeason)
			lines.Add("RACERESULTS_ENDOFSEASON");
		else
			lines.Add("RACERESULTS_FEEDBACK");
		}
		exitedEarly = false;

		RefreshText();
		RefreshLogo();
		ClearTotals();

		totalAnimationTime = -1f;
		// Starts the reveal chain one delay later. Each step schedules the next by method name, so
		// renaming a step method silently breaks the chain.
		Invoke("ShowPrizeMoney", kProgressionDelay);
	}

	int PrizeMoney
	{
		get { return this.GameState.CurrentDriver.PrizeMoney; }
	}

	int ActionBonus
	{
		get { return this.playState.ActionBonus; }
	}

	int SponsorPayout
	{
		get { return this.GameState.CurrentDriver.SponsorBonus(this.GameState.Data.carPrefabManager); }
	}

	int TargetBonus
	{
		get { return this.GameState.CurrentDriver.TargetBonus(this.GameState.driverManager); }
	}

	/// <summary>
	/// Recomputed from the four components on every read, and Update reads it every frame during
	/// the tick-up.
	/// </summary>
	int TotalEarned
	{
		get { return PrizeMoney + ActionBonus + SponsorPayout + TargetBonus; }
	}

	/// <summary>
	/// Replays the widget's TweenScale from the start; a widget without one is left still.
	/// </summary>
	void BoomWidget(UIWidget widget)
	{
		if (widget != null)
		{
			TweenScale tweenScale = widget.gameObject.GetComponent<TweenScale>();
			if (tweenScale != null)
			{
				tweenScale.Reset();
				tweenScale.Play(true);
			}
		}
	}

	////////////////////////////////////////////////////////
	// Reveal the rewards
	////////////////////////////////////////////////////////

	// Step 1 - show prize money
	void ShowPrizeMoney()
	{
		if (exitedEarly)
		{
			return;
		}

		if (prizeMoneyLabel != null)
		{
			prizeMoneyLabel.text = PrizeMoney.ToString("C0", CultureInfo.CurrentCulture);
			BoomWidget(prizeMoneyLabel);
			AudioController.PlayEvent("SFX_TICKER_IN");
		}

		Invoke("ShowSponsorBonus", kProgressionDelay);
	}

	// Step 2 - show payout
	void ShowSponsorBonus()
	{
		if (exitedEarly)
		{
			return;
		}

		if (sponsorPayoutLabel != null)
		{
			sponsorPayoutLabel.text = SponsorPayout.ToString("C0", CultureInfo.CurrentCulture);
			BoomWidget(sponsorPayoutLabel);
			AudioController.PlayEvent("SFX_TICKER_IN");
		}

		Invoke("ShowActionBonus", kProgressionDelay);
	}

	// Step 3 - show action bonus
	void ShowActionBonus()
	{
		if (exitedEarly)
		{
			return;
		}

		if (actionBonusLabel != null)
		{
			actionBonusLabel.text = ActionBonus.ToString("C0", CultureInfo.CurrentCulture);
			BoomWidget(actionBonusLabel);
			AudioController.PlayEvent("SFX_TICKER_IN");
		}

		Invoke("ShowTargetBonus", kProgressionDelay);
	}

	// Step 4 - show target bonus
	void ShowTargetBonus()
	{
		if (exitedEarly)
		{
			return;
		}

		if (targetBonusLabel != null)
		{
			targetBonusLabel.text = TargetBonus.ToString("C0", CultureInfo.CurrentCulture);
			BoomWidget(targetBonusLabel);
			AudioController.PlayEvent("SFX_TICKER_IN");
		}

		Invoke("ShowTotal", kProgressionDelay);
	}

	// Step 5 - tickup from zero to total earned
	void ShowTotal()
	{
		if (exitedEarly)
		{
			// After an early exit no tick-up starts; the tally sound is stopped and the end sound
			// played instead.
			AudioController.StopEvent("SFX_TICKER_TALLY");
			AudioController.PlayEvent("SFX_TICKER_END");
			return;
		}

		// The later steps depend on this label: without it totalAnimationTime stays -1, so the
		// bucks and XP steps are never reached.
		if (totalEarnedLabel != null)
		{
			int total = 0;
			totalEarnedLabel.text = total.ToString("C0", CultureInfo.CurrentCulture);
			totalAnimationTime = 0f;
			AudioController.PlayEvent("SFX_TICKER_TALLY");
		}
	}

	// Step 5.5 - what the ticker is steping through: a smooth step over a fixed duration.
	void Update()
	{
		// Example: with a total of 1000, at 0.5s t is 0.25 and SmoothStep gives 3t²−2t³ = 0.15625,
		// shown as 156; at 1s it shows 500.
		if (totalAnimationTime >= 0f)
		{
			totalAnimationTime += Time.deltaTime;
			int total = 0;
			// Once past the duration, the label snaps to the exact total, the timer goes idle and
			// step 6 is called directly instead of through Invoke.
			if (totalAnimationTime > kTotalAnimationDuration)
			{
				totalAnimationTime = -1f;
				total = TotalEarned;
				ShowBucksEarned();
				AudioController.StopEvent("SFX_TICKER_TALLY");
				AudioController.PlayEvent("SFX_TICKER_END");
			}
			else
			{
				float t = totalAnimationTime / kTotalAnimationDuration;
				total = Mathf.RoundToInt(Mathf.SmoothStep(0f,(float)TotalEarned, t));
			}

			if (totalEarnedLabel != null)
			{
				totalEarnedLabel.text = total.ToString("C0", CultureInfo.CurrentCulture);
			}
		}
	}

	// Step 6 - Reveal bucks bonus
	void ShowBucksEarned()
	{
		if (exitedEarly)
		{
			AudioController.StopEvent("SFX_TICKER_TALLY");
			AudioController.PlayEvent("SFX_TICKER_END");
			return;
		}

		// Bucks are shown only when both the label and the icon exist. A zero amount shows "0"
		// without the pop animation.
		if (bucksEarnedLabel != null && bucksIcon != null)
		{
			int bucks = RewardMechanics.BucksForCompletingRace(GameState.PlayState.RaceStageResults);
			bucksIcon.enabled = true;
			bucksEarnedLabel.text = bucks.ToString();
			if (bucks > 0)
			{
				BoomWidget(bucksEarnedLabel);
				BoomWidget(bucksIcon);
			}
		}

		// The XP step is scheduled even when the bucks widgets are missing.
		Invoke("ShowExperienceGained", kProgressionDelay);
	}

	// Step 7 - Reveal XP gained
	private void ShowExperienceGained()
	{
		if (levelBar != null)
		{
			// Advances the bar from its pre-race snapshot by the gain measured on activation.
			levelBar.AddLevelProgress(experienceGained);
		}
	}

	/// <summary>
	/// Marks an early exit so pending steps stop, then leaves play mode without calling
	/// ProgressToNextScreen, so its analytics and sponsor unlock do not run on this path.
	/// </summary>
	public override void OnBackButton()
	{
		exitedEarly = true;
		GameState.ExitPlayMode();
	}
}
