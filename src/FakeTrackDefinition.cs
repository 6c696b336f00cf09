/*
 * Gives ITrackDefinition a fixed test layout: points on a circle for the lap, and one straight pit
 * lane along the X axis from (radius,0,0) to (-radius,0,0). Pit stalls lie between one third and
 * two thirds of the way along that lane, and the speed is the same everywhere.
 */
using UnityEngine;

/// <summary>
/// Dummy track definition for testing things
/// </summary>
public class FakeTrackDefinition : ITrackDefinition
{
    private readonly float radius = 0.5f;
    private const float kFirstStallProportion = 1.0f / 3.0f;
    private const float kLastStallProportion = 2.0f / 3.0f;
    
    public float LapLength
    {
        // The circumference 2πr; with radius 0.5 this is π, about 3.14.
        get { return Mathf.PI * (2.0f * radius); }
    }
    
    public float PitLaneLength(int laneIndex)
    {
        return 2.0f * radius;
    }
    
    public int PitLaneCount
    {
        get { return 1; }
    }
    
    public Vector3 CoordinateForLapProportion(float lapProportion)
    {
        // A lap proportion of 1 maps to one full turn of 2π radians.
        float theta = lapProportion * 2.0f * Mathf.PI;
        // Points lie on a circle of radius 0.4 in the XY plane; for example proportion 0.25 gives
        // (0, 0.4, 0).
        float distance = 0.4f;
        float x = Mathf.Cos(theta) * distance;
        float y = Mathf.Sin(theta) * distance;
        float z = 0.0f;
        return new Vector3(x, y, z);
    }
    
    public float SpeedForLapProportion(float lapProportion)
    {
        return 50.0f;      
    }
    
    public Vector3 CoordinateForPitLane(int laneIndex, float proportion)
    {
        return Vector3.Lerp(PitLaneEntry, PitLaneExit, proportion);
    }
    
    public Vector3 CoordinateForPitStall(int stall)
    {
        // The stall number is divided by 43, so stall 0 is at the first stall and stall 43 at the
        // last.
        return Vector3.Lerp(PitLaneFirstStall, PitLaneLastStall, ((float)stall) / 43.0f);
    }

    public int PitLaneForStall(int stallIndex)
    {
        return 0;
    }
    
    public float LapProportionForPitEntry(int laneIndex)
    {
        // Pit entry is at the start of the lap and pit exit halfway round.
        return 0.0f;    
    }
    
    public float LapProportionForPitExit(int laneIndex)
    {
        return 0.5f;    
    }
    
    public float ProportionAlongPitLaneForStall(int stallIndex)
    {
        // InverseLerp clamps to [0,1] over stalls 0 to 42; for example stall 21 gives 0.5, so the
        // proportion is 0.5, halfway between 1/3 and 2/3.
        return Mathf.Lerp(kFirstStallProportion, kLastStallProportion, Mathf.InverseLerp(0, 42, stallIndex));
    }
    
    public Vector3 PitLaneEntry
    {
        get { return new Vector3(radius, 0, 0); }
    }
    
    public Vector3 PitLaneExit
    {
        get { return new Vector3(-radius, 0, 0); }
    }

    public Vector3 PitLaneFirstStall
    {
        get { return Vector3.Lerp(PitLaneEntry, PitLaneExit, kFirstStallProportion); }
    }

    public Vector3 PitLaneLastStall
    {
        get { return Vector3.Lerp(PitLaneEntry, PitLaneExit, kLastStallProportion); }
    }
}
