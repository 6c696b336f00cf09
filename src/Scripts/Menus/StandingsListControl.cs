/*
 * Shows a sorted, scrolling list of drivers using a fixed pool of row controls, each reassigned to
 * whichever place falls inside the clipped window. The scroll position lives in offset, measured
 * downward from the top of the first place. Update moves it by drag, by momentum, by a timed
 * animation, by constant auto-scroll or by following the interesting driver, then clamps it. When
 * the applied top edge changes, Update calls UpdateScrolling to bind drivers to rows. One optional
 * latched driver gets its own row on the unclipped panel, pinned between topClampEdge and
 * bottomClampEdge, and the panel's clip range switches to match. RefreshItems, which Start calls,
 * must run before any scrolling, because it fills and sorts the driver list and sets the scroll
 * range.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class StandingsListControl : MonoBehaviour
{
	/// <summary>
	/// Height of the visible window in list units; both the visibility tests and the lower scroll
	/// bound use it.
	/// </summary>
	public float clipHeight = 350f;
	public float controlHeight = 60f;
	public float controlSpacingY = 15f;
	/// <summary>
	/// Largest distance from the window top at which the latched row is drawn; a latched place
	/// further down is pinned here and selects latchedToBottomClipArea.
	/// </summary>
	public float bottomClampEdge = 250f;
	public float animationRate = 20f;
	public bool allowSelectionOfInterestingDriver = true;

	public DriverManager driverManager;

	public DriverState interestingDriver;		// which driver to start at

	public DriverState latchedDriver;		// driver to latch to top or bottom of the list. if not specified it is left off the list
	public Component latchedPlaceControl;

	public UIPanel clippingPanel;
	public UIPanel unclippedPanel;

	/// <summary>
	/// Smallest distance from the window top for the latched row; a latched place above it is
	/// pinned here and selects latchedToTopClipArea.
	/// </summary>
	public float topClampEdge;

	public Component[] placeControls;

	public delegate void DriverSelectionChangeDelegate(DriverState selectedDriver);

	public event DriverSelectionChangeDelegate SelectionChanged;

	private enum LatchState
	{
		NotLatched,
		LatchedToTop,
		LatchedToBottom
	};

	/// <summary>
	/// A negative value means no animation is running; AnimateToOffset sets it, and Update resets
	/// it to -1 when the animation finishes.
	/// </summary>
	float animationDuration = -1.0f;
	float animateFromOffset;
	float animateToOffset;
	float animationTime;

	/// <summary>
	/// Distance from the top of place 0 to the top of the window, growing as the list scrolls down;
	/// Update clamps it whenever no drag is in progress.
	/// </summary>
	public float offset;
	/// <summary>
	/// Top edge applied by the last UpdateScrolling; visibility queries read this rather than
	/// offset, so they reflect the last frame that was shown.
	/// </summary>
	private float topEdge;
	/// <summary>
	/// Total list length, place count times ControlSpacing; it sets the lower scroll bound.
	/// </summary>
	private float fullHeight;

	List<DriverState> drivers = new List<DriverState>();
	/// <summary>
	/// Maps driver number to a position change; a driver with no entry counts as 0.
	/// </summary>
	IDictionary<int, int> driverDeltas;

	public bool lockFocusToInterestingDriver;

	public enum SortMode
	{
		BySeasonRank,
		ByRacePosition,
		ByStandingInLastRace,
	};

	public SortMode sortMode;

	/// <summary>
	/// Clip ranges for the clipping panel; UpdateScrolling picks one depending on whether the
	/// latched row is pinned to the top, pinned to the bottom or not pinned.
	/// </summary>
	public Vector4 unlatchedClipArea = new Vector4(0f, -165f, 0f, 330f);
	public Vector4 latchedToTopClipArea = new Vector4(0f, -190f, 0f, 280f);
	public Vector4 latchedToBottomClipArea = new Vector4(0f, -140f, 0f, 280f);

	public float dragDecelerationRate = 1000.0f;
	/// <summary>
	/// Cumulative touch movement since the press, added on top of offset while Dragging and folded
	/// into it by CommitDragInProgress.
	/// </summary>
	private float dragOffset	 	= 0.0f;
	private float previousDragOffset= 0.0f;
	private float timeSincePreviousDragUpdate = 0.0f;
	/// <summary>
	/// Units per second measured from drag events; after release it keeps the list coasting and
	/// loses dragDecelerationRate in magnitude each second.
	/// </summary>
	private float dragVelocity		= 0.0f;

	/// <summary>
	/// Dragging stays true after release while momentum carries the list; ActivelyDragging is true
	/// only while the touch is held.
	/// </summary>
	public bool Dragging { get; private set; }
	public bool ActivelyDragging { get; private set; }

	public bool FocusLocked { get { return lockFocusToInterestingDriver && interestingDriver != null; } }

	// unity lifecycle

	private void Awake()
	{
		Dragging = false;
		ActivelyDragging = false;
	}

	/// <summary>
	/// Editor helper: rows under the clipping panel become the pool in hierarchy order, and the
	/// first row found under the unclipped panel becomes the latched row.
	/// </summary>
	[ContextMenu("Gather Place Controls")]
	private void GatherPlaceControls()
	{
		List<Component> controls = new List<Component>();

		if (clippingPanel != null)
		{
			foreach (Component child in clippingPanel.GetComponentsInChildren<Component>())
			{
				if (child is IStandingsListItem)
				{
					controls.Add(child);
				}
			}
		}

		placeControls = controls.ToArray();

		if (unclippedPanel != null)
		{
			foreach (Component child in unclippedPanel.GetComponentsInChildren<Component>())
			{
				if (child is IStandingsListItem)
				{
					latchedPlaceControl = child;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Builds a new list on every access and keeps only entries implementing IStandingsListItem, so
	/// its indexes match placeControls only when every entry qualifies.
	/// </summary>
	private IList<IStandingsListItem> PlaceControls
	{
		get
		{
			List<IStandingsListItem> controls = new List<IStandingsListItem>();

			foreach (Component child in placeControls)
			{
				IStandingsListItem listItem = child as IStandingsListItem;
				if (listItem != null)
				{
					controls.Add(listItem);
				}
			}

			return controls;
		}
	}

	private IStandingsListItem LatchedPlaceControl
	{
		get
		{
			return latchedPlaceControl != null ? latchedPlaceControl as IStandingsListItem : null;
		}
	}

	/// <summary>
	/// Stacks the pool rows downward in ControlSpacing steps (0, -75, -150 with the default sizes)
	/// and puts the latched row back at the panel origin.
	/// </summary>
	[ContextMenu("Re-layout Place Controls")]
	private void RelayoutPlaceControls()
	{
		float position = 0.0f;

		foreach (IStandingsListItem listItem in PlaceControls)
		{
			listItem.ItemTransform.localPosition = new Vector3(0.0f, position, 0.0f);
			listItem.ItemTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			position -= controlHeight + controlSpacingY;
		}

		if (LatchedPlaceControl != null)
		{
			LatchedPlaceControl.ItemTransform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			LatchedPlaceControl.ItemTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}
	}

	void Start()
	{
		RefreshItems();
		UpdateScrolling();
	}

	// other methods

	public void RefreshItems()
	{
		SetupDrivers();
		// With the default sizes each place takes 75 units, so 20 drivers give a fullHeight of
		// 1500.
		fullHeight = OrderedDrivers.Count * ControlSpacing;

		foreach (IStandingsListItem listItem in PlaceControls)
		{
			listItem.SyncChildren();
		}

		if (LatchedPlaceControl != null)
		{
			LatchedPlaceControl.SyncChildren();
		}

		ResortDrivers();
	}

	public float FocusOnInterestingDriver(float duration)
	{
		if (interestingDriver != null)
		{
			lockFocusToInterestingDriver = true;
			CenterDriver(interestingDriver, duration);
		}

		return offset;
	}

	void Update()
	{
		// Holds the top edge to show this frame; it is compared with topEdge at the end so that
		// rows are rebound only when it changes.
		float oldTopEdge = offset;

		if (Dragging)
		{
			if (ActivelyDragging)
			{
				timeSincePreviousDragUpdate += Time.deltaTime;
			}
			else
			{
				// After release the list coasts: velocity moves it, then the speed drops; for
				// example 600 units/s at a rate of 1000 comes to rest after 0.6 s.
				dragOffset += dragVelocity * Time.deltaTime;

				float speed = Mathf.Abs(dragVelocity);
				speed -= dragDecelerationRate * Time.deltaTime;

				if (speed < float.Epsilon)
				{
					CommitDragInProgress();
				}
				else
				{
					dragVelocity = speed * Mathf.Sign(dragVelocity);
				}
			}

			// Only the displayed edge is clamped here; offset itself can end up out of range after
			// a commit and is clamped on the next frame without a drag.
			oldTopEdge = offset + dragOffset;

			// Hitting either end while coasting stops the momentum at once; while the finger is
			// down, the edge simply stays clamped.
			if (ClampOffset(ref oldTopEdge) && !ActivelyDragging)
			{
				CommitDragInProgress();
			}
		}
		else
		{
			// The order of precedence is a running animation, then constant scrolling at
			// animationRate, then following the interesting driver; animationRate defaults to 20,
			// so following needs it set to 0.
			if (animationDuration >= 0.0f)
			{
				animationTime += Time.deltaTime;
				float t = animationTime / animationDuration;

				if (t >= 1.0f)
				{
					animationDuration = -1.0f;
					offset = animateToOffset;
				}
				else
				{
					offset = Mathf.SmoothStep(animateFromOffset, animateToOffset, t);
				}

			}
			else if (Mathf.Abs(animationRate) > 0.0f)
			{
				offset += animationRate * Time.deltaTime;
			}
			else if (FocusLocked)
			{
				// Starts a 0.3 s animation toward the driver's centred offset; later frames run it
				// through the animation branch, and this call restarts it when it ends, so the
				// view tracks the driver as the order changes.
				oldTopEdge = FocusOnInterestingDriver(0.3f);
			}

			ClampOffset(ref offset);
			oldTopEdge = offset;
		}

		if (!Mathf.Approximately(oldTopEdge, topEdge))
		{
			topEdge = oldTopEdge;
			UpdateScrolling();
		}
	}

	/// <summary>
	/// Allows half a row of space above place 0, and sets the upper bound at fullHeight -
	/// clipHeight + controlHeight; for example 20 drivers with the defaults give -30 to 1210.
	/// Returns whether the value changed.
	/// </summary>
	private bool ClampOffset(ref float _offset)
	{
		float min = -controlHeight / 2.0f;
		float max = fullHeight - (clipHeight - controlHeight);

		float clampedOffset = Mathf.Clamp(_offset, min, max);
		if (clampedOffset != _offset)
		{
			_offset = clampedOffset;
			return true;
		}

		return false;
	}

	public void SyncChildren()
	{
		UpdateScrolling();
	}

	public void SetDriverProperties(IDictionary<int, int> _driverDeltas)
	{
		driverDeltas = _driverDeltas;
	}

	bool IsInteresting(DriverState driver)
	{
		return interestingDriver != null ? driver == interestingDriver : false;
	}

	/// <summary>
	/// A missing dictionary and a missing number both give 0, which shows the neutral icon.
	/// </summary>
	int DriverDelta(int driverNumber)
	{
		return driverDeltas != null && driverDeltas.ContainsKey(driverNumber) ? driverDeltas[driverNumber] : 0;
	}

	static StandingsListIcon IconTypeForDelta(int delta)
	{
		if (delta < 0)
			return StandingsListIcon.MovedUp;
		else if (delta > 0)
			return StandingsListIcon.MovedDown;
		else
			return StandingsListIcon.Neutral;
	}

	/// <summary>
	/// Uses the mapping on DriverListItem, not IconTypeForDelta in this class.
	/// </summary>
	StandingsListIcon DriverIcon(int driverNumber)
	{
		return DriverListItem.IconTypeForDelta(DriverDelta(driverNumber));
	}
	
	void SetupDrivers()
	{
		// Copies the manager's list, so sorting here leaves the manager's order unchanged.
		drivers = new List<DriverState>(driverManager.m_racingDrivers);
		ResortDrivers();
	}

	private void ResortDrivers()
	{
		// List.Sort is not stable, so drivers with equal keys may swap places between sorts.
		switch (sortMode)
		{
				case SortMode.BySeasonRank:
				{
					drivers.Sort(delegate(DriverState driverA, DriverState driverB) { return driverA.seasonRank.CompareTo(driverB.seasonRank); } );
					break;
				}

				case SortMode.ByRacePosition:
				{
					drivers.Sort(delegate(DriverState driverA, DriverState driverB) { return driverA.racePosition.CompareTo(driverB.racePosition); } );
					break;
				}

				case SortMode.ByStandingInLastRace:
				{
					drivers.Sort(delegate(DriverState driverA, DriverState driverB) { return driverA.standingInLastRace.CompareTo(driverB.standingInLastRace); } );
					break;
				}
		}
	}

	public IList<DriverState> OrderedDrivers { get { return drivers; } }

	/// <summary>
	/// Half of a full spacing step, added when centring a place.
	/// </summary>
	private float ControlCentre { get { return ControlSpacing / 2.0f; } }
	private float ControlSpacing { get { return controlHeight + controlSpacingY; } }

	/// <summary>
	/// Place index times spacing; for example index 3 starts at 225 with the default sizes.
	/// </summary>
	private float TopEdgeForPlacing(int placing)
	{
		return ControlSpacing * placing;
	}

	// driver:  move the supplied driver's place to the centre of the clipped area.

	public void CenterDriver(DriverState driver, float duration)
	{
		int driverPlace = OrderedDrivers.IndexOf(driver);

		if (driverPlace >= 0)
		{
			CenterPlacing(driverPlace, duration);
		}
	}

	// placing: move the supplied place (index, not position value) to the centre of the clipped area.

	public void CenterPlacing(int placing, float duration)
	{
		if (placing >= 0)
		{
			float placeTop = TopEdgeForPlacing(placing);
			float halfClipHeight = clipHeight / 2.0f;

			// For example, index 4 with the defaults gives 300 - 175 + 37.5 = 162.5; the target is
			// not clamped here, but Update clamps offset on every frame of the animation.
			float newOffset = placeTop - halfClipHeight + ControlCentre;

			AnimateToOffset(newOffset, duration);
		}
	}

	/// <summary>
	/// A range counts as visible if any part of it overlaps the window at the applied topEdge.
	/// </summary>
	bool RangeIsVisible(float top, float bottom)
	{
		return bottom >= this.topEdge && top < this.topEdge + clipHeight;
	}

	/// <summary>
	/// The whole range must lie inside the window.
	/// </summary>
	bool RangeIsFullyVisible(float top, float bottom)
	{
		return top >= this.topEdge && bottom < this.topEdge + clipHeight;
	}

	// isVisible(placing)
	// supplied: the index, not the position value. e.g. 0 is the first place, 1 is second, etc.

	public bool IsVisible(int placing)
	{
		return IsVisible(placing, false);
	}

	public bool IsVisible(int placing, bool fullyVisible)
	{
		float placeTop = TopEdgeForPlacing(placing);		// top of the place control

		if (fullyVisible)
			return RangeIsFullyVisible(placeTop, placeTop + controlHeight);

		return RangeIsVisible(placeTop, placeTop + controlHeight);
	}

	/// <summary>
	/// Scrolls by the smallest amount needed: a row above the window is aligned to its top, and a
	/// row below is aligned to its bottom. Returns false, with no scrolling, when the row already
	/// lies fully in view.
	/// </summary>
	public bool ScrollToMakeVisible(int placing, float duration)
	{
		float placeTop = TopEdgeForPlacing(placing);
		float placeBottom = placeTop + controlHeight;
		float bottomEdge = topEdge + clipHeight;

		if (placeTop < topEdge)
		{
			AnimateToOffset(placeTop, duration);
			return true;
		}
		else if (placeBottom > bottomEdge)
		{
			AnimateToOffset(placeBottom - clipHeight, duration);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Always restarts from the current offset; a non-positive duration also sets offset at once.
	/// </summary>
	private void AnimateToOffset(float newOffset, float duration)
	{
		animateFromOffset = offset;
		animateToOffset = newOffset;
		animationTime = 0.0f;
		animationDuration = duration;

		if (duration <= 0.0f)
		{
			offset = newOffset;
		}
	}

	private void StopAnimating()
	{
		animationDuration = -1.0f;
	}

	// private stuff

	void UpdateScrolling()
	{
		// Walks every place in order. It binds the next pool row to each place that overlaps the
		// window, and binds the latched row to the latched driver wherever that driver sits;
		// placeTop tracks each place's top in list units.
		IList<DriverState> orderedDrivers = OrderedDrivers;
		int controlIndex = 0;

		float placeTop = 0.0f;
		LatchState latchState = LatchState.NotLatched;

		for (int placeIndex = 0; placeIndex < orderedDrivers.Count; ++placeIndex)
		{
			DriverState driver = orderedDrivers[placeIndex];

			if (RangeIsVisible(placeTop, placeTop + controlHeight) || (driver == latchedDriver))
			{
				// Position relative to the window top. For the latched driver, the clamp direction
				// decides the latch state: a place above the window is pushed down to topClampEdge
				// and latches to the top.
				float placeOffset = placeTop - topEdge;
				float clampedOffset = Mathf.Clamp(placeOffset, topClampEdge, bottomClampEdge);

				IStandingsListItem placeListItem;

				if (driver == latchedDriver)
				{
					placeListItem = LatchedPlaceControl;

					if (clampedOffset > placeOffset)
					{
						latchState = LatchState.LatchedToTop;
					}
					else if (clampedOffset < placeOffset)
					{
						latchState = LatchState.LatchedToBottom;
					}

					placeOffset = clampedOffset;
				}
				else
				{
					// Running out of rows ends the whole walk, so later places, including a
					// latched driver further down, are not placed on this pass.
					if (controlIndex >= placeControls.Length)
					{
						DebugOut.LogWarning("Not enough place controls to populate race ticker");
						break;
					}

					placeListItem = PlaceControls[controlIndex];
					++controlIndex;
				}

				// StandingsListItem.SetDriver refreshes its labels only when the driver differs,
				// so rebinding on every pass redraws little.
				placeListItem.SetVisible(true);

				placeListItem.SetDriver(driver);
				placeListItem.SetInteresting(IsInteresting(driver));
				placeListItem.SetIcon(DriverIcon(driver.DriverNumber));

				// *down* because the driver at the *top* gets the lowest placeOffset
				placeListItem.ItemTransform.localPosition = new Vector3(0.0f, -placeOffset, 0.0f);
			}

			placeTop += ControlSpacing;
		}

		// turn off remaining unused controls

		for (int controlOffset = controlIndex; controlOffset < PlaceControls.Count; ++controlOffset)
		{
			PlaceControls[controlOffset].SetVisible(false);
		}

		if (latchedDriver == null && LatchedPlaceControl != null)
		{
			LatchedPlaceControl.SetVisible(false);
		}

		// Stays NotLatched when there is no latched driver or when its row already sits between
		// the clamp edges.
		switch (latchState)
		{
			case LatchState.NotLatched:
			{
				clippingPanel.clipRange = unlatchedClipArea;
				break;
			}

			case LatchState.LatchedToTop:
			{
				clippingPanel.clipRange = latchedToTopClipArea;
				break;
			}

			case LatchState.LatchedToBottom:
			{
				clippingPanel.clipRange = latchedToBottomClipArea;
				break;
			}
		}
	}

	float ClippingCenter { get { return clippingPanel.clipRange.w / 2.0f; } }

	// responses

	public void OnPress(bool isDown)
	{
		if (isDown)
		{
			// totalDelta is the touch's movement since the press, so drag offsets are measured
			// from the press point rather than from the last event.
			StartDragging(UICamera.currentTouch.totalDelta.y);
		}
		else
		{
			StopDragging(UICamera.currentTouch.totalDelta.y);
		}
	}

	public void OnDrag()
	{
		ContinueDragging(UICamera.currentTouch.totalDelta.y);
	}

	/// <summary>
	/// Clicking the selected driver clears the selection; clicking any other row selects that
	/// driver. Listeners receive the new value, which may be null.
	/// </summary>
	public void OnItemClick(IStandingsListItem item)
	{
		if (allowSelectionOfInterestingDriver)
		{
			if (item.Driver == interestingDriver)
			{
				interestingDriver = null;
			}
			else
			{
				interestingDriver = item.Driver;
			}

			// call something to tell the control an item has been selected
			if (SelectionChanged != null)
			{
				SelectionChanged(interestingDriver);
			}
		}
	}

	// drag support

	public void StartDragging(float _offsetDelta)
	{
		// Touching the list stops focus following and any animation. Committing first folds in
		// leftover momentum, so the new press starts from the position already shown.
		lockFocusToInterestingDriver = false;

		StopAnimating();
		CommitDragInProgress();

		Dragging = ActivelyDragging = true;
		previousDragOffset = dragOffset = _offsetDelta;

		timeSincePreviousDragUpdate = 0.0f;
		dragVelocity = 0.0f;
	}

	/// <summary>
	/// Dragging stays true, so Update keeps coasting with the last measured velocity.
	/// </summary>
	public void StopDragging(float _offsetDelta)
	{
		dragOffset = _offsetDelta;
		ActivelyDragging = false;
	}

	public void ContinueDragging(float _offsetDelta)
	{
		dragOffset = _offsetDelta;

		// The movement since the last drag event divided by the time Update counted since then;
		// for example 30 units over 0.05 s gives 600 units/s.
		float part = dragOffset - previousDragOffset;

		dragVelocity = part / timeSincePreviousDragUpdate;

		previousDragOffset = dragOffset;

		timeSincePreviousDragUpdate = 0.0f;
	}

	/// <summary>
	/// Folds the drag into offset without clamping; the next Update without a drag clamps it.
	/// </summary>
	private void CommitDragInProgress()
	{
		Dragging = false;

		offset += dragOffset;
		dragOffset = 0.0f;
	}

	public bool IsVisible(DriverState driverState)
	{
		return IsVisible(driverState, false);
	}

	/// <summary>
	/// A driver missing from the ordered list logs a warning and is reported as not visible.
	/// </summary>
	public bool IsVisible(DriverState driverState, bool fullyVisible)
	{
		int placing = OrderedDrivers.IndexOf(driverState);

		if (placing < 0)
		{
			DebugOut.LogWarning(string.Format("Asking for visibility of a driver not in the race ({0})", driverState.name));
			return false;
		}

		return IsVisible(placing, fullyVisible);
	}

	public bool IsDriverVisibleByNumber(int driverNumber)
	{
		return IsDriverVisibleByNumber(driverNumber, false);
	}

	public bool IsDriverVisibleByNumber(int driverNumber, bool fullyVisible)
	{
		DriverState driver = driverManager.GetDriverByNumber(driverNumber);

		return IsVisible(driver, fullyVisible);
	}

	/// <summary>
	/// Drivers that are at least partly visible at the applied topEdge, in place order.
	/// </summary>
	public IList<DriverState> VisibleDrivers
	{
		get
		{
			List<DriverState> visibles = new List<DriverState>();
			IList<DriverState> orderedDrivers = OrderedDrivers;

			for (int ii = 0; ii < orderedDrivers.Count; ++ii)
			{
				if (IsVisible(ii, false))
				{
					visibles.Add(orderedDrivers[ii]);
				}
			}

			return visibles;
       }
    }

	/// <summary>
	/// Calls FindParentControl again after reparenting, because Unity runs Awake during
	/// Instantiate, before the object has this parent. Returns the first component implementing
	/// IStandingsListItem and throws if there is none.
	/// </summary>
	Component InstantiatePrefab(string name, GameObject parentObject, GameObject prefab)
	{
		GameObject newPlaceObject = Instantiate(prefab) as GameObject;

		newPlaceObject.name = name;
		newPlaceObject.transform.parent = parentObject.transform;
		newPlaceObject.transform.localPosition = Vector3.zero;
		newPlaceObject.transform.localScale = new Vector3(1f, 1f, 1f);

		foreach (Component child in newPlaceObject.GetComponents<Component>())
		{
			var placeControl = child as IStandingsListItem;
			if (placeControl != null)
			{
				placeControl.FindParentControl();
				return child;
			}
		}

		throw new System.Exception("Expected at least one component on the object to provide IStandingsListItem");
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, but the references are dropped here at once.
	/// </summary>
	void ClearPlaceControls()
	{
		foreach (Component child in placeControls)
		{
			Destroy(child.gameObject);
		}

		placeControls = new Component[0];

		if (latchedPlaceControl != null)
		{
			Destroy(latchedPlaceControl.gameObject);
			latchedPlaceControl = null;
		}
	}

	/// <summary>
	/// Rebuilds as many pool rows as existed, and a latched row only if there was one. The latched
	/// row's position is restored after RelayoutPlaceControls moves it to the origin.
	/// </summary>
	public void ClearAndRepopulateFromPrefab(GameObject prefab)
	{
		int childCountToPreserve = placeControls.Length;
		Vector3? latchedLocalPos = null;

		if (latchedPlaceControl != null)
		{
			latchedLocalPos = latchedPlaceControl.transform.localPosition;
		}

		ClearPlaceControls();

		List<Component> newPlaceObjectList = new List<Component>();

		for (int ii=0; ii < childCountToPreserve; ++ii)
		{
			newPlaceObjectList.Add(InstantiatePrefab("ListItem" + ii, clippingPanel.gameObject, prefab));
		}

		placeControls = newPlaceObjectList.ToArray();

		if (latchedLocalPos.HasValue)
		{
			latchedPlaceControl = InstantiatePrefab("LatchedItem", unclippedPanel.gameObject, prefab);
		}

		RelayoutPlaceControls();

		if (latchedLocalPos.HasValue && latchedPlaceControl != null)
		{
			latchedPlaceControl.transform.localPosition = latchedLocalPos.Value;
		}
	}
}
