/*
 * One list row showing a driver's results from the last race: finishing place, name, points, start
 * position and laps led. It implements the standings list item interface, so a parent
 * StandingsListControl can show, hide, layer and highlight it. Awake finds that control among the
 * ancestors. Press, drag and click input on the row is forwarded to it.
 */
using UnityEngine;
using System;

public class PreviousWeekStandingsListItem : MonoBehaviour, IStandingsListItem
{
    public DriverState driverState;

    public UISlicedSprite       backdrop;
    public UILabel              position;
    public UILabel              driverName;
    public UILabel              points;
    public UILabel              startPosition;
    public UILabel              lapsLed;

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

    public void SetVisible(bool visible)
    {
        // The collider is switched off along with the visuals, so a hidden row also stops catching
        // presses and clicks.
        BoxCollider collider = this.gameObject.GetComponent<BoxCollider>();
        if (collider != null)
        {
            collider.enabled = visible;
        }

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
        if (points != null)
        {
            points.enabled = visible;
        }
        if (startPosition != null)
        {
            startPosition.enabled = visible;
        }
        if (lapsLed != null)
        {
            lapsLed.enabled = visible;
        }

    }

    public void SetDepth(int baseDepth)
    {
        // Depths run consecutively from the backdrop up, so the labels draw over it. With
        // baseDepth 10 the backdrop gets 10 and lapsLed gets 15. Rows given bases fewer than six
        // apart would share depths.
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
        if (points != null)
        {
            points.depth = baseDepth + 3;
        }
        if (startPosition != null)
        {
            startPosition.depth = baseDepth + 4;
        }
        if (lapsLed != null)
        {
            lapsLed.depth = baseDepth + 5;
        }
    }

    public void SetInteresting(bool interesting)
    {
        if (backdrop != null)
        {
            // The highlight is shown only by swapping the backdrop sprite between these two names.
            backdrop.spriteName = (interesting ? "player_hl" : "driver_backdrop");
        }
    }

    public void SetDriver( DriverState _driverState )
    {
        // Resyncs only when the reference changes. If the same driver's stats change, SyncChildren
        // must be called directly.
        if (driverState != _driverState)
        {
            driverState = _driverState;
            SyncChildren();
        }
    }

    public void SetIcon(StandingsListIcon iconType)
    {
    }

    [ContextMenu("Sync Children")]
    public void SyncChildren()
    {
        // With no driver, the labels keep whatever text they last showed.
        if (driverState != null)
        {
            if (position != null)
            {
                // Uses the last-race standing as an uppercased ordinal, not the live race
                // position.
                position.text = PositionFormatter.FormattedPlacing(driverState.standingInLastRace).ToUpper();
            }

            if (driverName != null)
            {
                driverName.text = driverState.DisplayName;
            }

            if (points != null)
            {
                points.text = driverState.pointsThisRace.ToString();
            }

            if (startPosition != null)
            {
                // Start position uses the plain placing format, unlike the ordinal text in the
                // position column.
                startPosition.text = PositionFormatter.SimplePlacing(driverState.startPositionInLastRace);
            }

            if (lapsLed != null)
            {
                lapsLed.text = driverState.lapsLedInLastRace.ToString();
            }
        }
    }

    void Awake()
    {
        FindParentControl();
    }

    public void FindParentControl()
    {
        // Searches only when nothing is cached, so calling this again after Awake costs nothing.
        if( parentControl == null )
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

    void OnClick()
    {
        // Clicks on a row with no driver are ignored and never reach the parent control.
        if (driverState != null)
        {
            DebugOut.Log( string.Format("OnClick: {0}", driverState.DisplayName ) );

            if (parentControl != null)
            {
                parentControl.OnItemClick(this);
            }
        }
    } // end OnClick
}
