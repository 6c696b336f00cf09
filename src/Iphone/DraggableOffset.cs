/*
 * Turns drags of a CameraTapDetector's tracked touch into a rotation of orbitTarget. While a touch
 * is tracked, the applied offset is the committed offset plus the screen delta since the drag
 * began; when tracking ends, that delta is folded into the committed offset. The dirty flag limits
 * writes to localEulerAngles to frames where the drag state changed.
 */
using UnityEngine;

public class DraggableOffset : MonoBehaviour 
{
    public CameraTapDetector cameraTapDetector;
    public Transform orbitTarget;

    private Vector2 offset;
    private Vector2? dragStart;
    private Vector2? currentDragPosition;

    /// <summary>
    /// Starts true so the first Update writes the initial rotation; nothing runs while
    /// cameraTapDetector is null.
    /// </summary>
    private bool dirty = true;
	
	void Update()
	{
        if (cameraTapDetector != null)
        {
            if (cameraTapDetector.TrackingPosition != null)
            {
                if (!Dragging)
                {
                    StartDrag(cameraTapDetector.TrackingPosition.Value);
                }
                else
                {
                    UpdateDrag(cameraTapDetector.TrackingPosition.Value);
                }
            }
            else
            {
                if (Dragging)
                {
                    CommitDrag();
                }
            }

            if (dirty)
            {
                Recalculate();
            }
        }
    }

    void Recalculate()
    {
        dirty = false;
        if (orbitTarget != null)
        {
            // Screen units map one-to-one to degrees: from a zero offset, a drag of (30, -10)
            // gives angles (30, -10, 0), so horizontal movement turns about the X axis.
            orbitTarget.localEulerAngles = new Vector3(CurrentOffset.x,CurrentOffset.y,0);
        }
    }

    bool Dragging
    {
        get
        {
            return (dragStart != null && currentDragPosition != null);
        }
    }

    Vector2? DragDelta
    {
        get
        {
            if (Dragging)
            {
                return (currentDragPosition.GetValueOrDefault() - dragStart.GetValueOrDefault());
            }
            return null;
        }
    }

    Vector2 CurrentOffset
    {
        get
        {
            Vector2? dragDelta = DragDelta;
            if (dragDelta != null)
            {
                return offset + dragDelta.GetValueOrDefault();
            }
            return offset;
        }
    }

    void StartDrag(Vector2 _dragPosition)
    {
        dragStart = currentDragPosition = _dragPosition;
        dirty = true;
    }

    void UpdateDrag(Vector2 _dragPosition)
    {
        currentDragPosition = _dragPosition;
        dirty = true;
    }

    void ResetDrag()
    {
        dragStart = currentDragPosition = null;
        dirty = true;
    }

    void CommitDrag()
    {
        // Folds the current delta into offset before clearing the drag, so the next drag continues
        // from the new angle.
        offset = CurrentOffset;
        ResetDrag();
    }
}
