/*
 * Picks and delivers one reward pack per claim, chosen by a player's consecutive-day count from
 * three parsed pack lists: one for the first week, one for the second, and one shared by every
 * later week. The static constructor builds those lists from the built-in spec strings, and
 * UpdateRewards can replace them later. ClaimDailyReward stores the game state, front end and
 * completion callback in static fields. It then either opens the lucky-dip chooser, whose callback
 * OnLuckyDipBoostChosen re-reads the same day's pack, or goes straight to the confirmation popup.
 * Confirming applies the pack, sends an analytics event, saves the profile and then runs the
 * completion callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class DailyRewardMechanics
{
    // These default values are comprised of reward pack specifications
    // They can be parsed into reward packs easily
    //
    // The combined specification holds three weeks separated by '|':
    // the first week, the second week and all other weeks.
    // Within a week, the reward packs for each day are separated by ';'.
    //
    // You may choose to provide custom reward pack specs for weeks
    // separately using DailyRewardMechanics.UpdateRewards.
    private static IList<RewardPack> rewardsForWeek1;
    private static IList<RewardPack> rewardsForWeek2;
    private static IList<RewardPack> rewardsForOtherWeeks;

    // Default values for reward packs for the FIRST week
    private static string[] kDefaultRewardsWeek1 = {
        "daily_reward/0=5:500,4:1",             // MONDAY
        "daily_reward/0=5:1000,3:1",            // TUESDAY
        "daily_reward/0=5:1500,6:1",            // WEDNESDAY
        "daily_reward/0=5:2000,4:1,3:1,6:1",    // THURSDAY
    "daily_reward/0=5:2500,7:1"};           // FRIDAY

    // Default values for reward packs for the SECOND week
    private static string[] kDefaultRewardsWeek2 = {
        "daily_reward/0=5:500,4:2", 
        "daily_reward/0=5:1000,3:2",
        "daily_reward/0=5:1500,6:2",
        "daily_reward/0=5:2000,4:2,3:2,6:2",
    "daily_reward/0=5:2500,7:2"};
        
    // Default values for reward packs for OTHER weeks
    private static string[] kDefaultRewardsOtherWeeks = {
        "daily_reward/0=5:500,4:3", 
        "daily_reward/0=5:1000,3:3",
        "daily_reward/0=5:1500,6:3",
        "daily_reward/0=5:2000,4:3,3:3,6:3",
    "daily_reward/0=5:2500,7:3"};

    #region Testing
    // Use this to step through the daily rewards with a simulated count of consecutive days
    public static readonly bool testDailyRewards = false;
    /// <summary>
    /// Only read and advanced when testDailyRewards is set. Each claim uses the current value and
    /// then increments it, so the first simulated claim uses 0, which ConsecutiveDaysToWeekAndDay
    /// maps to week 0 day 0, the same pack as day 1.
    /// </summary>
    private static int cheatDaysPlayed = 0;
    #endregion

    static DailyRewardMechanics()
    {
        // These are the default values, use UpdateRewards to use
        // values provided from the server instead
        string defaultsCombinedSpec = string.Format("{0}|{1}|{2}",
            string.Join(";", kDefaultRewardsWeek1),
            string.Join(";", kDefaultRewardsWeek2),
            string.Join(";", kDefaultRewardsOtherWeeks));

        // Joining each week's days with ';' and the weeks with '|' yields exactly three
        // '|'-separated parts, the shape UpdateRewards requires.
        UpdateRewards(defaultsCombinedSpec);
    }

    /// <summary>
    /// Splits on '|' and accepts only exactly three parts, parsing them as week 1, week 2 and later
    /// weeks. Any other count logs the input and returns false without touching the current lists,
    /// so a malformed replacement spec leaves the previous rewards in place.
    /// </summary>
    public static bool UpdateRewards(string packSpecifications)
    {
        string[] rewardSpecsByWeek = packSpecifications.Split('|');
        if (rewardSpecsByWeek.Length == 3)
        {
            rewardsForWeek1 = RewardPack.ParsePackListFromString(rewardSpecsByWeek[0]);
            rewardsForWeek2 = RewardPack.ParsePackListFromString(rewardSpecsByWeek[1]);
            rewardsForOtherWeeks = RewardPack.ParsePackListFromString(rewardSpecsByWeek[2]);
            return true;
        }        
        else
        {
            DebugOut.LogError(string.Format("Failed to parse DailyRewardMechanics packSpecifications from {0}", packSpecifications));
            return false;
        }
    }

    #region Days/weeks
    /// <summary>
    /// Converts a 1-based day count into a 0-based week and day using five-day weeks. A count of 7
    /// gives index 6, week 1, day 1; a count of 12 gives index 11, week 2, day 1. Counts below 1
    /// return false with both outputs set to 0.
    /// </summary>
    public static bool ConsecutiveDaysToWeekAndDay(int consecutiveDays, out int week, out int dayOfWeek)
    {
        // Consecutive days
        // starts from 1
        int dayAccepted = consecutiveDays - 1;
        if (dayAccepted >= 0)
        {
            week = dayAccepted / 5;
            dayOfWeek = dayAccepted % 5;
            return true;
        }
        else 
        {
            week = dayOfWeek = 0;
            return false;
        }
    }

    /// <summary>
    /// Weeks 0 and 1 get the first- and second-week lists; every other value, including negative
    /// ones, gets the shared list for later weeks.
    /// </summary>
    public static IList<RewardPack> RewardsForWeek(int week)
    {
        if (week == 0)
        {
            return rewardsForWeek1;
        }
        else if (week == 1)
        {
            return rewardsForWeek2;
        }

        return rewardsForOtherWeeks;   
    }

    public static RewardPack RewardForConsecutiveDay(int consecutiveDays)
    {
        int week, dayOfWeek;
        // The success flag is ignored, so a count of 0 or less lands on week 0 day 0, the first
        // pack of the first week.
        ConsecutiveDaysToWeekAndDay(consecutiveDays, out week, out dayOfWeek);
        IList<RewardPack> rewardsForWeek = RewardsForWeek(week);
        
        // Returns null when the chosen week's list has no entry at this day index, for example a
        // custom spec with four days asked for day index 4.
        if ( dayOfWeek < rewardsForWeek.Count )
        {
            return rewardsForWeek[dayOfWeek];
        }

        return null;
    }

    public static string TitleForDay(int dayOfWeek)
    {
        // Shows the 0-based day as 1-based, so dayOfWeek 0 replaces %DAY% with 1.
        return StringDB.Get("DAY_TITLE").Replace("%DAY%", (dayOfWeek + 1).ToString());
    }

    public static string TitleForConsecutiveDay(int consecutiveDays)
    {
        int week, dayOfWeek;
        ConsecutiveDaysToWeekAndDay(consecutiveDays, out week, out dayOfWeek);
        return TitleForDay(dayOfWeek);
    }
    #endregion

    private static int ConsecutiveDaysPlayed = 0;
    private static GameState gameState;
    private static FrontEnd frontEnd;
    private static Action claimCompleteDelegate;
    private static bool isLuckyDip = false;

    /// <summary>
    /// The three arguments are kept in static fields because the popup callbacks below run later
    /// and read them; a second claim before the first finishes overwrites them.
    /// </summary>
    public static void ClaimDailyReward(GameState _gameState, FrontEnd _frontEnd, Action _claimCompleteDelegate)
    {
        gameState = _gameState;
        frontEnd = _frontEnd;
        claimCompleteDelegate = _claimCompleteDelegate;

        gameState.Profile.RecordNewPlaySessionStart(Game.DefaultKeyStore);

        // The count is copied before OnDailyRewardClaimed runs, and ShowClaimedPopup and
        // OnLuckyDipBoostChosen both reuse this copy for the title and the pack.
        if (testDailyRewards)
        {
            ConsecutiveDaysPlayed = cheatDaysPlayed;
        }
        else
        {
            ConsecutiveDaysPlayed = gameState.Profile.consecutiveDaysPlayed;
        }

        if (testDailyRewards)
        {
            cheatDaysPlayed++;
        }        

        // record the last claim date, and any new week status
        gameState.OnDailyRewardClaimed();

        // get your reward pack for the day, based on the current week and day of week
        RewardPack packBeingClaimed = RewardForConsecutiveDay(ConsecutiveDaysPlayed);
        // A null pack, from a day index past the end of the week's list, ends the claim here with
        // no popup and no completion callback.
        if (packBeingClaimed != null)
        {
            // FRIDAY - lucky dip for its award
            if (packBeingClaimed.FindItemWithType(RewardPack.Item.ItemType.LuckyDipBoost) != null)
            {
                // If no lucky-dip popup instance is found, nothing is shown; otherwise the chosen
                // boost arrives later in OnLuckyDipBoostChosen.
                LuckyDipBoostPopup luckyDip = LuckyDipBoostPopup.FindInstance(frontEnd);
                if (luckyDip != null)
                {
                    luckyDip.Show(OnLuckyDipBoostChosen);
                }
            }
            else
            {
                // Regular, Monday - Thursday
                isLuckyDip = false;
                ShowClaimedPopup("DAILYREWARD_CLAIMTITLE", packBeingClaimed);
            }
        }
    }

    private static void ShowClaimedPopup(string title, RewardPack packBeingClaimed)
    {
        CrewChiefConfirmPopup popup = CrewChiefConfirmPopup.FindInstance(frontEnd);
        if (popup != null)
        {
            // The pack is applied, reported and saved only when the player confirms, and the
            // completion callback runs after the save.
            CrewChiefConfirmPopup.ResultDelegate okCallback = () =>
            {
                DebugOut.Log(string.Format("Claimed reward: {0}", packBeingClaimed));
                packBeingClaimed.Apply(gameState.Profile, gameState.PlayState);
                TriggerAnalytics(packBeingClaimed);

                gameState.Profile.Save();
                claimCompleteDelegate();
            };
            
            string promptText = StringDB.Get("DAILYREWARD_CLAIMPROMPT").Replace("%REWARDPACKDESCRIPTION%",
                packBeingClaimed.DescriptionWithIcons);
            string titleText = StringDB.Get(title).Replace("%DAY%", StringDB.Get(TitleForConsecutiveDay(ConsecutiveDaysPlayed)));

            // The title goes inside the bracketed tag pair, followed by a blank line and then the
            // prompt with the pack description.
            string formattedMessage = string.Format("[FF1C1C]{0}[-]\n\n{1}", titleText, promptText);
            popup.BringUpMessage(formattedMessage, okCallback);
        }     
    }

    private static void TriggerAnalytics(RewardPack packBeingClaimed)
    {
        const string modeNameKey = "dailyRewardDay";
        const string luckyDipFlagKey = "isLuckyDip";

        const string rewardKey = "reward";
        const string rewardName = "rewardName";
        const string rewardProducts = "rewardProducts";

        // Reports the day count, whether the pack came from a lucky dip, and a nested reward entry
        // holding the pack's analytics contents.
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { modeNameKey, ConsecutiveDaysPlayed },
            { luckyDipFlagKey, isLuckyDip },
            { rewardKey, new Dictionary<string, object> {
                {rewardName, string.Empty},
                {rewardProducts,  packBeingClaimed.ContentsForAnalytics()}
                }
            }
        };

        Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_ECONOMY, "Daily Reward", "Reward", 0, "dailyRewardCollected",
                            parameters, null);
    }

    private static void OnLuckyDipBoostChosen(RewardPack.Item.ItemType chosenBoost)
    {
        DebugOut.Log(string.Format("Prompting after lucky dip of {0} was chosen", chosenBoost));
        // Looks the pack up again from the stored day count, then builds the pack that includes
        // the chosen boost. isLuckyDip is set before the popup so the analytics in its confirm
        // callback report true.
        RewardPack packWithoutTheBoost = RewardForConsecutiveDay(ConsecutiveDaysPlayed);
        if (packWithoutTheBoost != null)
        {
            RewardPack packWithTheBoost = RewardPack.PackWithLuckyDipChosen(packWithoutTheBoost, chosenBoost);
            isLuckyDip = true;
            ShowClaimedPopup("DAILYREWARD_CLAIMTITLE_LUCKYDIP", packWithTheBoost);
        }
    }
}
