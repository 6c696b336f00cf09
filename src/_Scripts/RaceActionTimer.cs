/*
 * Drives an on-screen countdown label. SetTimeRemaining stores the time and refreshes the text,
 * and Update makes the label flash between red and white once less than two seconds remain.
 * MoveToPlacer resizes and repositions the label and resets the flash state for the next
 * countdown. StartGetReady and StartGo replace the number with localized strings.
 */
using System;
using UnityEngine;

public class RaceActionTimer : MonoBehaviour
{
	public UILabel label;
	public float timeRemaining;
	public int countDownFrom;
	private float labelScale;
	private bool m_shouldBeRed;
	private readonly float m_timerFlashLength;
	private float m_timerFlashTime;

	private Color red 		= new Color(255f, 0, 0, 255f);
	private Color white 	= new Color(255f, 255f, 255f, 255f);

	private string lastPresentedNumber;

	public RaceActionTimer()
	{
		this.timeRemaining = -1f;
		this.countDownFrom = 3;
		this.labelScale = 75f;
		this.m_timerFlashLength = 0.3f;
		this.m_shouldBeRed = true;
	}

	public void SetTimeRemaining(float _timeRemaining)
	{
		this.timeRemaining = _timeRemaining;
		this.SyncChildren();
	}

	private void Update()
	{
		// Flashing is skipped while the game is paused (timeScale 0) and runs only while 0 <
		// timeRemaining < 2.
		if ((Time.timeScale != 0f) && (this.label != null) && (this.timeRemaining > 0f) && (this.timeRemaining < 2f))
		{
			// Dividing by timeScale undoes the scaling, so the flash speed stays the same in slow
			// motion.
			this.m_timerFlashTime += Time.deltaTime / Time.timeScale;
			if (this.m_timerFlashTime >= this.m_timerFlashLength)
			{
				// With a 0.3 s flash length, the colour flips about three times a second.
				this.m_shouldBeRed = !this.m_shouldBeRed;
				this.m_timerFlashTime = 0f;
				if (this.m_shouldBeRed)
				{
					this.label.color = red;
				}
				else
				{
					this.label.color = white;
				}
			}
		}
	}

	public void MoveToPlacer(Transform placer)
	{
		if (this.label != null)
		{
			this.label.transform.localScale = new Vector3(this.labelScale, this.labelScale, 1f);
			this.label.color = white;
			if (placer != null)
			{
				this.label.transform.localPosition = placer.localPosition;
			}
		}
		// After this the label keeps its last text, but timeRemaining of -1 makes CurrentLabel
		// empty.
		this.m_timerFlashTime = 0f;
		this.m_shouldBeRed = true;
		this.timeRemaining = -1f;
	}

	private string CurrentLabel
	{
		get
		{
			// Zero or negative time shows an empty label; otherwise two decimals, so 1.5 becomes
			// "1.50".
			if (timeRemaining <= 0)
			{
				return string.Empty;
			}
			return timeRemaining.ToString("n2");
		}
	}

	public void StartGetReady()
	{
		label.text = StringDB.Get("INTERACTION_GETREADY");
	}

	public void StartGo()
	{
		label.text = StringDB.Get("INTERACTION_GO");
	}

	[ContextMenu("Sync Children")]
	private void SyncChildren()
	{
		if (label != null)
		{
			bool needToUpdateNumber = false;
			// The label is rewritten only on the first sync or when the formatted text changes.
			if (lastPresentedNumber != null)
			{
				if (!CurrentLabel.Equals(lastPresentedNumber))
				{
					needToUpdateNumber = true;
				}
			}
			else
			{
				needToUpdateNumber = true;
			}
			if (needToUpdateNumber)
			{
				label.text = CurrentLabel;
				lastPresentedNumber = CurrentLabel;
			}
		}
	}
}
