/*
 * Draws a track map with one marker per racing driver. It can zoom in on a driver, stand in a
 * green or yellow flag in place of the map, and show a test grid of track and pit-lane positions.
 * SyncChildren is the hub: it applies zoom and flag state, creates driver markers or test markers
 * once, re-applies focus when it changes, and then re-sorts and repositions markers every call.
 * Focus moves in through clicks (OnDriverClick), external calls (FocusOnDriver) or a marker timing
 * out (UnfocusDriver). Each of these changes focusedDriver and/or focusedDriverItem, and the next
 * SyncChildren acts on them. Unload destroys the markers and releases the backdrop texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OverviewMap : MonoBehaviour
{
	public DriverManager		driverManager;
	public TrackDetails			trackDetails;
	public ITrackDefinition 	trackDefinition;
	public DriverState      	focusedDriver;
	public bool             	hideWithGreenFlag;
	public bool             	hideWithYellowFlag;
	public bool             	highlightZoomButton;
	public UITexture        	backdrop;
	public Transform[]      	zoomTransforms;
	public bool             	zoomedIn = true;
	public float            	zoomedOutFactor = 0.8f;
	public float            	zoomedInFactor = 1.6f;
	public UISprite         	zoomButton;
	public TweenScale       	zoomButtonHighlighter;
	public UISprite         	flagSprite;
	public string           	greenFlagSprite = "green_flag";
	public string           	yellowFlagSprite = "yellow_flag";
	public GameObject       	mapDriversContainer;
	public GameObject       	mapDriverPrefab;
	public OverviewMapPositioner positioner;
	public bool             	testLayoutMode;
	public float            	orientationOverride;
	public GameObject       	testLayoutPositionPrefab;

	/// <summary>
	/// Marker list, kept sorted by distance behind the current first entry. It is null until the
	/// first non-test SyncChildren and again after DestroyDrivers.
	/// </summary>
	private List<OverviewMapDriver>                             drivers;
	private OverviewMapDriver                                   focusedDriverItem;
	private bool                                                zoomComplete = true;
	private List<OverviewMapTestLayoutPosition>                 trackTestLayoutPositions;
	private List<List<OverviewMapTestLayoutPosition>>           pitLanesTestLayoutPositions;

	/// <summary>
	/// While false, SyncDrivers clears every marker's highlight.
	/// </summary>
	private readonly bool                                       showHighlightOnZoomDriver = false;

	private bool HidingMapWithFlag {
		// Either flag hides the map and shows the flag sprite instead.
		get { return hideWithGreenFlag || hideWithYellowFlag; }
	}

	public void SyncChildren()
	{
		if (positioner != null) {
			positioner.trackDefinition = trackDefinition;
		}

		foreach (Transform zoomTransform in zoomTransforms) {
			bool mapShouldBeVisible = !HidingMapWithFlag;

			// Zoom transforms are hidden whenever a flag is standing in for the map.
			zoomTransform.gameObject.SetActive(mapShouldBeVisible);
	
			if (zoomedIn) {
				zoomTransform.localScale = new Vector3(zoomedInFactor, zoomedInFactor, zoomedInFactor);
				Vector3 positionOffset = TrackOffset;
				// The offset is the negated position of ZoomDriver, scaled by the same zoom factor
				// so that driver's point lands at the origin. For example, a driver at (10, 5, 0)
				// with factor 1.6 gives (-16, -8, 0), and 10 × 1.6 - 16 = 0.
				positionOffset.Scale(zoomTransform.localScale);
				zoomTransform.localPosition = positionOffset;
			} else {
				zoomTransform.localPosition = Vector3.zero;
				zoomTransform.localScale = new Vector3(zoomedOutFactor, zoomedOutFactor, zoomedOutFactor);
			}
		}

		if (backdrop != null && backdrop.mainTexture == null) {
			// Loaded only while the backdrop is empty, so repeated syncs keep the same texture
			// until Unload clears it.
			backdrop.mainTexture = trackDetails.DetailsImage;
		}

		if (flagSprite != null) {
			bool shouldBeShowingFlag = HidingMapWithFlag;

			if (flagSprite.enabled && !shouldBeShowingFlag) {
				flagSprite.enabled = false;
			}
			// The sprite name is set only when the flag turns on. If both flags are set, green
			// wins.
			if (!flagSprite.enabled && shouldBeShowingFlag) {
				flagSprite.enabled = true;
				if (hideWithGreenFlag) {
					flagSprite.spriteName = greenFlagSprite;
				} else if (hideWithYellowFlag) {
					flagSprite.spriteName = yellowFlagSprite;
				}
			}
		}

		if (zoomButton != null) {
			if (zoomedIn) {
				// The icon shows the action a click will take, so zoom-out is shown while zoomed
				// in.
				zoomButton.spriteName = "MAGNIFY_ZOOM_OUT";
			}
			else {
				zoomButton.spriteName = "MAGNIFY_ZOOM_IN";
			}
			if (zoomButtonHighlighter != null) {
				if (zoomButtonHighlighter.enabled && !highlightZoomButton) {
					// Restores the tween's start scale so the button is not left mid-pulse when
					// the highlight stops.
					zoomButton.transform.localScale = zoomButtonHighlighter.from;
					zoomButtonHighlighter.enabled = false;
				}
				else if (!zoomButtonHighlighter.enabled && highlightZoomButton) {
					zoomButtonHighlighter.enabled = true;
					// Restarts the tween from the beginning whenever the highlight turns on.
					zoomButtonHighlighter.Reset();
				}
			}
		}

		if (testLayoutMode) {
			// If we are supposed to be in test layout mode and we don't have any test layout drivers, create them
			if (trackTestLayoutPositions == null) {
				InstantiateTestLayout();
			}
			SyncTestLayout();
		} else {
			// If we didn't have any drivers, create them
			if (drivers == null) {
				InstantiateDrivers();
				// Markers are synced in full only when created. Later calls rely on RefreshDrivers
				// and the focus handling below.
				SyncDrivers();
			}
		}
		
		// If we have a focused driver
		if (focusedDriver != null) {
			// If we don't have a driver item, or the one we currently have displayed is for a different driver
			if (focusedDriverItem == null || focusedDriverItem.driver != focusedDriver) {
				// Make this driver the focused one
				SyncFocusedDriver();
			}
		} else {
			// Stop focusing on anything
			focusedDriverItem = null;
		}

		if (testLayoutMode) {
		} else {
			// Runs on every sync outside test mode. The sort order and stacking state depend on
			// it.
			RefreshDrivers();
		}
	}

	private void SyncFocusedDriver()
	{
		// Each marker's flag is updated. focusedDriverItem is set only when a match exists and
		// otherwise keeps its previous value.
		foreach (OverviewMapDriver driver in drivers) {
			if (focusedDriver != null && driver.driver == focusedDriver) {
				focusedDriverItem = driver;
				driver.focused = true;
			} else {
				driver.focused = false;
			}
			driver.SyncChildren();
		}
	}

	private void InstantiateTestLayout()
	{
		trackTestLayoutPositions = new List<OverviewMapTestLayoutPosition>();
		// One marker per 0.01 step of track proportion from 0 up to below 1.
		for (float position = 0.0f; position < 1.0f; position += 0.01f) {
			trackTestLayoutPositions.Add(InstantiateTestLayoutPosition(-1, position));
		}
		pitLanesTestLayoutPositions = new List<List<OverviewMapTestLayoutPosition>>();
		// Reads the pit-lane count through the positioner, so the positioner must already be
		// assigned.
		for (int pitLane = 0; pitLane < positioner.trackDefinition.PitLaneCount; ++pitLane) {
			List<OverviewMapTestLayoutPosition> pitLaneTestPositions = new List<OverviewMapTestLayoutPosition>();
			for (float position = 0.0f; position < 1.0f; position += 0.01f) {
				pitLaneTestPositions.Add(InstantiateTestLayoutPosition(pitLane, position));
			}
			pitLanesTestLayoutPositions.Add(pitLaneTestPositions);
		}
	}

	/// <summary>
	/// A pitLane of -1 places the marker on the main track rather than in a pit lane.
	/// </summary>
	private OverviewMapTestLayoutPosition InstantiateTestLayoutPosition(int pitLane, float proportion)
	{
		if (testLayoutPositionPrefab != null) {
			GameObject testLayoutPositionGO = Instantiate(testLayoutPositionPrefab) as GameObject;
			testLayoutPositionGO.name = "TestLayoutPosition";
			// Setting transform.parent keeps the world transform, so local position and scale are
			// reset just after.
			testLayoutPositionGO.transform.parent = mapDriversContainer.transform;
			testLayoutPositionGO.transform.localPosition = Vector3.zero;
			testLayoutPositionGO.transform.localScale = new Vector3(1f, 1f, 1f);
			
			OverviewMapTestLayoutPosition testLayoutPosition = testLayoutPositionGO.GetComponent<OverviewMapTestLayoutPosition>();
			testLayoutPosition.positioner = positioner;
			testLayoutPosition.pitLane = pitLane;
			testLayoutPosition.proportion = proportion;
			testLayoutPosition.SyncChildren();

			return testLayoutPosition;
		}
		return null;
	}

	private void SyncTestLayout()
	{
		foreach (OverviewMapTestLayoutPosition trackPosition in trackTestLayoutPositions) {
			trackPosition.SyncChildren();
		}
		foreach (List<OverviewMapTestLayoutPosition> pitLanePositions in pitLanesTestLayoutPositions) {
			foreach (OverviewMapTestLayoutPosition pitLanePosition in pitLanePositions) {
				pitLanePosition.SyncChildren();
			}
		}
	}

	private void InstantiateDrivers()
	{
		drivers = new List<OverviewMapDriver>();
		foreach (DriverState driver in driverManager.m_racingDrivers) {
			drivers.Add(InstantiateDriver(driver));
		}
	}

	private OverviewMapDriver InstantiateDriver(DriverState driver)
	{
		if (mapDriverPrefab != null) {
			GameObject mapDriverGO = Instantiate(mapDriverPrefab) as GameObject;
			mapDriverGO.name = driver.name;
			// Reparented under the container, then local position and scale are reset so the
			// marker starts at the container origin at unit scale.
			mapDriverGO.transform.parent = mapDriversContainer.transform;
			mapDriverGO.transform.localPosition = Vector3.zero;
			mapDriverGO.transform.localScale = new Vector3(1f, 1f, 1f);

			OverviewMapDriver mapDriver = mapDriverGO.GetComponent<OverviewMapDriver>();
			mapDriver.driver = driver;
			mapDriver.positioner = positioner;
			// Captures the driver's running state so a driver already out does not start the
			// retain timer.
			mapDriver.Reset();

			return mapDriver;
		} else {
			return null;
		}
	}

	private void SyncDrivers()
	{
		foreach (OverviewMapDriver driver in drivers) {
			driver.focused = (driver.driver == focusedDriver);

			if (showHighlightOnZoomDriver) {
				driver.highlighted = (driver.driver == ZoomDriver);
			} else {
				driver.highlighted = false;
			}

			// Depends on the earlier markers in the list already having their flag set in this
			// same pass.
			driver.topOfDriverStack = DriverIsTopOfStack(driver, drivers);

			driver.SyncChildren();
		}
	}

	/// <summary>
	/// Decides whether this marker's touch collider should be live. A marker counts as top of stack
	/// if it is first in the list, belongs to the player, or lies farther than the stacking
	/// distance from the nearest earlier marker that is itself top of stack.
	/// </summary>
	private bool DriverIsTopOfStack(OverviewMapDriver driver, IList<OverviewMapDriver> drivers)
	{
		int driverIndex = drivers.IndexOf(driver);
		if (driverIndex == 0) {
			return true;
		}
		if (driver.driver.PlayerControlled) {
			return true;
		}

		// Assume driver touch collider will have been sized to have a suitable radius
		float stackingDistance = Mathf.Min(
			driver.touchCollider.size.x * driver.touchCollider.transform.localScale.x,
			driver.touchCollider.size.y * driver.touchCollider.transform.localScale.y
		);

		// Walks back to the nearest earlier top-of-stack marker. This ends at index 0 at the
		// latest, because the first marker is always top and callers process the list in order.
		int previousIndex = driverIndex;
		OverviewMapDriver previousDriver;
		do {
			previousIndex--;
			previousDriver = drivers[previousIndex];
		} while (!previousDriver.topOfDriverStack);

		float sqrStackingDistance = stackingDistance * stackingDistance;

		Vector3 stackingOffset = previousDriver.gameObject.transform.localPosition - driver.gameObject.transform.localPosition;
		// Compares squared lengths, so no square root is needed. For example, a 40×30 collider at
		// unit scale gives a distance of 30. An offset of (20, 10) has a squared magnitude of 500,
		// which is under 900, so this marker is stacked beneath the earlier one.
		if (stackingOffset.sqrMagnitude > sqrStackingDistance) {
			return true;
		}
		return false;
	}

	private void RefreshDrivers()
	{
		if (drivers.Count > 0) {
			// The sort is relative to whichever marker was first before it, that is, the leader
			// from the previous refresh.
			DriverState leadDriver = drivers[0].driver;
			drivers.Sort((driverA, driverB) => {
				float aLapsBehind = DriverState.DistanceOnTrackBetween(driverA.driver, leadDriver);
				float bLapsBehind = DriverState.DistanceOnTrackBetween(driverB.driver, leadDriver);
				return aLapsBehind.CompareTo(bLapsBehind);
			});
			
			foreach (OverviewMapDriver driver in drivers) {
				// Stacking is worked out before RefreshPosition, so it compares the positions set
				// on the previous refresh.
				driver.topOfDriverStack = DriverIsTopOfStack(driver, drivers);
				driver.RefreshVisibility();
				driver.RefreshPosition();
			}
		}
	}

	private void DestroyDrivers()
	{
		focusedDriverItem = null;
		if (drivers != null) {
			foreach (OverviewMapDriver driver in drivers) {
				if (Application.isPlaying) {
					// Play mode needs the deferred Destroy, and edit mode needs DestroyImmediate.
					Destroy(driver.gameObject);
				} else {
					DestroyImmediate(driver.gameObject);
				}
			}
		}
		// Setting this to null makes the next non-test SyncChildren create the markers again.
		drivers = null;
	}

	public void Unload()
	{
		DestroyDrivers();
		if (backdrop != null && backdrop.mainTexture != null) {
			Texture backdropTexture = backdrop.mainTexture;
			// The reference is cleared before the asset is unloaded, so the widget never points at
			// a released texture.
			backdrop.mainTexture = null;
			Resources.UnloadAsset(backdropTexture);
		}
	}

	private Vector3 TrackOffset {
		get {
			if (ZoomDriver != null && positioner != null) {
				Vector3 offset = positioner.PositionForDriver(ZoomDriver);
				return new Vector3(-offset.x, -offset.y, -offset.z);
			} else {
				return Vector3.zero;
			}
		}
	}

	public DriverState ZoomDriver {
		get {
			// Falls back to the player's driver when nothing is focused.
			if (focusedDriverItem != null) {
				return focusedDriverItem.driver;
			} else if (driverManager != null) {
				return driverManager.PlayerDriver;
			} else {
				return null;
			}
		}
	}

	private void OnZoomClicked()
	{
		// Clicks are ignored while zoomComplete is false.
		if (zoomComplete) {
			zoomedIn = !zoomedIn;
			// Recomputes focus, highlight and stacking before SyncChildren applies the new zoom.
			SyncDrivers();
			SyncChildren();
		}
	}

	public void OnDriverClick(OverviewMapDriver mapDriver)
	{
		if (mapDriver != focusedDriverItem) {
			focusedDriverItem = mapDriver;
			focusedDriver = mapDriver.driver;
			SyncFocusedDriver();

			// Tells the enclosing OverviewUI, if any, about the new focus.
			OverviewUI ownerUI = IterationTools.FindComponentInParents<OverviewUI>(gameObject);
			if (ownerUI != null) {
				ownerUI.OnMapFocusChange(focusedDriver);
			}
		}

		// Clicking a marker always zooms in, even if it was already focused.
		if (!zoomedIn) {
			zoomedIn = true;
		}
		
		SyncChildren();
	}

	public void FocusOnDriver(DriverState driver)
	{
		if (driver != null) {
			// A driver who is no longer running is ignored and focus stays unchanged. Nothing is
			// synced here, so the change applies on the next SyncChildren.
			if (driver.stillRunning) {
				focusedDriver = driver;
			}
		} else {
			focusedDriver = null;
		}
	}

	public void UnfocusDriver(OverviewMapDriver mapDriver)
	{
		focusedDriverItem = null;
		focusedDriver = null;
		// With focusedDriver null, every marker is unfocused.
		SyncFocusedDriver();

		OverviewUI ownerUI = IterationTools.FindComponentInParents<OverviewUI>(gameObject);
		if (ownerUI != null) {
			ownerUI.OnMapFocusChange(focusedDriver);
		}

		if (zoomedIn) {
			// Losing focus also zooms the map out.
			zoomedIn = false;
		}

		SyncChildren();
	}
}
