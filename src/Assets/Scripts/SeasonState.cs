/*
 * Holds campaign-mode play state, saved in the key store under the "userprofile.season" prefix
 * with the chosen driver number added to the base PlayState data. Awake loads from
 * Game.DefaultKeyStore. With no version key it initialises defaults, and a stored version below 2
 * is wiped to defaults. Otherwise the base data loads first, then driver_number, and a failed base
 * load also wipes to defaults. Saving writes the version, then the base data, then the driver
 * number. Start is overridden to do nothing, so loading happens only in Awake.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Serialisation class for single paralell universe player state (eg. Campaign mode)
/// </summary>
public class SeasonState : PlayState
{
    private const string kVersionKey = "userprofile.season.version";
    private const int currentVersion = 2;

    /// <summary>
    /// While this is false, only the stored version decides whether a save is wiped.
    /// </summary>
    private readonly bool forceClear = false;

    /// <summary>
    /// -1 means no driver has been chosen; InitialiseFromDefaults restores it.
    /// </summary>
    public int driverNumber = -1;
    /// <summary>
    /// A one-element array holding 0, which DriversToExclude returns as is.
    /// </summary>
    private readonly int[] excludedDrivers = new int[1];

    #region MonoBehaviour
    /// <summary>
    /// Unity callback for script initialization
    /// </summary>
    protected void Awake()
    {
        DebugOut.Log("Loading season state");
        // Load returns false only when the base data fails to load.
        if (!Load(Game.DefaultKeyStore))
        {
            DebugOut.LogWarning("Failed to load career state, wiping to defaults");
            WipeToDefaults();
        }
    }

    /// <summary>
    /// Unity callback for script initialization after all instances have been created
    /// </summary>
    protected override void Start()
    {
        // Nothing to start - season state is loaded on Awake
    }
    #endregion

    //===========================================================
    //					Properties
    //===========================================================

    public override string PrefsKeyPrefix
    {
        get
        {
            return "userprofile.season";
        }
    }

    #region Load and Save Logic
    private bool Load(IPersistentKeyStore keyStore)
    {
        // A missing version key is treated as a first run, not as a failure.
        if (!keyStore.HasKey(kVersionKey))
        {
            DebugOut.Log("No previous season state detected, loading from defaults");
            InitialiseFromDefaults();
            return true;
        }
        return LoadFromPlayerPrefs(keyStore);
    }

    public override void InitialiseFromDefaults()
    {
        base.InitialiseFromDefaults();
        driverNumber = -1;
    }

    protected override bool LoadFromPlayerPrefs(IPersistentKeyStore keyStore)
    {
        Int32 saveVersion = keyStore.GetInt(kVersionKey);
        DebugOut.Log("SeasonState save version " + saveVersion + " found");

        // A stored version of 1 is wiped and reported as success, so Awake does not wipe a second
        // time.
        if (forceClear || saveVersion < currentVersion)
        {
            DebugOut.Log("SeasonState save is old (" + saveVersion + " < " + currentVersion + ") wiping to defaults");
            WipeToDefaults();
            return true;
        }

        if (!base.LoadFromPlayerPrefs(keyStore))
        {
            return false;
        }

        driverNumber = keyStore.GetInt(PrefsKey("driver_number"));
        return true;
    }
    protected override void WriteToPlayerPrefs(IPersistentKeyStore keyStore)
    {
        keyStore.SetInt(kVersionKey, currentVersion);
        base.WriteToPlayerPrefs(keyStore);
        keyStore.SetInt(PrefsKey("driver_number"), driverNumber);
    }
    #endregion

    //===========================================================
    //					Season State
    //===========================================================

    public override IList<int> DriversToExclude
    {
        get
        {
            return excludedDrivers;
        }
    }

    public override int CurrentDriverNumber
    {
        get
        {
            return driverNumber;
        }
    }

    /// <summary>
    /// Only the number is kept; it is written out by the next WriteToPlayerPrefs.
    /// </summary>
    public void SetDriver(DriverDetails driverDetails)
    {
        driverNumber = driverDetails.driverNumber;
    }

    protected override bool RivalriesStartImmediately
    {
        get
        {
            return true;
        }
    }

    protected override void CheckForCreditsAchievement()
    {
    }

    public override string ScreenToFollowRaceSummary
    {
        get
        {
            return "race.results";
        }
    }
}
