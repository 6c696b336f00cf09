/*
 * Base component that signs in to a platform social service, loads an achievement list from a text
 * config, and reports achievement progress, while a subclass supplies the platform calls. Awake
 * starts authentication, and the subclass answers through AuthenticateSuceeded or
 * AuthenticateFailed; on success the config is loaded into m_data and a polling coroutine starts.
 * Game code calls EarnedAchievementProgress, which records the progress and hands it to the
 * subclass. The subclass then reports the outcome by external id through
 * updateAchievementSucceeded or updateAchievementFailed. Failed reports go into
 * m_pendingAchievements and are sent again every five seconds while authenticated.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/**********************************/
public abstract class SocialProfilePlatformSpecifc : MonoBehaviour
{
    protected const float m_authenticationRetryDelay = 5.0f;
    /// <summary>
    /// Seconds between passes of the ProcessPending coroutine.
    /// </summary>
    protected const float m_pendingUpdateDelay = 5.0f;

    static protected SocialProfile     s_instance = null;
    public static SocialProfile S_Instance()
    {
        return s_instance;
    }

    /// <summary>
    /// AS_MIN and AS_MAX bound the enum; the stages set here go from NOT_YET_ATTEMPTED to PENDING
    /// and then to SUCCESS or FAIL.
    /// </summary>
    protected enum AuthenticationStage_e
    {
        AS_MIN,
        AS_NOT_YET_ATTEMPTED,
        AS_PENDING,
        AS_SUCCESS,
        AS_FAIL,
        AS_MAX,
    };

    /// <summary>
    /// One config entry: the internal enum id (A_DLC_ACHIEVEMENT for numeric names), the platform's
    /// external id string, the last progress sent, and whether the platform confirmed it.
    /// </summary>
    protected class AchievementData_c
    {
        public SocialProfile.AchievementID_e    m_achievementInternalId;
        public string                           m_achievementExternalId;
        public float                            m_completionPercentage;
        public bool                             m_completionAuthenticated;

        public AchievementData_c()
        {
            m_completionPercentage = 0;
            m_completionAuthenticated = false;
        }

        public bool                             m_bOriginalAchievement
        {
            get { return m_achievementInternalId != SocialProfile.AchievementID_e.A_DLC_ACHIEVEMENT; }
        }
    }
    /// <summary>
    /// Named entries are keyed by their enum value and DLC entries by the number itself, so both
    /// kinds share one key space.
    /// </summary>
    protected Dictionary<int, AchievementData_c>    m_data = new Dictionary<int, AchievementData_c>();
    protected bool                                  m_bLoadedAchievements;
    protected AuthenticationStage_e                 m_authenticationStage = AuthenticationStage_e.AS_NOT_YET_ATTEMPTED;
    /// <summary>
    /// Maps an internal id to the highest progress whose report failed; entries wait here until
    /// they are sent again.
    /// </summary>
    protected Dictionary<int, float>                m_pendingAchievements = new Dictionary<int, float>();
    protected bool                                  m_bAchievementDebuggingEnabled = true;
    private bool processorRunning;
    abstract protected TextAsset RetrieveAchievementConfig();

    protected SocialProfilePlatformSpecifc()
    {
    }

    void Awake()
    {
        m_authenticationStage = AuthenticationStage_e.AS_NOT_YET_ATTEMPTED;

        Authenticate();
    }

    void Authenticate()
    {
        // A second call while a sign-in is pending only logs a warning and still restarts the
        // platform authentication.
        if ( m_authenticationStage == AuthenticationStage_e.AS_PENDING )
        {
            DebugOut.LogWarning("Authenticate already in progress");
        }

        m_authenticationStage = AuthenticationStage_e.AS_PENDING;

        PlatformSpecificAuthenticate();
    }

    abstract public void PlatformSpecificAuthenticate();
    abstract public void PlatformSpecificInitaliseAchievements();
    abstract public void PlatformSpecificAwardAchievementProgess(int achievementId, float progress);

    protected void AuthenticateSuceeded()
    {
        // The subclass calls this when platform authentication succeeds; loading the config here
        // fills m_data before the coroutine starts, so queued reports can find their entries.
        m_authenticationStage = AuthenticationStage_e.AS_SUCCESS;

        InitAchievments();
        StartProcessPending();
    }

    protected void AuthenticateFailed()
    {
        m_authenticationStage = AuthenticationStage_e.AS_FAIL;
    }

    void InitAchievments()
    {
        // Does nothing if the subclass returns no asset or loading already succeeded;
        // m_bLoadedAchievements is set only through InitAchievementsSucceeded or
        // InitAchievementsFailed.
        TextAsset asset = RetrieveAchievementConfig();
        
        if ( asset != null && !m_bLoadedAchievements )
        {
            int lines = 0;

            string[] items = asset.text.Split('\n');

            char[] trim = new char[] { '\"' };

            foreach (string line in items)
            {
                int eqpos = line.IndexOf('=');

                // Lines without '=' are skipped. Each entry has the form name=externalId;... and
                // only the first ';' field is used.
                if (eqpos >= 0)
                {
                    string namepart = line.Substring(0, eqpos).Trim();
                    string valuepart = line.Substring(eqpos + 1);
                    string[] values = valuepart.Split(';');

                    AchievementData_c entry = new AchievementData_c();

                    // Whitespace is trimmed before quotes, so an external id written as  "abc"
                    // becomes abc.
                    entry.m_achievementExternalId = values[0].Trim().Trim(trim);

                    int dlcAchievementNamePart;

                    // A name that parses as an integer is a DLC entry stored under that number;
                    // any other name must match an AchievementID_e member, or Enum.Parse throws. A
                    // repeated key makes Dictionary.Add throw.
                    if ( Int32.TryParse(namepart, out dlcAchievementNamePart) )
                    {
                        entry.m_achievementInternalId = SocialProfile.AchievementID_e.A_DLC_ACHIEVEMENT;

                        m_data.Add(dlcAchievementNamePart, entry);
                    }
                    else
                    {
                        entry.m_achievementInternalId = (SocialProfile.AchievementID_e)Enum.Parse(typeof(SocialProfile.AchievementID_e), namepart);

                        m_data.Add((int)entry.m_achievementInternalId, entry);
                    }

                    lines++;
                }
            }

            PlatformSpecificInitaliseAchievements();

        }
    }

