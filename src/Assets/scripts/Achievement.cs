public class Achievement
{
    /// <summary>
    /// Achievement ids passed to SocialProfile.EarnedAchievementProgress; the values are those of SocialProfile.AchievementID_e
    /// </summary>
    public enum AchievementIDs
    {
        /// <summary>
        /// Must keep SocialProfile's value, because the id is passed there unchanged.
        /// </summary>
        ON_THE_ROPES = (int)SocialProfile.AchievementID_e.A_BEAT_RIVAL,
    }
}
