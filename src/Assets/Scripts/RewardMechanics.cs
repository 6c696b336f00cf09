/*
 * Computes every reward amount as static functions: experience, credits, bucks, championship
 * points, action bonuses and level-up rewards. Most values come from race placings, stage scores
 * and fixed tables. Shared mutable state lives in three places: rewardSets, read by
 * RewardsForLevelUpTo and its three wrappers; sponsorLevels; and the two target bonuses, which
 * ParseTargetBonusServerData overwrites. Until that parse runs, BonusForTarget and
 * BonusPerPlaceAboveTarget return their defaults. Race completion credits are a share of the
 * race's maxPrize, read from a piecewise-linear curve over placings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reward mechanics. Stores parameters for how much rewards players get.
/// </summary>
public static class RewardMechanics
{
    /// <summary>
    /// One row of the level-up reward table. RewardsForLevelUpTo treats minLevel as inclusive,
    /// maxLevel as exclusive, and a maxLevel of -1 as having no upper bound.
    /// </summary>
    public struct RewardSet
    {
        public int minLevel;
        public int maxLevel;
        public int bucksReward;
        public int rewindsReward;
        public int creditsReward;
        
        public RewardSet(int _minLevel, int _maxLevel, int _bucksReward, int _rewindsReward, int _creditsReward)
        {
            minLevel = _minLevel;
            maxLevel = _maxLevel;
            bucksReward = _bucksReward;
            rewindsReward = _rewindsReward;
            creditsReward = _creditsReward;
        }
    }
    
    /// <summary>
    /// Left null here; while it is null, every level-up lookup falls through to an all-zero
    /// RewardSet.
    /// </summary>
    public static RewardSet[] rewardSets;

    /// <summary>
    /// Challenge levels (1-based) at which a sponsor unlocks, matched against level + 1 in
    /// SponsorsUnlockedAtLevel.
    /// </summary>
    public static int[] sponsorLevels = { 3, 5, 10, 20, 35 };


    public static int ExperienceForPurchasingSponsor
    {
        get
        {
            return 100;
        }
    }
    
    public static int ExperienceForUnlockingUpgradeSpecialisation
    {
        get
        {
            return 100;
        }
    }
    
    public static int ExperienceForUpgradingSpecialisation
    {
        get
        {
            return 50;
        }
    }
    
    public static int BucksForSocialLogin
    {
        get
        {
            return 3;
        }
    }
    
    public static int CreditsForSocialPost
    {
        get
        {
            return 10000;
        }
    }
    
    public static int ExperienceForQualifying(int racePlacing, IList<int> tuningStageResults)
    {
        // Base is 100 minus 2 per placing, plus 20 per tuning stage scoring above 2. Placing 3
        // with scores {1,3,4} gives 94 + 40 = 134. The base is not clamped, so placing 51 gives -2
        // before extras.
        int baseExp = 100 - (racePlacing * 2);
        
        int extras = 0;
        
        foreach(int stageScore in tuningStageResults)
        {
            if(stageScore > 2)
            {
                extras += 20;
            }
        }
        
        return baseExp + extras;
    }
    
    // Experience system
    public static int ExperienceForCompletingRace(int racePlacing, IList<int> raceStageResults)
    {
        // Same scheme as qualifying but with base 200: placing 0 with stage scores {3,3} gives 200
        // + 40 = 240.
        int baseExp = 200 - (racePlacing * 2);
        
        int extras = 0;
        
        foreach(int stageScore in raceStageResults)
        {
            if(stageScore > 2)
            {
                extras += 20;
            }
        }
        
        return baseExp + extras;
    }
    
    // Following system
    
    public static int ActionBonusForResult(int result)
    {
        // Case 0 shares the default section, so 0, 1, 2 and any value outside 0–5 earn nothing.
        // Results 3, 4 and 5 earn 1000 for each step above 2.
        switch(result)
        {
            case 0:
            
            default:
                return 0;
                
            case 1:
                case 2:
                    return 0;
                        
            case 3:
                return 1000;
                
            case 4:
                return 2000;
                
            case 5:
                return 3000;
        }
    }
    
    // Credits system
    public static int CreditsForCompletingRace(int racePlacing, RaceDetails raceDetails)
    {
        // Each point pairs a placing with a proportion of maxPrize; placings between listed points
        // are interpolated linearly. Placing 14 lies halfway between 9 (0.33) and 19 (0.25),
        // giving 0.29.
        DataPoint[] dataPoints = {
            new DataPoint(0, 1.0f),
            new DataPoint(1, 0.81f),
            new DataPoint(2, 0.58f),
            new DataPoint(3, 0.46f),
            new DataPoint(4, 0.37f),
            new DataPoint(5, 0.36f),
            new DataPoint(6, 0.35f),
            new DataPoint(7, 0.34f),
            new DataPoint(8, 0.33f),
            new DataPoint(9, 0.33f),
            new DataPoint(19, 0.25f),
            new DataPoint(29, 0.17f),
            new DataPoint(39, 0.08f),
            new DataPoint(42, 0.06f)
        };
        float raceCompletionPrize = 0;
        // Every adjacent pair is checked. At a shared boundary such as placing 9, both (8,9) and
        // (9,19) match and the later one wins, though both give the same value there. Placings
        // below 0 or above 42 match no pair, so the prize stays 0.
        for(int i = 0; i+1 < dataPoints.Length; i++)
        {
            DataPoint a = dataPoints[i];
            DataPoint b = dataPoints[i+1];
            if(racePlacing >= a.placing && racePlacing <= b.placing)
            {
                var lerpT = Mathf.InverseLerp(a.placing, b.placing, racePlacing);
                raceCompletionPrize = Mathf.Lerp(a.proportion, b.proportion, lerpT);
            }
        }
        
        // The product is floored, so fractional credits are dropped.
        return Mathf.FloorToInt(raceDetails.maxPrize * raceCompletionPrize);
    }

    public static int PointsForCompletingRace(int racePosition, int lapsLed)
    {
        // Position is 0-based: the winner gets 43 + 3, plus 1 if they led any laps, for 47.
        // Position 42 gets 1. Leading several laps still adds only 1.
        int baseValue = 43 - racePosition;
        int extraForWin = racePosition == 0 ? 3 : 0;
        int extraForLap = lapsLed > 0 ? 1 : 0;
        return baseValue + extraForWin + extraForLap;
    }

    // Bucks system
    public static int BucksForCompletingRace(IList<int> raceStageResults)
    {
        int result = 0;
        
        // One buck per stage that RaceActionSimulator classifies as Awesome; other feedback levels
        // add nothing.
        foreach(int stageScore in raceStageResults)
        {
            if(RaceActionSimulator.FeedbackForScore(stageScore) == FeedbackLabel.Feedback.Awesome)
            {
                result++;
            }
        }
        
        return result;
    }
    
    public static RewardSet RewardsForLevelUpTo(int level)
    {
        if(rewardSets != null)
        {
            // The first set in array order that contains the level wins, so overlapping ranges
            // resolve to the earlier entry. A set (1, 5, …) covers levels 1–4, and level 5 needs
            // another row.
            foreach(RewardSet rewardSet in rewardSets)
            {
                if(level >= rewardSet.minLevel && (level < rewardSet.maxLevel || rewardSet.maxLevel == -1))
                {
                    return rewardSet;
                }
            }
        }
        
        return new RewardSet(0, 0, 0, 0, 0);
    }
    
    public static int CreditsForLevelUpTo( int level )
    {
        // Each of these three wrappers runs a full lookup of its own.
        return RewardsForLevelUpTo(level).creditsReward;
    }
    
    public static int BucksForLevelUpTo( int level )
    {
        return RewardsForLevelUpTo(level).bucksReward;
    }
    
    public static int RewindsForLevelUpTo( int level )
    {
        return RewardsForLevelUpTo(level).rewindsReward;
    }
    
    public static int SponsorsUnlockedAtLevel( int level )
    {
        if(sponsorLevels != null)
        {
            // Level 2 becomes challenge level 3, which is in the default table, so it returns 1.
            // The result is only ever 0 or 1, even if a level is listed twice.
            int challengeLevel = level + 1; // challenge levels start from 1
            
            for(int i = 0; i < sponsorLevels.Length; i++)
            {
                if(sponsorLevels[i] == challengeLevel)
                {
                    return 1;
                }
            }
        }
        
        return 0;
    }

    /// <summary>
    /// Defaults used until ParseTargetBonusServerData replaces them.
    /// </summary>
    private static int bonusForTarget = 2000;
    public static int BonusForTarget { get { return bonusForTarget; } }

    private static int bonusPerPlace = 1000;
    public static int BonusPerPlaceAboveTarget { get { return bonusPerPlace; } }

    public static void ParseTargetBonusServerData(string data)
    {
        // Expects exactly two comma-separated integers, such as "2500,1200"; any other count
        // leaves both values untouched. Int32.TryParse writes 0 on failure, so "2500,abc" sets the
        // per-place bonus to 0.
        string[] list = data.Split(",".ToCharArray());
        if (list.Length == 2)
        {
            Int32.TryParse(list[0], out bonusForTarget);
            Int32.TryParse(list[1], out bonusPerPlace);
        }
    }

    private static int tutorialExperiencePerStar = 20;
    private static int tutorialExperiencePerRace = 60;
    public static int ExperienceForTutorialRating(int rating)
    {
        // Rating 0 earns nothing at all. Otherwise the result is 60 plus 20 per star, so rating 3
        // gives 120.
        if (rating == 0)
            return 0;

        return tutorialExperiencePerRace + rating * tutorialExperiencePerStar;
    }

    private static int[] firstTimeCompletionBonus = { 20000, 5000, 10000 };
    public static int GetFirstTimeBonus(int rating, int previousRating)
    {
        int bonusSum = 0;
        // Sums the bonus of each stage newly reached, from index previousRating up to rating - 1.
        // Going from 1 to 3 gives 5000 + 10000 = 15000. A rating at or below previousRating gives
        // 0, and the table has three entries, so rating must be at most 3.
        for (int stage = previousRating; stage < rating; ++stage)
        {
            bonusSum += firstTimeCompletionBonus[stage];
        }
        return bonusSum;
    }

    /// <summary>
    /// Point on the credits curve used only by CreditsForCompletingRace.
    /// </summary>
    private struct DataPoint
    {
        public int placing;
        public float proportion;

        public DataPoint(int _placing, float _proportion)
        {
            placing = _placing;
            proportion = _proportion;
        }
    }
}
