using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// One run of the game: boots it and carries out the typed commands. The program and the tests
    /// both drive the game through this class.</summary>
    public class Session
    {
        public string LogPath { get; private set; }
        public string ServerUrl { get; private set; }
        public readonly List<string> Log = new List<string>();
        /// <summary>What went wrong inside the game while it booted: its errors, one a line, as a command prints them.</summary>
        public string BootErrors { get; private set; }

        private StreamWriter m_logWriter;
        private GameServer.ConfigServer m_server;
        private int m_logMark;

        /// <summary>
        /// Starts the config server stand-in (unless serverUrl is given), registers the level builders
        /// and loads the boot scene, which loads GameScene.</summary>
        public void Boot(string serverUrl, Action<string> echo)
        {
            EngineHost.Reset();
            ServiceStandIns.ResetForTests();
            // The device's language: US English, as the game's players had it (money labels use the current culture).
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            Directory.CreateDirectory(Application.persistentDataPath);
            LogPath = Path.Combine(Application.persistentDataPath, "player.log");
            m_logWriter = new StreamWriter(LogPath, false);
            m_logWriter.AutoFlush = true;
            EngineHost.LogSink = delegate(string line)
            {
                Log.Add(line);
                m_logWriter.WriteLine(line);
                if (echo != null) echo(line);
            };

            if (serverUrl == null)
            {
                m_server = GameServer.ConfigServer.Start(Path.Combine(AppContext.BaseDirectory, "GameServer", "data.txt"));
                serverUrl = m_server.Url;
            }
            ServerUrl = serverUrl;
            Levels.ServerUrl = serverUrl;
            Levels.RegisterAll();

            m_logMark = Log.Count;
            Application.LoadLevel(Levels.kBootScene);
            EngineHost.Run(1.0f);
            StringBuilder errors = new StringBuilder();
            AppendErrors(errors);
            BootErrors = errors.ToString();
        }

        public void Shutdown()
        {
            if (m_server != null) m_server.Stop();
            m_server = null;
            EngineHost.LogSink = null;
            if (m_logWriter != null) m_logWriter.Dispose();
            m_logWriter = null;
        }

        /// <summary>
        /// Carries out one typed command and returns what it prints.</summary>
        public string Execute(string line)
        {
            StringBuilder output = new StringBuilder();
            string[] words = line.Trim().Split(new char[] { ' ' }, 2);
            string command = words[0];
            string rest = words.Length > 1 ? words[1].Trim() : "";
            m_logMark = Log.Count;
            try
            {
                switch (command)
                {
                    case "click": NGUIInput(rest, delegate(GameObject go) { UICamera.Click(go); }, output); break;
                    case "press": NGUIInput(rest, delegate(GameObject go) { UICamera.Press(go, true); }, output); break;
                    case "release": NGUIInput(rest, delegate(GameObject go) { UICamera.Press(go, false); }, output); break;
                    case "send": Send(rest, output); break;
                    case "type": TypeText(rest, output); break;
                    case "wait": EngineHost.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "screen": Screen(output); break;
                    case "gui": Gui(rest, output); break;
                    case "add": AddComponent(rest, output); break;
                    case "quit": Application.Quit(); break;
                    default: output.Append("error: unknown command '" + command + "' (click, press, release, send, type, wait, screen, gui, add, quit)"); break;
                }
            }
            catch (Exception e)
            {
                output.Append("error: " + e.GetType().Name + ": " + e.Message);
            }
            // What went wrong inside the game during the command is shown as well.
            AppendErrors(output);
            return output.ToString();
        }

        /// <summary>The errors logged since the last mark, appended a line each; moves the mark on.</summary>
        void AppendErrors(StringBuilder output)
        {
            for (int i = m_logMark; i < Log.Count; i++)
            {
                if (Log[i].StartsWith("E: "))
                {
                    if (output.Length > 0) output.Append('\n');
                    output.Append(Log[i]);
                }
            }
            m_logMark = Log.Count;
        }

        void NGUIInput(string path, Action<GameObject> input, StringBuilder output)
        {
            GameObject go = SceneTools.Find(path);
            if (go == null) { output.Append("error: no such object '" + path + "'"); return; }
            // Letting go always reaches the object held, as NGUI sends the release to the pressed object.
            string refusal = UICamera.IsHighlighted(go) ? null : SceneTools.TapRefusal(go);
            if (refusal != null) { output.Append("error: '" + path + "' takes no tap: " + refusal); return; }
            input(go);
            EngineHost.Step();
        }

        void Send(string rest, StringBuilder output)
        {
            string[] words = rest.Split(new char[] { ' ' }, 3);
            if (words.Length < 2) { output.Append("error: send PATH MESSAGE [ARG]"); return; }
            GameObject go = SceneTools.Find(words[0]);
            if (go == null) { output.Append("error: no such object '" + words[0] + "'"); return; }
            string arg = words.Length > 2 ? words[2] : null;
            // Only what a tap could send: a shown scene button's message to this object, if a tap on the button lands, or a
            // developer tool's own handler.
            string refusal = null;
            Component button = null;
            foreach (Component candidate in SceneTools.ButtonsSending(go, words[1]))
            {
                string why = SceneTools.TapRefusal(candidate.gameObject);
                if (why == null) { button = candidate; break; }
                if (refusal == null) refusal = "error: the button " + SceneTools.PathOf(candidate.gameObject) + " takes no tap: " + why;
            }
            if (button != null && arg == null)
            {
                go.SendMessage(words[1], button.gameObject, SendMessageOptions.DontRequireReceiver);
            }
            else if (!SceneTools.SendToTool(go, words[1], arg))
            {
                output.Append(refusal ?? "error: no button of the scene sends '" + words[1] + "' to '" + words[0] + "'");
                return;
            }
            EngineHost.Step();
        }

        void TypeText(string rest, StringBuilder output)
        {
            string[] words = rest.Split(new char[] { ' ' }, 2);
            GameObject go = SceneTools.Find(words[0]);
            if (go == null) { output.Append("error: no such object '" + words[0] + "'"); return; }
            UIInput input = go.GetComponent<UIInput>();
            if (input == null) { output.Append("error: '" + words[0] + "' has no UIInput"); return; }
            input.text = words.Length > 1 ? words[1] : "";
            EngineHost.Step();
        }

        void Gui(string text, StringBuilder output)
        {
            if (text.Length == 0)
            {
                output.Append("gui: " + string.Join(" | ", EngineHost.GuiTexts.ToArray()));
                // What the tools write (GUILayout.Label), one line each.
                foreach (string label in EngineHost.GuiLabels) output.Append("\n  " + label);
                return;
            }
            if (!EngineHost.GuiTexts.Contains(text)) { output.Append("error: no IMGUI button or toggle '" + text + "' is drawn"); return; }
            EngineHost.PressGui(text);
            EngineHost.Step();
        }

        void AddComponent(string rest, StringBuilder output)
        {
            string[] words = rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2) { output.Append("error: add PATH COMPONENT [FIELD=PATH ...]"); return; }
            Type type = typeof(Game).Assembly.GetType(words[1]);
            if (type == null || Array.IndexOf(SceneTools.kDeveloperTools, words[1]) < 0) { output.Append("error: '" + words[1] + "' is not one of the developer tools (" + string.Join(", ", SceneTools.kDeveloperTools) + ")"); return; }
            SceneTools.LoadToolScene(type);
            GameObject go = SceneTools.Find(words[0]);
            if (go == null) { output.Append("error: no such object '" + words[0] + "'"); return; }
            // As in the editor: the script dropped on the object, its inspector fields set, then play.
            Dictionary<string, string> given = new Dictionary<string, string>();
            for (int i = 2; i < words.Length; i++)
            {
                int equals = words[i].IndexOf('=');
                if (equals <= 0) { output.Append("error: '" + words[i] + "' is not FIELD=PATH"); return; }
                given[words[i].Substring(0, equals)] = words[i].Substring(equals + 1);
            }
            List<string> wired = null;
            Component added = EngineHost.AddComponentWithInspector(go, type, delegate(Component tool) { wired = SceneTools.WireTool(tool, given); });
            output.Append("added " + type.Name + " to " + SceneTools.PathOf(go));
            foreach (string line in wired) output.Append("\n  " + line);
            EngineHost.Step();
            SceneTools.ToolStarted(added);
        }

        void Screen(StringBuilder output)
        {
            FrontEnd frontEnd = FrontEnd.S_Instance();
            if (frontEnd == null || frontEnd.CurrentScreen == null)
            {
                output.Append("screen: (none)  level: " + Application.loadedLevelName);
                return;
            }
            List<Component> shown = new List<Component>();
            shown.Add(frontEnd.CurrentScreen);
            output.Append("screen: " + frontEnd.CurrentScreenName);
            List<BasicPopup> popups = SceneTools.PopupStack(frontEnd);
            output.Append("\npopups: " + (popups.Count == 0 ? "(none)" : string.Join(", ", popups.Select(p => p.name).ToArray())));
            shown.AddRange(popups.Cast<Component>());
            shown.AddRange(SceneTools.CoveringPopups(frontEnd).Cast<Component>());
            if (frontEnd.statusBarUI != null && frontEnd.statusBarUI.gameObject.activeInHierarchy) shown.Add(frontEnd.statusBarUI);
            // A race's action sequence shows its own HUD (speed, target, countdown, result) over the track.
            RaceSimulator race = UnityEngine.Object.FindObjectOfType(typeof(RaceSimulator)) as RaceSimulator;
            if (race != null && race.ActiveSequence != null && race.actionSimulator != null && frontEnd.CurrentScreenName == "race.stages")
            {
                output.Append("\nsequence: " + race.ActiveSequence.name);
                shown.Add(race.actionSimulator);
            }
            else if (race != null && race.actionSimulator != null && UnityEngine.Object.FindObjectOfType(typeof(SequenceActionTester)) != null)
            {
                // The sequence tester plays the track's sequences one at a time (the one shown is the one active) with the race's HUD.
                CameraSwitcher playing = UnityEngine.Object.FindObjectOfType(typeof(CameraSwitcher)) as CameraSwitcher;
                if (playing != null) output.Append("\nsequence: " + playing.name);
                shown.Add(race.actionSimulator);
            }
            // The tuning's rev needle and its target bands are drawn, not written: say where the needle is.
            TuningSimulator tuning = frontEnd.CurrentScreen.GetComponentInChildren<TuningSimulator>();
            if (tuning != null)
            {
                output.Append(string.Format("\ntuning: revs {0:0.00}, {1}{2}", tuning.currentLevel, tuning.InRange ? "in the target" : "off the target", SceneTools.TuningTarget(tuning)));
            }
            // The race overview's tabs are icons: say which is open, which flashes for attention and which cannot be opened yet.
            OverviewTabSet tabSet = frontEnd.CurrentScreen.GetComponentInChildren<OverviewTabSet>();
            if (tabSet != null)
            {
                output.Append("\ntabs: " + string.Join(", ", tabSet.GetComponentsInChildren<OverviewTabButton>().Select(tab => tab.name
                    + (tab.selected ? " (open)" : !tab.enabled ? " (locked)" : tab.GetComponent<OverviewTabButtonFlasher>().enabled ? " (flashing)" : "")).ToArray()));
            }
            HashSet<Camera> hidden = new HashSet<Camera>();
            foreach (Component part in shown)
            {
                foreach (UILabel label in part.GetComponentsInChildren<UILabel>())
                {
                    if (label.gameObject.activeInHierarchy && label.enabled && !string.IsNullOrEmpty(label.text))
                    {
                        // What a switched-off camera draws is not on screen: one line says so.
                        Camera camera = NGUITools.FindInParents<Camera>(label.gameObject);
                        if (camera != null && !camera.enabled)
                        {
                            if (hidden.Add(camera)) output.Append("\n  hidden: the UI that " + SceneTools.PathOf(camera.gameObject) + "'s camera draws (the camera is off)");
                            continue;
                        }
                        output.Append("\n  " + SceneTools.PathOf(label.gameObject) + ": " + label.shownText.Replace("\n", " / "));
                    }
                }
                // Star ratings are drawn: say how many stars are lit.
                foreach (StarRating rating in part.GetComponentsInChildren<StarRating>())
                {
                    if (rating.stars.Length == 0) continue;
                    int lit = rating.stars.Count(star => star.spriteName == rating.litSprite);
                    output.Append("\n  " + SceneTools.PathOf(rating.gameObject) + ": " + lit + " of " + rating.stars.Length + " stars");
                }
            }
        }
    }
}
