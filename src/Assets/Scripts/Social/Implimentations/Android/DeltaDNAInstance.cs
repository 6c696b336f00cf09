/*
 * Raises analytics events through DDMonoBehaviour from the deltaDNA namespace. Start registers the
 * singleton and initialises with the development or live key depending on Game.finalBuild. It
 * raises newPlayer on the first run only, guarded by a PlayerPrefs flag, and schedules StartUpload
 * every 30 seconds. Most events carry player context from GetPlayerInfo, which reads the root
 * Game's profile and play state. Pausing runs the quit path, which cancels the timer, raises
 * gameEnded, uploads and calls DD.Cleanup. Resuming calls Start again to reinitialise.
 */
using System;
using System.Collections.Generic;
using deltaDNA;
using UnityEngine;

public class DeltaDNAInstance : DDMonoBehaviour {
    /// <summary>
    /// Seconds between scheduled uploads, used both as the first delay and as the repeat interval.
    /// </summary>
    private const float timeBetweenUploads = 30;
    private static DeltaDNAInstance s_instance;
    /// <summary>
    /// Keeps Start, which also runs on every resume, from scheduling a second repeating upload;
    /// OnApplicationQuit clears it when it cancels the timer.
    /// </summary>
    private bool hasInvoke;
    /// <summary>
    /// Readonly and false, so the verbose debug flags and the log calls guarded by it in this class
    /// are skipped.
    /// </summary>
    private readonly bool enabledLogging = false;
    private bool tokenSent;

    public static DeltaDNAInstance S_Instance()
    {
        return s_instance;
    }

    private void Start()
    {
        s_instance = this;
        string pd = "YOUR_DELTADNA_DEV_KEY";
        string p = "YOUR_DELTADNA_LIVE_KEY";
        string u = "http://etnrcollect.gamesanalytics.net/collect/api";
        string iv = "YOUR_DELTADNA_SECRET";

        // An initialisation exception is logged and swallowed, so the rest of Start still runs.
        try
        {
            if (!Game.finalBuild)
            {
                InitDD(pd, u, iv, null, null);
                if (enabledLogging)
                {
                    //Setting variables for verbose logging if enabled
                    DD.DD_DEBUG = true;
                    DD.DD_DEBUG_EVENT_LOG = true;
                    DD.DD_DEBUG_SERVER_RESPONSE_LOG = true;
                }
            }
            else
            {
                InitDD(p, u, iv, null, null);
            }
        }
        catch (Exception ex)
        {
           DebugOut.LogError("GA Exception: "+ex.GetType() + " : " + ex.Message);
        }
        if (DD.GetPushNotificationToken() == null)
        {
            if (enabledLogging)
            {
                Debug.Log("Requesting Push Notification Token");
            }
        }
        else {
            tokenSent = true;
        }
        // The key persists in PlayerPrefs, so newPlayer is raised only while it is absent; later
        // calls to Start on resume skip this branch.
        if (!PlayerPrefs.HasKey("FirstTime"))
        {
            //First time playing, call new player event
            NewPlayer();
            PlayerPrefs.SetInt("FirstTime",1);
        }

    if (!hasInvoke)
    {
        if (enabledLogging)
        {
            DebugOut.Log("Invoking repeating");
        }
        // The first upload comes after 30 seconds, then one every 30 seconds until
        // OnApplicationQuit cancels it; the method is found by name, so renaming StartUpload
        // breaks the schedule.
        InvokeRepeating("StartUpload", timeBetweenUploads, timeBetweenUploads);
        hasInvoke = true;
    }
        DD.SetPlatform("ANDROID_MOBILE");
        FB.GetDeepLink(DeepLinkClicked);
   }

    public void DeepLinkClicked(FBResult result)
    {
        DebugOut.Log("Deeplink got: "+result.Text);
        // Empty link text raises nothing; otherwise the text goes out as a social event under
        // advertisingIdentifier.
        if (result.Text != string.Empty)
        {
            Dictionary<string, object> eventParams = new Dictionary<string, object>()
            {
                { "socialType", "DEEP_LINK" },
                    { "advertisingIdentifier", result.Text }
                };
            TriggerEvent("social", eventParams,null);
        }
    }

    /// <summary>
    /// Upload errors are logged rather than thrown, so a failing upload does not escape into the
    /// quit sequence that also calls this.
    /// </summary>
    public void StartUpload()
    {
        if (!tokenSent)
        {
            tokenSent = true;
        }
        if (enabledLogging)
        {
            DebugOut.Log("Starting uplaod");
        }
        try {
            Upload();
        }
         catch (Exception ex)
        {
            DebugOut.LogError("GA Exception: "+ex.GetType() + " : " + ex.Message);
        }
    }

