/*
 * Links the social profile flow to the PlayPhone plugin: authenticating starts plugin
 * initialisation, and its init events report authentication success or failure. Achievements are
 * reset locally, and only completed ones are sent as unlocks by external id.
 */
using System.Collections.Generic;

using UnityEngine;


class SocialProfilePlayPhone : SocialProfilePlatformSpecifc
{
    void Awake()
    {
		// Subscribing here, before PlatformSpecificAuthenticate calls Init, lets the init outcome
		// reach these handlers.
		PlayPhone.Plugin.OnInit += serviceReadyHandler;
		PlayPhone.Plugin.OnInitError += serviceNotReadyHandler;
    }

    override protected TextAsset RetrieveAchievementConfig()
    {
        return Resources.Load("playphoneAchievements") as TextAsset;
    }

    public override void PlatformSpecificAuthenticate()
    {
		PlayPhone.Plugin.Init();
    }

	private void serviceReadyHandler()
	{
		AuthenticateSuceeded();
	}
	
	private void serviceNotReadyHandler(string error)
	{
		AuthenticateFailed();

        DebugOut.LogError("Unable to initalise PlayPhone: " + error);
    }

    public override void PlatformSpecificInitaliseAchievements()
    {
        foreach (KeyValuePair<int, AchievementData_c> ourAchievement in m_data)
        {
            Log(string.Format("{0} progress authenticated.", ourAchievement.Value.m_achievementExternalId));
            // Nothing is read back from PlayPhone, so every achievement starts at zero and
            // unauthenticated.
            ourAchievement.Value.m_completionPercentage = 0.0f;
            ourAchievement.Value.m_completionAuthenticated = false;
        }

        InitAchievementsSucceeded();
    }

    public override void PlatformSpecificAwardAchievementProgess(int achievementId, float progress)
    {
        // As PlayPhone does not record progress, only completion, we'll just push through completions. 
        // We may do progress with events but events don't show up in their achievements interface.
        if (progress >= 100 && m_data.ContainsKey(achievementId))
        {
			// Progress of 99.9 sends nothing, while 100 or more for a known id unlocks and reports
			// success at once.
			PlayPhone.MyPlay.UnlockAchievement(m_data[achievementId].m_achievementExternalId);
            updateAchievementSucceeded(m_data[achievementId].m_achievementExternalId);
        }
    }
}
