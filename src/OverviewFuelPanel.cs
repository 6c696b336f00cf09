/*
 * Maps the driver's fuel (0–100) onto a progress bar and turns on a flashing tween while the level
 * is below flashThreshold.
 */
using UnityEngine;

public class OverviewFuelPanel : MonoBehaviour
{
	public DriverState              driver;
	public ProgressBar              fuelRemaining;
	public UISprite                 fuelBar;
	public UITweener                flashingTween;
	public float                    flashThreshold = 0.25f;

	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{
		if (driver != null && fuelRemaining != null) {
			// For example, fuel 20 gives progress 0.2. That is under the default 0.25 threshold,
			// so the bar flashes.
			fuelRemaining.progress = driver.fuelRemaining / 100f;
			fuelRemaining.SyncChildren();
			if (flashingTween != null) {
				flashingTween.enabled = fuelRemaining.progress < flashThreshold;
				if (!flashingTween.enabled) {
					// Resets the bar to white once flashing stops, so it does not keep a colour
					// from the flash.
					fuelBar.color = Color.white;
				}
			}
		}
	}
}
