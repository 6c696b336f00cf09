/*
 * Places this object on the overview map at a lap fraction, or along a pit lane when pitLane is 0
 * or more, and colours its sprite by pit lane.
 */
using UnityEngine;

public class OverviewMapTestLayoutPosition : MonoBehaviour {
	
	public OverviewMapPositioner positioner;
	public float proportion;
	public int pitLane = -1;
	public UISprite sprite;
	
	public void SyncChildren () {
		if (positioner != null) {
			if (pitLane < 0) {
				transform.localPosition = positioner.PositionForLapProportion(proportion);
			}
			else {
				transform.localPosition = positioner.PositionForPitLaneProportion(pitLane, proportion);
			}
		}
		
		if (sprite != null) {
			switch (pitLane) {
			case -1:
			// Any lane other than 0 or 1 ends up here and shows white.
			default:
				sprite.spriteName = "block_white";
				break;
			case 0:
				sprite.spriteName = "block_green";
				break;
			case 1:
				sprite.spriteName = "block_blue";
				break;
			}
		}
	}
}
