/*
 * Checks where the game's live-tuning data comes from and how it is read. A ConfigServer is
 * started on a copy of its default data file with one value altered, and a GameRun pointed at that
 * server's Url must show the altered value. A URL whose server has already stopped stands for an
 * unreachable one. Under it, a run with no data directory falls back to built-in defaults, and a
 * run sharing a data directory with an earlier online run reads that run's cache. Numbers are also
 * read under two cultures with swapped separators, calling the game's private initGameData by
 * reflection.
 */
using System;
using System.IO;
using GameServer;
using Xunit;

namespace Tests
{
    /// <summary>The live-tuning data: from the config server, from the game's cache, from its defaults.</summary>
    public class ServerTests
    {
        static string ServedData(string energyPacks)
        {
            // The searched text is replaced by "," plus the argument. Each replacement the tests
            // pass differs from it in one number, which FirstEnergyPackCost reads back: 1 by
            // default, 4 or 6 when served. If the default file lacked that text, Replace would
            // leave the data unchanged.
            string data = File.ReadAllText(ConfigServer.DefaultDataFile).Replace(",3,1/1,3/2,5/3", "," + energyPacks);
            // A fresh file name per call, so tests running side by side never serve each other's
            // data.
            string path = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, data);
            return path;
        }

        static int FirstEnergyPackCost(GameRun run)
        {
            // On an empty energy table the failure message lists the session's "E:" log lines, so
            // the assertion shows why no data loaded instead of failing with an index error on the
            // next line.
            Assert.True(run.State.Data.chassisMechanics.energyData.Length > 0, string.Join("\n", run.Session.Log.FindAll(l => l.StartsWith("E:"))));
            return run.State.Data.chassisMechanics.energyData[0].bucksCost;
        }

        static string ClosedPortUrl()
        {
            // Starting and stopping a server leaves a URL on which nothing listens any more, so a
            // run pointed at it finds no server.
            ConfigServer server = ConfigServer.Start(ConfigServer.DefaultDataFile);
            string url = server.Url;
            server.Stop();
            return url;
        }

        [Fact]
        public void AValueChangedInTheServersDataShowsInTheGame()
        {
            ConfigServer server = ConfigServer.Start(ServedData("3,1/4,3/2,5/3"));
            try
            {
                using (GameRun run = new GameRun(null, server.Url))
                {
                    Assert.Equal(4, FirstEnergyPackCost(run));
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void WithNoServerTheGameStartsOnItsCacheElseOnItsDefaults()
        {
            string closed = ClosedPortUrl();
            using (GameRun fresh = new GameRun(null, closed))
            {
                Assert.Equal(1, FirstEnergyPackCost(fresh));
                // every part of the data has its default: the training mechanics, boost and combo packs parse too
                Assert.Equal("", fresh.Session.BootErrors);
            }

            string dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            ConfigServer server = ConfigServer.Start(ServedData("3,1/6,3/2,5/3"));
            try
            {
                // A run that only starts and ends is enough to leave the served data (first pack
                // cost 6) in dataDir's cache, as the offline run below shows.
                using (GameRun first = new GameRun(dataDir, server.Url)) { }
            }
            finally
            {
                server.Stop();
            }
            using (GameRun offline = new GameRun(dataDir, closed))
            {
                Assert.Equal(6, FirstEnergyPackCost(offline));
            }
        }

        /// <summary>The numbers the game reads from the server's data (Game.initGameData), on a device whose culture writes them as given.</summary>
        static float[] NumbersRead(GameRun run, string decimalMark, string groupMark)
        {
            System.Globalization.CultureInfo before = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo device = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            device.NumberFormat.NumberDecimalSeparator = decimalMark;
            device.NumberFormat.NumberGroupSeparator = groupMark;
            System.Globalization.CultureInfo.CurrentCulture = device;
            try
            {
                Game game = run.State.FrontEnd.Game;
                typeof(Game).GetMethod("initGameData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(game, null);
                EnergyMechanics energy = run.State.Profile.energyMechanics;
                UpgradeSpecialisation brakes = UnityEngine.GameObject.Find("UpgradeAttributes/Brakes").GetComponent<UpgradeAttribute>().GetSpecialisation(UpgradeSpecialisation.Type.Specialisation1);
                return new float[] { energy.energyCostForAggressionNormal2, energy.energyCostForAggressionHigh2, TrainingMechanics.minimumPitTime,
                    TrainingMechanics.fuelLevels2Cans[0], TuningSimulator.difficultySettings[0].revSpeed, brakes.min1, brakes.max1 };
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is put back even when the read
                // throws; otherwise later code on the thread would parse with the swapped marks.
                System.Globalization.CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void ADeviceWithADecimalCommaReadsTheServersNumbersAlike()
        {
            using (GameRun run = new GameRun())
            {
                // Equal arrays mean every value is read the same under either culture. With .NET's
                // default float parsing, a culture whose decimal mark is "," and group mark is "."
                // would read "2.5" as 25.
                Assert.Equal(NumbersRead(run, ".", ","), NumbersRead(run, ",", "."));
            }
        }
    }
}
