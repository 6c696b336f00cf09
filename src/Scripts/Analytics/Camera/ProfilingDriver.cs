/*
 * Provides an on-screen debug panel for profiling. Each frame it restarts any camera sequence that
 * has finished, so playback keeps looping. A column of buttons flips groups of assigned scene
 * objects on or off, so their cost can be compared with and without them.
 */
using UnityEngine;

public class ProfilingDriver : MonoBehaviour 
{
	public CameraSwitcher[] Sequences;
	public GameObject[]    Cars;
	public GameObject[]    Tracks;
	public GameObject[]    Lights;
	public GameObject[]	   UIs;
	public GameObject[]	   crowds;
	
	// Use this for initialization
	void Start () 
	{	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Checking every frame means a finished sequence restarts on the next frame after it ends.
		foreach(CameraSwitcher cs in Sequences)
		{
			if (cs.IsFinished)
			{
				cs.ResetPlayback();
			}		
		}
	}
	
	/// <summary>
	/// Camera playback restarts before the cars flip, so each sequence runs from its start with the
	/// new car state.
	/// </summary>
	void ToggleCars()
	{
		foreach(CameraSwitcher cs in Sequences)
		{
			cs.ResetPlayback();
		}
		
		foreach(GameObject go in Cars)
		{
			// Each object inverts its own state, so a group whose members start in mixed states
			// stays mixed rather than being forced all on or all off.
			go.SetActive(!go.activeSelf);
		}
	}
	
	void ToggleTrack()
	{
		foreach(GameObject go in Tracks)
		{
			go.SetActive(!go.activeSelf);
		}
	}
	
	void ToggleLighting()
	{
		foreach(GameObject go in Lights)
		{
			go.SetActive(!go.activeSelf);
		}
	}
	
	void ToggleUI()
	{
		foreach(GameObject go in UIs)
		{
			go.SetActive(!go.activeSelf);
		}
	}
	
	void ToggleCrowd()
	{
		foreach(GameObject go in crowds)
		{
			go.SetActive(!go.activeSelf);
		}
	}
	
	void OnGUI()
	{
		GUILayoutOption[] width = { GUILayout.Width( DebugUIHelper.ScaledValue(240) ), GUILayout.Height( DebugUIHelper.ScaledValue(60) ) };
		// The column is anchored to the right edge and spans the full screen height, using the
		// same scaled width as the buttons.
		GUILayout.BeginArea( new Rect(Screen.width - DebugUIHelper.ScaledValue(240), 0f, DebugUIHelper.ScaledValue(240), Screen.height));
		// The flexible spaces before and after the buttons centre them vertically in the column.
		GUILayout.FlexibleSpace();
		if (GUILayout.Button( "Toggle Cars", width ) )
		{
			ToggleCars();
		}
		
		if (GUILayout.Button( "Toggle Track", width ) )
		{
			ToggleTrack();
		}
		
		if (GUILayout.Button( "Toggle UI", width ) )
		{
			ToggleUI();
		}
		
		if (GUILayout.Button( "Toggle Crowd", width ) )
		{
			ToggleCrowd();
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndArea();
		
	}
}
