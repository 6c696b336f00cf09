using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's own profile, shared by every mode of play: eBucks, energy (with its deliveries over time),
/// experience and level, rewinds, the crew chief tutorials already seen, the season mode unlocks, the run of
/// consecutive days played (daily reward) and the settings.
/// It also holds the states of the career (which includes the tutorial) and of the season mode, and saves them
/// with itself.
/// Kept in the key store (Game.DefaultKeyStore) under "userprofile.": loaded on Awake, written by Save().
/// </summary>
public class UserProfile : MonoBehaviour
{
    const string kVersionKey = "userprofile.version";
    const int currentVersion = 1;

    const int kInitialBucks = 0;
    const int kMaxBucks = 999999999;
    const int kInitialRewinds = 0;
    const int kMaxRewinds = 999;

    const string kDateFormat = "yyyy-MM-dd";

    #region Inspector Members
    public CareerState careerState;
    public SeasonState seasonState;
    public EnergyMechanics energyMechanics;
    #endregion

    // settings
    public bool debugUI = false;
    public bool disableMusic = false;
    public bool disableSFX = false;

    // season mode: unlocked in the career (or bought), then its tiers one by one; -1 while no tier is open
    public bool unlockedSeasonMode = false;
    public int unlockedSeasonTeir = -1;

    // difficulty of the mini-games, adjusted by how well the player does
    public int tuningDifficultyLevel = 0;
    public int interactiveDifficulty = 0;
    public int numInteractiveAwfulsInARow = 0;
    public int tutorialIDForInteractiveSequences = 0;

    // one-off rewards and prompts
    public bool socialHasLoggedInToFacebook = false;
    public bool socialHasLoggedInToTwitter = false;
    public bool playerHasRatedGame = false;
    public bool verifiedStorePurchases = false;

    // energy, as of the last delivery
    float energy;
    DateTime lastEnergyDelivery;

    // the highest level the player has been told about (see CanLevelUp)
    int levelAnnounced;

    // the last day a play session was recorded (daily reward)
    DateTime? lastPlaySessionDate;

    #region MonoBehaviour
    void Awake()
    {
        DebugOut.Log("Loading user profile");
        Load(Game.DefaultKeyStore);
    }
    #endregion

    #region Load and Save
    string Key(string key)
    {
        return "userprofile." + key;
    }

