/*
 * One track-type badge. SyncChildren swaps the backdrop sprite name between the highlighted and
 * normal names. A backdrop click triggers the crew chief popup with the info text for this one
 * track type.
 */
using UnityEngine;

public class SuitabilityTrackType : MonoBehaviour
{
    public bool highlighted;
    public TrackType trackType;

    public OwnerCrewChiefPopup crewChiefPopup;
   
    public UISprite icon;
    public UISlicedSprite backdrop;
    public string normalBackdropSprite = "BarEnd_grey";
    public string highlightedBackdropSprite = "BarEnd_red";
    
    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        if (backdrop != null) backdrop.spriteName = highlighted ? highlightedBackdropSprite : normalBackdropSprite;
    }

    void OnBackdropClick()
    {
        if (crewChiefPopup != null)
        {
            crewChiefPopup.TriggerWithLines(TrackTypeHelper.InfoTextForTrackType(trackType));
        }
    }
}
