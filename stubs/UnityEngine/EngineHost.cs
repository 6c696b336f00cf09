// Stands in for the Unity 4 engine's player loop. Not a Unity API: the host side that the start (player/)
// and the tests drive. It keeps every GameObject, calls the Unity messages by name through reflection
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnRenderObject, OnGUI, OnDisable, OnDestroy), runs
// animation events, Invoke and
// coroutines, destroys at the end of the frame, loads levels through registered builders, and copies object
// trees for Instantiate. One frame is 1/30 s of game time times Time.timeScale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        // ---------------------------------------------------------------- host API
        /// <summary>Where Debug.Log/LogWarning/LogError lines go ("W: "/"E: " prefixes).</summary>
        public static Action<string> LogSink = DefaultSink;
        /// <summary>Folder of the text assets: Resources.Load(path) reads &lt;ResourcesFolder&gt;/&lt;path&gt;.txt.</summary>
        public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;

        static void DefaultSink(string line) { Console.Error.WriteLine(line); }

        /// <summary>The builder that Application.LoadLevel(name)/LoadLevelAsync(name) runs after clearing the scene.</summary>
        public static void RegisterLevel(string name, Action build)
        {
            if (!s_levelNames.Contains(name)) s_levelNames.Add(name);
            s_levels[name] = build;
        }

        /// <summary>The IMGUI Button/Toggle with that text answers pressed/flipped on the next OnGUI pass.</summary>
        public static void PressGui(string text) { if (text != null) s_guiPressed.Add(text); }

        /// <summary>Texts of the IMGUI buttons, toggles and grid cells drawn in the last OnGUI pass.</summary>
        public static IList<string> GuiTexts { get { return s_guiTexts.AsReadOnly(); } }

        /// <summary>Texts of the IMGUI labels and boxes drawn in the last OnGUI pass (what a tool shows, e.g. counts).</summary>
        public static IList<string> GuiLabels { get { return s_guiLabels.AsReadOnly(); } }

        /// <summary>Every root object of the scene, active or not (prefab templates excluded).</summary>
        public static GameObject[] AllRootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in s_objects)
                if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_isPrefab) roots.Add(go);
            return roots.ToArray();
        }

        /// <summary>
        /// Attaches a script as the editor does: `inspector` sets its fields first, then it wakes (Awake, OnEnable)
        /// if the object is active; Start comes before its first Update.
        /// </summary>
        public static Component AddComponentWithInspector(GameObject go, Type type, Action<Component> inspector)
        {
            if (type == typeof(Transform)) return go.m_transform;
            Component c = CreateComponent(go, type);
            go.m_components.Add(c);
            if (inspector != null) inspector(c);
            if (!c.m_destroyed) ComponentAdded(c);
            return c;
        }

        /// <summary>
        /// Makes a GameObject tree a prefab template, as an asset outside the scene: never active in the hierarchy,
        /// not found, no messages, kept across level loads. Instantiate gives active copies (by their activeSelf).
        /// </summary>
        public static void MakePrefab(GameObject root)
        {
            if (Object.IsNull(root)) return;
            if (root.m_transform.m_parent != null) root.m_transform.parent = null;
            bool was = root.activeInHierarchy;
            root.m_isPrefab = true;
            if (was) HierarchyActivationChanged(root, false);
        }

        /// <summary>Sends a message (e.g. OnApplicationPause, OnApplicationQuit) to every component of every active object.</summary>
        public static void SendToAll(string methodName, object value)
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && go.activeInHierarchy) SendMessageTo(go, methodName, value);
        }

        /// <summary>Calls a message on that one component only, as SendMessage does on each component of an object.</summary>
        public static void SendMessageToComponent(Component c, string methodName, object value)
        {
            if (!c.m_destroyed) Invoke(c, methodName, value, true);
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (s_inFrame) throw new InvalidOperationException("EngineHost.Step called from inside a frame");
            s_inFrame = true;
            try
            {
                Time.Advance();

                // loads asked for with LoadLevelAsync in an earlier frame
                while (s_pendingLoads.Count > 0)
                {
                    KeyValuePair<string, AsyncOperation> load = s_pendingLoads[0];
                    s_pendingLoads.RemoveAt(0);
                    PerformLoad(load.Key);
                    load.Value.m_isDone = true;
                }

                // Start before the first Update (also for behaviours made by another's Start)
                for (int round = 0; round < 16; round++)
                {
                    bool any = false;
                    foreach (MonoBehaviour b in Behaviours())
                    {
                        if (b.m_started || !IsLive(b)) continue;
                        b.m_started = true;
                        any = true;
                        CallMessage(b, "Start");
                    }
                    if (!any) break;
                }

                // Unity calls FixedUpdate zero or more times a frame on its own fixed timestep,
                // and none while Time.timeScale is 0; here each live behaviour that has it gets
                // one FixedUpdate per Step, before Update, whatever the time scale.
                foreach (MonoBehaviour b in Behaviours()) if (b.m_started && Has(b, "FixedUpdate") && IsLive(b)) CallMessage(b, "FixedUpdate");
                foreach (MonoBehaviour b in Behaviours()) if (b.m_started && Has(b, "Update") && IsLive(b)) CallMessage(b, "Update");
                RunInvokes();
                RunCoroutines(false);
                Animation.FireEvents();
                foreach (MonoBehaviour b in Behaviours()) if (b.m_started && Has(b, "LateUpdate") && IsLive(b)) CallMessage(b, "LateUpdate");
                // the cameras render: OnRenderObject after the scene is drawn
                foreach (MonoBehaviour b in Behaviours()) if (b.m_started && Has(b, "OnRenderObject") && IsLive(b)) CallMessage(b, "OnRenderObject");
                // Unity carries out delayed destroys before rendering; here they are done only
                // after the OnRenderObject pass, so an object destroyed during Update still gets
                // LateUpdate and OnRenderObject in this frame.
                ProcessDestroyQueue();

                // OnGUI: one pass a frame, nothing drawn
                s_guiPressedThisPass = s_guiPressed;
                s_guiPressed = new List<string>();
                s_guiTextsDrawing = new List<string>();
                s_guiLabelsDrawing = new List<string>();
                GUI.changed = false;
                // Unity calls OnGUI several times a frame, once for layout, once for repaint and
                // once more for each input event; here it runs once, and a button or toggle
                // answers pressed only for texts given to PressGui before this Step.
                foreach (MonoBehaviour b in Behaviours()) if (b.m_started && Has(b, "OnGUI") && IsLive(b)) CallMessage(b, "OnGUI");
                s_guiTexts = s_guiTextsDrawing;
                s_guiLabels = s_guiLabelsDrawing;
                s_guiPressedThisPass = new List<string>();

                RunCoroutines(true);
                ProcessDestroyQueue();
                // Unity writes PlayerPrefs to disk only on PlayerPrefs.Save and on quit; here
                // PlayerPrefs.Flush runs at the end of every Step.
                PlayerPrefs.Flush();

                while (s_deferredLoads.Count > 0)
                {
                    string name = s_deferredLoads[0];
                    s_deferredLoads.RemoveAt(0);
                    PerformLoad(name);
                }
            }
            finally
            {
                s_inFrame = false;
            }
        }

        /// <summary>Runs as many frames as that many seconds of unscaled frame time (seconds * 30).</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 30f - 1e-3f);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>
        /// Destroys every object (DontDestroyOnLoad ones and prefabs too) at once, running OnDisable/OnDestroy with their
        /// exceptions swallowed; clears invokes, coroutines and pending loads; resets Time, Random, the IMGUI state and
        /// QuitRequested; PlayerPrefs reload from the current persistentDataPath on next use. Level builders stay.
        /// </summary>
        public static void Reset()
        {
            s_silent = true;
            try
            {
                foreach (GameObject go in s_objects.ToArray())
                    if (!go.m_destroyed && go.m_transform.m_parent == null) DestroyNow(go);
                foreach (GameObject go in s_objects.ToArray()) if (!go.m_destroyed) DestroyNow(go);
            }
            finally { s_silent = false; }
            s_objects.Clear();
            s_behaviours.Clear();
            s_invokes.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_pendingLoads.Clear();
            s_deferredLoads.Clear();
            s_guiPressed.Clear();
            s_guiPressedThisPass = new List<string>();
            s_guiTexts = new List<string>();
            s_guiLabels = new List<string>();
            s_loadedLevelName = "";
            s_loadedLevelIndex = 0;
            QuitRequested = false;
            Animation.ResetAll();
            Time.Reset();
            Random.Reset();
            PlayerPrefs.Reset();
            GUI.Reset();
        }

        // ---------------------------------------------------------------- state
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        [ThreadStatic] internal static GameObject s_constructingFor;

        static readonly Dictionary<string, Action> s_levels = new Dictionary<string, Action>();
        static readonly List<string> s_levelNames = new List<string>();
        internal static string s_loadedLevelName = "";
        internal static int s_loadedLevelIndex;
        internal static readonly List<KeyValuePair<string, AsyncOperation>> s_pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
        static readonly List<string> s_deferredLoads = new List<string>();

        static bool s_inFrame, s_silent;
        static List<string> s_guiPressed = new List<string>();
        internal static List<string> s_guiPressedThisPass = new List<string>();
        internal static List<string> s_guiTextsDrawing = new List<string>();
        static List<string> s_guiTexts = new List<string>();
        internal static List<string> s_guiLabelsDrawing = new List<string>();
        static List<string> s_guiLabels = new List<string>();

        internal static void Write(string prefix, object message)
        {
            Action<string> sink = LogSink;
            if (sink != null) sink(prefix + (message == null ? "Null" : message.ToString()));
        }

        static MonoBehaviour[] Behaviours()
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            return s_behaviours.ToArray();
        }

        // Whether the behaviour's class has that frame message at all (looked up before the costlier liveness test)
        static readonly string[] kFrameMessages = { "FixedUpdate", "Update", "LateUpdate", "OnRenderObject", "OnGUI" };
        static readonly Dictionary<Type, int> s_frameMessages = new Dictionary<Type, int>();

        static bool Has(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            int flags;
            if (!s_frameMessages.TryGetValue(type, out flags))
            {
                for (int i = 0; i < kFrameMessages.Length; i++)
                    if (FindMethods(type, kFrameMessages[i]).Length > 0) flags |= 1 << i;
                s_frameMessages[type] = flags;
            }
            return (flags & (1 << Array.IndexOf(kFrameMessages, message))) != 0;
        }

        static bool IsLive(Behaviour b)
        {
            return !b.m_destroyed && b.m_enabled && b.m_gameObject != null && b.m_gameObject.activeInHierarchy
                && (!(b is MonoBehaviour) || b.m_awoken);
        }

        // ---------------------------------------------------------------- messages by name
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_methodCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        // Instance methods of that name on the script's class and its bases, any visibility, most derived first.
        static MethodInfo[] FindMethods(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_methodCache.TryGetValue(type, out byName)) s_methodCache[type] = byName = new Dictionary<string, MethodInfo[]>();
            MethodInfo[] found;
            if (byName.TryGetValue(name, out found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && !m.IsGenericMethodDefinition) list.Add(m);
            byName[name] = found = list.ToArray();
            return found;
        }

        static MethodInfo Choose(MethodInfo[] methods, object value, out object[] args)
        {
            args = null;
            if (value != null)
                foreach (MethodInfo m in methods)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) { args = new object[] { value }; return m; }
                }
            foreach (MethodInfo m in methods)
                if (m.GetParameters().Length == 0) return m;
            if (value == null)
                foreach (MethodInfo m in methods)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (!ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null))
                    { args = new object[] { null }; return m; }
                }
            return null;
        }

        // Calls the method; a game exception is logged and the frame goes on. A returned IEnumerator becomes a coroutine.
        static bool Invoke(Component target, string name, object value, bool startCoroutine)
        {
            MethodInfo[] methods = FindMethods(target.GetType(), name);
            if (methods.Length == 0) return false;
            object[] args;
            MethodInfo m = Choose(methods, value, out args);
            if (m == null)
            {
                Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": no overload takes that argument");
                return true;
            }
            object result = CallGuarded(m, target, args);
            IEnumerator routine = result as IEnumerator;
            if (routine != null && startCoroutine && target is MonoBehaviour)
                StartCoroutine((MonoBehaviour)target, routine, null);
            return true;
        }

        static object CallGuarded(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                if (!s_silent) Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                if (!s_silent) Debug.LogException(e);
            }
            return null;
        }

        internal static void CallMessage(Component c, string name)
        {
            if (c.m_destroyed) return;
            Invoke(c, name, null, true);
        }

        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            if (Object.IsNull(go) || !go.activeInHierarchy) return false;
            bool found = false;
            foreach (Component c in go.m_components.ToArray())
                if (!c.m_destroyed) found |= Invoke(c, methodName, value, true);
            return found;
        }

        // An animation event: the function is called on every script of the animated object with the event's
        // parameter of the type it takes (float, int, string, object reference, or the AnimationEvent itself).
        internal static void SendAnimationEvent(GameObject go, AnimationEvent e)
        {
            bool found = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo[] methods = FindMethods(c.GetType(), e.functionName);
                if (methods.Length == 0) continue;
                found = true;
                MethodInfo m = methods[0];
                ParameterInfo[] ps = m.GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    if (pt == typeof(float)) args = new object[] { e.floatParameter };
                    else if (pt == typeof(int)) args = new object[] { e.intParameter };
                    else if (pt == typeof(string)) args = new object[] { e.stringParameter };
                    else if (pt == typeof(AnimationEvent)) args = new object[] { e };
                    else if (typeof(Object).IsAssignableFrom(pt)) args = new object[] { e.objectReferenceParameter };
                    else { Debug.LogError("AnimationEvent " + e.functionName + " has a parameter type that an event cannot send"); continue; }
                }
                else if (ps.Length > 1)
                {
                    Debug.LogError("AnimationEvent " + e.functionName + " takes more than one parameter");
                    continue;
                }
                CallGuarded(m, c, args);
            }
            if (!found && e.messageOptions == SendMessageOptions.RequireReceiver)
                Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + go.name + "' has no receiver!");
        }

        internal static IEnumerator CallForEnumerator(MonoBehaviour owner, string methodName, object value)
        {
            MethodInfo[] methods = FindMethods(owner.GetType(), methodName);
            object[] args = null;
            MethodInfo m = methods.Length > 0 ? Choose(methods, value, out args) : null;
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return CallGuarded(m, owner, args) as IEnumerator;
        }

        // ---------------------------------------------------------------- components and activation

        internal static Component CreateComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: " + type + " is not a component class");
            GameObject saved = s_constructingFor;
            s_constructingFor = go;
            try
            {
                Component c = (Component)Activator.CreateInstance(type, true);
                c.m_gameObject = go;
                if (c is MonoBehaviour) s_behaviours.Add((MonoBehaviour)c);
                return c;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                s_constructingFor = saved;
            }
        }

        // Awake now if the object is active in the hierarchy, then OnEnable if enabled; Start comes before its first Update.
        internal static void ComponentAdded(Component c)
        {
            if (!c.m_gameObject.activeInHierarchy) return;
            Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return;
            if (c is MonoBehaviour && !c.m_awoken)
            {
                c.m_awoken = true;
                CallMessage(c, "Awake");
            }
            c.m_awoken = true;
            Behaviour b = c as Behaviour;
            if (b != null && b.m_enabled && !b.m_enabledCalled && !b.m_destroyed && b.m_gameObject.activeInHierarchy)
            {
                b.m_enabledCalled = true;
                CallMessage(b, "OnEnable");
            }
        }

        static void Deactivate(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null && b.m_enabledCalled)
            {
                b.m_enabledCalled = false;
                CallMessage(b, "OnDisable");
            }
        }

        // Objects whose activeInHierarchy follows go's: go and the descendants that are activeSelf, parents first.
        static List<GameObject> Affected(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            CollectAffected(go, list);
            return list;
        }
        static void CollectAffected(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_transform.m_children)
                if (child.gameObject.m_activeSelf && !child.m_destroyed) CollectAffected(child.gameObject, list);
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            foreach (GameObject o in Affected(go))
            {
                foreach (Component c in o.m_components.ToArray())
                {
                    if (nowActive) Activate(c);
                    else
                    {
                        Deactivate(c);
                        if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, null, null);
                    }
                }
            }
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            if (b.m_destroyed || b.m_gameObject == null || !b.m_gameObject.activeInHierarchy) return;
            if (b.m_enabled)
            {
                if (!b.m_enabledCalled && (b.m_awoken || !(b is MonoBehaviour)))
                {
                    b.m_enabledCalled = true;
                    CallMessage(b, "OnEnable");
                }
            }
            else Deactivate(b);
        }

        // ---------------------------------------------------------------- destruction
        struct PendingDestroy { public Object obj; public float due; }
        static readonly List<PendingDestroy> s_destroyQueue = new List<PendingDestroy>();

        internal static void QueueDestroy(Object obj, float delay)
        {
            PendingDestroy p;
            p.obj = obj;
            p.due = Time.time + Math.Max(0f, delay);
            s_destroyQueue.Add(p);
        }

        static void ProcessDestroyQueue()
        {
            for (int guard = 0; guard < 8 && s_destroyQueue.Count > 0; guard++)
            {
                List<PendingDestroy> due = s_destroyQueue.FindAll(p => p.due <= Time.time + 1e-5f);
                if (due.Count == 0) break;
                s_destroyQueue.RemoveAll(p => p.due <= Time.time + 1e-5f);
                foreach (PendingDestroy p in due) if (!Object.IsNull(p.obj)) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj) { DestroyNow(obj, false); }

        internal static void DestroyNow(Object obj, bool unused)
        {
            if (Object.IsNull(obj)) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree);
                if (go.activeInHierarchy) HierarchyActivationChanged(go, false);
                foreach (GameObject o in tree)
                    foreach (Component c in o.m_components.ToArray())
                        if (c is MonoBehaviour && c.m_awoken && !c.m_destroyed) CallMessage(c, "OnDestroy");
                if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
                foreach (GameObject o in tree)
                {
                    foreach (Component c in o.m_components) MarkDestroyed(c);
                    o.m_destroyed = true;
                    s_objects.Remove(o);
                }
            }
            else if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed (" + comp.name + ")");
                    return;
                }
                Deactivate(comp);
                if (comp is MonoBehaviour && comp.m_awoken) CallMessage(comp, "OnDestroy");
                if (comp.m_gameObject != null) comp.m_gameObject.m_components.Remove(comp);
                MarkDestroyed(comp);
            }
            else obj.m_destroyed = true;
        }

        static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_transform.m_children) CollectTree(child.gameObject, list);
        }

        static void MarkDestroyed(Component c)
        {
            c.m_destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopCoroutines(mb, null, null);
                CancelInvokes(mb, null);
            }
        }

        // ---------------------------------------------------------------- levels
        internal static void LoadLevelNow(string name)
        {
            if (s_inFrame) s_deferredLoads.Add(name);   // as Unity: the level is there by the next frame
            else PerformLoad(name);
        }

        internal static AsyncOperation LoadLevelLater(string name)
        {
            AsyncOperation op = new AsyncOperation();
            s_pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }

        static void PerformLoad(string name)
        {
            Action build;
            if (name == null || !s_levels.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject root in AllRootObjects())
                if (!root.m_destroyed && !root.m_dontDestroyOnLoad) DestroyNow(root);
            s_destroyQueue.RemoveAll(p => Object.IsNull(p.obj));
            s_loadedLevelName = name;
            s_loadedLevelIndex = s_levelNames.IndexOf(name);
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            SendToAll("OnLevelWasLoaded", s_loadedLevelIndex);
        }

        // ---------------------------------------------------------------- Invoke
        sealed class PendingInvoke { public MonoBehaviour target; public string name; public float due, repeat; }
        static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();

        internal static void AddInvoke(MonoBehaviour target, string name, float delay, float repeat)
        {
            if (target.m_destroyed) return;
            PendingInvoke p = new PendingInvoke();
            p.target = target; p.name = name; p.due = Time.time + Math.Max(0f, delay); p.repeat = repeat;
            s_invokes.Add(p);
        }

        internal static void CancelInvokes(MonoBehaviour target, string name)
        {
            s_invokes.RemoveAll(p => ReferenceEquals(p.target, target) && (name == null || p.name == name));
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke p in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(p)) continue;
                if (p.target.m_destroyed) { s_invokes.Remove(p); continue; }
                if (Time.time + 1e-5f < p.due) continue;
                if (p.repeat < 0f) s_invokes.Remove(p);
                else p.due += Math.Max(p.repeat, Time.kFrame * 0.5f);
                MethodInfo[] methods = FindMethods(p.target.GetType(), p.name);
                object[] args;
                MethodInfo m = methods.Length > 0 ? Choose(methods, null, out args) : null;
                if (m == null || m.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + p.target.GetType().Name + "." + p.name + " couldn't be called.");
                    continue;
                }
                CallGuarded(m, p.target, null);
            }
        }

        // ---------------------------------------------------------------- coroutines
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_methodName = methodName;
            co.m_routine = routine;
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName, IEnumerator routine)
        {
            foreach (Coroutine co in s_coroutines)
                if (ReferenceEquals(co.m_owner, owner) && (methodName == null || co.m_methodName == methodName)
                    && (routine == null || ReferenceEquals(co.m_routine, routine)))
                    co.m_stopped = true;
        }

        // Runs the innermost routine to its next yield; a yielded IEnumerator runs nested to completion first.
        static void Advance(Coroutine co)
        {
            while (true)
            {
                if (co.m_stopped || co.m_owner.m_destroyed) { co.m_done = true; return; }
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_done = true;
                    return;
                }
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null) { co.m_stack.Push(nested); continue; }
                co.m_waitFor = current;
                co.m_yieldFrame = Time.frameCount;
                WaitForSeconds wait = current as WaitForSeconds;
                if (wait != null) co.m_resumeTime = Time.time + wait.m_seconds;
                return;
            }
        }

        // A coroutine that waited on this one (yield return StartCoroutine(...)) goes on at once, as in Unity.
        static void Finish(Coroutine co)
        {
            co.m_done = true;
            foreach (Coroutine waiting in s_coroutines.ToArray())
                if (ReferenceEquals(waiting.m_waitFor, co) && !waiting.m_done && !waiting.m_stopped)
                {
                    waiting.m_waitFor = null;
                    waiting.m_yieldFrame = -1;
                    Advance(waiting);
                }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.m_waitFor;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time + 1e-5f >= co.m_resumeTime;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone && co.m_yieldFrame < Time.frameCount;
            Coroutine inner = w as Coroutine;
            if (inner != null) return inner.m_done || inner.m_stopped;
            return co.m_yieldFrame < Time.frameCount;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            s_coroutines.RemoveAll(c => c.m_done || c.m_stopped || c.m_owner.m_destroyed);
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done || co.m_stopped || co.m_owner.m_destroyed) continue;
                if (!Ready(co, endOfFrame)) continue;
                Advance(co);
            }
            s_coroutines.RemoveAll(c => c.m_done || c.m_stopped || c.m_owner.m_destroyed);
        }

        // ---------------------------------------------------------------- Instantiate
        // A GameObject tree (or a component's GameObject) is copied with its components. Each component's fields,
        // any visibility, declared up to MonoBehaviour, are copied by reflection: references to objects or components
        // inside the copied tree point to their copies, arrays and List<T> are copied element by element with the same
        // remapping, other references are shared. Delegates and other collections (dictionaries, sets...), which Unity
        // does not serialise, keep the copy's own constructed value. Awake/OnEnable run on the copies.
        internal static Object Clone(Object original)
        {
            GameObject srcRoot = original as GameObject;
            Component srcComp = original as Component;
            if (srcComp != null) srcRoot = srcComp.m_gameObject;
            if (srcRoot == null) return original.CloneAsset();

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copyRoot = CloneTree(srcRoot, null, map, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs) CopyFields(pair.Key, pair.Value, map);
            copyRoot.name = srcRoot.name + "(Clone)";
            if (copyRoot.activeInHierarchy) HierarchyActivationChanged(copyRoot, true);
            return srcComp != null ? (Object)map[srcComp] : copyRoot;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(src.name);
            copy.m_activeSelf = false;   // no messages until the whole tree is copied
            copy.layer = src.layer;
            copy.tag = src.tag;
            Transform t = copy.m_transform, st = src.m_transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localScale = st.m_localScale;
            t.m_localEulerAngles = st.m_localEulerAngles;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            map[src] = copy;
            map[st] = t;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component cc = CreateComponent(copy, c.GetType());
                copy.m_components.Add(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st.m_children)
                if (!child.m_destroyed) CloneTree(child.gameObject, t, map, pairs);
            copy.m_activeSelf = src.m_activeSelf;
            return copy;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            Behaviour sb = src as Behaviour;
            if (sb != null) ((Behaviour)dst).m_enabled = sb.m_enabled;
            // Unity's Instantiate copies only serialised fields, so private fields without
            // SerializeField and NonSerialized or readonly fields keep their constructed values
            // there, and instances of plain Serializable classes are duplicated; here every
            // instance field of any visibility is copied, and such class instances are shared with
            // the original.
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!Copied(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
        }

        static bool Copied(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            if (type.IsArray || type == typeof(string) || type.IsValueType) return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return true;
            if (typeof(IEnumerable).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)) return false;
            return true;
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            object mapped;
            if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
            Array array = value as Array;
            if (array != null)
            {
                // Unity does not serialise arrays of more than one dimension, so its copy keeps
                // the constructed value; here such an array is cloned as a whole, with its
                // elements shared and not remapped into the copied tree.
                Array copy = (Array)array.Clone();
                if (array.Rank == 1)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            Type vt = value.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            return value;
        }
    }
}
