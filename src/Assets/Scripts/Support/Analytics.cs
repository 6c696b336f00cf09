/*
 * Forwards game telemetry to the Google Analytics Android tracker and, when a DeltaDNAInstance
 * exists, to that as well. A single instance is built by the static initializer, and its
 * constructor reaches the tracker through the Unity player's current activity. Every tracker call
 * goes through SendToTracker, so if that lookup fails the tracker calls do nothing while
 * DeltaDNAInstance events still go out.
 */
using UnityEngine;
using System.Collections.Generic;


public class Analytics
{
    /// <summary>
    /// This field initializer runs before the constructor body, so JavaConnection already sees this
    /// value when it calls setDebug.
    /// </summary>
    private bool m_bLoggingEnabled = Game.finalBuild;

    public Analytics()
    {
        JavaConnection();
    }


    public static Analytics S_Instance()
    {
        return s_instance;
    }

    /// <summary>
    /// Created during static initialization; m_gaInstance and m_tracker below have no initializers,
    /// so the values this constructor sets on them are not overwritten afterwards.
    /// </summary>
    private static Analytics s_instance= new Analytics();
    private static AndroidJavaObject m_gaInstance;
    private static AndroidJavaObject m_tracker;
    public enum TrackingEventCategories_e
    {
        TEC_GLOBAL,
        TEC_GAMEPLAY_RACE,
        TEC_GAMEPLAY_INTERSTITAL,
        TEC_GAMEPLAY_OTHER,
        TEC_QUALIFYING,
        TEC_ECONOMY,
        TEC_BUCKS,
        TEC_PURCHASE,

        TEC_MAX
    };
 
    public enum SocialNetwork_e
    {
        Twitter,
        Facebook,
        SN_AnyAvailable,

        SN_MAX
    };

    public enum SocialActions_e
    {
        PostText,
        PostPicture,
        ShareLink,
        LikePage,
        LikePost,

        SA_MAX
    };

    void JavaConnection()
    {
        AndroidJavaClass jcGAInstance = new AndroidJavaClass("com.google.analytics.tracking.android.GoogleAnalytics");
        AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        if (jcGAInstance != null && jcUnityPlayer != null)
        {
            // The current activity is the context handed to the Java getInstance call.
            AndroidJavaObject m_currentActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            if (m_currentActivity != null)
            {
                m_gaInstance = jcGAInstance.CallStatic<AndroidJavaObject>("getInstance", new object[] {m_currentActivity});
            }
        }

        if (m_gaInstance != null)
        {
        	m_gaInstance.Call("setDebug", new object[] { m_bLoggingEnabled });
            // m_tracker stays null if any step above returned nothing, which makes SendToTracker
            // skip every call.
            m_tracker = m_gaInstance.Call<AndroidJavaObject>("getTracker", new object[] { "YOUR_GA_TRACKING_ID" });
        }
    }

    private void SendToTracker(string methodName, object[] args)
    {
        // The tracker is only there when the Google Analytics instance was found (JavaConnection)
        if (m_tracker != null)
        {
            m_tracker.Call(methodName, args);
        }
    }

    /// <summary>
    /// Writes only when m_bLoggingEnabled is set, and that flag comes from Game.finalBuild.
    /// </summary>
    private void log(string s)
    {
        if (m_bLoggingEnabled)
        {
            DebugOut.Log( s );
        }
    }

    public void TrackEvent(TrackingEventCategories_e category, string action, string label, int val)
    {
        log("Tracking Event: Category - " + category.ToString() + " Action - " + action + " Label - " + label + " Val - " + val.ToString());

		// The value is widened and wrapped as a java.lang.Long object; the category goes across as
		// its enum name, for example "TEC_ECONOMY".
		long lVal = (long) val;
		AndroidJavaObject jfLongValue = new AndroidJavaObject("java.lang.Long", lVal);
       	SendToTracker("sendEvent", new object[]{category.ToString(), action, label, jfLongValue});
    }

    public void TrackEvent(TrackingEventCategories_e category, string action, string label, int val,
        string eventName, Dictionary<string,object> eventParams, Dictionary<string,object> customParams = null)
    {
        // The DeltaDNAInstance event is sent only if that instance exists, but the tracker event
        // below is always attempted.
        if (DeltaDNAInstance.S_Instance() != null) 
        {
            DeltaDNAInstance.S_Instance().TriggerEvent(eventName,eventParams,customParams);
        }
        TrackEvent(category,action,label,val);
    }

