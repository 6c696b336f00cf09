/*
 * Holds one driver's (or the pace car's) career, season, upgrade and live race state. It also runs
 * that car's part of the lap-by-lap race simulation. After SetupForRace and StartNewRace,
 * UpdateSimulationProgress is called each tick: it advances currentLap, burns fuel and tires, and
 * hands each line crossing to OnCrossedLine. OnCrossedLine records lap times, counts laps led,
 * takes AI pit decisions and starts pit stops, which then run over later ticks through
 * UpdatePitStop. Random rolls reseed UnityEngine.Random from the weekend seed, driver number and
 * lap, so replaying a race gives the same numbers. Career data is saved apart from in-race data
 * (the ".sim." keys), and the static simulation parameters are shared by every driver.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The state of one driver (and car) of the game, on the DriverManager's driver objects: season and lifetime
/// statistics, the car's upgrades and the crew's training, the sponsor and livery, and everything about the race
/// being run: position on track, lap times, fuel, tyres, damage, strategy, pit orders and pit stops, cautions and
/// qualifying. Saved with the play state's key store (SaveToPrefs / SaveSimStateToPrefs).
/// </summary>
public class DriverState : MonoBehaviour
{
    #region Types
    // The driver's orders, one of each group (fuel, tires, aggression)
    [Flags]
    public enum Strategy
    {
        None = 0,

        /// <summary>
        /// Each group of three bits is one exclusive choice, kept that way by SetFuelStrategy and
        /// its siblings. Step maps Save to -1, Normal to 0 and Use to +1. The bit values are saved
        /// as an int in SaveSimStateToPrefs, so moving a bit changes the meaning of saved races.
        /// </summary>
        FuelSave = 1 << 0,
        FuelNormal = 1 << 1,
        FuelUse = 1 << 2,

        /// <summary>
        /// TiresSave/TiresUse give TiresStep -1/+1, which scales tire wear by s_tiresStrategySpread
        /// and the lap time by s_pacePerStrategyStep.
        /// </summary>
        TiresSave = 1 << 3,
        TiresNormal = 1 << 4,
        TiresUse = 1 << 5,

        /// <summary>
        /// AggressionLow/High give AggressionStep -1/+1; it changes pace and also the wear of both
        /// fuel and tires (s_aggressionWearSpread). Pushing is true only for AggressionHigh.
        /// </summary>
        AggressionLow = 1 << 6,
        AggressionNormal = 1 << 7,
        AggressionHigh = 1 << 8,
    }

    // What the crew does at the next pit stop, one of each group (fuel, repair, tires), and whether to pit
    [Flags]
    public enum PitOrders
    {
        /// <summary>
        /// None is the absence of every bit; PitOrdersInclude returns false for a None query, so it
        /// can't be used to test for "no orders".
        /// </summary>
        None = 0,

        /// <summary>
        /// The *None members of each group are real bits, so "no fuel" is still an explicit choice
        /// in its group; FuelOrdered only looks at FuelFull and FuelSplash.
        /// </summary>
        FuelNone = 1 << 0,
        FuelSplash = 1 << 1,
        FuelFull = 1 << 2,

        RepairNone = 1 << 3,
        RepairBasic = 1 << 4,
        RepairFull = 1 << 5,

        /// <summary>
        /// Tires2Left and Tires2Right make DoPitStop replace only that side's front and back tires,
        /// while TiresAll replaces all four.
        /// </summary>
        TiresNone = 1 << 6,
        TiresAll = 1 << 7,
        Tires2Left = 1 << 8,
        Tires2Right = 1 << 9,

        /// <summary>
        /// This is the order to pit, not a service item. OrderToPit sets it, ClearOrderToPit clears
        /// it, and each completed stop and SetDNF clear it again.
        /// </summary>
        PitAsSoonAsPossible = 1 << 10,
    }

    /// <summary>
    /// The reason is saved as an int, so the member order must stay fixed. The forced reasons come
    /// from UpdateSimulationProgress when fuel hits zero or a tire falls below
    /// kCriticalTiresIntegrity; each finished stop sets Voluntary again.
    /// </summary>
    public enum PitReason
    {
        PR_Voluntary,
        PR_ForcedFuel,
        PR_ForcedTyres,
    }

    // Areas of the car's performance that the upgrades improve
    public enum Area
    {
        /// <summary>
        /// UpgradePerformance walks these through kAllAreas and weights each one by the track's
        /// effectiveness for it; TitleForArea turns a name into a string key.
        /// </summary>
        TopSpeed,
        Acceleration,
        Grip,
        Braking,
        Durability,
    }

    /// <summary>
    /// Saved as an int in SaveToPrefs, so reordering members would change the meaning of saved
    /// careers. ParticipatingInChase is true only for the four in-Chase values.
    /// </summary>
    public enum ChaseEligibility
    {
        NotEligible,

        // before the Chase (2013 rules)
        Qualified,
        Wildcard,

        // before the Chase (2014 rules)
        QualifiedDueToWins,
        QualifiedDueToPoints,

        // in the Chase
        LockedIn,
        ContendingRound,
        ThroughToNextRound,
        InDangerOfElimination,
    }
    #endregion

    #region Constants
    // The part that the player must buy (and equip) first in the career
    public static readonly UpgradeAttributeType kInitialUpgradeAttribute = UpgradeAttributeType.Engine;
    /// <summary>
    /// InitialUpgradePurchased and InitialUpgradeEquipped test this specialisation on the
    /// kInitialUpgradeAttribute part.
    /// </summary>
    public static readonly UpgradeSpecialisation.Type kInitialUpgradeSpecialisation = UpgradeSpecialisation.Type.Specialisation2;

    /// <summary>
    /// The fixed set of areas summed by UpgradePerformance; each entry gets the same weight when no
    /// track is given.
    /// </summary>
    static readonly Area[] kAllAreas = { Area.TopSpeed, Area.Acceleration, Area.Grip, Area.Braking, Area.Durability };

    /// <summary>
    /// Order of the driver's attribute array, and so of saving, analytics keys and
    /// GetCurrentlySelectedSpecialsiations. BuildAttributes skips any type the driver manager has
    /// no attribute for.
    /// </summary>
    static readonly UpgradeAttributeType[] kAttributeTypes =
    {
        UpgradeAttributeType.Engine,
        UpgradeAttributeType.Transmission,
        UpgradeAttributeType.Suspension,
        UpgradeAttributeType.Brakes,
        UpgradeAttributeType.Aero,
        UpgradeAttributeType.Chassis,
        UpgradeAttributeType.TrainingTires,
        UpgradeAttributeType.TrainingRefuel,
        UpgradeAttributeType.TrainingRepair,
    };

    /// <summary>
    /// Group masks for the Set*Strategy methods. For example, SetFuelStrategy(FuelUse) on the
    /// default keeps TiresNormal|AggressionNormal and replaces FuelNormal with FuelUse.
    /// </summary>
    const Strategy kFuelStrategies = Strategy.FuelSave | Strategy.FuelNormal | Strategy.FuelUse;
    const Strategy kTiresStrategies = Strategy.TiresSave | Strategy.TiresNormal | Strategy.TiresUse;
    const Strategy kAggressionStrategies = Strategy.AggressionLow | Strategy.AggressionNormal | Strategy.AggressionHigh;
    /// <summary>
    /// All three steps are zero here, so pace and the wear factors are exactly 1.
    /// </summary>
    const Strategy kDefaultStrategy = Strategy.FuelNormal | Strategy.TiresNormal | Strategy.AggressionNormal;

    /// <summary>
    /// Group masks for the SetPit*Order methods, which clear one group and OR in the new choice.
    /// </summary>
    const PitOrders kFuelOrders = PitOrders.FuelNone | PitOrders.FuelSplash | PitOrders.FuelFull;
    const PitOrders kRepairOrders = PitOrders.RepairNone | PitOrders.RepairBasic | PitOrders.RepairFull;
    const PitOrders kTiresOrders = PitOrders.TiresNone | PitOrders.TiresAll | PitOrders.Tires2Left | PitOrders.Tires2Right;
    /// <summary>
    /// Full fuel and all four tires with no repair, so RepairOrdered is false until a repair is
    /// chosen; ResetRaceState restores this at every race start.
    /// </summary>
    const PitOrders kDefaultPitOrders = PitOrders.FuelFull | PitOrders.TiresAll | PitOrders.RepairNone;

    // Gap between cars lined up (start, cautions), in laps
    const float kCarSeparationDistance = 0.004f;

    // Lap time under caution, as a multiple of the slowest racing lap of the track
    const float kCautionLapTimeFactor = 1.6f;
    // Fuel and tires are used this much slower under caution
    const float kCautionUseFactor = 0.3f;

    // Random spread of a racing lap time, as a proportion
    const float kLapTimeVariation = 0.004f;
    // Lap time lost on fully worn tires / a wrecked car, as a proportion
    const float kWornTiresPenalty = 0.04f;
    /// <summary>
    /// Multiplies the lap time by 1 + (1 - carIntegrity/100) * 0.05; at integrity 60 that is 1.02,
    /// and a wrecked car (0) is 5% slower.
    /// </summary>
    const float kDamagePenalty = 0.05f;
    // Lap time gained while drafting, as a proportion
    const float kDraftBonus = 0.01f;
    // Speed of a car out of fuel being towed back to the pits, as a proportion of its racing speed
    const float kTowingSpeedFactor = 0.25f;

    // Pit road: its length in laps and the time to drive it (on top of the stop itself)
    const float kPitLaneLapProportion = 0.05f;
    /// <summary>
    /// Added to the crew's rolled stop time to give pitTimeTotal. Over that whole time the car
    /// moves kPitLaneLapProportion of a lap along the track.
    /// </summary>
    const float kPitLaneDriveTime = 15.0f;
    // Time lost for each mistake of the pit crew
    const float kPitMistakePenalty = 1.0f;

    // AI: when to pit under green and under caution
    const float kAIPitFuelThreshold = 12.0f;
    /// <summary>
    /// Green-flag AI pit triggers: fuel in percent, the lowest tire in percent
    /// (LowestWheelIntegrity) and CarDamage in whole points.
    /// </summary>
    const float kAIPitTiresThreshold = 25.0f;
    const float kAIPitDamageThreshold = 40.0f;
    /// <summary>
    /// Caution triggers are looser for fuel and tires and stricter for damage, so an AI car pits
    /// under caution far more readily (for example, at 59% fuel).
    /// </summary>
    const float kAICautionPitFuelThreshold = 60.0f;
    const float kAICautionPitTiresThreshold = 70.0f;
    const float kAICautionPitDamageThreshold = 10.0f;

    // Tires this worn force a stop
    const float kCriticalTiresIntegrity = 5.0f;
    // The engine suffers below this integrity
    const float kEngineDamageIntegrity = 50.0f;

    /// <summary>
    /// Qualifying progress, saved as an int: Not -&gt; Qualifying -&gt; Lap1Complete -&gt;
    /// Qualified through the Mark* methods. GenerateQualifyingTime jumps straight to Qualified.
    /// </summary>
    const int kNotQualifying = 0;
    const int kQualifying = 1;
    const int kQualifyingLap1Complete = 2;
    const int kQualified = 3;
    #endregion

    #region Simulation parameters (server data)
    // Fuel used per second of racing, as a proportion of a full tank, and how much more (less) the fuel
    // strategies Use (Save) use, as a proportion
    static float s_fuelUsePerSecond = 0.001f;
    /// <summary>
    /// Static and shared by every driver, so ParseSimulationParameters changes the simulation for
    /// all of them at once. With 0.25, FuelUse (step +1) burns 1.25 times the base rate and
    /// FuelSave burns 0.75 times.
    /// </summary>
    static float s_fuelStrategySpread = 0.25f;
    // Tire wear per second of racing, as a proportion of a new tire, and the spread of the tire strategies
    static float s_tiresWearPerSecond = 0.001f;
    /// <summary>
    /// Same scheme as the fuel spread, applied to TiresStep in UseFuelAndTires.
    /// </summary>
    static float s_tiresStrategySpread = 0.25f;
    // Lap time gained (lost) per step of pushing (saving) in each of the three strategies, as a proportion, and
    // how much more (less) fuel and tires high (low) aggression uses, as a proportion
    static float s_pacePerStrategyStep = 0.010f;
    /// <summary>
    /// Added to both the fuel and the tire factor per AggressionStep. For example, FuelUse with
    /// AggressionHigh gives a fuel factor of 1 + 0.25 + 0.25 = 1.5.
    /// </summary>
    static float s_aggressionWearSpread = 0.25f;

    /// <summary>
    /// The server's simulation parameters: six numbers separated by ';', in the order
    ///   fuelUsePerSecond;fuelStrategySpread;tiresWearPerSecond;tiresStrategySpread;pacePerStrategyStep;aggressionWearSpread
    /// (ServerListener's default is "0.001;0.25;0.001;0.25;0.010;0.25"). Missing or bad values keep the current ones.
    /// </summary>
    public static void ParseSimulationParameters(string data)
    {
        // Returns without logging, so every parameter keeps its current value.
        if (data == null || data == string.Empty)
        {
            return;
        }

        // Fields are matched by position. Fields after the sixth are ignored, and an empty field
        // (as in "0.001;;0.001") fails to parse, so that one parameter logs a warning and is kept.
        string[] values = data.Split(';');
        // Each call is independent, so one bad field does not stop the ones after it from being
        // applied.
        ParseParameter(values, 0, ref s_fuelUsePerSecond);
        ParseParameter(values, 1, ref s_fuelStrategySpread);
        ParseParameter(values, 2, ref s_tiresWearPerSecond);
        ParseParameter(values, 3, ref s_tiresStrategySpread);
        ParseParameter(values, 4, ref s_pacePerStrategyStep);
        ParseParameter(values, 5, ref s_aggressionWearSpread);
    }

    /// <summary>
    /// Writes through ref only on success. Otherwise it logs the index and the value being kept.
    /// </summary>
    static void ParseParameter(string[] values, int index, ref float parameter)
    {
        float value;
        // InvariantCulture makes '.' the decimal separator whatever the device locale; without it,
        // "0.25" could fail or be misread on locales that use a comma. NumberStyles.Float also
        // accepts a sign and an exponent.
        if (index < values.Length && float.TryParse(values[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            parameter = value;
        }
        else
        {
            DebugOut.LogWarning(string.Format("Simulation parameter {0} missing or bad, keeping {1}", index, parameter));
        }
    }
    #endregion

    #region Inspector Members
    /// <summary>
    /// May be null. Many members then fall back: the car counts as the pace car, DriverNumber is
    /// kPaceCarDriverNumber and ability is 0.5.
    /// </summary>
    public DriverDetails details;
    #endregion

    #region Career
    /// <summary>
    /// When not empty, this name wins over details.displayName in DisplayName. Reset fills it for
    /// AI drivers and leaves it empty for the player.
    /// </summary>
    public string careerName;
    public string careerTeamName;
    public string sponsor;
    /// <summary>
    /// Unknown means "use the team's manufacturer" in the Manufacturer property.
    /// </summary>
    public Car.Manufacturer manufacturer = Car.Manufacturer.Unknown;

    // Whether the driver takes part in the races of the current play mode
    public bool driving = true;

    /// <summary>
    /// Not saved by SaveToPrefs. LoadFromPrefs keeps its value across the Reset it may do, and
    /// SetupPlayerDriver is what sets it.
    /// </summary>
    public bool PlayerControlled { get; set; }
    #endregion

    #region Season statistics
    /// <summary>
    /// Season points are split again into nonChasePoints and chasePoints by whether the race's
    /// chaseRound is above zero.
    /// </summary>
    public int seasonPoints;
    public int nonChasePoints;
    public int chasePoints;
    public int seasonWins;
    public int seasonPoles;
    public int seasonLapsLed;
    public int seasonRacesRan;
    /// <summary>
    /// -1 means unranked; UpdateSeasonRanking sets it to a 0-based index, or to -1 for drivers not
    /// racing.
    /// </summary>
    public int seasonRank = -1;
    public int seasonPointsBehindLeader;
    /// <summary>
    /// 0-based best finish, with -1 meaning no race finished yet; CompareOnSeasonPoints sorts -1
    /// last on a tie.
    /// </summary>
    public int seasonBestFinishPosition = -1;
    /// <summary>
    /// Running sums of 0-based positions, divided by seasonRacesRan for the season averages.
    /// </summary>
    public int seasonTotalStartPositions;
    public int seasonTotalFinishPositions;

    public ChaseEligibility chaseEligibility = ChaseEligibility.NotEligible;
    /// <summary>
    /// Incremented only for wins in races with chaseRound above zero.
    /// </summary>
    public int chaseRoundWins;

    // The last race
    public int pointsThisRace;
    /// <summary>
    /// -1 means there is no last race; UpdateSeasonStatsAfterRace overwrites these four fields
    /// after each race.
    /// </summary>
    public int standingInLastRace = -1;
    public int startPositionInLastRace = -1;
    public int lapsLedInLastRace;
    /// <summary>
    /// Copied from seasonRank before the ranking is refreshed, which lets deltaRankFromLastRace
    /// show the move.
    /// </summary>
    public int seasonRankBeforeLastRace = -1;
    #endregion

    #region Lifetime statistics
    public int lifetimeStarts;
    public int lifetimeSprintCupWins;
    public int lifetimeChampionshipWins;
    public int lifetimePoles;
    #endregion

    #region Race
    /// <summary>
    /// Null outside a race weekend. Lap time, caution and oval code then fall back to defaults or
    /// treat the track as an oval.
    /// </summary>
    public RaceDetails m_raceDetails;

    /// <summary>
    /// 0-based, so 0 is the leader. It decides laps led, wins, the sponsor's top-10 bonus and prize
    /// money.
    /// </summary>
    public int racePosition;
    public int previousRacePosition;
    public int startPosition;
    /// <summary>
    /// Saved and loaded with the race state.
    /// </summary>
    public int pitBox;
    public int cachedPitLane;

    // Laps completed, with the proportion of the current lap
    public float currentLap;
    // The time this lap takes, and the best lap of the race
    public float m_currentLapTime;
    /// <summary>
    /// Seeded with the first generated lap time at StartNewRace. After that only a clean, completed
    /// lap can lower it (OnCrossedLine).
    /// </summary>
    public float m_bestLapTime;
    // Lap time on the day, before strategy, wear and damage
    public float m_baseLapTime;
    // Offset to the expected performance for this race weekend (tuning and action results for the player)
    public float m_raceDayForm;

    /// <summary>
    /// False after SetDNF; UpdateSimulationProgress then leaves the car where it is.
    /// </summary>
    public bool stillRunning = true;
    /// <summary>
    /// Counted in whole laps, one per line crossing while leading, then floored into lapsLed for
    /// points.
    /// </summary>
    public float lapsAsLeader;

    /// <summary>
    /// Percent of a full tank, 0..100.
    /// </summary>
    public float fuelRemaining = 100.0f;
    /// <summary>
    /// Percent, 0..100; CarDamage is its complement, rounded.
    /// </summary>
    public float carIntegrity = 100.0f;
    /// <summary>
    /// Four entries, one per wheel, each 0..1 (1 is new), indexed by TrackDetails.WheelPlacement_e;
    /// LowestWheelIntegrity converts them to percent.
    /// </summary>
    private float[] wheelIntegrity = { 1.0f, 1.0f, 1.0f, 1.0f };

    /// <summary>
    /// For AI drivers SetupForRace picks it from the driver's character, and ResetRaceState only
    /// restores the default for the player.
    /// </summary>
    private Strategy strategy = kDefaultStrategy;
    private PitOrders pitOrders = kDefaultPitOrders;
    public PitReason pitReason = PitReason.PR_Voluntary;

    /// <summary>
    /// Each flag stops that resource from being used and also drops it from the stop's work.
    /// ResetRaceState clears them, so SetupCheats must run after StartNewRace.
    /// </summary>
    public bool unlimitedDamage;
    public bool unlimitedFuel;
    public bool unlimitedTyres;

    // Pitting
    public bool m_pitting;
    /// <summary>
    /// Share (0..1) of pitTimeTotal that has passed. It places the car along the pit lane and is
    /// kept across cautions.
    /// </summary>
    public float m_pitLaneProgress;
    /// <summary>
    /// currentLap when the stop began. BeginCaution and EndCaution shift it so the car stays at the
    /// same point in the pit lane when the field is re-placed.
    /// </summary>
    private float pitEntryLap;
    private float pitTimeElapsed;
    private float pitTimeTotal;
    /// <summary>
    /// Guards DoPitStop so the crew's work happens once per stop even if it is called again.
    /// </summary>
    private bool pitServiceDone;
    /// <summary>
    /// Rolled once at StartPitStop from the crew's training; the pit lane drive time is not part of
    /// it.
    /// </summary>
    private float actualPitTime;
    private int pitStopCount;
    /// <summary>
    /// Sum of actualPitTime over finished stops, used with pitStopCount for AveragePitTime.
    /// </summary>
    private float totalPitTime;
    /// <summary>
    /// While set, the car runs at kTowingSpeedFactor of its speed and laps are not clean.
    /// </summary>
    private bool towingBackToPits;

    // Cautions
    public bool m_cautionActive;
    /// <summary>
    /// A car with this set is never waved around by ConsiderWaveAround.
    /// </summary>
    public bool m_luckyDog;
    public bool m_waveAround;
    /// <summary>
    /// Set when a stop starts under caution and cleared by EndCaution.
    /// </summary>
    public bool m_pittedDuringCaution;
    public bool wantsToPitDuringCaution;
    /// <summary>
    /// Whole laps behind the leader, floored (see CalculateLapsDown).
    /// </summary>
    private float lapsDown;
    /// <summary>
    /// Makes sure the caution pit decision is taken once per caution; BeginCaution and EndCaution
    /// clear it.
    /// </summary>
    private bool cautionPitDecisionTaken;
    /// <summary>
    /// Set when the player's car stops at the line to wait for the pit choice. The next
    /// UpdateSimulationProgress acts on the result.
    /// </summary>
    private bool waitingAtCautionPitDecision;

    // Drafting
    public DriverState m_draftBuddy;
    /// <summary>
    /// The driver number stands in for the buddy in saves, because the object reference cannot be
    /// stored.
    /// </summary>
    public int m_draftBuddyNumber;
    /// <summary>
    /// Counts down by one at each line crossing; Drafting is true while it is above zero.
    /// </summary>
    private float draftLapsRemaining;

    // Time spent on the current lap, and whether it is a clean racing lap (for the best lap)
    private float currentLapElapsed;
    /// <summary>
    /// A lap counts for m_bestLapTime only if it began under green, not towing, and nothing (stop,
    /// caution, line-up) cleared this flag during it.
    /// </summary>
    private bool currentLapIsClean;

    // Qualifying
    public float qualifyingLap1;
    /// <summary>
    /// BestQualifyingLap takes the smaller of the two laps.
    /// </summary>
    public float qualifyingLap2;
    /// <summary>
    /// The index this driver got in OrderDriversForQualification's shuffled list.
    /// </summary>
    public int qualifyingOrder;
    private int qualifyingState = kNotQualifying;
    #endregion

    #region Upgrades
    /// <summary>
    /// Filled lazily by Manager, or directly by SetupPlayerDriver.
    /// </summary>
    private DriverManager driverManager;
    /// <summary>
    /// Built lazily on first use through the Attributes property, then kept; Reset only re-levels
    /// it once it exists.
    /// </summary>
    private UpgradeAttributeState[] attributes;
    /// <summary>
    /// Upgrades finished but not yet shown, as (attribute, specialisation) pairs. Saved as a string
    /// so they can still be shown after a restart.
    /// </summary>
    private List<KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>> recentlyCompletedUpgrades = new List<KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>>();
    #endregion

    #region Livery
    /// <summary>
    /// Filled by CachePrefabAndSponsor. Reset and LoadFromPrefs clear hasCachedLivery, so the
    /// getters use the details again until the next recache.
    /// </summary>
    private GameObject cachedPrefab;
    private Texture2D cachedVinyl;
    private bool hasCachedLivery;
    #endregion

    #region Identity
    /// <summary>
    /// Also builds every save key and random seed of this driver, so two drivers with the same
    /// number would share keys and rolls.
    /// </summary>
    public int DriverNumber
    {
        get { return details != null ? details.driverNumber : DriverDetails.kPaceCarDriverNumber; }
    }

    /// <summary>
    /// A driver with no details is treated as the pace car.
    /// </summary>
    bool IsPaceCar
    {
        get { return details == null || details.IsPaceCar; }
    }

    /// <summary>
    /// Falls back from the career name to the data's display name, and then to the GameObject's
    /// name.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (!string.IsNullOrEmpty(careerName))
            {
                return careerName;
            }
            return details != null ? details.displayName : name;
        }
    }

    /// <summary>
    /// The driver's own choice wins; otherwise the team's manufacturer; otherwise Unknown.
    /// </summary>
    public Car.Manufacturer Manufacturer
    {
        get
        {
            if (manufacturer != Car.Manufacturer.Unknown)
            {
                return manufacturer;
            }
            if (details != null && details.team != null)
            {
                return details.team.manufacturer;
            }
            return Car.Manufacturer.Unknown;
        }
    }

    /// <summary>
    /// racePosition is 0-based, so +1 prints the leader as "P1".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0} (#{1}, P{2}, lap {3:0.000})", DisplayName, DriverNumber, racePosition + 1, currentLap);
    }
    #endregion

    #region Livery
    /// <summary>
    /// Chooses the car model and sponsor vinyl once, so CarPrefab and Vinyl need no lookups each
    /// time. An AI driver with no sponsor keeps its own prefab. The player, or a driver with a
    /// sponsor, gets the manufacturer's prefab, falling back to the details' prefab if none is
    /// found.
    /// </summary>
    public void CachePrefabAndSponsor(CarPrefabManager carPrefabManager)
    {
        // Cleared first so nothing from an earlier cache survives a failed lookup.
        cachedPrefab = null;
        cachedVinyl = null;

        if (details != null && details.carPrefab != null && !PlayerControlled && string.IsNullOrEmpty(sponsor))
        {
            cachedPrefab = details.carPrefab;
        }
        else if (carPrefabManager != null)
        {
            cachedPrefab = carPrefabManager.PrefabForManufacturer(Manufacturer);
        }
        if (cachedPrefab == null && details != null)
        {
            cachedPrefab = details.carPrefab;
        }

        // A sponsor that the manager can find gives its vinyl for the current manufacturer;
        // otherwise the driver's own vinyl is used.
        SponsorDetails sponsorDetails = carPrefabManager != null ? carPrefabManager.FindSponsor(sponsor) : null;
        if (sponsorDetails != null)
        {
            cachedVinyl = sponsorDetails.VinylForManufacturer(Manufacturer);
        }
        else if (details != null)
        {
            cachedVinyl = details.Vinyl;
        }

        // Once set, Vinyl returns the cached vinyl even when that is null, while CarPrefab still
        // falls back to details.carPrefab.
        hasCachedLivery = true;
    }

    public GameObject CarPrefab
    {
        get
        {
            if (hasCachedLivery && cachedPrefab != null)
            {
                return cachedPrefab;
            }
            return details != null ? details.carPrefab : null;
        }
    }

    public Texture2D Vinyl
    {
        get
        {
            if (hasCachedLivery)
            {
                return cachedVinyl;
            }
            return details != null ? details.Vinyl : null;
        }
    }

    /// <summary>
    /// The per-race bonus plus the top-10 bonus when racePosition is 0..9. For example, with 100
    /// per race and 50 for a top 10, position 9 (tenth) earns 150 and position 10 earns 100.
    /// Without a found sponsor, the details' own bonuses apply.
    /// </summary>
    public int SponsorBonus(CarPrefabManager carPrefabManager)
    {
        SponsorDetails sponsorDetails = carPrefabManager != null ? carPrefabManager.FindSponsor(sponsor) : null;

        int perRace = 0;
        int top10 = 0;
        if (sponsorDetails != null)
        {
            perRace = sponsorDetails.perRaceBonus;
            top10 = sponsorDetails.top10Bonus;
        }
        else if (details != null)
        {
            perRace = details.sponsorPerRaceBonus;
            top10 = details.sponsorTop10Bonus;
        }

        return perRace + (racePosition < 10 ? top10 : 0);
    }
    #endregion

    #region Upgrades
    /// <summary>
    /// Looks in the parent objects first, then in the whole scene. A found manager is cached; if
    /// none is found, the search runs again on the next call.
    /// </summary>
    DriverManager Manager
    {
        get
        {
            if (driverManager == null)
            {
                driverManager = IterationTools.FindComponentInParents<DriverManager>(gameObject);
            }
            if (driverManager == null)
            {
                driverManager = UnityEngine.Object.FindObjectOfType(typeof(DriverManager)) as DriverManager;
            }
            return driverManager;
        }
    }

    /// <summary>
    /// Builds the array on first access, so code run before a manager exists still gets a (possibly
    /// empty) array.
    /// </summary>
    UpgradeAttributeState[] Attributes
    {
        get
        {
            if (attributes == null)
            {
                BuildAttributes();
            }
            return attributes;
        }
    }

    // One state for each of the driver manager's attributes, at the levels the driver starts with
    void BuildAttributes()
    {
        // With no manager the result is an empty, non-null array, and the lazy getter does not
        // rebuild it later; Reset also only re-levels an existing array.
        List<UpgradeAttributeState> states = new List<UpgradeAttributeState>();
        DriverManager manager = Manager;
        if (manager != null)
        {
            foreach (UpgradeAttributeType type in kAttributeTypes)
            {
                UpgradeAttribute attribute = manager.AttributeForType(type);
                if (attribute != null)
                {
                    states.Add(new UpgradeAttributeState(attribute));
                }
            }
        }
        attributes = states.ToArray();
        // Must come after the field is assigned, because the reset walks the field itself.
        ResetAttributesToInitialLevels();
    }

    /// <summary>
    /// Returns a new list each call holding only the non-training parts; callers may change it
    /// without touching the stored array.
    /// </summary>
    List<UpgradeAttributeState> CarAttributes
    {
        get
        {
            List<UpgradeAttributeState> result = new List<UpgradeAttributeState>();
            foreach (UpgradeAttributeState attribute in Attributes)
            {
                if (!attribute.IsTraining)
                {
                    result.Add(attribute);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The crew training entries (tires, refuel, repair) that drive pit stop time, mistakes and
    /// efficiency.
    /// </summary>
    List<UpgradeAttributeState> TrainingAttributes
    {
        get
        {
            List<UpgradeAttributeState> result = new List<UpgradeAttributeState>();
            foreach (UpgradeAttributeState attribute in Attributes)
            {
                if (attribute.IsTraining)
                {
                    result.Add(attribute);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// With a team, each attribute starts at the team's initial levels. Without one it is locked
    /// with nothing being upgraded. In both cases General is selected again.
    /// </summary>
    void ResetAttributesToInitialLevels()
    {
        foreach (UpgradeAttributeState attribute in attributes)
        {
            if (details != null && details.team != null)
            {
                attribute.ResetToInitialLevels(details.team);
            }
            else
            {
                attribute.ResetToLocked();
                attribute.currentlyUpgrading = UpgradeSpecialisation.Type.None;
            }
            attribute.lastSelectedSpecialisation = UpgradeSpecialisation.Type.General;
        }
    }

    /// <summary>
    /// Linear search; returns null when the manager had no attribute of that type.
    /// </summary>
    public UpgradeAttributeState AttributeWithType(UpgradeAttributeType type)
    {
        foreach (UpgradeAttributeState attribute in Attributes)
        {
            if (attribute.attributeType == type)
            {
                return attribute;
            }
        }
        return null;
    }

    /// <summary>
    /// The crew's training level is the General specialisation's level, clamped to
    /// 0..kMaxSpecialisationLevel; a missing attribute counts as level 0.
    /// </summary>
    int TrainingLevel(UpgradeAttributeType type)
    {
        UpgradeAttributeState attribute = AttributeWithType(type);
        if (attribute == null)
        {
            return 0;
        }
        return Mathf.Clamp(attribute.LevelForSpecialisation(UpgradeSpecialisation.Type.General), 0, UpgradeAttributeState.kMaxSpecialisationLevel);
    }

    /// <summary>
    /// Null when the attribute is missing or its General data is not a TrainingSpecialisation.
    /// MistakePenalty and Efficiency then use their defaults.
    /// </summary>
    TrainingSpecialisation TrainingData(UpgradeAttributeType type)
    {
        UpgradeAttributeState attribute = AttributeWithType(type);
        if (attribute == null)
        {
            return null;
        }
        return attribute.SpecialisationData(UpgradeSpecialisation.Type.General) as TrainingSpecialisation;
    }

    /// <summary>
    /// A career whose data has no such attribute counts as having bought it, so any gating on the
    /// first purchase does not block.
    /// </summary>
    public bool InitialUpgradePurchased
    {
        get
        {
            UpgradeAttributeState attribute = AttributeWithType(kInitialUpgradeAttribute);
            return attribute == null || attribute.SpecialisationUnlocked(kInitialUpgradeSpecialisation);
        }
    }

    public bool InitialUpgradeEquipped
    {
        get
        {
            UpgradeAttributeState attribute = AttributeWithType(kInitialUpgradeAttribute);
            return attribute == null || attribute.lastSelectedSpecialisation == kInitialUpgradeSpecialisation;
        }
    }

    /// <summary>
    /// True as soon as any training part has a level above 0 or is being upgraded.
    /// </summary>
    public bool HasUpgradedTraining
    {
        get
        {
            foreach (UpgradeAttributeState attribute in TrainingAttributes)
            {
                if (attribute.IsBeingUpgraded || attribute.LevelForSpecialisation(UpgradeSpecialisation.Type.General) > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool PartUpgradeInProgress
    {
        get
        {
            foreach (UpgradeAttributeState attribute in CarAttributes)
            {
                if (attribute.IsBeingUpgraded)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool TrainingUpgradeInProgress
    {
        get
        {
            foreach (UpgradeAttributeState attribute in TrainingAttributes)
            {
                if (attribute.IsBeingUpgraded)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// True when every car part reports AllFullyUpgraded, and also when there are no car parts at
    /// all.
    /// </summary>
    public bool IsFullyUpgraded()
    {
        foreach (UpgradeAttributeState attribute in CarAttributes)
        {
            if (!attribute.AllFullyUpgraded())
            {
                return false;
            }
        }
        return true;
    }

    public bool IsFullyTrained()
    {
        foreach (UpgradeAttributeState attribute in TrainingAttributes)
        {
            if (!attribute.AllFullyUpgraded())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Sets the choice with no unlock or capacity check; AutoConfigure is the path that checks
    /// both.
    /// </summary>
    public void SelectSpecialisation(UpgradeAttributeState attribute, UpgradeSpecialisation.Type specialisation)
    {
        attribute.lastSelectedSpecialisation = specialisation;
    }

    // Share of the car's capacity that the equipped parts take (1 is full)
    public float CapacityNeededForParts
    {
        // Sums the Capacity of each car part's selected specialisation. A selection with no data
        // adds nothing; a total above 1 is over capacity.
        get
        {
            float capacity = 0.0f;
            foreach (UpgradeAttributeState attribute in CarAttributes)
            {
                UpgradeSpecialisation specialisation = attribute.SpecialisationData(attribute.lastSelectedSpecialisation);
                if (specialisation != null)
                {
                    capacity += specialisation.Capacity;
                }
            }
            return capacity;
        }
    }

    /// <summary>
    /// True when at least one specialisable car part has any specialisation unlocked.
    /// </summary>
    public bool AutoConfigureAvailable
    {
        get
        {
            foreach (UpgradeAttributeState attribute in CarAttributes)
            {
                if (attribute.Type.specialisable && attribute.HasAnySpecialisationsUnlocked)
                {
                    return true;
                }
            }
            return false;
        }
    }

    // Equips, for each part, the unlocked specialisation that does most at this track, within the car's capacity
    public void AutoConfigure(TrackDetails trackDetails)
    {
        // The list is built once so every step below works on the same parts.
        List<UpgradeAttributeState> carAttributes = CarAttributes;
        foreach (UpgradeAttributeState attribute in carAttributes)
        {
            // Everything goes back to General first, so capacity is measured from a clean
            // baseline.
            attribute.lastSelectedSpecialisation = UpgradeSpecialisation.Type.General;
        }

        List<UpgradeAttributeState> configured = new List<UpgradeAttributeState>();
        // The order of PartsToUseForTrack is the priority: earlier entries take capacity first,
        // and a part is configured at most once.
        foreach (UpgradeMechanics.UpgradeablePart part in UpgradeMechanics.PartsToUseForTrack(carAttributes, trackDetails))
        {
            // Skips a part already given a specialisation, and any specialisation not yet
            // unlocked.
            if (configured.Contains(part.Attribute) || !part.Attribute.SpecialisationUnlocked(part.Specialisation))
            {
                continue;
            }

            // Tries the specialisation and measures the total. If the total passes 1 it reverts to
            // General and the loop goes on, so a later, smaller option can still fit. For example,
            // at 0.7 a part adding 0.4 (1.1) is rejected and one adding 0.2 (0.9) is kept.
            part.Attribute.lastSelectedSpecialisation = part.Specialisation;
            if (CapacityNeededForParts > 1.0f)
            {
                part.Attribute.lastSelectedSpecialisation = UpgradeSpecialisation.Type.General;
            }
            else
            {
                configured.Add(part.Attribute);
            }
        }
    }

    /// <summary>
    /// Delegates to UpgradeMechanics with the car parts only.
    /// </summary>
    public List<UpgradeMechanics.UpgradeablePart> PartsToUpgradeForTrack(TrackDetails trackDetails)
    {
        return UpgradeMechanics.PartsToUpgradeForTrack(CarAttributes, trackDetails);
    }

    /// <summary>
    /// Comma-separated "Type:Specialisation" pairs using the enum names, in the order of
    /// kAttributeTypes.
    /// </summary>
    public string GetCurrentlySelectedSpecialsiations()
    {
        StringBuilder result = new StringBuilder();
        foreach (UpgradeAttributeState attribute in CarAttributes)
        {
            if (result.Length > 0)
            {
                result.Append(",");
            }
            result.AppendFormat("{0}:{1}", attribute.attributeType.ToString(), attribute.lastSelectedSpecialisation.ToString());
        }
        return result.ToString();
    }

    /// <summary>
    /// One "upgradeLevel&lt;Type&gt;" entry per attribute. Car parts also get
    /// "upgradeSelected&lt;Type&gt;"; training has no selection.
    /// </summary>
    public Dictionary<string, object> GetUpgradeDataForAnalytics()
    {
        Dictionary<string, object> result = new Dictionary<string, object>();
        foreach (UpgradeAttributeState attribute in Attributes)
        {
            result.Add("upgradeLevel" + attribute.attributeType.ToString(), attribute.AverageLevel);
            if (!attribute.IsTraining)
            {
                result.Add("upgradeSelected" + attribute.attributeType.ToString(), attribute.lastSelectedSpecialisation.ToString());
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the stored list itself, so callers see later additions and clears.
    /// </summary>
    public IList<KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>> RecentlyCompletedUpgrades
    {
        get { return recentlyCompletedUpgrades; }
    }

    public void ClearRecentlyCompletedUpgrades()
    {
        recentlyCompletedUpgrades.Clear();
    }

    /// <summary>
    /// Clears the list after pushing, so each completion is shown once.
    /// </summary>
    public void PushUpgradeCompletionsToPopup(UpgradeCompletePopup popup)
    {
        foreach (KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type> completion in recentlyCompletedUpgrades)
        {
            popup.PushUpgradeCompletion(completion.Key, completion.Value);
        }
        recentlyCompletedUpgrades.Clear();
    }

    /// <summary>
    /// Only parts being upgraded are checked. A completion is logged, queued for display, and both
    /// the attribute and the queue are saved at once, so a restart neither loses nor repeats it.
    /// </summary>
    public void CheckForUpgradeCompletion(IPersistentKeyStore keyStore, string keyPrefix)
    {
        foreach (UpgradeAttributeState attribute in Attributes)
        {
            if (!attribute.IsBeingUpgraded)
            {
                continue;
            }

            UpgradeSpecialisation.Type completed = attribute.CheckForUpgradeCompletion();
            if (completed != UpgradeSpecialisation.Type.None)
            {
                DebugOut.Log(string.Format("{0}: upgrade of {1} {2} complete", DisplayName, attribute.attributeType.ToString(), completed.ToString()));
                recentlyCompletedUpgrades.Add(new KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>(attribute, completed));
                attribute.SaveToPrefs(keyStore, PrefsKeyPrefix(keyPrefix));
                keyStore.SetString(PrefsKey(keyPrefix, "recentlyCompletedUpgrades"), RecentlyCompletedUpgradesString());
            }
        }
    }

    /// <summary>
    /// Entries are "Type:N", with the specialisation as its int value, separated by ';';
    /// ParseRecentlyCompletedUpgrades reads the same form.
    /// </summary>
    string RecentlyCompletedUpgradesString()
    {
        StringBuilder result = new StringBuilder();
        foreach (KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type> completion in recentlyCompletedUpgrades)
        {
            if (result.Length > 0)
            {
                result.Append(";");
            }
            result.AppendFormat("{0}:{1}", completion.Key.attributeType.ToString(), (int)completion.Value);
        }
        return result.ToString();
    }

    /// <summary>
    /// Clears first, so a null or empty string leaves no entries. Entries without exactly one ':',
    /// with an unknown type name or a non-numeric value are skipped.
    /// </summary>
    void ParseRecentlyCompletedUpgrades(string value)
    {
        recentlyCompletedUpgrades.Clear();
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        foreach (string entry in value.Split(';'))
        {
            string[] parts = entry.Split(':');
            if (parts.Length != 2)
            {
                continue;
            }

            UpgradeAttributeState attribute = null;
            // Matches by enum name; if several matched, the last one would win.
            foreach (UpgradeAttributeState candidate in Attributes)
            {
                if (candidate.attributeType.ToString() == parts[0])
                {
                    attribute = candidate;
                }
            }

            int specialisation;
            if (attribute != null && int.TryParse(parts[1], out specialisation))
            {
                recentlyCompletedUpgrades.Add(new KeyValuePair<UpgradeAttributeState, UpgradeSpecialisation.Type>(attribute, (UpgradeSpecialisation.Type)specialisation));
            }
        }
    }

    /// <summary>
    /// Builds the string key from the upper-cased enum name, e.g. TopSpeed gives "AREA_TOPSPEED".
    /// </summary>
    public static string TitleForArea(Area area)
    {
        return StringDB.Get("AREA_" + area.ToString().ToUpper());
    }

    // How good the equipped parts make the car in an area (0..1)
    public float RawValueForArea(Area area)
    {
        // Adds each car part's contribution for its selected specialisation, then clamps to 0..1,
        // so stacked parts can't go past 1.
        float total = 0.0f;
        foreach (UpgradeAttributeState attribute in CarAttributes)
        {
            total += attribute.ValueForArea(area, attribute.lastSelectedSpecialisation);
        }
        return Mathf.Clamp01(total);
    }
    #endregion

    #region Expected performance
    // Performance of the car's upgrades at a track (0..1): the areas weighted by how much they count there
    float UpgradePerformance(TrackDetails trackDetails)
    {
        // A weighted mean of the five areas. With no track every weight is 1, so it is the plain
        // average.
        float total = 0.0f;
        float weights = 0.0f;
        foreach (Area area in kAllAreas)
        {
            float weight = trackDetails != null ? trackDetails.EffectivenessOfArea(area) : 1.0f;
            total += RawValueForArea(area) * weight;
            weights += weight;
        }
        // If every weight is 0, the result is 0 instead of dividing by zero.
        return weights > 0.0f ? total / weights : 0.0f;
    }

    /// <summary>
    /// Ability for this track's type. With no track it is the average over all types, and with no
    /// details it is 0.5.
    /// </summary>
    float DriverAbility(TrackDetails trackDetails)
    {
        if (details == null)
        {
            return 0.5f;
        }
        if (trackDetails == null)
        {
            return AverageAbility;
        }
        return details.AbilityOnTrackType(trackDetails.trackType);
    }

    /// <summary>
    /// Mean of the driver's ability over every TrackType in TrackTypeHelper.allTrackTypes.
    /// </summary>
    float AverageAbility
    {
        get
        {
            if (details == null)
            {
                return 0.5f;
            }
            float total = 0.0f;
            foreach (TrackType trackType in TrackTypeHelper.allTrackTypes)
            {
                total += details.AbilityOnTrackType(trackType);
            }
            return total / TrackTypeHelper.allTrackTypes.Length;
        }
    }

    // Expected performance in this race (0..1) from the driver's ability and the car's upgrades
    public float ExpectedPerformanceBasedOnUpgrades
    {
        // Reads the race's track, or none outside a race weekend.
        get
        {
            TrackDetails trackDetails = m_raceDetails != null ? m_raceDetails.trackDetails : null;
            // Halfway between car and driver, e.g. upgrades 0.6 and ability 0.8 give 0.7.
            float performance = 0.5f * (UpgradePerformance(trackDetails) + DriverAbility(trackDetails));

            // In a race the player gets the handicap added (0.7 + 0.05 = 0.75), while AI drivers
            // are held within the race's opponent range. The result is then clamped to 0..1.
            if (m_raceDetails != null)
            {
                if (PlayerControlled)
                {
                    performance += m_raceDetails.abilityHandicap;
                }
                else
                {
                    performance = Mathf.Clamp(performance, m_raceDetails.minOpponentAbility, m_raceDetails.maxOpponentAbility);
                }
            }
            return Mathf.Clamp01(performance);
        }
    }

    // ... and with the form on the day (the tuning and action results for the player)
    public float ExpectedPerformanceBasedOnInteractiveResult
    {
        // Adds the race-day form: ±0.05 for AI from SetupForRace, 0 for the player unless other
        // code sets it.
        get { return Mathf.Clamp01(ExpectedPerformanceBasedOnUpgrades + m_raceDayForm); }
    }

    // Performance independent of the track, as if every driver had the latest upgrades of his team
    float ExpectedGeneralPerformanceBasedOnUpgrades
    {
        // Uses no track, so every area has the same weight and ability is averaged over all track
        // types; the race handicap and opponent range do not apply.
        get
        {
            return Mathf.Clamp01(0.5f * (UpgradePerformance(null) + AverageAbility));
        }
    }

    // Performance of the player after the best (result 5) and worst (result 0) action result, as the race
    // simulation feeds it in; other drivers keep their expected performance
    float ExpectedPerformanceForPlayerResult(int result)
    {
        // Computed before the player check, and only the player branch uses it.
        float expected = ExpectedPerformanceBasedOnUpgrades;
        if (!PlayerControlled)
        {
            return ExpectedPerformanceBasedOnInteractiveResult;
        }

        // Result 3 is neutral. Above it, each step adds 0.05 (5 gives +0.1). Below it, the loss is
        // expected/(result+1): with expected 0.6, result 1 gives 0.6 - 0.3 = 0.3, and result 0
        // gives 0.
        float effect = 0.0f;
        if (result > 3)
        {
            effect = (result - 3.0f) * 0.05f;
        }
        else if (result < 3)
        {
            effect = -expected / (result + 1.0f);
        }
        return Mathf.Clamp01(expected + effect);
    }

    /// <summary>
    /// Each comparer negates CompareTo, so sorting puts the highest performance first.
    /// </summary>
    public static int CompareOnExpectedPerformanceBasedOnUpgrades(DriverState driverA, DriverState driverB)
    {
        return -driverA.ExpectedPerformanceBasedOnUpgrades.CompareTo(driverB.ExpectedPerformanceBasedOnUpgrades);
    }

    public static int CompareOnExpectedPerformanceBasedOnInteractiveResult(DriverState driverA, DriverState driverB)
    {
        return -driverA.ExpectedPerformanceBasedOnInteractiveResult.CompareTo(driverB.ExpectedPerformanceBasedOnInteractiveResult);
    }

    public static int CompareOnExpectedPerformanceBasedOnBestPlayerInteractiveResult(DriverState driverA, DriverState driverB)
    {
        return -driverA.ExpectedPerformanceForPlayerResult(5).CompareTo(driverB.ExpectedPerformanceForPlayerResult(5));
    }

    public static int CompareOnExpectedPerformanceBasedOnWorstPlayerInteractiveResult(DriverState driverA, DriverState driverB)
    {
        return -driverA.ExpectedPerformanceForPlayerResult(0).CompareTo(driverB.ExpectedPerformanceForPlayerResult(0));
    }

    public static int CompareOnExpectedGeneralPerformanceBasedOnUpgrades(DriverState driverA, DriverState driverB)
    {
        return -driverA.ExpectedGeneralPerformanceBasedOnUpgrades.CompareTo(driverB.ExpectedGeneralPerformanceBasedOnUpgrades);
    }

    /// <summary>
    /// The target place is this driver's index when the field is sorted on expected performance (0
    /// is best). Finishing at or above it earns the base bonus plus a bonus per place above. For
    /// example, target 4 and racePosition 2 give BonusForTarget + 2 * BonusPerPlaceAboveTarget. A
    /// worse finish, or a driver not in the field, earns 0.
    /// </summary>
    public int TargetBonus(DriverManager manager)
    {
        List<DriverState> drivers = new List<DriverState>(manager.m_racingDrivers);
        drivers.Sort(CompareOnExpectedPerformanceBasedOnUpgrades);
        int target = drivers.IndexOf(this);

        if (target < 0 || racePosition > target)
        {
            return 0;
        }
        return RewardMechanics.BonusForTarget + RewardMechanics.BonusPerPlaceAboveTarget * (target - racePosition);
    }

    /// <summary>
    /// Zero outside a race; otherwise RewardMechanics decides from the 0-based finishing position.
    /// </summary>
    public int PrizeMoney
    {
        get
        {
            if (m_raceDetails == null)
            {
                return 0;
            }
            return RewardMechanics.CreditsForCompletingRace(racePosition, m_raceDetails);
        }
    }
    #endregion

    #region Setup
    // A new career or season: everything back to how the game data defines the driver
    public void Reset()
    {
        // AI drivers take their data name as the career name, while the player's stays empty for
        // the player to fill.
        careerName = details != null && !details.IsPlayer ? details.displayName : string.Empty;
        careerTeamName = details != null && details.team != null ? details.team.displayName : string.Empty;
        sponsor = string.Empty;
        manufacturer = Car.Manufacturer.Unknown;
        // Forces CarPrefab and Vinyl back to the details until CachePrefabAndSponsor runs again.
        hasCachedLivery = false;
        driving = true;
        // Callers who keep a player must set it again afterwards, through SetupPlayerDriver or as
        // LoadFromPrefs does.
        PlayerControlled = false;

        ResetSeasonStatistics();

        // Lifetime totals start from the data's values, not from zero.
        lifetimeStarts = details != null ? details.lifetimeStarts : 0;
        lifetimeSprintCupWins = details != null ? details.lifetimeSprintCupWins : 0;
        lifetimeChampionshipWins = details != null ? details.lifetimeChampionshipWins : 0;
        lifetimePoles = details != null ? details.lifetimePolePositions : 0;

        // Builds the attributes on first use, otherwise re-levels the existing ones.
        if (attributes == null)
        {
            BuildAttributes();
        }
        else
        {
            ResetAttributesToInitialLevels();
        }
        recentlyCompletedUpgrades.Clear();

        // m_baseLapTime is not reset here, so ResetRaceState seeds the lap times with the last
        // base time until GenerateBaseLapTime runs.
        m_raceDetails = null;
        m_raceDayForm = 0.0f;
        ResetRaceState();
    }

    /// <summary>
    /// Sets the manager reference directly, so Manager skips its search.
    /// </summary>
    public void SetupPlayerDriver(DriverManager manager)
    {
        driverManager = manager;
        PlayerControlled = true;
        if (string.IsNullOrEmpty(careerName) && details != null && !details.IsPlayer)
        {
            careerName = details.displayName;
        }
    }

    /// <summary>
    /// ResetRaceState clears these flags, so call this after StartNewRace.
    /// </summary>
    public void SetupCheats(bool damage, bool fuel, bool tyres)
    {
        unlimitedDamage = damage;
        unlimitedFuel = fuel;
        unlimitedTyres = tyres;
    }

    // A new race weekend: the race and the form on the day
    public void SetupForRace(RaceDetails raceDetails, int weekendSeed)
    {
        // Set first, because the base lap time below reads the track from it.
        m_raceDetails = raceDetails;

        // The player and the pace car get no random form.
        if (PlayerControlled || IsPaceCar)
        {
            m_raceDayForm = 0.0f;
        }
        else
        {
            // Reseeding gives a driver the same form every time for a given weekend seed. It also
            // resets UnityEngine.Random's shared state for any code that uses it next.
            UnityEngine.Random.seed = weekendSeed + DriverNumber * 13 + 7;
            m_raceDayForm = UnityEngine.Random.Range(-0.05f, 0.05f);
        }

        // AI drivers run the strategy that suits their character
        if (!PlayerControlled && details != null)
        {
            // details.aggression above 0.66 runs High, below 0.33 runs Low, and anything between
            // runs Normal.
            Strategy aggression = Strategy.AggressionNormal;
            if (details.aggression > 0.66f)
            {
                aggression = Strategy.AggressionHigh;
            }
            else if (details.aggression < 0.33f)
            {
                aggression = Strategy.AggressionLow;
            }
            // Fuel and tires always go back to Normal for AI, whatever they ran before.
            strategy = Strategy.FuelNormal | Strategy.TiresNormal | aggression;
        }

        // Must come last: it reads m_raceDetails and m_raceDayForm through
        // ExpectedPerformanceBasedOnInteractiveResult.
        GenerateBaseLapTime();
    }

    // The start of a race (or its restart when rewinding): a full car on the grid
    public void StartNewRace(int weekendSeed)
    {
        // The reset sets the lap times from the old base. The base is then rebuilt and lap 0
        // generated, and that first time becomes the best lap to beat.
        ResetRaceState();
        GenerateBaseLapTime();
        GenerateLapTime(0, weekendSeed);
        m_bestLapTime = m_currentLapTime;
    }

    void ResetRaceState()
    {
        // The car sits on the line; LineUpOnStartLine moves it behind the line afterwards.
        currentLap = 0.0f;
        racePosition = 0;
        previousRacePosition = 0;
        stillRunning = true;
        lapsAsLeader = 0.0f;

        fuelRemaining = 100.0f;
        carIntegrity = 100.0f;
        for (int i = 0; i < wheelIntegrity.Length; i++)
        {
            wheelIntegrity[i] = 1.0f;
        }

        // AI strategies from SetupForRace survive the reset; only the player's goes back to the
        // default.
        if (PlayerControlled)
        {
            strategy = kDefaultStrategy;
        }
        // Every car starts with the default orders and no pending order to pit.
        pitOrders = kDefaultPitOrders;
        pitReason = PitReason.PR_Voluntary;
        // Cheat flags are cleared, so each race must turn them on again after this.
        unlimitedDamage = false;
        unlimitedFuel = false;
        unlimitedTyres = false;

        m_pitting = false;
        m_pitLaneProgress = 0.0f;
        pitServiceDone = false;
        actualPitTime = 0.0f;
        pitStopCount = 0;
        totalPitTime = 0.0f;
        towingBackToPits = false;

        m_cautionActive = false;
        m_luckyDog = false;
        m_waveAround = false;
        m_pittedDuringCaution = false;
        wantsToPitDuringCaution = false;
        lapsDown = 0.0f;
        cautionPitDecisionTaken = false;
        waitingAtCautionPitDecision = false;

        m_draftBuddy = null;
        m_draftBuddyNumber = 0;
        draftLapsRemaining = 0.0f;

        currentLapElapsed = 0.0f;
        currentLapIsClean = false;
        // Both lap times start at the base time; StartNewRace then replaces them with a generated
        // time.
        m_currentLapTime = m_baseLapTime;
        m_bestLapTime = m_baseLapTime;

        qualifyingState = kNotQualifying;
    }

    /// <summary>
    /// Leaves m_baseLapTime unchanged when there is no race track.
    /// </summary>
    public void GenerateBaseLapTime()
    {
        TrackDetails trackDetails = m_raceDetails != null ? m_raceDetails.trackDetails : null;
        if (trackDetails == null)
        {
            return;
        }

        // The pace car always runs the track's slowest lap.
        if (IsPaceCar)
        {
            m_baseLapTime = trackDetails.lowEndLapTime;
        }
        else
        {
            // Lerps by expected performance: with lowEndLapTime 32, fastestLap 30 and performance
            // 0.75, the base is 30.5.
            m_baseLapTime = Mathf.Lerp(trackDetails.lowEndLapTime, trackDetails.fastestLap, ExpectedPerformanceBasedOnInteractiveResult);
        }
    }

    // The time this driver takes for the given lap: the base time with a little randomness, the strategy,
    // the state of the tires and car, and drafting
    void GenerateLapTime(int lap, int weekendSeed)
    {
        // The seed depends on weekend, driver and lap, so a rewound or reloaded race regenerates
        // the same lap times.
        UnityEngine.Random.seed = weekendSeed + DriverNumber * 1009 + lap * 7 + 3;
        float variation = UnityEngine.Random.Range(-kLapTimeVariation, kLapTimeVariation);

        // Ranges from -3 to +3. For example FuelUse + TiresNormal + AggressionHigh gives 2, and
        // with a step of 0.010 the pace factor is 0.98.
        int pushing = FuelStep + TiresStep + AggressionStep;
        float pace = 1.0f - s_pacePerStrategyStep * pushing;
        // Uses the average of the four tires: an average of 0.5 adds 2% (1.02).
        float tires = 1.0f + (1.0f - AverageWheelIntegrity) * kWornTiresPenalty;
        float damage = 1.0f + (1.0f - carIntegrity / 100.0f) * kDamagePenalty;
        // Drafting takes kDraftBonus off the lap time.
        float draft = Drafting ? 1.0f - kDraftBonus : 1.0f;

        // All the factors multiply. For example, base 30 with no variation, pace 0.98, tires 1.02,
        // no damage and drafting (0.99) gives about 29.69.
        m_currentLapTime = m_baseLapTime * (1.0f + variation) * pace * tires * damage * draft;
    }

    /// <summary>
    /// Qualifying times come from the qualifying lap range, and 30 and 29 are used when there is no
    /// track.
    /// </summary>
    public void GenerateQualifyingTime(int weekendSeed)
    {
        TrackDetails trackDetails = m_raceDetails != null ? m_raceDetails.trackDetails : null;
        float slowest = trackDetails != null ? trackDetails.lowEndLapTimeQualifying : 30.0f;
        float fastest = trackDetails != null ? trackDetails.fastestLapQualifying : 29.0f;
        // Same Lerp as the race base time, but on the qualifying range.
        float baseTime = Mathf.Lerp(slowest, fastest, ExpectedPerformanceBasedOnInteractiveResult);

        UnityEngine.Random.seed = weekendSeed + DriverNumber * 17 + 29;
        // The offsets lean slower: -0.2% to +0.6% of the base time, rolled separately for each
        // lap.
        qualifyingLap1 = baseTime * (1.0f + UnityEngine.Random.Range(-0.002f, 0.006f));
        qualifyingLap2 = baseTime * (1.0f + UnityEngine.Random.Range(-0.002f, 0.006f));

        // the times are the result of the session; the qualifying screen can replay it (OrderDriversForQualification)
        qualifyingState = kQualified;
    }

    /// <summary>
    /// Keeps the generated lap times and only sets the running order and the state, so the screen
    /// can step through the session again.
    /// </summary>
    public static void OrderDriversForQualification(List<DriverState> drivers)
    {
        // the order of the draw: a random order, the highest number goes out first
        List<DriverState> draw = new List<DriverState>(drivers);
        // After the shuffle, each driver's list index becomes its qualifyingOrder, and every
        // driver goes back to "not qualifying".
        ListRandomiser.Shuffle(draw);
        for (int i = 0; i < draw.Count; i++)
        {
            draw[i].qualifyingOrder = i;
            draw[i].qualifyingState = kNotQualifying;
        }
    }

    public void MarkAsQualifying()
    {
        qualifyingState = kQualifying;
    }

    public void MarkQualifyingLap1Complete()
    {
        qualifyingState = kQualifyingLap1Complete;
    }

    public void MarkAsQualified()
    {
        qualifyingState = kQualified;
    }

    /// <summary>
    /// In progress from MarkAsQualifying until MarkAsQualified.
    /// </summary>
    public bool IsQualifyingInProgress { get { return qualifyingState == kQualifying || qualifyingState == kQualifyingLap1Complete; } }
    public bool HasCompletedQualifyingLap1 { get { return qualifyingState == kQualifyingLap1Complete || qualifyingState == kQualified; } }
    public bool HasQualified { get { return qualifyingState == kQualified; } }

    /// <summary>
    /// The smaller of the two laps; both must already be generated for it to mean anything.
    /// </summary>
    float BestQualifyingLap
    {
        get { return Mathf.Min(qualifyingLap1, qualifyingLap2); }
    }

    // The qualifying time posted so far
    public float QualifyingTime
    {
        // Shows only the laps reached so far: both once qualified, lap 1 once it is done.
        get
        {
            if (HasQualified)
            {
                return BestQualifyingLap;
            }
            if (HasCompletedQualifyingLap1)
            {
                return qualifyingLap1;
            }
            // Drivers without a time sort after everyone with one.
            return float.MaxValue;
        }
    }

    /// <summary>
    /// Ascending time, then the best lap, then the lower driver number, so the order is the same
    /// every time.
    /// </summary>
    public static int CompareOnQualifyingTime(DriverState driverA, DriverState driverB)
    {
        int compare = driverA.QualifyingTime.CompareTo(driverB.QualifyingTime);
        if (compare == 0)
        {
            compare = driverA.BestQualifyingLap.CompareTo(driverB.BestQualifyingLap);
        }
        if (compare == 0)
        {
            compare = driverA.DriverNumber.CompareTo(driverB.DriverNumber);
        }
        return compare;
    }

    /// <summary>
    /// Lines cars up behind the line in grid order: position 0 at -0.004 laps, position 9 at -0.04.
    /// Starting below 0 makes the first crossing (floor -1 to 0) a start, not a completed lap, in
    /// UpdateSimulationProgress.
    /// </summary>
    public void LineUpOnStartLine()
    {
        currentLap = -(startPosition + 1) * kCarSeparationDistance;
        currentLapElapsed = 0.0f;
        currentLapIsClean = false;
    }

    public float CarSeparationDistance
    {
        get { return kCarSeparationDistance; }
    }
    #endregion

    #region Strategy
    /// <summary>
    /// Read-only; changes go through the Set*Strategy methods so each group keeps one choice.
    /// </summary>
    public Strategy currentStrategy
    {
        get { return strategy; }
    }

    // Whether the driver's strategy includes every one of those given (one choice of each group is held at a time)
    public bool StrategyIncludes(Strategy query)
    {
        // A None query is false, not a trivial match.
        if (query == Strategy.None)
        {
            return false;
        }
        // Every bit asked for must be present: FuelUse|TiresSave is true only when both are held.
        return (strategy & query) == query;
    }

    /// <summary>
    /// Bits outside the fuel group are masked out of the input. Passing None leaves the group
    /// empty, which Step reads as 0 (Normal pace).
    /// </summary>
    public void SetFuelStrategy(Strategy fuelStrategy)
    {
        strategy = (strategy & ~kFuelStrategies) | (fuelStrategy & kFuelStrategies);
    }

    public void SetTiresStrategy(Strategy tiresStrategy)
    {
        strategy = (strategy & ~kTiresStrategies) | (tiresStrategy & kTiresStrategies);
    }

    public void SetAggressionStrategy(Strategy aggressionStrategy)
    {
        strategy = (strategy & ~kAggressionStrategies) | (aggressionStrategy & kAggressionStrategies);
    }

    /// <summary>
    /// Checks "use" first, then "save"; anything else, including an empty group, gives 0.
    /// </summary>
    static int Step(Strategy value, Strategy save, Strategy use)
    {
        if ((value & use) != Strategy.None) return 1;
        if ((value & save) != Strategy.None) return -1;
        return 0;
    }

    int FuelStep { get { return Step(strategy, Strategy.FuelSave, Strategy.FuelUse); } }
    int TiresStep { get { return Step(strategy, Strategy.TiresSave, Strategy.TiresUse); } }
    int AggressionStep { get { return Step(strategy, Strategy.AggressionLow, Strategy.AggressionHigh); } }

    public bool Pushing
    {
        get { return AggressionStep > 0; }
    }

    /// <summary>
    /// Zero when no energy mechanics are given; otherwise the cost comes from the whole strategy
    /// value.
    /// </summary>
    public float EnergyUsagePerSecond(EnergyMechanics energyMechanics)
    {
        return energyMechanics != null ? energyMechanics.EnergyCostForStrategy(strategy) : 0.0f;
    }
    #endregion

    #region Car condition
    /// <summary>
    /// Damage is in integrity points. Each tire also loses damage/200, so 20 damage leaves the car
    /// at 80 and takes 0.1 off every wheel. All values stop at 0.
    /// </summary>
    public void ApplyDamage(float damage)
    {
        if (unlimitedDamage)
        {
            return;
        }

        carIntegrity = Mathf.Max(0.0f, carIntegrity - damage);
        for (int i = 0; i < wheelIntegrity.Length; i++)
        {
            wheelIntegrity[i] = Mathf.Max(0.0f, wheelIntegrity[i] - damage / 200.0f);
        }
    }

    /// <summary>
    /// Rounded damage in points, e.g. integrity 59.6 gives 40.
    /// </summary>
    public int CarDamage
    {
        get { return Mathf.RoundToInt(100.0f - carIntegrity); }
    }

    public bool EngineIsDamaged
    {
        get { return carIntegrity < kEngineDamageIntegrity; }
    }

    /// <summary>
    /// Casts the enum to an index, so WheelPlacement_e values must be 0..3.
    /// </summary>
    public float WheelIntegrity(TrackDetails.WheelPlacement_e wheel)
    {
        return wheelIntegrity[(int)wheel];
    }

    // Of the most worn tire, in percent
    public float LowestWheelIntegrity()
    {
        // Starts at 1 (a new tire), so the result is at most 100 percent.
        float lowest = 1.0f;
        foreach (float integrity in wheelIntegrity)
        {
            lowest = Mathf.Min(lowest, integrity);
        }
        return lowest * 100.0f;
    }

    /// <summary>
    /// Used for the lap time's tire penalty; the AI and forced-stop checks use the lowest tire
    /// instead.
    /// </summary>
    float AverageWheelIntegrity
    {
        get
        {
            float total = 0.0f;
            foreach (float integrity in wheelIntegrity)
            {
                total += integrity;
            }
            return total / wheelIntegrity.Length;
        }
    }

    /// <summary>
    /// Also drops any pending pit order, so the car stops everything.
    /// </summary>
    public void SetDNF()
    {
        stillRunning = false;
        m_pitting = false;
        towingBackToPits = false;
        ClearOrderToPit();
    }

    void UseFuelAndTires(float time)
    {
        // Under caution fuel and tires wear at 30% of the racing rate.
        float caution = m_cautionActive ? kCautionUseFactor : 1.0f;

        if (!unlimitedFuel)
        {
            // Fuel is in percent, hence the ×100. For example, FuelUse with AggressionHigh (factor
            // 1.5) over 10 s at 0.001 burns 1.5%, or 0.45% under caution.
            float fuelFactor = 1.0f + s_fuelStrategySpread * FuelStep + s_aggressionWearSpread * AggressionStep;
            fuelRemaining = Mathf.Max(0.0f, fuelRemaining - time * s_fuelUsePerSecond * 100.0f * fuelFactor * caution);
        }

        if (!unlimitedTyres)
        {
            // Tire integrity is on a 0..1 scale, so there is no ×100. Aggression adds to the tire
            // wear the same way it does to fuel.
            float tiresFactor = 1.0f + s_tiresStrategySpread * TiresStep + s_aggressionWearSpread * AggressionStep;
            float wear = time * s_tiresWearPerSecond * tiresFactor * caution;

            // ovals turn left, so the right side tires work harder
            bool oval = m_raceDetails == null || m_raceDetails.trackDetails == null || m_raceDetails.trackDetails.trackType != TrackType.Road;
            // Every track that is not a road course counts as an oval, and so does a missing
            // track. Wear of 0.01 then costs the right tires 0.0125 and the left 0.0075.
            float rightSide = oval ? 1.25f : 1.0f;
            float leftSide = oval ? 0.75f : 1.0f;

            wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_FRONT_LEFT] = Mathf.Max(0.0f, wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_FRONT_LEFT] - wear * leftSide);
            wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_BACK_LEFT] = Mathf.Max(0.0f, wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_BACK_LEFT] - wear * leftSide);
            wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_FRONT_RIGHT] = Mathf.Max(0.0f, wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_FRONT_RIGHT] - wear * rightSide);
            wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_BACK_RIGHT] = Mathf.Max(0.0f, wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_BACK_RIGHT] - wear * rightSide);
        }
    }
    #endregion

    #region Pit orders and stops
    /// <summary>
    /// A None query never matches; a combined query needs every bit.
    /// </summary>
    public static bool PitOrdersInclude(PitOrders orders, PitOrders query)
    {
        return query != PitOrders.None && (orders & query) == query;
    }

    public bool PitOrdersInclude(PitOrders query)
    {
        return PitOrdersInclude(pitOrders, query);
    }

    /// <summary>
    /// Keeps every other group and the pit order, replacing only the fuel choice.
    /// </summary>
    public void SetPitFuelOrder(PitOrders order)
    {
        pitOrders = (pitOrders & ~kFuelOrders) | (order & kFuelOrders);
    }

    public void SetPitRepairOrder(PitOrders order)
    {
        pitOrders = (pitOrders & ~kRepairOrders) | (order & kRepairOrders);
    }

    public void SetPitTiresOrder(PitOrders order)
    {
        pitOrders = (pitOrders & ~kTiresOrders) | (order & kTiresOrders);
    }

    /// <summary>
    /// A resource with its cheat flag on counts as not ordered, so it costs no stop time and no
    /// mistake roll.
    /// </summary>
    bool FuelOrdered { get { return !unlimitedFuel && (PitOrdersInclude(PitOrders.FuelFull) || PitOrdersInclude(PitOrders.FuelSplash)); } }
    bool RepairOrdered { get { return !unlimitedDamage && (PitOrdersInclude(PitOrders.RepairFull) || PitOrdersInclude(PitOrders.RepairBasic)); } }
    bool TiresOrdered { get { return !unlimitedTyres && (PitOrdersInclude(PitOrders.TiresAll) || PitOrdersInclude(PitOrders.Tires2Left) || PitOrdersInclude(PitOrders.Tires2Right)); } }

    // Nothing would be done at a stop
    public bool PitOrdersAreEmpty
    {
        // True when no service would be done, e.g. FuelNone, RepairNone and TiresNone, or
        // everything ordered is covered by cheats.
        get { return !FuelOrdered && !RepairOrdered && !TiresOrdered; }
    }

    // Everything the crew would do is already as good as it gets
    public bool PittingIsUseless
    {
        get
        {
            // The 99.5 threshold means losses under half a percent don't make a stop worthwhile.
            bool fuelUseful = FuelOrdered && fuelRemaining < 99.5f;
            bool repairUseful = RepairOrdered && carIntegrity < 99.5f;
            bool tiresUseful = TiresOrdered && LowestWheelIntegrity() < 99.5f;
            return !fuelUseful && !repairUseful && !tiresUseful;
        }
    }

    public bool OrderedToPit
    {
        get { return PitOrdersInclude(PitOrders.PitAsSoonAsPossible); }
    }

    public void OrderToPit(int weekendSeed, PitReason reason)
    {
        // Adds the pit order to the existing service choices.
        pitOrders |= PitOrders.PitAsSoonAsPossible;
        pitReason = reason;

        // a forced stop always does what it was forced for
        if (reason == PitReason.PR_ForcedFuel && !FuelOrdered)
        {
            SetPitFuelOrder(PitOrders.FuelFull);
        }
        if (reason == PitReason.PR_ForcedTyres && !TiresOrdered)
        {
            SetPitTiresOrder(PitOrders.TiresAll);
        }
    }

    public void ClearOrderToPit()
    {
        pitOrders &= ~PitOrders.PitAsSoonAsPossible;
    }

    public bool IsBeingForcedToPitDueToFuel
    {
        // True only while the car is being towed after running dry.
        get { return towingBackToPits && pitReason == PitReason.PR_ForcedFuel; }
    }

    // The car is no longer towed: it gets enough fuel to drive to the pits on its own
    public void StopTowingBackToPits()
    {
        towingBackToPits = false;
        // Raises the fuel to at least 5%, so the dry-tank check in UpdateSimulationProgress
        // doesn't start towing again at once.
        fuelRemaining = Mathf.Max(fuelRemaining, 5.0f);
    }

    // Time of the ordered stop with the crew's training
    public float BasePitTime
    {
        // Time for the current orders and cheat flags at the crew's three training levels.
        get
        {
            return TrainingMechanics.TimeForPitStop(pitOrders, unlimitedFuel, unlimitedDamage, unlimitedTyres,
                TrainingLevel(UpgradeAttributeType.TrainingRefuel),
                TrainingLevel(UpgradeAttributeType.TrainingRepair),
                TrainingLevel(UpgradeAttributeType.TrainingTires));
        }
    }

    // Time of the stop as it happens: the base time give or take the crew's variation, plus their mistakes
    float PitTimeWithCrewPerformance(int weekendSeed)
    {
        // The seed depends on weekend, driver and the lap of entry, so the same stop rolls the
        // same time on a replay.
        UnityEngine.Random.seed = weekendSeed + DriverNumber * 31 + Mathf.FloorToInt(currentLap) * 3 + 11;

        // Spreads the base time by ±TrainingMechanics.pitTimeVariation as a proportion.
        float time = BasePitTime * (1.0f + UnityEngine.Random.Range(-TrainingMechanics.pitTimeVariation, TrainingMechanics.pitTimeVariation));

        // Each ordered job rolls its own mistake chance from the reseeded generator, so these
        // rolls repeat too.
        if (FuelOrdered) time += MistakePenalty(UpgradeAttributeType.TrainingRefuel);
        if (TiresOrdered) time += MistakePenalty(UpgradeAttributeType.TrainingTires);
        if (RepairOrdered) time += MistakePenalty(UpgradeAttributeType.TrainingRepair);

        // Never below TrainingMechanics.minimumPitTime, however well it went.
        return Mathf.Max(TrainingMechanics.minimumPitTime, time);
    }

    float MistakePenalty(UpgradeAttributeType training)
    {
        TrainingSpecialisation data = TrainingData(training);
        // Adds kPitMistakePenalty when the roll falls under the chance that the training data
        // gives at this level; with no training data there is never a mistake.
        if (data != null && UnityEngine.Random.value < data.ChanceOfMistake(TrainingLevel(training)))
        {
            return kPitMistakePenalty;
        }
        return 0.0f;
    }

    float Efficiency(UpgradeAttributeType training)
    {
        TrainingSpecialisation data = TrainingData(training);
        // 0.5 when there is no training data. The value scales a splash refuel and a basic repair
        // in DoPitStop.
        return data != null ? data.Efficiency(TrainingLevel(training)) : 0.5f;
    }

    public float ActualPitTime
    {
        get { return actualPitTime; }
    }

    public float AveragePitTime
    {
        // Zero before the first finished stop.
        get { return pitStopCount > 0 ? totalPitTime / pitStopCount : 0.0f; }
    }

    public float AveragePitCrewTrainingLevel
    {
        get
        {
            int total = TrainingLevel(UpgradeAttributeType.TrainingRefuel) + TrainingLevel(UpgradeAttributeType.TrainingRepair) + TrainingLevel(UpgradeAttributeType.TrainingTires);
            // The mean of the three training levels as a share of the maximum: 1 only when all
            // three are maxed.
            return (float)total / (3.0f * UpgradeAttributeState.kMaxSpecialisationLevel);
        }
    }

    // The crew's work: fuel, tires and repairs as ordered
    public void DoPitStop()
    {
        // The guard keeps a stop from serving twice; StartPitStop clears it for the next stop.
        if (pitServiceDone)
        {
            return;
        }
        pitServiceDone = true;

        if (!unlimitedFuel)
        {
            if (PitOrdersInclude(PitOrders.FuelFull))
            {
                // Full refuel only when FuelFull is ordered; FuelNone leaves the fuel alone.
                fuelRemaining = 100.0f;
            }
            else if (PitOrdersInclude(PitOrders.FuelSplash))
            {
                // A splash adds 40 plus up to 30 for efficiency, capped at a full tank: at
                // efficiency 0.5 it adds 55, so 30% becomes 85%.
                fuelRemaining = Mathf.Min(100.0f, fuelRemaining + 40.0f + 30.0f * Efficiency(UpgradeAttributeType.TrainingRefuel));
            }
        }

        if (!unlimitedTyres)
        {
            // TiresAll replaces both sides; Tires2Left or Tires2Right replaces just one side's
            // front and back.
            bool left = PitOrdersInclude(PitOrders.TiresAll) || PitOrdersInclude(PitOrders.Tires2Left);
            bool right = PitOrdersInclude(PitOrders.TiresAll) || PitOrdersInclude(PitOrders.Tires2Right);
            if (left)
            {
                wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_FRONT_LEFT] = 1.0f;
                wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_BACK_LEFT] = 1.0f;
            }
            if (right)
            {
                wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_FRONT_RIGHT] = 1.0f;
                wheelIntegrity[(int)TrackDetails.WheelPlacement_e.WP_BACK_RIGHT] = 1.0f;
            }
        }

        if (!unlimitedDamage)
        {
            if (PitOrdersInclude(PitOrders.RepairFull))
            {
                carIntegrity = 100.0f;
            }
            else if (PitOrdersInclude(PitOrders.RepairBasic))
            {
                // A basic repair closes 50% to 90% of the missing integrity by efficiency. At 60
                // with efficiency 0.5 it closes 70% of the 40-point gap, reaching 88.
                carIntegrity += (100.0f - carIntegrity) * (0.5f + 0.4f * Efficiency(UpgradeAttributeType.TrainingRepair));
            }
        }
    }

    void StartPitStop(int weekendSeed)
    {
        // Rolled before the fields below, so pitTimeTotal can include it.
        actualPitTime = PitTimeWithCrewPerformance(weekendSeed);

        m_pitting = true;
        m_pitLaneProgress = 0.0f;
        pitEntryLap = currentLap;
        pitTimeElapsed = 0.0f;
        // The whole time in the pit lane: driving it plus the crew's work.
        pitTimeTotal = kPitLaneDriveTime + actualPitTime;
        pitServiceDone = false;
        towingBackToPits = false;
        // A stop ends any draft and spoils the current lap for the best time.
        draftLapsRemaining = 0.0f;
        currentLapIsClean = false;

        if (m_cautionActive)
        {
            // Remembered until EndCaution.
            m_pittedDuringCaution = true;
        }

        // Only the player's stop notifies the race simulation.
        if (PlayerControlled && RaceSimulation.S_Instance() != null)
        {
            RaceSimulation.S_Instance().TriggerPlayerPit();
        }
    }

    // Runs the stop for the given time; returns the time left over once the car is back on track
    float UpdatePitStop(float time, int weekendSeed)
    {
        // The car moves along the pit lane in proportion to the time passed: entering at lap 10.0,
        // half the time gone puts it at 10.025.
        pitTimeElapsed += time;
        // A zero total counts as finished at once.
        m_pitLaneProgress = pitTimeTotal > 0.0f ? Mathf.Clamp01(pitTimeElapsed / pitTimeTotal) : 1.0f;
        currentLap = pitEntryLap + kPitLaneLapProportion * m_pitLaneProgress;

        // Still stopped: no time is left for driving this tick.
        if (pitTimeElapsed < pitTimeTotal)
        {
            return 0.0f;
        }

        // The crew's work is applied at the end of the stop.
        DoPitStop();

        m_pitting = false;
        ClearOrderToPit();
        // The order and the reason are both cleared, so the next stop starts voluntary.
        pitReason = PitReason.PR_Voluntary;
        pitStopCount++;
        totalPitTime += actualPitTime;

        // A new lap time from the refreshed fuel, tires and car.
        GenerateLapTime(Mathf.FloorToInt(currentLap), weekendSeed);
        // Time past the end of the stop, which the caller spends driving.
        return pitTimeElapsed - pitTimeTotal;
    }

    // AI: whether the car needs a stop now
    bool AIWantsToPit(bool underCaution)
    {
        // Either threshold set is enough: low fuel, the most worn tire or too much damage.
        if (underCaution)
        {
            return fuelRemaining < kAICautionPitFuelThreshold || LowestWheelIntegrity() < kAICautionPitTiresThreshold || CarDamage > kAICautionPitDamageThreshold;
        }
        return fuelRemaining < kAIPitFuelThreshold || LowestWheelIntegrity() < kAIPitTiresThreshold || CarDamage > kAIPitDamageThreshold;
    }

    void OrderAIPitStop(int weekendSeed)
    {
        // AI stops always take full fuel and all tires, and a full repair only if CarDamage rounds
        // above 0.
        SetPitFuelOrder(PitOrders.FuelFull);
        SetPitTiresOrder(PitOrders.TiresAll);
        SetPitRepairOrder(CarDamage > 0 ? PitOrders.RepairFull : PitOrders.RepairNone);
        OrderToPit(weekendSeed, PitReason.PR_Voluntary);
    }
    #endregion

    #region Cautions
    public float LapsDown
    {
        get { return lapsDown; }
    }

    /// <summary>
    /// The leader's gap in whole laps, floored and never negative: leader at 12.3 and this car at
    /// 10.8 gives 1.
    /// </summary>
    public void CalculateLapsDown(DriverState leader)
    {
        if (leader == null || leader == this)
        {
            lapsDown = 0.0f;
            return;
        }
        lapsDown = Mathf.Max(0.0f, Mathf.Floor(leader.currentLap - currentLap));
    }

    /// <summary>
    /// Uses the first entry of m_racingDrivers as the leader; nothing changes when there is no
    /// simulation or no racing drivers.
    /// </summary>
    public void CalculateLapsDown()
    {
        RaceSimulation simulation = RaceSimulation.S_Instance();
        if (simulation != null && simulation.DriverMan != null && simulation.DriverMan.m_racingDrivers.Count > 0)
        {
            CalculateLapsDown(simulation.DriverMan.m_racingDrivers[0]);
        }
    }

    // The field packs up behind the pace car: this car goes to the given place in the queue
    public void BeginCaution(float lapInQueue)
    {
        // A car in the pits keeps its pit lane progress: the entry lap moves with the new place in
        // the queue.
        if (m_pitting)
        {
            pitEntryLap = lapInQueue - kPitLaneLapProportion * m_pitLaneProgress;
        }
        currentLap = lapInQueue;
        m_cautionActive = true;
        // A new caution allows a new pit decision and ends any draft and the clean lap.
        cautionPitDecisionTaken = false;
        waitingAtCautionPitDecision = false;
        draftLapsRemaining = 0.0f;
        currentLapIsClean = false;
    }

    // Green flag: the car restarts from the given place
    public void EndCaution(int weekendSeed, float restartLap)
    {
        // Same entry-lap shift as BeginCaution, at the restart place.
        if (m_pitting)
        {
            pitEntryLap = restartLap - kPitLaneLapProportion * m_pitLaneProgress;
        }
        currentLap = restartLap;
        m_cautionActive = false;
        m_pittedDuringCaution = false;
        cautionPitDecisionTaken = false;
        waitingAtCautionPitDecision = false;
        currentLapIsClean = false;
        // Caution laps used CautionLapTime, so a racing lap time is made again for the lap the car
        // is on.
        GenerateLapTime(Mathf.FloorToInt(currentLap), weekendSeed);
    }

    float CautionLapTime
    {
        get
        {
            TrackDetails trackDetails = m_raceDetails != null ? m_raceDetails.trackDetails : null;
            float slowestLap = trackDetails != null ? trackDetails.lowEndLapTime : m_baseLapTime;
            // The track's slowest lap times 1.6, at least 1: 32 gives 51.2. Without a track it
            // uses the car's base time.
            return Mathf.Max(1.0f, slowestLap * kCautionLapTimeFactor);
        }
    }

    // Caution lap on which this car may pit: the first for cars on the lead lap, the second for lapped cars
    float CautionPitLap
    {
        // Cars on the lead lap may pit on the first caution lap; lapped cars wait for the second.
        get { return lapsDown < 1.0f ? 1.0f : 2.0f; }
    }

    void ConsiderWaveAround(RaceSimulation simulation)
    {
        // Only a lapped car that is not the lucky dog and not ordered to pit can be waved around,
        // and only if the simulation says it is eligible.
        if (lapsDown >= 1.0f && !m_luckyDog && !OrderedToPit && simulation != null && simulation.IsDriverEligibleForWaveAround(this))
        {
            m_waveAround = true;
        }
    }
    #endregion

    #region Drafting
    public bool Drafting
    {
        get { return draftLapsRemaining > 0.0f; }
    }

    public bool IsEligableForDrafting
    {
        // A car already drafting, pitting, out, or under caution can't start a new draft.
        get { return stillRunning && !m_pitting && !m_cautionActive && !Drafting; }
    }

    /// <summary>
    /// Laps count down at line crossings, so 1.5 laps lasts two crossings (1.5 to 0.5, then to
    /// -0.5).
    /// </summary>
    public void StartDraft(float laps, DriverState buddy)
    {
        m_draftBuddy = buddy;
        m_draftBuddyNumber = buddy != null ? buddy.DriverNumber : 0;
        draftLapsRemaining = laps;
    }
    #endregion

    #region Race progress
    /// <summary>
    /// The fractional gap, always in 0..1. A at 10.9 and B at 11.1 gives 0.2; A at 11.1 and B at
    /// 10.9 gives -0.2 - floor(-0.2) = 0.8.
    /// </summary>
    public static float DistanceOnTrackBetween(DriverState driverA, DriverState driverB)
    {
        // how far driver B is ahead of driver A around the track, as a proportion of a lap
        float distance = driverB.currentLap - driverA.currentLap;
        return distance - Mathf.Floor(distance);
    }

    public static int CompareOnTrackPosition(DriverState driverA, DriverState driverB)
    {
        // The car furthest round the race comes first; on an exact tie the earlier race position
        // wins.
        int compare = -driverA.currentLap.CompareTo(driverB.currentLap);
        if (compare == 0)
        {
            compare = driverA.racePosition.CompareTo(driverB.racePosition);
        }
        return compare;
    }

    /// <summary>
    /// Swaps only the on-track place (lap, lap time, laps down); best laps, fuel and tires stay
    /// with each driver.
    /// </summary>
    public void SwapLapDataWith(DriverState other)
    {
        float lap = currentLap;
        float lapTime = m_currentLapTime;
        float down = lapsDown;

        currentLap = other.currentLap;
        m_currentLapTime = other.m_currentLapTime;
        lapsDown = other.lapsDown;

        other.currentLap = lap;
        other.m_currentLapTime = lapTime;
        other.lapsDown = down;
    }

    // drivers[slot] moves to the place on track of drivers[desiredOrder[slot]]
    public static void RearrangeDriversIntoOrder(DriverState[] drivers, int[] desiredOrder)
    {
        // Takes a snapshot first, so each move reads the original values even after earlier slots
        // are overwritten; for two drivers, [1, 0] swaps them.
        float[] laps = new float[drivers.Length];
        float[] lapTimes = new float[drivers.Length];
        float[] downs = new float[drivers.Length];
        for (int i = 0; i < drivers.Length; i++)
        {
            if (drivers[i] != null)
            {
                laps[i] = drivers[i].currentLap;
                lapTimes[i] = drivers[i].m_currentLapTime;
                downs[i] = drivers[i].lapsDown;
            }
        }

        for (int i = 0; i < drivers.Length; i++)
        {
            int target = desiredOrder[i];
            // Skips empty slots and targets out of range, and leaves those drivers where they are.
            if (drivers[i] == null || target < 0 || target >= drivers.Length || drivers[target] == null)
            {
                continue;
            }
            drivers[i].currentLap = laps[target];
            drivers[i].m_currentLapTime = lapTimes[target];
            drivers[i].lapsDown = downs[target];
        }
    }

    public void UpdateSimulationProgress(float simulationDelta, int weekendSeed)
    {
        RaceSimulation simulation = RaceSimulation.S_Instance();

        // The pace car has its own movement and never pits, wears or runs out.
        if (IsPaceCar)
        {
            UpdatePaceCar(simulationDelta, simulation);
            return;
        }

        // A car out of the race doesn't move.
        if (!stillRunning)
        {
            return;
        }

        float time = simulationDelta;

        // carrying on from the player's decision whether to pit under caution
        if (waitingAtCautionPitDecision)
        {
            waitingAtCautionPitDecision = false;
            if (OrderedToPit)
            {
                StartPitStop(weekendSeed);
            }
            else
            {
                ConsiderWaveAround(simulation);
            }
        }

        if (m_pitting)
        {
            // A stop uses up time first; only leftover time, once the stop ends, is driven.
            time = UpdatePitStop(time, weekendSeed);
            if (m_pitting || time <= 0.0f)
            {
                return;
            }
        }

        // running dry: the car is towed back to the pits
        if (fuelRemaining <= 0.0f && !unlimitedFuel && !towingBackToPits)
        {
            // Running dry orders a forced fuel stop and starts towing; the check for towing keeps
            // this from repeating each tick.
            OrderToPit(weekendSeed, PitReason.PR_ForcedFuel);
            towingBackToPits = true;
        }
        else if (LowestWheelIntegrity() < kCriticalTiresIntegrity && !unlimitedTyres && !OrderedToPit)
        {
            // A tire below 5% forces a tire stop, unless a stop is already ordered.
            OrderToPit(weekendSeed, PitReason.PR_ForcedTyres);
        }

        // Under caution every car runs the caution pace, whatever its own lap time.
        float lapTime = m_cautionActive ? CautionLapTime : m_currentLapTime;
        if (towingBackToPits)
        {
            // Towing at 0.25 of racing speed makes the lap four times as long.
            lapTime /= kTowingSpeedFactor;
        }

        float lapBefore = currentLap;
        // At least 1 keeps a zero lap time from dividing by zero; 0.5 s of a 30 s lap moves the
        // car 1/60 of a lap.
        currentLap += time / Mathf.Max(1.0f, lapTime);
        currentLapElapsed += time;
        UseFuelAndTires(time);

        // Floors show whether the line was crossed this tick; at most one crossing is handled per
        // tick.
        int lineBefore = Mathf.FloorToInt(lapBefore);
        int lineAfter = Mathf.FloorToInt(currentLap);
        if (lineAfter > lineBefore)
        {
            // The part of this tick spent past the line: at lap 12.02 with a 30 s lap, 0.6 s.
            float timeAfterLine = (currentLap - lineAfter) * lapTime;
            // Crossing from below 0 (the grid) is the start, not a completed lap.
            OnCrossedLine(lineAfter, lineBefore >= 0, timeAfterLine, weekendSeed, simulation);
        }
    }

    void OnCrossedLine(int lap, bool completedALap, float timeAfterLine, int weekendSeed, RaceSimulation simulation)
    {
        // lap times
        if (completedALap && currentLapIsClean)
        {
            // The lap's time is the elapsed time minus the overshoot past the line; only positive
            // times below the best count.
            float lapTime = currentLapElapsed - timeAfterLine;
            if (lapTime > 0.0f && lapTime < m_bestLapTime)
            {
                m_bestLapTime = lapTime;
            }
        }
        // The next lap's clock starts with the overshoot already on it.
        currentLapElapsed = timeAfterLine;
        // The new lap is clean only if it starts under green and not towing; stops and cautions
        // can clear it later.
        currentLapIsClean = !m_cautionActive && !towingBackToPits;

        // Uses the position from before this crossing is settled; the leader gets one lap led.
        if (completedALap && racePosition == 0)
        {
            lapsAsLeader += 1.0f;
        }

        if (draftLapsRemaining > 0.0f)
        {
            draftLapsRemaining -= 1.0f;
            if (draftLapsRemaining <= 0.0f)
            {
                // The buddy reference is dropped when the draft ends, so the number no longer
                // matters.
                m_draftBuddy = null;
            }
        }

        if (!m_cautionActive)
        {
            // the first car over the line starts the next lap of the race
            if (simulation != null && lap > simulation.CurrentLap)
            {
                // Under green, the first car to reach a new lap moves the race's lap counter on.
                simulation.SetCurrentLap(lap);
            }

            // Laps down is refreshed at each green-flag crossing.
            CalculateLapsDown();
        }

        if (m_cautionActive)
        {
            // The decision is taken once, on the first crossing from the pit lap this car is
            // allowed (CautionPitLap).
            if (!cautionPitDecisionTaken && simulation != null && simulation.UnderCaution && simulation.CurrentCautionLap >= CautionPitLap)
            {
                // The flag is set first, so a later crossing in the same caution doesn't ask
                // again.
                cautionPitDecisionTaken = true;
                if (PlayerControlled)
                {
                    // wait on the line for the player to decide
                    currentLap = lap;
                    // The player's car is parked on the line and the leftover time goes to the
                    // simulation while it waits. The next UpdateSimulationProgress acts on the
                    // choice.
                    waitingAtCautionPitDecision = true;
                    simulation.TiggerPlayerCautionPitDecision();
                    simulation.SetPlayerCautionTickTimeRemaining(timeAfterLine);
                    return;
                }

                // AI cars use the looser caution thresholds; a car that doesn't pit may be waved
                // around instead.
                if (AIWantsToPit(true))
                {
                    OrderAIPitStop(weekendSeed);
                }
                else
                {
                    ConsiderWaveAround(simulation);
                }

                if (OrderedToPit)
                {
                    // Snapping to the line lets the stop begin exactly at the crossing, and the
                    // leftover time starts it at once.
                    currentLap = lap;
                    StartPitStop(weekendSeed);
                    UpdatePitStop(timeAfterLine, weekendSeed);
                }
            }
            // Under caution no new lap time is made, since the caution pace applies.
            return;
        }

        // AI checks its green-flag needs only at the line and only if not already ordered in.
        if (!PlayerControlled && !OrderedToPit && AIWantsToPit(false))
        {
            OrderAIPitStop(weekendSeed);
        }

        if (OrderedToPit)
        {
            // Same entry as under caution: the stop starts at the line, then uses the leftover
            // time.
            currentLap = lap;
            StartPitStop(weekendSeed);
            UpdatePitStop(timeAfterLine, weekendSeed);
            return;
        }

        // A normal lap: a new time for it with the current strategy, wear, damage and draft.
        GenerateLapTime(lap, weekendSeed);
    }

    void UpdatePaceCar(float simulationDelta, RaceSimulation simulation)
    {
        // The pace car only moves under caution.
        if (!m_cautionActive)
        {
            return;
        }

        float lapBefore = currentLap;
        // No Max guard is needed, because CautionLapTime is already at least 1.
        currentLap += simulationDelta / CautionLapTime;

        int lap = Mathf.FloorToInt(currentLap);
        // Under caution the pace car crossing the line moves the race's lap counter.
        if (lap > Mathf.FloorToInt(lapBefore) && simulation != null && lap > simulation.CurrentLap)
        {
            // the pace car leads the race under caution, so it counts the caution laps down
            simulation.SetCurrentLap(lap);
        }
    }
    #endregion

    #region Season
    /// <summary>
    /// Also resets the last-race fields, so the screens show no last race.
    /// </summary>
    void ResetSeasonStatistics()
    {
        seasonPoints = 0;
        nonChasePoints = 0;
        chasePoints = 0;
        seasonWins = 0;
        seasonPoles = 0;
        seasonLapsLed = 0;
        seasonRacesRan = 0;
        seasonRank = -1;
        seasonPointsBehindLeader = 0;
        seasonBestFinishPosition = -1;
        seasonTotalStartPositions = 0;
        seasonTotalFinishPositions = 0;
        chaseEligibility = ChaseEligibility.NotEligible;
        chaseRoundWins = 0;
        pointsThisRace = 0;
        standingInLastRace = -1;
        startPositionInLastRace = -1;
        lapsLedInLastRace = 0;
        seasonRankBeforeLastRace = -1;
    }

    /// <summary>
    /// Positions are 0-based, so an average of 0 means every race was won; -1 means no races yet.
    /// </summary>
    public float SeasonAverageStartPosition
    {
        get { return seasonRacesRan > 0 ? (float)seasonTotalStartPositions / seasonRacesRan : -1.0f; }
    }

    public float SeasonAverageFinishPosition
    {
        get { return seasonRacesRan > 0 ? (float)seasonTotalFinishPositions / seasonRacesRan : -1.0f; }
    }

    /// <summary>
    /// Positive means the driver moved up: rank 5 before and 3 now gives +2. It is 0 when either
    /// rank is missing.
    /// </summary>
    public int deltaRankFromLastRace
    {
        get
        {
            if (seasonRankBeforeLastRace < 0 || seasonRank < 0)
            {
                return 0;
            }
            return seasonRankBeforeLastRace - seasonRank;
        }
    }

    public bool ParticipatingInChase
    {
        get
        {
            switch (chaseEligibility)
            {
                case ChaseEligibility.LockedIn:
                case ChaseEligibility.ContendingRound:
                case ChaseEligibility.ThroughToNextRound:
                case ChaseEligibility.InDangerOfElimination:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Call once per race, with final positions set and before UpdateSeasonRanking, so
    /// seasonRankBeforeLastRace captures the old rank.
    /// </summary>
    public static void UpdateSeasonStatsAfterRace(List<DriverState> drivers)
    {
        foreach (DriverState driver in drivers)
        {
            // Only whole laps led count toward points and stats.
            int lapsLed = Mathf.FloorToInt(driver.lapsAsLeader);
            int points = RewardMechanics.PointsForCompletingRace(driver.racePosition, lapsLed);
            // Points go to the Chase total in races with chaseRound above zero, and to the
            // non-Chase total otherwise.
            bool chaseRace = driver.m_raceDetails != null && driver.m_raceDetails.chaseRound > 0;

            driver.seasonRankBeforeLastRace = driver.seasonRank;
            driver.pointsThisRace = points;
            driver.seasonPoints += points;
            if (chaseRace)
            {
                driver.chasePoints += points;
            }
            else
            {
                driver.nonChasePoints += points;
            }

            driver.seasonRacesRan++;
            driver.seasonTotalStartPositions += driver.startPosition;
            driver.seasonTotalFinishPositions += driver.racePosition;
            // Lower is better, and -1 (no race yet) is always replaced.
            if (driver.seasonBestFinishPosition < 0 || driver.racePosition < driver.seasonBestFinishPosition)
            {
                driver.seasonBestFinishPosition = driver.racePosition;
            }
            driver.seasonLapsLed += lapsLed;

            // A win is racePosition 0; a pole is startPosition 0. Both also raise the lifetime
            // totals.
            if (driver.racePosition == 0)
            {
                driver.seasonWins++;
                driver.lifetimeSprintCupWins++;
                if (chaseRace)
                {
                    driver.chaseRoundWins++;
                }
            }
            if (driver.startPosition == 0)
            {
                driver.seasonPoles++;
                driver.lifetimePoles++;
            }
            driver.lifetimeStarts++;

            driver.standingInLastRace = driver.racePosition;
            driver.startPositionInLastRace = driver.startPosition;
            driver.lapsLedInLastRace = lapsLed;
        }
    }

    static int CompareOnSeasonPoints(DriverState driverA, DriverState driverB)
    {
        // More points first, then more wins.
        int compare = -driverA.seasonPoints.CompareTo(driverB.seasonPoints);
        if (compare == 0)
        {
            compare = -driverA.seasonWins.CompareTo(driverB.seasonWins);
        }
        // Then the better best finish, with no finish at all last; then the driver number for a
        // fixed order.
        if (compare == 0 && driverA.seasonBestFinishPosition != driverB.seasonBestFinishPosition)
        {
            // a driver without a finish comes last
            if (driverA.seasonBestFinishPosition < 0) return 1;
            if (driverB.seasonBestFinishPosition < 0) return -1;
            compare = driverA.seasonBestFinishPosition.CompareTo(driverB.seasonBestFinishPosition);
        }
        if (compare == 0)
        {
            compare = driverA.DriverNumber.CompareTo(driverB.DriverNumber);
        }
        return compare;
    }

    // Ranks the drivers of the season on points; drivers not in it are unranked (-1)
    public static void UpdateSeasonRanking(DriverManager driverManager)
    {
        // Drivers not racing this season lose their rank and gap.
        foreach (DriverState driver in driverManager.drivers)
        {
            if (!driverManager.m_racingDrivers.Contains(driver))
            {
                driver.seasonRank = -1;
                driver.seasonPointsBehindLeader = 0;
            }
        }

        // Ranks are 0-based list positions after sorting, and gaps are measured from the top
        // entry's points.
        List<DriverState> ranked = new List<DriverState>(driverManager.m_racingDrivers);
        ranked.Sort(CompareOnSeasonPoints);

        // With no racing drivers there is no one to rank.
        int leaderPoints = ranked.Count > 0 ? ranked[0].seasonPoints : 0;
        for (int i = 0; i < ranked.Count; i++)
        {
            ranked[i].seasonRank = i;
            ranked[i].seasonPointsBehindLeader = leaderPoints - ranked[i].seasonPoints;
        }
    }

    /// <summary>
    /// Only the champion's lifetime title count changes here; the list isn't read.
    /// </summary>
    public static void UpdateStatsAfterSeason(List<DriverState> drivers, DriverState champion)
    {
        if (champion != null)
        {
            champion.lifetimeChampionshipWins++;
        }
    }

    /// <summary>
    /// Clears each driver's season and ranks by list order until the first race result.
    /// </summary>
    public static void UpdateStatsForSeasonStart(IList<DriverState> drivers)
    {
        for (int i = 0; i < drivers.Count; i++)
        {
            drivers[i].ResetSeasonStatistics();
            drivers[i].seasonRank = i;
        }
    }
    #endregion

    #region Saving
    /// <summary>
    /// The per-driver key root, "&lt;prefix&gt;.driver&lt;number&gt;"; upgrade attributes save
    /// under it as well.
    /// </summary>
    public string PrefsKeyPrefix(string keyPrefix)
    {
        return string.Format("{0}.driver{1}", keyPrefix, DriverNumber);
    }

    string PrefsKey(string keyPrefix, string keySuffix)
    {
        return string.Format("{0}.{1}", PrefsKeyPrefix(keyPrefix), keySuffix);
    }

    /// <summary>
    /// The ".sim." part keeps the race in progress apart from the career keys, so each can be saved
    /// or loaded on its own.
    /// </summary>
    string SimPrefsKey(string keyPrefix, string keySuffix)
    {
        return string.Format("{0}.sim.{1}", PrefsKeyPrefix(keyPrefix), keySuffix);
    }

    static int BoolToInt(bool value)
    {
        return value ? 1 : 0;
    }

    // The driver's career, season and upgrades
    public void SaveToPrefs(IPersistentKeyStore keyStore, string keyPrefix)
    {
        // Null strings are saved as empty ones.
        keyStore.SetString(PrefsKey(keyPrefix, "careerName"), careerName ?? string.Empty);
        keyStore.SetString(PrefsKey(keyPrefix, "careerTeamName"), careerTeamName ?? string.Empty);
        keyStore.SetString(PrefsKey(keyPrefix, "sponsor"), sponsor ?? string.Empty);
        keyStore.SetInt(PrefsKey(keyPrefix, "manufacturer"), (int)manufacturer);
        keyStore.SetInt(PrefsKey(keyPrefix, "driving"), BoolToInt(driving));

        keyStore.SetInt(PrefsKey(keyPrefix, "seasonPoints"), seasonPoints);
        keyStore.SetInt(PrefsKey(keyPrefix, "nonChasePoints"), nonChasePoints);
        keyStore.SetInt(PrefsKey(keyPrefix, "chasePoints"), chasePoints);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonWins"), seasonWins);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonPoles"), seasonPoles);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonLapsLed"), seasonLapsLed);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonRacesRan"), seasonRacesRan);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonRank"), seasonRank);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonPointsBehindLeader"), seasonPointsBehindLeader);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonBestFinishPosition"), seasonBestFinishPosition);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonTotalStartPositions"), seasonTotalStartPositions);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonTotalFinishPositions"), seasonTotalFinishPositions);
        keyStore.SetInt(PrefsKey(keyPrefix, "chaseEligibility"), (int)chaseEligibility);
        keyStore.SetInt(PrefsKey(keyPrefix, "chaseRoundWins"), chaseRoundWins);
        keyStore.SetInt(PrefsKey(keyPrefix, "pointsThisRace"), pointsThisRace);
        keyStore.SetInt(PrefsKey(keyPrefix, "standingInLastRace"), standingInLastRace);
        keyStore.SetInt(PrefsKey(keyPrefix, "startPositionInLastRace"), startPositionInLastRace);
        keyStore.SetInt(PrefsKey(keyPrefix, "lapsLedInLastRace"), lapsLedInLastRace);
        keyStore.SetInt(PrefsKey(keyPrefix, "seasonRankBeforeLastRace"), seasonRankBeforeLastRace);

        keyStore.SetInt(PrefsKey(keyPrefix, "lifetimeStarts"), lifetimeStarts);
        keyStore.SetInt(PrefsKey(keyPrefix, "lifetimeSprintCupWins"), lifetimeSprintCupWins);
        keyStore.SetInt(PrefsKey(keyPrefix, "lifetimeChampionshipWins"), lifetimeChampionshipWins);
        keyStore.SetInt(PrefsKey(keyPrefix, "lifetimePoles"), lifetimePoles);

        // the race result stays for the screens after the race
        keyStore.SetInt(PrefsKey(keyPrefix, "racePosition"), racePosition);
        // Saved again under the career keys, so the result screens have it without the race state.
        keyStore.SetInt(PrefsKey(keyPrefix, "startPosition"), startPosition);

        // Each attribute writes its own keys under the driver's key root.
        string attributePrefix = PrefsKeyPrefix(keyPrefix);
        foreach (UpgradeAttributeState attribute in Attributes)
        {
            attribute.SaveToPrefs(keyStore, attributePrefix);
        }
        // The not yet shown completions are saved too, in the form that
        // ParseRecentlyCompletedUpgrades reads.
        keyStore.SetString(PrefsKey(keyPrefix, "recentlyCompletedUpgrades"), RecentlyCompletedUpgradesString());
    }

    public void LoadFromPrefs(IPersistentKeyStore keyStore, string keyPrefix)
    {
        // seasonPoints is the marker: without it this driver has no career save.
        if (!keyStore.HasKey(PrefsKey(keyPrefix, "seasonPoints")))
        {
            // not saved yet (a driver new to this play state): start from the game data
            DebugOut.LogWarning(string.Format("No saved state for {0}, resetting it", DisplayName));
            // Reset clears PlayerControlled, so it is restored afterwards.
            bool player = PlayerControlled;
            Reset();
            PlayerControlled = player;
            return;
        }

        careerName = keyStore.GetString(PrefsKey(keyPrefix, "careerName"));
        careerTeamName = keyStore.GetString(PrefsKey(keyPrefix, "careerTeamName"));
        sponsor = keyStore.GetString(PrefsKey(keyPrefix, "sponsor"));
        // The ints are cast back to enums with no range check.
        manufacturer = (Car.Manufacturer)keyStore.GetInt(PrefsKey(keyPrefix, "manufacturer"));
        driving = keyStore.GetInt(PrefsKey(keyPrefix, "driving")) == 1;
        // The sponsor and manufacturer may have changed, so the livery must be cached again.
        hasCachedLivery = false;

        seasonPoints = keyStore.GetInt(PrefsKey(keyPrefix, "seasonPoints"));
        nonChasePoints = keyStore.GetInt(PrefsKey(keyPrefix, "nonChasePoints"));
        chasePoints = keyStore.GetInt(PrefsKey(keyPrefix, "chasePoints"));
        seasonWins = keyStore.GetInt(PrefsKey(keyPrefix, "seasonWins"));
        seasonPoles = keyStore.GetInt(PrefsKey(keyPrefix, "seasonPoles"));
        seasonLapsLed = keyStore.GetInt(PrefsKey(keyPrefix, "seasonLapsLed"));
        seasonRacesRan = keyStore.GetInt(PrefsKey(keyPrefix, "seasonRacesRan"));
        seasonRank = keyStore.GetInt(PrefsKey(keyPrefix, "seasonRank"));
        seasonPointsBehindLeader = keyStore.GetInt(PrefsKey(keyPrefix, "seasonPointsBehindLeader"));
        seasonBestFinishPosition = keyStore.GetInt(PrefsKey(keyPrefix, "seasonBestFinishPosition"));
        seasonTotalStartPositions = keyStore.GetInt(PrefsKey(keyPrefix, "seasonTotalStartPositions"));
        seasonTotalFinishPositions = keyStore.GetInt(PrefsKey(keyPrefix, "seasonTotalFinishPositions"));
        chaseEligibility = (ChaseEligibility)keyStore.GetInt(PrefsKey(keyPrefix, "chaseEligibility"));
        chaseRoundWins = keyStore.GetInt(PrefsKey(keyPrefix, "chaseRoundWins"));
        pointsThisRace = keyStore.GetInt(PrefsKey(keyPrefix, "pointsThisRace"));
        standingInLastRace = keyStore.GetInt(PrefsKey(keyPrefix, "standingInLastRace"));
        startPositionInLastRace = keyStore.GetInt(PrefsKey(keyPrefix, "startPositionInLastRace"));
        lapsLedInLastRace = keyStore.GetInt(PrefsKey(keyPrefix, "lapsLedInLastRace"));
        seasonRankBeforeLastRace = keyStore.GetInt(PrefsKey(keyPrefix, "seasonRankBeforeLastRace"));

        lifetimeStarts = keyStore.GetInt(PrefsKey(keyPrefix, "lifetimeStarts"));
        lifetimeSprintCupWins = keyStore.GetInt(PrefsKey(keyPrefix, "lifetimeSprintCupWins"));
        lifetimeChampionshipWins = keyStore.GetInt(PrefsKey(keyPrefix, "lifetimeChampionshipWins"));
        lifetimePoles = keyStore.GetInt(PrefsKey(keyPrefix, "lifetimePoles"));

        // The non-sim copy of the last race's positions; LoadSimStateFromPrefs may overwrite them.
        racePosition = keyStore.GetInt(PrefsKey(keyPrefix, "racePosition"));
        startPosition = keyStore.GetInt(PrefsKey(keyPrefix, "startPosition"));

        string attributePrefix = PrefsKeyPrefix(keyPrefix);
        // Attributes are created if needed, then each loads its own keys.
        foreach (UpgradeAttributeState attribute in Attributes)
        {
            attribute.LoadFromPrefs(keyStore, attributePrefix);
        }
        ParseRecentlyCompletedUpgrades(keyStore.GetString(PrefsKey(keyPrefix, "recentlyCompletedUpgrades")));
    }

    // The race in progress (for resuming and rewinding)
    public void SaveSimStateToPrefs(IPersistentKeyStore keyStore, string keyPrefix)
    {
        // Every field that UpdateSimulationProgress depends on is written, so a loaded race
        // carries on from the same point.
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "currentLap"), currentLap);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "currentLapTime"), m_currentLapTime);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "bestLapTime"), m_bestLapTime);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "baseLapTime"), m_baseLapTime);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "raceDayForm"), m_raceDayForm);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "currentLapElapsed"), currentLapElapsed);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "currentLapIsClean"), BoolToInt(currentLapIsClean));

        keyStore.SetInt(SimPrefsKey(keyPrefix, "racePosition"), racePosition);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "previousRacePosition"), previousRacePosition);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "startPosition"), startPosition);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "pitBox"), pitBox);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "stillRunning"), BoolToInt(stillRunning));
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "lapsAsLeader"), lapsAsLeader);

        keyStore.SetFloat(SimPrefsKey(keyPrefix, "fuelRemaining"), fuelRemaining);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "carIntegrity"), carIntegrity);
        for (int i = 0; i < wheelIntegrity.Length; i++)
        {
            keyStore.SetFloat(SimPrefsKey(keyPrefix, "wheelIntegrity" + i), wheelIntegrity[i]);
        }

        // Strategy and orders are saved as their bit values, so the enum bits must stay where they
        // are.
        keyStore.SetInt(SimPrefsKey(keyPrefix, "strategy"), (int)strategy);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "pitOrders"), (int)pitOrders);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "pitReason"), (int)pitReason);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "unlimitedDamage"), BoolToInt(unlimitedDamage));
        keyStore.SetInt(SimPrefsKey(keyPrefix, "unlimitedFuel"), BoolToInt(unlimitedFuel));
        keyStore.SetInt(SimPrefsKey(keyPrefix, "unlimitedTyres"), BoolToInt(unlimitedTyres));

        keyStore.SetInt(SimPrefsKey(keyPrefix, "pitting"), BoolToInt(m_pitting));
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "pitLaneProgress"), m_pitLaneProgress);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "pitEntryLap"), pitEntryLap);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "pitTimeElapsed"), pitTimeElapsed);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "pitTimeTotal"), pitTimeTotal);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "pitServiceDone"), BoolToInt(pitServiceDone));
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "actualPitTime"), actualPitTime);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "pitStopCount"), pitStopCount);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "totalPitTime"), totalPitTime);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "towingBackToPits"), BoolToInt(towingBackToPits));

        keyStore.SetInt(SimPrefsKey(keyPrefix, "cautionActive"), BoolToInt(m_cautionActive));
        keyStore.SetInt(SimPrefsKey(keyPrefix, "luckyDog"), BoolToInt(m_luckyDog));
        keyStore.SetInt(SimPrefsKey(keyPrefix, "waveAround"), BoolToInt(m_waveAround));
        keyStore.SetInt(SimPrefsKey(keyPrefix, "pittedDuringCaution"), BoolToInt(m_pittedDuringCaution));
        keyStore.SetInt(SimPrefsKey(keyPrefix, "wantsToPitDuringCaution"), BoolToInt(wantsToPitDuringCaution));
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "lapsDown"), lapsDown);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "cautionPitDecisionTaken"), BoolToInt(cautionPitDecisionTaken));
        keyStore.SetInt(SimPrefsKey(keyPrefix, "waitingAtCautionPitDecision"), BoolToInt(waitingAtCautionPitDecision));

        // A car not drafting is saved with no buddy and no laps left.
        keyStore.SetInt(SimPrefsKey(keyPrefix, "draftBuddyNumber"), Drafting ? m_draftBuddyNumber : 0);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "draftLapsRemaining"), Drafting ? draftLapsRemaining : 0.0f);

        keyStore.SetFloat(SimPrefsKey(keyPrefix, "qualifyingLap1"), qualifyingLap1);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "qualifyingLap2"), qualifyingLap2);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "qualifyingOrder"), qualifyingOrder);
        // The qualifying state is saved as its raw value.
        keyStore.SetInt(SimPrefsKey(keyPrefix, "qualifyingState"), qualifyingState);
    }

    public void LoadSimStateFromPrefs(IPersistentKeyStore keyStore, string keyPrefix)
    {
        // Without a saved race the current state is left as it is.
        if (!keyStore.HasKey(SimPrefsKey(keyPrefix, "currentLap")))
        {
            return;
        }

        currentLap = keyStore.GetFloat(SimPrefsKey(keyPrefix, "currentLap"));
        m_currentLapTime = keyStore.GetFloat(SimPrefsKey(keyPrefix, "currentLapTime"));
        m_bestLapTime = keyStore.GetFloat(SimPrefsKey(keyPrefix, "bestLapTime"));
        m_baseLapTime = keyStore.GetFloat(SimPrefsKey(keyPrefix, "baseLapTime"));
        m_raceDayForm = keyStore.GetFloat(SimPrefsKey(keyPrefix, "raceDayForm"));
        currentLapElapsed = keyStore.GetFloat(SimPrefsKey(keyPrefix, "currentLapElapsed"));
        currentLapIsClean = keyStore.GetInt(SimPrefsKey(keyPrefix, "currentLapIsClean")) == 1;

        racePosition = keyStore.GetInt(SimPrefsKey(keyPrefix, "racePosition"));
        previousRacePosition = keyStore.GetInt(SimPrefsKey(keyPrefix, "previousRacePosition"));
        startPosition = keyStore.GetInt(SimPrefsKey(keyPrefix, "startPosition"));
        pitBox = keyStore.GetInt(SimPrefsKey(keyPrefix, "pitBox"));
        stillRunning = keyStore.GetInt(SimPrefsKey(keyPrefix, "stillRunning")) == 1;
        lapsAsLeader = keyStore.GetFloat(SimPrefsKey(keyPrefix, "lapsAsLeader"));

        fuelRemaining = keyStore.GetFloat(SimPrefsKey(keyPrefix, "fuelRemaining"));
        carIntegrity = keyStore.GetFloat(SimPrefsKey(keyPrefix, "carIntegrity"));
        for (int i = 0; i < wheelIntegrity.Length; i++)
        {
            wheelIntegrity[i] = keyStore.GetFloat(SimPrefsKey(keyPrefix, "wheelIntegrity" + i));
        }

        // Bit values are cast straight back.
        strategy = (Strategy)keyStore.GetInt(SimPrefsKey(keyPrefix, "strategy"));
        pitOrders = (PitOrders)keyStore.GetInt(SimPrefsKey(keyPrefix, "pitOrders"));
        pitReason = (PitReason)keyStore.GetInt(SimPrefsKey(keyPrefix, "pitReason"));
        unlimitedDamage = keyStore.GetInt(SimPrefsKey(keyPrefix, "unlimitedDamage")) == 1;
        unlimitedFuel = keyStore.GetInt(SimPrefsKey(keyPrefix, "unlimitedFuel")) == 1;
        unlimitedTyres = keyStore.GetInt(SimPrefsKey(keyPrefix, "unlimitedTyres")) == 1;

        m_pitting = keyStore.GetInt(SimPrefsKey(keyPrefix, "pitting")) == 1;
        m_pitLaneProgress = keyStore.GetFloat(SimPrefsKey(keyPrefix, "pitLaneProgress"));
        pitEntryLap = keyStore.GetFloat(SimPrefsKey(keyPrefix, "pitEntryLap"));
        pitTimeElapsed = keyStore.GetFloat(SimPrefsKey(keyPrefix, "pitTimeElapsed"));
        pitTimeTotal = keyStore.GetFloat(SimPrefsKey(keyPrefix, "pitTimeTotal"));
        pitServiceDone = keyStore.GetInt(SimPrefsKey(keyPrefix, "pitServiceDone")) == 1;
        actualPitTime = keyStore.GetFloat(SimPrefsKey(keyPrefix, "actualPitTime"));
        pitStopCount = keyStore.GetInt(SimPrefsKey(keyPrefix, "pitStopCount"));
        totalPitTime = keyStore.GetFloat(SimPrefsKey(keyPrefix, "totalPitTime"));
        towingBackToPits = keyStore.GetInt(SimPrefsKey(keyPrefix, "towingBackToPits")) == 1;

        m_cautionActive = keyStore.GetInt(SimPrefsKey(keyPrefix, "cautionActive")) == 1;
        m_luckyDog = keyStore.GetInt(SimPrefsKey(keyPrefix, "luckyDog")) == 1;
        m_waveAround = keyStore.GetInt(SimPrefsKey(keyPrefix, "waveAround")) == 1;
        m_pittedDuringCaution = keyStore.GetInt(SimPrefsKey(keyPrefix, "pittedDuringCaution")) == 1;
        wantsToPitDuringCaution = keyStore.GetInt(SimPrefsKey(keyPrefix, "wantsToPitDuringCaution")) == 1;
        lapsDown = keyStore.GetFloat(SimPrefsKey(keyPrefix, "lapsDown"));
        cautionPitDecisionTaken = keyStore.GetInt(SimPrefsKey(keyPrefix, "cautionPitDecisionTaken")) == 1;
        waitingAtCautionPitDecision = keyStore.GetInt(SimPrefsKey(keyPrefix, "waitingAtCautionPitDecision")) == 1;

        // the buddy itself is linked by the driver manager
        m_draftBuddyNumber = keyStore.GetInt(SimPrefsKey(keyPrefix, "draftBuddyNumber"));
        // A positive value only means drafting once the buddy is linked again; until then,
        // m_draftBuddy is null.
        draftLapsRemaining = keyStore.GetFloat(SimPrefsKey(keyPrefix, "draftLapsRemaining"));
        m_draftBuddy = null;

        qualifyingLap1 = keyStore.GetFloat(SimPrefsKey(keyPrefix, "qualifyingLap1"));
        qualifyingLap2 = keyStore.GetFloat(SimPrefsKey(keyPrefix, "qualifyingLap2"));
        qualifyingOrder = keyStore.GetInt(SimPrefsKey(keyPrefix, "qualifyingOrder"));
        // Qualifying is restored last; HasQualified and the rest read it directly.
        qualifyingState = keyStore.GetInt(SimPrefsKey(keyPrefix, "qualifyingState"));
    }
    #endregion
}
