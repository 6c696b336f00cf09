/*
 * Applies a stock-car style playoff ("Chase") to the driver list after each race, under one of two
 * rule sets behind a shared interface. ChaseRules returns a shared static instance of either set.
 * Callers pass each finished race to its ProcessRaceEnd, which re-ranks drivers and then updates
 * pre-chase labels, locks in the chase field or trims it, depending on how the chase round
 * changes. Both sets change the DriverState objects in DriverManager.m_racingDrivers directly:
 * chaseEligibility, seasonPoints and chaseRoundWins. Selection reads seasonRank, so the ranking
 * must be refreshed before any selection runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class ChaseMechanics
{
    #region Chase rules interface
    /// <summary>
    /// Contract each rule set fulfils. ProcessRaceEnd is the entry point and calls the other
    /// members in the order its rule set needs.
    /// </summary>
    public interface IChaseRules
    {
        bool DriverHasMadeTheChase(DriverState driver, DriverManager driverManager);
        void UpdateChaseDrivers(int chaseRound, int nextChaseRound, DriverManager driverManager);
        void UpdateChaseEligibility(DriverManager driverManager);
        DriverState CurrentChampionshipWinner(DriverManager driverManager);
        void ProcessRaceEnd(RaceDetails currentRace, RaceDetails nextRace, DriverManager driverManager);
    }    
    #endregion

    #region 2013 chase rules

    /// <summary>
    /// Single shared instance, so any change to its public kWildcardCount affects every caller that
    /// uses the 2013 rules.
    /// </summary>
    private static ChaseRules2013 chaseRules2013 = new ChaseRules2013();

    public class ChaseRules2013 : IChaseRules
    {
        /// <summary>
        /// GetRange in WildcardDrivers needs at least this many drivers ranked 10 to 19; with fewer
        /// it throws ArgumentException.
        /// </summary>
        public int kWildcardCount = 2; // Number of wildcard drivers that also make it into the chase

        public bool DriverHasMadeTheChase(DriverState driver, DriverManager driverManager)
        {
            // Only LockedIn counts; Qualified and Wildcard are just pre-chase standings labels set
            // by UpdateChaseEligibility.
            return driver.chaseEligibility == DriverState.ChaseEligibility.LockedIn;
        }

        public IList<DriverState> QualifyingDrivers(DriverManager driverManager)
        {
            List<DriverState> validDriverList = new List<DriverState>(driverManager.m_racingDrivers);
            List<DriverState> qualifyingDrivers = validDriverList.FindAll(delegate(DriverState driver)
            {
                // seasonRank is zero-based, so ranks 0 to 9 are the top ten; a negative rank is
                // excluded.
                return (driver.seasonRank >= 0) && (driver.seasonRank < 10);
            });
            return qualifyingDrivers;
        }

        public IList<DriverState> WildcardDrivers(DriverManager driverManager)
        {
            List<DriverState> validDriverList = new List<DriverState>(driverManager.m_racingDrivers);
            List<DriverState> outsideCompetitors = validDriverList.FindAll(delegate(DriverState driver)
            {
                // Only ranks 10 to 19 (11th to 20th) can win a wildcard, however many wins a
                // lower-ranked driver has.
                return (driver.seasonRank >= 10) && (driver.seasonRank < 20);
            });
            // Orders by wins descending, then points descending; e.g. A with 2 wins and 600
            // points, B with 2 wins and 650, C with 1 win sort as B, A, C.
            outsideCompetitors.Sort(delegate(DriverState driverA, DriverState driverB)
            {
                int compare = -(driverA.seasonWins.CompareTo(driverB.seasonWins));
                if (compare == 0)
                {
                    int pointsCompare = -(driverA.seasonPoints.CompareTo(driverB.seasonPoints));
                    return pointsCompare;
                }
                return compare;
            });
            return new List<DriverState>(outsideCompetitors.GetRange(0, kWildcardCount));
        }
        
        private void LockInChaseDrivers(DriverManager driverManager)
        {
            IList<DriverState> qualifyingDrivers = QualifyingDrivers(driverManager);
            IList<DriverState> wildcardDrivers = WildcardDrivers(driverManager);
          
            List<DriverState> chaseDrivers = new List<DriverState>();
            // The two lists cover disjoint rank ranges, so no driver is added twice.
            chaseDrivers.AddRange(qualifyingDrivers);
            chaseDrivers.AddRange(wildcardDrivers);
            
            foreach( DriverState driver in chaseDrivers )
            {
                driver.chaseEligibility = DriverState.ChaseEligibility.LockedIn;
                // Every chase driver is reset to 2000 first, so earlier points no longer count
                // once the chase starts.
                driver.seasonPoints = 2000;

                if (driver.PlayerControlled)
                {
                    AwardAchievementsForEnteringChase(driver);
                }
            }

            foreach (DriverState driver in qualifyingDrivers)
            {
                // Only the top-ten qualifiers get the win bonus; wildcards stay at 2000. A
                // qualifier with 4 wins ends at 2012.
                driver.seasonPoints += 3 * driver.seasonWins;
            }

            // Re-ranks so seasonRank and DriversBySeasonRank reflect the reset points.
            DriverState.UpdateSeasonRanking(driverManager);    
        }

        public void UpdateChaseDrivers(int chaseRound, int nextChaseRound, DriverManager driverManager)
        {
            // The drivers are decided upon the beginning of the chase
            if ((chaseRound == 0) && (nextChaseRound == 1))
            {
                LockInChaseDrivers(driverManager);
            }
        }

        /// <summary>
        /// Recomputed from current ranks on each call, so a driver can move between Qualified,
        /// Wildcard and NotEligible race by race.
        /// </summary>
        public void UpdateChaseEligibility(DriverManager driverManager)
        {
            IList<DriverState> qualifyingDrivers = QualifyingDrivers(driverManager);
            IList<DriverState> wildcardDrivers = WildcardDrivers(driverManager);
            foreach (DriverState driver in driverManager.m_racingDrivers)
            {
                if (qualifyingDrivers.Contains(driver))
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.Qualified;
                }
                else if (wildcardDrivers.Contains(driver))
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.Wildcard;
                }
                else
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.NotEligible;
                }
            }
        }

        public DriverState CurrentChampionshipWinner(DriverManager driverManager)
        {
            // Relies on DriversBySeasonRank already being sorted, which ProcessRaceEnd ensures by
            // ranking first.
            return driverManager.DriversBySeasonRank[0];
        }

        public void ProcessRaceEnd(RaceDetails currentRace, RaceDetails nextRace, DriverManager driverManager)
        {
            // Round 0 is the regular season; labels only make sense before the field is locked.
            bool beforeChase = (currentRace.chaseRound == 0);

            // Ranking comes first because both eligibility and lock-in read seasonRank.
            DriverState.UpdateSeasonRanking(driverManager);
            if (beforeChase)
            {
                UpdateChaseEligibility(driverManager);
            }

            // Lock-in happens on the race that moves the round from 0 to 1, after this race's
            // points are ranked.
            if (currentRace.chaseRound != nextRace.chaseRound)
            {
                UpdateChaseDrivers(currentRace.chaseRound, nextRace.chaseRound, driverManager);
            }
        }
    
    }
    #endregion

    #region 2014 chase rules

    private static ChaseRules2014 chaseRules2014 = new ChaseRules2014();

    public class ChaseRules2014 : IChaseRules
    {
        public bool DriverHasMadeTheChase(DriverState driver, DriverManager driverManager)
        {
            // Membership is read from the ParticipatingInChase property on DriverState, not from a
            // specific eligibility value.
            return driver.ParticipatingInChase;
        }

        private List<DriverState> EligibleDrivers(DriverManager driverManager)
        {
            List<DriverState> validDriverList = new List<DriverState>(driverManager.m_racingDrivers);
            List<DriverState> qualifiedDrivers = validDriverList.FindAll(delegate(DriverState driver)
            {
                // Only the top 30 in the standings can be considered at all.
                return (driver.seasonRank >= 0) && (driver.seasonRank < 30);
            });

            return qualifiedDrivers;
        }

        private List<DriverState> DriversByWinCount(DriverManager driverManager)
        {
            // Winners in the top 30, ordered by wins descending and then points descending.
            List<DriverState> qualifiedDrivers = EligibleDrivers(driverManager).FindAll(delegate(DriverState driver)
            {
                return driver.seasonWins > 0;
            });

            qualifiedDrivers.Sort(delegate(DriverState driverA, DriverState driverB)
            {
                int compare = -(driverA.seasonWins.CompareTo(driverB.seasonWins));
                if (compare == 0)
                {
                    int pointsCompare = -(driverA.seasonPoints.CompareTo(driverB.seasonPoints));
                    return pointsCompare;
                }
                return compare;
            });

            return qualifiedDrivers;
        }

        private List<DriverState> DriversWithoutWinsByPointCount(DriverManager driverManager)
        {
            // Winless top-30 drivers, ordered by points descending; these fill the spots winners
            // leave open.
            List<DriverState> driversWithoutWins = EligibleDrivers(driverManager).FindAll(delegate(DriverState driver)
            {
                return driver.seasonWins == 0;
            });

            driversWithoutWins.Sort(delegate(DriverState driverA, DriverState driverB) 
            {
                int compare = -(driverA.seasonPoints.CompareTo(driverB.seasonPoints));
                return compare;
            });

            return driversWithoutWins;
        }

        /// <summary>
        /// 16 total drivers in the chase.
        /// 
        /// (1) Drivers with wins get added, ordered by wins and then points
        /// (2) The remainder of the 16 spots go to drivers without any wins, ordered by points
        /// 
        /// When 15 or more drivers have wins, the first 15 of them get in and the last
        /// spot goes to the points leader if winless, otherwise to the next driver with wins.
        /// </summary>
        private List<DriverState> ChaseDrivers(DriverManager driverManager)
        {
            List<DriverState> driversByWins = DriversByWinCount(driverManager);
            List<DriverState> driversByPoints = DriversWithoutWinsByPointCount(driverManager);

            List<DriverState> finalChaseDrivers = new List<DriverState>();
            // With fewer than 15 winners, all of them get in. E.g. 10 winners leave 16 - 10 = 6
            // spots for the best winless drivers. GetRange throws if fewer winless drivers remain
            // than spots.
            if (driversByWins.Count < 15)
            {               
                finalChaseDrivers.AddRange(driversByWins);

                int remainingChaseCount = 16 - driversByWins.Count;
                finalChaseDrivers.AddRange(driversByPoints.GetRange(0, remainingChaseCount));
            }
            else
            {
                finalChaseDrivers.AddRange(driversByWins.GetRange(0, 15));

                // The overall points leader, who is always in the top 30.
                DriverState firstPosition = driverManager.DriversBySeasonRank[0];
                if (firstPosition.seasonWins == 0)
                {
                    finalChaseDrivers.Add(firstPosition);
                }
                else if (driversByWins.Count > 15)
                {
                    // More than 15 winners, and the leader has wins and is therefore already among
                    // them: the 16th-best winner takes the last spot.
                    finalChaseDrivers.Add(driversByWins[15]);
                }
                else
                {
                    // Exactly 15 winners, all included: the last spot goes to the best winless
                    // driver.
                    finalChaseDrivers.Add(driversByPoints[0]);
                }
            }

            return finalChaseDrivers;
        }              

        private void LockInChaseDrivers(DriverManager driverManager)
        {
            List<DriverState> chaseDrivers = ChaseDrivers(driverManager);
            foreach (DriverState driver in driverManager.m_racingDrivers)
            {
                if (chaseDrivers.Contains(driver))
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.ContendingRound;
                    // Round wins count from zero so that UpdateChaseProgress and trimming only see
                    // wins within the current round.
                    driver.chaseRoundWins = 0;
                    // Chase points start from 2000 plus 3 per season win; e.g. 3 wins gives 2009.
                    driver.seasonPoints = 2000 + (3 * driver.seasonWins);

                    if (driver.PlayerControlled)
                    {
                        AwardAchievementsForEnteringChase(driver);
                    }
                }
                else
                {
                    // Everyone else is explicitly marked out, overwriting the pre-chase
                    // QualifiedDue labels.
                    driver.chaseEligibility = DriverState.ChaseEligibility.NotEligible;
                }
            }       

            DriverState.UpdateSeasonRanking(driverManager);
        }

        private int ChaseDriversAllowedInRound(int chaseRound)
        {
            // Field size for each round number: 16, 12, 8 and then 4 drivers. Any other round
            // number allows 43.
            switch (chaseRound)
            {
                case 1: return 16;
                case 2: return 12;
                case 3: return 8;
                case 4: return 4;
                default: return 43;
            }
        }

        private int BasePointsForRound(int chaseRound)
        {
            // Each round resets the remaining drivers to a higher base: 2000 for round 1, up to
            // 5000 for round 4, and 0 otherwise.
            switch (chaseRound)
            {
                case 1: return 2000;
                case 2: return 3000;
                case 3: return 4000;
                case 4: return 5000;
                default: return 0;
            }
        }

        private List<DriverState> DriversParticipatingInChase(DriverManager driverManager)
        {
            List<DriverState> driversInChase = new List<DriverState>(driverManager.m_racingDrivers);
            return driversInChase.FindAll(driver => driver.ParticipatingInChase);
        }

        private List<DriverState> DriversToBeTrimmedBeforeNextChaseRound(int nextChaseRound, DriverManager driverManager)
        {
            List<DriverState> driversInChase = DriversParticipatingInChase(driverManager);
            // Ascending order puts drivers with the fewest round wins, then the fewest points,
            // first. A round winner therefore sorts after every winless driver and is cut only if
            // there are more winners than places.
            driversInChase.Sort(delegate(DriverState driverA, DriverState driverB)
            {
                int chaseRoundWinsCompare = driverA.chaseRoundWins.CompareTo(driverB.chaseRoundWins);
                if (chaseRoundWinsCompare == 0)
                {
                    int pointsCompare = driverA.seasonPoints.CompareTo(driverB.seasonPoints);
                    return pointsCompare;
                }
                return chaseRoundWinsCompare;
            });

            foreach (DriverState driver in driversInChase)
            {
                DebugOut.Log(string.Format("{0}: {1} / {2}", driver.DisplayName, driver.chaseRoundWins, driver.seasonPoints));
            }

            int driversAllowedInNextRound = ChaseDriversAllowedInRound(nextChaseRound);
            // E.g. 16 drivers going into round 2 (12 allowed) returns the first 4 from the sorted
            // list. A zero or negative result trims nobody and logs a warning.
            int driversToTrim = driversInChase.Count - driversAllowedInNextRound;
            if (driversToTrim > 0)
            {
                DebugOut.Log(string.Format("Trimming {0} drivers from the Chase ({1}/{2})", driversToTrim, driversInChase.Count, driversAllowedInNextRound));
                return driversInChase.GetRange(0, driversToTrim);
            }
            else
            {
                DebugOut.LogWarning(string.Format("Somehow already less drivers in the Chase than we want ({0}/{1})", driversInChase.Count, driversAllowedInNextRound));
                return new List<DriverState>();
            }
        }

        private void TrimChaseDriversForRound(int nextChaseRound, DriverManager driverManager)
        {
            // Eliminated drivers leave the chase and go back to their ordinary totals, so they
            // rank behind the chase field.
            DriversToBeTrimmedBeforeNextChaseRound(nextChaseRound, driverManager).ForEach(delegate(DriverState driver)
             {
                 driver.chaseEligibility = DriverState.ChaseEligibility.NotEligible;

                 // restore their pre-chase points state
                 driver.seasonPoints = driver.nonChasePoints + driver.chasePoints;
                 DebugOut.Log(string.Format("Trimming {0} from the Chase", driver.DisplayName));
                
                 driver.chaseRoundWins = 0;
             });

            // reset points back to chase start
            List<DriverState> remainingChaseDrivers = DriversParticipatingInChase(driverManager);
            remainingChaseDrivers.ForEach(delegate(DriverState driver)
            {
                // cut normal points, reset to starting round values
                driver.seasonPoints = BasePointsForRound(nextChaseRound);

                // we all have an equal chance in this round
                driver.chaseEligibility = DriverState.ChaseEligibility.ContendingRound;

                // Every survivor starts the new round with zero round wins, the same as at
                // lock-in.
                driver.chaseRoundWins = 0;
            });
            DebugOut.Log(string.Format("{0} drivers remain in the Chase", remainingChaseDrivers.Count));

            // Re-ranks after both resets so the standings show survivors on the new base points.
            DriverState.UpdateSeasonRanking(driverManager);
        }

        public void UpdateChaseDrivers(int chaseRound, int nextChaseRound, DriverManager driverManager)
        {
            // A move into round 1 selects the field. Any other round change is treated as an
            // elimination into nextChaseRound.
            if (nextChaseRound == 1)
            {
                LockInChaseDrivers(driverManager);
            }
            else
            {
                TrimChaseDriversForRound(nextChaseRound, driverManager);
            }
        }

        public void UpdateChaseEligibility(DriverManager driverManager)
        {
            // During the regular season this previews who would make the chase if it started now,
            // and labels each of them by the reason they qualify.
            IList<DriverState> chaseDrivers = ChaseDrivers(driverManager);
            foreach (DriverState driver in driverManager.m_racingDrivers)
            {
                if (chaseDrivers.Contains(driver))
                {
                    if (driver.seasonWins > 0)
                    {
                        driver.chaseEligibility = DriverState.ChaseEligibility.QualifiedDueToWins;
                    }
                    else
                    {
                        driver.chaseEligibility = DriverState.ChaseEligibility.QualifiedDueToPoints;
                    }
                }
                else
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.NotEligible;
                }
            }
        }

        /// <summary>
        /// Mid-round preview of next round's cut, labelling drivers without changing points.
        /// Callers pass the current round + 1.
        /// </summary>
        public void UpdateChaseProgress(DriverManager driverManager, int nextChaseRound)
        {
            DebugOut.Log("UpdateChaseProgress");
            IList<DriverState> driversInChase = DriversParticipatingInChase(driverManager);
            // This call also writes the sorted standings to the debug log each time.
            List<DriverState> driversToBeTrimmed = DriversToBeTrimmedBeforeNextChaseRound(nextChaseRound, driverManager);          

            foreach (DriverState driver in driverManager.m_racingDrivers)
            {
                if (!driversInChase.Contains(driver))
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.NotEligible;
                }
                else if (driver.chaseRoundWins > 0)
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.ThroughToNextRound;
                }
                else if (driversToBeTrimmed.Contains(driver))
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.InDangerOfElimination;
                }
                else
                {
                    driver.chaseEligibility = DriverState.ChaseEligibility.ContendingRound;
                }
            }
        }

        public DriverState CurrentChampionshipWinner(DriverManager driverManager)
        {
            List<DriverState> validDriverList = new List<DriverState>(driverManager.m_racingDrivers);
            List<DriverState> homestretchDrivers = validDriverList.FindAll(delegate(DriverState driver)
            {
                return driver.ParticipatingInChase;
            });

            homestretchDrivers.Sort(delegate(DriverState driverA, DriverState driverB)
            {
                // Lowest racePosition first, so the chase participant who placed best in the last
                // race becomes the champion.
                int pointsCompare = driverA.racePosition.CompareTo(driverB.racePosition);
                return pointsCompare;
            });

            if( homestretchDrivers.Count > 0 )
            {
                return homestretchDrivers[0];
            }

            // With no participants, falls back to the overall points leader.
            return driverManager.DriversBySeasonRank[0];
        }

        public void ProcessRaceEnd(RaceDetails currentRace, RaceDetails nextRace, DriverManager driverManager)
        {            
            DriverState.UpdateSeasonRanking(driverManager);
            // Round changes take priority. The race that starts round 1 locks the field in and
            // does not also refresh labels.
            if (currentRace.chaseRound != nextRace.chaseRound)
            {               
                UpdateChaseDrivers(currentRace.chaseRound, nextRace.chaseRound, driverManager);
            }
            else if (currentRace.chaseRound == 0)
            { 
                // Still in the regular season: refresh the qualification preview.
                UpdateChaseEligibility(driverManager);
            }
            else
            {
                // Mid-round: refresh the elimination preview for the next round's field size.
                UpdateChaseProgress(driverManager, currentRace.chaseRound + 1);
            }
        }
    }
    #endregion

    #region Common methods

    /// <summary>
    /// Called only for player-controlled drivers when a field is locked in under either rule set.
    /// </summary>
    private static void AwardAchievementsForEnteringChase(DriverState driver)
    {
        // award entering the Chase achievement
        Game game = Game.FindTopLevelGameObject();
        GameState gameState = game.State;
        // Career mode reports progress to one achievement id and any other mode to another, each
        // at progress 100.
        if (gameState.InCareerMode)
        {
            SocialProfile.S_Instance().EarnedAchievementProgress(17, 100);
        }
        else
        {
            SocialProfile.S_Instance().EarnedAchievementProgress(18, 100);
        }

        // unlock any sponsor positive invite that we earn just for making the Chase
        gameState.Profile.careerState.UnlockSponsor(gameState.Profile.careerState.unlockSponsorOnMakingTheChase.name);
    }

    /// <summary>
    /// Returns a shared static instance rather than a new one, so any state a rule set holds is
    /// shared by all callers.
    /// </summary>
    public static IChaseRules ChaseRules(bool use2014Rules)
    {
        if (use2014Rules)
        {
            return chaseRules2014;
        }
        else
        {
            return chaseRules2013;
        }
    }
    #endregion
}
