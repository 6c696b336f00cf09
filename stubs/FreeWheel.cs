// Stands in for the FreeWheel ad plugin (FreeWheel.Plugin), used by SocialProfile (Initialise) and RaceSummaryScreen
// (Show/Hide of a banner). No network and no ads: the ad server is never contacted; each request is written as a line
// to persistentDataPath/services.log.

namespace FreeWheel
{
    public static class Plugin
    {
        public static bool Initialise(string server, int networkId, string profileId, string siteSectionId)
        {
            ServiceStandIns.ServiceLog("freewheel init: network " + networkId + ", profile " + profileId + ", section " + siteSectionId + " (" + server + " not contacted)");
            return true;
        }

        public static void Show(int width, int height)
        {
            ServiceStandIns.ServiceLog("freewheel show banner: " + width + "x" + height);
        }

        public static void Hide()
        {
            ServiceStandIns.ServiceLog("freewheel hide banner");
        }
    }
}
