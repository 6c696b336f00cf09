/*
 * Shows the results of a finished tutorial race and grants its rewards. When the screen becomes
 * active it reads the tutorial in progress from the career state and computes the star rating, the
 * experience gained over the previous best and a first-time cash bonus. It applies these to the
 * profile at once, unless tutorial 0 still needs a player name; then they are applied after name
 * entry. A reveal chain then runs through Invoke one step per second (stars, experience bar, cash,
 * energy), and the exitedEarly flag stops any pending step once the player continues.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

public class TutorialResultsScreen : BasicScreen
{
	public UILabel titleLabel;
	public UILabel feedbackLabel;
	public UILabel cashReward;
	public GameObject energyReward;
	public PositionDisplayHelper playerPositionHelper;
	public LevelBar levelBar;
	public StarRating starRating;

	const float kProgressionDelay = 1f;

	/// <summary>
	/// Only set when a tutorial is in progress, so otherwise it keeps the value from the previous
	/// activation.
	/// </summary>
	private int tutorialBeingCompleted;
	private String tutorialTitle = String.Empty;
	private bool exitedEarly = false;

	private int experienceGained;
	private int previousRating;
	private int newRating;
	private int cashToAward;

	private bool energyAwarded;
	const float kEnergyRewardAmount = 1;

	public static void ChangeToScreen(FrontEnd frontEnd)
	{
		frontEnd.ChangeScreen(kScreenName);
	}

	/// <summary>
	/// True only for tutorial 0 when no name has been entered; false when PlayState is not a
	/// CareerState.
	/// </summary>
	private bool StillNeedsToEnterName {
		get {
			if (TutorialState != null && TutorialState.NameEntered == false && TutorialState.TutorialInProgress != null)
			{
				return (TutorialState.TutorialInProgress == 0);
			}
			return false;
		}
	}
	
	protected override void OnBecameActive()
	{
		exitedEarly = false;
		energyAwarded = false;

		if (levelBar != null)
		{
			UserProfile profile = GameState.Profile;
			levelBar.currentLevel = profile.playerLevel;
			levelBar.levelProgress = profile.levelProgress;
			levelBar.SyncChildren();
		}

		// Rating, experience and cash are only recalculated here; with no tutorial in progress the
		// fields keep their earlier values.
		if (TutorialState.TutorialInProgress != null)
		{
			tutorialBeingCompleted = TutorialState.TutorialInProgress.Value;
			CalculateRatingAndXPGain();
			// When a name is still needed, OnNameFlowCompleted applies the rewards later, so the
			// tutorial is completed only once.
			if (!StillNeedsToEnterName)
			{
				ApplyXPGainAndCompleteTutorial();
			}
		}


		TutorialMenuScreen tutorialMenuScreen = TutorialMenuScreen.FindInstance(frontEnd);
		if (tutorialMenuScreen != null)
		{
			tutorialTitle = tutorialMenuScreen.TutorialTitle(tutorialBeingCompleted);
		}
		else
		{
			DebugOut.LogError("Could not find tutorial menu screen to ask for title");
		}

		ShareButton shareButton = GetComponentInChildren<ShareButton>();
		if (shareButton != null)
		{
			string shareText = StringDB.Get("DEFAULT_SOCIAL_SHARE_SPEEDWEEKS_STARS");
			shareText = shareText.Replace("[RANK]", newRating.ToString());
			shareText = shareText.Replace("[INDEX]", StringDB.Get(tutorialTitle));
			shareButton.SetPostingText(shareText);	
		}

		GameState.CheckForConsecutiveDaysReward();
		GameState.EarnDailyRewardOnRaceCompletion();
		// Reset shows the previous rating and hides the reward widgets, so AwardStars can animate
		// from the old rating to the new one.
		Reset();
		SyncText();
		Invoke("AwardStars", kProgressionDelay);
	}

	/// <summary>
	/// Experience is paid only for improvement: going from 1 to 3 stars gives
	/// ExperienceForTutorialRating(3) minus ExperienceForTutorialRating(1), and replaying at the
	/// same or a lower rating gives 0.
	/// </summary>
	private void CalculateRatingAndXPGain()
	{
		previousRating = TutorialState.BestRatingForTutorial(tutorialBeingCompleted);
		newRating = CalculateRating(tutorialBeingCompleted, GameState.RaceWeekend);	
		experienceGained = 0;

		if (newRating > previousRating)
		{
			int previousExperience = RewardMechanics.ExperienceForTutorialRating(previousRating);
			int newExperience = RewardMechanics.ExperienceForTutorialRating(newRating);
			experienceGained = newExperience - previousExperience;	
		}

		cashToAward = RewardMechanics.GetFirstTimeBonus(newRating, previousRating);
	}

	/// <summary>
	/// The flag makes the single energy grant happen at whichever comes first, the end of the
	/// reveal chain or OnContinueButton.
	/// </summary>
	private void AwardEnergyIfNecessary()
	{
		if (!energyAwarded)
		{
			energyAwarded = true;
			GameState.Profile.AddEnergy(kEnergyRewardAmount);
		}
	}

	private void ApplyXPGainAndCompleteTutorial()
	{
		DebugOut.Log(String.Format("Completing tutorial #{0}", tutorialBeingCompleted));

		TutorialState.OnTutorialComplete(tutorialBeingCompleted, newRating);
		if (experienceGained > 0)
		{
			GameState.Profile.AddLevelProgress(experienceGained);
		}

		if (cashToAward > 0)
		{
			GameState.PlayState.AddCredits(cashToAward);
		}

		GameState.Profile.Save();
		
		// racePosition is zero-based, so 0 is a win.
		if (GameState.CurrentDriver.racePosition == 0)
		{
			SocialProfile.S_Instance().EarnedAchievementProgress((int)SocialProfile.AchievementID_e.A_SPEEDWEEKS_WIN, 100.0f);
		}

		TriggerAnalytics("RaceResult-Tutorial", "tutorial"+tutorialBeingCompleted, GameState.CurrentDriver.racePosition);
	}

	/// <summary>
	/// placingsRequiredForTutorialRating holds one-based placings per star, while racePosition is
	/// zero-based, hence the minus one. The loop keeps the highest index whose placing is met.
	/// Example: placings {3,2,1} and racePosition 1 (second place) meet index 0 (1&lt;=2) and index
	/// 1 (1&lt;=1) but not index 2 (1&lt;=0), giving bestStarIndex 1 and 2 stars. An index above 2
	/// falls through to 0.
	/// </summary>
	public static int CalculateRating(int tutorialBeingCompleted, RaceWeekend raceWeekend)
	{
		DriverState driver = raceWeekend.raceSimulator.simulationState.driverManager.PlayerDriver;

		int bestStarIndex = -1;
		
		for (int starIndex = 0; starIndex < raceWeekend.RaceDetails.placingsRequiredForTutorialRating.Length; starIndex++)
		{
			int positionGottenStarIsGiven = raceWeekend.RaceDetails.placingsRequiredForTutorialRating[starIndex];
			int indexThatPositionGottenStarIsGiven = positionGottenStarIsGiven - 1;
			if (driver.racePosition <= indexThatPositionGottenStarIsGiven)
			{
				bestStarIndex = starIndex;
			}
		}

		switch (bestStarIndex)
		{
			case -1: 
				return 0; 
			case 0: 
				return 1; 
			case 1: 
				return 2;
			case 2: 
				return 3;
		}

		return 0;
	}
	
	private CareerState TutorialState
	{
		get { return GameState.PlayState as CareerState;}
	}

	/// <summary>
	/// Each reveal step returns early on exitedEarly, so Invokes still pending after the player
	/// continues do nothing.
	/// </summary>
	private void AwardStars()
	{
		if (exitedEarly)	return;
		
		if (starRating != null)
		{
			starRating.rating = newRating;
			starRating.SyncChildren(true);
		}
		Invoke("ShowExperienceGained", kProgressionDelay);
	}

	private void ShowExperienceGained()
	{
		if (exitedEarly)	return;
		
		if (experienceGained > 0 && levelBar != null)
		{
			levelBar.AddLevelProgress(experienceGained);
		}
		
		// With no cash bonus the cash step is skipped and the chain goes straight to energy.
		if (cashToAward > 0)
		{
			Invoke("ShowCashReward", kProgressionDelay);
		}
		else
		{
			Invoke("ShowEnergyReward", kProgressionDelay);
		}
	}

	private void ShowCashReward()
	{
		if (exitedEarly)	return;
		
		if (cashToAward > 0 && cashReward != null)
		{
			// The amount is formatted with the current culture, then put in place of %CASH% in the
			// localized text.
			string cash = "$" + cashToAward.ToString(CultureInfo.CurrentCulture);
			cashReward.text = StringDB.Get("TUTORIAL_COMPLETION_BONUS").Replace("%CASH%", cash);
			cashReward.enabled = true;
			
			BoomWidget(cashReward.gameObject);
		}
		
		Invoke("ShowEnergyReward", kProgressionDelay);
	}

	private void ShowEnergyReward()
	{
		if (exitedEarly)	return;
		
		AwardEnergyIfNecessary();
		
		if (energyReward != null)
		{
			energyReward.SetActive(true);
			BoomWidget(energyReward);
		}
	}

	private void SyncText()
	{
		// Success means at least one star was earned.
		bool succeeded = newRating > 0;

		if (titleLabel != null)
		{
			titleLabel.text = StringDB.Get(succeeded ? "TUTORIALRESULTS_SUCCESS_TITLE" : "TUTORIALRESULTS_FAILURE_TITLE");
		}
		
		if (feedbackLabel != null)
		{
			feedbackLabel.text = StringDB.Get(succeeded ? "TUTORIALRESULTS_SUCCESS_MESSAGE" : "TUTORIALRESULTS_FAILURE_MESSAGE").Replace("%TUTORIAL_TITLE%", StringDB.Get(tutorialTitle));
		}

		if (playerPositionHelper != null)
		{
			playerPositionHelper.position = GameState.CurrentDriver.racePosition;
			playerPositionHelper.SyncChildren();
		}

		if (cashReward != null)
		{
			cashReward.enabled = false;
		}	
	}

	/// <summary>
	/// Sends the race result to analytics with the experience and credits as reward products, then
	/// starts the deltaDNA upload. The event is "missionCompleted" when the driver is still running
	/// and "missionFailed" otherwise.
	/// </summary>
	void TriggerAnalytics(String raceData, String track, int displayPlacing)
	{
		deltaDNA.DDProductSet products = new deltaDNA.DDProductSet();
		products.AddItem("xp", "experience", experienceGained);

		if (cashToAward > 0)
		{
			products.AddVirtualCurrency("credits", "GRIND", cashToAward);
		}

		Dictionary<string, object> analyticsParams =
			new Dictionary<string, object> {
				{"missionName", track},
				{"missionID", GameState.CurrentDriver.m_raceDetails.raceNumber.ToString()},
				{"isTutorial", GameState.InTutorialMode},
				{
					"reward", new Dictionary<string, object> {
						{"rewardName", "Reward"},
						{"rewardProducts", products.GetAsDict()}
					}
				}
			};

		var tParam = GameState.CurrentDriver.GetUpgradeDataForAnalytics();
		tParam.Add("finishingPosition", displayPlacing);
		// Computed as finishing minus starting position: starting at 5 and finishing at 2 gives
		// -3.
		tParam.Add("placesGained", GameState.CurrentDriver.racePosition - GameState.CurrentDriver.startPosition);
		// The first matching mode flag picks raceMode; only season mode also adds the driver's
		// name.
		if (GameState.InTutorialMode)
		{
			tParam.Add("raceMode", "TUTORIAL");
		}
		else if (GameState.InCareerMode)
		{
			tParam.Add("raceMode", "CAREER");
		}
		else if (GameState.InSeasonMode)
		{
			tParam.Add("raceMode", "SEASON");
			tParam.Add("proDriverName",GameState.CurrentDriver.DisplayName);
		}

		if (GameState.CurrentDriver.stillRunning)
		{
			Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE,raceData,track,displayPlacing,"missionCompleted",analyticsParams,tParam);
		}
		else
		{
			Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE,raceData,track,displayPlacing,"missionFailed",analyticsParams,tParam);
		}

		DeltaDNAInstance.S_Instance().StartUpload();
	}

	private void Reset()
	{
		if (starRating != null)
		{
			starRating.rating = previousRating;
			starRating.SyncChildren();
		}
		
		if (cashReward != null)
		{
			cashReward.enabled = false;
		}
		
		if (energyReward != null)
		{
			energyReward.SetActive(false);
		}
	}
	
	void OnContinueButton()
	{
		// Set first so any reveal steps still pending stop once the player continues.
		exitedEarly = true;

		AwardEnergyIfNecessary();
		
		ProgressToNextScreen();
	}

	/// <summary>
	/// When a name is still needed, the RaceShop level is loaded and name entry opens in the load
	/// callback. Otherwise the menu gets the better of the previous and new rating, so a worse run
	/// never lowers the stored best that it is shown.
	/// </summary>
	void ProgressToNextScreen()
	{
		Debug.Log("ProgressToNextScreen");	
		TutorialMenuScreen tutorialMenuScreen = TutorialMenuScreen.FindInstance(frontEnd);
		if (tutorialMenuScreen != null)
		{
			if (StillNeedsToEnterName)
			{
				Debug.Log("StillNeedsToEnterName");
				// If the async load does not start, the callback is called directly with no level
				// name.
				if (!FrontEnd.backgroundLevelManager.LoadLevelAsync("RaceShop", OnRaceShopLoadComplete))
				{
					OnRaceShopLoadComplete(null);
				}
			}
			else
			{
				Debug.Log("OnTutorialResultsAcknowledged");
				tutorialMenuScreen.OnTutorialResultsAcknowledged(tutorialBeingCompleted, Mathf.Max(previousRating, newRating));
			}
		}
		else
		{
			DebugOut.LogError("Can't find a tutorial menu screen to return to");
		}
	}

	public delegate void CompletionFunction();

	void OnRaceShopLoadComplete(string levelName)
	{
		Debug.Log("OnRaceShopLoadComplete");
		NameEntryScreen.ChangeToScreen(frontEnd, OnNameFlowCompleted);
	}

	/// <summary>
	/// Applies the deferred rewards, then runs ProgressToNextScreen again, which reaches the
	/// acknowledgement branch only if no name is needed any more.
	/// </summary>
	private void OnNameFlowCompleted()
	{
		Debug.Log("OnNameFlowCompleted");
		ApplyXPGainAndCompleteTutorial();
		ProgressToNextScreen();
	}

	public override void OnBackButton()
	{
		OnContinueButton();
	}

	/// <summary>
	/// Rewinds and replays the widget's TweenScale for a pop effect; does nothing without one.
	/// </summary>
	private void BoomWidget(GameObject gameObject)
	{
		if (gameObject != null)
		{
			TweenScale tweenScale = gameObject.GetComponent<TweenScale>();
			if (tweenScale != null)
			{
				tweenScale.Reset();
				tweenScale.Play(true);
			}
		}
	}

	public const string kScreenName = "tutorial.results";
}
