/*
 * Shows a waiting message with animated dots, rebuilding the text from StringDB every dotTime
 * seconds.
 */
using UnityEngine;

public class StoreCommunicationPopup : BasicPopup 
{
	public UILabel messageLabel;
	public string communicatingMessage;
	float timeSinceLastDot = 0;
	int dotNumber = 0;
	public float dotTime = 1;
	
	public void Update()
	{
		timeSinceLastDot += Time.deltaTime;
		if (timeSinceLastDot >= dotTime)
		{
			// Subtracting instead of resetting keeps any leftover time, so frame length does not
			// stretch the dot timing.
			timeSinceLastDot -= dotTime;
			dotNumber++;
			// The count cycles 1, 2, 3, 0, which gives zero to three dots after the two StringDB
			// strings.
			dotNumber = dotNumber % 4;
			string newString = StringDB.Get(communicatingMessage);
			newString += " ";
			newString += StringDB.Get("GOOGLE");
			for (int i = 0; i < dotNumber; i++)
			{
				newString += ".";
			}
			messageLabel.text = newString;
		}
	}
	
	override protected void OnBecameActive() 
	{
		base.OnBecameActive();
	}
}
