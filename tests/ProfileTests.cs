/*
 * Tests profile values through the game's own methods and through typed commands. Several tests
 * start the game twice on one data folder to check what survives a restart. Such a test keeps
 * DataDir from the first GameRun, ends that run after a save or a quit, and then builds a second
 * GameRun on the same folder. The MenuTests helpers take each test to the screen it needs.
 */
using System;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The player's profile: energy and its deliveries, the options (name, audio, resets) and progress kept across a
    /// restart of the game.</summary>
    public class ProfileTests
    {
        [Fact]
        public void EnergyIsSpentOnARaceAndDeliveredOverTime()
        {
            string dataDir;
            TimeSpan between;
            using (GameRun run = new GameRun())
            {
                // The folder is kept so the second run below starts on this run's saved profile.
                dataDir = run.DataDir;
                UserProfile profile = run.State.Profile;
                // The delivery interval is read now because the code after this run ends needs it.
                between = profile.energyMechanics.TimeSpanBetweenEnergyDeliveries;
                Assert.Equal(profile.energyMechanics.nominalEnergyLevel, profile.energyRemaining);
                MenuTests.CloseDailyReward(run);
                MenuTests.EnterTutorials(run);
                // Tapping tutorial 1 on the fresh menu starts it and takes one race's energy,
                // which the bar shows as 4.
                run.Do("click tutorial1");
                // The float values are compared to 2 decimal places.
                Assert.Equal(profile.energyMechanics.nominalEnergyLevel - profile.energyMechanics.energyCostPerRace, profile.energyRemaining, 2);
                Assert.Contains("StatusBarUI/mainBarPane/energyBar/energyLabel: 4", run.Do("screen"));

                // Below the nominal level the energy popup says when the next delivery comes.
                run.Do("click StatusBarUI/mainBarPane/energyButton");
                string screen = run.Do("screen");
                Assert.Contains("popups: EnergyPopup", screen);
                // minutes and the seconds left over (a moment has passed since the race took its energy)
                Assert.Matches("EnergyPopup/promptLabel: More energy arrives in " + (Math.Ceiling(between.TotalMinutes) - 1) + " MIN [0-5]?[0-9] SEC\\.", screen);
                run.Do("click StatusBarUI/mainBarPane/energyButton");
                Assert.Contains("popups: (none)", run.Do("screen"));
                // Saving before this run ends makes the second run load the spent energy, so the
                // delivery has something to restore.
                profile.Save();
            }
            // The game is away for longer than a delivery takes (the profile reads the clock).
            PlayerPrefs.SetString("userprofile.energy_last_delivery", (DateTime.Now - between - TimeSpan.FromMinutes(1)).ToString("o"));
            PlayerPrefs.Save();
            using (GameRun run = new GameRun(dataDir, null))
            {
                UserProfile profile = run.State.Profile;
                // The delivery restores the race's cost, bringing the bar back to nominal, and no
                // further delivery is waited for.
                Assert.Equal(profile.energyMechanics.nominalEnergyLevel, profile.energyRemaining, 2);
                Assert.Contains("StatusBarUI/mainBarPane/energyBar/energyLabel: 5", run.Do("screen"));
                Assert.Equal(TimeSpan.Zero, profile.TimeUntilNextEnergyDelivery);
            }
        }

        [Fact]
        public void RefillsStopAtTheNominalLevelAndPurchasesGoAboveIt()
        {
            using (GameRun run = new GameRun())
            {
                UserProfile profile = run.State.Profile;
                EnergyMechanics mechanics = profile.energyMechanics;
                // Spending the whole nominal level empties the bar and starts the wait for a
                // delivery.
                profile.UseEnergy(mechanics.nominalEnergyLevel);
                Assert.Equal(0.0f, profile.energyRemaining);
                Assert.True(profile.TimeUntilNextEnergyDelivery > TimeSpan.Zero);
                // The first refill is free and fills to the nominal level; then refills cost bucks.
                Assert.Equal(0.0f, profile.energyPurchased);
                profile.RefillEnergy();
                Assert.Equal(mechanics.nominalEnergyLevel, profile.energyRemaining);
                // After the free refill, energyPurchased is above zero, which marks the free
                // refill as used.
                Assert.True(profile.energyPurchased > 0.0f);
                profile.PurchaseEnergy(3);
                // The 3 bought units go on top of nominal but are capped at maxEnergy. For
                // example, with nominal 5 and max 7 the bar reads 7.
                Assert.Equal(Mathf.Min(mechanics.nominalEnergyLevel + 3, mechanics.maxEnergy), profile.energyRemaining);
                // At or above the nominal level no delivery is pending.
                Assert.Equal(TimeSpan.Zero, profile.TimeUntilNextEnergyDelivery);
                // From here the profile refuses to sell maxEnergy more units.
                Assert.False(profile.CanBuyMoreEnergy((int)mechanics.maxEnergy));
            }
        }

        [Fact]
        public void OutOfEnergyTheRaceShopOffersEnergyInsteadOfARace()
        {
            using (GameRun run = new GameRun())
            {
                MenuTests.StartCareer(run);
                // Spends exactly what is left, so the bar is at zero and the popup offers the free
                // refill.
                run.State.Profile.UseEnergy(run.State.Profile.energyRemaining);
                run.Do("click raceshop/lowerBarMenu/NEXT_RACE_TITLE");
                string screen = run.Do("screen");
                // The next race tap stays on the race shop and shows the popup instead of starting
                // a race.
                Assert.Equal("raceshop", run.Screen);
                Assert.Contains("popups: EnergyPopup", screen);
                Assert.Contains("EnergyPopup/promptLabel: Out of energy! Have a free refill on us.", screen);
            }
        }

        [Fact]
        public void NameChangeTakesTheTypedName()
        {
            using (GameRun run = new GameRun())
            {
                MenuTests.StartCareer(run);
                run.Do("click raceshop/lowerBarMenu/SETTINGS");
                run.Do("click OptionsPopup/grid/nameButton");
                // The input box starts with the current name, Player.
                Assert.Contains("NameChangePopup/inputBox/label: Player", run.Do("screen"));
                run.Do("type NameChangePopup/inputBox Dale Junior");
                // The typed text replaces the box's text rather than being added to the starting
                // name.
                Assert.Contains("NameChangePopup/inputBox/label: Dale Junior", run.Do("screen"));
                run.Do("click NameChangePopup/confirmButton");
                Assert.Contains("popups: OptionsPopup", run.Do("screen"));
                // Confirm renames the current driver and leaves the career team name as it was.
                // Reopening the popup shows the new name.
                Assert.Equal("Dale Junior", run.State.CurrentDriver.DisplayName);
                Assert.Equal("Team ELBETIA", run.State.CurrentDriver.careerTeamName);
                run.Do("click OptionsPopup/grid/nameButton");
                Assert.Contains("NameChangePopup/inputBox/label: Dale Junior", run.Do("screen"));
            }
        }

        [Fact]
        public void AudioOptionsTurnMusicAndSoundOffAndOn()
        {
            using (GameRun run = new GameRun())
            {
                MenuTests.CloseDailyReward(run);
                run.Do("click main/optionButtons/settingsButton");
                run.Do("click OptionsPopup/grid/audioButton");
                run.Do("click AudioOptionsPopup/offMusic");
                run.Do("click AudioOptionsPopup/offSFX");
                // The off taps set the profile flags at once, before confirm, and mute sound
                // effects in the audio controller.
                Assert.True(run.State.Profile.disableMusic);
                Assert.True(run.State.Profile.disableSFX);
                Assert.True(AudioController.instance.muteSFX);
                Assert.True(((AudioOptionsPopup)run.State.FrontEnd.FindPopup("AudioOptionsPopup")).onSFX != null);
                // With effects muted, reopening the audio popup plays no select sound.
                int mark = run.Session.Log.Count;
                run.Do("click OptionsPopup/grid/audioButton");
                Assert.False(MenuTests.Played(run, "SFX_SELECT", mark));
                run.Do("click AudioOptionsPopup/onSFX");
                Assert.False(run.State.Profile.disableSFX);
                // Turning effects back on leaves music off.
                Assert.True(run.State.Profile.disableMusic);
                run.Do("click AudioOptionsPopup/confirmButton");
                Assert.Contains("popups: OptionsPopup", run.Do("screen"));
                // After confirm, PlayerPrefs stores music off as 1 and effects on as 0.
                Assert.Equal(1, PlayerPrefs.GetInt("userprofile.disable_music"));
                Assert.Equal(0, PlayerPrefs.GetInt("userprofile.disable_sfx"));
            }
        }

        [Fact]
        public void ResettingTheCareerBringsBackItsStartingValues()
        {
            using (GameRun run = new GameRun())
            {
                MenuTests.StartCareer(run);
                // Credits and the race index are raised so the reset has values to undo. With them
                // raised, main shows its reset button unlocked.
                run.State.PlayState.AddCredits(25000);
                run.State.PlayState.CurrentRace = 3;
                run.State.PlayState.Save();
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                Assert.False(((MainMenuScreen)run.State.FrontEnd.CurrentScreen).resetCareerButton.locked);

                run.Do("click main/optionButtons/settingsButton");
                run.Do("click OptionsPopup/grid/careerButton");
                // The first confirm resets the career. The second closes the message that reports
                // the reset.
                run.Do("click ConfirmPopup/buttonBar/Confirm");
                Assert.Contains("ConfirmPopup/promptLabel: Reset complete.", run.Do("screen"));
                run.Do("click ConfirmPopup/buttonBar/Confirm");
                Assert.Equal("main", run.Screen);
                CareerState career = run.State.Profile.careerState;
                Assert.False(career.Started);
                Assert.False(career.FullPlayUnlocked);
                Assert.Equal(0, career.CurrentRace);
                // Credits go back to the starting 10,000. The career pane and the reset button
                // lock again until the tutorials are redone.
                Assert.Equal(10000, career.PlayerCredits);
                MainMenuScreen main = (MainMenuScreen)run.State.FrontEnd.CurrentScreen;
                Assert.True(main.careerPane.locked);
                Assert.True(main.resetCareerButton.locked);
            }
        }

        [Fact]
        public void ResettingTheSeasonLetsThePlayerPickADriverAgain()
        {
            using (GameRun run = new GameRun())
            {
                MenuTests.CloseDailyReward(run);
                run.State.Profile.UnlockSeasonMode();
                run.State.FrontEnd.ChangeScreen("main");
                run.Do("click seasonPane0");
                run.Do("wait 1");
                // driver1 on the first tier is car 98, the number checked below once the season
                // has started.
                run.Do("click season.teirselect/menu/drivers/driver1");
                run.Do("click season.teirselect/menu/confirmButton");
                run.Do("wait 2");
                Assert.True(run.State.Profile.seasonState.Started);
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                // With a season under way, the season pane goes straight to its race shop.
                run.Do("click seasonPane0");
                run.Do("wait 2");
                Assert.Equal("raceshop", run.Screen);
                Assert.Equal(98, run.State.CurrentDriver.DriverNumber);
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");

                run.Do("click main/optionButtons/settingsButton");
                // The season reset uses the same confirm-then-acknowledge pair as the career
                // reset.
                run.Do("click OptionsPopup/grid/seasonButton");
                Assert.Contains("ConfirmPopup/promptLabel: Reset your season?", run.Do("screen"));
                run.Do("click ConfirmPopup/buttonBar/Confirm");
                run.Do("click ConfirmPopup/buttonBar/Confirm");
                Assert.False(run.State.Profile.seasonState.Started);
                // No current driver is left, so the next tap on the season pane goes to tier
                // select instead of the race shop.
                Assert.Null(run.State.Profile.seasonState.CurrentDriver(run.State.Data.driverList));
                // Back closes the options popup; main stays the screen, so no wait comes before
                // the pane tap.
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("click seasonPane0");
                run.Do("wait 1");
                Assert.Equal("season.teirselect", run.Screen);
            }
        }

        [Fact]
        public void ProgressIsKeptAcrossARestart()
        {
            string dataDir;
            using (GameRun run = new GameRun())
            {
                dataDir = run.DataDir;
                MenuTests.StartCareer(run);
                // 5,000 added to the starting 10,000 gives the 15,000 checked after the restart.
                // Race index 2 shows there as week 3.
                run.State.PlayState.AddCredits(5000);
                run.State.PlayState.CurrentRace = 2;
                run.State.Profile.AddBucks(12);
                // A large level gain makes sure playerLevel is above 0 after the restart.
                run.State.Profile.AddLevelProgress(100000);
                run.State.Profile.Save();
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("wait 2");
                // The profile save and the quit both come before this run ends, and the restart
                // below reads what they stored.
                run.Do("quit");
            }
            using (GameRun run = new GameRun(dataDir, null))
            {
                UserProfile profile = run.State.Profile;
                Assert.Equal(12, profile.playerBucks);
                Assert.True(profile.playerLevel > 0);
                // The day's reward is still due (it is claimed after a race), so the calendar shows again.
                string screen = run.Do("screen");
                Assert.Contains("popups: DailyRewardPopup", screen);
                MenuTests.CloseDailyReward(run);
                // Checked against the screen text taken before the popup closed. Bucks are padded
                // to three digits, so 12 reads 012.
                Assert.Contains("StatusBarUI/mainBarPane/bucksLabel: 012", screen);
                // The label shows playerLevel plus one in two digits; a playerLevel of 3, for
                // example, reads LEVEL 04.
                Assert.Contains("StatusBarUI/mainBarPane/levelBar/label: LEVEL " + (profile.playerLevel + 1).ToString("D2"), screen);
                Assert.False(((MainMenuScreen)run.State.FrontEnd.CurrentScreen).careerPane.locked);
                run.Do("click careerPane");
                run.Do("wait 2");
                Assert.Equal("raceshop", run.Screen);
                Assert.Equal(2, run.State.PlayState.CurrentRace);
                Assert.Equal(15000, run.State.PlayState.PlayerCredits);
                screen = run.Do("screen");
                Assert.Contains("StatusBarUI/mainBarPane/weekLabel: WEEK 3/8", screen);
                Assert.Contains("StatusBarUI/mainBarPane/creditsLabel: $15,000", screen);
            }
        }

        [Fact]
        public void ATutorialLeftMidRaceStartsAgainFromTheTutorialMenu()
        {
            string dataDir;
            using (GameRun run = new GameRun())
            {
                dataDir = run.DataDir;
                MenuTests.CloseDailyReward(run);
                MenuTests.EnterTutorials(run);
                // Tapping tutorial 1 starts its race after a wait, and quitting there leaves the
                // tutorial unfinished with its energy spent.
                run.Do("click tutorial1");
                run.Do("wait 2");
                Assert.Equal("race.stages", run.Screen);
                run.Do("quit");
            }
            using (GameRun run = new GameRun(dataDir, null))
            {
                // The restart opens on main, not in the race. The tutorial stays recorded as in
                // progress (0), and the spent energy is still missing.
                Assert.Equal("main", run.Screen);
                Assert.Equal(0, run.State.Profile.careerState.TutorialInProgress);
                Assert.True(run.State.Profile.energyRemaining < run.State.Profile.energyMechanics.nominalEnergyLevel);
                MenuTests.CloseDailyReward(run);
                MenuTests.EnterTutorials(run);
                Assert.Equal("tutorial.select", run.Screen);
            }
        }
    }
}
