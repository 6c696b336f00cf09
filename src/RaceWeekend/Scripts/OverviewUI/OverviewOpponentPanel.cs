/*
 * Shows one driver's stats, fuel and car condition in an opponent panel, and lets the user step
 * through the racing order with the left and right scroll handlers. The shown driver is held
 * privately. Scrolling looks up that driver's neighbour in the driver manager's racing-driver
 * list, makes it the shown driver, and re-syncs the child panels and both arrow sprites. Setup
 * must run first, because without a driver manager no neighbour is found.
 */
using UnityEngine;

public class OverviewOpponentPanel : MonoBehaviour
{
	public OverviewFuelPanel fuelPanel = null;
	public OverviewDriverStatsPanel mainStatsPanel = null;
	public OverviewCarConditionPanel conditionPanel = null;
	
	public UISprite leftScrollButton;
	public UISprite rightScrollButton;
	
	private DriverManager driverManager;
	
	private DriverState driver;
	
	public void Setup (DriverManager driverManager, DriverState initialDriver) {
		this.driverManager = driverManager;
		this.driver = initialDriver;
	}
	
	public void SyncChildren ()
	{
		if (driver != null)
		{
			if (mainStatsPanel != null)
			{
				mainStatsPanel.driver = driver;
				mainStatsPanel.SyncChildren();
			}
			
			if (fuelPanel != null)
			{
				fuelPanel.driver = driver;
				fuelPanel.SyncChildren();
			}
			
			if (conditionPanel != null)
			{
				conditionPanel.driver = driver;
				conditionPanel.SyncChildren();
			}
		}
		
		if (leftScrollButton != null)
		{
			leftScrollButton.spriteName = CanScrollLeft ? "scroll_arrows" : "GREY_SCROLL_ARROW";
		}
		
		if (rightScrollButton != null)
		{
			rightScrollButton.spriteName = CanScrollRight ? "scroll_arrows" : "GREY_SCROLL_ARROW";
		}
	}
	
	/// <summary>
	/// Returns the driver placingOffset entries away in the racing list, or null when that index is
	/// outside the list. A driver missing from the list gives IndexOf -1, so an offset of 1 yields
	/// the first driver.
	/// </summary>
	private DriverState DriverAtPlacingRelativeToMainDriver (int placingOffset) {
		if (driverManager != null) {
			int currentIndex = driverManager.m_racingDrivers.IndexOf(driver);
			int candidateIndex = currentIndex + placingOffset;
			
			// Clamping leaves the index unchanged only when it is in range. For example, with 10
			// drivers, index 10 clamps to 9 and is rejected.
			if (Mathf.Clamp(candidateIndex, 0, driverManager.m_racingDrivers.Count - 1) == candidateIndex)
				return driverManager.m_racingDrivers[candidateIndex] as DriverState;
		}
		
		return null;
	}
	
	private DriverState NextDriver {
		get {
			return DriverAtPlacingRelativeToMainDriver(1);
		}
	}
	
	private DriverState PreviousDriver {
		get {
			return DriverAtPlacingRelativeToMainDriver(-1);
		}
	}
	
	private bool CanScrollLeft {
		get {
			return PreviousDriver != null;
		}
	}
	
	private bool CanScrollRight {
		get {
			return NextDriver != null;
		}
	}
	
	private void OnOpponentLeftScroll () {
		if (CanScrollLeft) {
			AudioController.PlayEvent("SFX_SELECT");
			driver = PreviousDriver;
			SyncChildren();
		}
		else {
			AudioController.PlayEvent("SFX_ERROR");
		}
	}
	
	private void OnOpponentRightScroll () {
		if (CanScrollRight) {
			AudioController.PlayEvent("SFX_SELECT");
			driver = NextDriver;
			SyncChildren();
		}
		else {
			AudioController.PlayEvent("SFX_ERROR");
		}
	}
}
