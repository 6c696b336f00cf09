// Stands in for the Unity 4 engine (UnityEngine.GameObject): a named object holding components in a
// Transform hierarchy, with activation, component lookup and SendMessage by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        internal bool m_isPrefab;   // a template outside the scene (EngineHost.MakePrefab)
        internal Transform m_transform;

        /// <summary>
        /// A plain field, so any int is kept; Unity's layer property takes only 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted here, unlike Unity, whose tag setter throws for a tag that is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_transform = (Transform)EngineHost.CreateComponent(this, typeof(Transform));
            m_components.Add(m_transform);
            EngineHost.s_objects.Add(this);
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform p = m_transform.m_parent;
                return p == null ? !m_isPrefab : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineHost.HierarchyActivationChanged(this, now);
        }

        public Animation animation { get { return GetComponent<Animation>(); } }

        // ---- components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_transform;
            Component c = EngineHost.CreateComponent(this, type);
            m_components.Add(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) result.Add(c);
            return result.ToArray();
        }
        public T[] GetComponents<T>() where T : Component { return Convert<T>(GetComponents(typeof(T))); }

        public Component GetComponentInChildren(Type type)
        {
            if (!activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                c = child.gameObject.GetComponentInChildren(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }
        public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return Convert<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> result)
        {
            if (m_destroyed || (!includeInactive && !activeInHierarchy)) return;
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) result.Add(c);
            foreach (Transform child in m_transform.m_children.ToArray())
                child.gameObject.CollectInChildren(type, includeInactive, result);
        }

        internal static T[] Convert<T>(Component[] cs) where T : Component
        {
            T[] result = new T[cs.Length];
            for (int i = 0; i < cs.Length; i++) result[i] = (T)cs[i];
            return result;
        }

        // ---- messages
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = EngineHost.SendMessageTo(this, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            for (Transform t = m_transform; t != null; t = t.m_parent)
                found |= EngineHost.SendMessageTo(t.gameObject, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- finding: "a/b" is a path from a root; a plain name is looked for anywhere. Active objects only.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in EngineHost.s_objects.ToArray())
                {
                    if (go.m_destroyed || go.m_transform.m_parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    Transform t = go.m_transform.FindPath(path.Substring(slash + 1), true);
                    if (t != null) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in EngineHost.s_objects.ToArray())
                if (!go.m_destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
