/*
 * One driver's marker on the overview map. It positions itself through the shared positioner and
 * draws above other markers when focused, player-controlled or higher in the race. When its driver
 * stops running, it stays visible for three seconds and then, if focused, asks the map to drop
 * focus. Clicks are forwarded to the ancestor OverviewMap, which calls back into SyncChildren,
 * RefreshVisibility and RefreshPosition.
 */
using UnityEngine;

public class OverviewMapDriver : MonoBehaviour
{
	private const float kTimeAfterStoppedRunningToRetain = 3f;

	public DriverState			driver;
	public bool					focused;
	public bool					highlighted;
	public bool					topOfDriverStack;
	public OverviewMapPositioner positioner;
	public bool					testLayoutMode;
	public UISprite				icon;
	public UISprite				highlight;
	public BoxCollider			touchCollider;

	private bool				wasRunning = true;
	/// <summary>
	/// A value of -1 means no retain countdown is running. Any value of 0 or more keeps the marker
	/// visible.
	/// </summary>
	private float				timerAfterStoppedRunning = -1.0f;

	public void Reset()
	{
		if (driver != null) {
			wasRunning = driver.stillRunning;
		}
		SyncChildren();
	}

	public void SyncChildren()
	{
		RefreshPosition();
		RefreshIcon();
		RefreshVisibility();
	}

	private void Update()
	{
		if (timerAfterStoppedRunning >= 0.0f) {
			timerAfterStoppedRunning -= Time.deltaTime;
			if (timerAfterStoppedRunning <= 0.0f) {
				if (focused) {
					// The focus is dropped through the map so the map zooms out and notifies its
					// UI.
					UnfocusDriver();
				}
				timerAfterStoppedRunning = -1.0f;
			}
		}
	}

	private int BaseDepth {
		get {
			if (focused) {
				return 102;
			} else if (driver != null) {
				if (driver.PlayerControlled) {
					return 101;
				}
				// Lower race positions draw higher. For example, 3rd place gets depth 97, below
				// the player (101) and the focused marker (102).
				return 100 - driver.racePosition;
			}
			return 0;
		}
	}

	private void RefreshIcon()
	{
		if (driver != null) {
			if (icon != null) {
				icon.spriteName = driver.details.mapIcon;
				icon.depth = BaseDepth;
			}
			if (highlight != null) {
				// One step above the icon, so the highlight draws over it.
				highlight.depth = BaseDepth + 1;
			}
			if (touchCollider != null) {
				// Offsets the collider's z by the depth, so 102 gives -1.02. This keeps collider
				// order in step with draw order.
				touchCollider.center = new Vector3(0, 0, BaseDepth * -0.01f);
			}
		}
	}

	public void RefreshVisibility()
	{
		if (driver != null) {	
			bool isRunning = driver.stillRunning;
			if (!isRunning && wasRunning) {
				// The countdown starts only on the running-to-stopped change, so a driver who was
				// already out is not retained.
				timerAfterStoppedRunning = kTimeAfterStoppedRunningToRetain;
			}
			wasRunning = driver.stillRunning;
			bool isVisible = (isRunning || timerAfterStoppedRunning >= 0.0f);

			if (icon != null) {
				icon.enabled = isVisible;
			}
			if (highlight != null) {
				highlight.enabled = highlighted && isVisible;
			}
			if (touchCollider != null) {
				// Only visible markers on top of a stack accept touches. This keeps overlapping
				// markers from competing for the same tap.
				touchCollider.enabled = (topOfDriverStack && isVisible);
			}
		}
	}

	public void RefreshPosition()
	{
		if (driver != null && positioner != null) {
			transform.localPosition = positioner.PositionForDriver(driver);
		}
	}

	private void OnDriverClicked()
	{
		OverviewMap ownerMap = IterationTools.FindComponentInParents<OverviewMap>(gameObject);
		if (ownerMap != null) {
			ownerMap.OnDriverClick(this);
		}
	}

	private void UnfocusDriver()
	{
		focused = false;
		OverviewMap ownerMap = IterationTools.FindComponentInParents<OverviewMap>(gameObject);
		if (ownerMap != null) {
			ownerMap.UnfocusDriver(this);
		}
	}
}
