/*
 * Shows one driver's car condition. Each of the four wheel sprites is picked from a five-step
 * damage scale based on that wheel's integrity, the engine icon appears only when the engine is
 * damaged, and total damage is shown as a whole-number percent.
 */
using UnityEngine;

public class OverviewCarConditionPanel : MonoBehaviour
{
	public DriverState driver;

	public UISprite wheelFR;
	public UISprite wheelFL;
	public UISprite wheelRR;
	public UISprite wheelRL;
	public UISprite engine;
	public UILabel  damagePercentage;

	private static string WheelSpriteName(float integrityLevel)
	{
		// Bands are 0.2 wide. For example, 0.5 falls below 0.6 and gives WHEEL3. Values of 0.8 or
		// more (including anything above 1) give WHEEL1, and negative values give WHEEL5.
		if (integrityLevel < 0.2f) { return "DAMAGED_CAR_WHEEL5"; }
		if (integrityLevel < 0.4f) { return "DAMAGED_CAR_WHEEL4"; }
		if (integrityLevel < 0.6f) { return "DAMAGED_CAR_WHEEL3"; }
		if (integrityLevel < 0.8f) { return "DAMAGED_CAR_WHEEL2"; }
		return "DAMAGED_CAR_WHEEL1";
	}

	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{
		if (driver != null) {
			if (wheelFR != null) {
				wheelFR.spriteName = WheelSpriteName(driver.WheelIntegrity(TrackDetails.WheelPlacement_e.WP_FRONT_RIGHT));
			}
			if (wheelFL != null) {
				wheelFL.spriteName = WheelSpriteName(driver.WheelIntegrity(TrackDetails.WheelPlacement_e.WP_FRONT_LEFT));
			}
			if (wheelRR != null) {
				wheelRR.spriteName = WheelSpriteName(driver.WheelIntegrity(TrackDetails.WheelPlacement_e.WP_BACK_RIGHT));
			}
			if (wheelRL != null) {
				wheelRL.spriteName = WheelSpriteName(driver.WheelIntegrity(TrackDetails.WheelPlacement_e.WP_BACK_LEFT));
			}

			if (engine != null) {
				// The engine sprite doubles as a warning icon, so it is visible only while the
				// engine is damaged.
				engine.enabled = driver.EngineIsDamaged;
			}

			if (damagePercentage != null) {
				// Rounds to a whole number, so 42.6 shows as "43%".
				damagePercentage.text = string.Format("{0:0}%", driver.CarDamage);
			}
		}
	}
}
