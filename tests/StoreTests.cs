using System;
using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class StoreTests
    {
        readonly ITestOutputHelper m_out;
        public StoreTests(ITestOutputHelper output) { m_out = output; }

        void Dump(Transform t, string indent)
        {
            System.Collections.Generic.List<string> comps = new System.Collections.Generic.List<string>();
            foreach (Component c in t.gameObject.GetComponents<Component>()) if (!(c is Transform)) comps.Add(c.GetType().Name + (c is UILabel ? "'" + ((UILabel)c).text + "'" : "") + (c is MonoBehaviour && !((MonoBehaviour)c).enabled ? "(off)" : ""));
            m_out.WriteLine(indent + t.name + (t.gameObject.activeSelf ? "" : " [inactive]") + " : " + string.Join(",", comps.ToArray()));
            for (int i = 0; i < t.childCount; i++) Dump(t.GetChild(i), indent + "  ");
        }

        [Fact]
        public void Explore()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-test-store-explore");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            using (GameRun run = new GameRun(dir, null))
            {
                PlayerPrefs.SetInt("debug.allowtutorialskip", 1);
                PlayerPrefs.Save();
            }
            using (GameRun run = new GameRun(dir, null))
            {
                foreach (string c in File.ReadAllLines("/tmp/store/career.txt")) m_out.WriteLine(c + " => " + run.Do(c));
                foreach (string c in File.ReadAllLines("/tmp/store/cmds.txt"))
                {
                    m_out.WriteLine("> " + c);
                    if (c.StartsWith("tree ")) { Dump(Player.SceneTools.Find(c.Substring(5)).transform, ""); continue; }
                    m_out.WriteLine(run.Do(c));
                }
            }
        }
    }
}
