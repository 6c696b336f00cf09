// Stands in for Prime31's Google Play Game Services plugin: PlayGameServices, GPGManager (its events),
// GPGAchievementMetadata, GPGLeaderboardTimeScope (global namespace, as SocialProfileGooglePlay and SocialProfileBase use them).
// No network: authenticate() signs in a local player; unlocked achievements and submitted scores are kept in memory
// (UnlockedAchievements, for tests to read), written as a line each to persistentDataPath/services.log,
// and answered with the success events on the next frame.
using System;
using System.Collections.Generic;

public enum GPGLeaderboardTimeScope
{
    AllTime,
}

public class GPGAchievementMetadata
{
    public string achievementId;
    public double progress;
    public int state;     // 0 unlocked, 1 revealed, 2 hidden
}

public static class GPGManager
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action<string, bool> unlockAchievementSucceededEvent;
    public static event Action<string, string> unlockAchievementFailedEvent;
    public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
    public static event Action<string, string> submitScoreFailedEvent;

    static GPGManager()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            authenticationSucceededEvent = null;
            authenticationFailedEvent = null;
            unlockAchievementSucceededEvent = null;
            unlockAchievementFailedEvent = null;
            submitScoreSucceededEvent = null;
            submitScoreFailedEvent = null;
        });
    }

    internal static void RaiseAuthenticationSucceeded(string playerId)
    {
        if (authenticationSucceededEvent != null) authenticationSucceededEvent(playerId);
    }

    internal static void RaiseAuthenticationFailed(string error)
    {
        if (authenticationFailedEvent != null) authenticationFailedEvent(error);
    }

    internal static void RaiseUnlockAchievementSucceeded(string achievementId, bool newlyUnlocked)
    {
        if (unlockAchievementSucceededEvent != null) unlockAchievementSucceededEvent(achievementId, newlyUnlocked);
    }

    internal static void RaiseUnlockAchievementFailed(string achievementId, string error)
    {
        if (unlockAchievementFailedEvent != null) unlockAchievementFailedEvent(achievementId, error);
    }

    internal static void RaiseSubmitScoreSucceeded(string leaderboardId, Dictionary<string, object> result)
    {
        if (submitScoreSucceededEvent != null) submitScoreSucceededEvent(leaderboardId, result);
    }

    internal static void RaiseSubmitScoreFailed(string leaderboardId, string error)
    {
        if (submitScoreFailedEvent != null) submitScoreFailedEvent(leaderboardId, error);
    }
}

public static class PlayGameServices
{
    const string LocalPlayerId = "local_player";
    const string NotSignedIn = "The player is not signed in to Google Play Games";

    static bool s_initialised;
    static bool s_signedIn;
    static readonly List<string> s_unlocked = new List<string>();
    static readonly Dictionary<string, long> s_scores = new Dictionary<string, long>();

    static PlayGameServices()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            s_initialised = false;
            s_signedIn = false;
            s_unlocked.Clear();
            s_scores.Clear();
        });
    }

    /// <summary>For tests: the achievement ids unlocked so far, in order.</summary>
    public static IList<string> UnlockedAchievements
    {
        get { return s_unlocked.AsReadOnly(); }
    }

    public static void init(string clientId, bool enableSavedGames, bool enableLogging, bool showToastOnError)
    {
        s_initialised = true;
        // The saved-games, logging and error-toast flags have no effect in this stub.
        ServiceStandIns.ServiceLog("playgames init: " + clientId);
    }

    public static void authenticate()
    {
        // signing in needs init first, as the plugin's did
        if (!s_initialised)
        {
            ServiceStandIns.NextFrame(delegate { GPGManager.RaiseAuthenticationFailed("Play Game Services has not been initialised"); });
            return;
        }
        // Sign-in here shows no account screen and succeeds whenever init has run, while the real
        // service can fail or be cancelled by the player.
        s_signedIn = true;
        ServiceStandIns.ServiceLog("playgames signed in: " + LocalPlayerId);
        ServiceStandIns.NextFrame(delegate { GPGManager.RaiseAuthenticationSucceeded(LocalPlayerId); });
    }

    public static bool isSignedIn()
    {
        return s_signedIn;
    }

    /// <summary>What the service knows of the player's achievements: here, the ones unlocked so far.</summary>
    public static List<GPGAchievementMetadata> getAllAchievementMetadata()
    {
        List<GPGAchievementMetadata> result = new List<GPGAchievementMetadata>();
        if (!s_signedIn)
        {
            // The result is built from memory alone, while the plugin reports the service's
            // metadata, which also covers achievements not yet unlocked.
            return result;
        }
        foreach (string id in s_unlocked)
        {
            GPGAchievementMetadata metadata = new GPGAchievementMetadata();
            metadata.achievementId = id;
            metadata.progress = 100.0;
            metadata.state = 0;
            result.Add(metadata);
        }
        return result;
    }

    public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
    {
        if (!s_signedIn)
        {
            ServiceStandIns.NextFrame(delegate { GPGManager.RaiseUnlockAchievementFailed(achievementId, NotSignedIn); });
            return;
        }
        bool newlyUnlocked = !s_unlocked.Contains(achievementId);
        if (newlyUnlocked)
        {
            s_unlocked.Add(achievementId);
        }
        ServiceStandIns.ServiceLog("playgames achievement unlocked: " + achievementId + (newlyUnlocked ? string.Empty : " (already)"));
        ServiceStandIns.NextFrame(delegate { GPGManager.RaiseUnlockAchievementSucceeded(achievementId, newlyUnlocked); });
    }

    public static void submitScore(string leaderboardId, long score)
    {
        if (!s_signedIn)
        {
            ServiceStandIns.NextFrame(delegate { GPGManager.RaiseSubmitScoreFailed(leaderboardId, NotSignedIn); });
            return;
        }
        long best;
        // Only a higher score replaces the stored best, while Play Games leaderboards can also
        // rank lower scores as better.
        bool newBest = !s_scores.TryGetValue(leaderboardId, out best) || score > best;
        if (newBest)
        {
            s_scores[leaderboardId] = score;
        }
        ServiceStandIns.ServiceLog("playgames score: " + leaderboardId + " " + score);

        Dictionary<string, object> result = new Dictionary<string, object>();
        result["score"] = score;
        result["newBest"] = newBest;
        ServiceStandIns.NextFrame(delegate { GPGManager.RaiseSubmitScoreSucceeded(leaderboardId, result); });
    }

    public static void showLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope)
    {
        // Nothing is shown in this stub; the call is only logged.
        ServiceStandIns.ServiceLog("playgames show leaderboard: " + leaderboardId + " " + timeScope);
    }
}
