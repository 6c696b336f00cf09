using UnityEngine;

public class MenuTestDriver : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	void OnTestButton1Pressed()
	{
		DebugOut.Log( "OnTestButton1Pressed" );
	}
	
	void OnTestButton2Pressed()
	{
		DebugOut.Log( "OnTestButton2Pressed" );
	}
}
