/*
 * Runs the race shop hub between races. On activation it builds the lower bar menu and then either
 * starts the current tutorial step or walks a chain of prompts (daily reward, level up, chase rule
 * choice, first taunt, season unlock, standing unlocks, sponsor and upgrade completions, credit
 * reminders), showing at most one per call, and sets badge counts on menu items. Update keeps
 * polling for finished upgrades, sponsor negotiations and screenshots. The tutorial step and play
 * mode decide which menu buttons are enabled and where the race button leads. shownRaceShopPrompts
 * limits the credit reminders and is cleared when the player leaves for a race or the front end.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Represents the RaceShop screen and handles all top-level functionality of the race shop (through sub-components)
/// </summary>
public class RaceShopScreen : BasicScreen
{
    /// <summary>
    /// Credit thresholds for the two upgrade reminder popups; the lower one is tested first.
    /// </summary>
    private const int kUpgradeReminderThreshold1 = 150000;
    private const int kUpgradeReminderThreshold2 = 250000;
    
    // These IDs determine which buttons are part of the lower bar menu, and are not arbitrary
    private const int kMenuButtonNextRace		= 1;
    private const int kMenuButtonPaintShop		= 2;
    private const int kMenuButtonUpgrades		= 3;
    private const int kMenuButtonStandings		= 4;
    private const int kMenuButtonTraining		= 5;
    
    // Have to track user profile separately in order to mutate it, instead of the GameState copy
    public UserProfile userProfile;
    public Camera menuUICamera;
    
    // Sub-components
    public PreRaceSetupScreen preRaceSetupScreen;
    public StandingsScreen standingsScreen;
    public OwnerCrewChiefPopup tutorialPopup;
    public UpgradeCompletePopup upgradeCompletePopup;
    private EnergyPopup energyPopup = null;
    public RatingPopup ratingPopup;
    public LowerBarMenu lowerBarMenu;    // There is also an in-game version of this, but this is the one that handles the final title screen behavior in career
    public StatusBarUI statusBar;
    
    // screen shot camera button
    public GameObject screenShotIcon;
    public GameObject screenShotButton;
    
    // Tracking state of popup triggers
    bool shownRaceShopPrompts = false;
    bool screenShotComplete = false;
    string screenshotFilepath = null;
    
    // Determines when tutorials/prompts should trigger
    public UpgradeOverviewScreen upgradeOverviewScreen;
    public TrainingOverviewScreen trainingOverviewScreen;

    private int qualitySettingPrev;
    
    //
    // BasicScreen overrides
    //

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        
        // The right item is always null here, so only the left button and the centre list are
        // filled in.
        if (lowerBarMenu != null)
            lowerBarMenu.Setup(LeftMenuItem, MenuContents, RightMenuItem);       
        
        // Prompts and badges are only handled when both a profile and game state are bound.
        if (userProfile != null && GameState != null)
        {
            if (GameState.InTutorialMode)
                SetupTutorial();
            else
                TriggerPopups();
            
            if (UpgradesEnabled)
                CheckForAffordableUpgrades();
        } 
        
        // Badge count is newly unlocked sponsors plus negotiations just finished: two unlocked and
        // one negotiated shows "3". No badge is set when the sum is zero.
        if (lowerBarMenu != null && PaintShopAccessible)
        {
            int sponsorNotificationCount = 0;
            
            if (GameState.Profile.careerState.NewlyUnlockedSponsorsExist)
                sponsorNotificationCount += GameState.Profile.careerState.NewlyUnlockedSponsorList.Count;
            
            sponsorNotificationCount += GameState.Profile.careerState.sponsorsRecentlyNegotiated;
            
            if (sponsorNotificationCount > 0)
            {
                LowerBarMenu.Item sponsorItem = lowerBarMenu.GetItemByID(kMenuButtonPaintShop);
                if(sponsorItem != null)
                    sponsorItem.EnableBadge(sponsorNotificationCount.ToString());
            }
        }

        if (screenShotButton != null)
        {
            screenShotButton.SetActive(Game.screenshotsEnabled);
        }

    }

    //
    // External API
    //
    
    private void SetupTutorial()
    {
        // Tutorial3 is tutorial step 2 and Tutorial4 is step 3, so each branch handles one step.
        if (Tutorial3)     // Trigger upgrades tutorial
        {
            // The "!" badge points at Upgrades until the first upgrade is bought.
            if (!GameState.CurrentDriver.InitialUpgradePurchased)
            {
                Game.TriggerTutorialPopupWithLines("TUTORIAL3_A", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
                
                if(lowerBarMenu != null) {
                    LowerBarMenu.Item upgradesItem = lowerBarMenu.GetItemByID(kMenuButtonUpgrades);
                    if(upgradesItem != null)
                        upgradesItem.EnableBadge("!");
                }
            }            
        }
        else if (Tutorial4) // Trigger training tutorial
        {
            if (!GameState.CurrentDriver.HasUpgradedTraining)
            {
                Game.TriggerTutorialPopupWithLines("TUTORIAL4_A");
                
                if(lowerBarMenu != null) {
                    LowerBarMenu.Item trainingItem = lowerBarMenu.GetItemByID(kMenuButtonTraining);
                    if(trainingItem != null)
                        trainingItem.EnableBadge("!");
                }           
            }
        }
        else if(Tutorial5)
        {
            if (GameState.Profile.careerState.NewlyUnlockedSponsorsExist) {
                Game.TriggerTutorialPopupWithLines("TUTORIAL5_A");
            }
        }
        
    }
    
    /// <summary>
    /// Check for popups to activate (these are things like level-up popups) either immediately or after a few seconds
    /// of idling with no UI action
    /// </summary>
    private void TriggerPopups()
    {
        // Only the first matching branch runs per call, so prompts appear one at a time across
        // activations. The daily reward claim gets TriggerPopups itself as its callback.
        if(DailyRewardMechanics.testDailyRewards || GameState.EarnedDailyReward)
        {
            // shownRaceShopPrompts = true if a reward is actually claimed,
            // otherwise the ClaimDailyReward function will push TriggerPopups once again.
            shownRaceShopPrompts = true;
            DailyRewardMechanics.ClaimDailyReward(GameState, FrontEnd, TriggerPopups);
        }
        else if (GameState.Profile.CanLevelUp)
        {
            // Show level-up at most once per launch
            LevelUpPopup.Show( frontEnd );
            shownRaceShopPrompts = true;
        }
        else if (!GameState.PlayState.Use2014Rules && !GameState.PlayState.PromptedAbout2014Rules)
        {
            // Deal with the rule changes.
            CrewChiefConfirmPopup popup = CrewChiefConfirmPopup.FindInstance(frontEnd);
            if (popup != null)
            {
                // Only offered before the chase starts (round 0); once a chase round is under way
                // the old rules are announced directly. The dialog calls back by method name on
                // this game object, so renaming OnConfirmUseNewRules or
                // NotifyPlayerOldChaseRulesAreInEffect breaks it.
                if(GameState.CurrentRaceDetails.chaseRound == 0)
                    popup.BringUpDialog("CHASE_2014_RULE_PROMPT", gameObject, "OnConfirmUseNewRules", "NotifyPlayerOldChaseRulesAreInEffect", "CHASE_2014_RULE_UPDATE", "CHASE_2014_RULE_KEEP");
                else
                    NotifyPlayerOldChaseRulesAreInEffect();
                shownRaceShopPrompts = true;
            }
            else
                DebugOut.LogError("Failed to find a crew chief popup to confirm use of new rules");
        }
        else if (GameState.PlayState.Use2014Rules && !GameState.PlayState.NotifiedThat2014RulesAreInEffect)
        {
            // Shown until OnNotifiedAboutUseOf2014Rules sets the flag that ends this branch.
            NotifyPlayerNewChaseRulesAreInEffect();
        }
        else if (GameState.InCareerMode 
                    && GameState.PlayState.OnThirdRace
                    && !GameState.Profile.TutorialAlreadySeen("CONVERSATION_RACESHOP_FIRSTTAUNT") )
        {
            // Trigger first taunt after R3
            GameState.Profile.MarkTutorialAsSeen("CONVERSATION_RACESHOP_FIRSTTAUNT");
            GameState.Profile.Save();
            // Acknowledging this popup schedules the first rivalry one second later via
            // OnTauntTutorialAcknowledged.
            tutorialPopup.TriggerWithLines("CONVERSATION_RACESHOP_FIRSTTAUNT", OnTauntTutorialAcknowledged, OwnerCrewChiefPopup.TriggerOptions.None);
        }
        else if ( GameState.InCareerMode
                    && GameState.Profile.unlockedSeasonMode // player unlocked season during career
                    && !GameState.Profile.TutorialAlreadySeen("SEASONUNLOCKED") )
        {
            // Trigger unlocked season popup
            SharableNewsPopup seasonUnlockPopup = SharableNewsPopup.FindInstance( frontEnd );
            if (seasonUnlockPopup != null)
                seasonUnlockPopup.Activate( null, "SEASONUNLOCKED_TITLE", "SEASONUNLOCKED_SUBTITLE", "SEASONUNLOCKED_MESSAGE", "DEFAULT_SOCIAL_SHARE_SEASONUNLOCK" );
            // Marked seen even when no season popup instance was found.
            GameState.Profile.MarkTutorialAsSeen("SEASONUNLOCKED");
            GameState.Profile.Save();
            shownRaceShopPrompts = true;
        }
        else if ( GameState.Profile.careerState.HandleSeasonStandingUnlocks( GameState.CurrentDriver, frontEnd ) )
        {
            shownRaceShopPrompts = true;
        }
        else if (CheckAndShowSponsorCompletionPopup())
        {
            shownRaceShopPrompts = true;
        }
        else if (CheckAndShowUpgradeCompletionPopup())
        {
            shownRaceShopPrompts = true;
        }

        // Reminders are considered only when no earlier branch showed a prompt. With 300000
        // credits and reminder 01 unseen, 01 shows; if 01 is already seen, 02 shows because 300000
        // also exceeds 250000. With 200000 credits and 01 seen, nothing shows.
        if (!shownRaceShopPrompts)
        {
            // Set before the checks, so reminders are skipped until OnExitToFrontEnd or
            // GoToNextRace clears the flag.
            shownRaceShopPrompts = true;
            // Only do this once per sesson
            if(GameState.PlayState.PlayerCredits > kUpgradeReminderThreshold1 && !GameState.Profile.TutorialAlreadySeen("TUTORIAL_UPGRADEREMINDER_01"))
            {
                Game.TriggerTutorialPopupWithLines("TUTORIAL_UPGRADEREMINDER_01");
            }
            else if (GameState.PlayState.PlayerCredits > kUpgradeReminderThreshold2 && !GameState.Profile.TutorialAlreadySeen("TUTORIAL_UPGRADEREMINDER_02"))
            {
                Game.TriggerTutorialPopupWithLines("TUTORIAL_UPGRADEREMINDER_02");
            }
        }
    }
    
    private void NotifyPlayerOldChaseRulesAreInEffect()
    {
        // The message calls OnUseExistingRules by name when closed, which records the refusal.
        CrewChiefConfirmPopup popup = CrewChiefConfirmPopup.FindInstance(frontEnd);
        if(popup != null)
        {
            popup.BringUpMessage("CHASE_2014_RULE_KEPT", gameObject, "OnUseExistingRules");
        }
    }
    
    private void NotifyPlayerNewChaseRulesAreInEffect()
    {
        CrewChiefConfirmPopup popup = CrewChiefConfirmPopup.FindInstance(frontEnd);
        if(popup != null)
        {
            // The flag is set only when the popup exists, so a missing popup leaves later prompts
            // free to run.
            popup.BringUpMessage("CHASE_2014_RULE_UPDATED", gameObject, "OnNotifiedAboutUseOf2014Rules");
            shownRaceShopPrompts = true;
        }
        else
            DebugOut.LogError("Failed to find a crew chief popup to confirm use of new rules");
    }
    
    /// <summary>
    /// Invoked by name from the rule dialog, so the method name must stay in step with the string
    /// in TriggerPopups.
    /// </summary>
    private void OnConfirmUseNewRules()
    {
        GameState.PlayState.Use2014Rules = true;
        GameState.PlayState.PromptedAbout2014Rules = true;
        GameState.PlayState.Save();
        
        // Immediately follow this with a notification message
        NotifyPlayerNewChaseRulesAreInEffect();
    }

    private void OnUseExistingRules()
    {
        GameState.PlayState.Use2014Rules = false;
        // Setting PromptedAbout2014Rules stops the rule prompt branch in TriggerPopups from
        // matching again.
        GameState.PlayState.PromptedAbout2014Rules = true;
        GameState.PlayState.Save();
    }
    
    private void OnNotifiedAboutUseOf2014Rules()
    {
        // Ends the "new rules in effect" branch of TriggerPopups.
        GameState.PlayState.NotifiedThat2014RulesAreInEffect = true;
        GameState.PlayState.Save();
    }
    
    public override void OnPopupDismissed( BasicPopup popupBeingDismissed )
    {
        if ( popupBeingDismissed.GetType() == typeof(LevelUpPopup) )
        {
            // The rating popup is considered only after a level-up popup closes.
            ratingPopup.ShowIfJustified();
        }
    }
    
    private void CheckForAffordableUpgrades()
    {
        if (upgradeOverviewScreen != null)
        {
            int affordableUpgrades = upgradeOverviewScreen.CheckForAffordableUpgrades();
            LowerBarMenu.Item upgradesItem = lowerBarMenu.GetItemByID(kMenuButtonUpgrades);
            if(upgradesItem != null)
            {
                // Counts above 9 are capped: 12 affordable shows "9+", 3 shows "3", and 0 passes
                // null.
                if(affordableUpgrades > 9)
                    upgradesItem.EnableBadge("9+");
                else if(affordableUpgrades > 0)
                    upgradesItem.EnableBadge(affordableUpgrades.ToString());
                else
                    upgradesItem.EnableBadge(null);
            }
        }
    }

    // Main loop
    private void Update()
    {
        // Runs every frame. Both checks return early while any popup is active, so completions
        // wait behind whatever is open.
        CheckAndShowUpgradeCompletionPopup();
        CheckAndShowSponsorCompletionPopup();
        
        // take a screenshot of the game if screen shot button was clicked
        CheckAndShowScreenShotPopup();
    }

    private bool CheckAndShowUpgradeCompletionPopup()
    {
        if(frontEnd.ActivePopup != null)
        {
            // wait until the popup is done closed then activate the popup
            return false;
        }
        
        if(GameState.CurrentDriver.RecentlyCompletedUpgrades.Count > 0 && upgradeCompletePopup != null)
        {
            // Driver state is saved after the completions are handed to the popup and before the
            // popup is shown.
            GameState.CurrentDriver.PushUpgradeCompletionsToPopup(upgradeCompletePopup);
            GameState.SaveCurrentDriverState();
            upgradeCompletePopup.Show();
            
            return true;
        }
        return false;
    }

    private bool CheckAndShowSponsorCompletionPopup()
    {
        if(frontEnd.ActivePopup != null)
        {
            // Wait until the popup is done closed then activate the next popup
            return false;
        }
        
        bool foundCompletion = false;
        if(GameState.InCareerMode || GameState.InTutorialMode)
        {
            // This cast assumes career and tutorial modes use a CareerState play state; any other
            // type would throw InvalidCastException.
            CareerState careerState = (CareerState)GameState.PlayState;
            if(careerState.sponsorsRecentlyNegotiated > 0)
            {
                SponsorUnlockPopup popup = SponsorUnlockPopup.Find( global::FrontEnd.S_Instance() );
                popup.promptTextKey = "NEGOTIATION_COMPLETE_PROMPT";
                popup.justUnlocked = careerState.newlyNegotiatedSponsor;
                global::FrontEnd.S_Instance().PushPopup( popup.name );
                // Acknowledged right after the popup is pushed.
                careerState.AcknowledgeRecentlyNegotiatedSponsor();
                foundCompletion = true;
            }
        }
        return foundCompletion;   
    }

    private void OnTauntTutorialAcknowledged()
    {
		DebugOut.Log( "Taunt tutorial acknowledged" );
        // Invoked by name with a one-second delay, so the string must match TriggerFirstTaunt.
        Invoke("TriggerFirstTaunt", 1.0f);
    }
	
	private void TriggerFirstTaunt()
	{
		DebugOut.Log( "First taunt" );
        GameState.Profile.careerState.StartNewRivalry( GameState.driverManager, frontEnd.notificationsUI );
	}
    
    //
    // BasicScreen overrides
    //

    protected override void BeforeBecomingActive()
    {
        base.BeforeBecomingActive();

        // Title follows the mode: tutorial first, then career, otherwise season.
        if (GameState != null)
        {
            if (GameState.InTutorialMode)
            {
                title = StringDB.Get("TUTORIALSCREEN_TITLE");
            }
            else if (GameState.InCareerMode)
            {
                title = StringDB.Get("CAREERSCREEN_TITLE");
            }
            else
            {
                title = StringDB.Get("SEASONSCREEN_TITLE");
            }
        }       
    }

    public void OnExitToFrontEnd()
    {
        // Shared with GoToNextRace: clearing the flag lets reminders run again on the next visit.
        shownRaceShopPrompts = false; // Reset to show prompts again when user re-enters Race Shop
        GameState.ExitPlayMode();
    }
    
    private bool PaintShopAccessible
    {
        // Closed in season mode; in tutorial mode open only on step 4, or on steps outside 1 to 4.
        get { return !GameState.InSeasonMode && (Tutorial5 || AllOtherRaces); }
    }
    
    private void OnPaintShopButton()
    {
        if (!GameState.InSeasonMode)
        {
            FrontEnd.ChangeScreen("paintshop");
        }
    }
    
    private void OnUpgradesButton()
    {
        if (upgradeOverviewScreen != null)
        {
            // The overview screen is given the current driver before it is shown.
            upgradeOverviewScreen.driverState = GameState.CurrentDriver;
            frontEnd.ChangeScreen(upgradeOverviewScreen.name);
        }
    }

    private void OnTrainingButton()
    {
        if (trainingOverviewScreen != null)
        {
            trainingOverviewScreen.driverState = GameState.CurrentDriver;
            frontEnd.ChangeScreen(trainingOverviewScreen.name);
        }
    }

    /// <summary>
    /// Bridges the coroutine and the UI: the coroutine sets the flag when the file is written, and
    /// the next Update shows the share popup.
    /// </summary>
    private void CheckAndShowScreenShotPopup()
    {
        if (screenShotComplete)
        {
            screenShotComplete = false;
            OnScreenShotTaken();
        }
    }

    private void OnScreenShotButton()
    {
        // Hides the status bar, menu and button so they are left out of the capture;
        // ScreenShotSceneToFile restores them afterwards.
        statusBar.gameObject.SetActive(false);
        lowerBarMenu.gameObject.SetActive(false);
        screenShotButton.SetActive(false);
        screenShotIcon.SetActive(true);
        // Started by name, so the string must match the coroutine method.
        StartCoroutine("ScreenShotSceneToFile");
    }

    private void OnScreenShotTaken()
    {
        SharableScreenShotPopup.Show( frontEnd, StringDB.Get( "DEFAULT_SOCIAL_SHARE_SCREENSHOT" ), screenshotFilepath );
    }
  
    private IEnumerator ScreenShotSceneToFile()
    {
        // Wait for drawing to complete ..? Or else the texture produced is garbage ( GL.IssuePluginEvent error: 22 occurs )
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // ReadPixels copies from the active render target into an RGB24 texture of full screen
        // size, and Apply uploads it before encoding.
        int width = Screen.width;
        int height = Screen.height;
        Texture2D screenShot = new Texture2D( width, height, TextureFormat.RGB24, false );
        screenShot.ReadPixels( new Rect( 0, 0, width, height ), 0, 0 );
        screenShot.Apply( );

        // PNG is the only image format that loads CORRECTLY in Unity IOS ...
        byte[] bytes = screenShot.EncodeToPNG( );
        screenshotFilepath = GetScreenShotFileName( );
        string folder = Path.GetDirectoryName( screenshotFilepath );
        if (!Directory.Exists( folder ))
        {
            Directory.CreateDirectory( folder );
        }

        DirectoryInfo d = new FileInfo( screenshotFilepath ).Directory;
        d.Create( );
        // WriteAllBytes overwrites any file already at this path.
        File.WriteAllBytes( screenshotFilepath, bytes );
        DebugOut.Log( string.Format( "Saved screenshot to: {0}", screenshotFilepath ) );

        // Set before the UI is restored; the share popup opens on the next Update.
        screenShotComplete = true;

        statusBar.gameObject.SetActive(true);
        lowerBarMenu.gameObject.SetActive(true);
        screenShotButton.SetActive(true);
        screenShotIcon.SetActive(false);
    }

    private string GetScreenShotFileName() {
        // Built from persistentDataPath plus a timestamp ordered seconds-minutes-hours, then
        // day-month-year; "hh" is the 12-hour clock, so 14:05:09 gives "09-05-02".
        return string.Format("{0}/screenshots/ELBETIA MGR {1}.png", Application.persistentDataPath, DateTime.Now.ToString("ss-mm-hh dd-MM-yyyy"));
    }
    
    private bool SufficientEnergyToRace
    {
        get
        {
            // Only checked when energy mechanics are enabled: 4 energy left against a cost of 5
            // blocks the race.
            if (Game.energyMechanicsEnabled)
            {
                if (userProfile.energyRemaining < userProfile.energyMechanics.energyCostPerRace)
                {
                    return false;
                }
            }
            return true;
        }
    }

    private bool CanRace
    {
        get
        {
            // Blocks racing on tutorial step 2 until the first upgrade is bought. LeftMenuItem
            // uses the same value to enable the race button.
            if (GameState.PlayState.TutorialInProgress == 2 && !GameState.CurrentDriver.InitialUpgradePurchased)
            {
                return false;
            }

            return true;
        }
    }

    private void OnPlayRaceButton()
    {
        if (!SufficientEnergyToRace)
        {

            // The popup is looked up once and cached in energyPopup.
            if (energyPopup == null)
            {
                energyPopup = frontEnd.FindPopup("EnergyPopup") as EnergyPopup;
            }

            energyPopup.ShowNeededForRace();
            return;
        }

        // When CanRace is false the press does nothing.
        if (CanRace)
        {
            GoToNextRace();
        }
    }

    private void GoToNextRace()
    {
        shownRaceShopPrompts = false; // Reset to show prompts again when user re-enters Race Shop

        // Roll into pre-race setup screen
        if (preRaceSetupScreen != null)
        {
            // Drawer stuff is erroring out in tutorial, so short-circuit this
            if(!HasPassedUpgradesTutorial)
                preRaceSetupScreen.SkipStraightToMapScreen();
            else
                FrontEnd.ChangeScreen(preRaceSetupScreen.name);
        }
    }
    
    public override void OnBackButton()
    {
        if (GameState.InTutorialMode)
        {
            FrontEnd.ChangeScreen("tutorial.select");
        }
        else
        {
            OnExitToFrontEnd();
        }
    }

    // Allow users to remove in-game chrome from view with a double tap
    // -- pause game and gray out
    public void OnBackgroundDoubleTap()
    {
        if (menuUICamera != null)
        {
            // The camera and the status bar are toggled together, so one call hides both and the
            // next call shows both again.
            bool enableUI = !menuUICamera.enabled;
            frontEnd.EnableStatusBarUI(enableUI, backButtonEnabled, showNextLevelUnlocks);
            menuUICamera.enabled = enableUI;
        }
    }
    
    //
    // Computed Properties
    //
    
    private CareerState TutorialState
    {
        get { return GameState.Profile.careerState; }
    }
    
    /// <summary>
    /// Returns -1 outside tutorial mode or when no tutorial step is set.
    /// </summary>
    private int CurrentTutorial
    {
        get
        {
            if (GameState.InTutorialMode)
                if (TutorialState.TutorialInProgress.HasValue)
                    return TutorialState.TutorialInProgress.Value;
            return -1;
        }
    }
    
    private bool Tutorial2
    {
        get { return CurrentTutorial == 1; }   
    }
    
    private bool Tutorial3
    {
        get { return CurrentTutorial == 2; }   
    }
    
    private bool Tutorial4
    {
        get { return CurrentTutorial == 3; }   
    }
    
    private bool Tutorial5
    {
        get { return CurrentTutorial == 4; }   
    }
    
    private bool AllOtherRaces
    {
        // True outside tutorial mode (step -1) and also for tutorial steps 0 and 5 or above.
        get { return !Tutorial2 && !Tutorial3 && !Tutorial4 && !Tutorial5; }
    }
    
    private bool HasPassedUpgradesTutorial
    {
        // True outside tutorial mode or from tutorial step 2 onward.
        get { return !GameState.InTutorialMode || CurrentTutorial >= 2; }
    }

    //
    // Lower Bar Menus
    //
    
    /// <summary>
    /// In career mode, this is empty in the final race - otherwise it is the same button that is in the raceplay screen
    /// </summary>
    private LowerBarMenu.ItemSpecification RightMenuItem
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// In Career/Season Mode this button resumes the play flow and plans the next race, or ends the career when complete
    /// </summary>
    private LowerBarMenu.ItemSpecification LeftMenuItem
    {
        // The enabled state is read from CanRace when the menu is set up, not when the button is
        // pressed.
        get { return new LowerBarMenu.ItemSpecification(kMenuButtonNextRace, "NEXT_RACE_TITLE", "ICON_NEXTRACE", gameObject, "OnPlayRaceButton", CanRace); }
    }
    
    private bool UpgradesEnabled
    {
        // The only case where this is false is tutorial step 1 (Tutorial2).
        get { return AllOtherRaces || Tutorial3 || Tutorial4 || Tutorial5; }
    }
    
    /// <summary>
    /// Left in as a hook to override/customize race play menu entries, and makes this code easier to readd later
    /// </summary>
    protected IList<LowerBarMenu.ItemSpecification> MenuContents
    {
        get {
            var list = new List<LowerBarMenu.ItemSpecification>();
            
            // Training is off on tutorial steps 1 and 2; standings need both no tutorial step 1 to
            // 4 and standings data to show.
            bool trainingMenuItemEnabled = AllOtherRaces || Tutorial4 || Tutorial5;
            bool paintShopMenuItemEnabled = PaintShopAccessible;
            bool standingsMenuItemEnabled = AllOtherRaces && GameState.PlayState.HaveStandingsToShow;
            
            // Upsells are dumb for season play
            if (GameState.CurrentPlayMode != GameState.PlayMode.Season)
            {
                list.Add(new LowerBarMenu.ItemSpecification(kMenuButtonPaintShop, "SPONSORS", "ICON_SPONSORS", gameObject, "OnPaintShopButton", paintShopMenuItemEnabled));
            }
            
            list.Add(new LowerBarMenu.ItemSpecification(kMenuButtonUpgrades, "UPGRADES", "ICON_UPGRADES", gameObject, "OnUpgradesButton", UpgradesEnabled));
            list.Add(new LowerBarMenu.ItemSpecification(kMenuButtonTraining, "TRAINING", "ICON_TRAINING", gameObject, "OnTrainingButton", trainingMenuItemEnabled));
            list.Add(new LowerBarMenu.ItemSpecification(kMenuButtonStandings, "STANDINGS", "ICON_STANDINGS", gameObject, "OnStandingsButton", standingsMenuItemEnabled));               
            // The settings entry is always added last.
            list.Add(SettingsMenuItemSpecification);
            
            return list;
        }
    }

    private void OnStandingsButton()
    {
        StandingsScreen.ChangeToScreen(FrontEnd, true, name );
    }
}
