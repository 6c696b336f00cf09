/*
 * Writes the driver's actual pit time, formatted by PittingUI, into the timer label.
 */
using UnityEngine;

public class OverviewPittingInfoPanel : MonoBehaviour {
	public DriverState driver;
	public UILabel timer;
	
	public void SyncChildren () {
		if (driver != null && timer != null) {
			timer.text = PittingUI.FormattedTime(driver.ActualPitTime);
		}
	}
}
