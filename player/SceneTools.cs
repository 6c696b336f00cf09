using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// What the editor and the scene files did for the game: finding objects by path, and filling the
    /// inspector fields that a scene or prefab would have held.</summary>
    public static class SceneTools
    {
        /// <summary>
        /// DeclaredOnly returns only the members a type itself declares, so each walk below steps
        /// through BaseType itself and chooses where to stop. FieldOf does not walk, so it sees
        /// only the tool's own fields.
        /// </summary>
        const BindingFlags kInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// "a/b/c": an object named a (a root first, then any object, active ones first), then its children by name.</summary>
        public static GameObject Find(string path)
        {
            // An empty path still gives one part, "", and a null path throws here. "UI/Menu/Play"
            // splits into three names: only the first is searched over the whole scene, and the
            // rest among children.
            string[] parts = path.Split('/');
            List<GameObject> all = AllObjects();
            // OrderBy then ThenBy is a stable sort, so equal objects keep AllObjects' depth-first
            // order. The order is active roots, inactive roots, active non-roots, then the rest.
            IEnumerable<GameObject> starts = all.Where(g => g.name == parts[0])
                .OrderBy(g => g.transform.parent == null ? 0 : 1).ThenBy(g => g.activeInHierarchy ? 0 : 1);
            foreach (GameObject start in starts)
            {
                Transform t = start.transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    Transform next = null;
                    for (int c = 0; c < t.childCount; c++)
                    {
                        Transform child = t.GetChild(c);
                        // The first child of that name is kept and replaced only by a later active
                        // one while the kept one is inactive. So the first active match wins, else
                        // the first match.
                        if (child.name == parts[i] && (next == null || (!next.gameObject.activeInHierarchy && child.gameObject.activeInHierarchy))) next = child;
                    }
                    t = next;
                }
                // A path that breaks off under this start falls through to the next candidate. A
                // duplicate name at the start therefore does not hide a deeper match under another
                // object.
                if (t != null) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Every object under every root, inactive ones included, with each parent before its
        /// children.
        /// </summary>
        public static List<GameObject> AllObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in EngineHost.AllRootObjects()) Collect(root.transform, all);
            return all;
        }

        /// <summary>
        /// Recursion depth follows the depth of the hierarchy.
        /// </summary>
        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), into);
        }

        /// <summary>
        /// An object Play under Menu under root UI gives "UI/Menu/Play". Find returns the same
        /// object only where the names along the way are unique, or where its ordering picks this
        /// one.
        /// </summary>
        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        /// <summary>The tuning's live target band, the one the needle is scored against (" (target 0.40-0.55)"), or "" while
        /// none is active (the next band is still on its way in).</summary>
        public static string TuningTarget(TuningSimulator tuning)
        {
            // These names must match TuningSimulator's private fields; a missing one makes
            // GetField return null and this line throw.
            IList ranges = (IList)typeof(TuningSimulator).GetField("activeRanges", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tuning);
            int current = (int)typeof(TuningSimulator).GetField("currentRange", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tuning);
            // An index past the last band means every band is used up, so there is no target.
            if (current >= ranges.Count) return "";
            object range = ranges[current];
            Type type = range.GetType();
            float start = (float)type.GetField("rangeStart").GetValue(range);
            float end = (float)type.GetField("rangeEnd").GetValue(range);
            bool active = (bool)type.GetProperty("active").GetValue(range);
            // A negative start marks a band with no target. The leading space lets the result be
            // appended to a status line: 0.4 and 0.55 give " (target 0.40-0.55)".
            return start < 0 || !active ? "" : string.Format(" (target {0:0.00}-{1:0.00})", start, end);
        }

        /// <summary>The screen or popup with that id under the front end, or null.</summary>
        public static T Screen<T>(GameObject ui, string id) where T : Component
        {
            // The id is looked up below the front end's object, not over the whole scene. A
            // missing child, or one without T, gives null.
            Transform t = ui.transform.FindChild(id);
            return t != null ? t.GetComponent<T>() : null;
        }

        /// <summary>A scene button's UIButtonMessage: on a tap it sends the function to the target.</summary>
        public static void Message(GameObject go, GameObject target, string functionName)
        {
            // Each call adds another UIButtonMessage, so calling it twice on one object makes one
            // tap send the function twice.
            UIButtonMessage message = go.AddComponent<UIButtonMessage>();
            message.target = target;
            message.functionName = functionName;
        }

        public static List<BasicPopup> PopupStack(FrontEnd frontEnd)
        {
            FieldInfo field = typeof(FrontEnd).GetField("popupStack", BindingFlags.Instance | BindingFlags.NonPublic);
            // This is a copy, so callers may iterate it while popups are pushed or popped, and
            // changing it leaves the front end's stack alone. Index 0 is the bottom of the stack
            // and the last index is the top.
            return new List<BasicPopup>((List<BasicPopup>)field.GetValue(frontEnd));
        }

        /// <summary>The editor's test drivers, which the developer drops on an object of the scene (`add`).</summary>
        public static readonly string[] kDeveloperTools =
        {
            "MockRaceSimulationDriver", "MockStandingsTestDriver", "QualifyingSimulatorTestDriver", "TestOverviewMapDriver", "MockRaceTickerDriver",
            "ProfilingDriver", "MenuTestDriver", "MockRaceSequencer", "SequenceActionTester", "MockQualifyingSequencer", "DetectLeaks",
        };

        /// <summary>The tools that live in a scene of their own, which the editor had open: that scene is loaded for them.</summary>
        static readonly Dictionary<string, string> kToolScenes = new Dictionary<string, string> { { "ProfilingDriver", "ProfilingScene" } };

        public static void LoadToolScene(Type tool)
        {
            string scene;
            FrontEnd frontEnd = FrontEnd.S_Instance();
            // A scene is loaded only for tools listed in kToolScenes. It also needs that scene not
            // to be the loaded one and a front end to exist to load it.
            if (kToolScenes.TryGetValue(tool.Name, out scene) && Application.loadedLevelName != scene && frontEnd != null)
                frontEnd.backgroundLevelManager.LoadLevel(scene);
        }

        /// <summary>The shown scene buttons (a UIButtonMessage, or a MenuButton2, which keeps the one on its backdrop in step
        /// with its target and function, as the lower bar's items are) that send the message to the object when tapped.</summary>
        public static List<Component> ButtonsSending(GameObject go, string message)
        {
            List<Component> buttons = new List<Component>();
            foreach (GameObject candidate in AllObjects())
            {
                // Buttons under an inactive object cannot be tapped, so they are not reported.
                if (!candidate.activeInHierarchy) continue;
                foreach (UIButtonMessage button in candidate.GetComponents<UIButtonMessage>())
                {
                    // A UIButtonMessage with no target sends to its own object, so that object is
                    // the one compared.
                    if (button.enabled && button.functionName == message && (button.target != null ? button.target : button.gameObject) == go) buttons.Add(button);
                }
                foreach (MenuButton2 button in candidate.GetComponents<MenuButton2>())
                {
                    // The MenuButton2 itself is never returned, only its backdrop, and only when
                    // the backdrop carries a UIButtonMessage.
                    if (button.functionName == message && button.target == go && button.backdrop != null && button.backdrop.GetComponent<UIButtonMessage>() != null) buttons.Add(button.backdrop);
                }
            }
            return buttons;
        }

        /// <summary>
        /// Why a tap on the object would not land on it, or null: what NGUI refuses (not active, its collider off, its UI
        /// camera's input off or the camera not drawing), or a covering popup lying over it.</summary>
        public static string TapRefusal(GameObject go)
        {
            // A covering popup is looked for only when NGUI itself accepts the tap. An inactive
            // object, or one whose collider is off, reports NGUI's reason and not a popup.
            string refusal = UICamera.Refusal(go);
            BasicPopup cover = refusal == null ? CoveredBy(go) : null;
            return cover != null ? "it is covered by " + cover.name : refusal;
        }

        /// <summary>
        /// The popups the game shows by themselves (not pushed on the front end's stack) whose backdrop's collider
        /// lies over the whole screen, as the store popups' communicating popup.</summary>
        public static List<BasicPopup> CoveringPopups(FrontEnd frontEnd)
        {
            List<BasicPopup> stack = PopupStack(frontEnd);
            // GetComponentsInChildren without includeInactive leaves out popups on inactive
            // objects. The collider must be on the popup's own object and enabled.
            return frontEnd.GetComponentsInChildren<BasicPopup>().Where(p => !stack.Contains(p) && p.GetComponent<Collider>() != null && p.GetComponent<Collider>().enabled).ToList();
        }

        /// <summary>
        /// The covering popup a tap on that object lands on, or null: one is drawn over the popup that shows it (the
        /// highest on the stack holding it in a field, else the top one), the popups under that and the screen;
        /// popups pushed after it and the status bar are drawn above it.</summary>
        public static BasicPopup CoveredBy(GameObject go)
        {
            // Without a front end there are no popups, so nothing covers.
            FrontEnd frontEnd = FrontEnd.S_Instance();
            if (frontEnd == null) return null;
            List<BasicPopup> stack = PopupStack(frontEnd);
            foreach (BasicPopup cover in CoveringPopups(frontEnd))
            {
                // The current screen is drawn below every popup, so any covering popup covers it.
                if (frontEnd.CurrentScreen != null && go.transform.IsChildOf(frontEnd.CurrentScreen.transform)) return cover;
                // With the stack [A, B, C] and the cover held in a field of B, over is 1: objects
                // under A or B are covered, and C, pushed later, stays above. With no holder every
                // stacked popup is covered; with an empty stack over is -1 and none is.
                int over = stack.FindLastIndex(p => Holds(p, cover));
                if (over < 0) over = stack.Count - 1;
                for (int i = 0; i <= over; i++)
                {
                    // The first covering popup in CoveringPopups' order that lies over the object
                    // is the one reported.
                    if (go.transform.IsChildOf(stack[i].transform)) return cover;
                }
            }
            return null;
        }

        static bool Holds(object owner, object held)
        {
            // The walk stops before MonoBehaviour, so the engine's own fields are never read.
            for (Type type = owner.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                // Value-type fields cannot hold a popup and are skipped. The test is reference
                // identity on object, not Unity's equality.
                if (type.GetFields(kInstance).Any(f => !f.FieldType.IsValueType && f.GetValue(owner) == held)) return true;
            }
            return false;
        }

        /// <summary>The messages the engine sends by itself, which are no handler of a tool's.</summary>
        static readonly string[] kUnityMessages =
        {
            "Awake", "Start", "Update", "FixedUpdate", "LateUpdate", "OnGUI", "OnEnable", "OnDisable", "OnDestroy", "OnRenderObject", "Reset",
            "OnValidate", "OnApplicationPause", "OnApplicationQuit", "OnApplicationFocus", "OnLevelWasLoaded",
        };

        /// <summary>
        /// A developer tool's own handler on the object: called on that tool only (no other component of the object hears it),
        /// with the typed argument converted to what the handler takes. False when no developer tool there has the handler.</summary>
        public static bool SendToTool(GameObject go, string message, string arg)
        {
            // Engine messages are refused, so a typed command cannot run a tool's Awake, Update or
            // other lifecycle method.
            if (Array.IndexOf(kUnityMessages, message) >= 0) return false;
            foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
            {
                // Types are matched by their bare name against kDeveloperTools.
                if (Array.IndexOf(kDeveloperTools, component.GetType().Name) < 0) continue;
                // The tool's own handlers, not the engine's members it inherits.
                for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (MethodInfo method in type.GetMethods(kInstance))
                    {
                        if (method.Name != message) continue;
                        ParameterInfo[] parameters = method.GetParameters();
                        // The argument chooses the handler: no argument needs a parameterless one,
                        // and one argument needs a one-parameter one. The first method in
                        // reflection order that fits is used and the search stops there. Handlers
                        // with two or more parameters are never called.
                        if (parameters.Length == 0 && arg == null) { EngineHost.SendMessageToComponent(component, message, null); return true; }
                        // Convert runs before anything is sent, so an argument that cannot be
                        // parsed throws out of here and no message goes out.
                        if (parameters.Length == 1 && arg != null) { EngineHost.SendMessageToComponent(component, message, Convert(arg, parameters[0].ParameterType)); return true; }
                    }
                }
            }
            return false;
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string)) return text;
            // A GameObject argument is a Find path; an unknown path hands null to the handler.
            if (type == typeof(GameObject)) return Find(text);
            // Enum.Parse takes a member name, case-sensitive, or a number.
            if (type.IsEnum) return Enum.Parse(type, text);
            // The invariant culture makes "0.5" parse the same under any device locale; "3" for an
            // int parameter gives 3.
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Does for every component under the roots what Unity's serialisation and the scene's prefabs did:
        /// null strings become "", null arrays and lists empty, [Serializable] plain classes are created;
        /// a still-null field of a component type that has exactly one instance in the scene is pointed at it;
        /// any other still-null field of a UI part type (labels, sprites, buttons, sub-panels, transforms and
        /// child objects) gets a child object of that name carrying that component, as a prefab would.</summary>
        public static void FillInspectorFields(IEnumerable<GameObject> roots)
        {
            List<GameObject> rootList = roots.ToList();
            List<Component> components = new List<Component>();
            // Passing true includes components on inactive objects, since the scene's
            // serialisation filled those as well.
            foreach (GameObject root in rootList) components.AddRange(root.GetComponentsInChildren<Component>(true));
            List<Component> scene = new List<Component>();
            // The scene list is taken once, before anything is made, so parts created while
            // filling are never candidates for another field. s_made excludes the objects made by
            // earlier calls.
            foreach (GameObject root in EngineHost.AllRootObjects()) scene.AddRange(root.GetComponentsInChildren<Component>(true));
            // Only components present now are visited here. Parts made during filling are filled
            // by Make itself, one level deeper.
            foreach (Component component in components) Fill(component, component.gameObject, scene, 0);
        }

        static void Fill(object target, GameObject owner, List<Component> scene, int depth)
        {
            // The walk runs from the concrete type up and stops at the engine's base types, since
            // only the game's own fields are filled.
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                // Types from other assemblies, such as NGUI's widgets, keep their own defaults.
                if (type.Assembly != typeof(Game).Assembly) continue;
                foreach (FieldInfo field in type.GetFields(kInstance))
                {
                    // This is Unity's serialisation rule: a public field that is neither
                    // [NonSerialized] nor readonly, or one marked [SerializeField].
                    bool serialised = (field.IsPublic && !field.IsNotSerialized && !field.IsInitOnly) || field.IsDefined(typeof(SerializeField), false);
                    if (!serialised || field.IsLiteral) continue;
                    object value = field.GetValue(target);
                    // A UnityEngine.Object is tested with its bool conversion, so a destroyed or
                    // missing reference counts as empty. Any value already set is left as it is.
                    if (value is UnityEngine.Object ? (bool)(UnityEngine.Object)value : value != null) continue;
                    object made = Make(field, owner, scene, depth);
                    // Make returns null when it declines, which leaves the field null.
                    if (made != null) field.SetValue(target, made);
                }
            }
        }

        /// <summary>
        /// What the developer did in the inspector after dropping a tool script on an object: each still-null field
        /// is pointed at what the tool looks for. Given FIELD=PATH pairs first; then a component field gets the one
        /// on the object itself or under it, else on its parents, else the scene's only (or first) one; a TrackSetup
        /// that no loaded scene holds makes the front end load the track scene of the tool's race (else the first
        /// race), as the test scene held one; a GameObject field gets the object itself; a component array gets
        /// those under the object; a GameObject array the children of the object's child named like the field.
        /// Strings, lists and plain classes get Unity's defaults. A given object that is not shown (part of a screen not
        /// open) is copied under the tool, shown, as the test scene held its own; a SequenceTransitionHelper is the tool's
        /// own. Out of play, the GameState is put in the test scenes' play mode first. Returns one line per field set or left unset.</summary>
        public static List<string> WireTool(Component tool, Dictionary<string, string> given)
        {
            List<string> lines = new List<string>();
            GameObject owner = tool.gameObject;
            // Play mode is entered before any field is wired, so the fields resolved below see the
            // test mode's state. With no GameState, nothing happens.
            EnterTestPlayMode((GameState)UnityEngine.Object.FindObjectOfType(typeof(GameState)));
            // Unlike Fill, this walk stops only at MonoBehaviour.
            for (Type type = tool.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                if (type.Assembly != typeof(Game).Assembly) continue;
                foreach (FieldInfo field in type.GetFields(kInstance))
                {
                    bool serialised = (field.IsPublic && !field.IsNotSerialized && !field.IsInitOnly) || field.IsDefined(typeof(SerializeField), false);
                    if (!serialised || field.IsLiteral) continue;
                    object value = field.GetValue(tool);
                    // Fields already set are skipped. Wiring a tool again therefore sets only what
                    // is still empty and builds no second helper or part.
                    if (value is UnityEngine.Object ? (bool)(UnityEngine.Object)value : value != null) continue;
                    Type ft = field.FieldType;
                    object made = null;
                    string path, copied = "";
                    // A given path takes precedence over every rule below.
                    if (given.TryGetValue(field.Name, out path))
                    {
                        GameObject target = Find(path);
                        // The field stays unset and wiring goes on with the next one.
                        if (target == null) { lines.Add(field.Name + ": no such object '" + path + "'"); continue; }
                        if (!target.activeInHierarchy)
                        {
                            // A part of a screen that is not open: the test scene held its own copy of it (a prefab instance), shown, under the tool.
                            string original = PathOf(target), name = target.name;
                            // Instantiate names the copy with a "(Clone)" suffix, so the original
                            // name is put back for Find and PathOf.
                            target = (GameObject)UnityEngine.Object.Instantiate(target);
                            target.name = name;
                            target.transform.parent = owner.transform;
                            copied = " (a copy of " + original + ")";
                        }
                        // A component field takes the component on the given object itself, not
                        // one under it. A field of any other type that is given a path is reported
                        // unset.
                        made = ft == typeof(GameObject) ? (object)target : typeof(Component).IsAssignableFrom(ft) ? target.GetComponent(ft) : null;
                    }
                    else if (Array.IndexOf(kOwnParts, ft.Name) >= 0)
                    {
                        // A part already on the tool's own object is reused.
                        made = owner.GetComponent(ft);
                        if (made == null)
                        {
                            Component part = EngineHost.AddComponentWithInspector(owner, ft, null);
                            // The added part is wired with no given paths, by the same rules as
                            // its tool.
                            WireTool(part, new Dictionary<string, string>());
                            made = part;
                        }
                    }
                    else if (ft == typeof(SequenceTransitionHelper))
                    {
                        made = OwnTransitionHelper(owner, field.Name);
                    }
                    else if (typeof(Component).IsAssignableFrom(ft))
                    {
                        made = Nearest(owner, ft);
                        if (made == null && ft == typeof(TrackSetup)) made = LoadTrackFor(tool);
                    }
                    else if (ft == typeof(GameObject))
                    {
                        // A GameObject field whose name contains "prefab", in any case, is left
                        // null and reported unset, so it never points at the tool's own object.
                        if (!field.Name.ToLowerInvariant().Contains("prefab")) made = owner;
                    }
                    else if (ft.IsArray && typeof(Component).IsAssignableFrom(ft.GetElementType()))
                    {
                        // Passing true includes inactive objects, and the tool's own object is
                        // among those searched.
                        Component[] under = owner.GetComponentsInChildren(ft.GetElementType(), true);
                        Array array = Array.CreateInstance(ft.GetElementType(), under.Length);
                        // GetComponentsInChildren(Type) returns Component[], which cannot be
                        // stored in a field typed, say, UILabel[]. Copying into an array of the
                        // element type makes it assignable.
                        Array.Copy(under, array, under.Length);
                        made = array;
                    }
                    else if (ft == typeof(GameObject[]))
                    {
                        Transform holder = null;
                        for (int c = 0; c < owner.transform.childCount; c++)
                            if (string.Equals(owner.transform.GetChild(c).name, field.Name, StringComparison.OrdinalIgnoreCase)) holder = owner.transform.GetChild(c);
                        List<GameObject> children = new List<GameObject>();
                        if (holder != null) for (int c = 0; c < holder.childCount; c++) children.Add(holder.GetChild(c).gameObject);
                        // With no such child the field gets an empty array, reported as 0
                        // object(s).
                        made = children.ToArray();
                    }
                    else
                    {
                        // This branch covers strings, lists, other arrays and plain classes, and
                        // reports no line. The empty scene list makes component fields inside a
                        // plain class new children of the tool's object instead of references to
                        // scene objects.
                        made = Make(field, owner, new List<Component>(), 0);
                        if (made != null) field.SetValue(tool, made);
                        continue;
                    }
                    // A destroyed object counts as not set here too.
                    if (made == null || (made is UnityEngine.Object && !(bool)(UnityEngine.Object)made))
                    {
                        lines.Add(field.Name + ": not set");
                        continue;
                    }
                    field.SetValue(tool, made);
                    // An array reports its length. Anything else reports its object's path, and
                    // copied stays empty unless the object was copied for this field.
                    if (made is Array) lines.Add(field.Name + ": " + ((Array)made).Length + " object(s)");
                    else lines.Add(field.Name + ": " + PathOf(made is GameObject ? (GameObject)made : ((Component)made).gameObject) + copied);
                }
            }
            // A tool that loads a track scene itself: the weekend is set up for that track first, as the game does.
            BackgroundLevelManager loader = FieldOf<BackgroundLevelManager>(tool);
            TrackDetails track = FieldOf<TrackDetails>(tool);
            // This runs only when both fields are set and no track scene is loaded yet; the first
            // race on that track is used.
            if (loader != null && track != null && UnityEngine.Object.FindObjectOfType(typeof(TrackSetup)) == null) PrepareWeekendFor(null, track);
            // A tool that runs the race itself: the track test scene's simulator told the tool, not the weekend, that the race was over.
            RaceSimulator race = FieldOf<RaceSimulator>(tool);
            // With DeclaredOnly, OnRaceComplete is found only when the tool's own type declares
            // it. The simulator's target and message are overwritten, so the weekend no longer
            // hears that the race ended.
            if (race != null && tool.GetType().GetMethod("OnRaceComplete", kInstance) != null)
            {
                race.target = tool.gameObject;
                race.onRaceCompleteMessage = "OnRaceComplete";
            }
            return lines;
        }

        /// <summary>
        /// After the tool's first frame. A tool that has set a race up (RaceSimulator.SetupRaceInProgress): the track test
        /// scene showed the race's UI, as the race weekend shows its screen (the one holding the simulator's overview)
        /// when it sets a race up; a tool that fills the qualifying screen in: its test scene showed that screen.</summary>
        public static void ToolStarted(Component tool)
        {
            // ToolStarted reads only fields declared on the tool's own type (see FieldOf).
            RaceSimulator race = FieldOf<RaceSimulator>(tool);
            // A tool that fills a screen in (QualifyingSimulatorTestDriver): its test scene was that screen, shown.
            BasicScreen screen = FieldOf<QualifyingScreen>(tool);
            // A set QualifyingScreen field wins, because the loop runs only while screen is null.
            // A set mainDriver is taken as the sign that the race is set up. The nearest
            // BasicScreen at or above the overview is then used.
            if (race != null && race.overviewUI != null && race.overviewUI.mainDriver != null)
                for (Transform t = race.overviewUI.transform; screen == null && t != null; t = t.parent) screen = t.GetComponent<BasicScreen>();
            FrontEnd frontEnd = FrontEnd.S_Instance();
            // ChangeScreen is skipped when that screen is already current.
            if (frontEnd != null && screen != null && frontEnd.CurrentScreen != screen) frontEnd.ChangeScreen(screen.name);
        }

        /// <summary>Parts that a test scene gave the tool for itself: the one in GameScene belongs to the race
        /// weekend (RaceSimulator ticks it), so the tool gets its own on its object.</summary>
        static readonly string[] kOwnParts = { "RaceSimulation" };

        /// <summary>
        /// The wipe between sequences, which a test scene gave the tool under it: GameScene's one belongs to the race
        /// (the race simulator follows its wipes, and it shows the race's overview), so the tool gets its own, made as
        /// GameScene's is: the helper on a child named after the field, its ScreenWipe on a child of that, reporting to it.</summary>
        static SequenceTransitionHelper OwnTransitionHelper(GameObject owner, string name)
        {
            // The result is owner / name (the helper) / screenWipe (a ScreenWipe whose observer is
            // the helper's object).
            GameObject go = new GameObject(name);
            go.transform.parent = owner.transform;
            GameObject wipe = new GameObject("screenWipe");
            wipe.transform.parent = go.transform;
            ScreenWipe screenWipe = wipe.AddComponent<ScreenWipe>();
            screenWipe.observer = go;
            // The ScreenWipe reaches the helper through the callback handed to
            // AddComponentWithInspector.
            return (SequenceTransitionHelper)EngineHost.AddComponentWithInspector(go, typeof(SequenceTransitionHelper),
                delegate(Component helper) { ((SequenceTransitionHelper)helper).screenWipe = screenWipe; });
        }

        static T FieldOf<T>(Component tool) where T : Component
        {
            // Only fields the tool's own type declares, and whose type is exactly T, are
            // considered. A field of a subtype, or one inherited from a base class, is not found.
            // The first non-null one in reflection order is returned.
            foreach (FieldInfo field in tool.GetType().GetFields(kInstance))
                if (field.FieldType == typeof(T) && field.GetValue(tool) as T != null) return (T)field.GetValue(tool);
            return null;
        }

        /// <summary>
        /// A track scene tells the race weekend it is there (TrackSetup.Start); the weekend is set up for the
        /// track's first race and the current driver, as GameState does before a weekend's track loads.</summary>
        static RaceDetails PrepareWeekendFor(RaceDetails race, TrackDetails track)
        {
            GameData data = (GameData)UnityEngine.Object.FindObjectOfType(typeof(GameData));
            GameState state = (GameState)UnityEngine.Object.FindObjectOfType(typeof(GameState));
            // Nothing is set up, and null is returned, when any of these is missing.
            if (data == null || state == null || state.RaceWeekend == null) return null;
            foreach (RaceDetails candidate in data.races)
                if (race == null && (track == null || candidate.trackDetails == track)) race = candidate;
            DriverManager drivers = (DriverManager)UnityEngine.Object.FindObjectOfType(typeof(DriverManager));
            // Driver number 0 is used when there is no current driver.
            DriverState driver = state.CurrentDriver ?? (drivers != null ? drivers.GetDriverByNumber(0) : null);
            // Without a race or a driver the weekend is not touched, but the race, possibly null,
            // is still returned.
            if (race == null || driver == null) return race;
            // EnterTestPlayMode does nothing when a play state already exists.
            EnterTestPlayMode(state);
            state.RaceWeekend.SetupForRace(race, driver, Game.DefaultKeyStore);
            return race;
        }

        /// <summary>
        /// Out of play, a tool runs as in its test scene, whose GameState woke in the test play mode (initialMode = Test,
        /// set in Awake; its TestState saves nothing), set up as GameState sets a play mode up (SetupPlayMode: the weekend's
        /// play state, the drivers reset with the player's one, the racing drivers).</summary>
        static void EnterTestPlayMode(GameState state)
        {
            // A play state already present means a play mode is running, and it is never replaced.
            if (state == null || state.PlayState != null) return;
            state.initialMode = GameState.PlayMode.Test;
            // The mode is set before SetupPlayMode runs, so setup happens under Test.
            typeof(GameState).GetProperty("CurrentPlayMode").SetValue(state, state.initialMode);
            // SetupPlayMode must be declared on GameState itself, because kInstance is
            // DeclaredOnly. It receives the test state.
            typeof(GameState).GetMethod("SetupPlayMode", kInstance).Invoke(state, new object[] { state.testState });
        }

        /// <summary>The component of that type on the object or under it, else on its parents, else the scene's first.</summary>
        static Component Nearest(GameObject owner, Type type)
        {
            // GetComponentsInChildren checks the object itself before its children, inactive ones
            // included.
            Component[] under = owner.GetComponentsInChildren(type, true);
            Component found = under.Length > 0 ? under[0] : null;
            // Parents are searched nearest first.
            for (Transform t = owner.transform.parent; found == null && t != null; t = t.parent) found = t.GetComponent(type);
            if (found == null)
            {
                // The scene comes last, in AllObjects' order; the first hit is taken even when
                // there are several.
                foreach (GameObject go in AllObjects())
                {
                    found = go.GetComponent(type);
                    if (found != null) break;
                }
            }
            return found;
        }

        /// <summary>The track scene of the tool's race (a RaceDetails field already set), else of the first race,
        /// loaded by the front end's level manager as the game loads tracks; its TrackSetup.</summary>
        static Component LoadTrackFor(Component tool)
        {
            RaceDetails race = PrepareWeekendFor(FieldOf<RaceDetails>(tool), null);
            FrontEnd frontEnd = FrontEnd.S_Instance();
            if (race == null || race.trackDetails == null || frontEnd == null || frontEnd.backgroundLevelManager == null) return null;
            // The level manager is asked for the race's track scene by its sceneName.
            frontEnd.backgroundLevelManager.LoadLevel(race.trackDetails.sceneName);
            // The field gets a TrackSetup only if one is found as soon as LoadLevel returns;
            // otherwise it is reported unset.
            return UnityEngine.Object.FindObjectOfType(typeof(TrackSetup)) as Component;
        }

        /// <summary>Parts of other scenes, which a reference from GameScene does not create.</summary>
        static readonly string[] kSceneTypes = { "TrackSetup", "RaceShopCar", "RaceShopConfig", "Game", "GameState", "FrontEnd" };

        /// <summary>The game's font, which every label of the scenes and prefabs is drawn with.</summary>
        static UIFont s_font;
        static UIFont SharedFont
        {
            get
            {
                // The font is created once and shared. The == test uses Unity's equality, so a
                // destroyed font is made again.
                if (s_font == null)
                {
                    GameObject go = new GameObject("Font");
                    EngineHost.MakePrefab(go);
                    s_font = go.AddComponent<UIFont>();
                }
                return s_font;
            }
        }

        /// <summary>The objects made here as parts of a prefab; they are no scene object a reference may point at.</summary>
        static readonly HashSet<GameObject> s_made = new HashSet<GameObject>();

        /// <summary>
        /// Order matters here. Reuse of the scene's single instance is checked before the depth cap
        /// and the type exclusions, so even a screen, popup or scene-type field gets the one
        /// instance the scene holds.
        /// </summary>
        static object Make(FieldInfo field, GameObject owner, List<Component> scene, int depth)
        {
            Type ft = field.FieldType;
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                // A part (a widget, a button) is never shared: each field gets its own, as in a prefab.
                bool part = ft.Assembly != typeof(Game).Assembly || ft == typeof(MenuButton2);
                // Non-game types (NGUI widgets, Transform) and MenuButton2 count as parts and
                // always get a fresh child, even when the scene holds exactly one. Objects made by
                // any earlier call are never matched.
                List<Component> matches = scene.Where(c => c != null && ft.IsInstanceOfType(c) && !s_made.Contains(c.gameObject)).ToList();
                if (!part && matches.Count == 1) return matches[0];
                // More than one candidate is ambiguous, so the field is left null. The depth cap
                // stops a type holding a field of its own type from nesting forever: at most five
                // nested levels are made.
                if ((!part && matches.Count > 1) || depth > 4 || Array.IndexOf(kSceneTypes, ft.Name) >= 0 || typeof(BasicScreen).IsAssignableFrom(ft) || typeof(BasicPopup).IsAssignableFrom(ft) || ft.IsAbstract) return null;
                GameObject child = new GameObject(field.Name);
                child.transform.parent = owner.transform;
                s_made.Add(child);
                // A GameObject already has its Transform, so a Transform field takes the child's
                // own.
                Component made = ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
                // Every label made here shares the one font.
                if (made is UILabel) ((UILabel)made).font = SharedFont;
                // The new part's own fields are filled with the child as owner, so its parts nest
                // under it.
                if (ft.Assembly == typeof(Game).Assembly) Fill(made, child, scene, depth + 1);
                return made;
            }
            if (ft == typeof(GameObject))
            {
                // A field named for a prefab never gets a made object.
                if (field.Name.ToLowerInvariant().Contains("prefab")) return null;
                GameObject child = new GameObject(field.Name);
                child.transform.parent = owner.transform;
                return child;
            }
            // A plain class qualifies when it is serialisable, has a parameterless constructor,
            // and is neither a delegate nor an engine object. It is filled with the same owner, so
            // its part fields become children of the component's object.
            if (depth <= 4 && ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsSerializable && ft.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(ft))
            {
                object made = Activator.CreateInstance(ft);
                Fill(made, owner, scene, depth + 1);
                return made;
            }
            return null;
        }
    }
}
