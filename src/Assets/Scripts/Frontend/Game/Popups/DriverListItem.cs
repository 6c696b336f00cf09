/*
 * Shows one driver's row in a standings list, made of optional labels and sprites. The row holds a
 * driver, a movement icon and a highlight flag. Each setter stores its value and redraws through
 * SyncChildren only when the value changed. SyncChildren fills the position, name and status text
 * from the driver according to displayMode. Press and drag events reach the StandingsListControl
 * found among the row's parents on Awake; clicks are passed on only once a driver is assigned.
 */
using UnityEngine;

public class DriverListItem : MonoBehaviour, IStandingsListItem
{
	public enum DisplayMode
	{
		Standard,
		PostRace,
		ShowTimes,
		ShowRatings
	}

	public UILabel positionLabel;

	public UILabel nameLabel;

	public UILabel offsetLabel;

	public UISprite icon;

	public UISprite backdrop;

	/// <summary>
	/// Set in the inspector. PostRace hides the pit, lucky-dog and wave-around states in the offset
	/// column, and ShowTimes and ShowRatings add figures after the name.
	/// </summary>
	public DisplayMode displayMode;

	private DriverState driverState;

	private StandingsListIcon iconType = StandingsListIcon.Neutral;

	private bool isInteresting;

	private StandingsListControl parentControl;

	public DriverState Driver
	{
		get
		{
			return driverState;
		}
	}

	public Transform ItemTransform
	{
		get
		{
			return base.transform;
		}
	}

	/// <summary>
	/// The icon shows only while the row is visible and a non-Neutral icon is set, so showing a row
	/// with a Neutral icon leaves the icon off.
	/// </summary>
	private bool IconShouldBeVisible(bool wholeControlVisible)
	{
		if (wholeControlVisible)
		{
			return iconType != StandingsListIcon.Neutral;
		}
		return false;
	}

	public void SetVisible(bool visible)
	{
		if (positionLabel != null)
		{
			positionLabel.enabled = visible;
		}
		if (nameLabel != null)
		{
			nameLabel.enabled = visible;
		}
		if (icon != null)
		{
			icon.enabled = IconShouldBeVisible(visible);
		}
		if (backdrop != null)
		{
			backdrop.enabled = visible;
		}
		if (offsetLabel != null)
		{
			offsetLabel.enabled = visible;
		}
	}

	/// <summary>
	/// This is a reference comparison, so assigning the same DriverState again does not redraw;
	/// changes inside that driver need an explicit SyncChildren call.
	/// </summary>
	public void SetDriver(DriverState _driverState)
	{
		if (driverState != _driverState)
		{
			driverState = _driverState;
			SyncChildren();
		}
	}

	public void SetIcon(StandingsListIcon _iconType)
	{
		if (iconType != _iconType)
		{
			iconType = _iconType;
			SyncChildren();
		}
	}

	public void SetInteresting(bool _isInteresting)
	{
		if (isInteresting != _isInteresting)
		{
			isInteresting = _isInteresting;
			SyncChildren();
		}
	}

