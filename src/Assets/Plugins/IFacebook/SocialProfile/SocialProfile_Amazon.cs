/*
 * Connects the shared social-profile achievement logic to Amazon GameCircle. Awake subscribes to
 * the client's readiness and achievement events, so it must run before
 * PlatformSpecificAuthenticate calls AGSClient.Init. Readiness is then relayed to the base class
 * as authentication success or failure. Achievement setup requests the player's achievements and
 * copies progress and unlock state onto entries in m_data with the same external id. Awards
 * forward progress to GameCircle, and failed updates are reported back through
 * updateAchievementFailed.
 */
using System.Collections.Generic;

using UnityEngine;


class SocialProfileAmazon : SocialProfilePlatformSpecifc
{
    void Awake()
    {
        AGSClient.ServiceReadyEvent += serviceReadyHandler;
        AGSClient.ServiceNotReadyEvent += serviceNotReadyHandler;
        AGSAchievementsClient.RequestAchievementsFailedEvent += RequestAchievementsFailedEvent;
        AGSAchievementsClient.RequestAchievementsSucceededEvent += RequestAchievementsSucceededEvent;
        AGSAchievementsClient.UpdateAchievementFailedEvent += UpdateAchievementFailedEvent;
        // The base class's updateAchievementSucceeded is subscribed directly, so its signature has
        // to match the GameCircle success event.
        AGSAchievementsClient.UpdateAchievementSucceededEvent += updateAchievementSucceeded;
    }

    override protected TextAsset RetrieveAchievementConfig()
    {
        return Resources.Load("amazonAchievements") as TextAsset;
    }

    public override void PlatformSpecificAuthenticate()
    {
        // Init arguments in order: service calls off, Google Play Games integration on, logging
        // off; the outcome arrives later through the ready and not-ready handlers subscribed in
        // Awake.
        bool enableServiceCall = false;
		bool googlePlayGameServicesIntegration = true;
		bool logging = false;
		
		AGSClient.Init( enableServiceCall, googlePlayGameServicesIntegration, logging );
    }

    void serviceReadyHandler()
    {
        AuthenticateSuceeded();
    }

    void serviceNotReadyHandler(string error)
    {
        AuthenticateFailed();

        DebugOut.LogError("Unable to initalise Amazon GameCircle: " + error);
    }

    public override void PlatformSpecificInitaliseAchievements()
    {
        AGSAchievementsClient.RequestAchievements( AGSClient.ForcedSync.invocationSynchronous );
    }

    public void RequestAchievementsSucceededEvent(List<AGSAchievement> achievements) 
	{
		// Check each of our achievements against received platform data
		foreach (AGSAchievement amazonAchievement in achievements) 
		{
			// For each GameCircle achievement, only the first m_data entry with the same external
			// id takes its progress and unlock flag. GameCircle achievements with no match are
			// ignored, and entries GameCircle did not return keep their values.
			foreach (KeyValuePair<int, AchievementData_c> ourAchievement in m_data)
            {
                if (ourAchievement.Value.m_achievementExternalId == amazonAchievement.id )
                {
                    Log(string.Format("{0} progress authenticated.", ourAchievement.Value.m_achievementExternalId));
                    ourAchievement.Value.m_completionPercentage = amazonAchievement.progress;
                    ourAchievement.Value.m_completionAuthenticated = amazonAchievement.isUnlocked;
                    break;
                }
            }
        }
	}

    public void RequestAchievementsFailedEvent(string error)
    {
        DebugOut.LogError("Unable to get achievements from Amazon: " + error);
    }

    public override void PlatformSpecificAwardAchievementProgess(int achievementId, float progress)
    {
        // An unknown id is only logged here, so the base class receives neither a success nor a
        // failure callback for it.
        if ( m_data.ContainsKey(achievementId) )
        {
            AGSAchievementsClient.UpdateAchievementProgress( m_data[achievementId].m_achievementExternalId, progress, AGSClient.ForcedSync.invocationSynchronous);
        }
        else
        {
            DebugOut.Log("Failed to find achievement key: " + achievementId);
            DebugOut.Log("Has the GameCircle Manager failed to initialise?");
        }
    }

    void UpdateAchievementFailedEvent(string achievementId, string error)
    {
        DebugOut.LogError("Unable to award " + achievementId + ": " + error);
        updateAchievementFailed(achievementId);
    }
}
