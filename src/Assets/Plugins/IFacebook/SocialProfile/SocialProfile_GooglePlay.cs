/*
 * Connects the shared social-profile achievement logic to Google Play Game Services. Awake
 * subscribes to the authentication and unlock events and initialises the service. Authentication
 * reports success at once when a player is already signed in; otherwise it starts sign-in and
 * waits for those events. Achievement setup reads the achievement metadata and copies progress and
 * state onto m_data entries with the same external id. Awards are sent only as full unlocks,
 * because partial progress is not pushed.
 */
using System.Collections.Generic;

using UnityEngine;


class SocialProfileGooglePlay : SocialProfilePlatformSpecifc
{
    void Awake()
    {
        GPGManager.authenticationSucceededEvent += serviceReadyHandler;
        GPGManager.authenticationFailedEvent += serviceNotReadyHandler;
        GPGManager.unlockAchievementFailedEvent += UpdateAchievementFailedEvent;
        GPGManager.unlockAchievementSucceededEvent += UpdateAchievementSucceededEvent;

        // Initialize Google Play Games API.
        PlayGameServices.init("YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com", true /* enableSavedGames */, true /* logging */, true /* showToastOnError */);
    }

    override protected TextAsset RetrieveAchievementConfig()
    {
        return Resources.Load("androidAchievements") as TextAsset;
    }

    public override void PlatformSpecificAuthenticate()
    {
        if (PlayGameServices.isSignedIn())
        {
            AuthenticateSuceeded();
        }
        else
        {
            PlayGameServices.authenticate();
        }
    }

    void serviceReadyHandler(string UserID)
    {
        AuthenticateSuceeded();
    }
    void serviceNotReadyHandler(string error)
    {
        AuthenticateFailed();
        DebugOut.LogError("Unable to initalise Google Play: " + error);
    }

    public override void PlatformSpecificInitaliseAchievements()
    {
        List<GPGAchievementMetadata> achievements = PlayGameServices.getAllAchievementMetadata();

        // An empty metadata list is treated as a failed initialisation rather than as a player
        // with no achievements.
        if (achievements.Count > 0)
        {
            foreach (GPGAchievementMetadata theirAchievement in achievements)
            {
                foreach (KeyValuePair<int, AchievementData_c> ourAchievement in m_data)
                {
                    if ( ourAchievement.Value.m_achievementExternalId == theirAchievement.achievementId )
                    {
                        Log(string.Format("{0} progress authenticated.", ourAchievement.Value.m_achievementExternalId));
                        // Progress is cast to float for m_completionPercentage. Matching stops at
                        // the first m_data entry with the same external id, and metadata without a
                        // match is skipped.
                        ourAchievement.Value.m_completionPercentage = (float)theirAchievement.progress;
                        DebugOut.Log("Achevement state: " + theirAchievement.state);
                        // Completion counts as authenticated only when state equals 0; any other
                        // value leaves the flag false. The raw state is logged on the line before.
                        ourAchievement.Value.m_completionAuthenticated = theirAchievement.state == 0;
                        break;
                    }
                }
            }

            InitAchievementsSucceeded();
        }
        else
        {
            InitAchievementsFailed();
        }
    }

    public override void PlatformSpecificAwardAchievementProgess(int achievementId, float progress)
    {
        // As Google Play does not record progress, only completion, we'll just push through completions. 
        // We may do progress with events but events don't show up in the achievements interface.
        if ( progress >= 100 )
        {
            if (m_data.ContainsKey(achievementId))
            {
                PlayGameServices.unlockAchievement(m_data[achievementId].m_achievementExternalId, true /* showCompletionNotification */);
            }
            else
            {
                DebugOut.LogError("Can't find key: " + achievementId);
            }
        }
    }

    void UpdateAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
    {
        // newlyUnlocked is not passed on, so the base class is told of success the same way
        // whether or not the unlock is new.
        updateAchievementSucceeded(achievementId);
    }

    void UpdateAchievementFailedEvent(string achievementId, string error)
    {
        DebugOut.LogError("Unable to award " + achievementId + ": " + error);

        updateAchievementFailed(achievementId);
    }
}
