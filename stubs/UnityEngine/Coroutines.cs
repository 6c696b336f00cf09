// Stands in for the Unity 4 engine's coroutine yields: WaitForSeconds (game time), WaitForEndOfFrame,
// AsyncOperation, Coroutine; and WWW/WWWForm, which have no network here (a WWW is done at once, with an error).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_isDone ? 1f : 0f; } }
        public int priority;
        public bool allowSceneActivation = true;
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
        readonly string m_url;
        public WWW(string url) { m_url = url; }
        public WWW(string url, WWWForm form) { m_url = url; }
        public WWW(string url, byte[] postData) { m_url = url; }
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public string url { get { return m_url; } }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string error { get { return "no network in this build"; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }
        public Texture2D texture { get { return new Texture2D(2, 2); } }
        public AssetBundle assetBundle { get { return null; } }
        public void Dispose() { }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? ""); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s ?? ""); }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, object>> m_fields = new List<KeyValuePair<string, object>>();
        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, object>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_fields.Add(new KeyValuePair<string, object>(fieldName, contents));
        }
        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, object> kv in m_fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(kv.Key)).Append('=');
                    sb.Append(kv.Value is string ? Uri.EscapeDataString((string)kv.Value) : Convert.ToBase64String((byte[])kv.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
        public Dictionary<string, string> headers { get { return new Dictionary<string, string>(); } }
    }

    public sealed class AssetBundle : Object
    {
        public Object Load(string name) { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
