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
            return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
        }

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

                string counts = run.Session.Log.Single(line => line.StartsWith("MockRaceSimulationDriver: "));
                string[] words = counts.Split(' ');
                Assert.True(int.Parse(words[1]) > 0, counts);
                Assert.True(float.Parse(words[5], System.Globalization.CultureInfo.InvariantCulture) > 0f, counts);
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
                Assert.Same(run.State.Data.races[0], screen.raceDetails);
                Assert.Equal(1, screen.raceWeekendSeed);
                Assert.All(Find<DriverManager>().m_racingDrivers, d => Assert.True(d.qualifyingLap1 > 0f));

                NoGameErrors(run.Do("send Game/FrontEnd ChangeScreen race.prerace"));
                NoGameErrors(run.Do("wait 3"));
                string shown = run.Do("screen");
                Assert.Contains("eventLabel: Qualifying for the " + run.State.Data.races[0].raceName, shown);
                Assert.Contains("playerPositionHelper/positionNumberLabel: ", shown);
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
                Assert.True(map.GetComponentsInChildren<OverviewMapTestLayoutPosition>(true).Length >= 100);

                // The inspector's nextTrack checkbox works as a button.
                driver.nextTrack = true;
                NoGameErrors(run.Do("wait 0.1"));
                Assert.False(driver.nextTrack);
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
        public void DebugScreenButtonsChangeTheProfile()
        {
            using (GameRun run = new GameRun())
            {
                // What DebugScreenActivator does in a non-final build.
                NoGameErrors(run.Do("send Game/FrontEnd ChangeScreen debug"));
                Assert.Equal("debug", run.Screen);
                Assert.Contains("Unlock Season mode", run.Do("gui"));
                NoGameErrors(run.Do("gui Unlock Season mode"));
                Assert.True(run.State.Profile.unlockedSeasonMode);
                NoGameErrors(run.Do("send Game/FrontEnd/debug AddBucks100"));
                Assert.Contains("Game/FrontEnd/debug/bucks: 100", run.Do("screen"));
            }
        }

        [Fact]
        public void DebugScreenActivatorStaysOffInTheFinalBuild()
        {
            using (GameRun run = new GameRun())
            {
                run.Do("send DailyRewardPopup OnBackButton");
                NoGameErrors(run.Do("add Game/FrontEnd/main DebugScreenActivator"));
                Assert.False(Find<DebugScreenActivator>().enabled);
                run.Do("press Game/FrontEnd/main");
                run.Do("wait 2");
                Assert.Equal("main", run.Screen);
            }
        }

        [Fact]
        public void ProfilingDriverTogglesTheProfilingScenesParts()
        {
            using (GameRun run = new GameRun())
            {
                NoGameErrors(run.Do("send Game/FrontEnd ChangeScreen ProfilingScreen"));
                Assert.Equal("ProfilingScene", Application.loadedLevelName);
                NoGameErrors(run.Do("add ProfilingScene ProfilingDriver"));
                Assert.Equal("gui: Back | Toggle Cars | Toggle Track | Toggle UI | Toggle Crowd", run.Do("gui"));
                NoGameErrors(run.Do("gui Toggle Cars"));
                Assert.False(SceneTools.Find("ProfilingScene/Cars/Car").activeSelf);
                Assert.True(SceneTools.Find("ProfilingScene/crowds/crowd").activeSelf);

                NoGameErrors(run.Do("gui Back"));
                Assert.Equal("main", run.Screen);
                Assert.Equal("RaceShop", Application.loadedLevelName);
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
    }
}
