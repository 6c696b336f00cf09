/*
 * One list row for qualifying: place, driver name, and a time column whose text follows the
 * driver's qualifying progress. Like the other standings rows, it implements the list item
 * interface for a parent StandingsListControl. Awake finds that control among the ancestors, and
 * press, drag and click input is forwarded to it. FormattedQualifyingTime is static and needs no
 * instance.
 */
using UnityEngine;
using System;

public class QualifyingListItem : MonoBehaviour, IStandingsListItem
{
    public DriverState driverState;

    public UISlicedSprite backdrop;
    public UILabel position;
    public UILabel driverName;
    public UILabel time;

    StandingsListControl parentControl;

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
            return transform;
        }
    }

    /// <summary>
    /// Only the four visuals are toggled here. Any collider on the row stays enabled.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (backdrop != null)
        {
            backdrop.enabled = visible;
        }
        if (position != null)
        {
            position.enabled = visible;
        }
        if (driverName != null)
        {
            driverName.enabled = visible;
        }
        if( time != null )
        {
            time.enabled = visible;
        }

    }

    public void SetDepth(int baseDepth)
    {
        // Depths run from baseDepth to baseDepth + 3, with the backdrop lowest so the labels draw
        // over it.
        if (backdrop != null)
        {
            backdrop.depth = baseDepth;
        }
        if (position != null)
        {
            position.depth = baseDepth + 1;
        }
        if (driverName != null)
        {
            driverName.depth = baseDepth + 2;
        }
        if (time != null)
        {
            time.depth = baseDepth + 3;
        }
    }

    public void SetInteresting(bool interesting)
    {
        if (backdrop != null)
        {
            backdrop.spriteName = (interesting ? "player_hl" : "White_backdrop");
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

    public static string FormattedQualifyingTime(float time)
    {
        // Example: 83.4567 gives 83 whole seconds and floor(456.7) = 456 ms. TimeSpan turns this
        // into 1 min 23 s 456 ms, shown as "1:23.456". Minutes is the 0 to 59 component of
        // TimeSpan, so any hours are not shown.
        float subSeconds = (time - Mathf.Floor(time));

        TimeSpan timeSpan = new TimeSpan(0, 0, 0, Mathf.FloorToInt(time), Mathf.FloorToInt(subSeconds * 1000.0f));

        return string.Format("{0:0}:{1:00}.{2:000}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
    }

    [ContextMenu("Sync Children")]
    public void SyncChildren()
    {
        if (driverState != null)
        {
            if (position != null)
            {
                // Takes the place from racePosition, formatted as an uppercased ordinal.
                position.text = PositionFormatter.FormattedPlacing(driverState.racePosition).ToUpper();
            }

            if (driverName != null)
            {
                driverName.text = driverState.DisplayName;
            }

            if( time != null )
            {
                // Checked from most to least complete. A final qualifying time wins over a
                // first-lap time, which wins over the localized "out" text. Otherwise the column
                // is blank.
                if (driverState.HasQualified)
                {
                    time.text = FormattedQualifyingTime(driverState.QualifyingTime);
                }
                else if (driverState.HasCompletedQualifyingLap1)
                {
                    time.text = FormattedQualifyingTime(driverState.qualifyingLap1);
                }
                else if( driverState.IsQualifyingInProgress )
                {
                    time.text = StringDB.Get("QUALIFYING_OUT");
                }
                else
                {
                    time.text = string.Empty;
                }
            }
        }
    }

    void Awake()
    {
        FindParentControl();
    }

    public void FindParentControl()
    {
        if (parentControl == null)
        {
            // Cached after the first search up the hierarchy, so later calls do nothing while a
            // control is found.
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

    void OnClick()
    {
        // Rows with no driver swallow the click rather than forwarding it.
        if (driverState != null)
        {
            DebugOut.Log(string.Format("OnClick: {0}", driverState.DisplayName));

            if (parentControl != null)
            {
                parentControl.OnItemClick(this);
            }
        }
    } // end OnClick
}
