/*
 * Plays the menus through typed commands ("click", "send", "type", "wait", "screen") and checks
 * the screen name, the text that "screen" dumps, and the game state. The internal helpers are
 * shared with ProfileTests. A fresh profile opens with the daily reward popup on top, so
 * CloseDailyReward comes first. StartCareer chains that helper with the tutorial debug skip to
 * reach the career race shop. Played searches the session log from a mark, so a test records
 * Log.Count before a tap to see only the sounds that tap caused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main menu and the mode choice, the tutorial menu, season selection, the race shop's screens and popups,
    /// and the standings, played through the typed commands.</summary>
    public class MenuTests
    {
        /// <summary>Closes the first start's daily reward calendar.</summary>
        internal static void CloseDailyReward(GameRun run)
        {
            // The command's reply must be empty, so any text returned by the click fails the test
            // at this step.
            Assert.Equal("", run.Do("click DailyRewardPopup/continueButton"));
        }

        /// <summary>Into the tutorial menu, past the owner's and crew chief's welcome.</summary>
        internal static void EnterTutorials(GameRun run)
        {
            run.Do("click tutorialPane");
            // The screen check comes between the pane tap and the two welcome popups, so a refused
            // tutorial pane fails here instead of at a later tap.
            Assert.Equal("tutorial.select", run.Screen);
            run.Do("click TutorialPopup/continueButton");
            run.Do("click TutorialPopup/continueButton");
        }

        /// <summary>
        /// The career, unlocked the way the tutorial menu's debug skip does it (allowed by the developer setting),
        /// then entered from the main menu's career pane.</summary>
        internal static void StartCareer(GameRun run)
        {
            CloseDailyReward(run);
            // The skip is only allowed by this developer setting, so it is stored before the
            // tutorial menu is entered and its skip button is tapped.
            PlayerPrefs.SetInt(TutorialMenuScreen.kTutorialSkipDebugSetting, 1);
            EnterTutorials(run);
            run.Do("click tutorial.select/debugButtons/skipButton");
            // Back from the tutorial menu and a two-second wait let the screen change finish
            // before the main menu is checked and its career pane tapped.
            run.Do("click StatusBarUI/mainBarPane/backButton");
            run.Do("wait 2");
            Assert.Equal("main", run.Screen);
            run.Do("click careerPane");
            run.Do("wait 2");
            Assert.Equal("raceshop", run.Screen);
        }

        /// <summary>
        /// Returns true when any log line at or after fromLine is exactly "Audio event: " plus the
        /// event name. For example, with 40 lines logged before a tap, Played(run, "SFX_ERROR", 40)
        /// ignores error sounds from earlier taps.
        /// </summary>
        internal static bool Played(GameRun run, string audioEvent, int fromLine)
        {
            return run.Session.Log.FindIndex(fromLine, line => line == "Audio event: " + audioEvent) >= 0;
        }

        [Fact]
        public void DailyRewardShowsTheWeekOnFirstStartAndIsClaimedAfterARace()
        {
            using (GameRun run = new GameRun())
            {
                // On a fresh data folder the calendar is open at start. Day 1 is labelled TODAY
                // and pays $500, day 2 is labelled TOMORROW, and later days show their number.
                string screen = run.Do("screen");
                Assert.Contains("popups: DailyRewardPopup", screen);
                Assert.Contains("DailyRewardPopup/days/day1/headerLabel: TODAY", screen);
                Assert.Contains("DailyRewardPopup/days/day1/credits: $500", screen);
                Assert.Contains("DailyRewardPopup/days/day2/headerLabel: TOMORROW", screen);
                Assert.Contains("DailyRewardPopup/days/day5/headerLabel: DAY 5", screen);

                StartCareer(run);
                // Nothing is claimed until a race is completed.
                Assert.DoesNotContain("CrewChiefConfirmPopup", run.Do("screen"));
                // Credits and rewinds are read after StartCareer, so the claimed reward is the
                // only thing that can change them.
                int credits = run.State.PlayState.PlayerCredits;
                int rewinds = run.State.Profile.rewindsRemaining;
                run.State.EarnDailyRewardOnRaceCompletion();     // as the end of a race does
                // The career pane is left and entered again, and only then does the claim popup
                // appear, now that a race is recorded.
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                run.Do("click careerPane");
                run.Do("wait 2");
                screen = run.Do("screen");
                Assert.Contains("popups: CrewChiefConfirmPopup", screen);
                Assert.Contains("DAY 1 REWARD", screen);
                run.Do("click CrewChiefConfirmPopup/buttonBar/Confirm");
                // The day 1 reward is 500 credits and one rewind. Added to the starting 10,000
                // credits, it gives the $10,500 label checked below.
                Assert.Equal(credits + 500, run.State.PlayState.PlayerCredits);
                Assert.Equal(rewinds + 1, run.State.Profile.rewindsRemaining);
                Assert.Equal(1, run.State.Profile.consecutiveDaysPlayed);
                Assert.Contains("StatusBarUI/mainBarPane/creditsLabel: $10,500", run.Do("screen"));
                // After the claim, the same day offers no further reward.
                Assert.False(run.State.Profile.TestForConsecutiveDayReward());
            }
        }

        [Fact]
        public void LockedTutorialsAndTheFocusedPaneDecideWhatATapDoes()
        {
            using (GameRun run = new GameRun())
            {
                CloseDailyReward(run);
                EnterTutorials(run);
                // A locked tutorial is refused.
                int mark = run.Session.Log.Count;
                run.Do("click tutorial2");
                Assert.True(Played(run, "SFX_ERROR", mark));
                // A refusal means no tutorial is put in progress, not just that the error sound
                // plays.
                Assert.Null(run.State.Profile.careerState.TutorialInProgress);
                // Unlocked but not focused: the first tap focuses it, the second starts it.
                run.State.Profile.careerState.UnlockTutorial(1);
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                EnterTutorials(run);
                // The crew chief helper shows the focused tutorial's text. One tap on tutorial 1
                // moves the focus and its text, but starts nothing.
                Assert.Contains("crewChiefHelper/textLabel: Tune the engine", run.Do("screen"));
                run.Do("click tutorial1");
                Assert.Contains("crewChiefHelper/textLabel: Your first race", run.Do("screen"));
                Assert.Null(run.State.Profile.careerState.TutorialInProgress);
                // Without energy the race button offers energy instead.
                run.State.Profile.UseEnergy(5.0f);
                run.Do("click tutorial.select/buttons/raceButton");
                Assert.Contains("popups: EnergyPopup", run.Do("screen"));
                Assert.Null(run.State.Profile.careerState.TutorialInProgress);
            }
        }

        [Fact]
        public void CareerIsLockedUntilTheTutorialsAreDoneThenOpensTheRaceShop()
        {
            using (GameRun run = new GameRun())
            {
                CloseDailyReward(run);
                int mark = run.Session.Log.Count;
                // Before the tutorials are done, the career tap plays the error sound, stays on
                // main and explains itself in a popup. That popup is closed before the next step.
                run.Do("click careerPane");
                Assert.True(Played(run, "SFX_ERROR", mark));
                Assert.Equal("main", run.Screen);
                Assert.Contains("TutorialPopup/label: Finish the tutorials to unlock your career.", run.Do("screen"));
                run.Do("click TutorialPopup/continueButton");

                PlayerPrefs.SetInt(TutorialMenuScreen.kTutorialSkipDebugSetting, 1);
                EnterTutorials(run);
                // The skip handler is called by message instead of by clicking the debug button.
                // The developer setting is still stored first.
                run.Do("send tutorial.select OnSkipButton");
                Assert.Contains("SharableNewsPopup/titleLabel: CAREER UNLOCKED", run.Do("screen"));
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                // The cast reads the career pane's lock flag straight off the main menu screen
                // object that is now current.
                Assert.False(((MainMenuScreen)run.State.FrontEnd.CurrentScreen).careerPane.locked);
                run.Do("click careerPane");
                run.Do("wait 2");
                string screen = run.Do("screen");
                Assert.Equal("raceshop", run.Screen);
                Assert.True(run.State.InCareerMode);
                Assert.Contains("raceshop/titleLabel: CAREER", screen);
                Assert.Contains("lowerBarMenu/NEXT_RACE_TITLE/Label: NEXT RACE", screen);
                // A new career starts with 10,000 credits in week 1 of an 8-week schedule.
                Assert.Contains("StatusBarUI/mainBarPane/creditsLabel: $10,000", screen);
                Assert.Contains("StatusBarUI/mainBarPane/weekLabel: WEEK 1/8", screen);
            }
        }

        [Fact]
        public void SeasonTiersAreRefusedUntilSeasonModeIsUnlocked()
        {
            using (GameRun run = new GameRun())
            {
                CloseDailyReward(run);
                // The first tier is open by level, but season mode itself is not: the tap is refused.
                int mark = run.Session.Log.Count;
                run.Do("click seasonPane0");
                Assert.True(Played(run, "SFX_ERROR", mark));
                Assert.Equal("main", run.Screen);
                // The first tier's refusal opens no popup; only the error sound marks it.
                Assert.Contains("popups: (none)", run.Do("screen"));
                // A tier above the unlocked one is locked and says so.
                run.Do("click seasonPane3");
                // The higher tier explains itself in a popup, yet the game still stays on the main
                // menu.
                Assert.Contains("TutorialPopup/label: Season mode unlocks as your career goes on.", run.Do("screen"));
                Assert.Equal("main", run.Screen);
            }
        }

        [Fact]
        public void UnlockedSeasonGoesThroughTierAndDriverSelectToTheRaceShop()
        {
            using (GameRun run = new GameRun())
            {
                CloseDailyReward(run);
                run.State.Profile.UnlockSeasonMode();    // as the career does after its second race
                run.State.Profile.Save();
                run.State.FrontEnd.ChangeScreen("main");
                run.Do("click seasonPane0");
                // One second is waited before checking that the pane tap reached the tier and
                // driver select screen.
                run.Do("wait 1");
                Assert.Equal("season.teirselect", run.Screen);
                string screen = run.Do("screen");
                Assert.Contains("menu/drivers/driver2/nameLabel: Wade Pruitt", screen);
                Assert.Contains("menu/drivers/driver2/numberLabel: 95", screen);
                // Confirm does nothing until a driver is chosen.
                run.Do("click season.teirselect/menu/confirmButton");
                Assert.Equal("season.teirselect", run.Screen);
                // driver2 holds car number 95, which becomes the current driver's number once
                // confirmed.
                run.Do("click season.teirselect/menu/drivers/driver2");
                run.Do("click season.teirselect/menu/confirmButton");
                run.Do("wait 2");
                Assert.Equal("raceshop", run.Screen);
                Assert.True(run.State.InSeasonMode);
                Assert.Equal(95, run.State.CurrentDriver.DriverNumber);
                screen = run.Do("screen");
                Assert.Contains("raceshop/titleLabel: SEASON", screen);
                // The season race shop's lower bar has no sponsors item, unlike the career race
                // shop's.
                Assert.DoesNotContain("lowerBarMenu/SPONSORS", screen);
            }
        }

        [Fact]
        public void LockedTierOffersItsBucksUnlock()
        {
            using (GameRun run = new GameRun())
            {
                CloseDailyReward(run);
                run.State.Profile.UnlockSeasonMode();
                run.State.FrontEnd.ChangeScreen("main");
                run.Do("click seasonPane0");
                run.Do("wait 1");
                // The menu object is taken before the tier taps so that its selected tier and
                // button states can be read directly.
                TeirSelectMenu menu = ((TeirSelectScreen)run.State.FrontEnd.CurrentScreen).menu;
                // Tapping tier 3 selects it but hides confirm and shows the bucks unlock button in
                // its place.
                run.Do("click Teir3");
                run.Do("wait 2");
                Assert.Equal(3, menu.currentlySelectedTeir.teirNumber);
                Assert.False(menu.confirmButton.gameObject.activeSelf);
                Assert.True(menu.bucksButton.gameObject.activeSelf);
                // The menu opens the tiers the level reaches (the first) and keeps the one the season unlock added.
                Assert.Equal(1, run.State.Profile.unlockedSeasonTeir);
                // Back on tier 0, confirm returns, the bucks button hides, and the driver list
                // shows this tier's driver1 with number 98.
                run.Do("click Teir0");
                run.Do("wait 2");
                Assert.Equal(0, menu.currentlySelectedTeir.teirNumber);
                Assert.True(menu.confirmButton.gameObject.activeSelf);
                Assert.False(menu.bucksButton.gameObject.activeSelf);
                Assert.Contains("menu/drivers/driver1/numberLabel: 98", run.Do("screen"));
            }
        }

        [Fact]
        public void RaceShopScreensOpenFromTheLowerBarAndGoBack()
        {
            using (GameRun run = new GameRun())
            {
                StartCareer(run);
                // Each pair is a lower bar item and the screen it opens. Back returns to the race
                // shop with no wait needed before the check.
                foreach (string[] item in new string[][] {
                    new string[] { "SPONSORS", "paintshop" },
                    new string[] { "UPGRADES", "upgrade.overview" },
                    new string[] { "TRAINING", "training.overview" } })
                {
                    run.Do("click raceshop/lowerBarMenu/" + item[0]);
                    Assert.Equal(item[1], run.Screen);
                    run.Do("click StatusBarUI/mainBarPane/backButton");
                    Assert.Equal("raceshop", run.Screen);
                }
                // No standings before the first race: the item is locked and does nothing.
                Assert.True(Player.SceneTools.Find("raceshop/lowerBarMenu/STANDINGS").GetComponent<MenuButton2>().locked);
                // A tap on the locked item leaves the game on the race shop.
                run.Do("click raceshop/lowerBarMenu/STANDINGS");
                Assert.Equal("raceshop", run.Screen);
                // A double tap on the background hides the menus and the status bar: they are not drawn and take no tap;
                // another shows them.
                run.Do("click raceshop/background");
                run.Do("click raceshop/background");
                string screen = run.Do("screen");
                Assert.DoesNotContain("lowerBarMenu", screen);
                Assert.DoesNotContain("StatusBarUI", screen);
                // While the bars are hidden, taps on a bar item and on back leave the race shop
                // where it is.
                run.Do("click raceshop/lowerBarMenu/SPONSORS");
                Assert.Equal("raceshop", run.Screen);
                run.Do("click StatusBarUI/mainBarPane/backButton");
                Assert.Equal("raceshop", run.Screen);
                // After a one-second wait, a second double tap on the background brings back the
                // lower bar and its next race item.
                run.Do("wait 1");
                run.Do("click raceshop/background");
                run.Do("click raceshop/background");
                Assert.Contains("lowerBarMenu/NEXT_RACE_TITLE/Label: NEXT RACE", run.Do("screen"));
                // The race shop's back goes to the main menu.
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                Assert.Equal("main", run.Screen);
                // Going back from the career race shop also ends career mode.
                Assert.False(run.State.InCareerMode);
            }
        }

        [Fact]
        public void PopupsPushedByNameOpenAndClose()
        {
            using (GameRun run = new GameRun())
            {
                StartCareer(run);
                // The energy button opens the energy popup. Back then closes the top popup instead
                // of leaving the race shop.
                run.Do("click StatusBarUI/mainBarPane/energyButton");
                Assert.Contains("popups: EnergyPopup", run.Do("screen"));
                run.Do("click StatusBarUI/mainBarPane/backButton");
                Assert.Contains("popups: (none)", run.Do("screen"));

                // The bucks popup is opened by sending the handler's name to StatusBarUI, and back
                // closes it just as it closed the energy popup.
                run.Do("send StatusBarUI OnBucksButtonClick");
                Assert.Contains("popups: BucksPurchasePopup", run.Do("screen"));
                run.Do("click StatusBarUI/mainBarPane/backButton");
                Assert.Contains("popups: (none)", run.Do("screen"));

                run.Do("click raceshop/lowerBarMenu/SETTINGS");
                Assert.Contains("popups: OptionsPopup", run.Do("screen"));
                // Popups stack: the name popup opens on top of options, and the list names both,
                // bottom first.
                run.Do("click OptionsPopup/grid/nameButton");
                Assert.Contains("popups: OptionsPopup, NameChangePopup", run.Do("screen"));
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("click OptionsPopup/grid/audioButton");
                Assert.Contains("popups: OptionsPopup, AudioOptionsPopup", run.Do("screen"));
                // Confirm closes the audio popup and leaves options open, so one back then clears
                // the stack.
                run.Do("click AudioOptionsPopup/confirmButton");
                run.Do("click StatusBarUI/mainBarPane/backButton");
                Assert.Contains("popups: (none)", run.Do("screen"));

                // From main, the settings button opens the same options popup, whose career button
                // asks for a reset confirmation.
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                run.Do("click main/optionButtons/settingsButton");
                run.Do("click OptionsPopup/grid/careerButton");
                string screen = run.Do("screen");
                Assert.Contains("popups: OptionsPopup, ConfirmPopup", screen);
                Assert.Contains("ConfirmPopup/promptLabel: Reset your career? All career progress will be lost.", screen);
                // Cancel closes only the confirm popup, and the career stays unlocked.
                run.Do("click ConfirmPopup/buttonBar/Cancel");
                Assert.Contains("popups: OptionsPopup", run.Do("screen"));
                Assert.True(run.State.Profile.careerState.FullPlayUnlocked);
            }
        }

        [Fact]
        public void StandingsListTheDriversWithTheirSeasonPoints()
        {
            using (GameRun run = new GameRun())
            {
                StartCareer(run);
                // A race's results, as the end of the race records them.
                List<DriverState> drivers = new List<DriverState>(run.State.driverManager.m_racingDrivers);
                DriverState player = run.State.CurrentDriver;
                drivers.Sort((a, b) => a.DriverNumber.CompareTo(b.DriverNumber));
                drivers.Remove(player);
                drivers.Insert(1, player);
                DriverState winner = drivers[0];
                // racePosition is the list index, so the winner gets 0 and the player 1. Laps led
                // are zeroed so that position alone decides the points.
                for (int i = 0; i < drivers.Count; i++) { drivers[i].racePosition = i; drivers[i].lapsAsLeader = 0; }
                DriverState.UpdateSeasonStatsAfterRace(drivers);
                DriverState.UpdateSeasonRanking(run.State.driverManager);
                // Race index 1 shows as week 2, one more than the index, just as race 0 showed
                // WEEK 1/8.
                run.State.PlayState.CurrentRace = 1;
                run.State.PlayState.Save();
                run.State.SaveDriverState();
                // The race shop is entered again after the saved race, and this time the STANDINGS
                // item opens its screen.
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                run.Do("click careerPane");
                run.Do("wait 2");

                run.Do("click raceshop/lowerBarMenu/STANDINGS");
                Assert.Equal("standings", run.Screen);
                string screen = run.Do("screen");
                Assert.Contains("standings/mainPanel/titleLabel: SEASON 1 - WEEK 2", screen);
                Assert.Contains("clippingPanel/row1/position: 1ST", screen);
                Assert.Contains("clippingPanel/row1/driverName: " + winner.DisplayName, screen);
                Assert.Contains("clippingPanel/row1/points: " + winner.seasonPoints, screen);
                // row2 is third place because the player's second place is shown in its own
                // playerRow instead of in the list. Its pointsBehind is the winner's points minus
                // drivers[2]'s points.
                Assert.Contains("clippingPanel/row2/position: 3RD", screen);
                Assert.Contains("clippingPanel/row2/pointsBehind: " + (winner.seasonPoints - drivers[2].seasonPoints), screen);
                Assert.Contains("playerRow/position: 2ND", screen);
                Assert.Contains("playerRow/driverName: " + run.State.CurrentDriver.DisplayName, screen);
                Assert.Contains("playerRow/points: " + run.State.CurrentDriver.seasonPoints, screen);
                // The season browser lists the schedule's tracks alongside the standings.
                Assert.Contains("seasonBrowser/race1/trackName: RIVERSIDE SPEEDWAY", screen);
                Assert.True(winner.seasonPoints > run.State.CurrentDriver.seasonPoints);
                run.Do("click StatusBarUI/mainBarPane/backButton");
                // Back from standings returns to the race shop without a wait.
                Assert.Equal("raceshop", run.Screen);
            }
        }
    }
}
