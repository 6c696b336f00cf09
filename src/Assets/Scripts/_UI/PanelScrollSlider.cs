/*
 * Each frame, moves a slider thumb along its groove to mirror the horizontal clip position of a
 * draggable panel's UIPanel.
 */
using UnityEngine;

public class PanelScrollSlider : MonoBehaviour 
{	
	public UIDraggablePanel draggablePanel;
	public UISprite sliderThumb;
	public UISprite sliderGroove;
	UIPanel contentsPanel;
	
	// Use this for initialization
	void Start () 
	{
		if (draggablePanel != null)
			contentsPanel = draggablePanel.gameObject.GetComponent<UIPanel>();	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (sliderGroove != null && sliderThumb != null && contentsPanel != null)
		{
			float grooveScaleX = sliderGroove.transform.localScale.x;	// Sliced sliders don't work with _halfScaleTransforms
			// The thumb position is read as a fraction of the groove's x scale and written back
			// the same way.
			float sliderThumbLocalPositionX = sliderThumb.transform.localPosition.x / grooveScaleX;
			float clipSize = contentsPanel.clipRange.z;
			float leftEdge = contentsPanel.clipRange.x;
			float halfClipSize = clipSize * 0.5f;
			float viewableMid = halfClipSize + leftEdge;
			
			// For example, a clip width of 400 with a left edge of 0 gives a mid of 200 and
			// 200/400 = 0.5; the result is clamped to the range 0 to 1.
			float desiredPosition = Mathf.Clamp01( viewableMid/clipSize );
			
			if (!Mathf.Approximately(sliderThumbLocalPositionX,desiredPosition))
			{
				sliderThumb.transform.localPosition = new Vector3(desiredPosition*grooveScaleX,
					sliderThumb.transform.localPosition.y,sliderThumb.transform.localPosition.z);
			}
		}
	}
}
