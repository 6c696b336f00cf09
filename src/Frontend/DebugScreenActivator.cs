using UnityEngine;

public class DebugScreenActivator : MonoBehaviour {

	public FrontEnd frontEnd;

	public BasicScreen screen;
	
	public float delayBeforeActivation = 1.0f;

	// Use this for initialization
	private void Start () {
		if (Game.finalBuild) {
			enabled = false;
		}
		timeRemaining = -1.0f; // Indicate we aren't waiting for the delayed activation.
	}
	
	private float timeRemaining = -1.0f;
	// Update is called once per frame
	private void Update () {
		
		if (timeRemaining >= 0.0f) {
			timeRemaining -= Time.deltaTime;
			
			if (timeRemaining < 0.0f) {
				timeRemaining = -1.0f;
				ActivateDebugScreen();
			}
		}
	}
	
	private void ActivateDebugScreen ()
	{
		if (frontEnd != null && screen != null) {
			frontEnd.ChangeScreen(screen.name);
		}
	}
	
	
	private void OnPress (bool pressed) {
		if (pressed) {
			timeRemaining = delayBeforeActivation;
		}
		else {
			timeRemaining = -1.0f;
		}
	}
}
