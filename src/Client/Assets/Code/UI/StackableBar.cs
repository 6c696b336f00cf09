/*
 * Sets a badge backdrop and label to consecutive draw depths from baseDepth and copies labelText
 * into the label.
 */
using UnityEngine;

public class BadgedButton : MonoBehaviour
{
	public UISprite badgeBackdrop;
	public UILabel badgeLabel;
	
	public string labelText;
	public int baseDepth = 100;
	
	public void SyncChildren()
	{
		if (badgeBackdrop != null)
		{
			badgeBackdrop.depth = baseDepth;
		}
		if (badgeLabel != null)
		{
			badgeLabel.depth = baseDepth + 1;
			badgeLabel.text = labelText;
		}
	}
}
