/*
 * Switches a bar between its highlighted and normal looks: the bar sprite, the highlight sprites
 * and the label colour all follow highlighted when SyncChildren runs. The highlight sprites show
 * only while the bar is not highlighted.
 */
using UnityEngine;

public class MetallicBar : MonoBehaviour
{
	public bool flashTitle = false;
	public bool highlighted = false;
	public UISlicedSprite metallicBar = null;
	public string highlightedBarSprite = "ScalableBar_red";
	public string normalBarSprite = "bar_scale";
	public UISprite[] highlights = null;
	public UILabel label = null;
	public Color highlightedTextColour = Color.white;
	public Color normalTextColour = ColourHelper.standardDark;

	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{
		if(metallicBar != null)
		{
			metallicBar.spriteName = highlighted ? highlightedBarSprite : normalBarSprite;
		}
		
		foreach(UISprite sprite in highlights)
		{
			sprite.enabled = !highlighted;
		}

		if(label != null)
		{
			Color dst = (highlighted ? highlightedTextColour : normalTextColour);
			label.color = dst;

			// An optional TweenColor on the label flashes it between the current colour and
			// standard red while flashTitle is set.
			TweenColor colors = label.GetComponent<TweenColor>();
			if(colors != null)
			{
				colors.enabled = flashTitle;
				colors.from = dst;
				colors.to = ColourHelper.standardRed;
			}
		}
	}
}
