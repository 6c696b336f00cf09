public class ProfileChallenges
{
    /// <summary>
    /// Challenges awarded from the race summary, passed to SocialProfile.EarnedAchievementProgress;
    /// the values are those of the matching SocialProfile.AchievementID_e
    /// </summary>
    public enum ChallengeIndex
    {
        kRaceWeekend = (int)SocialProfile.AchievementID_e.A_COMPLETE_A_RACE,        // completed a race weekend
        kHighExpectations = (int)SocialProfile.AchievementID_e.A_FINISH_HIGH,       // finished higher than the crew chief predicted
        kWinSeason = (int)SocialProfile.AchievementID_e.A_ALL_AWESOME,              // every race stage awesome
        kRaceIsland = (int)SocialProfile.AchievementID_e.A_WIN_DAYTONA,             // won the first race of the season
    }
}
