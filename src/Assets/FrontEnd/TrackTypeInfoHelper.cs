/*
 * Sets a track-type icon and backdrop sprite from TrackTypeHelper lookups for the chosen track
 * type. Clicking the icon shows that type's info text through the crew chief popup, when one is
 * assigned.
 */
using UnityEngine;

public class TrackTypeInfoHelper : MonoBehaviour {
	public TrackType trackType;
	public UISlicedSprite trackTypeBackdrop;
	public UISprite	trackTypeIcon;
	
	public OwnerCrewChiefPopup crewChiefPopup;
	
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		if (trackTypeIcon != null)
		{
			trackTypeIcon.spriteName = TrackTypeHelper.IconForTrackType(this.trackType);
			trackTypeIcon.MakePixelPerfect();
		}
		if (trackTypeBackdrop != null)
		{
			trackTypeBackdrop.spriteName = TrackTypeHelper.BackdropForTrackType(this.trackType);
		}
	}
	
	void OnTrackTypeIconClicked()
	{
		if (crewChiefPopup != null)
		{
			crewChiefPopup.TriggerWithLines( TrackTypeHelper.InfoTextForTrackType(this.trackType) );
		}
	}

}
