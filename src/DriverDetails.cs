/*
 * Holds one driver's scene-set setup: identity, car prefab, team, skill traits, image resource
 * paths, career statistics and sponsor bonuses. The image properties call Resources.Load on every
 * read and keep no reference to what they load. Vinyl alone maps its path through QualitySelector
 * and logs a warning when loading fails. Driver number 0 marks the player and -1 the pace car, and
 * Awake reports any other driver that has no team.
 */
using UnityEngine;

public class DriverDetails : MonoBehaviour
{
    public string displayName;
    
    public int driverNumber;
    
    public string vinyl2;
    
    public GameObject carPrefab;
    
    public TeamDetails team;

    // The traits below are in range [0, 1]
    
    // [0] little aggression tuning on [1] high aggression tuning
    public float aggression = 0.5f;
    
    public float abilityOnIntermediate = 0.5f;
    
    public float abilityOnPlate = 0.5f;
    
    public float abilityOnRoad = 0.5f;
    
    public float abilityOnShort = 0.5f;
    
    public float abilityOnSpeedway = 0.5f;

    public string numberTexture2;
    
    public string driverImage2;
    
    public string topDownCarImage;
    
    public string mapIcon;
    
    public int lifetimeStarts;
    
    public int lifetimeSprintCupWins;
    
    public int lifetimePolePositions;
    
    public int lifetimeChampionshipWins;
    
    public int lifetimeLapsLed;
    
    public float lifetimeAverageStart;
    
    public float lifetimeAverageFinish;
    
    public int lifetimeBestFinishPosition = -1;

    public int sponsorPerRaceBonus;
    
    public int sponsorTop10Bonus;

    /// <summary>
    /// Load an vinyl from its textual path
    /// </summary> 
    public static Texture2D LoadVinyl(string vinylPath)
    {
        // A null or empty path returns null at once, with no warning; only a non-empty path that
        // fails to load is logged.
        if(string.IsNullOrEmpty(vinylPath))
        {
            return null;
        }
        
        // The stored path is mapped through QualitySelector.GetVinylPath before loading, so the
        // warning shows both the mapped and the stored path.
        string resources_path = QualitySelector.GetVinylPath(vinylPath);
        // The as-cast gives null both when nothing is found and when the asset is not a Texture2D,
        // and both cases reach the warning.
        Texture2D result = Resources.Load(resources_path) as Texture2D;
        if(result == null)
        {
            DebugOut.LogWarning(string.Format("Could not load vinyl from {0} ({1})", resources_path, vinylPath));
        }
        return result;
    }

    public Texture2D Vinyl
    { 
        get
        {
            return LoadVinyl(vinyl2);
        }
    }

    public Texture2D NumberTexture 
    {
        get
        { 
            // Unlike Vinyl, this loads the stored path as it is, with no quality mapping and no
            // empty check.
            return Resources.Load(numberTexture2) as Texture2D; 
        }
    }

    public Texture2D DriverImage
    {
        get
        {
            return Resources.Load(driverImage2) as Texture2D;
        }
    }
    
    public Texture2D TauntImage
    {
        get
        {
            return Resources.Load(driverImage2) as Texture2D;
        }
    }
       
    public Texture2D TopDownCarImage
    {
        get
        {
            return Resources.Load(topDownCarImage) as Texture2D;
        }
    }
    
    public float AbilityOnTrackType(TrackType trackType)
    {
        // Each listed track type returns its own trait field.
        switch (trackType)
        {
            case TrackType.Intermediate:
                return abilityOnIntermediate;
            case TrackType.Plate:
                return abilityOnPlate;
            case TrackType.Road:
                return abilityOnRoad;
            case TrackType.Short:
                return abilityOnShort;
            case TrackType.Speedway:
                return abilityOnSpeedway;
            default:
                // Track types without a case get 0, the bottom of the trait range.
                return 0;
        }
    }
    
    void Awake()
    {
        // The player and pace car are exempt; a teamless driver is only logged, and stays active.
        if (team == null && !IsPaceCar && !IsPlayer)
        {
            DebugOut.LogError("Driver without a team: " + displayName);
        }
    }

    /// <summary>
    /// Deduce the team that this driver belongs to based on the structure of the scene.
    /// </summary>
    [ContextMenu("DeduceTeam")]
    private void DeduceTeam()
    {
        // Editor menu action that overwrites team with what FindComponentInParents returns for
        // this object.
        this.team = IterationTools.FindComponentInParents<TeamDetails>(this.gameObject);
    }
    
    /// <summary>
    /// The number which means "This is the primary actor/player". Number can
    /// never change.
    /// </summary>
    public const int kPlayerDriverNumber = 0;
    
    /// <summary>
    /// Compared by IsPaceCar, just as kPlayerDriverNumber is compared by IsPlayer.
    /// </summary>
    public const int kPaceCarDriverNumber = -1;

    public bool IsPlayer
    {
        get
        {
            return driverNumber == kPlayerDriverNumber;
        }
    }
    
    public bool IsPaceCar
    {
        get
        {
            return driverNumber == kPaceCarDriverNumber;
        }
    }
    
    public override string ToString()
    {
        // Formats as the name and then the number in brackets, for example "Name (12)".
        return string.Format("{0} ({1})", displayName, driverNumber);
    }
}
