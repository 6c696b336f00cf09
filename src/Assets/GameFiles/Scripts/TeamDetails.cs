/*
 * Holds a team's inspector-set setup (manufacturer, starting upgrade definitions per part and
 * specialisation, starting training values, logo path) and turns those definitions into zero-based
 * starting levels. InitialLevelForUpgradeSpecialisation maps the specialisation to an array index,
 * picks the part's array or training value, and subtracts one. Drivers are gathered from child
 * objects, and Awake fills in a missing display name.
 */
using UnityEngine;
using System.Collections.Generic;


public class TeamDetails : MonoBehaviour
{
    #region Inspector Members
    public string displayName;
    public Car.Manufacturer manufacturer;

    /// <summary>
    /// Each array holds one definition per specialisation, indexed General 0 and Specialisation1 to
    /// 3 as 1 to 3. The default {1,0,0,0} yields level 0 for General and -1 for the other three.
    /// </summary>
    public int[]    initialEngineUpgrades = new int[4] { 1, 0, 0, 0 };
    public int[]    initialTransmissionUpgrades = new int[4] { 1, 0, 0, 0 };
    public int[]    initialSuspensionUpgrades = new int[4] { 1, 0, 0, 0 };
    public int[]    initialBrakesUpgrades = new int[4] { 1, 0, 0, 0 };
    public int[]    initialAeroUpgrades = new int[4] { 1, 0, 0, 0 };
    public int[]    initialChassisUpgrades = new int[4] { 1, 0, 0, 0 };

    /// <summary>
    /// Training values are single definitions with no specialisation, so the default 1 yields level
    /// 0.
    /// </summary>
    public int      initialTiresTraining = 1;
    public int      initialRefuelTraining = 1;
    public int      initialRepairTraining = 1;

    // Path to the resource to load for the logo (second version as per traditional naming conventions)
    public string logo2;
    #endregion


    #region Properties
    /// <summary>
    /// The resource is loaded again on every read, and the as cast gives null when the asset is not
    /// a Texture2D.
    /// </summary>
    public Texture2D Logo { get { return Resources.Load(logo2) as Texture2D; } }
    /// <summary>
    /// The child search runs on every access; nothing is cached.
    /// </summary>
    public IList<DriverDetails> Drivers { get { return IterationTools.FindInChildren<DriverDetails>(gameObject); } }
    #endregion

    
    #region Private Utility
    int SpecialisationIndex( UpgradeSpecialisation.Type specialisation )
    {
        switch( specialisation )
        {
            // Unlisted specialisation values share the General case and map to index 0.
            default:
            case UpgradeSpecialisation.Type.General:
                return 0;
            case UpgradeSpecialisation.Type.Specialisation1:
                return 1;
            case UpgradeSpecialisation.Type.Specialisation2:
                return 2;
            case UpgradeSpecialisation.Type.Specialisation3:
                return 3;
        }
    }
    /// <summary>
    /// Definitions are one above the level, so 1 becomes level 0 and 0 becomes -1.
    /// </summary>
    int LevelFromDefinition( int definition )
    {
        return definition - 1;
    }

    public int InitialLevelForUpgradeSpecialisation( UpgradeAttributeType part, UpgradeSpecialisation.Type specialisation )
    {
        int specialisationIndex = SpecialisationIndex( specialisation );
        
        switch( part )
        {
            // Unlisted parts fall back to the engine array.
            default:
            case UpgradeAttributeType.Engine:
                return LevelFromDefinition( initialEngineUpgrades[specialisationIndex] );
            case UpgradeAttributeType.Transmission:
                return LevelFromDefinition( initialTransmissionUpgrades[specialisationIndex] );
            case UpgradeAttributeType.Suspension:
                return LevelFromDefinition( initialSuspensionUpgrades[specialisationIndex] );
            case UpgradeAttributeType.Brakes:
                return LevelFromDefinition( initialBrakesUpgrades[specialisationIndex] );
            case UpgradeAttributeType.Aero:
                return LevelFromDefinition( initialAeroUpgrades[specialisationIndex] );
            case UpgradeAttributeType.Chassis:
                return LevelFromDefinition( initialChassisUpgrades[specialisationIndex] );
            
            // Special upgrades do not have multiple specialisations
            case UpgradeAttributeType.TrainingTires:
                // Only index 0 is accepted here, which means General or any unlisted
                // specialisation.
                if( specialisationIndex != 0 )
                    throw new System.ArgumentException( "Invalid specialisation for TrainingTires" );
                return LevelFromDefinition( initialTiresTraining );
            case UpgradeAttributeType.TrainingRefuel:
                if( specialisationIndex != 0 )
                    throw new System.ArgumentException( "Invalid specialisation for TrainingRefuel" );
                return LevelFromDefinition( initialRefuelTraining );
            case UpgradeAttributeType.TrainingRepair:
                if( specialisationIndex != 0 )
                    throw new System.ArgumentException( "Invalid specialisation for TrainingRepair" );
                return LevelFromDefinition( initialRepairTraining );
        }
    }
    #endregion


    #region Unity Implementation
    public void Awake()
    {
        // Both null and empty names are replaced by the GameObject's name.
        if( displayName == null || displayName.Length == 0 )
            displayName = gameObject.name;
    }
    #endregion
}
