// Stands in for the FreeWheel ad plugin (FreeWheel.Plugin), used by SocialProfile (Initialise) and RaceSummaryScreen
// (Show/Hide of a banner). No network and no ads: the ad server is never contacted; each request is kept in memory
// (Initialised, IsShowing, Shows, for tests) and written as a line to persistentDataPath/services.log.
using System.Collections.Generic;

namespace FreeWheel
{
    public static class Plugin
    {
        static bool s_initialised;
        static bool s_showing;
        static readonly List<string> s_shows = new List<string>();

        static Plugin()
        {
            ServiceStandIns.RegisterReset(delegate
            {
                s_initialised = false;
                s_showing = false;
                s_shows.Clear();
            });
        }

        /// <summary>For tests: whether Initialise has been called.</summary>
        public static bool Initialised
        {
            get { return s_initialised; }
        }

        /// <summary>For tests: whether a banner is up (Show without a Hide since).</summary>
        public static bool IsShowing
        {
            get { return s_showing; }
        }

        /// <summary>For tests: the banner sizes asked for, "WxH", in order.</summary>
        public static IList<string> Shows
        {
            get { return s_shows.AsReadOnly(); }
        }

        public static bool Initialise(string server, int networkId, string profileId, string siteSectionId)
        {
            s_initialised = true;
            ServiceStandIns.ServiceLog("freewheel init: network " + networkId + ", profile " + profileId + ", section " + siteSectionId + " (" + server + " not contacted)");
            return true;
        }

        public static void Show(int width, int height)
        {
            s_showing = true;
            s_shows.Add(width + "x" + height);
            ServiceStandIns.ServiceLog("freewheel show banner: " + width + "x" + height);
        }

        public static void Hide()
        {
            s_showing = false;
            ServiceStandIns.ServiceLog("freewheel hide banner");
        }
    }
}
