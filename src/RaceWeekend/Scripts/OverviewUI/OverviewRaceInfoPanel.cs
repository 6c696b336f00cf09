/*
 * Copies the race logo from raceDetails onto the raceLogo UI texture.
 */
using UnityEngine;

public class OverviewRaceInfoPanel : MonoBehaviour
{
	public RaceDetails raceDetails;
	public UITexture raceLogo;
	
	public void SyncChildren () {
		// Does nothing unless both references are assigned.
		if (raceDetails != null && raceLogo != null) {
			raceLogo.mainTexture = raceDetails.RaceLogo;
		}
	}
}
