// Stands in for the (early) deltaDNA analytics SDK for Unity: namespace deltaDNA with DD, DDMonoBehaviour (base of the
// game's DeltaDNAInstance) and DDProductSet. No network: nothing is sent to the collect URL. Each triggered event is kept
// in memory (DD.RecordedEvents, for tests) and written as a line to persistentDataPath/services.log; Upload() only
// records how many events were waiting. The user id is made once and kept in PlayerPrefs, as the SDK kept its own.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace deltaDNA
{
    public class DD
    {
        const string UserIdKey = "DDSDK_USER_ID";

        public static bool DD_DEBUG;
        public static bool DD_DEBUG_EVENT_LOG;
        public static bool DD_DEBUG_SERVER_RESPONSE_LOG;

        static DD s_instance;
        static string s_platform;
        static readonly List<string> s_events = new List<string>();
        static int s_waitingForUpload;

        static DD()
        {
            ServiceStandIns.RegisterReset(delegate
            {
                s_instance = null;
                s_platform = null;
                s_events.Clear();
                s_waitingForUpload = 0;
            });
        }

        public static DD Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DD();
                }
                return s_instance;
            }
        }

        /// <summary>For tests: the names of the events triggered so far, in order.</summary>
        public static IList<string> RecordedEvents
        {
            get { return s_events.AsReadOnly(); }
        }

        public string GetUserID()
        {
            string userId = PlayerPrefs.GetString(UserIdKey, string.Empty);
            if (string.IsNullOrEmpty(userId))
            {
                userId = Guid.NewGuid().ToString();
                PlayerPrefs.SetString(UserIdKey, userId);
                PlayerPrefs.Save();
            }
            return userId;
        }

        /// <summary>No push notification service here, so there is never a token.</summary>
        public static string GetPushNotificationToken()
        {
            return null;
        }

        public static void SetPlatform(string platform)
        {
            s_platform = platform;
            ServiceStandIns.ServiceLog("deltaDNA platform: " + platform);
        }

        public static void TriggerEvent(string eventName, Dictionary<string, object> eventParams, Dictionary<string, object> customParams, Dictionary<string, object> playerInfo)
        {
            s_events.Add(eventName);
            s_waitingForUpload++;
            ServiceStandIns.ServiceLog("deltaDNA event: " + eventName + " " + ServiceStandIns.Describe(eventParams) +
                                       (customParams != null ? " custom " + ServiceStandIns.Describe(customParams) : string.Empty) +
                                       (playerInfo != null ? " player " + ServiceStandIns.Describe(playerInfo) : string.Empty));
        }

        public static void Cleanup()
        {
            ServiceStandIns.ServiceLog("deltaDNA cleanup");
        }

        internal static void Initialise(string envKey, string collectUrl)
        {
            ServiceStandIns.ServiceLog("deltaDNA init: " + envKey + " (collect " + collectUrl + " not contacted)");
        }

        internal static void Upload()
        {
            ServiceStandIns.ServiceLog("deltaDNA upload: " + s_waitingForUpload + " events" + (s_platform != null ? " from " + s_platform : string.Empty) + ", kept here");
            s_waitingForUpload = 0;
        }
    }

    /// <summary>The SDK's MonoBehaviour base: starts the SDK and uploads what was collected.</summary>
    public class DDMonoBehaviour : MonoBehaviour
    {
        protected void InitDD(string envKey, string collectUrl, string secret, string engageUrl, string userId)
        {
            DD.Initialise(envKey, collectUrl);
        }

        protected void Upload()
        {
            DD.Upload();
        }
    }

    /// <summary>The productsReceived/productsSpent part of a transaction event.</summary>
    public class DDProductSet
    {
        readonly List<object> m_items = new List<object>();
        readonly List<object> m_virtualCurrencies = new List<object>();
        Dictionary<string, object> m_realCurrency;

        public void AddItem(string name, string type, int amount)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["itemName"] = name;
            item["itemType"] = type;
            item["itemAmount"] = amount;
            Dictionary<string, object> wrapper = new Dictionary<string, object>();
            wrapper["item"] = item;
            m_items.Add(wrapper);
        }

        public void AddVirtualCurrency(string name, string type, int amount)
        {
            Dictionary<string, object> currency = new Dictionary<string, object>();
            currency["virtualCurrencyName"] = name;
            currency["virtualCurrencyType"] = type;
            currency["virtualCurrencyAmount"] = amount;
            Dictionary<string, object> wrapper = new Dictionary<string, object>();
            wrapper["virtualCurrency"] = currency;
            m_virtualCurrencies.Add(wrapper);
        }

        public void SetRealCurrency(string type, int amount)
        {
            m_realCurrency = new Dictionary<string, object>();
            m_realCurrency["realCurrencyType"] = type;
            m_realCurrency["realCurrencyAmount"] = amount;
        }

        public Dictionary<string, object> GetAsDict()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (m_items.Count > 0)
            {
                result["items"] = new List<object>(m_items);
            }
            if (m_virtualCurrencies.Count > 0)
            {
                result["virtualCurrencies"] = new List<object>(m_virtualCurrencies);
            }
            if (m_realCurrency != null)
            {
                result["realCurrency"] = new Dictionary<string, object>(m_realCurrency);
            }
            return result;
        }
    }
}