    /// <summary>
    /// Goes through the Unity player's current activity into a Java class, so it only works on an
    /// Android device.
    /// </summary>
    public static string GetAcquisitionChannel()
    {
         AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
         AndroidJavaObject m_context = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
         AndroidJavaClass jcReferrerString = new AndroidJavaClass("com.melravia.campaignreciever.CampaignReciever");
         return jcReferrerString.CallStatic<string>("GetReferrerString",new object[]{m_context});
    }

    private void NewPlayer()
   {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        string acq = GetAcquisitionChannel();
        // With an empty channel, newPlayer is raised with an empty parameter set.
        if (acq != string.Empty)
        {
            eventParams.Add("acquisitionChannel", acq);
        }
        DD.TriggerEvent("newPlayer",eventParams,null,null);
    }

    /// <summary>
    /// Returns null when no instance has started or no root Game is found, so callers then pass
    /// null player info.
    /// </summary>
    public static Dictionary<string, object> GetPlayerInfo()
    {
        if (s_instance != null)
        {
            Game game = Game.FindRootGameObject(s_instance.gameObject);
            if (game != null)
            {
                UserProfile profile = game.State.Profile;
                IPlayState state = game.State.PlayState;

                Dictionary<string, object> data= new Dictionary<string, object>();
                data.Add("userLevel",profile.playerLevel);
                data.Add("experience",profile.levelProgress);
                data.Add("eBucks",profile.playerBucks);
                data.Add("energy",profile.energyRemaining);
                string mode = string.Empty;
                // The mode picks the key prefix: season mode gives seasonCredits and seasonWeek
                // plus seasonsPlayed, and otherwise the career or tutorial keys are used.
                if (game.State.InSeasonMode)
                {
                    mode="season";
                    data.Add("seasonsPlayed",state.CurrentSeason);
                }
                else if (game.State.InCareerMode)
                {
                    mode = "career";
                }
                else
                {
                    mode = "tutorial";
                }
                if (state != null)
                {
                    data.Add(mode+"Credits",state.PlayerCredits);
                    data.Add(mode+"Week",state.CurrentWeek);
                }
                return data;
            }
        }
        return null;
    }

    public void ClientDevice()
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("deviceType", "MOBILE_PHONE");
        eventParams.Add("deviceModel", SystemInfo.deviceModel);
        eventParams.Add("manufacturer", "UNKNOWN");
        eventParams.Add("operatingSystem", "ANDROID");
        eventParams.Add("distributionPlatform", "GOOGLE");
        eventParams.Add("deviceName", SystemInfo.deviceName);
        eventParams.Add("operatingSystemVersion", SystemInfo.operatingSystem);
        DD.TriggerEvent("clientDevice",eventParams,null,GetPlayerInfo());
    }

    public void GameStarted(Dictionary<string,object> data, int buildRevision)
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("clientVersion", buildRevision.ToString());
        DD.TriggerEvent("gameStarted",eventParams,null,data);
    }

    public void GameEnded()
    {
        DD.TriggerEvent("gameEnded",null,null,GetPlayerInfo());
    }

    /// <summary>
    /// Pausing runs the full quit path, and resuming reruns Start, which reinitialises and, since
    /// hasInvoke was cleared, schedules uploads again.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (enabledLogging)
            {
                DebugOut.Log("Pausing!");
            }
            OnApplicationQuit();
        }
        else
        {
            if (enabledLogging)
            {
                DebugOut.Log("Unpausing");
            }
            Start();
        }
    }

    public void OnApplicationQuit()
    {
        // Cancelling first keeps the timer from firing after the cleanup below.
        if (hasInvoke)
        {
            CancelInvoke("StartUpload");
            hasInvoke = false;
        }
        if (enabledLogging)
        {
            DebugOut.Log("Application qutting!");
        }
        GameEnded();
        StartUpload();
        DD.Cleanup();
    }

    /// <summary>
    /// Caller details are passed in unchanged, and the player info from GetPlayerInfo goes last; it
    /// may be null.
    /// </summary>
    public void  TriggerEvent(string eventName,Dictionary<string,object> eventDetails,Dictionary<string,object> customDetails)
    {
        DD.TriggerEvent(eventName,eventDetails,customDetails,GetPlayerInfo());
    }
}
