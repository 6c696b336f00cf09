/*
 * Holds the scene's references to the driver list, car prefabs, tracks, races, tutorial races,
 * credit packs and energy mechanics. Awake checks that races are listed in non-decreasing
 * chaseRound order. The lookups by race index take a season number but read the same races array
 * for every season. FindRaceOnTrack searches that array for the first race whose track scene name
 * matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Class to hold all of the game data.
/// </summary>
public class GameData : MonoBehaviour
{
    public DriverList driverList;
    
    public CarPrefabManager carPrefabManager;

    public TrackDetails[] detailsForTracks;

    public RaceDetails[] races;

    public RaceDetails[] tutorialRaces;

    public StandardCreditsPackProvider creditsPackProvider;

    public EnergyMechanics chassisMechanics;

    #region Unity callbacks
    
    private void Awake()
    {
        // Keeps the highest chase round seen so far. For example rounds 0,1,1,0 log an error at
        // the last race, which should be 1. Nothing is reordered and the check carries on.
        int currentChaseRound = 0;
        foreach(RaceDetails race in races)
        {
            if(race.chaseRound > currentChaseRound)
            {
                currentChaseRound = race.chaseRound;
            }
            else if(race.chaseRound < currentChaseRound)
            {
                DebugOut.LogError(string.Format("Chase races incorrectly ordered #{0} : {1} claims to be in chase round {2}, not {3} as expected",
                          race.raceNumber, race.raceName, race.chaseRound, currentChaseRound));
            }
        }
    }
    
    #endregion
    
    #region Public methods
    
    public int SeasonLength(int seasonNumber)
    {
        // seasonNumber is not read, so every season has the same length.
        return races.Length;
    }

    public RaceDetails RaceDetailsForRaceIndex(int raceIndex, int seasonNumber)
    {
        // An empty array or an index past the end logs an error and returns null.
        if (races.Length == 0)
        {
            DebugOut.LogError("No races found");
            return null;
        }

        if (raceIndex >= races.Length)
        {
            DebugOut.LogError("Race Index out of bounds");
            return null;
        }

        return races[raceIndex];
    }

    /// <summary>
    /// Returns the race in the chase which takes place on the specified track, or null if no race takes place there.
    /// </summary>
    public RaceDetails FindRaceOnTrack(string trackSceneName)
    {
        foreach (RaceDetails race in races)
        {
            // string.Equals(string) compares ordinally and is case-sensitive, and the loop returns
            // the first race that matches.
            if (race.trackDetails.sceneName.Equals(trackSceneName))
            {
                return race;
            }
        }

        return null;
    }

    public string[] RaceNames
    {
        get
        {
            List<string> ret = new List<string>();
            foreach (RaceDetails race in races)
            {
                    // Each entry reads "object name: scene name".
                    ret.Add(string.Format("{0}: {1}", race.name,
                        race.trackDetails.sceneName));
                }
            return ret.ToArray();
        }
    }
    
    [ContextMenu("Gather tracks")]
    private void GatherTracks()
    {
        // Looks only for a direct child named "Tracks"; if there is none, detailsForTracks is left
        // as it was.
        Transform tracksParent = transform.FindChild("Tracks");
        if(tracksParent != null)
        {
            List<TrackDetails> tracks = IterationTools.FindInChildren<TrackDetails>(tracksParent.gameObject);
            detailsForTracks = tracks.ToArray();
        }
    }
    
    public string TrackNameForRaceIndex(int raceIndex, int seasonNumber)
    {
        RaceDetails raceDetails = RaceDetailsForRaceIndex(raceIndex, seasonNumber);
        return raceDetails.trackDetails.sceneName;
    }

    #endregion
}
