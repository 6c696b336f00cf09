/*
 * Debug harness for the standings screen. On start it switches the front end to the standings
 * screen and loads driver state stored under a test key prefix. It then draws three IMGUI buttons
 * that fake a race result, rebuild the driver list, or apply season-start stat updates. Each
 * action refreshes the standings screen if one is assigned and saves back under the same prefix,
 * so results pile up across runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class MockStandingsTestDriver : MonoBehaviour
{
    public FrontEnd frontEnd;
    public DriverManager driverManager;
    public StandingsScreen standingsScreen;
    string kTestKeyPrefix = "testSimState";

    // Use this for initialization
    void Start()
    {
        frontEnd.ChangeScreen("standings");

        if (driverManager != null)
        {
            // Loads from the same prefix that every action saves to, so the previous session's
            // test state comes back.
            driverManager.LoadFromPrefs(Game.DefaultKeyStore, kTestKeyPrefix, 0);
        }
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, DebugUIHelper.ScaledValue(360),  Screen.height));

        // The buttons appear only when driverManager is assigned, and the three actions
        // dereference it without checking.
        if (driverManager != null) {
            if (GUILayout.Button("Fake Race Finish", GUILayout.Width(DebugUIHelper.ScaledValue(240)), GUILayout.Height(DebugUIHelper.ScaledValue(50))))
            {
                FakeRaceFinish();
            }
            if (GUILayout.Button("Reset Stats", GUILayout.Width(DebugUIHelper.ScaledValue(240)), GUILayout.Height(DebugUIHelper.ScaledValue(50))))
            {
                ResetStats();
            }
            if (GUILayout.Button("Start New Season", GUILayout.Width(DebugUIHelper.ScaledValue(240)), GUILayout.Height(DebugUIHelper.ScaledValue(50))))
            {
                StartNewSeason();
            }
        }
        GUILayout.EndArea();
    }

    void ResetStats()
    {
        // The rebuild callback returns a copy of every driver unchanged, so all drivers are kept.
        driverManager.ForceRebuildOfRacingDrivers(
            (IList<DriverState> allDrivers) =>
            {
                return new List<DriverState>(allDrivers);
            });

        if (standingsScreen != null)
        {
            standingsScreen.SyncChildren();
        }

        driverManager.SaveToPrefs(Game.DefaultKeyStore, kTestKeyPrefix);
    }

    void StartNewSeason()
    {
        DriverState.UpdateStatsForSeasonStart(driverManager.drivers);
        
        if (standingsScreen != null)
        {
            standingsScreen.SyncChildren();
        }

        driverManager.SaveToPrefs(Game.DefaultKeyStore, kTestKeyPrefix);
    }

    void FakeRaceFinish()
    {
        // Works on a copy so that shuffling does not reorder driverManager.drivers itself.
        List<DriverState> finalPositions = new List<DriverState>(driverManager.drivers);
        ListRandomiser.Shuffle(finalPositions);

        foreach(DriverState driver in finalPositions)
        {
            // Zero-based index after the shuffle: a driver that lands at index 3 gets
            // startPosition 3.
            driver.startPosition = finalPositions.IndexOf(driver);
        }

        // A second, independent shuffle, so the finishing order differs from the grid order.
        ListRandomiser.Shuffle(finalPositions);
        foreach (DriverState driver in finalPositions)
        {
            driver.racePosition = finalPositions.IndexOf(driver);
            // Only indices 0 to 9 get a random fractional laps-led value between 0 and 50. Every
            // other driver gets zero.
            if (driver.racePosition < 10)
            {
                driver.lapsAsLeader = Random.Range(0.0f, 50.0f);
            }
            else
            {
                driver.lapsAsLeader = 0.0f;
            }
        }

        DriverState.UpdateSeasonStatsAfterRace(finalPositions);

        if (standingsScreen != null)
        {
            standingsScreen.SyncChildren();
        }

        driverManager.SaveToPrefs(Game.DefaultKeyStore, kTestKeyPrefix);
    }
}
