using UnityEngine;

/// <summary>
/// The layout of a track as the overview map and the race simulation see it: the racing line and the
/// pit lanes in normalised map coordinates, indexed by proportions of a lap or of a pit lane.
/// </summary>
public interface ITrackDefinition
{
    float LapLength { get; }
    float PitLaneLength(int laneIndex);
    int PitLaneCount { get; }

    Vector3 CoordinateForLapProportion(float lapProportion);
    float SpeedForLapProportion(float lapProportion);
    Vector3 CoordinateForPitLane(int laneIndex, float proportion);
    Vector3 CoordinateForPitStall(int stall);

    int PitLaneForStall(int stallIndex);
    float LapProportionForPitEntry(int laneIndex);
    float LapProportionForPitExit(int laneIndex);
    float ProportionAlongPitLaneForStall(int stallIndex);

    Vector3 PitLaneEntry { get; }
    Vector3 PitLaneExit { get; }
    Vector3 PitLaneFirstStall { get; }
    Vector3 PitLaneLastStall { get; }
}