    protected void InitAchievementsSucceeded()
    {
        m_bLoadedAchievements = true;
    }

    protected void InitAchievementsFailed()
    {
        m_bLoadedAchievements = false;
    }

    protected void Log(string s)
    {
        if ( m_bAchievementDebuggingEnabled )
        {
            DebugOut.Log("Achievement Debugging: " + s);
        }
    }

    public void EarnedAchievementProgress(int achievementId, float progress)
    {
        // Returns at once in the editor, so nothing is recorded or queued there. Ids 1 to 26 only
        // change the log message; progress is sent only if m_data holds the id.
        if ( Application.isEditor )
        {
            return;
        }

        bool awardedSomebody = false;

        if ( achievementId > 0 && achievementId < 27 )
        {
            Log("awarding known achievement: " + achievementId);
        }
        else
        {
            Log("potentially DLC added achievement, awarding if possible.");
        }

        if (m_data.ContainsKey(achievementId))
        {
            awardedSomebody = true;
            // If the platform later reports failure, updateAchievementFailed queues this stored
            // percentage.
            m_data[achievementId].m_completionPercentage = progress;
            PlatformSpecificAwardAchievementProgess(achievementId, progress);
        }

        // in the event we have no id to work with, we have to abort. previously this was securely wrapped up in the achievement id logic. with the addition of 
        // track and now DLC achievements the logic has to explicitly exit here. 
        if (!awardedSomebody)
        {
            Log("Have no valid information to give achievement award with, despite request from game code to report progress.");
        }
    }

    protected void updateAchievementFailed(string achievementId)
    {
        // Finds the first entry whose external id matches and casts its key to the enum; A_MIN
        // remains as the not-found marker. The queued value is the last progress stored in m_data
        // for that key.
        SocialProfile.AchievementID_e achievement = SocialProfile.AchievementID_e.A_MIN;

        foreach ( int key in m_data.Keys )
        {
            if (m_data[key].m_achievementExternalId == achievementId)
            {
                achievement = (SocialProfile.AchievementID_e)key;
                break;
            }
        }

        if (achievement != SocialProfile.AchievementID_e.A_MIN)
        {
            Log("Failed to report progress, adding to pending.");
            AddPending((int)achievement, m_data[(int)achievement].m_completionPercentage);
        }
        else
        {
            DebugOut.LogWarning("invalid achievment id reported: " + achievementId);
        }
    }

    protected void updateAchievementSucceeded(string achievementId)
    {
        // Uses the same lookup as updateAchievementFailed; a match marks the entry as confirmed by
        // the platform.
        SocialProfile.AchievementID_e achievement = SocialProfile.AchievementID_e.A_MIN;

        foreach ( int key in m_data.Keys )
        {
            if (m_data[key].m_achievementExternalId == achievementId)
            {
                achievement = (SocialProfile.AchievementID_e)key;
                break;
            }
        }

        if (achievement != SocialProfile.AchievementID_e.A_MIN)
        {
            m_data[(int)achievement].m_completionAuthenticated = true;
        }
        else
        {
            DebugOut.LogWarning("invalid achievment id reported: " + achievementId);
        }
    }

    void AddPending(int internalId, float progress)
    {
        // Keeps the larger progress for an id that is already queued; for example, 50 queued
        // followed by a failed 30 leaves 50.
        if (m_pendingAchievements.ContainsKey(internalId))
        {
            m_pendingAchievements[internalId] = Math.Max(progress, m_pendingAchievements[internalId]);
        }
        else
        {
            m_pendingAchievements.Add(internalId, progress);
        }
    }

    void StartProcessPending()
    {
        // processorRunning stops a second coroutine from starting if authentication succeeds
        // again.
        if ( !processorRunning )
        {
            Debug.Log("StartProcessPending()");
            processorRunning = true;

            StartCoroutine(ProcessPending());
        }
        else
        {
            Debug.Log("StartProcessPending: process was already running");
        }
    }

    //this runs periodically no matter what. However, if nothing is pending it's as if it does nothing at all. 
    //If something is pending we just wake periodically and check if we've gone online while we were off on our own.
    IEnumerator ProcessPending()
    {
        while ( processorRunning )
        {
            if ( m_authenticationStage == AuthenticationStage_e.AS_SUCCESS && m_pendingAchievements.Count > 0)
            {
                // Copying and then clearing means reports that fail during this pass are queued
                // again in the live dictionary, not in the one being iterated.
                Dictionary<int, float> toProcess = new Dictionary<int, float>(m_pendingAchievements);
                m_pendingAchievements.Clear();
                
                foreach ( int id in toProcess.Keys )
                {
                    EarnedAchievementProgress(id, toProcess[id]);
                }
            }

            // The wait happens on every pass, whether or not anything was sent.
            yield return new WaitForSeconds(m_pendingUpdateDelay);
        }
    }
}
