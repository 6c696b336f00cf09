/*
 * Displays one team's logo and a backdrop sprite that reflects whether the panel is selected.
 * Clicks are forwarded to the nearest parent TeamSelectMenu. Logo textures are unloaded from
 * memory whenever they are replaced or cleared.
 */
using UnityEngine;

public class TeamSelectPanel : MonoBehaviour 
{
	public TeamDetails teamDetails;
	
	public UITexture logo;
	public bool selected;
	public UISlicedSprite backdrop;
	public string normalBackdropSprite = "flat_grey_box";
	public string selectedBackdropSprite = "flat_grey_box_red";
	
	void SwapInTextureResource( UITexture control, Texture2D newAsset)
	{
		Texture oldAsset = control.mainTexture;
		// The old texture is unloaded only when it is actually replaced and not null; assigning
		// the same texture again keeps it.
		if (control.mainTexture != newAsset)
		{
			control.mainTexture = newAsset;
			if (oldAsset != null)
			{
				Resources.UnloadAsset(oldAsset);
			}
		}
	}
	
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		if(logo != null)
			SwapInTextureResource(logo, teamDetails.Logo);
		if(backdrop != null)
			backdrop.spriteName = selected ? selectedBackdropSprite : normalBackdropSprite;
	}
	
	public void Unload()
	{
		if(logo != null)
		{
			Texture toUnload = logo.mainTexture;
			// The reference is cleared before unloading, so the widget never points at an unloaded
			// texture.
			logo.mainTexture = null;
			Resources.UnloadAsset(toUnload);
		}
	}
	
	void SyncEdge(UISlicedSprite edge)
	{
		if(edge != null)
		{
			if(selected)
				edge.spriteName = "Panel_backdrop_edge_hl";
			else
				edge.spriteName = "Panel_backdrop_edge";
		}
	}
	
	void OnTeamPanelClick()
	{
		TeamSelectMenu teamSelectMenu = IterationTools.FindComponentInParents<TeamSelectMenu>(gameObject);
		if(teamSelectMenu != null)
		{
			teamSelectMenu.OnTeamSelectPanelClick(this);
		}
	}
}
