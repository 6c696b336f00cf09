/*
 * Builds the game's content at runtime from fixed tables. Build creates GameObjects with
 * components for the car models and sponsors, the teams and drivers, the tracks with their season
 * and tutorial races, and the upgrade attributes, and writes them into GameData and the
 * DriverManager. Order inside Build matters: the car manager is made first because every driver
 * and the pace car take their car object from it, and races are hung under track objects found by
 * their index in the track table. Tables refer to each other by array index (a driver's team, a
 * race's track), so reordering one table changes what the others point to. WireCareer runs after
 * Build and passes CarPrefabManager.FindSponsor the same ids that BuildCars gave the sponsor
 * objects as names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The game's content, as GameScene carried it: the teams and drivers (DriverList, and a DriverState each on
    /// the DriverManager), the pace car, the tracks with their races (GameData's "Tracks"), the season and the
    /// tutorial races, the car models and sponsors (CarPrefabManager) and the upgrade attributes with their
    /// specialisations (root object "UpgradeAttributes", named as in the server's upgrade data).
    /// The numbers of the upgrades, training, sponsors' terms and the like come from the server data at start
    /// (Game.initGameData), so only what that data does not carry is set here.</summary>
    public static class GameContent
    {
        #region Data
        // Teams: name, manufacturer, strength (1..4: how far their cars are upgraded when a career or season starts)
        struct Team { public string name; public Car.Manufacturer manufacturer; public int strength; public Team(string n, Car.Manufacturer m, int s) { name = n; manufacturer = m; strength = s; } }
        /// <summary>
        /// A team's position in this array is its index: Driver.team refers to it (0 to 7), and
        /// BuildDrivers keeps TeamDetails in the same order. Strength feeds TeamUpgrades and the
        /// team's three training levels.
        /// </summary>
        static readonly Team[] kTeams =
        {
            new Team("Redline Motorsports", Car.Manufacturer.Chevy, 4),
            new Team("Blue Oval Racing", Car.Manufacturer.Ford, 4),
            new Team("Summit Racing Group", Car.Manufacturer.Toyota, 3),
            new Team("Thunder Valley Racing", Car.Manufacturer.Chevy, 3),
            new Team("Crossroads Motorsports", Car.Manufacturer.Ford, 2),
            new Team("Harbor Point Racing", Car.Manufacturer.Toyota, 2),
            new Team("Ironwood Racing", Car.Manufacturer.Chevy, 1),
            new Team("Lakeside Motorsports", Car.Manufacturer.Ford, 1),
        };

        // Drivers: number, name, team, ability (0..1), aggression (0..1). The numbers are those of the season tiers
        // (TeirSelectMenu's and ServerListener's tier data), weakest tier first; 7 sits out the career
        // (CareerState.excludedDrivers), which leaves the 42 opponents a 43 car field needs.
        struct Driver { public int number; public string name; public int team; public float ability; public float aggression; public Driver(int n, string s, int t, float a, float g) { number = n; name = s; team = t; ability = a; aggression = g; } }
        /// <summary>
        /// Order counts twice here: each driver's index picks a row of kTrackTypeOffsets, and the
        /// DriverState array is built in this order right after the player's. The 43 numbers are
        /// all distinct, which keeps the Driver_&lt;number&gt; object names under the DriverManager
        /// unique.
        /// </summary>
        static readonly Driver[] kDrivers =
        {
            new Driver(98, "Cody Marsh", 7, 0.36f, 0.30f),
            new Driver(95, "Wade Pruitt", 7, 0.38f, 0.55f),
            new Driver(35, "Dale Hensley", 6, 0.40f, 0.45f),
            new Driver(33, "Travis Kimble", 6, 0.37f, 0.70f),
            new Driver(51, "Luke Barlow", 7, 0.42f, 0.40f),
            new Driver(21, "Rusty Calder", 6, 0.44f, 0.50f),
            new Driver(87, "Hank Dorsey", 7, 0.39f, 0.25f),
            new Driver(6, "Billy Ray Tanner", 5, 0.45f, 0.60f),
            new Driver(777, "Jimmy Lockett", 7, 0.35f, 0.80f),

            new Driver(55, "Tony Varga", 5, 0.47f, 0.45f),
            new Driver(10, "Casey Whitlow", 4, 0.49f, 0.35f),
            new Driver(34, "Mitch Garrity", 6, 0.46f, 0.65f),
            new Driver(14, "Shane Colter", 4, 0.52f, 0.55f),
            new Driver(7, "Earl Haskins", 5, 0.48f, 0.50f),
            new Driver(93, "Derek Pike", 7, 0.45f, 0.40f),
            new Driver(83, "Josh Landry", 5, 0.50f, 0.30f),
            new Driver(47, "Ray Benton", 6, 0.53f, 0.45f),
            new Driver(30, "Kyle Ashby", 4, 0.51f, 0.75f),

            new Driver(27, "Matt Dunning", 3, 0.57f, 0.50f),
            new Driver(17, "Greg Sutter", 2, 0.59f, 0.40f),
            new Driver(43, "Bobby Nolan", 3, 0.56f, 0.35f),
            new Driver(31, "Clint Reyes", 4, 0.60f, 0.60f),
            new Driver(42, "Jake Morrow", 3, 0.62f, 0.70f),
            new Driver(9, "Curtis Fay", 2, 0.58f, 0.45f),
            new Driver(11, "Brent Oakley", 3, 0.63f, 0.55f),
            new Driver(13, "Dusty Rhodes", 5, 0.55f, 0.85f),
            new Driver(38, "Wes Cantrell", 4, 0.61f, 0.30f),

            new Driver(22, "Chase Holloway", 2, 0.66f, 0.50f),
            new Driver(78, "Marty Beck", 3, 0.68f, 0.60f),
            new Driver(39, "Ricky Dawes", 2, 0.67f, 0.40f),
            new Driver(5, "Tanner Boyd", 1, 0.70f, 0.45f),
            new Driver(99, "Colt Ferris", 1, 0.72f, 0.65f),
            new Driver(2, "Brad Keller", 1, 0.74f, 0.55f),
            new Driver(1, "Jamie Mercer", 0, 0.71f, 0.50f),
            new Driver(56, "Ross Whitaker", 2, 0.69f, 0.35f),

            new Driver(48, "Jimmie Stroud", 0, 0.80f, 0.45f),
            new Driver(20, "Tony Sterling", 0, 0.78f, 0.60f),
            new Driver(29, "Kevin Harlan", 1, 0.77f, 0.70f),
            new Driver(18, "Kyle Brandt", 0, 0.82f, 0.75f),
            new Driver(88, "Dale Jarrett Jr.", 1, 0.79f, 0.40f),
            new Driver(24, "Jeff Garner", 0, 0.84f, 0.50f),
            new Driver(16, "Greg Bowen", 1, 0.76f, 0.45f),
            new Driver(15, "Clint Bower", 2, 0.75f, 0.55f),
        };

        // How each driver's ability shifts by kind of track (Intermediate, Plate, Road, Short, Speedway), in turn
        static readonly float[][] kTrackTypeOffsets =
        {
            new float[] { 0.03f, -0.02f, -0.05f, 0.00f, 0.04f },
            new float[] { -0.02f, 0.05f, -0.03f, 0.02f, 0.00f },
            new float[] { 0.00f, -0.04f, 0.06f, -0.02f, 0.01f },
            new float[] { 0.01f, 0.00f, -0.02f, 0.05f, -0.03f },
            new float[] { -0.03f, 0.02f, 0.03f, -0.04f, 0.02f },
        };

        // Tracks: display name, scene, kind, length (miles), fastest and slowest race lap (s), the same when
        // qualifying, layout (Resources/TrackDefinitions/<name>) and how much each area counts there
        // (top speed, acceleration, grip, braking, durability)
        struct Track
        {
            /// <summary>
            /// type must be one TrackType value; races and specialisations compare against it.
            /// </summary>
            public string name; public string scene; public TrackType type; public float length;
            public float fastest; public float slowest; public float fastestQualifying; public float slowestQualifying;
            /// <summary>
            /// areas needs at least five entries; BuildTracksAndRaces reads indexes 0 to 4 as top
            /// speed, acceleration, grip, braking and durability.
            /// </summary>
            public string layout; public float[] areas;
            public Track(string n, string s, TrackType t, float l, float f, float sl, float fq, float sq, string lay, float[] a)
            { name = n; scene = s; type = t; length = l; fastest = f; slowest = sl; fastestQualifying = fq; slowestQualifying = sq; layout = lay; areas = a; }
        }
        /// <summary>
        /// A track's index here is what Race.track refers to, and BuildTracksAndRaces builds its
        /// list in this same order.
        /// </summary>
        static readonly Track[] kTracks =
        {
            new Track("Riverside Speedway", "Track_Intermediate", TrackType.Intermediate, 1.5f, 29.5f, 31.5f, 29.0f, 31.0f, "Intermediate", new float[] { 0.8f, 0.6f, 0.75f, 0.4f, 0.5f }),
            new Track("Bristow Motor Speedway", "Track_Short", TrackType.Short, 0.53f, 15.2f, 16.4f, 15.0f, 16.2f, "Short", new float[] { 0.3f, 0.9f, 0.6f, 0.85f, 0.8f }),
            new Track("Tallow Superspeedway", "Track_Plate", TrackType.Plate, 2.66f, 48.5f, 50.5f, 48.0f, 50.0f, "Plate", new float[] { 1.0f, 0.4f, 0.3f, 0.2f, 0.6f }),
            new Track("Glen Valley Road Course", "Track_Road", TrackType.Road, 2.45f, 71.0f, 75.0f, 70.0f, 74.0f, "Road", new float[] { 0.5f, 0.7f, 0.9f, 1.0f, 0.5f }),
        };

        // Races: number, name, track, laps, chase round (0: the regular season), prize for the win
        struct Race
        {
            /// <summary>
            /// laps is a float and is copied as-is to RaceDetails.m_numberofLaps; maxPrize is the
            /// win prize in whole units.
            /// </summary>
            public int number; public string name; public int track; public float laps; public int chaseRound; public int maxPrize;
            public Race(int n, string s, int t, float l, int c, int p) { number = n; name = s; track = t; laps = l; chaseRound = c; maxPrize = p; }
        }
        /// <summary>
        /// Each entry becomes a RaceDetails under its track's object; track must be a valid index
        /// into kTracks (0 to 3) or the list lookup throws.
        /// </summary>
        static readonly Race[] kSeason =
        {
            new Race(1, "Riverside 400", 0, 60, 0, 120000),
            new Race(2, "Bristow 250", 1, 80, 0, 120000),
            new Race(3, "Tallow 500", 2, 40, 0, 150000),
            new Race(4, "Glen Valley 200", 3, 30, 0, 150000),
            new Race(5, "Riverside 500", 0, 60, 0, 180000),
            new Race(6, "Bristow Night Race", 1, 80, 0, 180000),
            new Race(7, "Tallow Chase 500", 2, 40, 1, 250000),
            new Race(8, "Glen Valley Championship", 3, 30, 1, 300000),
        };
        /// <summary>
        /// Tutorial races reuse the season tracks but each receives its own copy of
        /// kTutorialPlacings.
        /// </summary>
        static readonly Race[] kTutorials =
        {
            new Race(1, "Rookie Test", 0, 40, 0, 20000),
            new Race(2, "Short Track Lesson", 1, 60, 0, 20000),
            new Race(3, "Upgrade Trial", 0, 40, 0, 30000),
            new Race(4, "Crew Challenge", 2, 30, 0, 30000),
        };
        // Tutorial stars: 1-based finishing places needed for one, two and three stars
        static readonly int[] kTutorialPlacings = { 30, 20, 10 };

        // Sponsors: id (object name), display name, bucks, credits, per race bonus, top 10 bonus, days to negotiate,
        // visible by default. The first four are unlocked from the start (CareerState.initiallyUnlockedSponsors);
        // the others are the career's unlock rewards (see WireCareer).
        struct Sponsor
        {
            /// <summary>
            /// id is both the object's name and the stem of its resource paths; name is only the
            /// display text, so it may contain spaces while id must not.
            /// </summary>
            public string id; public string name; public int bucks; public int credits; public int perRace; public int top10; public int days; public bool visible;
            public Sponsor(string i, string n, int b, int c, int p, int t, int d, bool v) { id = i; name = n; bucks = b; credits = c; perRace = p; top10 = t; days = d; visible = v; }
        }
        /// <summary>
        /// The thirteen entries with visible false are exactly the thirteen that WireCareer assigns
        /// as unlock rewards, each used once.
        /// </summary>
        static readonly Sponsor[] kSponsors =
        {
            new Sponsor("Sprint", "Sprint", 0, 0, 5000, 5000, 1, true),
            new Sponsor("Sirius", "Sirius", 10, 75000, 7500, 7500, 1, true),
            new Sponsor("Sunoco", "Sunoco", 20, 150000, 10000, 10000, 1, true),
            new Sponsor("HD", "HD", 30, 250000, 12500, 12500, 2, true),

            new Sponsor("ApexOil", "Apex Oil", 15, 100000, 8000, 8000, 1, false),
            new Sponsor("BoltEnergy", "Bolt Energy", 20, 125000, 9000, 9000, 1, false),
            new Sponsor("CrownTools", "Crown Tools", 25, 175000, 11000, 11000, 2, false),
            new Sponsor("DashParts", "Dash Parts", 20, 150000, 10000, 10000, 1, false),
            new Sponsor("EagleTires", "Eagle Tires", 25, 200000, 12000, 12000, 2, false),
            new Sponsor("FleetFreight", "Fleet Freight", 35, 300000, 15000, 15000, 2, false),
            new Sponsor("GrandMotors", "Grand Motors", 50, 500000, 25000, 25000, 3, false),
            new Sponsor("HawkInsurance", "Hawk Insurance", 25, 200000, 12000, 12000, 2, false),
            new Sponsor("IonBatteries", "Ion Batteries", 15, 100000, 8000, 8000, 1, false),
            new Sponsor("JetFuel", "Jet Fuel", 20, 150000, 10000, 10000, 1, false),
            new Sponsor("KeystoneBank", "Keystone Bank", 30, 250000, 13000, 13000, 2, false),
            new Sponsor("LynxLogistics", "Lynx Logistics", 40, 400000, 20000, 20000, 3, false),
            new Sponsor("MeridianAir", "Meridian Air", 50, 600000, 30000, 30000, 3, false),
        };

        // Upgrade attributes, named as in the server's upgrade data: name, type, the three areas they improve
        struct Attribute
        {
            /// <summary>
            /// name is the object name and the stem of the string keys and image paths; icon is
            /// copied unchanged to iconName.
            /// </summary>
            public string name; public UpgradeAttributeType type; public DriverState.Area area1, area2, area3; public string icon;
            public Attribute(string n, UpgradeAttributeType t, DriverState.Area a1, DriverState.Area a2, DriverState.Area a3, string i) { name = n; type = t; area1 = a1; area2 = a2; area3 = a3; icon = i; }
        }
        /// <summary>
        /// Training attributes list Durability three times because they fill area1 to area3 like
        /// the car parts do; their type also decides that they get one training specialisation
        /// instead of four.
        /// </summary>
        static readonly Attribute[] kAttributes =
        {
            new Attribute("Brakes", UpgradeAttributeType.Brakes, DriverState.Area.Braking, DriverState.Area.Grip, DriverState.Area.Durability, "Icon_brakes"),
            new Attribute("TrainingRefuel", UpgradeAttributeType.TrainingRefuel, DriverState.Area.Durability, DriverState.Area.Durability, DriverState.Area.Durability, "Icon_refuel"),
            new Attribute("TrainingRepair", UpgradeAttributeType.TrainingRepair, DriverState.Area.Durability, DriverState.Area.Durability, DriverState.Area.Durability, "Icon_repair"),
            new Attribute("TrainingTires", UpgradeAttributeType.TrainingTires, DriverState.Area.Durability, DriverState.Area.Durability, DriverState.Area.Durability, "Icon_tires"),
            new Attribute("Transmission", UpgradeAttributeType.Transmission, DriverState.Area.Acceleration, DriverState.Area.TopSpeed, DriverState.Area.Durability, "Icon_transmission"),
            new Attribute("Aero", UpgradeAttributeType.Aero, DriverState.Area.TopSpeed, DriverState.Area.Grip, DriverState.Area.Durability, "Icon_aero"),
            new Attribute("Suspension", UpgradeAttributeType.Suspension, DriverState.Area.Grip, DriverState.Area.Braking, DriverState.Area.Durability, "Icon_suspension"),
            new Attribute("Chassis", UpgradeAttributeType.Chassis, DriverState.Area.Grip, DriverState.Area.Durability, DriverState.Area.Acceleration, "Icon_chassis"),
            new Attribute("Engine", UpgradeAttributeType.Engine, DriverState.Area.TopSpeed, DriverState.Area.Acceleration, DriverState.Area.Durability, "Icon_engine"),
        };

        // The specialisations of a car part, with the kinds of track each suits
        static readonly UpgradeSpecialisation.Type[] kSpecialisations =
        {
            UpgradeSpecialisation.Type.General,
            UpgradeSpecialisation.Type.Specialisation1,
            UpgradeSpecialisation.Type.Specialisation2,
            UpgradeSpecialisation.Type.Specialisation3,
        };
        /// <summary>
        /// Parallel to kSpecialisations and kSpecialisationIds by index. TrackType values are
        /// combined with bitwise OR here, so the General entry suits every kind of track and the
        /// others suit one or two.
        /// </summary>
        static readonly TrackType[] kSpecialisationSuitability =
        {
            TrackType.Intermediate | TrackType.Plate | TrackType.Road | TrackType.Short | TrackType.Speedway,
            TrackType.Intermediate | TrackType.Speedway,
            TrackType.Short | TrackType.Road,
            TrackType.Plate,
        };
        /// <summary>
        /// Third parallel array: index 2 gives "SPEC2", which SetupSpecialisation builds into its
        /// string keys.
        /// </summary>
        static readonly string[] kSpecialisationIds = { "GENERAL", "SPEC1", "SPEC2", "SPEC3" };
        #endregion

        /// <summary>
        /// Fills in the GameData and DriverManager passed in; gameRoot only parents the DriverList.
        /// Call it once: every call adds a full new set of child objects.
        /// </summary>
        public static void Build(GameObject gameRoot, GameData data, DriverManager driverManager)
        {
            // Must come before BuildDrivers, which asks this manager for each team's car object
            // and takes chevyPrefab for the pace car.
            CarPrefabManager carPrefabManager = BuildCars(data);
            DriverList driverList = BuildDrivers(gameRoot, driverManager, carPrefabManager);
            data.driverList = driverList;
            data.carPrefabManager = carPrefabManager;
            // Independent of the drivers; it only adds the Tracks object under GameData and fills
            // detailsForTracks, races and tutorialRaces.
            BuildTracksAndRaces(data);
            // Builds a separate root object rather than a child of gameRoot, and stores each
            // attribute on its DriverManager field.
            BuildUpgradeAttributes(driverManager);
        }

        /// <summary>The career's sponsor unlock rewards.</summary>
        public static void WireCareer(CareerState careerState, CarPrefabManager carPrefabManager)
        {
            // Needs the CarPrefabManager built by Build. Each id is a sponsor id from kSponsors
            // and the name BuildCars gave that sponsor's object.
            careerState.unlockSponsorOnStandingsTop30 = carPrefabManager.FindSponsor("ApexOil");
            careerState.unlockSponsorOnStandingsTop20 = carPrefabManager.FindSponsor("BoltEnergy");
            careerState.unlockSponsorOnStandingsTop10 = carPrefabManager.FindSponsor("CrownTools");
            careerState.unlockSponsorOnQualifyingPole = carPrefabManager.FindSponsor("DashParts");
            careerState.unlockSponsorOnFirstWin = carPrefabManager.FindSponsor("EagleTires");
            careerState.unlockSponsorOnMakingTheChase = carPrefabManager.FindSponsor("FleetFreight");
            careerState.unlockSponsorOnWinSprintCup = carPrefabManager.FindSponsor("GrandMotors");
            careerState.unlockSponsorOnBeat1stRival = carPrefabManager.FindSponsor("HawkInsurance");
            careerState.unlockSponsorOnLevel3 = carPrefabManager.FindSponsor("IonBatteries");
            careerState.unlockSponsorOnLevel5 = carPrefabManager.FindSponsor("JetFuel");
            careerState.unlockSponsorOnLevel10 = carPrefabManager.FindSponsor("KeystoneBank");
            careerState.unlockSponsorOnLevel20 = carPrefabManager.FindSponsor("LynxLogistics");
            careerState.unlockSponsorOnLevel35 = carPrefabManager.FindSponsor("MeridianAir");
        }

        /// <summary>
        /// Every object this class creates goes through here, so object names are also the paths
        /// other code uses, such as "Tracks/&lt;name&gt;" under GameData. Assigning
        /// transform.parent keeps the new object's world position, which is the origin.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        #region Cars and sponsors
        /// <summary>
        /// Everything made here lives under a CarPrefabManager child of GameData's object: three
        /// car objects and one SponsorDetails object per sponsor.
        /// </summary>
        static CarPrefabManager BuildCars(GameData data)
        {
            CarPrefabManager manager = Child(data.gameObject, "CarPrefabManager").AddComponent<CarPrefabManager>();

            // The car models: blank objects kept out of the scene, as prefabs are
            GameObject prefabs = Child(manager.gameObject, "Prefabs");
            // Deactivating the parent also deactivates the three car objects below it in the
            // hierarchy.
            prefabs.SetActive(false);
            manager.chevyPrefab = Child(prefabs, "Car_Chevy");
            manager.fordPrefab = Child(prefabs, "Car_Ford");
            manager.toyotaPrefab = Child(prefabs, "Car_Toyota");

            // Each sponsor's resource paths come from its id. For "HD" they are
            // "Sponsors/HD_logo", "Vinyls/HD_chevy", "Vinyls/HD_ford", "Vinyls/HD_toyota" and
            // "TopDown/HD".
            foreach (Sponsor sponsor in kSponsors)
            {
                SponsorDetails details = Child(manager.gameObject, sponsor.id).AddComponent<SponsorDetails>();
                details.displayName = sponsor.name;
                details.bucksCost = sponsor.bucks;
                details.creditsCost = sponsor.credits;
                details.perRaceBonus = sponsor.perRace;
                details.top10Bonus = sponsor.top10;
                details.negotiationTimeInDays = sponsor.days;
                details.visibleByDefault = sponsor.visible;
                details.logo2 = "Sponsors/" + sponsor.id + "_logo";
                details.chevyVinyl = "Vinyls/" + sponsor.id + "_chevy";
                details.fordVinyl = "Vinyls/" + sponsor.id + "_ford";
                details.toyotaVinyl = "Vinyls/" + sponsor.id + "_toyota";
                details.topDownCarImage = "TopDown/" + sponsor.id;
            }

            return manager;
        }
        #endregion

        #region Drivers
        /// <summary>
        /// part goes from 0 to 5 (engine, transmission, suspension, brakes, aero, chassis), and
        /// part % 3 picks the main specialisation slot, so parts 0 and 3 share slot 1. Strength 4,
        /// part 2 gives {4, 1, 0, 2}: general 4, slot 3 gets 4 - 2 = 2, and slot 1 + (3 % 3) = 1
        /// gets 1. Strength 3, part 0 gives {3, 1, 0, 0}; strengths 1 and 2 leave every slot at 0,
        /// e.g. {2, 0, 0, 0}.
        /// </summary>
        static int[] TeamUpgrades(int strength, int part)
        {
            // definitions as TeamDetails keeps them: level + 1, 0 for a locked specialisation;
            // general first, then the specialisations, stronger teams having more unlocked
            int[] levels = new int[4];
            levels[0] = strength;
            // For strength below 3 this writes 0, the array's default, so only strengths 3 and 4
            // unlock a specialisation.
            levels[1 + part % 3] = strength >= 3 ? strength - 2 : 0;
            if (strength >= 4)
            {
                levels[1 + (part + 1) % 3] = 1;
            }
            return levels;
        }

        /// <summary>
        /// Teams sit under the DriverList object, each driver under its team's object, and the
        /// player and pace car directly under the list. The DriverState array ends up as the
        /// player's state at index 0, then one per kDrivers entry in table order. The pace car's
        /// state is made the same way but stored in m_paceCar, outside that array.
        /// </summary>
        static DriverList BuildDrivers(GameObject gameRoot, DriverManager driverManager, CarPrefabManager carPrefabManager)
        {
            GameObject listObject = Child(gameRoot, "DriverList");
            DriverList driverList = listObject.AddComponent<DriverList>();

            List<TeamDetails> teams = new List<TeamDetails>();
            foreach (Team team in kTeams)
            {
                TeamDetails details = Child(listObject, team.name).AddComponent<TeamDetails>();
                details.displayName = team.name;
                details.manufacturer = team.manufacturer;
                details.initialEngineUpgrades = TeamUpgrades(team.strength, 0);
                details.initialTransmissionUpgrades = TeamUpgrades(team.strength, 1);
                details.initialSuspensionUpgrades = TeamUpgrades(team.strength, 2);
                details.initialBrakesUpgrades = TeamUpgrades(team.strength, 3);
                details.initialAeroUpgrades = TeamUpgrades(team.strength, 4);
                details.initialChassisUpgrades = TeamUpgrades(team.strength, 5);
                // Tires and refuel training match the strength; repair is one lower but never
                // under 1, so strength 1 gives 1 and strength 4 gives 3.
                details.initialTiresTraining = team.strength;
                details.initialRefuelTraining = team.strength;
                details.initialRepairTraining = Mathf.Max(1, team.strength - 1);
                // Spaces are removed for the path, e.g. "Teams/RedlineMotorsports".
                details.logo2 = "Teams/" + team.name.Replace(" ", string.Empty);
                teams.Add(details);
            }

            List<DriverState> states = new List<DriverState>();

            // the player's own driver (number 0), who has no team of his own
            DriverDetails player = Child(listObject, "Player").AddComponent<DriverDetails>();
            player.displayName = "Player";
            player.driverNumber = DriverDetails.kPlayerDriverNumber;
            player.numberTexture2 = "Numbers/number_0";
            player.driverImage2 = "Drivers/driver_player";
            player.topDownCarImage = "TopDown/car_player";
            player.mapIcon = "map_player";
            states.Add(AddDriverState(driverManager, player));

            for (int i = 0; i < kDrivers.Length; i++)
            {
                Driver driver = kDrivers[i];
                // team must index the teams list built above (0 to 7); a larger value throws.
                TeamDetails team = teams[driver.team];
                DriverDetails details = Child(team.gameObject, driver.name).AddComponent<DriverDetails>();
                details.displayName = driver.name;
                details.driverNumber = driver.number;
                details.team = team;
                // Drivers share the car object of their team's manufacturer.
                details.carPrefab = carPrefabManager.PrefabForManufacturer(team.manufacturer);
                details.aggression = driver.aggression;

                // The offset row cycles with the table index, not with the driver's number or
                // team: index 7 (number 6) takes row 2. For the first driver, ability 0.36 with
                // row 0 gives 0.39, 0.34, 0.31, 0.36 and 0.40. Clamp01 holds every result within 0
                // to 1.
                float[] offsets = kTrackTypeOffsets[i % kTrackTypeOffsets.Length];
                details.abilityOnIntermediate = Mathf.Clamp01(driver.ability + offsets[0]);
                details.abilityOnPlate = Mathf.Clamp01(driver.ability + offsets[1]);
                details.abilityOnRoad = Mathf.Clamp01(driver.ability + offsets[2]);
                details.abilityOnShort = Mathf.Clamp01(driver.ability + offsets[3]);
                details.abilityOnSpeedway = Mathf.Clamp01(driver.ability + offsets[4]);

                details.vinyl2 = "Vinyls/car_" + driver.number;
                details.numberTexture2 = "Numbers/number_" + driver.number;
                details.driverImage2 = "Drivers/driver_" + driver.number;
                details.topDownCarImage = "TopDown/car_" + driver.number;
                details.mapIcon = "map_car";
                // Every AI driver gets the same fixed sponsor bonuses, whatever the team.
                details.sponsorPerRaceBonus = 5000;
                details.sponsorTop10Bonus = 5000;

                states.Add(AddDriverState(driverManager, details));
            }

            // the pace car, which leads the field under caution
            DriverDetails paceCar = Child(listObject, "PaceCar").AddComponent<DriverDetails>();
            paceCar.displayName = "Pace Car";
            paceCar.driverNumber = DriverDetails.kPaceCarDriverNumber;
            paceCar.carPrefab = carPrefabManager.chevyPrefab;
            paceCar.mapIcon = "map_pacecar";
            // Goes under the DriverManager like every other DriverState, but only this field
            // refers to it.
            driverManager.m_paceCar = AddDriverState(driverManager, paceCar);

            driverManager.driverList = driverList;
            // Taken last so it holds the player and all 43 table drivers in their final order.
            driverManager.drivers = states.ToArray();
            return driverList;
        }

        /// <summary>
        /// The state's object is named after the driver number, e.g. "Driver_98", and sits under
        /// the DriverManager, not under the driver's details object.
        /// </summary>
        static DriverState AddDriverState(DriverManager driverManager, DriverDetails details)
        {
            GameObject go = Child(driverManager.gameObject, string.Format("Driver_{0}", details.driverNumber));
            DriverState state = go.AddComponent<DriverState>();
            state.details = details;
            return state;
        }
        #endregion

        #region Tracks and races
        /// <summary>
        /// Tracks are built first, in kTracks order, because races look their track up by that
        /// index and become children of its object. Season races get no tutorial placings; tutorial
        /// races each get a copy of kTutorialPlacings.
        /// </summary>
        static void BuildTracksAndRaces(GameData data)
        {
            GameObject tracksObject = Child(data.gameObject, "Tracks");

            List<TrackDetails> tracks = new List<TrackDetails>();
            foreach (Track track in kTracks)
            {
                GameObject trackObject = Child(tracksObject, track.name);
                TrackDetails details = trackObject.AddComponent<TrackDetails>();
                details.displayName = track.name;
                details.sceneName = track.scene;
                details.trackType = track.type;
                // Built from the layout, so "Intermediate" gives "PRERACE_INTERMEDIATE".
                details.preRaceText = "PRERACE_" + track.layout.ToUpper();
                details.length = track.length;
                details.fastestLap = track.fastest;
                details.lowEndLapTime = track.slowest;
                details.fastestLapQualifying = track.fastestQualifying;
                details.lowEndLapTimeQualifying = track.slowestQualifying;
                // Resources.Load returns null when no asset sits at that path, and the as cast
                // gives null for an asset that is not a TextAsset, so a missing layout leaves
                // TrackDefinition null here.
                details.TrackDefinition = Resources.Load("TrackDefinitions/" + track.layout) as TextAsset;
                details.detailsImage2 = "Tracks/" + track.layout + "_details";
                details.mapBackdrop2 = "Tracks/" + track.layout + "_map";
                details.overviewBackdrop2 = "Tracks/" + track.layout + "_overview";

                // Added to the track's own object, next to its TrackDetails, and referenced
                // through areaEffectiveness.
                ExpectedConfigurationResult areas = trackObject.AddComponent<ExpectedConfigurationResult>();
                areas.topSpeed = track.areas[0];
                areas.acceleration = track.areas[1];
                areas.grip = track.areas[2];
                areas.braking = track.areas[3];
                areas.durability = track.areas[4];
                details.areaEffectiveness = areas;

                tracks.Add(details);
            }
            // The index into this array matches kTracks and Race.track.
            data.detailsForTracks = tracks.ToArray();

            List<RaceDetails> season = new List<RaceDetails>();
            foreach (Race race in kSeason)
            {
                season.Add(AddRace(tracks[race.track], race, null));
            }
            // Kept in kSeason order; race numbers and chase rounds are copied from the table
            // unchanged.
            data.races = season.ToArray();

            List<RaceDetails> tutorials = new List<RaceDetails>();
            foreach (Race race in kTutorials)
            {
                tutorials.Add(AddRace(tracks[race.track], race, kTutorialPlacings));
            }
            // Kept in kTutorials order, separate from the season races.
            data.tutorialRaces = tutorials.ToArray();
        }

        /// <summary>
        /// Every race gets 43 competitors, default speed 4 and damage events turned on, whatever
        /// the track. The logo path drops spaces, e.g. "RaceLogos/Riverside400".
        /// </summary>
        static RaceDetails AddRace(TrackDetails track, Race race, int[] tutorialPlacings)
        {
            RaceDetails details = Child(track.gameObject, race.name).AddComponent<RaceDetails>();
            details.trackDetails = track;
            details.raceNumber = race.number;
            details.raceName = race.name;
            details.raceLogo2 = "RaceLogos/" + race.name.Replace(" ", string.Empty);
            details.m_numberofLaps = race.laps;
            details.maxCompetitors = 43;
            details.chaseRound = race.chaseRound;
            details.maxPrize = race.maxPrize;
            details.defaultSpeed = 4;
            details.allowDamageEvents = true;
            // Cloning gives each tutorial race its own array, so changing one race's placings
            // leaves the others and kTutorialPlacings unchanged; season races get an empty array,
            // never null.
            details.placingsRequiredForTutorialRating = tutorialPlacings != null ? (int[])tutorialPlacings.Clone() : new int[0];
            return details;
        }
        #endregion

        #region Upgrade attributes
        /// <summary>
        /// Each attribute gets its own object under the root: training attributes get one "General"
        /// TrainingSpecialisation, car parts get one UpgradeSpecialisation per kSpecialisations
        /// entry. Each is then stored on the DriverManager field for its type.
        /// </summary>
        static void BuildUpgradeAttributes(DriverManager driverManager)
        {
            // A root object (Game.parseUpgrades finds "UpgradeAttributes/<name>"), kept across level loads as the
            // driver states refer to it
            GameObject root = new GameObject("UpgradeAttributes");
            // DontDestroyOnLoad works on root objects, which is why this root is made with new
            // GameObject and not with Child.
            Object.DontDestroyOnLoad(root);

            foreach (Attribute attribute in kAttributes)
            {
                // The upper-case id builds every string key, e.g. "TRAININGREFUEL" gives
                // "ATTRIBUTE_TRAININGREFUEL".
                string id = attribute.name.ToUpper();
                bool training = UpgradeAttribute.IsTrainingAttributeType(attribute.type);

                UpgradeAttribute upgrade = Child(root, attribute.name).AddComponent<UpgradeAttribute>();
                upgrade.type = attribute.type;
                upgrade.displayName = "ATTRIBUTE_" + id;
                upgrade.longDisplayName = "ATTRIBUTE_" + id + "_LONG";
                upgrade.descriptionText = "ATTRIBUTE_" + id + "_DESC";
                // keyPrefix is the lower-case name, e.g. "brakes", while the image paths keep the
                // table's casing: "Upgrades/Brakes".
                upgrade.keyPrefix = attribute.name.ToLower();
                upgrade.iconName = attribute.icon;
                upgrade.image2 = "Upgrades/" + attribute.name;
                upgrade.shortImage2 = "Upgrades/" + attribute.name + "_short";
                upgrade.specialisable = !training;
                upgrade.area1 = attribute.area1;
                upgrade.area2 = attribute.area2;
                upgrade.area3 = attribute.area3;

                if (training)
                {
                    // TrainingSpecialisation is passed to SetupSpecialisation, so it is an
                    // UpgradeSpecialisation; index 0 gives it General's suitability for every kind
                    // of track.
                    TrainingSpecialisation specialisation = Child(upgrade.gameObject, "General").AddComponent<TrainingSpecialisation>();
                    SetupSpecialisation(specialisation, id, 0);
                    // Removing "TRAINING" from the id gives e.g. "TRAINING_EFFICIENCY_REFUEL" for
                    // TrainingRefuel.
                    specialisation.efficiencyLabel = "TRAINING_EFFICIENCY_" + id.Replace("TRAINING", string.Empty);
                    specialisation.mistakeLabel = "TRAINING_MISTAKE_LABEL";
                }
                else
                {
                    for (int i = 0; i < kSpecialisations.Length; i++)
                    {
                        // The object is named by the enum value, e.g. "General" or
                        // "Specialisation1", and i keeps it in step with the three parallel
                        // arrays.
                        UpgradeSpecialisation specialisation = Child(upgrade.gameObject, kSpecialisations[i].ToString()).AddComponent<UpgradeSpecialisation>();
                        SetupSpecialisation(specialisation, id, i);
                    }
                }

                // There is no default case, so an attribute type not listed here would still be
                // built under the root but stored on no DriverManager field.
                switch (attribute.type)
                {
                    case UpgradeAttributeType.Engine: driverManager.engineAttribute = upgrade; break;
                    case UpgradeAttributeType.Transmission: driverManager.transmissionAttribute = upgrade; break;
                    case UpgradeAttributeType.Suspension: driverManager.tiresAttribute = upgrade; break;
                    case UpgradeAttributeType.Aero: driverManager.aeroAttribute = upgrade; break;
                    case UpgradeAttributeType.Chassis: driverManager.chassisAttribute = upgrade; break;
                    case UpgradeAttributeType.Brakes: driverManager.brakesAttribute = upgrade; break;
                    case UpgradeAttributeType.TrainingTires: driverManager.trainingTiresAttribute = upgrade; break;
                    case UpgradeAttributeType.TrainingRefuel: driverManager.trainingRefuelAttribute = upgrade; break;
                    case UpgradeAttributeType.TrainingRepair: driverManager.trainingRepairAttribute = upgrade; break;
                }
            }
        }

        /// <summary>
        /// index must be 0 to 3; it reads the same slot of all three parallel arrays. Engine with
        /// index 2 gets Specialisation2, suitability Short | Road, display key
        /// "SPECIALISATION_ENGINE_SPEC2" and short name "S2".
        /// </summary>
        static void SetupSpecialisation(UpgradeSpecialisation specialisation, string attributeId, int index)
        {
            specialisation.specialisation = kSpecialisations[index];
            specialisation.suitability = kSpecialisationSuitability[index];
            specialisation.displayName = "SPECIALISATION_" + attributeId + "_" + kSpecialisationIds[index];
            // Index 0 is the general specialisation ("GEN"); the others are "S1" to "S3".
            specialisation.shortDisplayName = index == 0 ? "GEN" : "S" + index;
            specialisation.crewChiefText = "CREWCHIEF_" + attributeId + "_" + kSpecialisationIds[index];
        }
        #endregion
    }
}