	/// <summary>
	/// Nothing is redrawn while no driver is assigned; the next SetDriver draws everything,
	/// including any icon or highlight set in the meantime.
	/// </summary>
	public void SyncChildren()
	{
		if (driverState != null)
		{
			if (backdrop != null)
			{
				if (isInteresting)
				{
					backdrop.spriteName = "BAR_YELLOW";
				}
				else
				{
					backdrop.spriteName = "BAR_WHITE";
				}
			}
			if (positionLabel != null)
			{
				positionLabel.text = PositionFormatter.FormattedPlacing(driverState.racePosition).ToUpper();
			}
			if (nameLabel != null)
			{
				switch (displayMode)
				{
				case DisplayMode.Standard:
				case DisplayMode.PostRace:
					nameLabel.text = driverState.DisplayName;
					break;
				case DisplayMode.ShowTimes:
				{
					// ShowTimes resets the name label's scale on every sync.
					nameLabel.transform.localScale = new Vector3(20f, 20f, 1f);
					string pushingText = ((!driverState.Pushing) ? string.Empty : "Pushing");
					nameLabel.text = string.Format("{0} {1:0.00}:{2:0.00} {3}", driverState.DisplayName, driverState.currentLap, driverState.m_currentLapTime, pushingText);
					break;
				}
				case DisplayMode.ShowRatings:
					nameLabel.text = string.Format("{0} {1}/{2}", driverState.DisplayName, driverState.ExpectedPerformanceBasedOnInteractiveResult, driverState.ExpectedPerformanceBasedOnUpgrades);
					break;
				}
			}
			if (icon != null)
			{
				if (iconType != StandingsListIcon.Neutral)
				{
					icon.enabled = true;
					icon.spriteName = SpriteNameForIconType(iconType);
				}
				else
				{
					icon.enabled = false;
				}
			}
			// Only the offset label is handled from here on, so without it the method simply ends.
			if (!(offsetLabel != null))
			{
				return;
			}
			// The first matching status wins, in this order: DNF, pitting, lucky dog, wave-around,
			// then laps down. In PostRace only DNF and laps down can appear. For example, a
			// running driver 2.6 laps down and not pitting shows "+2".
			bool isLuckyDog = false;
			if (!driverState.stillRunning)
			{
				offsetLabel.text = StringDB.Get("OVERVIEW_LIST_DNF");
			}
			else if (driverState.m_pitting && displayMode != DisplayMode.PostRace)
			{
				offsetLabel.text = StringDB.Get("OVERVIEW_LIST_PIT");
			}
			else if (driverState.m_luckyDog && displayMode != DisplayMode.PostRace)
			{
				isLuckyDog = true;
				offsetLabel.text = StringDB.Get("OVERVIEW_LIST_LUCKYDOG");
			}
			else if (driverState.m_waveAround && displayMode != DisplayMode.PostRace)
			{
				offsetLabel.text = StringDB.Get("OVERVIEW_LIST_WAVEAROUND");
			}
			else if (LapsBehindLeader > 0)
			{
				offsetLabel.text = string.Format("+{0}", LapsBehindLeader);
			}
			else
			{
				offsetLabel.text = string.Empty;
			}
			// The label counts as shrunk when its x scale is about 27, and the scale is rewritten
			// only when that disagrees with the lucky-dog state: 27 for lucky dog, 30 otherwise. A
			// label at any other scale is left alone while not lucky dog.
			bool isShrunk = Mathf.Approximately(offsetLabel.transform.localScale.x, 27f);
			if (isShrunk != isLuckyDog)
			{
				float scale = (isLuckyDog ? 27f : 30f);
				offsetLabel.transform.localScale = new Vector3(scale, scale, 1f);
			}
		}
	}

	/// <summary>
	/// Floors the fractional laps-down value, so 0.9 laps down shows nothing and 1.0 shows "+1".
	/// </summary>
	private int LapsBehindLeader
	{
		get
		{
			return Mathf.FloorToInt(driverState.LapsDown);
		}
	}

	/// <summary>
	/// Negative deltas map to MovedUp (green arrow) and positive ones to MovedDown (red arrow);
	/// zero gives Neutral, which hides the icon.
	/// </summary>
	public static StandingsListIcon IconTypeForDelta(int delta)
	{
		if (delta < 0)
		{
			return StandingsListIcon.MovedUp;
		}
		if (delta > 0)
		{
			return StandingsListIcon.MovedDown;
		}
		return StandingsListIcon.Neutral;
	}

	private string SpriteNameForIconType(StandingsListIcon iconType)
	{
		switch (iconType)
		{
		default:
			return string.Empty;
		case StandingsListIcon.MovedUp:
			return "green_arrow";
		case StandingsListIcon.MovedDown:
			return "red_arrow";
		}
	}

	/// <summary>
	/// Stacks the widgets above baseDepth as backdrop, position, name, icon, so each row takes four
	/// consecutive depths; the offset label keeps its own depth.
	/// </summary>
	public void SetDepth(int baseDepth)
	{
		if (backdrop != null)
		{
			backdrop.depth = baseDepth;
		}
		if (positionLabel != null)
		{
			positionLabel.depth = baseDepth + 1;
		}
		if (nameLabel != null)
		{
			nameLabel.depth = baseDepth + 2;
		}
		if (icon != null)
		{
			icon.depth = baseDepth + 3;
		}
	}

	private void Awake()
	{
		FindParentControl();
	}

	/// <summary>
	/// Searches only while no control is cached; once found, the reference is kept even if the item
	/// later moves.
	/// </summary>
	public void FindParentControl()
	{
		if (parentControl == null)
		{
			parentControl = IterationTools.FindComponentInParents<StandingsListControl>(base.gameObject);
		}
	}

	/// <summary>
	/// Press and drag are forwarded so the parent control also receives gestures that start on this
	/// row.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if (parentControl != null)
		{
			parentControl.OnPress(isDown);
		}
	}

	private void OnDrag()
	{
		if (parentControl != null)
		{
			parentControl.OnDrag();
		}
	}

	/// <summary>
	/// Clicks on a row with no driver are ignored and not reported to the parent.
	/// </summary>
	private void OnClick()
	{
		if (driverState != null)
		{
			DebugOut.Log(string.Format("OnClick: {0}", driverState.DisplayName));
			if (parentControl != null)
			{
				parentControl.OnItemClick(this);
			}
		}
	}
}
