/*
 * Gives iOS a platform profile that declines every request: authentication, achievement setup and
 * each award are reported to the base class as failures. The achievement config still loads from
 * the iosAchievements resource.
 */
using UnityEngine;


class SocialProfileIOS : SocialProfilePlatformSpecifc
{
    void Awake()
    {
    }

    override protected TextAsset RetrieveAchievementConfig()
    {
        return Resources.Load("iosAchievements") as TextAsset;
    }

    public override void PlatformSpecificAuthenticate()
    {
        AuthenticateFailed();
    }

    public override void PlatformSpecificInitaliseAchievements()
    {
        InitAchievementsFailed();
    }

    public override void PlatformSpecificAwardAchievementProgess(int achievementId, float progress)
    {
        updateAchievementFailed(m_data[achievementId].m_achievementExternalId);
    }
}
