/*
 * Keeps a panel's logo, backdrop, edge sprites and lock icon in step with its SeasonTeir and its
 * selected and locked flags. Clicks are passed to the TeirSelectMenu found among its parents.
 */
using UnityEngine;

public class TeirSelectPanel : MonoBehaviour 
{
	public SeasonTeir teir;
	
	public UITexture logo;
	public UISprite lockImage;
	public UISlicedSprite backdrop;
	public UISlicedSprite leftEdge;
	public UISlicedSprite rightEdge;
	
	public bool selected;
	public bool locked;
		
	public int ebucksCost
	{
		get
		{
			return teir.ebucksCost;
		}
	}
		
	/// <summary>
	/// Only assigns when the texture differs, then unloads the previous one. Reassigning the same
	/// texture therefore never unloads it while it is shown.
	/// </summary>
	void SwapInTextureResource(UITexture control, Texture2D newAsset)
	{
		Texture oldTexture = control.mainTexture;
		
		if (control.mainTexture != newAsset)
        {
            // Load in the new asset
            control.mainTexture = newAsset;
    
            // If there's an old asset, unload it
            if(oldTexture != null)
            {
                Resources.UnloadAsset(oldTexture);
            }
        }
	}
	
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		if (logo != null)
		{
			SwapInTextureResource(logo, this.teir.logo);
		}
		if (backdrop != null)
		{
			backdrop.spriteName = "Panel_backdrop";
		}
		
		SyncEdge(leftEdge);
		SyncEdge(rightEdge);
		
		if (lockImage)
		{
			lockImage.enabled = locked;
		}
	}
	
    /// <summary>
    /// Clears the logo first, then unloads whatever texture it held.
    /// </summary>
    public void Unload()
	{
		if (logo != null)
		{	
			Texture oldTexture = logo.mainTexture;
			logo.mainTexture = null;
			Resources.UnloadAsset(oldTexture);
		}
	}
	
	void SyncEdge(UISlicedSprite edge)
	{
		if (edge != null)
		{
			// Selected panels get the highlighted edge sprite, and others get the plain edge.
			if (selected)
			{
				edge.spriteName = "Panel_backdrop_edge_hl";
			}
			else
			{
				edge.spriteName = "Panel_backdrop_edge";
			}
		}
	}
	
	#region Interaction stuff
	
	/// <summary>
	/// Nothing happens if no TeirSelectMenu is found in the parents.
	/// </summary>
	void OnTeamPanelClick()
	{
		TeirSelectMenu menu = IterationTools.FindComponentInParents<TeirSelectMenu>(gameObject);
		
		if (menu != null)
		{
			menu.OnTeirSelectPanelClick(this);
		}
	}
	
	#endregion
}
