using UnityEngine;

/// <summary>
/// Chooses which version of a car's vinyl (livery) texture to load. Cars seen close up in the race shop
/// always use the full-size vinyl (RaceShopCar sets forceHighQualityVinyls while it swaps the car in);
/// elsewhere, devices with a small screen load the reduced copy kept beside it.
/// </summary>
public static class QualitySelector
{
    public static bool forceHighQualityVinyls = false;

    // screens smaller than this (longest side, in pixels) get the reduced vinyls
    const int kMinScreenSizeForHighQuality = 960;
    const string kLowQualitySuffix = "_low";

    public static bool UseHighQualityVinyls
    {
        get { return forceHighQualityVinyls || Mathf.Max(Screen.width, Screen.height) >= kMinScreenSizeForHighQuality; }
    }

    public static string GetVinylPath(string vinylPath)
    {
        if (UseHighQualityVinyls)
        {
            return vinylPath;
        }
        return vinylPath + kLowQualitySuffix;
    }
}
