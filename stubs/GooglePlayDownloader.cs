// Stands in for Unity's "Google Play OBB Downloader" plugin (GooglePlayDownloader), used by DownloadObb in the boot scene.
// This is not an Android device: RunningOnAndroid() is false, so DownloadObb loads GameScene straight away. The path
// calls answer from a folder under persistentDataPath (as the device's Android/obb/<package> folder) and FetchOBB
// downloads nothing: it only records the request in persistentDataPath/services.log.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static bool RunningOnAndroid()
    {
        return false;
    }

    /// <summary>The folder where the expansion files would be.</summary>
    public static string GetExpansionFilePath()
    {
        return Path.Combine(Application.persistentDataPath, "obb");
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return FindObb(expansionFilePath, "main");
    }

    public static string GetPatchOBBPath(string expansionFilePath)
    {
        return FindObb(expansionFilePath, "patch");
    }

    public static void FetchOBB()
    {
        ServiceStandIns.ServiceLog("obb fetch requested: nothing downloaded");
    }

    // main.<version>.<package>.obb or patch.<version>.<package>.obb, null when there is none
    static string FindObb(string expansionFilePath, string kind)
    {
        if (expansionFilePath == null || !Directory.Exists(expansionFilePath))
        {
            return null;
        }
        string[] found = Directory.GetFiles(expansionFilePath, kind + ".*.obb");
        return found.Length > 0 ? found[0] : null;
    }
}
