/*
 * Debug screen that loads a profiling scene when shown; its on-screen Back button reloads the race
 * shop scene and returns to the main screen.
 */
using UnityEngine;

public class ProfilingScreen : BasicScreen
{
	public BackgroundLevelManager backgroundLevelManager;
	public string profilingSceneName = "ProfilingScene";
	public string raceShopSceneName = "RaceShop";
	
	protected override void OnBecameActive()
	{
		backgroundLevelManager.LoadLevel(profilingSceneName);
	}
	
	public override void OnBackButton()
	{
		backgroundLevelManager.LoadLevel(raceShopSceneName);
		this.FrontEnd.ChangeScreen("main");
	}

	public void OnGUI()
	{
		// A full-height column at the left edge holds the button, with its sizes passed through
		// DebugUIHelper.ScaledValue.
		GUILayout.BeginArea(new Rect(0, 0, DebugUIHelper.ScaledValue(360), Screen.height));
		if (GUILayout.Button("Back", GUILayout.Width(DebugUIHelper.ScaledValue(240)), GUILayout.Height(DebugUIHelper.ScaledValue(50))))
		{
			OnBackButton();
		}
		GUILayout.EndArea();
	}
}
