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
            string data = File.ReadAllText(ConfigServer.DefaultDataFile).Replace(",3,1/1,3/2,5/3", "," + energyPacks);
            string path = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, data);
            return path;
        }

        static int FirstEnergyPackCost(GameRun run)
        {
            Assert.True(run.State.Data.chassisMechanics.energyData.Length > 0, string.Join("\n", run.Session.Log.FindAll(l => l.StartsWith("E:"))));
            return run.State.Data.chassisMechanics.energyData[0].bucksCost;
        }

        static string ClosedPortUrl()
        {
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
    }
}
