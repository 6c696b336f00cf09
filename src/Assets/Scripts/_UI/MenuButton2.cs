/*
 * Keeps a menu button's child widgets (backdrop sprite, label, icon, click sound and message
 * forwarding) in step with the settings on this component. SyncChildren runs at Start and from the
 * inspector context menu, and calls SyncAudio, SyncLabels and SyncBackdrop in turn. Each step
 * writes a child value only when it differs, then marks that child dirty through EditorHelper. The
 * locked flag chooses between normal and locked sprites, colours and sounds throughout.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Menu Button")]
public class MenuButton2 : MonoBehaviour 
{
	public string				labelText;
	/// <summary>
	/// Applied as the backdrop's local x scale, so it sets the button's width.
	/// </summary>
	public int					width;
	/// <summary>
	/// The backdrop gets this depth, and the label and icon get depth + 1 so they draw above it.
	/// For example, depth 1 gives the backdrop 1 and the label and icon 2.
	/// </summary>
	public int					depth = 1;
	public bool					locked;
	public GameObject			target;
	public string				functionName;
	public UIButtonMessage.Trigger	trigger;
	public bool					includeChildren;
	
	public UISlicedSprite		backdrop;
	public UILabel				label;
	public UISprite				icon;
	public MenuButtonFlasher	flasher;
	/// <summary>
	/// Fetched from the backdrop on the first SyncBackdrop call and reused after that.
	/// </summary>
	private UIImageButton       imageButton;
	
	public string				normalBackdropSprite = "BAR_RED";
	public string				lockedBackdropSprite = "BAR_GREY";
	public string				pressedBackdropSprite = "BAR_WHITE";
			
	public Color				normalLabelColour = Color.white;
	public Color				lockedLabelColour = Color.grey;
	
	public Color				normalIconColour = Color.white;
	/// <summary>
	/// Alpha of one third dims a locked icon but keeps its colour.
	/// </summary>
	public Color				lockedIconColour = new Color( 1.0f, 1.0f, 1.0f, 0.33333334f );
	
	public UIButtonSound.UIBUTTONSOUND	m_userInterfaceClickSound = UIButtonSound.UIBUTTONSOUND.SFX_SELECT;		//! Sound to play when this button is clicked/tapped
	public UIButtonSound.UIBUTTONSOUND	m_userInterfaceLockedSound = UIButtonSound.UIBUTTONSOUND.SFX_ERROR;
			
	void Start()
	{
		SyncChildren();
		
		// Runs only outside final builds, after SyncChildren. It warns when the flasher was not
		// assigned but is found on this object.
		if (!Game.finalBuild && flasher == null) 
		{
			flasher = gameObject.GetComponent<MenuButtonFlasher>();
			if (flasher != null) 
			{
				DebugOut.LogWarning("Having to find a menu-button flasher at runtime: " + DebugUIHelper.ScenePath(this));
			}
		}
	}
	
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		// The undo is registered before any child changes, so the sync it records can be reverted.
		EditorHelper.RegisterCompleteObjectUndo(this, this.GetType() + ".SyncChildren");
		SyncAudio();
		SyncLabels();
		SyncBackdrop();
	}
	
	private void SyncAudio()
	{		
		if( backdrop != null )
		{
			UIButtonSound buttonSound = backdrop.gameObject.GetComponent<UIButtonSound>();
			if( buttonSound != null )
			{
				// A locked button plays the error sound instead of the select sound when pressed.
				UIButtonSound.UIBUTTONSOUND clickThisSound = (locked == true ? m_userInterfaceLockedSound : m_userInterfaceClickSound);
				
				if( buttonSound.m_userInterfaceButtonSound != clickThisSound )
				{
					buttonSound.m_userInterfaceButtonSound = clickThisSound; 
					EditorHelper.SetDirty(buttonSound);
				}
			}
		}
	}
	
	private void SyncBackdrop()
	{
		if( backdrop != null )
		{
			if( backdrop.depth != depth )
			{
				backdrop.depth = depth;
				EditorHelper.SetDirty(backdrop);
			}
			
			// Approximately avoids rewriting and dirtying the transform over float rounding.
			if( !Mathf.Approximately( backdrop.transform.localScale.x, (float) width ) )
			{
				backdrop.transform.localScale = new Vector3( width, backdrop.transform.localScale.y, backdrop.transform.localScale.z );
				EditorHelper.SetDirty(backdrop.transform);
			}			
			
			string spriteName = locked ? lockedBackdropSprite : normalBackdropSprite;
			if( !backdrop.spriteName.Equals( spriteName ) )
			{
				backdrop.spriteName = spriteName;
				EditorHelper.SetDirty(backdrop);
			}
			
			if( imageButton == null )
			{
				imageButton = backdrop.gameObject.GetComponent<UIImageButton>();
			}
			
			if( imageButton != null )
			{
				// The normal sprite follows the locked state, so the image button restores the
				// same sprite that SyncBackdrop set. Hover and pressed share the pressed sprite.
				imageButton.normalSprite = spriteName;
				imageButton.hoverSprite = pressedBackdropSprite;
				imageButton.pressedSprite = pressedBackdropSprite;
				EditorHelper.SetDirty(imageButton);
			}
			
			UIButtonMessage buttonMessage = backdrop.gameObject.GetComponent<UIButtonMessage>();
			if( buttonMessage != null )
			{
				// These are copied on every sync, so the backdrop's message always matches this
				// component's target and trigger.
				buttonMessage.target = target;
				buttonMessage.functionName = functionName;
				buttonMessage.trigger = trigger;
				buttonMessage.includeChildren = includeChildren;
				
				EditorHelper.SetDirty( buttonMessage );
			}
		}
	}
	
	private void SyncLabels()
	{
		if( label != null )
		{
			if( label.depth != depth + 1 )
			{
				label.depth = depth + 1;			
				EditorHelper.SetDirty(label);
			}
			
			string labelString = StringDB.Get( labelText );
			if( labelText != null )
			{
				if( label.text == null || !label.text.Equals( labelString ) )
				{
					// Flags the label as holding already-localised text before the StringDB result
					// is assigned.
					label.mPreLocalised = true;
					label.text = labelString;
					EditorHelper.SetDirty(label);
				}
			}
			
			Color labelColour = locked ? lockedLabelColour : normalLabelColour;
			if( label.color != labelColour )
			{
				label.color = labelColour;
				EditorHelper.SetDirty(label);
			}
		}
		
		if( icon != null )
		{
			if( icon.depth != depth + 1 )
			{
				icon.depth = depth + 1;
				EditorHelper.SetDirty(icon);
			}	
			
			Color iconColour = locked ? lockedIconColour : normalIconColour;
			if( icon.color != iconColour )
			{
				icon.color = iconColour;
				EditorHelper.SetDirty(icon);
			}
		}
	}
}
