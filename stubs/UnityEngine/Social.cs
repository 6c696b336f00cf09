// Stands in for the Unity 4 engine's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms and its
// GameCenter part): a local platform with no scores; loading a leaderboard reports failure (no service here).
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IScore
    {
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        IScore[] scores { get; }
        void LoadScores(Action<bool> callback);
    }

    internal sealed class LocalLeaderboard : ILeaderboard
    {
        public string id { get; set; }
        public IScore[] scores { get { return new IScore[0]; } }
        public void LoadScores(Action<bool> callback) { if (callback != null) callback(false); }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value) { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        public static ILeaderboard CreateLeaderboard() { return new LocalLeaderboard(); }
    }
}
