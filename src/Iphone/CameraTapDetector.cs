/*
 * Tracks the touches reported by the UI camera's press and drag callbacks, keyed by touch ID, and
 * serves them to OrbitRotateZoom as an input provider. The first touch to go down becomes the
 * tracked touch and its position is reported until it lifts; SingleTouchJustFinished then stays
 * true until the next press. Finger separation is available only while exactly two touches are
 * down.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraTapDetector : MonoBehaviour, OrbitRotateZoom.IInputProvider
{
    /// <summary>
    /// A sentinel ID meaning no touch is tracked.
    /// </summary>
    const int kInvalidTrackingID = -1001;
    int trackingID = kInvalidTrackingID;
    Dictionary<int, Vector2> activePositions = new Dictionary<int, Vector2>();

    public bool SingleTouchActive
    {
        get
        {
            return (activePositions.Count > 0);
        }
    }

    public bool DoubleTouchActive
    {
        get
        {
            return (activePositions.Count > 1);
        }
    }

    public int ActiveTouchCount
    {
        get
        {
            return activePositions.Count;
        }
    }

    /// <summary>
    /// Tracking passes to a new touch only on a press while nothing is tracked. If touch 1 goes
    /// down, then touch 2, then touch 1 lifts, this returns null while touch 2 is still held.
    /// </summary>
    public Vector2? TrackingPosition
    {
        get
        {
            if (trackingID == kInvalidTrackingID)
            {
                return null;
            }
            return activePositions[trackingID];
        }
    }

    public float? TouchSeparation
    {
        get
        {
            if (activePositions.Count  == 2)
            {
                var values = new List<Vector2>(activePositions.Values);
                // The order of the dictionary values does not matter here because the distance is
                // the same either way.
                return Vector2.Distance(values[0], values[1]);
            }
            return null;
        }
    }

    public bool SingleTouchJustFinished
    {
        get;
        private set;
    }

    // Unity methods --------------------------------------------------------------------
    void OnPress(bool isDown)
    {
        int thisTouchID = UICamera.currentTouchID;
        Vector2 thisTouchPosition = UICamera.currentTouch.pos;

        if (isDown)
        {
            SingleTouchJustFinished = false;

            // A repeated press for an ID that is already down is ignored, so neither its position
            // nor tracking changes.
            if (!activePositions.ContainsKey(thisTouchID))
            {
                if (trackingID == kInvalidTrackingID)
                {
                    trackingID = thisTouchID;
                }
                activePositions.Add(thisTouchID, thisTouchPosition);
            }
        }
        else if (activePositions.ContainsKey(thisTouchID))
        {
            if (thisTouchID == trackingID )
            {
                trackingID = kInvalidTrackingID;
                SingleTouchJustFinished = true;         
            }
            activePositions.Remove(thisTouchID);        
        }
        else
        {
            // A release for an unknown ID is only logged.
            DebugOut.LogWarning(
                string.Format("{0} => Getting OnPress(false) for already active touch ID {1}", name, thisTouchID)
            );
        }
    }

    void OnDrag(Vector2 delta)
    {
        int thisTouchID = UICamera.currentTouchID;
        Vector2 thisTouchPosition = UICamera.currentTouch.pos;
        if (activePositions.ContainsKey(thisTouchID))
        {
            // Only touches already registered by OnPress have their positions updated.
            activePositions[thisTouchID] = thisTouchPosition;
        }
        else
        {
            DebugOut.LogWarning(
                string.Format("{0} => Getting OnDrag(*) for inactive touch ID {1}",
                name, thisTouchID)
            );
        }
    }
}
