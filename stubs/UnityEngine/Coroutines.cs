// Stands in for the Unity 4 engine's coroutine yields: WaitForSeconds (game time), WaitForEndOfFrame,
// AsyncOperation, Coroutine; and WWW/WWWForm, which have no network here (a WWW is done at once, with an error).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Unity's AsyncOperation also has progress and priority; here only isDone.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        public bool isDone { get { return m_isDone; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal string m_methodName;
        internal IEnumerator m_routine;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_waitFor;          // what the innermost routine yielded
        internal int m_yieldFrame;
        internal float m_resumeTime;
        internal bool m_done, m_stopped;
        internal Coroutine() { }
    }

    public sealed class WWW : IDisposable
    {
        public WWW(string url) { }
        /// <summary>
        /// version is ignored; Unity uses it to pick a cached asset bundle.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public bool isDone { get { return true; } }
        public string error { get { return "no network in this build"; } }
        public void Dispose() { }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, object>> m_fields = new List<KeyValuePair<string, object>>();
        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, object>(fieldName, value)); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        /// <summary>
        /// fileName and mimeType are dropped; Unity sends them in the multipart form.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_fields.Add(new KeyValuePair<string, object>(fieldName, contents));
        }
    }
}
