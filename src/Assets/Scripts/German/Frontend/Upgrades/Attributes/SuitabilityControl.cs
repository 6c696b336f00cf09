/*
 * Shows which track types a suitability flag set covers by highlighting one child control per
 * type. When the outline is clicked, it asks the crew chief popup for the info text covering the
 * whole set.
 */
using UnityEngine;

public class SuitabilityControl : MonoBehaviour
{
    /// <summary>
    /// Hidden from the inspector and set from code; call SyncChildren afterwards to update the
    /// controls.
    /// </summary>
    [HideInInspector] public TrackType suitability;

    public OwnerCrewChiefPopup crewChiefPopup;

    public SuitabilityTrackType roadControl;
    public SuitabilityTrackType plateControl;
    public SuitabilityTrackType speedwayControl;
    public SuitabilityTrackType shortControlControl;
    public SuitabilityTrackType intermediateControl;

    void SyncTrackType(SuitabilityTrackType control, TrackType trackType)
    {
        if (control != null)
        {
            control.trackType = trackType;
            // A control is highlighted only when every bit of its track type is present in the
            // set. For example, a set of Road and Short highlights just those two controls.
            control.highlighted = (suitability & trackType) == trackType;
            control.SyncChildren();
        }
    }

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        SyncTrackType(roadControl, TrackType.Road);
        SyncTrackType(plateControl, TrackType.Plate);
        SyncTrackType(speedwayControl, TrackType.Speedway);
        SyncTrackType(shortControlControl, TrackType.Short);
        SyncTrackType(intermediateControl, TrackType.Intermediate);
    }

    void OnOutlineClick()
    {
        if (crewChiefPopup != null)
        {
            // Passed with the PreTranslated option, unlike the single-type click in
            // SuitabilityTrackType.
            crewChiefPopup.TriggerWithLines(TrackTypeHelper.InfoTextForTrackType(suitability), OwnerCrewChiefPopup.TriggerOptions.PreTranslated);
        }
    }
}
