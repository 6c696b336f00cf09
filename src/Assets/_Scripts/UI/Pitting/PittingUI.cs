/*
 * Runs a timed pit-stop readout. After ShowUI enables the widgets, a delay of preTimerLength
 * passes. The label then counts from 0 up to the target time over timerLength, holds the target
 * for holdLength, and the widgets are hidden. Each of the three timers is -1 when idle, and Update
 * hands over from one timer to the next.
 */
using UnityEngine;

public class PittingUI : MonoBehaviour 
{
    public UILabel timerLabel = null;

	public float preTimerLength = 1.5f;
	public float timerLength = 5f;
	public float holdLength = 1f;

	float preTimeRunning = -1;
	float timeRunning = -1;
	float timeHolding = -1;

	float targetTime = 0;

	public UIWidget[] widgets = null;

    public void ShowUI(float _targetTime)
    {
		targetTime = _targetTime;

		preTimeRunning = 0;
		timeRunning = -1;
		timeHolding = -1;

		timerLabel.text = string.Empty;

		EnableControls(true);
    }

	void EnableControls(bool enable)
	{
		foreach (UIWidget widget in widgets)
		{
			widget.enabled = enable;
		}
	}

	public void HideUI()
	{
		EnableControls(false);
	}

	void Update()
	{
		bool syncChildren = false;

		if (preTimeRunning >= 0)
		{
			preTimeRunning += Time.deltaTime;

			if (preTimeRunning > preTimerLength)
			{
				preTimeRunning = -1;
				// The block below sees timeRunning at 0 on this same frame and adds this frame's
				// delta straight away.
				timeRunning = 0;
			}
		}

		if (timeRunning >= 0)
		{
			syncChildren = true;
			timeRunning += Time.deltaTime;
			if (timeRunning > timerLength)
			{
				timeHolding = 0;
				timeRunning = -1;
			}
		}
		else if (timeHolding >= 0)
		{
			syncChildren = true;
			timeHolding += Time.deltaTime;
			if (timeHolding > holdLength)
			{
				timeHolding = -1;
				timeRunning = -1;
				HideUI();
			}
		}

		if (syncChildren)
			SyncChildren();
	}

	public static string FormattedTime(float timeValue)
	{
		int minute = Mathf.FloorToInt(timeValue);
		int second = Mathf.FloorToInt(timeValue%1f * 100f);
		// The whole part fills the middle field and the first two decimals fill the last one; for
		// example, 3.456 gives 3 and 45, shown as "00:03.45".
		return string.Format("00:{0:00}.{1:00}", minute, second);
	}

	public void SyncChildren()
	{
		if (timerLabel != null)
		{
			float t = 0;

			if (timeRunning >= 0)
			{
				// Fraction of the count that has elapsed; for example, 2.5 of 5 gives 0.5, so the
				// label shows half the target time.
				t = timeRunning / timerLength;
			}
			else if (timeHolding >= 0)
			{
				t = 1;
			}

			float time = Mathf.Lerp(0, targetTime, t);
			timerLabel.text = FormattedTime(time);
		}
	}
}
