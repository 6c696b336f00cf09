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
        const BindingFlags kInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// "a/b/c": an object named a (a root first, then any object, active ones first), then its children by name.</summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            List<GameObject> all = AllObjects();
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
                        if (child.name == parts[i] && (next == null || (!next.gameObject.activeInHierarchy && child.gameObject.activeInHierarchy))) next = child;
                    }
                    t = next;
                }
                if (t != null) return t.gameObject;
            }
            return null;
        }

        public static List<GameObject> AllObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in EngineHost.AllRootObjects()) Collect(root.transform, all);
            return all;
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), into);
        }

        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        public static List<BasicPopup> PopupStack(FrontEnd frontEnd)
        {
            FieldInfo field = typeof(FrontEnd).GetField("popupStack", BindingFlags.Instance | BindingFlags.NonPublic);
            return new List<BasicPopup>((List<BasicPopup>)field.GetValue(frontEnd));
        }

        /// <summary>
        /// A scene button's UIButtonMessage: SendMessage(message[, arg]) to the object, with the typed argument
        /// converted to what the handler takes. False when no component has the handler.</summary>
        public static bool SendMessageWithText(GameObject go, string message, string arg)
        {
            foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
            {
                for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (MethodInfo method in type.GetMethods(kInstance))
                    {
                        if (method.Name != message) continue;
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters.Length == 0 && arg == null) { go.SendMessage(message); return true; }
                        if (parameters.Length == 1 && arg != null) { go.SendMessage(message, Convert(arg, parameters[0].ParameterType)); return true; }
                        if (parameters.Length == 1 && arg == null && parameters[0].ParameterType == typeof(GameObject)) { go.SendMessage(message, go); return true; }
                    }
                }
            }
            return false;
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(GameObject)) return Find(text);
            if (type.IsEnum) return Enum.Parse(type, text);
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
            foreach (GameObject root in rootList) components.AddRange(root.GetComponentsInChildren<Component>(true));
            List<Component> scene = new List<Component>();
            foreach (GameObject root in EngineHost.AllRootObjects()) scene.AddRange(root.GetComponentsInChildren<Component>(true));
            foreach (Component component in components) Fill(component, component.gameObject, scene, 0);
        }

        static void Fill(object target, GameObject owner, List<Component> scene, int depth)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                if (type.Assembly != typeof(Game).Assembly) continue;
                foreach (FieldInfo field in type.GetFields(kInstance))
                {
                    bool serialised = (field.IsPublic && !field.IsNotSerialized && !field.IsInitOnly) || field.IsDefined(typeof(SerializeField), false);
                    if (!serialised || field.IsLiteral) continue;
                    object value = field.GetValue(target);
                    if (value is UnityEngine.Object ? (bool)(UnityEngine.Object)value : value != null) continue;
                    object made = Make(field, owner, scene, depth);
                    if (made != null) field.SetValue(target, made);
                }
            }
        }

        /// <summary>Parts of other scenes, which a reference from GameScene does not create.</summary>
        static readonly string[] kSceneTypes = { "TrackSetup", "RaceShopCar", "RaceShopConfig", "Game", "GameState", "FrontEnd" };

        static object Make(FieldInfo field, GameObject owner, List<Component> scene, int depth)
        {
            Type ft = field.FieldType;
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                List<Component> matches = scene.Where(c => c != null && ft.IsInstanceOfType(c)).ToList();
                if (matches.Count == 1) return matches[0];
                if (matches.Count > 1 || depth > 4 || Array.IndexOf(kSceneTypes, ft.Name) >= 0 || typeof(BasicScreen).IsAssignableFrom(ft) || typeof(BasicPopup).IsAssignableFrom(ft) || ft.IsAbstract) return null;
                GameObject child = new GameObject(field.Name);
                child.transform.parent = owner.transform;
                Component part = ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
                if (ft.Assembly == typeof(Game).Assembly) Fill(part, child, scene, depth + 1);
                return part;
            }
            if (ft == typeof(GameObject))
            {
                if (field.Name.ToLowerInvariant().Contains("prefab")) return null;
                GameObject child = new GameObject(field.Name);
                child.transform.parent = owner.transform;
                return child;
            }
            if (ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsSerializable && ft.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(ft))
            {
                object made = Activator.CreateInstance(ft);
                Fill(made, owner, scene, depth + 1);
                return made;
            }
            return null;
        }
    }
}
