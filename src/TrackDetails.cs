using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A track on the calendar: what it is called, the scene that shows it, what kind of track it is, how long its
/// laps take and which areas of the car matter there. Lives under GameData's "Tracks" object; its RaceDetails
/// are children of it.
/// </summary>
public class TrackDetails : MonoBehaviour
{
    public enum WheelPlacement_e
    {
        WP_FRONT_LEFT,
        WP_FRONT_RIGHT,
        WP_BACK_LEFT,
        WP_BACK_RIGHT,
    }

    #region Inspector Members
    public string displayName;

    // Level loaded for the race at this track
    public string sceneName;

    public TrackType trackType = TrackType.Intermediate;

    // String id of the crew chief's advice before the race
    public string preRaceText;

    // Length of a lap in miles
    public float length = 1.5f;

    // Lap times (seconds) of the best and the worst car in the race...
    public float fastestLap = 29.0f;
    public float lowEndLapTime = 31.0f;

    // ... and when qualifying
    public float fastestLapQualifying = 28.5f;
    public float lowEndLapTimeQualifying = 30.5f;

    // Layout of the track (see TrackDefinition for the format)
    public TextAsset TrackDefinition;

    // Paths of the resources for the images of the track
    public string detailsImage2;
    public string mapBackdrop2;
    public string overviewBackdrop2;

    // How much each area of the car counts at this track (taken from this object when not set)
    public ExpectedConfigurationResult areaEffectiveness;
    #endregion

    // An area is recommended by the crew chief when it counts at least this much
    public const float kRecommendedEffectiveness = 0.75f;

    static readonly DriverState.Area[] kAllAreas = { DriverState.Area.TopSpeed, DriverState.Area.Acceleration, DriverState.Area.Grip, DriverState.Area.Braking, DriverState.Area.Durability };

    #region Properties
    public Texture DetailsImage { get { return Resources.Load(detailsImage2) as Texture; } }
    public Texture2D MapBackdrop { get { return Resources.Load(mapBackdrop2) as Texture2D; } }
    public Texture2D OverviewBackdrop { get { return Resources.Load(overviewBackdrop2) as Texture2D; } }

    public float EffectivenessOfArea(DriverState.Area area)
    {
        if (areaEffectiveness == null)
        {
            areaEffectiveness = GetComponent<ExpectedConfigurationResult>();
        }

        if (areaEffectiveness != null)
        {
            return areaEffectiveness.ValueForArea(area);
        }

        return 0.5f;
    }

    public List<DriverState.Area> RecommendedAreas
    {
        get
        {
            List<DriverState.Area> result = new List<DriverState.Area>();
            foreach (DriverState.Area area in kAllAreas)
            {
                if (EffectivenessOfArea(area) >= kRecommendedEffectiveness)
                {
                    result.Add(area);
                }
            }
            return result;
        }
    }
    #endregion

    #region Unity Implementation
    void Awake()
    {
        if (displayName == null || displayName.Length == 0)
        {
            displayName = gameObject.name;
        }
    }
    #endregion
}
