/*
 * Draws one standings row: a driver's season rank, name, points, rank change, points behind the
 * leader and wins, with a position backdrop coloured by chase eligibility. The list control binds
 * a driver through SetDriver, which refreshes the labels via SyncChildren only when the driver
 * changes, and hides unused rows through SetVisible. Press, drag and click events on the row are
 * passed to the StandingsListControl found among its parents, so the list scrolls wherever the
 * touch lands.
 */
using System;

using UnityEngine;

public class StandingsListItem : MonoBehaviour, IStandingsListItem
{
	public DriverState driverState;

	public UISlicedSprite backdrop;

	public UILabel position;
	public UISlicedSprite positionBackdrop;

	public UILabel driverName;
    public UILabel points;
    public UILabel delta;
    public UILabel pointsBehind;
    public UILabel winCount;

	private StandingsListControl parentControl;

	public DriverState Driver { get { return driverState; } }

	public Transform ItemTransform { get { return transform; } }

	/// <summary>
	/// The sign flips for display: a delta of -3 shows as "+3", and 2 shows as "-2".
	/// </summary>
	string FormattedDelta(int delta)
	{
		if (delta < 0)
			return string.Format("+{0}", Mathf.Abs(delta));
		else if (delta > 0)
			return string.Format("-{0}", Mathf.Abs(delta));
		else
			return "0";
	}

	/// <summary>
	/// Hides the row by disabling its collider and widgets instead of deactivating the object, so a
	/// hidden row stays in the pool and takes no input.
	/// </summary>
	public void SetVisible(bool visible)
	{
		BoxCollider collider = gameObject.GetComponent<BoxCollider>();

		if (collider != null)
		{
			collider.enabled = visible;
		}

		if (backdrop != null)
		{
			backdrop.enabled = visible;
		}
		
		if (positionBackdrop != null)
		{
			// An empty sprite name means SyncChildren found no eligibility colour, so showing the
			// row does not bring that backdrop back.
			positionBackdrop.enabled = visible && !string.IsNullOrEmpty(positionBackdrop.spriteName);
		}

		if (position != null)
		{
			position.enabled = visible;
		}

		if (driverName != null)
		{
			driverName.enabled = visible;
		}

		if (points != null)
		{
			points.enabled = visible;
		}

		if (delta != null)
		{
			delta.enabled = visible;
		}

		if (pointsBehind != null)
		{
			pointsBehind.enabled = visible;
		}

		if (winCount != null)
		{
			winCount.enabled = visible;
		}
	}

	/// <summary>
	/// Layers the widgets upward from baseDepth in a fixed order, backdrop lowest and win count at
	/// baseDepth + 7, so rows given bases fewer than 8 apart share depths.
	/// </summary>
	public void SetDepth(int baseDepth)
	{
		if (backdrop != null)
		{
			backdrop.depth = baseDepth;
		}

		if (positionBackdrop != null)
		{
			positionBackdrop.depth = baseDepth + 1;
		}

		if (position != null)
		{
			position.depth = baseDepth + 2;
		}

		if (driverName != null)
		{
			driverName.depth = baseDepth + 3;
		}

		if (points != null)
		{
			points.depth = baseDepth + 4;
		}

		if (delta != null)
		{
			delta.depth = baseDepth + 5;
		}

		if (pointsBehind != null)
		{
			pointsBehind.depth = baseDepth + 6;
		}

		if (winCount != null)
		{
			winCount.depth = baseDepth + 7;
		}
	}

	/// <summary>
	/// Marks the selected driver by swapping the row's backdrop sprite.
	/// </summary>
	public void SetInteresting(bool interesting)
	{
		if (backdrop != null)
		{
			backdrop.spriteName = interesting ? "BAR_YELLOW" : "BAR_WHITE";
		}
	}

	public void SetDriver(DriverState _driverState)
	{
		if (driverState != _driverState)
		{
			driverState = _driverState;
			SyncChildren();
		}
	}

	public void SetIcon(StandingsListIcon iconType)
	{
	}

	string BestFinishText(int bestFinishPosition)
	{
		if (bestFinishPosition < 0)
		{
			return "N/A";
		}

		return PositionFormatter.SimplePlacing(bestFinishPosition);
	}

	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		// With no driver set, the labels keep whatever they last showed.
		if (driverState != null)
		{
			if (position != null && positionBackdrop != null)
			{
				position.text = PositionFormatter.FormattedPlacing(driverState.seasonRank).ToUpper();

				// This local hides the backdrop field; inside this block it is the bar type, and
				// it is null when the driver has no eligibility colour.
				StandardBar.Type? backdrop;

				switch (driverState.chaseEligibility)
				{
					case DriverState.ChaseEligibility.NotEligible:
					default:
						backdrop = null;
						break;

					case DriverState.ChaseEligibility.Qualified:
					case DriverState.ChaseEligibility.QualifiedDueToPoints:
					case DriverState.ChaseEligibility.ContendingRound:
						backdrop = StandardBar.Type.Yellow;
						break;

					case DriverState.ChaseEligibility.Wildcard:
					case DriverState.ChaseEligibility.InDangerOfElimination:
						backdrop = StandardBar.Type.Red; break;

					case DriverState.ChaseEligibility.LockedIn:
					case DriverState.ChaseEligibility.QualifiedDueToWins:
					case DriverState.ChaseEligibility.ThroughToNextRound:
						backdrop = StandardBar.Type.Green;
						break;
				}

				positionBackdrop.enabled = backdrop.HasValue;

				if (backdrop != null)
				{
					positionBackdrop.spriteName = StandardBar.SpriteNameForType(backdrop.Value);
					position.color = StandardBar.LabelColourForType(backdrop.Value);
				}
				else
				{
					positionBackdrop.spriteName = string.Empty;
					position.color = ColourHelper.standardDark;
				}

			}

			if (driverName != null)
			{
				driverName.text = driverState.DisplayName;
			}

			if (points != null)
			{
				points.text = driverState.seasonPoints.ToString();
			}

			if (delta != null)
			{
				delta.text = FormattedDelta(driverState.deltaRankFromLastRace);
			}

			if (pointsBehind != null)
			{
				pointsBehind.text = driverState.seasonPointsBehindLeader.ToString();
			}

			if (winCount != null)
			{
				// "N0" adds group separators and no decimals; for example 1234 becomes "1,234"
				// under an English culture.
				winCount.text = driverState.seasonWins.ToString("N0");
			}
		}
	}

	void Awake()
	{
		FindParentControl();
	}

	/// <summary>
	/// Searches only while no parent is cached, so a later call, such as the one made after
	/// reparenting, can find the parent when Awake did not.
	/// </summary>
	public void FindParentControl()
	{
		if (parentControl == null)
		{
			parentControl = IterationTools.FindComponentInParents<StandingsListControl>(gameObject);
		}
	}

	void OnPress(bool isDown)
	{
		if (parentControl != null)
		{
			parentControl.OnPress(isDown);
		}
	}

	void OnDrag()
	{
		if (parentControl != null)
		{
			parentControl.OnDrag();
		}
	}

	/// <summary>
	/// Clicks on a row with no driver are ignored.
	/// </summary>
	void OnClick()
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
