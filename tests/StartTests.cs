using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void BootSceneLoadsGameSceneToTheMainMenu()
        {
            using (GameRun run = new GameRun())
            {
                Assert.Contains(run.Session.Log, line => line.Contains("Loading game scene: OBB Downloader"));
                Assert.NotNull(Object.FindObjectOfType(typeof(Game)));
                Assert.Equal("main", run.Screen);
                Assert.Contains("screen: main", run.Do("screen"));
            }
        }
    }
}
