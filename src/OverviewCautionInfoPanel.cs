/*
 * Polls a caution event every frame and, only during its PostEvent phase, writes the time
 * remaining to one decimal in a label. Unchanged values skip the text write.
 */
using UnityEngine;

public class OverviewCautionInfoPanel : MonoBehaviour
{
	public RaceEvent activeCautionEvent;
	public UILabel   timer;

	/// <summary>
	/// Starts at -1 so that the first real value is always written.
	/// </summary>
	private float lastDisplayedTimeRemaining = -1f;

	private void Update()
	{
		SyncChildren();
	}

	public void SyncChildren()
	{
		if (activeCautionEvent != null &&
		    activeCautionEvent.CurrentPhase == RaceEvent.Phase.PostEvent &&
		    timer != null) {
			float timeRemaining = activeCautionEvent.TimeRemaining;
			if (!Mathf.Approximately(timeRemaining, lastDisplayedTimeRemaining)) {
				lastDisplayedTimeRemaining = timeRemaining;
				// "N1" gives one decimal place, so 12.34 shows as "12.3".
				timer.text = timeRemaining.ToString("N1");
			}
		}
	}
}
