/// <summary>
/// Achievement ids passed to SocialProfile.EarnedAchievementProgress; the values are those of SocialProfile.AchievementID_e
/// </summary>
public static class AchievementID
{
    // finished higher than the crew chief expected
    public const int NewPositionRequiredSnatched = (int)SocialProfile.AchievementID_e.A_FINISH_HIGH;
}
