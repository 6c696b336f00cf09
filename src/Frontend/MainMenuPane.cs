/*
 * Drives one pane of the main menu, whose tint, page label, tap collider and label colours follow
 * the focused and locked flags. OnPaneFocusGained and OnPaneFocusLost set focused and call
 * SyncChildren to restyle the children. OnPaneClicked plays a sound and forwards a configured
 * message to the nearest MainMenuScreen above the pane. The image is loaded from Resources on
 * demand and can be released with Unload.
 */
using UnityEngine;
using System;

public class MainMenuPane : MonoBehaviour {
	public bool focused = false;
	public bool locked = false;
	
	public int paneIndex;
	public int paneCount;
	
	public string onClickedMessage;
	public string onLockedClickMessage;

	public string imageAsset = "FRONTEND_1";
	
	/// <summary>
	/// Loads by name from Resources on each access; the as-cast gives null if the asset is missing
	/// or is not a Texture2D.
	/// </summary>
	private Texture2D Image {
		get { return Resources.Load(imageAsset) as Texture2D; }
	}
	
	public Color focusedTint = Color.white;
	public Color unfocusedTint = Color.gray;
	public Color lockedTint = Color.gray;
	
	public Color lockedLabelColour = new Color(1.0f,1.0f,1.0f,0.5f);
	public Color unlockedLabelColour = Color.white;
	
	public UITexture image;
	public UILabel paneLabel;
	public UISprite backdrop;
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public BoxCollider tapCollider;

	public void SyncChildren()
	{
		LoadImage();

		// Locked overrides focus: a locked pane gets lockedTint whether or not it is focused.
		Color tint = focused ? focusedTint : unfocusedTint;
		if(locked){
			tint = lockedTint;
		}

		if(image!=null){
			image.color = tint;
		}
		
		if(backdrop!=null){
			backdrop.color = tint;
		}
		
		if(tapCollider != null)
		{
			// Only the focused pane takes taps. Its UIButtonColor components get the tint as their
			// default colour, so their colour effects settle back to it.
			tapCollider.enabled = focused;
			
			UIButtonColor[] buttons = tapCollider.gameObject.GetComponents<UIButtonColor>();
			foreach(UIButtonColor button in buttons)
			{
				button.defaultColor = tint;
			}
		}
		
		if(paneLabel != null)
		{
			paneLabel.enabled = focused;
			// Shows a 1-based position: paneIndex 0 with paneCount 4 reads "1/4".
			paneLabel.text = String.Format("{0}/{1}",paneIndex+1,paneCount);
		}
		
		if(titleLabel != null)
		{
			titleLabel.color = locked ? lockedLabelColour : unlockedLabelColour;
		}
		
		if(subtitleLabel != null)
		{
			subtitleLabel.color = locked ? lockedLabelColour : unlockedLabelColour;
		}
	}

	[ContextMenu("Load Image")]
	void LoadImage ()
	{
		if (image != null) {
			EditorHelper.RecordObject(image, "MainMenuPane.LoadImage");
			// Loads only when no texture is set, so repeated SyncChildren calls don't reload it.
			if (image.mainTexture == null) {
				image.mainTexture = Image;
				EditorHelper.SetDirty(image);
			}
		
		}
	}

	[ContextMenu("Unload Image")]
	public void Unload ()
	{
		
		if (image != null) {
			// The reference is kept so the texture can still be unloaded after the UITexture is
			// cleared.
			Texture tex = image.mainTexture;
			EditorHelper.RecordObject(image, "MainMenuPane.UnloadImage");
			image.mainTexture = null;
			
			EditorHelper.SetDirty(image);

			Resources.UnloadAsset(tex);
		}
	}
	
	private void OnPaneFocusGained()
	{
		focused = true;
		SyncChildren();
	}
	
	private void OnPaneFocusLost()
	{
		focused = false;
		SyncChildren();
	}
	
	private void OnPaneClicked()
	{
		MainMenuScreen screen = IterationTools.FindComponentInParents<MainMenuScreen>(gameObject);
		// A locked pane plays the error sound and sends onLockedClickMessage. An empty message
		// name skips sending, but the sound still plays.
		if(locked){
			AudioController.PlayEvent("SFX_ERROR");
			if(screen != null && !string.IsNullOrEmpty(onLockedClickMessage))
			{
				screen.SendMessage(onLockedClickMessage);
			}
		}else{
			AudioController.PlayEvent("SFX_SELECT");
			if(screen != null && !string.IsNullOrEmpty(onClickedMessage))
			{
				screen.SendMessage(onClickedMessage);
			}		
		}
	}
}
