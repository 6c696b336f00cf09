/*
 * Scrollable purchase popup. InitalisePacks turns a list of packs into prefab items under the
 * scroll pane, each wired back to this carousel. The selected pack drives the shared description
 * label and purchase button, and OnPackPurchased starts that pack's purchase. UnloadPacks frees
 * textures and objects before a rebuild and on back.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurchaseCarousel : BasicPopup
{
	public StoreCommunicationPopup communicatingPopup;

	PurchaseablePack activePack;
	List<PurchaseablePackDisplay> displayPacks;
	
	public UILabel packDescription;
	public MenuButton2 purchaseButton;
	public PanelScrollMenu scrollPane;
	
	public GameObject PackPrefab;
	
	void Start()
	{
		communicatingPopup.gameObject.SetActive(false);
		communicatingPopup.enabled = false; // Needed to make NGUI animations work
	}
	
	public void InitalisePacks(List<PurchaseablePack> packsToShow) 
	{
		UnloadPacks();
		// The first pack is both the default selection and the base for every discount, so the
		// list must not be empty.
		activePack = packsToShow[0];

		displayPacks = new List<PurchaseablePackDisplay>();
		foreach(PurchaseablePack pack in packsToShow)
		{
			pack.SetDiscount(PurchaseablePack.CalculateDiscount(activePack, pack));
			GameObject newPack = Instantiate(PackPrefab) as GameObject;
			newPack.name = pack.packTitle;
			newPack.transform.parent = scrollPane.contentPanel.transform;
			// Copies the parent's scale and position so the new item matches the content panel
			// before the grid repositions it.
			newPack.transform.localScale = newPack.transform.parent.localScale;
			newPack.transform.position = scrollPane.contentPanel.transform.position;
			PurchaseablePackDisplay packDisplay = newPack.GetComponent<PurchaseablePackDisplay>();
			packDisplay.SetPackData(pack);
			packDisplay.carousel = this;
			displayPacks.Add(packDisplay);
		}
		
		scrollPane.GetComponentInChildren<UIGrid>().Reposition();
		
		if (displayPacks.Count > 0) {
			OnPackSelected(displayPacks[0]);
		}
		
	}
	
	public void OnPackSelected (PurchaseablePackDisplay pack)
	{
		activePack = pack.packData;
		packDescription.text = activePack.packDescription;
		purchaseButton.labelText = activePack.GetDisplayPrice();
		purchaseButton.SyncChildren();
		scrollPane.CenterOnChild(pack.gameObject);
	}
	
	void OnPackPurchased ()
	{
		DebugOut.Log("Pack pruchased!");
		// The completion callback is bound to BasicPopup.OnBackButton directly, so the
		// OnBackButton overrides here and in subclasses do not run after a purchase.
		activePack.Purchase(base.OnBackButton);
	}

	void UnloadPacks() 
	{
		if (displayPacks != null) 
		{
			foreach (PurchaseablePackDisplay pack in displayPacks) 
			{
				pack.Unload();
				if (Application.isEditor) {
					EditorHelper.DestroyObjectImmediate(pack.gameObject);
				} else {
					DestroyObject(pack.gameObject);
				}
			}
			
			displayPacks.Clear();
		}
		
		activePack = null;
	}
	
	public override void OnBackButton ()
	{
		base.OnBackButton ();
		UnloadPacks();
		if (communicatingPopup)
		{
			communicatingPopup.enabled = false;
			communicatingPopup.MakeActive(false);
		}
	}
	
	protected void DismissAndShowConnectivityNotification ()
	{
		frontEnd.DismissPopup();
		frontEnd.statusBarUI.DisplayConnectivityProblem();
	}
}
