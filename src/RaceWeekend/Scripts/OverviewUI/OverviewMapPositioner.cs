/*
 * Turns race progress into a 2D map position: a lap fraction or pit-lane progress is looked up as
 * a normalised coordinate on the track definition, then scaled per axis with z set to 0.
 */
using UnityEngine;

public class OverviewMapPositioner : MonoBehaviour
{
	public ITrackDefinition trackDefinition;
	public Vector3 scale;
	
	public Vector3 PositionForDriver	(DriverState driver) {
		// Keeps only the fractional part of the lap count, so 3.25 laps gives 0.25.
		float lapProportion = driver.currentLap - Mathf.Floor(driver.currentLap);
		
		if (driver.m_pitting)
			return PositionForPitLaneProportion(trackDefinition.PitLaneForStall(driver.pitBox), driver.m_pitLaneProgress);
		else
			return PositionForLapProportion(lapProportion);
	}
	
	public Vector3 PositionForLapProportion (float lapProportion) {
		return PositionFromNormalisedPosition(trackDefinition.CoordinateForLapProportion(lapProportion));
	}
	
	public Vector3 PositionForPitLaneProportion	(int laneIndex, float proportion) {
		return PositionFromNormalisedPosition(trackDefinition.CoordinateForPitLane(laneIndex, proportion));
	}
	
	public Vector3 PositionFromNormalisedPosition (Vector3 normalisedPosition) {
		// scale.z is not used, so the result always lies on the z = 0 plane.
		return new Vector3(normalisedPosition.x * scale.x, normalisedPosition.y * scale.y, 0);
	}
}
