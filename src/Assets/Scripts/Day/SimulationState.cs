/*
 * Holds the race-wide simulation state, such as the race clock, lead lap, fastest lap, pit
 * tallies, caution countdown and phase, and advances the pace car and each racing driver through
 * the shared DriverManager. Persistence goes through an IPersistentKeyStore using keys shaped
 * "<prefix>.sim.<name>", and the driver manager saves and loads its own part after these fields. A
 * tick can be split: when a driver's update calls TiggerPlayerCautionPitDecision, the driver loop
 * stops, and the next TickSimulation finishes that tick instead of starting a new one. Caution
 * start and end place each driver at a lap value derived from the leader, laps down and list
 * order. Qualifying results move the player to its startPosition when that differs from its sorted
 * position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SimulationState : MonoBehaviour

{
    /// <summary>
    /// Supplies the racing driver list, the pace car and the player driver, and every method here
    /// reads it, so it must be assigned before any call. Methods treat list index 0 as the leader.
    /// </summary>
    public DriverManager driverManager;

    /// <summary>
    /// Saved as its int value, so reordering members changes the meaning of phases already in saved
    /// data.
    /// </summary>
    public enum RacePhase
    {
        RP_PreRace,
        RP_RaceFirstInteractiveSequence,
        RP_InRace,
        RP_PostRace,
        RP_RaceOver,
        RP_FinishSequence,
    }

    /// <summary>
    /// When false, SaveToPrefs writes nothing, although it still records a cloud save point first.
    /// </summary>
    public bool allowSaving = true;

    /// <summary>
    /// Raised mid-tick by TiggerPlayerCautionPitDecision; it is not persisted.
    /// </summary>
    private bool dontFinishUpdateDueToPlayerPitDecision;

    public RacePhase racePhase;

    public float currentRaceTime;
    public int leadLap;

    public float fastestLapTime;
    public int fastestLapDriverNumber;

    public int unsuccessfulPitCount;
    public int successfulPitCount;

    /// <summary>
    /// Set to the requested count by BeginCaution; stored as a float and persisted with the other
    /// fields.
    /// </summary>
    public float cautionLapsRemaining;
    public bool handledLapChange;

    public bool justFinishedCaution = false;

    /// <summary>
    /// Holds the part of an interrupted tick still owed to the player driver. It is set by
    /// SetPlayerCautionTickTimeRemaining, spent by ResumeTickingFromPlayerPitChoice, and not
    /// persisted.
    /// </summary>
    float playerCautionChoiceUpdateTimeRemaining;

    /// <summary>
    /// Works as a seed counter. ClearForNewRace sets it to the race seed, and each
    /// ReseedRandomnessBasedOnIncrement seeds Unity's Random with it plus 39 and then advances it,
    /// so saving and reloading it continues the same seed sequence.
    /// </summary>
    public int randomIncrement = 0;

	/// <summary>
	/// For example, prefix "career" and suffix "leadLap" give "career.sim.leadLap".
	/// </summary>
	string SimPrefsKey(string keyPrefix, string keySuffix)
	{
		return string.Format("{0}.sim.{1}", keyPrefix, keySuffix);
	}

    /// <summary>
    /// Reads back exactly the keys SaveToPrefs writes. Bools come back from 0/1 ints and racePhase
    /// from its enum int.
    /// </summary>
    public void LoadFromPrefs(IPersistentKeyStore keyStore, string keyPrefix)
    {
        currentRaceTime    = keyStore.GetFloat(SimPrefsKey(keyPrefix, "currentRaceTime"));
        leadLap            = keyStore.GetInt(SimPrefsKey(keyPrefix, "leadLap"));
        fastestLapTime     = keyStore.GetFloat(SimPrefsKey(keyPrefix, "fastestLapTime"));
        fastestLapDriverNumber = keyStore.GetInt(SimPrefsKey(keyPrefix, "fastestLapDriverNumber"));
        unsuccessfulPitCount = keyStore.GetInt(SimPrefsKey(keyPrefix, "unsuccessfulPitCount"));
        successfulPitCount = keyStore.GetInt(SimPrefsKey(keyPrefix, "successfulPitCount"));
        racePhase          = (RacePhase)keyStore.GetInt(SimPrefsKey(keyPrefix, "racePhase"));

        cautionLapsRemaining = keyStore.GetFloat(SimPrefsKey(keyPrefix, "cautionLapsRemaining"));
        // Any stored value other than 1 reads back as false.
        handledLapChange     = keyStore.GetInt(SimPrefsKey(keyPrefix, "handledLapChange")) == 1;
        justFinishedCaution = keyStore.GetInt(SimPrefsKey(keyPrefix, "justFinishedCaution")) == 1;
        randomIncrement      = keyStore.GetInt(SimPrefsKey(keyPrefix, "randomIncrement"));

        // Drivers must be restored before RecalculateLapsDown runs, because lap-down counts are
        // not stored and are measured against whichever driver is at index 0.
        driverManager.LoadSimStateFromPrefs(keyStore, keyPrefix);
        RecalculateLapsDown();
    }

    public void SaveToPrefs(IPersistentKeyStore keyStore, string keyPrefix)
    {
        // The save point is recorded even when saving is disabled, because this call comes before
        // the early return.
        CloudSaveTracker.Instance.RecordNewSavePoint();

        if (allowSaving == false)
            return;

        keyStore.SetFloat(SimPrefsKey(keyPrefix, "currentRaceTime"), currentRaceTime);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "leadLap"), leadLap);
        keyStore.SetFloat(SimPrefsKey(keyPrefix, "fastestLapTime"), fastestLapTime);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "fastestLapDriverNumber"), fastestLapDriverNumber);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "unsuccessfulPitCount"), unsuccessfulPitCount);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "successfulPitCount"), successfulPitCount);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "racePhase"), (int)racePhase);

        keyStore.SetFloat(SimPrefsKey(keyPrefix, "cautionLapsRemaining"), cautionLapsRemaining);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "handledLapChange"), handledLapChange ? 1 : 0);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "justFinishedCaution"), justFinishedCaution ? 1 : 0);
        keyStore.SetInt(SimPrefsKey(keyPrefix, "randomIncrement"), randomIncrement);

        driverManager.SaveSimStateToPrefs(keyStore, keyPrefix);
    }

    /// <summary>
    /// Resets every race-level field and seeds the counter with randomSeed, so a race started with
    /// the same seed reseeds Random identically.
    /// </summary>
    void ClearForNewRace(int randomSeed)
    {
        currentRaceTime = 0;
        leadLap = -1;
        cautionLapsRemaining = 0;
        handledLapChange = false;
        justFinishedCaution = false;
        fastestLapTime = -1;
        fastestLapDriverNumber = 0;
        unsuccessfulPitCount = 0;
        successfulPitCount = 0;
        randomIncrement = randomSeed;

        racePhase = RacePhase.RP_PreRace;

    }

/// <summary>
/// Normally the pace car moves first, but only while a caution is active, and then each racing
/// driver moves in list order. If a driver's update raises the pit-decision flag, the loop breaks
/// and later drivers stay unadvanced. The next call only runs ResumeTickingFromPlayerPitChoice and
/// clears the flag. Its delta goes to the drivers after the player, and the pace car does not move
/// in that call.
/// </summary>
public void TickSimulation(float simulationDelta, int weekendSeed)
    {
        if (dontFinishUpdateDueToPlayerPitDecision == true)
        {
            ResumeTickingFromPlayerPitChoice(simulationDelta, weekendSeed);
            dontFinishUpdateDueToPlayerPitDecision = false;
            return;
        }

        if (driverManager.m_paceCar.m_cautionActive == true)
        {
            driverManager.m_paceCar.UpdateSimulationProgress(simulationDelta, weekendSeed);
        }

        foreach (DriverState driverState in driverManager.m_racingDrivers)
        {
            driverState.UpdateSimulationProgress(simulationDelta, weekendSeed);

            if (dontFinishUpdateDueToPlayerPitDecision == true)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Drivers before the player in list order were already advanced, so they are skipped. The
    /// player receives only the leftover time from SetPlayerCautionTickTimeRemaining, and every
    /// later driver receives the full simulationDelta. If no driver is player-controlled, nothing
    /// moves.
    /// </summary>
    public void ResumeTickingFromPlayerPitChoice(float simulationDelta, int weekendSeed)
    {
        bool playerFound = false;

        foreach (DriverState driverState in driverManager.m_racingDrivers)
        {
            if (playerFound == true)
            {
                driverState.UpdateSimulationProgress(simulationDelta, weekendSeed);
            }

            if (driverState.PlayerControlled == true)
            {
                playerFound = true;
                if (driverState.OrderedToPit == true)
                {
                    RaceSimulation.S_Instance().PlayerChoseToPitDuringCaution();
                }
                // This runs after the playerFound check above, so the player is updated once with
                // the leftover time rather than also with the full delta.
                driverState.UpdateSimulationProgress(playerCautionChoiceUpdateTimeRemaining, weekendSeed);
            }
        }
    }

    public void SortRacingDrivers()
    {
        SortRacingDrivers(driverManager, racePhase);

    }

    /// <summary>
    /// Before the race the list is ordered by qualifying time; in every other phase it is ordered
    /// by track position. Positions are then renumbered from 0 in list order, and each old value is
    /// kept in previousRacePosition. For example, the third car in the list gets racePosition 2.
    /// </summary>
    public static void SortRacingDrivers(DriverManager _driverManager, RacePhase _racePhase)
    {
        if (_racePhase == RacePhase.RP_PreRace)
        {
            _driverManager.m_racingDrivers.Sort(DriverState.CompareOnQualifyingTime);
        }
        else
        {
            _driverManager.m_racingDrivers.Sort(DriverState.CompareOnTrackPosition);
        }

        int position = 0;
        foreach (DriverState driverState in _driverManager.m_racingDrivers)
        {
            driverState.previousRacePosition = driverState.racePosition;
            driverState.racePosition = position++;
        }
    }

    /// <summary>
    /// Writes a debug dump. The placing is the list index while P is the stored racePosition, so a
    /// mismatch shows the list was reordered without a resort.
    /// </summary>
    public void LogDriverOrder()
    {
        System.Text.StringBuilder orderLog = new System.Text.StringBuilder();

        if (racePhase == RacePhase.RP_PreRace)
        {
            orderLog.AppendFormat("ByQualifyingTime:\n");
        }
        else
        {
            orderLog.AppendFormat("ByTrackPosition:\n");
        }

        int position = 0;
        foreach(DriverState driverState in driverManager.m_racingDrivers)
        {
            orderLog.AppendFormat("{0}: {1} (P:{2} Q:{3:0.00} T:{4:0.000})\n", PositionFormatter.FormattedPlacing(position), driverState.DisplayName, driverState.racePosition, driverState.QualifyingTime, driverState.currentLap);
            position++;
        }
        DebugOut.Log(orderLog.ToString());
    }

    /// <summary>
    /// Called from within a driver's update during a tick. It stops the driver loop, and the
    /// remaining work is done on the next TickSimulation.
    /// </summary>
    public void TiggerPlayerCautionPitDecision()
    {
        dontFinishUpdateDueToPlayerPitDecision = true;
    }

    public void SetPlayerCautionTickTimeRemaining(float remainingTime)
    {
        playerCautionChoiceUpdateTimeRemaining = remainingTime;
    }

    /// <summary>
    /// Each driver in list order, with p starting at 1, is placed at leaderLap - LapsDown -
    /// p*CarSeparationDistance. For example, with the leader on 50.4 and a separation of 0.01, a
    /// third car one lap down gets 50.4 - 1 - 0.03 = 49.37. The first driver in list order who is
    /// at least one lap down becomes the lucky dog, and only one is chosen.
    /// </summary>
    public void BeginCaution(float numberOfLapsInCaution)
    {
        cautionLapsRemaining = numberOfLapsInCaution;

        bool luckyDogHasBeenSelected = false;
		// Requires a non-empty driver list, since the leader's lap is read from index 0.
		float leaderLap = driverManager.m_racingDrivers[0].currentLap;

        int p = 1;
        // Gives the pace car a position of -1, below every driver's 0-based racePosition.
        driverManager.m_paceCar.racePosition = -1;
        driverManager.m_paceCar.BeginCaution(leaderLap);
        driverManager.m_paceCar.stillRunning = true;
		foreach (DriverState driverState in driverManager.m_racingDrivers)
		{
            if (luckyDogHasBeenSelected == false && driverState.LapsDown >= 1)
            {
                driverState.m_luckyDog = true;
                luckyDogHasBeenSelected = true;
            }

            driverState.BeginCaution(leaderLap - driverState.LapsDown - (p * driverState.CarSeparationDistance));
            p++;
        }

    }

    /// <summary>
    /// Restarts the field from the pace car's floored lap, so 61.7 becomes 61. Each driver's
    /// LapsDown is recalculated first, then the driver is placed at that lap minus LapsDown minus
    /// p*separation. Lucky-dog and wave-around drivers are placed one lap further up, using
    /// LapsDown-1. For example, a lucky dog two laps down at p=5 with a separation of 0.01 gets 61
    /// - 1 - 0.05 = 59.95.
    /// </summary>
    public void EndCaution(int weekendSeed)
    {
        justFinishedCaution = true;

        float unluckyLeaderLap = Mathf.Floor(driverManager.m_paceCar.currentLap);
        driverManager.m_paceCar.EndCaution(weekendSeed, unluckyLeaderLap);

        int p = 1;
        foreach (DriverState driverState in driverManager.m_racingDrivers)
        {
                        
            if (driverState.m_luckyDog == true || driverState.m_waveAround == true)
            {
                driverState.CalculateLapsDown();

                driverState.EndCaution(weekendSeed, unluckyLeaderLap - (driverState.LapsDown-1) - (p * driverState.CarSeparationDistance));

                // Both flags are cleared, so the one-lap gift applies only to this restart.
                driverState.m_luckyDog = false;
                driverState.m_waveAround = false;

            }
            else
            {
                driverState.CalculateLapsDown();

                driverState.EndCaution(weekendSeed, unluckyLeaderLap - driverState.LapsDown - (p * driverState.CarSeparationDistance));
            }

            p++;
        }
    }

    /// <summary>
    /// Counts are measured against whichever driver sits at index 0, so the list must already be in
    /// track order for them to mean laps behind the leader.
    /// </summary>
    public void RecalculateLapsDown()
    {
        foreach (DriverState driverState in driverManager.m_racingDrivers)
        {
            driverState.CalculateLapsDown(driverManager.m_racingDrivers[0]);
        }
    }

    /// <summary>
    /// Walks the order from the front and stops at the driver itself or at the first car already a
    /// lap or more down. Any lead-lap car ahead that neither pitted during the caution nor is
    /// ordered to pit makes the driver ineligible. Otherwise the driver is eligible, including when
    /// it is first in the list.
    /// </summary>
    public bool IsDriverEligibleForWaveAround(DriverState driver)
    {
		foreach (DriverState driverState in driverManager.m_racingDrivers)
		{
            if (driverState == driver)
                break;

            if (driverState.LapsDown >= 1)
                break;

            if (driverState.LapsDown < 1 && driverState.m_pittedDuringCaution == false && driverState.OrderedToPit == false)
            {
                return false;
            }
        }

        return true;
    }



    /// <summary>
    /// The order matters: race fields are cleared first, then the drivers are reset, then the grid
    /// is sorted by qualifying time because the phase is PreRace.
    /// </summary>
    public void StartNewRace(int weekendSeed, bool unlimitedPlayerDamage, bool unlimitedPlayerFuel, bool unlimitedPlayerTyres)
    {
        ClearForNewRace(weekendSeed);

        driverManager.StartNewRace(weekendSeed, unlimitedPlayerDamage, unlimitedPlayerFuel, unlimitedPlayerTyres);

        racePhase = RacePhase.RP_PreRace;

        SortRacingDrivers();
    }

    public void SetupForRace(RaceDetails raceDetails, DriverState _currentDriver, int weekendSeed)
    {
        driverManager.SetupForRace(raceDetails, _currentDriver, weekendSeed);

        SortRacingDrivers();
    }

    /// <summary>
    /// Unity's Random is reseeded from weekendSeed+56 after the sort, so the lap-time jitter and
    /// the coin flip below repeat for the same weekend.
    /// </summary>
    public void GenerateQualifyingResults(int weekendSeed)
    {
        driverManager.GenerateQualifyingResults(weekendSeed);

        SortRacingDrivers();
        /* START AI FOLLIES WORKAROUND */

        UnityEngine.Random.seed = weekendSeed + 56;
        DriverState playerDriver = driverManager.PlayerDriver;

        playerDriver.MarkAsQualified();


        
        if (playerDriver.startPosition != playerDriver.racePosition)
        {
            // Removing and then inserting at startPosition puts the player exactly at that index.
            // Other drivers keep the racePosition numbers from the earlier sort.
            driverManager.m_racingDrivers.Remove(playerDriver);
            driverManager.m_racingDrivers.Insert(playerDriver.startPosition, playerDriver);

            // Pole case: each of the player's laps is up to 0.2 faster than the second driver's
            // matching lap, with best paired with best. For example, 30.10 and 30.25 could become
            // 30.03 and 30.10. The coin flip only decides which slot holds the faster lap.
            if (playerDriver.startPosition == 0)
            {
                DriverState secondDriver = driverManager.m_racingDrivers[playerDriver.startPosition+1];

                float lowerLap = Mathf.Min(secondDriver.qualifyingLap1, secondDriver.qualifyingLap2);
                float higherLap = Mathf.Max(secondDriver.qualifyingLap1, secondDriver.qualifyingLap2);

                float lowerNewLap = lowerLap - (UnityEngine.Random.value*0.2f);
                float higherNewLap = higherLap - (UnityEngine.Random.value*0.2f);

                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    playerDriver.qualifyingLap1 = lowerNewLap;
                    playerDriver.qualifyingLap2 = higherNewLap;
                }
                else
                {
                    playerDriver.qualifyingLap1 = higherNewLap;
                    playerDriver.qualifyingLap2 = lowerNewLap;
                }
            }
            else if (playerDriver.startPosition == driverManager.m_racingDrivers.Count - 1)
            {
                DriverState aboveDriver = driverManager.m_racingDrivers[playerDriver.startPosition-1];

                float lowerLap = Mathf.Min(aboveDriver.qualifyingLap1, aboveDriver.qualifyingLap2);
                float higherLap = Mathf.Max(aboveDriver.qualifyingLap1, aboveDriver.qualifyingLap2);

                float lowerNewLap = lowerLap + (UnityEngine.Random.value * 0.2f);
                float higherNewLap = higherLap + (UnityEngine.Random.value * 0.2f);

                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    playerDriver.qualifyingLap1 = lowerNewLap;
                    playerDriver.qualifyingLap2 = higherNewLap;
                }
                else
                {
                    playerDriver.qualifyingLap1 = higherNewLap;
                    playerDriver.qualifyingLap2 = lowerNewLap;
                }

            }
            else
            {
                // Middle of the grid: the best lap is the mean of the neighbours' best laps and
                // the other lap is the mean of their slower laps. For example, best laps of 30.0
                // above and 30.4 below give 30.2.
                DriverState aboveDriver = driverManager.m_racingDrivers[playerDriver.startPosition-1];
                DriverState belowDriver = driverManager.m_racingDrivers[playerDriver.startPosition+1];

                float Drive1StartLap1 = Mathf.Min(aboveDriver.qualifyingLap1, aboveDriver.qualifyingLap2);
                float Drive1StartLap2 = Mathf.Max(aboveDriver.qualifyingLap1, aboveDriver.qualifyingLap2);
                float Drive2StartLap1 = Mathf.Min(belowDriver.qualifyingLap1, belowDriver.qualifyingLap2);
                float Drive2StartLap2 = Mathf.Max(belowDriver.qualifyingLap1, belowDriver.qualifyingLap2);

                float lowerNewLap = (Drive1StartLap1 + Drive2StartLap1) / 2;
                float higherNewLap = (Drive1StartLap2 + Drive2StartLap2) / 2;
                    
                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    playerDriver.qualifyingLap1 = lowerNewLap;
                    playerDriver.qualifyingLap2 = higherNewLap;
                }
                else
                {
                    playerDriver.qualifyingLap1 = higherNewLap;
                    playerDriver.qualifyingLap2 = lowerNewLap;
                }
            }
        }
        // Only the player's racePosition is updated to match its new index.
        playerDriver.racePosition = playerDriver.startPosition;


        /* END AI FOLLIES WORKAROUND */
    }

    /// <summary>
    /// Freezes the current positions as start positions and assigns pit boxes. The player gets box
    /// 0, drivers ahead of the player get racePosition+1, and drivers behind keep racePosition. For
    /// example, with the player at racePosition 2, positions 0 and 1 get boxes 1 and 2, and
    /// positions 3 and up keep their own numbers. If positions run from 0 to N-1, each box from 0
    /// to N-1 is used once.
    /// </summary>
    public void RecordStartPositions()
    {
        int ppl = driverManager.PlayerDriver.racePosition;
        foreach (DriverState driverState in driverManager.m_racingDrivers)
        {
            driverState.startPosition = driverState.racePosition;
            driverState.LineUpOnStartLine();
            if (driverState.racePosition > ppl)
                driverState.pitBox = driverState.racePosition;
            else
                driverState.pitBox = driverState.racePosition + 1;
        }
        // This overrides the racePosition+1 the player received inside the loop.
        driverManager.PlayerDriver.pitBox = 0;
    }

    public void ReseedRandomnessBasedOnIncrement()
    {
        UnityEngine.Random.seed = randomIncrement + 39;
        randomIncrement++;
    }

}
