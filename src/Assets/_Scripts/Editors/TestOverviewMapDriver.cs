/*
 * Lets a developer step through every TrackDetails under tracksContainer in the overview map and
 * tune each track's margins live. Start collects the tracks and shows the first one. SyncChildren
 * rebuilds the map for the current track, builds a TrackDefinition from the track's own
 * definition, and copies its margins into the public fields. Every Update pushes those fields back
 * into the definition and resyncs the map, and ticking nextTrack in the inspector moves to the
 * next track.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestOverviewMapDriver : MonoBehaviour
{
    public OverviewMap      overviewMap = null;
    public GameObject       tracksContainer = null;
    public TrackDetails     track = null;

    List<TrackDetails>      tracks = null;
    TrackDefinition         trackDefinition = null;

    public float            marginTop;
    public float            marginBottom;
    public float            marginLeft;
    public float            marginRight;

    public bool             dumpMargins = false;
    public bool             nextTrack = false;

    int                     currentTrack = -1;

    public TrackDetails Track
    {
        get
        {
            // The index wraps with the count; for example, 5 tracks and currentTrack 7 give
            // tracks[2]. Before Start, tracks is null, so the initial -1 is never used as an
            // index.
            if (tracks != null && tracks.Count > 0)
                return tracks[currentTrack % tracks.Count];

            return null;
        }
    }

    void Start()
    {
        tracks = new List<TrackDetails>(IterationTools.FindInChildren<TrackDetails>(tracksContainer));
        currentTrack = 0;
        SyncChildren();
    }

    void NextTrack()
    {
        currentTrack++;
        SyncChildren();
    }

    void SyncChildren()
    {
        track = Track;

        if (overviewMap != null && Track != null)
        {
            overviewMap.Unload();

            if (Track.TrackDefinition != null)
            {
                trackDefinition = new TrackDefinition(Track.TrackDefinition);
                overviewMap.trackDefinition = trackDefinition;

                marginTop = trackDefinition.marginTop;
                marginBottom = trackDefinition.marginBottom;
                marginLeft = trackDefinition.marginLeft;
                marginRight = trackDefinition.marginRight;
            }
            else
            {
                // A track without a definition gets a FakeTrackDefinition, and the margin fields
                // are left unchanged.
                overviewMap.trackDefinition = new FakeTrackDefinition();
            }

            overviewMap.testLayoutMode = true;
            overviewMap.trackDetails = Track;
            overviewMap.focusedDriver = null;
            overviewMap.SyncChildren();
        }
    }

    void Update()
    {
        if (trackDefinition != null)
            trackDefinition.UpdateMargins(marginTop, marginBottom, marginLeft, marginRight);

        if (overviewMap != null)
            overviewMap.SyncChildren();

        if (nextTrack)
        {
            // The flag is cleared first so the toggle acts as a one-shot button and advances
            // exactly one track per tick.
            nextTrack = false;
            NextTrack();
        }
    }
}
