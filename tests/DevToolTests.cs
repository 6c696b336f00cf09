using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The studio's developer tools, attached with `add` as the editor did, driven with `gui` (their IMGUI buttons).</summary>
    public class DevToolTests
    {
        static T Find<T>() where T : Component
        {
            // FindObjectOfType returns the first active object of that type, or null when there is
            // none; the cast keeps that null.
            return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
        }

        /// <summary>
        /// A command fails the test if its output carries either of the game's error markers,
        /// whatever else it printed.
        /// </summary>
        static void NoGameErrors(string output)
        {
            Assert.DoesNotContain("E: ", output);
            Assert.DoesNotContain("error:", output);
        }

        [Fact]
        public void MockRaceSimulationDriverSoaksARaceOnTheFirstTrackAndLogsItsCounts()
        {
            using (GameRun run = new GameRun())
            {
                string added = run.Do("add Game MockRaceSimulationDriver");
                NoGameErrors(added);
                Assert.Contains("trackSetup: Track", added);
                // Its own simulation, on the tool's object: the game's one belongs to the race weekend.
                Assert.Contains("raceSimulation: Game\n", added + "\n");
                NoGameErrors(run.Do("wait 2"));

                // Single: the tool must log exactly one counts line, so a missing or repeated line
                // fails here.
                string counts = run.Session.Log.Single(line => line.StartsWith("MockRaceSimulationDriver: "));
                string[] words = counts.Split(' ');
                Assert.True(int.Parse(words[1]) > 0, counts);
                // The invariant culture parses a decimal point the same way on every machine.
                Assert.True(float.Parse(words[5], System.Globalization.CultureInfo.InvariantCulture) > 0f, counts);
                // The tool's own simulation, on the object named Game as the add printed, not the
                // race weekend's.
                RaceSimulation soak = GameObject.Find("Game").GetComponent<RaceSimulation>();
                Assert.Equal(SimulationState.RacePhase.RP_RaceOver, soak.RacePhase);
            }
        }

        [Fact]
        public void MockStandingsTestDriverFakesARaceFinishIntoTheSeasonStandings()
        {
            using (GameRun run = new GameRun())
            {
                NoGameErrors(run.Do("add Game MockStandingsTestDriver"));
                Assert.Equal("standings", run.Screen);
                Assert.Contains("Fake Race Finish", run.Do("gui"));
                DriverManager drivers = Find<DriverManager>();
                // Every driver goes from 0 races to exactly 1 after the fake finish, and back to 0
                // with the new season.
                Assert.All(drivers.drivers, d => Assert.Equal(0, d.seasonRacesRan));

                NoGameErrors(run.Do("gui Fake Race Finish"));
                Assert.All(drivers.drivers, d => Assert.Equal(1, d.seasonRacesRan));
                Assert.True(drivers.drivers.Sum(d => d.seasonPoints) > 0);

                NoGameErrors(run.Do("gui Start New Season"));
                Assert.All(drivers.drivers, d => Assert.Equal(0, d.seasonRacesRan));
            }
        }

        [Fact]
        public void QualifyingSimulatorTestDriverFillsTheQualifyingScreen()
        {
            using (GameRun run = new GameRun())
            {
                string added = run.Do("add Game/DriverManager QualifyingSimulatorTestDriver");
                NoGameErrors(added);
                Assert.Contains("qualifyingScreen: Game/FrontEnd/race.prerace", added);
                QualifyingScreen screen = SceneTools.Find("Game/FrontEnd/race.prerace").GetComponent<QualifyingScreen>();
                // Same, not Equal: the screen holds the first race's own details object.
                Assert.Same(run.State.Data.races[0], screen.raceDetails);
                Assert.Equal(1, screen.raceWeekendSeed);
                Assert.All(Find<DriverManager>().m_racingDrivers, d => Assert.True(d.qualifyingLap1 > 0f));

                Assert.Equal("race.prerace", run.Screen);
                NoGameErrors(run.Do("wait 3"));
                string shown = run.Do("screen");
                Assert.Contains("eventLabel: Qualifying for the " + run.State.Data.races[0].raceName, shown);
                // The drivers run their laps one after another (a second and a half each), then the session is over.
                Assert.Equal(QualifyingSimulator.Phase.InProgress, Find<QualifyingSimulator>().CurrentPhase);
                // At a second and a half a lap, 70 seconds leaves room for about 46 laps.
                NoGameErrors(run.Do("wait 70"));
                shown = run.Do("screen");
                Assert.Equal(QualifyingSimulator.Phase.Complete, Find<QualifyingSimulator>().CurrentPhase);
                Assert.Contains("eventLabel: Qualifying is over: ", shown);
                Assert.Contains("playerPositionHelper/positionNumberLabel: ", shown);
                // the leader's panel and the player's own laps
                Assert.Contains("leaderStats/label1: LEADER", shown);
                Assert.Contains("playerStats/label1: LAP 1", shown);
            }
        }

        [Fact]
        public void TestOverviewMapDriverLaysTheTracksOutOnTheOverviewMap()
        {
            using (GameRun run = new GameRun())
            {
                NoGameErrors(run.Do("add Game/GameData/Tracks TestOverviewMapDriver"));
                TestOverviewMapDriver driver = Find<TestOverviewMapDriver>();
                OverviewMap map = driver.overviewMap;
                Assert.True(map.testLayoutMode);
                Assert.Same(run.State.Data.detailsForTracks[0], map.trackDetails);
                // the markers go round the track, not all on the map's centre
                OverviewMapTestLayoutPosition[] marks = map.GetComponentsInChildren<OverviewMapTestLayoutPosition>(true);
                // Positions are compared by their printed text, so markers that print alike count
                // as one: 100 markers need at least 51 distinct.
                Assert.True(marks.Length >= 100);
                Assert.True(marks.Select(m => m.transform.localPosition.ToString()).Distinct().Count() > marks.Length / 2);

                // The inspector's nextTrack checkbox works as a button.
                driver.nextTrack = true;
                // The wait lets the driver see the checkbox, act on it and clear it.
                NoGameErrors(run.Do("wait 0.1"));
                Assert.False(driver.nextTrack);
                // The modulo wraps to index 0 when there is a single track.
                Assert.Same(run.State.Data.detailsForTracks[1 % run.State.Data.detailsForTracks.Length], map.trackDetails);
            }
        }

        [Fact]
        public void MockRaceTickerDriverPutsThePlayerFifthWithoutSaving()
        {
            using (GameRun run = new GameRun())
            {
                NoGameErrors(run.Do("add Game MockRaceTickerDriver"));
                MockRaceTickerDriver driver = Find<MockRaceTickerDriver>();
                Assert.Equal(5, driver.raceOrder.PlayerPosition);
                Assert.False(driver.careerState.allowSaving);
            }
        }

        [Fact]
        public void TheTypedCommandsPassNoCheckOfTheGame()
        {
            using (GameRun run = new GameRun())
            {
                UserProfile profile = run.State.Profile;
                // The debug screen is off in the final build: the long press on the menu does nothing, and no button sends its change of screen.
                Assert.False(Find<DebugScreenActivator>().enabled);
                run.Do("press Game/FrontEnd/main");
                run.Do("wait 2");
                run.Do("send Game/FrontEnd ChangeScreen debug");
                run.Do("add Game DebugScreen");
                Assert.Equal("main", run.Screen);

                // Under the daily reward calendar the menu takes no tap, and so no send of its panes' either.
                run.Do("send careerPane OnPaneClicked");
                // The tap on the career pane is swallowed: the calendar stays the only popup.
                Assert.Equal(new[] { "DailyRewardPopup" }, WeekendTests.Popups(run));

                // A developer tool's handler reaches that tool alone, and no engine message is sent: the tutorial menu's own
                // skip, which only the developers' key shows, stays out of reach.
                MenuTests.CloseDailyReward(run);
                // The tool is put on the tutorial menu's own object, so a send there reaches both.
                run.Do("add Game/FrontEnd/tutorial.select MockRaceSequencer");
                MenuTests.EnterTutorials(run);
                run.Do("send tutorial.select OnSkipButton");
                run.Do("send tutorial.select Start");
                Assert.Equal("tutorial.select", run.Screen);
                Assert.Empty(WeekendTests.Popups(run));
                // Neither the skip nor Start unlocked the career or paid out bucks.
                Assert.False(profile.careerState.FullPlayUnlocked);
                Assert.Equal(0, profile.playerBucks);
            }
        }

        [Fact]
        public void ProfilingDriverTogglesTheProfilingScenesParts()
        {
            using (GameRun run = new GameRun())
            {
                // The editor had its scene open.
                NoGameErrors(run.Do("add ProfilingScene ProfilingDriver"));
                Assert.Equal("ProfilingScene", Application.loadedLevelName);
                // The exact list and order of the tool's buttons.
                Assert.Equal("gui: Toggle Cars | Toggle Track | Toggle UI | Toggle Crowd", run.Do("gui"));
                NoGameErrors(run.Do("gui Toggle Cars"));
                Assert.False(SceneTools.Find("ProfilingScene/Cars/Car").activeSelf);
                // Toggling the cars leaves the crowd active.
                Assert.True(SceneTools.Find("ProfilingScene/crowds/crowd").activeSelf);
            }
        }

        [Fact]
        public void MenuTestDriverLogsItsTestButtons()
        {
            using (GameRun run = new GameRun())
            {
                NoGameErrors(run.Do("add Game MenuTestDriver"));
                NoGameErrors(run.Do("send Game OnTestButton2Pressed"));
                Assert.Contains("OnTestButton2Pressed", run.Session.Log);
            }
        }

        // ------------------------------------------------------------------ tools that ran in a track test scene

        /// <summary>
        /// Runs the race the tool set up to its end: crew chief lines acknowledged, the playback at its fastest, and
        /// every action sequence skipped with the tool's button but the last one, which plays out (a skipped last
        /// sequence is stopped before it finishes, and the race waits for it to finish).</summary>
        static void RaceToRestart(GameRun run, RaceSimulator race, TrackSetup track)
        {
            // 18,000 steps at most; the throw below keeps a stuck race from hanging the test.
            for (int frame = 0; frame < 30 * 600; frame++)
            {
                System.Collections.Generic.List<BasicPopup> popups = SceneTools.PopupStack(run.State.FrontEnd);
                // Done only once Restart? shows with no popup left, since a popup would block the
                // button.
                if (EngineHost.GuiTexts.Contains("Restart?") && popups.Count == 0) return;
                CameraSwitcher sequence = race.ActiveSequence;
                // One action per pass, in this order: popups first, as they block the rest; then
                // skip any sequence but the finish and victory ones; then speed up, but only
                // between sequences, below 32 and while the controls are unlocked; otherwise one
                // engine step.
                if (popups.Count > 0 && popups[popups.Count - 1].name == "TutorialPopup") NoGameErrors(run.Do("click TutorialPopup/continueButton"));
                else if (popups.Count > 0) NoGameErrors(run.Do("send " + popups[popups.Count - 1].name + " Continue"));
                else if (sequence != null && !track.IsFinishSequence(sequence) && sequence != track.victorySequence) NoGameErrors(run.Do("gui Skip Sequence"));
                else if (sequence == null && race.PlaybackRate < 32 && !race.SpeedControlsLocked) NoGameErrors(run.Do("send race.stages/overviewUI OnFastButtonClick"));
                else EngineHost.Step();
            }
            throw new System.Exception("the race did not end");
        }

        [Fact]
        public void MockRaceSequencerRacesOnTheTrackSkippingSequencesAndRestarts()
        {
            using (GameRun run = new GameRun())
            {
                // The back button closes the popup on top, here the first start's daily reward
                // calendar.
                run.Do("click StatusBarUI/mainBarPane/backButton");
                string added = run.Do("add Game MockRaceSequencer");
                NoGameErrors(added);
                Assert.Contains("trackSetup: Track", added);
                Assert.Contains("raceSimulator: Game/RaceWeekend/RaceSimulator", added);
                // As in its test scene: the test play mode, the race's screen, the race starting with its engines.
                Assert.Equal(GameState.PlayMode.Test, run.State.CurrentPlayMode);
                Assert.Equal("race.stages", run.Screen);
                NoGameErrors(run.Do("wait 1"));
                RaceSimulator race = Find<RaceSimulator>();
                // One second in, the engines' sequence is playing and skipping is the only button.
                Assert.Equal("StartEngines", race.ActiveSequence.name);
                Assert.Equal("gui: Skip Sequence", run.Do("gui"));

                NoGameErrors(run.Do("gui Skip Sequence"));
                NoGameErrors(run.Do("wait 2"));
                Assert.Equal("Start01", race.ActiveSequence.name);
                // A 60-lap race, shown on its first lap after the start.
                Assert.Contains("race.stages/raceTicker/progressLabel: LAP 1/60", run.Do("screen"));

                RaceToRestart(run, race, Find<TrackSetup>());
                // The race's end went to the tool, not to the weekend: no summary.
                Assert.Equal("race.stages", run.Screen);
                Assert.Equal(SimulationState.RacePhase.RP_RaceOver, race.raceSimulation.RacePhase);
                // After the race, Restart? comes before Skip Sequence in the list.
                Assert.Equal("gui: Restart? | Skip Sequence", run.Do("gui"));

                NoGameErrors(run.Do("gui Restart?"));
                NoGameErrors(run.Do("wait 1"));
                // the race's start again: the intro or the engines, as the simulation draws it
                TrackSetup track = Find<TrackSetup>();
                Assert.Contains(race.ActiveSequence, new[] { track.introSequence, track.engineStartSequence });
                Assert.Equal("gui: Skip Sequence", run.Do("gui"));
            }
        }

        [Fact]
        public void SequenceActionTesterPlaysTheTracksSequencesWithTheRaceHud()
        {
            using (GameRun run = new GameRun())
            {
                run.Do("click StatusBarUI/mainBarPane/backButton");
                // A developer's profile has done the interactive sequences' first-time tutorial.
                RaceActionSimulator.MarkTutorialsAsSeen(run.State.Profile);
                string added = run.Do("add Game SequenceActionTester");
                NoGameErrors(added);
                Assert.Contains("track: Game/GameData/Tracks/Riverside Speedway", added);
                // Its own wipe: the race's one would show the race overview, which has no race.
                Assert.Contains("transitionHelperUI: Game/transitionHelperUI", added);
                NoGameErrors(run.Do("wait 0.1"));
                // The buttons, then the current sequence's name on an indented line.
                Assert.Equal("gui: Previous | Next | Always succeed\n  Start01", run.Do("gui"));
                string screen = run.Do("screen");
                Assert.Contains("sequence: Start01", screen);
                Assert.Contains("Game/RaceWeekend/RaceSimulator/reasonLabel: Accelerate to ", screen);

                NoGameErrors(run.Do("gui Next"));
                NoGameErrors(run.Do("gui Next"));
                // Two steps from Start01: the order runs Start01, PassStraight01, PassOnBend01.
                Assert.Contains("sequence: PassOnBend01", run.Do("screen"));
                NoGameErrors(run.Do("gui Previous"));
                Assert.Contains("sequence: PassStraight01", run.Do("screen"));

                // Played out (its action window runs its whole time, left alone), the sequence's result is the tester's
                // (always a success when asked), then the next one plays.
                NoGameErrors(run.Do("gui Always succeed"));
                // Taken before the wait: afterwards the tester has moved on to the next sequence.
                CameraSwitcher played = Find<CameraSwitcher>();
                // Twenty seconds for the action window to run out and the sequence to finish.
                NoGameErrors(run.Do("wait 20"));
                Assert.True(played.IsFinished);
                Assert.True(played.SequenceWasSuccessful);
                Assert.Contains("sequence: PassOnBend01", run.Do("screen"));
            }
        }

        [Fact]
        public void DetectLeaksListsTheObjectCountsByType()
        {
            using (GameRun run = new GameRun())
            {
                NoGameErrors(run.Do("add Game DetectLeaks"));
                string[] lines = run.Do("gui").Split('\n');
                int gameObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Length;
                // The count must match the live GameObjects at the time of the listing; counts end
                // in "b".
                Assert.Contains("  UnityEngine.GameObject: " + gameObjects + "b", lines);
                Assert.Contains("  DetectLeaks: 1b", lines);
                // Most first.
                int[] counts = lines.Skip(1).Select(l => int.Parse(l.Substring(l.LastIndexOf(' ') + 1).TrimEnd('b'))).ToArray();
                // Descending order; equal counts may come in any order.
                Assert.Equal(counts.OrderByDescending(c => c).ToArray(), counts);
            }
        }

        [Fact]
        public void MockQualifyingSequencerTunesThroughItsThreeStagesToItsRestart()
        {
            using (GameRun run = new GameRun())
            {
                run.Do("click StatusBarUI/mainBarPane/backButton");
                // The tuning simulator of a screen that is not open: the tool gets its own copy, as its test scene held one.
                string added = run.Do("add Game MockQualifyingSequencer QualifyingSimulatorObject=Game/FrontEnd/tuning.stages/TuningSimulator");
                NoGameErrors(added);
                // The copy is made under Game and the tool uses it, not the screen's own
                // simulator.
                Assert.Contains("QualifyingSimulatorObject: Game/TuningSimulator (a copy of Game/FrontEnd/tuning.stages/TuningSimulator)", added);
                UILabel title = SceneTools.Find("Game/TuningSimulator/titleLabel").GetComponent<UILabel>();
                Assert.Equal("PRESS THE PEDAL TO START", title.text);

                // The pedal held down: each stage is missed, and the crew chief says so after the first.
                NoGameErrors(run.Do("press Game/TuningSimulator/acceleratorPedal"));
                System.Collections.Generic.List<string> said = new System.Collections.Generic.List<string>();
                // At most 3,600 steps; the loop ends as soon as Restart? shows.
                for (int frame = 0; frame < 30 * 120 && !EngineHost.GuiTexts.Contains("Restart?"); frame++)
                {
                    // Steps only while no popup is open; each popup's text is recorded, then it is
                    // closed.
                    if (SceneTools.PopupStack(run.State.FrontEnd).Count == 0) { EngineHost.Step(); continue; }
                    said.Add(SceneTools.Find("TutorialPopup/label").GetComponent<UILabel>().text);
                    NoGameErrors(run.Do("click TutorialPopup/continueButton"));
                }
                Assert.Equal("gui: Restart?", run.Do("gui"));
                // Exactly three stage completions, in order 0, 1, 2.
                Assert.Equal(new[] { "OnStageCompletion(0)", "OnStageCompletion(1)", "OnStageCompletion(2)" },
                    run.Session.Log.Where(line => line.StartsWith("OnStageCompletion")).ToArray());
                // Every line said was this one message.
                Assert.Equal("That tune didn't go well. Rewind and try again.", said.Distinct().Single());

                NoGameErrors(run.Do("release Game/TuningSimulator/acceleratorPedal"));
                NoGameErrors(run.Do("gui Restart?"));
                NoGameErrors(run.Do("wait 0.1"));
                // After the restart no button is shown and the score is back to 0%.
                Assert.Equal("gui: ", run.Do("gui"));
                Assert.Equal("0%", SceneTools.Find("Game/TuningSimulator/scoreLabel").GetComponent<UILabel>().text);
            }
        }
    }
}
