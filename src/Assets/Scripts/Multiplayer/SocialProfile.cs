/*
 * Singleton MonoBehaviour that, on Awake, adds a Google Play platform component, starts its
 * authentication and initialises the FreeWheel plugin. Achievement progress calls are forwarded to
 * that platform component.
 */
using UnityEngine;

public class SocialProfile : MonoBehaviour
{
    /// <summary>
    /// The explicit values fix each ID's integer, which is what EarnedAchievementProgress receives.
    /// A_MAX is one past the last ID, at 27.
    /// </summary>
    public enum AchievementID_e
    {
        A_MIN                       = 0,
        A_COMPLETE_A_RACE           = 1,
        A_QUALIFY_HIGH              = 2,
        A_FINISH_HIGH               = 3,
        A_AWESOME_QUALIFYING        = 4,
        A_QUALIFY_POLE              = 5,
        A_ALL_AWESOME               = 6,
        A_FIRST_UPGRADE_CAREER      = 7,
        A_CAREER_UPGRADE_COMPLETE   = 8,
        A_FIRST_TEAM_TRAINING       = 9,
        A_FULL_TEAM_TRAINING        = 10,
        A_FIRST__PAINT_SCEME        = 11,
        A_BEAT_RIVAL                = 12,
        A_LEVEL_PROMOTION           = 13,
        A_RACE_ALL_TRACKS           = 14,
        A_WIN_DAYTONA               = 15,
        A_MILLIONAIRE               = 16,
        A_CHASE_CAREER              = 17,
        A_CHASE_SEASON              = 18,
        A_SPRINT_CUP_CAREER         = 19,
        A_SPRINT_CUP_SEASON         = 20,
        A_SPEEDWEEKS_WIN            = 21,
        A_SPEEDWEEKS_1STAR          = 22,
        A_SPEEDWEEKS_2STAR          = 23,
        A_SPEEDWEEKS_3STAR          = 24,
        A_SEASON_UNLOCK             = 25,
        A_DLC_ACHIEVEMENT           = 26,
        A_MAX
    }
    private SocialProfilePlatformSpecifc platformSpecificInstance = null;
    #region FreeWheel SDK Settings
    /// <summary>
    /// s_instance is set before anything else. The added component is checked before authentication
    /// starts. A FreeWheel initialisation result is logged only on success; on failure the method
    /// continues without a message.
    /// </summary>
    void Awake()
    {
        s_instance = this;

        platformSpecificInstance = gameObject.AddComponent<SocialProfileGooglePlay>();

        if (platformSpecificInstance != null)
        {
            platformSpecificInstance.PlatformSpecificAuthenticate();
        }


        string server = "http://bea4.v.fwmrm.net";
        int networkID;
        string profileID = "YOUR_FREEWHEEL_PROFILE_ID";
        string siteSectionID = "YOUR_FREEWHEEL_SITE_SECTION_ID";
        if (Game.finalBuild)
        {
            networkID = 0;
        }
        else
        {
            networkID = 0;
        }
        
        if (FreeWheel.Plugin.Initialise(server, networkID, profileID, siteSectionID))
        {
            DebugOut.Log("FREEWHEEL - Initialised successfully!");
        }
            
    }
    #endregion

    private static SocialProfile s_instance = null;
    public static SocialProfile S_Instance()
    {
        return s_instance;
    }

    /// <summary>
    /// Progress is passed on unchanged; when no platform component exists, the call does nothing.
    /// </summary>
    public void EarnedAchievementProgress(int achievementID , float progress)
    {
        if (platformSpecificInstance != null)
        {
            platformSpecificInstance.PlatformSpecificAwardAchievementProgess(achievementID, progress);
        }
    }
}
