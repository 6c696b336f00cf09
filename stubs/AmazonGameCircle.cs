// Stands in for the Amazon GameCircle plugin: AGSClient, AGSAchievementsClient, AGSAchievement (global namespace,
// as SocialProfileAmazon uses them; that platform class is not selected by the game). No network: Init reports the
// service ready; achievement progress is kept in memory, written as a line to persistentDataPath/services.log and
// answered with the success event on the next frame.
using System;
using System.Collections.Generic;

/// <summary>
/// Init here ignores its three feature flags and makes the achievement calls work whatever they
/// say, unlike the GameCircle plugin, which starts only the features it is asked for. Both
/// achievement calls check the ready flag that Init sets. The reset that ServiceStandIns registers
/// drops every handler and all kept progress, so the next use needs Init again.
/// </summary>
public class AGSAchievement
{
    public string id;
    public float progress;
    public bool isUnlocked;
}

public static class AGSClient
{
    public enum ForcedSync
    {
        invocationSynchronous,
    }

    public static event Action ServiceReadyEvent;
    public static event Action<string> ServiceNotReadyEvent;

    static bool s_ready;

    static AGSClient()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            ServiceReadyEvent = null;
            ServiceNotReadyEvent = null;
            s_ready = false;
        });
    }

    internal static bool IsReady
    {
        get { return s_ready; }
    }

    public static void Init(bool supportsLeaderboards, bool supportsAchievements, bool supportsWhispersync)
    {
        s_ready = true;
        ServiceStandIns.ServiceLog("gamecircle init");
        ServiceStandIns.NextFrame(delegate
        {
            if (ServiceReadyEvent != null) ServiceReadyEvent();
        });
    }
}

public static class AGSAchievementsClient
{
    const string NotReady = "GameCircle is not ready: call AGSClient.Init first";

    public static event Action<List<AGSAchievement>> RequestAchievementsSucceededEvent;
    public static event Action<string> RequestAchievementsFailedEvent;
    public static event Action<string> UpdateAchievementSucceededEvent;
    public static event Action<string, string> UpdateAchievementFailedEvent;

    static readonly Dictionary<string, float> s_progress = new Dictionary<string, float>();

    static AGSAchievementsClient()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            RequestAchievementsSucceededEvent = null;
            RequestAchievementsFailedEvent = null;
            UpdateAchievementSucceededEvent = null;
            UpdateAchievementFailedEvent = null;
            s_progress.Clear();
        });
    }

    public static void RequestAchievements(AGSClient.ForcedSync forceSync)
    {
        if (!AGSClient.IsReady)
        {
            ServiceStandIns.NextFrame(delegate
            {
                if (RequestAchievementsFailedEvent != null) RequestAchievementsFailedEvent(NotReady);
            });
            return;
        }
        List<AGSAchievement> achievements = new List<AGSAchievement>();
        foreach (KeyValuePair<string, float> kvp in s_progress)
        {
            AGSAchievement achievement = new AGSAchievement();
            achievement.id = kvp.Key;
            achievement.progress = kvp.Value;
            achievement.isUnlocked = kvp.Value >= 100f;
            achievements.Add(achievement);
        }
        ServiceStandIns.NextFrame(delegate
        {
            if (RequestAchievementsSucceededEvent != null) RequestAchievementsSucceededEvent(achievements);
        });
    }

    public static void UpdateAchievementProgress(string achievementId, float progress, AGSClient.ForcedSync forceSync)
    {
        if (!AGSClient.IsReady)
        {
            ServiceStandIns.NextFrame(delegate
            {
                if (UpdateAchievementFailedEvent != null) UpdateAchievementFailedEvent(achievementId, NotReady);
            });
            return;
        }
        float before;
        if (!s_progress.TryGetValue(achievementId, out before) || progress > before)
        {
            s_progress[achievementId] = Math.Min(progress, 100f);
        }
        ServiceStandIns.ServiceLog("gamecircle achievement progress: " + achievementId + " " + progress);
        ServiceStandIns.NextFrame(delegate
        {
            if (UpdateAchievementSucceededEvent != null) UpdateAchievementSucceededEvent(achievementId);
        });
    }
}
