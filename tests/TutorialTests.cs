/*
 * Drives the game through a GameRun harness that takes text commands (click, send, type, wait,
 * screen) and returns screen dumps. Each test makes its assertions against the screen name, labels
 * in the dump, the profile and the race simulator's TutorialPhase. Race tests advance with
 * WeekendTests.DriveRace until a predicate on the phase holds. They then give orders by sending
 * handler names to the orders panel instead of tapping buttons. Other tests set career state
 * directly (UnlockTutorial, MarkTutorialAsStarted) or call the menu's results handler so they can
 * skip playing the earlier races.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tutorials, played from the tutorial menu as the crew chief asks: the race tutorials' orders on the overview's
    /// tabs, the results with their stars and rewards, the name entry, and the career the last tutorial unlocks.</summary>
    public class TutorialTests
    {
        /// <summary>
        /// Path prefix of the race overview UI; tab and order commands append to it, e.g. kOverview
        /// + "/tabSet/Pitting".
        /// </summary>
        const string kOverview = "race.stages/overviewUI";

        [Fact]
        public void TheFirstTutorialIsPlayedThroughItsOrdersToItsResultsAndTheNameEntry()
        {
            // Each test builds and disposes its own GameRun, so energy, ratings and unlocks from
            // one test do not reach another.
            using (GameRun run = new GameRun())
            {
                // The tutorial menu: the owner's welcome, then the tutorials and the crew chief's word on the first.
                MenuTests.CloseDailyReward(run);
                run.Do("click tutorialPane");
                Assert.Contains("TutorialPopup/label: Welcome to the team!", run.Do("screen"));
                run.Do("click TutorialPopup/continueButton");
                run.Do("click TutorialPopup/continueButton");
                string menu = run.Do("screen");
                Assert.Contains("popups: (none)", menu);
                Assert.Contains("panes/tutorial1/titleLabel: RACE DAY", menu);
                Assert.Contains("panes/tutorial4/titleLabel: PIT CREW", menu);
                Assert.Contains("crewChiefHelper/textLabel: Your first race", menu);
                run.Do("click tutorial1");
                // The precision argument 2 compares after rounding to two decimals, so a small
                // fraction of regenerated energy would still match 4.0.
                Assert.Equal(4.0f, run.State.Profile.energyRemaining, 2);
                run.Do("wait 2");
                Assert.Equal("race.stages", run.Screen);
                // Assert.Same checks reference identity: the current race details must be the
                // first tutorial race object itself, not an equal copy.
                Assert.Same(run.State.Data.tutorialRaces[0], run.State.CurrentRaceDetails);
                RaceSimulator race = run.State.RaceWeekend.raceSimulator;

                // At lap 10 the race waits for the orders: the orders tab flashes until it is opened.
                WeekendTests.DriveRace(run, () => race.TutorialPhase == RaceSimulator.kTutorial1HighlightingTactics);
                Assert.Contains("TutorialPopup/label: We can tell the driver how to race. Open the orders tab.", run.Do("screen"));
                run.Do("click TutorialPopup/continueButton");
                // The lap is captured and compared after two seconds of waiting; an unchanged lap
                // shows the race is held while it waits for the orders tab.
                float lap = run.State.CurrentDriver.currentLap;
                run.Do("wait 2");
                Assert.Equal(lap, run.State.CurrentDriver.currentLap);
                Assert.Contains("tabs: Tactics (flashing), Pitting (locked), Map (open), Grid, Opponent", run.Do("screen"));
                // The pit orders come in the next tutorial: their tab refuses a tap.
                int mark = run.Session.Log.Count;
                // mark is the log length before the tap, so MenuTests.Played only looks at entries
                // logged after it, and an earlier SFX_ERROR cannot satisfy the check.
                run.Do("click " + kOverview + "/tabSet/Pitting");
                Assert.True(MenuTests.Played(run, "SFX_ERROR", mark));
                Assert.Contains("tabs: Tactics (flashing), Pitting (locked), Map (open)", run.Do("screen"));
                run.Do("click " + kOverview + "/tabSet/Tactics");
                // Opening the Tactics tab is what moves the phase on from highlighting to the fuel
                // step.
                Assert.Equal(RaceSimulator.kTutorial1ChangeFuelTactic, race.TutorialPhase);
                run.Do("click TutorialPopup/continueButton");
                Assert.Contains("TutorialPopup/label: Set fuel to USE: burning more fuel makes the car faster.", run.Do("screen"));
                run.Do("click TutorialPopup/continueButton");
                // Orders are sent as handler names on the orders options object; fuel and then
                // tires are both set before the phase is asserted to be TacticsChanged.
                run.Do("send " + kOverview + "/ordersPanel/ordersOptions OnFuelUse");
                run.Do("click TutorialPopup/continueButton");
                run.Do("send " + kOverview + "/ordersPanel/ordersOptions OnTiresUse");
                Assert.Equal(RaceSimulator.kTutorial1TacticsChanged, race.TutorialPhase);

                // At lap 30 it waits for the driver to go all out.
                WeekendTests.DriveRace(run, () => race.TutorialPhase == RaceSimulator.kTutorial1WaitingToGoAllOut);
                run.Do("click TutorialPopup/continueButton");
                run.Do("click " + kOverview + "/tabSet/Tactics");
                run.Do("wait 0.5");
                run.Do("send " + kOverview + "/ordersPanel/ordersOptions OnAggressionHigh");
                Assert.Equal(RaceSimulator.kTutorial1GoneAllOut, race.TutorialPhase);
                // A null predicate lets DriveRace run the race to its end.
                WeekendTests.DriveRace(run, null);

                // The results: the stars the placing earned, then the experience, the cash bonus and the energy.
                int place = run.State.CurrentDriver.racePosition + 1;
                // Energy is floored before the results so the reward can be checked: with 4.3
                // remaining this gives 4, and the status bar must then read 5.
                int energy = Mathf.FloorToInt(run.State.Profile.energyRemaining);
                // The wait lets the change from the race summary to the tutorial results screen
                // finish before the dump is taken.
                run.Do("send race.summary OnContinueButton");
                run.Do("wait 6");
                string results = run.Do("screen");
                Assert.Equal("tutorial.results", run.Screen);
                Assert.Contains("tutorial.results/titleLabel: TUTORIAL PASSED", results);
                Assert.Contains("tutorial.results/feedbackLabel: Well done: you passed RACE DAY!", results);
                // racePosition counts from zero, so the one added to it above turns a race
                // leader's 0 into the shown 1.
                Assert.Contains("tutorial.results/playerPositionHelper/positionNumberLabel: " + place, results);
                Assert.Contains("tutorial.results/starRating: 3 of 3 stars", results);
                Assert.Contains("tutorial.results/levelBar/label: LEVEL 02", results);
                Assert.Contains("tutorial.results/cashReward: Completion bonus: $", results);
                Assert.Contains("tutorial.results/energyReward/label: +1 ENERGY", results);
                Assert.Contains("StatusBarUI/mainBarPane/energyBar/energyLabel: " + (energy + 1), results);

                // A new player names the driver first; an empty name is refused.
                run.Do("click tutorial.results/continueButton");
                run.Do("wait 2");
                Assert.Equal("name.entry", run.Screen);
                // The mark is reset so that only the sound from the empty-name confirm counts.
                mark = run.Session.Log.Count;
                run.Do("click name.entry/confirmButton");
                Assert.True(MenuTests.Played(run, "SFX_ERROR", mark));
                Assert.Equal("name.entry", run.Screen);
                // The type command fills the input field before the second confirm, which then
                // leaves name.entry.
                run.Do("type name.entry/driverNameInput Casey Rowe");
                run.Do("click name.entry/confirmButton");
                run.Do("wait 2");
                Assert.Equal("tutorial.select", run.Screen);
                Assert.Equal("Casey Rowe", run.State.CurrentDriver.DisplayName);
                // Career indices count from zero while pane names count from one: index 0 is the
                // tutorial1 pane, and TutorialUnlocked(1) refers to tutorial2.
                Assert.Equal(3, run.State.Profile.careerState.BestRatingForTutorial(0));
                Assert.True(run.State.Profile.careerState.TutorialUnlocked(1));
                Assert.Contains("panes/tutorial1/starRating: 3 of 3 stars", run.Do("screen"));

                // Played again (once the level's and the day's rewards are taken): three stars cannot be bettered, so it earns no more experience.
                run.Do("click LevelUpPopup/continueButton");
                run.Do("click CrewChiefConfirmPopup/buttonBar/Confirm");
                // Level and progress are captured after the first run's rewards, so any change
                // seen after the replay comes only from the replay.
                int level = run.State.Profile.playerLevel, progress = run.State.Profile.levelProgress;
                run.Do("click tutorial1");
                run.Do("click tutorial.select/buttons/raceButton");
                run.Do("wait 2");
                // The replay runs in a new weekend, so the simulator is fetched again; the old
                // reference would still point at the finished race.
                race = run.State.RaceWeekend.raceSimulator;
                WeekendTests.DriveRace(run, () => race.TutorialPhase == RaceSimulator.kTutorial1HighlightingTactics);
                run.Do("click TutorialPopup/continueButton");
                run.Do("click " + kOverview + "/tabSet/Tactics");
                // The predicate also waits for no popup to be showing, so the fuel order is sent
                // only once the orders step's popup has gone.
                WeekendTests.DriveRace(run, () => race.TutorialPhase == RaceSimulator.kTutorial1ChangeFuelTactic && WeekendTests.Popups(run).Count == 0);
                run.Do("send " + kOverview + "/ordersPanel/ordersOptions OnFuelUse");
                run.Do("click TutorialPopup/continueButton");
                run.Do("send " + kOverview + "/ordersPanel/ordersOptions OnTiresUse");
                WeekendTests.DriveRace(run, () => race.TutorialPhase == RaceSimulator.kTutorial1WaitingToGoAllOut);
                run.Do("click TutorialPopup/continueButton");
                run.Do("click " + kOverview + "/tabSet/Tactics");
                run.Do("wait 0.5");
                run.Do("send " + kOverview + "/ordersPanel/ordersOptions OnAggressionHigh");
                WeekendTests.DriveRace(run, null);
                run.Do("send race.summary OnContinueButton");
                run.Do("wait 6");
                Assert.Equal("tutorial.results", run.Screen);
                // Unchanged level and progress after a second three-star result show that the
                // replay added no experience.
                Assert.Equal(level, run.State.Profile.playerLevel);
                Assert.Equal(progress, run.State.Profile.levelProgress);
            }
        }

        [Fact]
        public void TheSecondTutorialStartsInTheRaceShopAndItsRaceGoesOnOnceTheFuelOrderIsGiven()
        {
            using (GameRun run = new GameRun())
            {
                MenuTests.CloseDailyReward(run);
                // Index 1 unlocks the tutorial2 pane without the first tutorial being played.
                run.State.Profile.careerState.UnlockTutorial(1);
                run.Do("click tutorialPane");
                run.Do("click tutorial2");
                run.Do("wait 2");
                Assert.Equal("raceshop", run.Screen);
                // Before the upgrades tutorial the next race goes straight to the map, then to the first tuning.
                run.Do("click raceshop/lowerBarMenu/NEXT_RACE_TITLE");
                run.Do("wait 1");
                Assert.Equal("map.screen", run.Screen);
                run.Do("send map.screen OnContinueButton");
                run.Do("wait 3");
                WeekendTests.PlayTuning(run, false);
                // The tuning results popup is continued twice before the race screen is reached.
                run.Do("send TuningResultsPopup OnContinueButton");
                run.Do("send TuningResultsPopup OnContinueButton");
                run.Do("wait 3");
                RaceSimulator race = run.State.RaceWeekend.raceSimulator;
                WeekendTests.DriveRace(run, () => race.TutorialPhase == RaceSimulator.kTutorial2WaitingForFuelTacticChange);
                Assert.Contains("TutorialPopup/label: This race is about pit stops. Open the orders tab and set fuel to USE.", run.Do("screen"));
                run.Do("click TutorialPopup/continueButton");
                run.Do("click " + kOverview + "/tabSet/Tactics");
                run.Do("click TutorialPopup/continueButton");
                run.Do("wait 0.5");
                run.Do("send " + kOverview + "/ordersPanel/ordersOptions OnFuelUse");
                // With the fuel order given the race goes on (normal aggression is no wrong choice) until the fuel runs low.
                Assert.Equal(RaceSimulator.kTutorial2WaitingForLowFuel, race.TutorialPhase);
                float lap = run.State.CurrentDriver.currentLap;
                // The loop stops on whichever comes first, more than two laps or a phase change.
                // The two asserts then show it was the laps: from lap 12.0 the run stops after
                // passing 14.0 with the phase still waiting for low fuel.
                WeekendTests.DriveRace(run, () => run.State.CurrentDriver.currentLap > lap + 2 || race.TutorialPhase != RaceSimulator.kTutorial2WaitingForLowFuel);
                Assert.Equal(RaceSimulator.kTutorial2WaitingForLowFuel, race.TutorialPhase);
                Assert.True(run.State.CurrentDriver.currentLap > lap + 2);
            }
        }

        [Fact]
        public void ASecondPausingConversationWhileOneShowsLeavesTheGameRunningOnceHeard()
        {
            using (GameRun run = new GameRun())
            {
                MenuTests.CloseDailyReward(run);
                // The options are combined as bit flags, so each trigger both pauses play while
                // the popup shows and forces the tutorial lines.
                OwnerCrewChiefPopup.TriggerOptions pause = OwnerCrewChiefPopup.TriggerOptions.PauseWhileActive | OwnerCrewChiefPopup.TriggerOptions.ForceTutorial;
                // The crew chief's tutorial lines, twice over.
                Game.TriggerTutorialPopupWithLines("TUTORIAL_INTRO", null, pause);
                Game.TriggerTutorialPopupWithLines("TUTORIAL_INTRO", null, pause);
                Assert.Equal(0f, Time.timeScale);
                while (WeekendTests.Popups(run).Contains("TutorialPopup")) run.Do("click TutorialPopup/continueButton");
                Assert.Equal(1f, Time.timeScale);
                // The owner's and crew chief's popup of the race, likewise.
                OwnerCrewChiefPopup owner = (OwnerCrewChiefPopup)run.State.FrontEnd.FindPopup("OwnerCrewChiefPopup");
                owner.TriggerWithLines("TUTORIAL_INTERACTIVE_SEQUENCE_T1_1", pause);
                owner.TriggerWithLines("TUTORIAL_INTERACTIVE_SEQUENCE_T1_2", pause);
                Assert.Equal(0f, Time.timeScale);
                while (WeekendTests.Popups(run).Contains("OwnerCrewChiefPopup")) run.Do("send OwnerCrewChiefPopup Continue");
                Assert.Equal(1f, Time.timeScale);
            }
        }

        [Fact]
        public void TheLastTutorialUnlocksTheCareerOnlyWhenItEarnsAStar()
        {
            using (GameRun run = new GameRun())
            {
                MenuTests.CloseDailyReward(run);
                MenuTests.EnterTutorials(run);
                // An alias for the profile's career state, so the unlocks made below and the
                // FullPlayUnlocked checks read the same object.
                CareerState tutorials = run.State.Profile.careerState;
                // The test calls the menu's results handler directly with a tutorial index and a
                // star count, so no race has to be played.
                TutorialMenuScreen menu = TutorialMenuScreen.FindInstance(run.State.FrontEnd);
                // Index 3 is the tutorial4 pane, the last tutorial; it is unlocked so that its
                // results can be acknowledged.
                tutorials.UnlockTutorial(3);
                // An earlier tutorial goes back to the tutorial menu, whatever its rating.
                tutorials.MarkTutorialAsStarted(2);
                // Index 2 is not the last tutorial, so even zero stars returns to tutorial.select
                // without unlocking the career.
                menu.OnTutorialResultsAcknowledged(2, 0);
                run.Do("wait 2");
                Assert.Equal("tutorial.select", run.Screen);
                Assert.False(tutorials.FullPlayUnlocked);
                // The last one without a star: the crew chief asks for another go.
                tutorials.MarkTutorialAsStarted(3);
                menu.OnTutorialResultsAcknowledged(3, 0);
                run.Do("wait 2");
                Assert.Equal("tutorial.select", run.Screen);
                Assert.Contains("TutorialPopup/label: Not quite. Try that race again to finish the tutorials.", run.Do("screen"));
                Assert.False(tutorials.FullPlayUnlocked);
                run.Do("click TutorialPopup/continueButton");
                // With a star: the career is unlocked, with the news to share.
                tutorials.MarkTutorialAsStarted(3);
                // A single star is enough: the career unlocks, and the flow goes to the main
                // screen rather than back to the tutorial menu.
                menu.OnTutorialResultsAcknowledged(3, 1);
                run.Do("wait 2");
                Assert.True(tutorials.FullPlayUnlocked);
                Assert.Equal("main", run.Screen);
                Assert.Contains("SharableNewsPopup/titleLabel: CAREER UNLOCKED", run.Do("screen"));
            }
        }
    }
}
