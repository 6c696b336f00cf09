// Stands in for the Unity 4 engine's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI):
// there is no Java here, so it is a null object that answers every call with another null object,
// "" or the default value. What the game asks of Java (Google Analytics' sendEvent, sendView and the like)
// is recorded: each call is kept in AndroidJavaObject.RecordedCalls (for tests) and written as a line to
// persistentDataPath/services.log, with the receiver named by how it was reached (its class, or the call or
// field that returned it).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static readonly List<string> s_calls = new List<string>();

        static AndroidJavaObject()
        {
            ServiceStandIns.RegisterReset(delegate { s_calls.Clear(); });
        }

        readonly string m_className;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = (args == null || args.Length == 0) ? className : className + "(" + Describe(args) + ")";
        }

        /// <summary>For tests: the calls made so far, "receiver.method(arguments)", in order.</summary>
        public static IList<string> RecordedCalls
        {
            get { return s_calls.AsReadOnly(); }
        }

        public void Call(string methodName, params object[] args) { Record(methodName, args); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { Record(methodName, args); return Answer<ReturnType>(methodName + "(" + Describe(args) + ")"); }
        public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { Record(methodName, args); return Answer<ReturnType>(methodName + "(" + Describe(args) + ")"); }
        public FieldType GetStatic<FieldType>(string fieldName) { return Answer<FieldType>(ShortName + "." + fieldName); }
        public void Dispose() { }

        void Record(string methodName, object[] args)
        {
            string call = m_className + "." + methodName + "(" + Describe(args) + ")";
            s_calls.Add(call);
            ServiceStandIns.ServiceLog("android call: " + call);
        }

        string ShortName
        {
            get { return m_className.Substring(m_className.LastIndexOf('.') + 1); }
        }

        static string Describe(object[] args)
        {
            if (args == null) return string.Empty;
            List<string> parts = new List<string>();
            foreach (object arg in args)
            {
                parts.Add(arg is AndroidJavaObject ? arg.ToString() : ServiceStandIns.Describe(arg));
            }
            return string.Join(", ", parts.ToArray());
        }

        // the Java object a call returned: named after the call that reached it
        static T Answer<T>(string reachedBy)
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
                return (T)Activator.CreateInstance(typeof(T), new object[] { reachedBy, new object[0] });
            return default(T);
        }

        public override string ToString() { return m_className; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNI
    {
        public static IntPtr ExceptionOccurred() { return IntPtr.Zero; }
        public static void ExceptionDescribe() { }
        public static void ExceptionClear() { }
    }
}
