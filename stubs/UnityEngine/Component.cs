// Stands in for the Unity 4 engine: Component, Behaviour (enabled) and MonoBehaviour (Invoke, coroutines),
// the base classes of every script. The frame loop that calls their messages is in EngineHost.cs.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;

        /// <summary>
        /// Unity attaches components through AddComponent; here every constructor takes whatever
        /// game object EngineHost.s_constructingFor holds at that moment.
        /// </summary>
        public Component() { m_gameObject = EngineHost.s_constructingFor; }

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject != null ? m_gameObject.m_transform : null; } }

        internal override string NameGet() { return m_gameObject != null ? m_gameObject.name : base.NameGet(); }
        internal override void NameSet(string value) { if (m_gameObject != null) m_gameObject.name = value; else base.NameSet(value); }

        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : Component { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, options); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal bool m_enabledCalled;   // OnEnable ran and OnDisable has not yet

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                EngineHost.BehaviourEnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        public MonoBehaviour() { }

        // ---- Invoke (game time, scaled)
        public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke(string methodName) { EngineHost.CancelInvokes(this, methodName); }

        // ---- coroutines
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = EngineHost.CallForEnumerator(this, methodName, value);
            if (routine == null) return null;
            return EngineHost.StartCoroutine(this, routine, methodName);
        }
    }
}
