/*
 * Shows one qualifying stage's label and backdrop. With no feedback it shows the numbered stage
 * name; otherwise it shows the feedback text and a passed or failed backdrop chosen by success.
 */
using System;
using UnityEngine;

public class TuningStageIndicator : MonoBehaviour
{
	public int stageIndex;
	public FeedbackLabel.Feedback feedback;
	public bool success;


	public UILabel label;
	public UISlicedSprite backdrop;
	[ContextMenu("Setup")]
	public void Setup()
	{
		if (label == null)
		{
			label = IterationTools.FindComponentInChildren<UILabel>(gameObject);
		}
		if (backdrop == null)
		{
			backdrop = IterationTools.FindComponentInChildren<UISlicedSprite>(gameObject);
		}
	}

	private String StageName {
		get {
			// stageIndex is zero-based; index 0 shows as stage 1.
			return StringDB.Get("QUALIFYING_STAGE_INCOMPLETE").Replace("%STAGE_NUMBER%", (stageIndex + 1).ToString());
		}
	}

	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{
		if (label != null)
		{
			if (feedback == FeedbackLabel.Feedback.Null)
			{
				label.text = StageName;
			}
			else
			{
				label.text = FeedbackLabel.TextForFeedback(feedback);
			}
		}

		if (backdrop != null)
		{
			if (feedback == FeedbackLabel.Feedback.Null)
			{
				backdrop.spriteName = "Backdrop_stage";
			}
			else if (success)
			{
				backdrop.spriteName = "Backdrop_passed";
			}
			else
			{
				backdrop.spriteName = "Backdrop_failed";
			}
		}
	}
} 
