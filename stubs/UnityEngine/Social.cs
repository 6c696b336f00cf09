// Stands in for the Unity 4 engine's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms and its
// GameCenter part): a local platform with no scores; loading a leaderboard reports failure (no service here).
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global, FriendsOnly }
    public enum TimeScope { Today, Week, AllTime }

    public interface IScore
    {
        string leaderboardID { get; set; }
        long value { get; set; }
        string userID { get; }
        int rank { get; }
        string formattedValue { get; }
        DateTime date { get; }
        void ReportScore(Action<bool> callback);
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        UserScope userScope { get; set; }
        TimeScope timeScope { get; set; }
        IScore[] scores { get; }
        IScore localUserScore { get; }
        string title { get; }
        bool loading { get; }
        void LoadScores(Action<bool> callback);
    }

    internal sealed class LocalLeaderboard : ILeaderboard
    {
        public string id { get; set; }
        public UserScope userScope { get; set; }
        public TimeScope timeScope { get; set; }
        public IScore[] scores { get { return new IScore[0]; } }
        public IScore localUserScore { get { return null; } }
        public string title { get { return id; } }
        public bool loading { get { return false; } }
        public void LoadScores(Action<bool> callback) { if (callback != null) callback(false); }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value) { }
        public static void ResetAllAchievements(Action<bool> callback) { if (callback != null) callback(false); }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        public static ILeaderboard CreateLeaderboard() { return new LocalLeaderboard(); }
        public static void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public static void ShowAchievementsUI() { }
        public static void ShowLeaderboardUI() { }
    }
}
