/*
 * Fills the driver overview panel from one DriverState. This includes the current, start and
 * target positions, laps completed and led, running/DNF status, name, number texture and portrait.
 * Text uses StringDB templates whose %…% placeholders are replaced with the values. Each widget is
 * optional and skipped when unassigned.
 */
using System;
using UnityEngine;

public class OverviewDriverStatsPanel : MonoBehaviour
{
	public DriverState             driver;
	public PositionDisplayHelper   currentPosition;
	public PositionDisplayHelper   startPosition;
	public PositionDisplayHelper   targetPosition;
	public UILabel                 currentPositionSuffix;
	public UILabel                 lapsCompleted;
	public UILabel                 lapsLed;
	public UILabel                 status;
	public UILabel                 driverName;
	public UITexture               driverNumber;
	public UITexture               driverImage;
	public Texture2D               defaultDriverNumber;

	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{
		if (driver != null) {
			if (currentPosition != null) {
				currentPosition.position = driver.racePosition;
				currentPosition.SyncChildren();
			}
			if (driverName != null) {
				driverName.text = driver.DisplayName;
			}

			if (startPosition != null) {
				startPosition.position = driver.startPosition;
				startPosition.SyncChildren();
			}

			if (targetPosition != null) {
				// The target comes from the global driver manager through the FrontEnd singleton,
				// not from this panel's driver.
				ExpectedPlacingHelper placingHelper = new ExpectedPlacingHelper(FrontEnd.S_Instance().Game.State.driverManager);
				targetPosition.position = placingHelper.CurrentExpectedPosition;
				targetPosition.SyncChildren();
			}

			if (lapsCompleted != null) {
				// The fractional lap counter is floored, so 3.7 shows 3 laps.
				int lapsCompletedValue = Mathf.FloorToInt(driver.currentLap);
				if (driver.m_raceDetails != null) {
					// Caps the count at the race length, so a driver on lap 201.2 of a 200-lap
					// race shows 200. Without race details, only the floor applies.
					lapsCompletedValue = Mathf.Clamp(lapsCompletedValue, 0, Mathf.FloorToInt(driver.m_raceDetails.m_numberofLaps));
				}
				lapsCompleted.text = StringDB.Get("LAPS_COMPLETED").Replace("%LAPS_COMPLETED%", lapsCompletedValue.ToString());
			}

			if (lapsLed != null) {
				lapsLed.text = StringDB.Get("LAPS_LED").Replace("%LAPS_LED%", driver.lapsAsLeader.ToString());
			}

			if (status != null) {
				string driverStatus = driver.stillRunning ? StringDB.Get("RACESTATUS_RUNNING") : StringDB.Get("RACESTATUS_DNF");
				status.text = StringDB.Get("STATUS").Replace("%STATUS%", driverStatus);
			}

			if (driverNumber != null) {
				if (driver.details.NumberTexture != null) {
					driverNumber.mainTexture = driver.details.NumberTexture;
				} else {
					// Falls back to the panel's default texture when the driver has no number
					// texture.
					driverNumber.mainTexture = defaultDriverNumber;
				}
			}

			if (driverImage != null) {
				driverImage.mainTexture = driver.details.DriverImage;
			}
		}
	}
}
