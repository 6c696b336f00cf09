using System;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DevToolTests
    {
        [Fact]
        public void Explore()
        {
            using (GameRun run = new GameRun())
            {
                run.Do("add Game MockStandingsTestDriver");
                StandingsScreen s = (StandingsScreen)UnityEngine.Object.FindObjectOfType(typeof(StandingsScreen));
                Console.WriteLine("mainPanel " + (s.mainPanel == null ? "null" : Player.SceneTools.PathOf(s.mainPanel.gameObject)));
                foreach (GameObject go in Player.SceneTools.AllObjects())
                {
                    string p = Player.SceneTools.PathOf(go);
                    if (p.StartsWith("Game/FrontEnd/standings")) Console.WriteLine(p + " " + go.activeInHierarchy);
                }
            }
        }
    }
}
