using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class RaceSequences : MonoBehaviour
{
	static readonly bool PLAY_ALL_SEQUENCES = false;

    public int randomSeed;
    public TrackSetup     trackSetup;
    private RaceDetails   raceDetails;
    public CameraSwitcher[] sequences;

    private void Start()
    {
        if (trackSetup != null && raceDetails != null)
            RegenerateSequenceList();
    }

    public void SetupOnTrack(int _randomSeed, TrackSetup _trackSetup, RaceDetails _raceDetails)
    {
        randomSeed = _randomSeed;
        trackSetup = _trackSetup;
        raceDetails = _raceDetails;
        RegenerateSequenceList();
    }

    private void RegenerateSequenceList()
    {
        UnityEngine.Random.seed = randomSeed + 1;

        //decide how many sequences
        int desiredTotSequences = 6 + UnityEngine.Random.Range(0, 2); //6 or 7

        if (raceDetails.m_numberofLaps <= 100) //otherwise it will be in the hundreds or thousands
        {
            desiredTotSequences = UnityEngine.Random.Range(4, 5);
        }

        int desiredReg = desiredTotSequences;
        if (trackSetup.startSequence != null) desiredReg--;
        if (trackSetup.finishSequence != null) desiredReg--;

        List<CameraSwitcher> listToDisplay = new List<CameraSwitcher>(trackSetup.RegularSequences);

        // The trackSetup normally has enough sequences to fill the race duration, but if it doesn't then
        // we may need to add them in twice.
        if (listToDisplay.Count == 0)
        {
            if (trackSetup.sequences.Length > 0)
            {
                DebugOut.LogWarning("Having to re-use start/finish sequences to get enough to run a normal race");
                // This track has sequences we can show, but has used them for its start/finish sequence so we will add
                // those in
                foreach (var sequence in trackSetup.sequences)
                {
                    listToDisplay.Add(sequence);
                }
            }
            else
            {
                throw new System.Exception("No regular (non start/finish) sequences for this track");
            }
        }

        // If the track doesn't have enough regular sequences to fill the race, we need to re-use them
        // eg. Riverside only has a possibilty of 4, but a regular side-by-side race will want 5.
        while (listToDisplay.Count < desiredReg)
        {
            DebugOut.Log("Having to add duplicate sequences to get enough to run a normal race");
            listToDisplay.AddRange(listToDisplay);
        }

        if (!PLAY_ALL_SEQUENCES)
        {
            ListRandomiser.Shuffle(listToDisplay);
        }

        List<CameraSwitcher> listToPlay = new List<CameraSwitcher>();
        if (trackSetup.startSequence != null)
        {
            listToPlay.Add(trackSetup.startSequence);
        }
        if (PLAY_ALL_SEQUENCES)
        {
            listToPlay.AddRange(listToDisplay);
        }
        else
        {
            listToPlay.AddRange(listToDisplay.GetRange(0, desiredReg));
        }
        if (trackSetup.finishSequence != null)
        {
            listToPlay.Add(trackSetup.finishSequence);
        }
        sequences = listToPlay.ToArray();
    }
}
