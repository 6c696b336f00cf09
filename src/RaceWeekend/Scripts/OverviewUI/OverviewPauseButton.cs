/*
 * Each frame shows the paused icon while the overview is paused or the simulator is in a skippable
 * event, and the normal icon otherwise. Clicks are passed to the overview.
 */
using UnityEngine;

public class OverviewPauseButton : MonoBehaviour
{
	public OverviewUI overviewUI;
	public UISprite icon;
	
	public string pausedIconSprite;
	public string normalIconSprite;
	
	void Update () {
		SyncChildren();
	}
	
	void SyncChildren () {
		if (overviewUI != null && icon != null) {
			string newIconSprite = (overviewUI.Paused || overviewUI.simulator.InSkippableEvent) ? pausedIconSprite : normalIconSprite;
			
			// Runs every frame, so the sprite is reset and resized only when the name actually
			// changes.
			if (!icon.spriteName.Equals(newIconSprite)) {
				icon.spriteName = newIconSprite;
				icon.MakePixelPerfect();
			}
		}
	}
	
	void OnClick()
	{
		if (overviewUI != null)
			overviewUI.OnPauseButtonClick();
	}
}
