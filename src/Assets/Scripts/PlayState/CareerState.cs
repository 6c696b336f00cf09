/*
 * Holds the career mode's persisted progress: which sponsors are purchased, unlocked or newly
 * unlocked, a timed sponsor negotiation, and tutorial progress and ratings. Start loads it from
 * the default key store. A missing version key gives defaults, a version older than the initial
 * release wipes it, and otherwise each piece is read back under its own prefs key. Sponsor sets
 * are kept as semicolon-joined strings that are split on each query and appended to on each unlock
 * or purchase. CheckForTimedCompletions completes negotiations against local time and saves.
 * WriteToPlayerPrefs always stamps the current version, so every save it writes loads through the
 * full path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class CareerState : PlayState
{
    /// <summary>
    /// Read and written with this literal key rather than through PrefsKey, so its presence alone
    /// decides whether a previous career exists.
    /// </summary>
    const string kVersionKey = "userprofile.career.version";

    /// <summary>
    /// Written on every save; load paths compare the stored value against lower numbers to decide
    /// which migrations apply.
    /// </summary>
    const int currentVersion = 12;

    /// <summary>
    /// Saves below this version are wiped on load, and saves at exactly this version are treated as
    /// having no purchased-sponsor key.
    /// </summary>
    const int initialReleaseVersion = 8;

    readonly bool forceClear = false;

    /// <summary>
    /// Semicolon-separated names; also the fallback when a loaded unlocked list is empty.
    /// </summary>
    public string initiallyUnlockedSponsors = "Sprint;Sirius;Sunoco;HD";
    public string defaultSponsor = "Sprint";

    /// <summary>
    /// Semicolon-joined list; an empty string means nothing has been purchased yet.
    /// </summary>
    public string purchasedSponsors;

    public string unlockedSponsors;
    /// <summary>
    /// Subset of unlocked names not yet acknowledged by the player, in unlock order.
    /// </summary>
    public string newlyUnlockedSponsors;

    // meta
    // keep track of what's being done, if anything
    public string sponsorBeingNegotiated;
    /// <summary>
    /// Set together with sponsorBeingNegotiated; saving dereferences this value whenever a name is
    /// present.
    /// </summary>
    public DateTime? sponsorNegotiationCompletionTime;
    /// <summary>
    /// Becomes 1 when a negotiation completes and 0 when acknowledged; while above zero,
    /// newlyNegotiatedSponsor is persisted.
    /// </summary>
    public int sponsorsRecentlyNegotiated = 0;
    public string newlyNegotiatedSponsor;

    public SponsorDetails unlockSponsorOnStandingsTop10;
    public SponsorDetails unlockSponsorOnStandingsTop20;
    public SponsorDetails unlockSponsorOnStandingsTop30;
    public SponsorDetails unlockSponsorOnQualifyingPole;
    public SponsorDetails unlockSponsorOnFirstWin;
    public SponsorDetails unlockSponsorOnMakingTheChase;
    public SponsorDetails unlockSponsorOnWinSprintCup;
    public SponsorDetails unlockSponsorOnBeat1stRival;
    public SponsorDetails unlockSponsorOnLevel3;
    public SponsorDetails unlockSponsorOnLevel5;
    public SponsorDetails unlockSponsorOnLevel10;
    public SponsorDetails unlockSponsorOnLevel20;
    public SponsorDetails unlockSponsorOnLevel35;

    // Tutorial
    private int highestUnlockedTutorialIndex = 0;
    private int? tutorialInProgress = null;
    private bool fullPlayUnlocked = false;
    /// <summary>
    /// Stays -1 until a save is read, so the version checks elsewhere also treat a fresh profile as
    /// an old one.
    /// </summary>
    private int loadedVersion = -1;
    /// <summary>
    /// Index is the tutorial number; -1 marks a gap filled when a later rating arrived first.
    /// </summary>
    private List<int> tutorialRatings = new List<int>();

    public GameState.PlayMode lastPlayMode {get; set;}

    public CareerState()
    {
    }

    /// <summary>
    /// Returned by DriversToExclude for this mode.
    /// </summary>
    public static readonly int[] excludedDrivers =  {
        7,
    };

    protected override void Start()
    {
        base.Start();      
        // Editor-only check that each configured sponsor has an unlock description string.
        if (Application.isEditor)
        {
            CheckUnlockTextStrings();
        }

        DebugOut.Log("Loading career state");
        // A false result comes only from the base loader failing; a missing or old save already
        // returns true after resetting itself.
        if (! Load(Game.DefaultKeyStore))
        {
            DebugOut.LogWarning("Failed to load career state, wiping to defaults");
            WipeToDefaults();
        }
    }

    public override string PrefsKeyPrefix
    {
        get { return "userprofile.career"; }
    }

    /// <summary>
    /// Returns true for a brand-new profile after filling defaults, otherwise the result of the
    /// full load.
    /// </summary>
    bool Load(IPersistentKeyStore keyStore)
    {
        if (! keyStore.HasKey(kVersionKey))
        {
            DebugOut.Log("No previous career state detected, loading from defaults");
            InitialiseFromDefaults();
            return true;
        }
        else
        {
            return LoadFromPlayerPrefs(keyStore);
        }

    }

    public override void InitialiseFromDefaults()
    {
        base.InitialiseFromDefaults();

        // Only the default sponsor starts purchased, while the initial list starts unlocked.
        purchasedSponsors = defaultSponsor;
        unlockedSponsors = initiallyUnlockedSponsors;
        newlyUnlockedSponsors = String.Empty;
        sponsorBeingNegotiated = null;
        sponsorNegotiationCompletionTime = null;
        sponsorsRecentlyNegotiated = 0;
        InitialiseTutorialDefaults();
    }

    protected override bool LoadFromPlayerPrefs(IPersistentKeyStore keyStore)
    {
        // Load version
        loadedVersion = keyStore.GetInt(kVersionKey);

        DebugOut.Log(string.Format("CareerState save version {0} found", loadedVersion));
        // forceClear is a readonly false here, so only the version comparison can trigger the
        // wipe; returning true stops Start from wiping again.
        if (forceClear || loadedVersion < initialReleaseVersion)
        {
            DebugOut.Log(string.Format("CareerState save is old ({0} < {1}) wiping to defaults", loadedVersion, initialReleaseVersion));
            WipeToDefaults();
            return true;
        }

        if (! base.LoadFromPlayerPrefs(keyStore))
        {
            return false;
        }

        // Version 8 saves have no purchased-sponsor key, so they start with just the default
        // sponsor.
        if (loadedVersion == initialReleaseVersion)
            purchasedSponsors = defaultSponsor;
        else
            purchasedSponsors = keyStore.GetString(PrefsKey("purchased_sponsors"));
        DebugOut.Log("purchasedSponsors = " + purchasedSponsors);

        unlockedSponsors = keyStore.GetString(PrefsKey("unlockedSponsors"));
        newlyUnlockedSponsors = keyStore.GetString(PrefsKey("newlyUnlockedSponsors"));

        // Guarantees the default sponsor stays purchased whatever the loaded list held.
        if (!SponsorPurchased(defaultSponsor))
        {
            DebugOut.LogWarning(string.Format("Having to purchase default sponsor ({0})", defaultSponsor));
            PurchaseSponsor(defaultSponsor);
        }

        // Renames a legacy long sponsor name to the short form used in the initial list, so later
        // lookups match.
        if (unlockedSponsors.Contains("Home Depot"))
            unlockedSponsors = unlockedSponsors.Replace("Home Depot", "HD");

        // Runs after the rename so an empty loaded list still falls back to the initial unlocks.
        if (string.IsNullOrEmpty(unlockedSponsors))
            unlockedSponsors = initiallyUnlockedSponsors;

        LoadTutorialState(keyStore);
        LoadSponsorNegotiationInfo(keyStore);

        return true;
    }

    /// <summary>
    /// Because loadedVersion stays -1 for a fresh profile, this branch also runs then; it unlocks
    /// the level-3 sponsor for any player already at level 3 or higher.
    /// </summary>
    public override void CheckForFixesNeededPostLoad(UserProfile userProfile)
    {
        if (loadedVersion <= 9)
        {
            DebugOut.Log("Fixing a v9 CareerState");
            if (userProfile.playerLevel >= 3 && !SponsorUnlocked(unlockSponsorOnLevel3.name))
            {
                DebugOut.Log(string.Format("Unlocking {0} because the player was higher than L3", unlockSponsorOnLevel3.name));
                UnlockSponsor(unlockSponsorOnLevel3.name);
            }
        }
    }

    protected override void WriteToPlayerPrefs(IPersistentKeyStore keyStore)
    {
        // Save version
        keyStore.SetInt(kVersionKey, currentVersion);

        base.WriteToPlayerPrefs(keyStore);

        keyStore.SetString(PrefsKey("purchased_sponsors"), purchasedSponsors);
        keyStore.SetString(PrefsKey("unlockedSponsors"), unlockedSponsors);
        keyStore.SetString(PrefsKey("newlyUnlockedSponsors"), newlyUnlockedSponsors);

        SaveTutorialState(keyStore);
        SaveSponsorNegotiationInfo(keyStore);
    }

    public override IList<int> DriversToExclude
    {
        get
        {
            return excludedDrivers;
        }
    }

    /// <summary>
    /// Splitting an empty string yields one empty entry, not an empty array.
    /// </summary>
    string[] PurchasedSponsors
    {
        get { return this.purchasedSponsors.Split(';'); }
    }

    public bool SponsorNegotiationInProgress
    {
        get
        {
            return !String.IsNullOrEmpty(sponsorBeingNegotiated);
        }
    }

    /// <summary>
    /// Exact, case-sensitive match against whole entries, so a name that is only a prefix of an
    /// entry does not match.
    /// </summary>
    public bool SponsorPurchased(string sponsorName)
    {
        foreach (string s in PurchasedSponsors)
        {
            if (s.Equals(sponsorName))
            {
                return true;
            }
        }
        return false;
    }

    public void StartSponsorNegotiation(string sponsorName, DateTime completionTime)
    {
        sponsorBeingNegotiated = sponsorName;
        sponsorNegotiationCompletionTime = completionTime;
    }

    public override void CheckForTimedCompletions()
    {
        base.CheckForTimedCompletions();
        CheckForSponsorNegotiationCompletion();
    }

    /// <summary>
    /// Polled through CheckForTimedCompletions; a completed negotiation is purchased, cleared,
    /// flagged for acknowledgement and saved immediately.
    /// </summary>
    void CheckForSponsorNegotiationCompletion()
    {
        if (SponsorNegotiationInProgress)
        {
            // Compares against local DateTime.Now, the same clock a loaded time keeps via the
            // round-trip parse.
            if (sponsorNegotiationCompletionTime != null && DateTime.Now > sponsorNegotiationCompletionTime)
            {
                newlyNegotiatedSponsor = sponsorBeingNegotiated;
                DebugOut.Log(String.Format("Completing sponsor negotiation of {0}", sponsorBeingNegotiated));
                PurchaseSponsor(sponsorBeingNegotiated);
                if (Notification.S_Instance() != null)
                    Notification.S_Instance().ClearMessagesWithID(Notification.NotifyId.NI_COMPLETE);
                // Needed even though PurchaseSponsor clears a matching negotiation, because it
                // only does so when the sponsor was not already purchased.
                sponsorBeingNegotiated = null;
                sponsorNegotiationCompletionTime = null;
                sponsorsRecentlyNegotiated = 1;
                Save();
            }
        }
    }

    public void AcknowledgeRecentlyNegotiatedSponsor()
    {
        sponsorsRecentlyNegotiated = 0;
        Save();
    }

    void LoadSponsorNegotiationInfo(IPersistentKeyStore keyStore)
    {
        // The negotiated name is read only while the flag is set, matching the save, which deletes
        // that key otherwise.
        sponsorsRecentlyNegotiated = keyStore.GetInt(PrefsKey("sponsorsRecentlyNegotiated"));
        if (sponsorsRecentlyNegotiated > 0)
        {
            // Key string must stay exactly as written here and in the save, or the stored name is
            // lost.
            newlyNegotiatedSponsor = keyStore.GetString(PrefsKey("newlyNegotiatedSponors"));
            DebugOut.Log("Loading negociated sponsor: " + newlyNegotiatedSponsor);
        }

        // RoundtripKind with the "o" format restores the saved DateTime including its Kind, so
        // local times compare correctly after reload.
        const DateTimeStyles flags = DateTimeStyles.RoundtripKind;
        string timeStr = keyStore.GetString(PrefsKey("sponsorNegotiationCompletionTime"));
        DateTime timeParsed;
        // A missing or unparsable completion time cancels the negotiation entirely, even if a name
        // is stored.
        if (timeStr.Length > 0 && DateTime.TryParseExact(timeStr, "o", null, flags, out timeParsed))
        {
            sponsorNegotiationCompletionTime = timeParsed;
            sponsorBeingNegotiated = keyStore.GetString(PrefsKey("sponsorBeingNegotiated"));
            DebugOut.Log(string.Format("Sponsor negotiation is in progress = {0} / {1}", sponsorBeingNegotiated, sponsorNegotiationCompletionTime));
        }
        else
        {
            sponsorBeingNegotiated = null;
            sponsorNegotiationCompletionTime = null;
        }
    }

    void SaveSponsorNegotiationInfo(IPersistentKeyStore keyStore)
    {
        SaveOptionalIntPreference(keyStore, PrefsKey("sponsorsRecentlyNegotiated"), sponsorsRecentlyNegotiated);

        // Keys are deleted when idle so the load path sees an empty time string and clears the
        // negotiation.
        if (SponsorNegotiationInProgress)
        {
            string timeStr = sponsorNegotiationCompletionTime.Value.ToString("o");
            keyStore.SetString(PrefsKey("sponsorBeingNegotiated"), sponsorBeingNegotiated);
            keyStore.SetString(PrefsKey("sponsorNegotiationCompletionTime"), timeStr);
        }
        else
        {
            keyStore.DeleteKey(PrefsKey("sponsorBeingNegotiated"));
            keyStore.DeleteKey(PrefsKey("sponsorNegotiationCompletionTime"));
        }

        if (sponsorsRecentlyNegotiated > 0)
        {
            keyStore.SetString(PrefsKey("newlyNegotiatedSponors"), newlyNegotiatedSponsor);
        }
        else
        {
            keyStore.DeleteKey(PrefsKey("newlyNegotiatedSponors"));
        }
    }

    /// <summary>
    /// Does not save; callers such as the negotiation completion save afterwards. A repeated
    /// purchase only logs a warning.
    /// </summary>
    public void PurchaseSponsor(string sponsorName)
    {
        if (!SponsorPurchased(sponsorName))
        {
            // Adds the hasSponsors tag through that singleton only when it exists.
            if (Appoxee.instance != null)
                Appoxee.instance.AddTag("hasSponsors");

            // Avoids a leading separator: "" becomes "X", while "A" becomes "A;X".
            if (purchasedSponsors.Length == 0)
            {
                purchasedSponsors = sponsorName;
            }
            else
            {
                purchasedSponsors = purchasedSponsors + ";" + sponsorName;
            }

            // Buying the sponsor under negotiation ends that negotiation.
            if (SponsorNegotiationInProgress && sponsorBeingNegotiated.Equals(sponsorName))
            {
                sponsorBeingNegotiated = null;
                sponsorNegotiationCompletionTime = null;
            }
        }
        else
        {
            DebugOut.LogWarning(String.Format("Trying to purchase sponsor {0} more than once", sponsorName));
        }
    }

    string[] UnlockedSponsors
    {
        get { return this.unlockedSponsors.Split(';'); }
    }

    /// <summary>
    /// Guards the empty case so an empty string gives no entries rather than one empty name.
    /// </summary>
    string[] NewlyUnlockedSponsors
    {
        get 
        {
            if (newlyUnlockedSponsors.Length > 0)
            {
                return this.newlyUnlockedSponsors.Split(';');
            }
            else
            {
                return new string[0];
            }
        }
    }

    public bool SponsorUnlocked(string sponsorName)
    {
        foreach (string s in UnlockedSponsors)
        {
            if (s.Equals(sponsorName))
            {
                return true;
            }
        }
        return false;
    }

    public bool SponsorNewlyUnlocked(string sponsorName)
    {
        foreach (string s in NewlyUnlockedSponsors)
        {
            if (s.Equals(sponsorName))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the name is new to the unlocked list and also new to the
    /// newly-unlocked list, which callers use to decide whether to announce it. Nothing is saved
    /// here.
    /// </summary>
    public bool UnlockSponsor(string sponsorName)
    {
        if (!SponsorUnlocked(sponsorName))
        {
            if (unlockedSponsors.Length == 0)
            {
                unlockedSponsors = sponsorName;
            }
            else
            {
                unlockedSponsors = unlockedSponsors + ";" + sponsorName;
            }

            if (!SponsorNewlyUnlocked(sponsorName))
            {
                if (newlyUnlockedSponsors.Length == 0)
                {
                    newlyUnlockedSponsors = sponsorName;
                }
                else
                {
                    newlyUnlockedSponsors = newlyUnlockedSponsors + ";" + sponsorName;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the whole pending list and saves only if anything was pending.
    /// </summary>
    public void AcknowledgeNewlyUnlockedSponsors()
    {
        if (newlyUnlockedSponsors.Length > 0)
        {
            newlyUnlockedSponsors = String.Empty;
            Save();
        }
    }

    /// <summary>
    /// Removes just the first pending sponsor and rebuilds the rest: "A;B;C" becomes "B;C", and a
    /// single entry leaves an empty string.
    /// </summary>
    public void AcknowledgeNewlyUnlockedSponsor()
    {
        if (newlyUnlockedSponsors.Length > 0)
        {
            IList<string> newlyUnlocked = NewlyUnlockedSponsorList;
            newlyUnlockedSponsors = String.Empty;

            for(int i = 1; i < newlyUnlocked.Count; i++)
            {
                if (newlyUnlockedSponsors.Length > 0)
                    newlyUnlockedSponsors += ";";
                newlyUnlockedSponsors += newlyUnlocked[i];
            }
                
            Save();
        }
    }

    public bool NewlyUnlockedSponsorsExist
    {
        get { return this.newlyUnlockedSponsors.Length > 0; }
    }

    public IList<string> NewlyUnlockedSponsorList
    {
        get { return this.NewlyUnlockedSponsors; }
    }

    /// <summary>
    /// The player is driver number 0 in career mode.
    /// </summary>
    public override int CurrentDriverNumber
    {
        get
        {
            return 0;
        }
    }
    
    protected override bool RivalriesStartImmediately
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// A lower racePosition means finishing ahead; beating the current rival unlocks its sponsor
    /// before the base rivalry processing runs.
    /// </summary>
    public override void ProcessRivalryOnRaceEnd(DriverManager driverManager, NotificationUI notificationUI)
    {
        DriverState player  = driverManager.GetDriverByNumber(CurrentDriverNumber);
        // Looked up before the currentRival > 0 check, but used only inside it.
        DriverState rival = driverManager.GetDriverByNumber(currentRival);

        if (currentRival > 0)
        {

            bool playerIsAhead = player.racePosition < rival.racePosition;

            DebugOut.Log(string.Format("Player: {0}, Rival: {1}", player.racePosition , rival.racePosition)); 

            if (playerIsAhead)
                UnlockSponsor(unlockSponsorOnBeat1stRival.name);
        }

        base.ProcessRivalryOnRaceEnd(driverManager, notificationUI);
    }
    
    /// <summary>
    /// Each already-unlocked sponsor is skipped; the rest are added to both lists. Nothing is saved
    /// here.
    /// </summary>
    public void unlockAllSponsors()
    {
        UnlockSponsor(unlockSponsorOnStandingsTop10.name);
        UnlockSponsor(unlockSponsorOnStandingsTop20.name);
        UnlockSponsor(unlockSponsorOnStandingsTop30.name);
        UnlockSponsor(unlockSponsorOnQualifyingPole.name);
        UnlockSponsor(unlockSponsorOnFirstWin.name);
        UnlockSponsor(unlockSponsorOnMakingTheChase.name);
        UnlockSponsor(unlockSponsorOnWinSprintCup.name);
        UnlockSponsor(unlockSponsorOnBeat1stRival.name);
        UnlockSponsor(unlockSponsorOnLevel3.name);
        UnlockSponsor(unlockSponsorOnLevel5.name);
        UnlockSponsor(unlockSponsorOnLevel10.name);
        UnlockSponsor(unlockSponsorOnLevel20.name);
        UnlockSponsor(unlockSponsorOnLevel35.name);
    }

    void CheckUnlockTextStrings()
    {
        CheckUnlockTextExistence(unlockSponsorOnStandingsTop10);
        CheckUnlockTextExistence(unlockSponsorOnStandingsTop20);
        CheckUnlockTextExistence(unlockSponsorOnStandingsTop30);
        CheckUnlockTextExistence(unlockSponsorOnQualifyingPole);
        CheckUnlockTextExistence(unlockSponsorOnFirstWin);
        CheckUnlockTextExistence(unlockSponsorOnMakingTheChase);
        CheckUnlockTextExistence(unlockSponsorOnWinSprintCup);
        CheckUnlockTextExistence(unlockSponsorOnBeat1stRival);
        CheckUnlockTextExistence(unlockSponsorOnLevel3);
        CheckUnlockTextExistence(unlockSponsorOnLevel5);
        CheckUnlockTextExistence(unlockSponsorOnLevel10);
        CheckUnlockTextExistence(unlockSponsorOnLevel20);
        CheckUnlockTextExistence(unlockSponsorOnLevel35);
    }

    /// <summary>
    /// Null sponsor slots are skipped; a missing description is only logged as an error.
    /// </summary>
    void CheckUnlockTextExistence(SponsorDetails sponsor)
    {
        if ((sponsor != null) && (StringDB.GetStrict(sponsor.UnlockConditionDescription) == null))
        {
            DebugOut.LogError(string.Format("Unlock description for {0} does not exist", sponsor.name));
        }
    }

    /// <summary>
    /// Needs at least 3 races this season. A better tier also unlocks the lower ones, and the
    /// return reflects only the highest tier; for example, rank 15 unlocks the top-20 and top-30
    /// sponsors and returns the top-20 result.
    /// </summary>
    public bool HandleSeasonStandingUnlocks(DriverState currentDriver, FrontEnd frontEnd)
    {
        if (currentDriver.seasonRacesRan < 3)
            return false;

        // Each tier checks only its own field for null before using the lower tiers' fields.
        if (currentDriver.seasonRank < 10 && unlockSponsorOnStandingsTop10 != null)
        {
            bool unlocked = UnlockSponsor(unlockSponsorOnStandingsTop10.name);
            UnlockSponsor(unlockSponsorOnStandingsTop20.name);
            UnlockSponsor(unlockSponsorOnStandingsTop30.name);
            return unlocked;
        }
        else if (currentDriver.seasonRank < 20 && unlockSponsorOnStandingsTop20 != null)
        {
            bool unlocked = UnlockSponsor(unlockSponsorOnStandingsTop20.name);
            UnlockSponsor(unlockSponsorOnStandingsTop30.name);
            return unlocked;
        }
        else if (currentDriver.seasonRank < 30 && unlockSponsorOnStandingsTop30 != null)
        {
            bool unlocked = UnlockSponsor(unlockSponsorOnStandingsTop30.name);
            return unlocked;
        }

        return false;
    }

    /// <summary>
    /// Cumulative: displayLevel 12 unlocks the Level20, Level10, Level5 and Level3 sponsors, while
    /// 15 or more also unlocks Level35.
    /// </summary>
    public void HandleLevelUnlocks(int displayLevel, FrontEnd frontEnd)
    {
        if (displayLevel >= 15)
            UnlockSponsor(unlockSponsorOnLevel35.name);
        if (displayLevel >= 12)
            UnlockSponsor(unlockSponsorOnLevel20.name);
        if (displayLevel >= 10)
            UnlockSponsor(unlockSponsorOnLevel10.name);
        if (displayLevel >= 5)
            UnlockSponsor(unlockSponsorOnLevel5.name);
        if (displayLevel >= 3)
            UnlockSponsor(unlockSponsorOnLevel3.name);
    }
    
    protected override void CheckForCreditsAchievement()
    {
        // Reaching 1,000,000 credits reports full progress on achievement 16.
        if (this.PlayerCredits >= 1000000)
        {
            SocialProfile.S_Instance().EarnedAchievementProgress(16, 100);
        }
    }
    
    #region Tutorial
    public override int HighestUnlockedTutorialIndex
    {
        get { return this.highestUnlockedTutorialIndex; }
    }
    
    public override int? TutorialInProgress
    {
        get { return this.tutorialInProgress; }
    }
    
    public override bool FullPlayUnlocked
    {
        get { return this.fullPlayUnlocked; }
    }

    /// <summary>
    /// True once any tutorial beyond index 0 has been unlocked.
    /// </summary>
    public bool NameEntered
    {
        get { return this.HighestUnlockedTutorialIndex > 0; }
    }

    /// <summary>
    /// Returns 0 for tutorials with no recorded rating, and -1 for gap entries.
    /// </summary>
    public int BestRatingForTutorial(int tutorialIndex)
    {
        if (tutorialIndex < this.tutorialRatings.Count)
        {
            return this.tutorialRatings[tutorialIndex];
        }
        else
        {
            return 0;
        }
    }

    void InitialiseTutorialDefaults()
    {
        this.highestUnlockedTutorialIndex = 0;
        this.tutorialInProgress = null;
        this.fullPlayUnlocked = false;
        this.tutorialRatings = new List<int>();
    }

    string TutorialPrefsKey(string subKey)
    {
        return PrefsKey(String.Format("tutorial.{0}", subKey));
    }

    void LoadTutorialState(IPersistentKeyStore keyStore)
    {
        highestUnlockedTutorialIndex = keyStore.GetInt(TutorialPrefsKey("highest_unlocked"));
        tutorialInProgress = LoadOptionalIntPreference(keyStore, TutorialPrefsKey("in_progress"));

        // bools are not supported by PlayerPrefs so they are stored as ints
        fullPlayUnlocked = keyStore.GetInt(TutorialPrefsKey("career_unlocked")) != 0;

        // On the first entry that fails to parse, the whole method returns, keeping the ratings
        // parsed so far and leaving lastPlayMode and the achievement check unprocessed.
        if (keyStore.HasKey(TutorialPrefsKey("ratings")))
        {
            string rawRatings = keyStore.GetString(TutorialPrefsKey("ratings"));
            string[] parsedRatings = rawRatings.Split(';');
            tutorialRatings.Clear();

            foreach (string rateStr in parsedRatings)
            {
                int rating;
                if (int.TryParse(rateStr, out rating))
                {
                    tutorialRatings.Add(rating);
                }
                else
                {
                    Debug.LogError("Corruption in save state while loading tutorial ratings");
                    return;
                }
            }
        }

        // Saves before version 11 have no last-play-mode key.
        if (loadedVersion < 11)
        {
            // version 11 of the game career completed the tutorial before setting up the career so
            // default to branching into tutorial mode which was the dominant experience
            lastPlayMode = GameState.PlayMode.Tutorial;
        }
        else
        {
            // Stored as an int by SaveTutorialState; a missing key comes back from GetInt as
            // whatever that store returns.
            lastPlayMode = (GameState.PlayMode) keyStore.GetInt(TutorialPrefsKey("last_play_mode"));
        }
        
        CheckForTutorialAchievements();
    }

    /// <summary>
    /// Fraction of recorded ratings at or above threshold; for ratings [3,1,2,-1] and threshold 2
    /// this gives 2/4 = 0.5.
    /// </summary>
    private float TutorialCompletionProgress(int threshold)
    {
        int achievedCount = tutorialRatings.FindAll(delegate(int result)
        {
            return result >= threshold;
        }).Count;

        return ((float)achievedCount) / ((float)tutorialRatings.Count);
    }

    private void CheckForTutorialAchievements()
    {
        // Reported only after full play is unlocked, as percentages for thresholds 1, 2 and 3.
        if (FullPlayUnlocked)
        {
            SocialProfile.S_Instance().EarnedAchievementProgress(22, TutorialCompletionProgress(1) * 100);
            SocialProfile.S_Instance().EarnedAchievementProgress(23, TutorialCompletionProgress(2) * 100);
            SocialProfile.S_Instance().EarnedAchievementProgress(24, TutorialCompletionProgress(3) * 100);
        }
    }

    void SaveTutorialState(IPersistentKeyStore keyStore)
    {
        keyStore.SetInt(TutorialPrefsKey("highest_unlocked"), this.highestUnlockedTutorialIndex);
        SaveOptionalIntPreference(keyStore, TutorialPrefsKey("in_progress"), this.tutorialInProgress);
        // bools are not supported by PlayerPrefs so they are stored as ints
        keyStore.SetInt(TutorialPrefsKey("career_unlocked"), this.fullPlayUnlocked ? 1 : 0);

        // An empty list deletes the key, so loading leaves the ratings list untouched.
        if (tutorialRatings.Count > 0)
        {
            StringBuilder assembledRatings = new StringBuilder();
            foreach (int r in tutorialRatings)
            {
                if (assembledRatings.Length > 0)
                {
                    assembledRatings.Append(";");
                }
                assembledRatings.Append(r);
            }
            keyStore.SetString(TutorialPrefsKey("ratings"), assembledRatings.ToString());
        }
        else
        {
            keyStore.DeleteKey(TutorialPrefsKey("ratings"));
        }
        keyStore.SetInt(TutorialPrefsKey("last_play_mode"), (int) lastPlayMode);
    }
    
    /// <summary>
    /// Keeps the best rating per tutorial. An index past the end pads with -1: with 2 ratings,
    /// index 4 adds -1 at 2 and 3, then the rating at 4.
    /// </summary>
    void StoreTutorialRating(int index, int rating)
    {
        if (index < tutorialRatings.Count)
        {
            int prevRating = tutorialRatings[index];
            if (prevRating < rating)
                tutorialRatings[index] = rating;
        }
        else if (index == tutorialRatings.Count)
        {
            tutorialRatings.Add(rating);
        }
        else
        {
            Debug.LogError(string.Format(
                "Trying to store a rating for tutorial {0} without storing all previous ratings ({1} ratings in state)", 
                index,
                tutorialRatings.Count));
            while (tutorialRatings.Count < index)
            {
                tutorialRatings.Add(-1);
            }
            tutorialRatings.Add(rating);
        }
        CheckForTutorialAchievements();
    }
    
    /// <summary>
    /// Record the fact that a tutorial race has started
    /// </summary>
    /// <param name="index">Index of the tutorial race</param>
    public void MarkTutorialAsStarted(int index)
    {
        tutorialInProgress = index;
    }

    /// <summary>
    /// Record the fact that a tutorial race has finished
    /// </summary>
    /// <param name="index">Index of the tutorial race</param>
    public void OnTutorialComplete(int index, int rating)
    {
        // Clears tutorialInProgress, so ScreenToFollowRaceSummary returns race results from here
        // on.
        StoreTutorialRating(index, rating);
        tutorialInProgress = null;
        UnlockTutorial(index + 1);
    }
    
    /// <summary>
    /// Mark that a tutorial race is now available
    /// </summary>
    /// <param name="index">Index of the race to mark as available</param>
    public void UnlockTutorial(int index)
    {
        // Only ever raises the index; unlocking a lower tutorial changes nothing.
        if (index >= this.HighestUnlockedTutorialIndex)
        {
            this.highestUnlockedTutorialIndex = index;
        }
    }

    /// <summary>
    /// Decides whether a tutorial is available
    /// </summary>
    /// <param name="index">Index of the tutorial race</param>
    /// <returns>whether the specified tutorial race is available to play</returns>
    public bool TutorialUnlocked(int index)
    {
        return index <= this.HighestUnlockedTutorialIndex;
    }
    
    /// <summary>
    /// Allow the user to play races other than tutorials
    /// </summary>
    public void UnlockCareer()
    {
        this.fullPlayUnlocked = true;
    }
    #endregion


    /// <summary>
    /// Also clears any tutorial in progress, which switches the summary screen to race results.
    /// </summary>
    public void ResetRaceState()
    {
        ClearPerRaceTuningUpgrades();
        this.CurrentPhase = CareerFlowPhase.InRaceShop;
        this.CurrentRaceWeekendPhase = RaceWeekendPhase.Invalid;
        this.tutorialInProgress = null;
    }

    public override string ScreenToFollowRaceSummary
    {
        get { return this.TutorialInProgress.HasValue ? "tutorial.results" : "race.results"; }
    }
}
