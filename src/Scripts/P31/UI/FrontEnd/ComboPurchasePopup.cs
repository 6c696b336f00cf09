using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ComboPurchasePopup : BasicPopup
{
    const string kPopupName = "ComboPurchasePopup";
    public ComboPack[] packs;
    public OnBucksPurchasedDelegate purchasedDelegate;
    public UILabel crewChieflabel;
    public StoreCommunicationPopup communicatingPopup;
    private IInAppPurchaseValidator validatorInstance;

    /// <summary>
    /// A compact list of packs (see ComboPack.kDefaultPackSpecifications).
    /// </summary>
    IList<RewardPack> packSpecifications;

    /// <summary>
    /// Locates this instance.
    /// 
    /// Unity doesn't provide a strongly typed method for locating game objects,
    /// so this provides a convenience method that allows any script to ask for
    /// an instance of this popup without knowing the popup's name.
    /// </summary>
    /// <returns>
    /// The instance.
    /// </returns>
    /// <param name='frontEnd'>
    /// The UI.
    /// </param>
    public static ComboPurchasePopup FindInstance(FrontEnd frontEnd)
    {
        return frontEnd.FindPopup(kPopupName) as ComboPurchasePopup;
    }

    public void SetPackSpecifications(string data)
    {
        packSpecifications = RewardPack.ParsePackListFromString(data);
    }

    /// <summary>
    /// Push this popup on to the UI stack.
    /// </summary>
    /// <remarks>
    /// Use this to show the popup from code, rather than pushing it manually.
    /// </remarks>
    public void Activate()
    {
        frontEnd.PushPopup(this.name, true);
    }

    /// <summary>
    /// Raises the became inactive event.
    /// </summary>
    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();

        var count = packs.Length;
        for (var i = 0; i < count; ++i)
        {
            packs[i].Unload();
        }
    }

    /// <summary>
    /// Raises the became active event.
    /// </summary>
    protected override void OnBecameActive()
    {
        if (crewChieflabel != null)
        {
            crewChieflabel.text = StringDB.Get("COMBO_PURCHASE_PROMPT");
        }
		
        int packDefinitionsCount = packSpecifications.Count;
        int packsCount = packs.Length;
        for(int i=0; i<packsCount; ++i)
        {
            if(i < packDefinitionsCount)
            {
                string packTitle = string.Format("COMBO_PACK{0}_TITLE", i);
                string packDesc = string.Format("COMBO_PACK{0}_DESC", i);
                this.packs[i].Setup(packTitle, packDesc, packSpecifications[i], this.communicatingPopup);
            }
            else
            {
                DebugOut.LogWarning("Inactive pack item: " + i);
                this.packs[i].gameObject.SetActive(false);
            }
        }
        
        this.SyncChildren();
    }

    /// <summary>
    /// Syncs all the children of this object.
    /// </summary>
    private void SyncChildren ()
    {
		foreach(var childPack in packs)
        {
            if (childPack.gameObject.activeInHierarchy)
            {
                childPack.SyncChildren();
                if (childPack.selected && (this.crewChieflabel != null))
                {
                    this.crewChieflabel.text = childPack.PackDescription;
                }
            }
		}
	}

    /// <summary>
    /// Clears the selection flag across all packs.
    /// </summary>
    private void ClearSelection()
    {
        var count = this.packs.Length;
        for (int i = 0; i < count; ++i)
        {
            var pack = this.packs[i];
            pack.selected = false;
        }
    }

    public void OnPackSelected(ComboPack pack)
    {
        this.ClearSelection();
        pack.selected = true;
        this.SyncChildren();
    }

    public void OnPackPurchased(ComboPack pack)
    {
		pack.Apply(GameState.Profile, GameState.PlayState);
        GameState.Profile.Save();

        this.DismissSelf();
    }

    public delegate void OnBucksPurchasedDelegate();
}