    void Load(IPersistentKeyStore keyStore)
    {
        if (!keyStore.HasKey(kVersionKey))
        {
            DebugOut.Log("No previous user profile detected, loading from defaults");
            InitialiseFromDefaults();
            return;
        }

        DebugOut.Log(string.Format("UserProfile save version {0} found", keyStore.GetInt(kVersionKey)));

        playerBucks = keyStore.GetInt(Key("bucks"));
        rewindsRemaining = keyStore.GetInt(Key("rewinds"));

        playerLevel = keyStore.GetInt(Key("level"));
        levelProgress = keyStore.GetInt(Key("level_progress"));
        levelAnnounced = keyStore.GetInt(Key("level_announced"));

        energy = keyStore.GetFloat(Key("energy"));
        energyPurchased = keyStore.GetFloat(Key("energy_purchased"));
        lastEnergyDelivery = LoadTime(keyStore, Key("energy_last_delivery"));

        unlockedSeasonMode = keyStore.GetInt(Key("season_unlocked")) != 0;
        unlockedSeasonTeir = keyStore.HasKey(Key("season_teir")) ? keyStore.GetInt(Key("season_teir")) : -1;

        tuningDifficultyLevel = keyStore.GetInt(Key("tuning_difficulty"));
        interactiveDifficulty = keyStore.GetInt(Key("interactive_difficulty"));
        numInteractiveAwfulsInARow = keyStore.GetInt(Key("interactive_awfuls_in_a_row"));
        tutorialIDForInteractiveSequences = keyStore.GetInt(Key("interactive_tutorial_id"));

        socialHasLoggedInToFacebook = keyStore.GetInt(Key("social_facebook")) != 0;
        socialHasLoggedInToTwitter = keyStore.GetInt(Key("social_twitter")) != 0;
        playerHasRatedGame = keyStore.GetInt(Key("rated_game")) != 0;
        verifiedStorePurchases = keyStore.GetInt(Key("verified_store_purchases")) != 0;

        debugUI = keyStore.GetInt(Key("debug_ui")) != 0;
        disableMusic = keyStore.GetInt(Key("disable_music")) != 0;
        disableSFX = keyStore.GetInt(Key("disable_sfx")) != 0;

        consecutiveDaysPlayed = keyStore.GetInt(Key("consecutive_days"));
        tempConsecutiveDaysPlayed = consecutiveDaysPlayed;
        lastPlaySessionDate = null;
        DateTime date;
        if (DateTime.TryParseExact(keyStore.GetString(Key("last_play_session")), kDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
        {
            lastPlaySessionDate = date;
        }
    }

    void InitialiseFromDefaults()
    {
        playerBucks = kInitialBucks;
        rewindsRemaining = kInitialRewinds;

        playerLevel = 0;
        levelProgress = 0;
        levelAnnounced = 0;

        // a new player starts with the energy that deliveries would fill up to
        energy = (energyMechanics != null) ? energyMechanics.nominalEnergyLevel : 0.0f;
        energyPurchased = 0.0f;
        lastEnergyDelivery = DateTime.Now;

        unlockedSeasonMode = false;
        unlockedSeasonTeir = -1;

        tuningDifficultyLevel = 0;
        interactiveDifficulty = 0;
        numInteractiveAwfulsInARow = 0;
        tutorialIDForInteractiveSequences = 0;

        socialHasLoggedInToFacebook = false;
        socialHasLoggedInToTwitter = false;
        playerHasRatedGame = false;
        verifiedStorePurchases = false;

        debugUI = false;
        disableMusic = false;
        disableSFX = false;

        consecutiveDaysPlayed = 0;
        tempConsecutiveDaysPlayed = 0;
        lastPlaySessionDate = null;
    }

    /// <summary>
    /// Save the profile, and the career and season states with it
    /// </summary>
    public void Save()
    {
        IPersistentKeyStore keyStore = Game.DefaultKeyStore;

        // There's a new save point
        CloudSaveTracker.Instance.RecordNewSavePoint();

        keyStore.SetInt(kVersionKey, currentVersion);

        keyStore.SetInt(Key("bucks"), playerBucks);
        keyStore.SetInt(Key("rewinds"), rewindsRemaining);

        keyStore.SetInt(Key("level"), playerLevel);
        keyStore.SetInt(Key("level_progress"), levelProgress);
        keyStore.SetInt(Key("level_announced"), levelAnnounced);

        UpdateEnergyDeliveries();
        keyStore.SetFloat(Key("energy"), energy);
        keyStore.SetFloat(Key("energy_purchased"), energyPurchased);
        keyStore.SetString(Key("energy_last_delivery"), lastEnergyDelivery.ToString("o"));

        keyStore.SetInt(Key("season_unlocked"), unlockedSeasonMode ? 1 : 0);
        keyStore.SetInt(Key("season_teir"), unlockedSeasonTeir);

        keyStore.SetInt(Key("tuning_difficulty"), tuningDifficultyLevel);
        keyStore.SetInt(Key("interactive_difficulty"), interactiveDifficulty);
        keyStore.SetInt(Key("interactive_awfuls_in_a_row"), numInteractiveAwfulsInARow);
        keyStore.SetInt(Key("interactive_tutorial_id"), tutorialIDForInteractiveSequences);

        keyStore.SetInt(Key("social_facebook"), socialHasLoggedInToFacebook ? 1 : 0);
        keyStore.SetInt(Key("social_twitter"), socialHasLoggedInToTwitter ? 1 : 0);
        keyStore.SetInt(Key("rated_game"), playerHasRatedGame ? 1 : 0);
        keyStore.SetInt(Key("verified_store_purchases"), verifiedStorePurchases ? 1 : 0);

        keyStore.SetInt(Key("debug_ui"), debugUI ? 1 : 0);
        keyStore.SetInt(Key("disable_music"), disableMusic ? 1 : 0);
        keyStore.SetInt(Key("disable_sfx"), disableSFX ? 1 : 0);

        SavePlaySession(keyStore);

        SavePlayState(careerState, keyStore);
        SavePlayState(seasonState, keyStore);

        keyStore.Save();
    }

    void SavePlayState(PlayState playState, IPersistentKeyStore keyStore)
    {
        // A play state that has not loaded yet (CareerState loads in Start) has nothing to save,
        // and writing it would overwrite the one that was saved
        if (playState != null && playState.CurrentPhase != CareerFlowPhase.Invalid)
        {
            playState.Save(keyStore);
        }
    }

    static DateTime LoadTime(IPersistentKeyStore keyStore, string key)
    {
        const DateTimeStyles flags = DateTimeStyles.RoundtripKind;
        string timeStr = keyStore.GetString(key);
        DateTime timeParsed;
        if (timeStr.Length > 0 && DateTime.TryParseExact(timeStr, "o", null, flags, out timeParsed))
        {
            return timeParsed;
        }
        return DateTime.Now;
    }
    #endregion

    #region Modes of play
    public SocialProfile SocialProfile
    {
        get { return SocialProfile.S_Instance(); }
    }

    /// <summary>
    /// Start the career again from its beginning (the tutorial included); the profile itself is kept
    /// </summary>
    public void ResetCareer()
    {
        DebugOut.Log("Resetting the career");
        careerState.WipeToDefaults();
        careerState.Save();
    }

    /// <summary>
    /// Start the season mode again, with a new choice of driver
    /// </summary>
    public void ResetSeason()
    {
        DebugOut.Log("Resetting the season");
        seasonState.WipeToDefaults();
        seasonState.Save();
    }

    /// <summary>
    /// Unlock season mode, and the next of its tiers (the first one when season mode is first unlocked)
    /// </summary>
    public void UnlockSeasonMode()
    {
        if (!unlockedSeasonMode)
        {
            unlockedSeasonMode = true;
            if (SocialProfile != null)
            {
                SocialProfile.EarnedAchievementProgress((int)SocialProfile.AchievementID_e.A_SEASON_UNLOCK, 100.0f);
            }
        }
        unlockedSeasonTeir++;
        DebugOut.Log(string.Format("Season mode unlocked up to tier {0}", unlockedSeasonTeir));
    }
    #endregion

    #region Tutorials
    string TutorialSeenKey(string tutorialPrefix)
    {
        return Key("tutorial_seen." + tutorialPrefix);
    }

    // These are kept straight away in the default key store (see Game.DefaultKeyStore)
    public bool TutorialAlreadySeen(string tutorialPrefix)
    {
        return Game.DefaultKeyStore.GetInt(TutorialSeenKey(tutorialPrefix)) != 0;
    }

    public void MarkTutorialAsSeen(string tutorialPrefix)
    {
        Game.DefaultKeyStore.SetInt(TutorialSeenKey(tutorialPrefix), 1);
    }
    #endregion

    #region Bucks
    public int playerBucks { get; private set; }

    public bool CanBuyMoreBucks(int bucksAmount)
    {
        return (long)playerBucks + bucksAmount <= kMaxBucks;
    }

    public void AddBucks(int bucksAmount)
    {
        playerBucks = (int)Math.Min((long)playerBucks + bucksAmount, kMaxBucks);
        DebugOut.Log("PlayerBucks now " + playerBucks);
    }

    public void UseBucks(int bucksAmount)
    {
        if (playerBucks >= bucksAmount)
        {
            playerBucks = playerBucks - bucksAmount;
        }
        else
        {
            DebugOut.LogError(string.Format("Somehow using more bucks than we have ({0} / {1})", playerBucks, bucksAmount));
        }
    }

    public void ResetBucks()
    {
        playerBucks = kInitialBucks;
    }
    #endregion

    #region Rewinds
    public int rewindsRemaining { get; private set; }

    public void UseRewind()
    {
        if (rewindsRemaining > 0)
        {
            rewindsRemaining--;
        }
        else
        {
            DebugOut.LogWarning("Using a rewind when none remain");
        }
    }

    public void AddBoughtRewinds(int numRewinds)
    {
        rewindsRemaining = Math.Min(rewindsRemaining + numRewinds, kMaxRewinds);
    }

    public void ResetRewinds()
    {
        rewindsRemaining = kInitialRewinds;
    }
    #endregion

    #region Experience and levels
    public int playerLevel { get; private set; }

    public int levelProgress { get; private set; }

    public int ProgressForNextLevel
    {
        get { return LevelMechanics.ProgressForNextLevel(playerLevel); }
    }

    public float ProportionOfNextLevel
    {
        get { return LevelMechanics.ProportionOfNextLevel(playerLevel, levelProgress); }
    }

    public void AddLevelProgress(int experience)
    {
        int finalLevel, remainingLevelProgress;
        LevelMechanics.AddExperience(playerLevel, levelProgress, experience, out finalLevel, out remainingLevelProgress);

        if (finalLevel > playerLevel)
        {
            DebugOut.Log(string.Format("Levelled up from {0} to {1}", playerLevel, finalLevel));
            if (SocialProfile != null)
            {
                SocialProfile.EarnedAchievementProgress((int)SocialProfile.AchievementID_e.A_LEVEL_PROMOTION, 100.0f);
            }
        }

        playerLevel = finalLevel;
        levelProgress = remainingLevelProgress;
    }

    /// <summary>
    /// True once for every rise in level that the player has not been shown yet: reading it as true counts as
    /// showing it, since the callers bring up the level-up popup straight away
    /// </summary>
    public bool CanLevelUp
    {
        get
        {
            if (playerLevel > levelAnnounced)
            {
                levelAnnounced = playerLevel;
                return true;
            }
            return false;
        }
    }

    public void ResetLevels()
    {
        playerLevel = 0;
        levelProgress = 0;
        levelAnnounced = 0;
    }
    #endregion

    #region Energy
    /// <summary>
    /// Energy is delivered over time, one delivery every EnergyMechanics.secondsBetweenDeliveries, while it is below
    /// the nominal level; above that only purchases and rewards add to it
    /// </summary>
    void UpdateEnergyDeliveries()
    {
        DateTime now = DateTime.Now;
        if (energyMechanics == null || now < lastEnergyDelivery)
        {
            lastEnergyDelivery = now;
            return;
        }

        float nominal = energyMechanics.nominalEnergyLevel;
        TimeSpan between = energyMechanics.TimeSpanBetweenEnergyDeliveries;
        while (energy < nominal && energyMechanics.energyPerDelivery > 0.0f && now - lastEnergyDelivery >= between)
        {
            energy = Mathf.Min(energy + energyMechanics.energyPerDelivery, nominal);
            lastEnergyDelivery += between;
        }

        if (energy >= nominal)
        {
            // nothing is on its way: the wait for the next delivery starts when energy drops below nominal
            lastEnergyDelivery = now;
        }
    }

    public float energyRemaining
    {
        get
        {
            UpdateEnergyDeliveries();
            return energy;
        }
    }

    /// <summary>
    /// Energy bought (or refilled) so far; the first refill when out of energy is free
    /// </summary>
    public float energyPurchased { get; private set; }

    public float EnergyOverNominal
    {
        get
        {
            if (energyMechanics == null)
            {
                return 0.0f;
            }
            return energyRemaining - energyMechanics.nominalEnergyLevel;
        }
    }

    public TimeSpan TimeUntilNextEnergyDelivery
    {
        get
        {
            UpdateEnergyDeliveries();
            if (energyMechanics == null || energy >= energyMechanics.nominalEnergyLevel)
            {
                return TimeSpan.Zero;
            }

            TimeSpan remaining = lastEnergyDelivery + energyMechanics.TimeSpanBetweenEnergyDeliveries - DateTime.Now;
            return (remaining > TimeSpan.Zero) ? remaining : TimeSpan.Zero;
        }
    }

    public bool CanBuyMoreEnergy(int energyAmount)
    {
        if (energyMechanics == null)
        {
            return false;
        }
        return energyRemaining + energyAmount <= energyMechanics.maxEnergy;
    }

    public void UseEnergy(float energyAmount)
    {
        UpdateEnergyDeliveries();
        energy = Mathf.Max(energy - energyAmount, 0.0f);
    }

    public void AddEnergy(float energyAmount)
    {
        UpdateEnergyDeliveries();
        energy = energy + energyAmount;
        if (energyMechanics != null)
        {
            energy = Mathf.Min(energy, energyMechanics.maxEnergy);
        }
    }

    public void PurchaseEnergy(int energyAmount)
    {
        AddEnergy(energyAmount);
        energyPurchased += energyAmount;
    }

    /// <summary>
    /// Fill the energy up to the nominal level, free (offered the first time the player runs out)
    /// </summary>
    public void RefillEnergy()
    {
        UpdateEnergyDeliveries();
        if (energyMechanics != null && energy < energyMechanics.nominalEnergyLevel)
        {
            float refill = energyMechanics.nominalEnergyLevel - energy;
            energy = energyMechanics.nominalEnergyLevel;
            lastEnergyDelivery = DateTime.Now;
            // counts as bought, so that later refills cost bucks
            energyPurchased += refill;
        }
    }

    public void ResetEnergy()
    {
        energy = (energyMechanics != null) ? energyMechanics.nominalEnergyLevel : 0.0f;
        energyPurchased = 0.0f;
        lastEnergyDelivery = DateTime.Now;
    }
    #endregion

    #region Daily reward
    /// <summary>
    /// Days played in a row, up to the last recorded play session
    /// </summary>
    public int consecutiveDaysPlayed { get; private set; }

    /// <summary>
    /// Days played in a row if a play session is recorded today (set by TestForConsecutiveDayReward)
    /// </summary>
    public int tempConsecutiveDaysPlayed { get; private set; }

    bool ConsecutiveDaysIfPlayingToday(out int days)
    {
        DateTime today = DateTime.Now.Date;
        if (lastPlaySessionDate.HasValue && lastPlaySessionDate.Value == today)
        {
            days = consecutiveDaysPlayed;
            return false;
        }

        if (lastPlaySessionDate.HasValue && lastPlaySessionDate.Value.AddDays(1) == today)
        {
            days = consecutiveDaysPlayed + 1;
        }
        else
        {
            // first day, or the run was broken
            days = 1;
        }
        return true;
    }

    /// <summary>
    /// Whether today's play session is still to be recorded, i.e. a daily reward is due
    /// </summary>
    public bool TestForConsecutiveDayReward()
    {
        int days;
        bool due = ConsecutiveDaysIfPlayingToday(out days);
        tempConsecutiveDaysPlayed = days;
        return due;
    }

    /// <summary>
    /// Record that the player played today (when claiming the daily reward), counting the days in a row
    /// </summary>
    public void RecordNewPlaySessionStart(IPersistentKeyStore keyStore)
    {
        int days;
        if (ConsecutiveDaysIfPlayingToday(out days))
        {
            consecutiveDaysPlayed = days;
            tempConsecutiveDaysPlayed = days;
            lastPlaySessionDate = DateTime.Now.Date;
            DebugOut.Log(string.Format("New play session: {0} consecutive days", consecutiveDaysPlayed));
        }
        SavePlaySession(keyStore);
    }

    void SavePlaySession(IPersistentKeyStore keyStore)
    {
        keyStore.SetInt(Key("consecutive_days"), consecutiveDaysPlayed);
        if (lastPlaySessionDate.HasValue)
        {
            keyStore.SetString(Key("last_play_session"), lastPlaySessionDate.Value.ToString(kDateFormat, CultureInfo.InvariantCulture));
        }
        else
        {
            keyStore.DeleteKey(Key("last_play_session"));
        }
    }
    #endregion

    #region Debug
    public void MaxAllStats()
    {
        playerBucks = kMaxBucks;
        rewindsRemaining = kMaxRewinds;
        if (energyMechanics != null)
        {
            energy = energyMechanics.maxEnergy;
        }
    }
    #endregion
}
