/*
 * Mirrors one localised string onto a regular label and a glow label, each with its own optional
 * font and colour. Every change goes through SyncLabels, which is reached from SetGlowColour or
 * from the Sync Children context-menu entry.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Glow Label")]
public class GlowLabel : MonoBehaviour 
{
	public UILabel				regularLabel;
	public UILabel				glowLabel;
	public string				text;
	public UIFont				regularFont;
	public UIFont				glowFont;
	public Color				labelColour = Color.white;
	public Color				glowColour = Color.white;
	public int					fontWidth = -1;
	public int					fontHeight = -1;
	
	public void SetGlowColour( Color newColour )
	{
		glowColour = newColour;
		SyncLabels();
	}
	
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		SyncLabels();
	}
	
	private void SyncLabels()
	{
		regularLabel.text = StringDB.Get( text );
		glowLabel.text = StringDB.Get( text );
		
		if( regularFont != null )
		{
			regularLabel.font = regularFont;
		}
		if( glowFont != null )
		{
			glowLabel.font = glowFont;
		}
		
		// Both sizes must be positive, so the default of -1 leaves each label's existing scale
		// untouched.
		if( fontWidth > 0  &&  fontHeight > 0 )
		{
			regularLabel.transform.localScale = new Vector3( fontWidth, fontHeight, 1.0f );
			glowLabel.transform.localScale = new Vector3( fontWidth, fontHeight, 1.0f );
		}
		
		regularLabel.color = labelColour;
		glowLabel.color = glowColour;
	}
}
