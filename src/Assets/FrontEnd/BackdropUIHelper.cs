/*
 * Each frame, sets the backdrop's horizontal scale to the extended width on ultra-wide screens and
 * to the standard width otherwise. The transform is only written when the current scale differs
 * from the target.
 */
using UnityEngine;

public class BackdropUIHelper : MonoBehaviour 
{
	public UIPanel backdropPanel;
	public UITexture backdrop;
	public float standardWidth = 1382;
	public float extendedWidth = 1426; 
	
	void Update()
	{
		if (backdrop != null)
		{
			float currentWidth = backdrop.transform.localScale.x;
			float desiredWidth;
			if (ScreenSizeIdentifier.Aspect == ScreenSizeIdentifier.ScreenAspect.UltraWide)
			{
				desiredWidth = extendedWidth;
			}
			else
			{
				desiredWidth = standardWidth;
			}
			
			if (!Mathf.Approximately(currentWidth, desiredWidth))
			{
				if (backdropPanel != null)
				{
					// The panel's static-widget flag is cleared around the scale change and then
					// set again. If no panel is assigned, the scale is still applied.
					backdropPanel.widgetsAreStatic = false;
				}
				
				backdrop.transform.localScale = new Vector3(desiredWidth, backdrop.transform.localScale.y, backdrop.transform.localScale.z); 
				
				if (backdropPanel != null)
				{
					backdropPanel.widgetsAreStatic = true;
				}
			}
		}	
	}
}