    public void TrackTimeInterval(TrackingEventCategories_e category, double timeInterval, string name, string label)
    {
        log("Tracking TimeInterval: Category - " + category.ToString() + " timeInterval - " + timeInterval.ToString() + " Name - " + name + " Label - " + label);

        // Converts seconds to whole milliseconds, truncating: 1.25 becomes 1250 and 0.0009 becomes
        // 0.
        long timeMS = (long)(timeInterval*1000);
       	SendToTracker("sendTiming", new object[]{category.ToString(), timeMS, name, label});
    }

    public void StartNewSession(IPlayState state,UserProfile profile,int buildRevision)
    {
        log("Starting new session");

        // The session flag is sent before the DeltaDNAInstance device and game-start events.
        SendToTracker("setStartSession", new object[]{true});

        if (DeltaDNAInstance.S_Instance() != null)
        {
            DeltaDNAInstance.S_Instance().ClientDevice();
            DeltaDNAInstance.S_Instance().GameStarted(DeltaDNAInstance.GetPlayerInfo(),buildRevision);
        }
    }

    public void TrackSocialInteraction(SocialNetwork_e network, SocialActions_e action, string target)
    {
        log("Tracking social interaction: Network - " + network.ToString() + " Action - " + action.ToString() + " Target - " + target);

       	SendToTracker("sendSocial", new object[]{network.ToString(), action.ToString(), target});
        if (DeltaDNAInstance.S_Instance() != null)
        {
            DeltaDNAInstance.S_Instance().TriggerEvent("social",new Dictionary<string,object>{ {"socialType","Post" } }, null);
        }
    }

    public void TrackScreenView(string viewName)
    {
        log("Tracking screen view: "+viewName);

        SendToTracker("sendView", new object[] {viewName});
        if (DeltaDNAInstance.S_Instance() != null)
        {
            // Screen views reach DeltaDNAInstance as a UIInteraction event carrying the view name.
            Dictionary<string,object> eventParams = new Dictionary<string, object>
            {
                {"UIName",viewName},
                {"UIAction","screenView"}
            };
            DeltaDNAInstance.S_Instance().TriggerEvent("UIInteraction",eventParams,null);
        }
    }

    public void TrackPurchase(string sku, string name, float price, string transactionID, string currency)
    {
        log("Tracking purchase: " + sku);

        // Prices go across in millionths, truncated by the long cast, so 2.5 becomes 2500000. The
        // Java class names use slashes, with $ marking nested classes.
        AndroidJavaObject transactionBuilder = new AndroidJavaObject("com/google/analytics/tracking/android/Transaction$Builder", new object[] { transactionID, (long)(price * 1000000) });
        if (transactionBuilder != null)
        {
            // Each builder call returns the builder, so the result is reassigned to keep the chain
            // going; tax and shipping are set to zero.
            transactionBuilder = transactionBuilder.Call<AndroidJavaObject>("setAffiliation", new object[] { "In-App Store"});
            transactionBuilder = transactionBuilder.Call<AndroidJavaObject>("setTotalTaxInMicros", new object[] { 0L });
            transactionBuilder = transactionBuilder.Call<AndroidJavaObject>("setShippingCostInMicros", new object[] { 0L });

            AndroidJavaObject transaction = transactionBuilder.Call<AndroidJavaObject>("build", new object[] { });
            if (transaction != null)
            {
                // Adds one item with quantity 1 at the same price as the transaction total.
                AndroidJavaObject itemBuilder = new AndroidJavaObject("com/google/analytics/tracking/android/Transaction$Item$Builder", new object[] { sku, name, (long)(price * 1000000), 1L });
                if (itemBuilder != null)
                {
                    AndroidJavaObject item = itemBuilder.Call<AndroidJavaObject>("build", new object[] { });
                    if (item != null)
                    {
                        transaction.Call("addItem", new object[] { item });
                    }
                }

                // The transaction is sent even when the item could not be built or added.
                SendToTracker("sendTransaction", new object[] { transaction });
            }
            else
            {
                DebugOut.LogError("Error sending transaction report.");
            }
        }
        else
        {
            DebugOut.LogError("Error sending transaction report.");
        }
    }
}
