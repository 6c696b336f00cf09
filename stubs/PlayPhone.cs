// Stands in for the PlayPhone plugin (namespace PlayPhone: Plugin, MyPlay, Expansions, Expansion), used by
// SocialProfilePlayPhone (an alternative platform the game does not select) and by DownloadObb's PlayPhone half
// (switched off by bPlayPhone = false). No network: Init reports ready; unlocked achievements are kept in memory
// and written to persistentDataPath/services.log; the expansion server offers
// one main expansion (version 1) for the package, whose "download" completes at once and only marks it downloaded.
using System;
using System.Collections.Generic;

namespace PlayPhone
{
    public static class Plugin
    {
        public static event Action OnInit;
        public static event Action<string> OnInitError;

        static bool s_initialised;

        static Plugin()
        {
            ServiceStandIns.RegisterReset(delegate
            {
                OnInit = null;
                OnInitError = null;
                s_initialised = false;
            });
        }

        internal static bool Initialised
        {
            get { return s_initialised; }
        }

        public static void Init()
        {
            s_initialised = true;
            ServiceStandIns.ServiceLog("playphone init");
            ServiceStandIns.NextFrame(delegate
            {
                if (OnInit != null) OnInit();
            });
        }
    }

    public static class MyPlay
    {
        static readonly List<string> s_unlocked = new List<string>();

        static MyPlay()
        {
            ServiceStandIns.RegisterReset(delegate { s_unlocked.Clear(); });
        }

        public static void UnlockAchievement(string achievementId)
        {
            if (!s_unlocked.Contains(achievementId))
            {
                s_unlocked.Add(achievementId);
            }
            ServiceStandIns.ServiceLog("playphone achievement unlocked: " + achievementId);
        }
    }

    public class Expansion
    {
        internal Expansion(string id, int version)
        {
            Id = id;
            Version = version;
        }

        public event Action<long, long> OnProgress;
        public event Action<bool> OnDownloaded;

        public string Id { get; private set; }
        public int Version { get; private set; }

        public bool IsDownloaded
        {
            get { return Expansions.IsLocal(Id, Version); }
        }

        public void Download()
        {
            // nothing is fetched: the expansion is only marked as downloaded, in one step
            const long size = 1;
            ServiceStandIns.ServiceLog("playphone expansion download: " + Id + " v" + Version);
            ServiceStandIns.NextFrame(delegate
            {
                if (OnProgress != null) OnProgress(size, 0);
                Expansions.MarkLocal(this);
                if (OnDownloaded != null) OnDownloaded(true);
            });
        }
    }

    public static class Expansions
    {
        public static event Action<Expansion[]> OnServerExpansions;
        public static event Action<string> OnServerExpansionsError;
        public static event Action<string> OnExpansionError;

        static readonly List<Expansion> s_local = new List<Expansion>();

        static Expansions()
        {
            ServiceStandIns.RegisterReset(delegate
            {
                OnServerExpansions = null;
                OnServerExpansionsError = null;
                OnExpansionError = null;
                s_local.Clear();
            });
        }

        public static void GetServerExpansions(string packageName, bool patch)
        {
            if (!Plugin.Initialised)
            {
                ServiceStandIns.NextFrame(delegate
                {
                    if (OnServerExpansionsError != null) OnServerExpansionsError("PlayPhone has not been initialised");
                });
                return;
            }
            Expansion[] offered = new Expansion[] { new Expansion(ExpansionId(packageName, patch), 1) };
            ServiceStandIns.NextFrame(delegate
            {
                if (OnServerExpansions != null) OnServerExpansions(offered);
            });
        }

        public static Expansion[] GetLocalExpansions(string packageName, bool patch)
        {
            string id = ExpansionId(packageName, patch);
            return s_local.FindAll(delegate(Expansion e) { return e.Id == id; }).ToArray();
        }

        static string ExpansionId(string packageName, bool patch)
        {
            return (patch ? "patch." : "main.") + packageName;
        }

        internal static bool IsLocal(string id, int version)
        {
            return s_local.Exists(delegate(Expansion e) { return e.Id == id && e.Version == version; });
        }

        internal static void MarkLocal(Expansion expansion)
        {
            s_local.RemoveAll(delegate(Expansion e) { return e.Id == expansion.Id; });
            s_local.Add(expansion);
        }
    }
}
