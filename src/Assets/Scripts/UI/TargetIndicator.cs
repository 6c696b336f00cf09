/*
 * Shows the player's target finishing place and starting place only during a race's start event.
 * Awake hides the widgets, and Update polls the race simulation every frame. The enabled flag on
 * targetLabel serves as the "currently shown" marker.
 */
using UnityEngine;

public class TargetIndicator : MonoBehaviour {

	int targetPosition;
	int currentPosition;
	public UILabel targetLabel;
	public UILabel startLabel;
	public UISlicedSprite background;
	public string baseTargetText;
	public string basePositionText;
	
	void setTarget(int newTarget)
	{
		// The label is rewritten only when the value changes; the text is the localized prefix
		// followed by the number.
		if(newTarget != targetPosition)
		{
			targetPosition = newTarget;
			targetLabel.text = StringDB.Get(baseTargetText) + newTarget;
		}
	}
	
	void setPosition(int newPosition)
	{
		if(newPosition != currentPosition)
		{
			currentPosition = newPosition;
			startLabel.text = StringDB.Get(basePositionText) + newPosition;
		}
	}
	
	void Awake () 
	{
		targetLabel.enabled = false;
		background.enabled = false;
		startLabel.enabled = false;
	}

	void Update () 
	{
		RaceSimulation simulation = RaceSimulation.S_Instance();
		if(simulation != null)
		{
			if(simulation.inStartEvent)
			{
				if(!targetLabel.enabled)
				{
					DebugOut.Log("Enabling label");
					ExpectedPlacingHelper expected = new ExpectedPlacingHelper(simulation.DriverMan);
					// The expected placing and racePosition are treated as zero-based and shown
					// one-based, so position 0 displays as 1.
					setTarget(expected.CurrentExpectedPosition + 1);
					targetLabel.gameObject.SetActive(true);
					targetLabel.enabled = true;
					
					setPosition(simulation.DriverMan.PlayerDriver.racePosition + 1);
					startLabel.enabled = true;
					background.gameObject.SetActive(true);
					background.enabled = true;
				}
			}
			else
			{
				// The three widgets are hidden once on leaving the start event; the flag check
				// stops the hiding and logging from repeating each frame.
				if(targetLabel.enabled)
				{
					DebugOut.Log("disabling for wrong phase");
					targetLabel.enabled = false;
					background.enabled = false;
					startLabel.enabled = false;
				}
			}
				
		}
		else if(targetLabel.enabled)
		{
			DebugOut.Log("disabling for no race sim.");
			targetLabel.enabled = false;
			background.enabled = false;
			startLabel.enabled = false;
		}
	}
}
