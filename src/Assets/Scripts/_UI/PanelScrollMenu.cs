/*
 * Scrolls a draggable panel so that a chosen direct child sits at the centre of the panel's clip
 * area, then calls UICenterOnChild to recenter.
 */
using UnityEngine;

public class PanelScrollMenu : MonoBehaviour 
{
	public UIDraggablePanel contentPanel;
	public UICenterOnChild centerOnChild;
		
	/// centers the scrolled panes viewable window around a given child gameobject
  	public void CenterOnChild(GameObject child)
  	{
    	for (int i = 0; i < contentPanel.transform.childCount; i++)
    	{
			// Only a direct child is centred; any other object leaves the panel unchanged.
			if (contentPanel.transform.GetChild(i) == child.transform)
			{
				DebugOut.Log(string.Format("Centering on {0}, moving to {1}",child.name,child.transform.position));
				Vector4 clipRange = contentPanel.panel.clipRange;
    			Transform panelTransform = contentPanel.panel.cachedTransform;
				    
				// The clip centre is offset from the panel position by clipRange x,y, and that
				// point is then moved into world space.
				Vector3 localPoint = panelTransform.localPosition;
				localPoint.x += clipRange.x;
				localPoint.y += clipRange.y;
				localPoint = panelTransform.parent.TransformPoint(localPoint);
				contentPanel.currentMomentum = Vector3.zero;
				
				Transform thisChild = child.transform;
				Vector3 viewableCenter = panelTransform.InverseTransformPoint(thisChild.position);
				Vector3 currentCenter = panelTransform.InverseTransformPoint(localPoint);
				// Axes the panel cannot scroll, those with a scale of 0, get no offset.
				Vector3 panelCenterPositionDelta = viewableCenter-currentCenter;
				if (contentPanel.scale.x == 0) { panelCenterPositionDelta.x = 0f; }
				if (contentPanel.scale.y == 0) { panelCenterPositionDelta.y = 0f; }
				if (contentPanel.scale.z == 0) { panelCenterPositionDelta.z = 0f; }
				DebugOut.Log(string.Format("Calculated final position = {0} from {1}",panelTransform.localPosition-panelCenterPositionDelta,contentPanel.panel.transform.localPosition));
				// The panel moves by minus the delta while the clip moves by plus it, so the
				// content shifts but the visible window stays put on screen.
				contentPanel.panel.transform.localPosition = panelTransform.localPosition-panelCenterPositionDelta;
				
				Vector4 panelClip = contentPanel.panel.clipRange;
				panelClip.x += panelCenterPositionDelta.x;
				panelClip.y += panelCenterPositionDelta.y;
				contentPanel.panel.clipRange = panelClip;
				
				centerOnChild.Recenter();
			}
	    }
  	}
}
