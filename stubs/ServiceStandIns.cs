// Shared part of the SDK stand-ins (stubs/Facebook.cs, stubs/Prime31.*.cs, stubs/AmazonGameCircle.cs, stubs/PlayPhone.cs,
// stubs/Mobiroo.cs, stubs/DeltaDNA.cs, stubs/Appoxee.cs, stubs/FreeWheel.cs, stubs/GooglePlayDownloader.cs). Not an SDK itself.
// It holds what those stand-ins have in common instead of the vendors' native plugins and servers:
// - the two log files under Application.persistentDataPath: social.log (posts that would have gone to Facebook/Twitter)
//   and services.log (what achievements, analytics, CRM and ads were asked);
// - answers "on the next frame": the native plugins answered asynchronously through UnitySendMessage, and some callers
//   change their own state right after the call (MobileInAppPurchaseValidator.ReadInAppPurchasesFromStore), so the
//   stand-ins raise their events from a hidden object's Update one frame later;
// - ResetForTests(): what a new process would start with (no login, empty records, no event subscribers).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class ServiceStandIns
{
    static readonly List<Action> s_resetters = new List<Action>();
    static List<Action> s_nextFrame = new List<Action>();
    static ServiceStandInsRunner s_runner;

    /// <summary>Tests only: forget every stand-in's state and event subscribers, as a fresh process would.</summary>
    public static void ResetForTests()
    {
        s_nextFrame = new List<Action>();
        foreach (Action reset in s_resetters.ToArray())
        {
            reset();
        }
    }

    internal static void RegisterReset(Action reset)
    {
        s_resetters.Add(reset);
    }

    /// <summary>A line in persistentDataPath/social.log (what would have been posted).</summary>
    internal static void SocialLog(string line)
    {
        AppendLine("social.log", line);
    }

    /// <summary>A line in persistentDataPath/services.log (what a service was asked).</summary>
    internal static void ServiceLog(string line)
    {
        AppendLine("services.log", line);
    }

    static void AppendLine(string fileName, string line)
    {
        string folder = Application.persistentDataPath;
        Directory.CreateDirectory(folder);
        File.AppendAllText(Path.Combine(folder, fileName), line.Replace('\n', ' ').Replace('\r', ' ') + "\n");
    }

    /// <summary>Runs the answer at the next frame, as the native plugins' callbacks came.</summary>
    internal static void NextFrame(Action answer)
    {
        if (s_runner == null)
        {
            // none yet, or destroyed with everything else by a reset of the engine: answers queued before are for objects gone
            s_nextFrame = new List<Action>();
            GameObject go = new GameObject("ServiceStandIns");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<ServiceStandInsRunner>();
        }
        s_nextFrame.Add(answer);
    }

    internal static void RunQueued()
    {
        if (s_nextFrame.Count == 0)
        {
            return;
        }
        List<Action> due = s_nextFrame;
        s_nextFrame = new List<Action>();
        foreach (Action answer in due)
        {
            try
            {
                answer();
            }
            catch (Exception e)
            {
                // as Unity does with an exception in a plugin callback: log it and go on
                Debug.LogError(e.ToString());
            }
        }
    }

    /// <summary>A short text of an analytics payload: {key=value, ...}, [a, b] for lists.</summary>
    internal static string Describe(object value)
    {
        if (value == null)
        {
            return "null";
        }
        System.Collections.IDictionary dict = value as System.Collections.IDictionary;
        if (dict != null)
        {
            List<string> parts = new List<string>();
            foreach (System.Collections.DictionaryEntry entry in dict)
            {
                parts.Add(entry.Key + "=" + Describe(entry.Value));
            }
            return "{" + string.Join(", ", parts.ToArray()) + "}";
        }
        System.Collections.IEnumerable list = value as System.Collections.IEnumerable;
        if (list != null && !(value is string))
        {
            List<string> parts = new List<string>();
            foreach (object item in list)
            {
                parts.Add(Describe(item));
            }
            return "[" + string.Join(", ", parts.ToArray()) + "]";
        }
        return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
}

/// <summary>The hidden object that gives the stand-ins' answers their next frame.</summary>
internal sealed class ServiceStandInsRunner : MonoBehaviour
{
    void Update()
    {
        ServiceStandIns.RunQueued();
    }
}
