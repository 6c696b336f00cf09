using UnityEngine;
using System.Collections;


public class CreditsPurchasePopupCarousel : PurchaseCarousel
{
    /// <summary>
    /// The state of the play.
    /// </summary>
    private IPlayState playState;

    /// <summary>
    /// The provider.
    /// </summary>
    private ICreditsPackProvider provider;
	
	// a list of the packs
	System.Collections.Generic.List<PurchaseablePack> activePacks = 
        new System.Collections.Generic.List<PurchaseablePack>();
	
    /// <summary>
    /// Show the specified _playState and _provider.
    /// </summary>
    /// <param name='_playState'>
    /// _play state.
    /// </param>
    /// <param name='_provider'>
    /// _provider.
    /// </param>
    public void Show(IPlayState _playState, ICreditsPackProvider _provider)
    {
        playState = _playState;
        provider = _provider;
		
        frontEnd.PushPopup(base.name);
    }
	
    /// <summary>
    /// Waits for data.
    /// </summary>
    /// <returns>
    /// The for data.
    /// </returns>
    private IEnumerator WaitForData()
    {
		if (communicatingPopup)
        {
            communicatingPopup.enabled = true;
            communicatingPopup.MakeActive(true);
		}

        //
        // wait until we're completely ready
        //
        while (this.provider.PurchasableCreditsPacks.Count == 0)
        {
            yield return new WaitForSeconds(1);
        }
		
		//
		// now we have data
		//
		this.activePacks.Clear();
		
		var bucksPopup = 
            this.frontEnd.FindPopup("BucksPurchasePopupCarousel") as BucksPurchasePopupCarousel;
		
		var confirmPopup = 
            this.frontEnd.FindPopup("PurchaseConfirmPopup") as PurchaseConfirmPopup;
		
		int packIndex = 0;
		while (packIndex < this.provider.PurchasableCreditsPacks.Count)
        {
			var newPack = new CreditsPackTwo();
            newPack.packTexture = ImageAssetForPack(packIndex);
            newPack.SetupFromPurchasableCreditsPack(this.provider.PurchasableCreditsPacks[packIndex]);
            newPack.frontEnd = frontEnd;
            newPack.playState = playState;
			newPack.packTitle = "CreditsPack" + packIndex;
			newPack.packDescription = "CREDITS_PACK_" + (packIndex + 1);
			newPack.confirmPopup = confirmPopup;
            newPack.bucksPopup = bucksPopup;
			newPack.profile = frontEnd.Game.State.Profile;
			
			this.activePacks.Add(newPack);
			
			packIndex++;
		}
		
		this.InitalisePacks(this.activePacks);
		
        if (communicatingPopup)
        {
            communicatingPopup.enabled = false;
            communicatingPopup.MakeActive(false);
        }
    }

    /// <summary>
    /// Raises the became active event.
    /// </summary>
    protected override void OnBecameActive()
    {
        StartCoroutine("WaitForData");
    }

    /// <summary>
    /// Ies the image asset for pack.
    /// </summary>
    /// <returns>
    /// The image asset for pack.
    /// </returns>
    /// <param name='packIndex'>
    /// Pack index.
    /// </param>
    private string ImageAssetForPack(int packIndex)
    {
        switch (packIndex)
        {
            case 0:
            return "BucksPurchase/Pack_1";
            case 1:
            return "BucksPurchase/Pack_2";
            case 2:
            return "BucksPurchase/Pack_3";
            case 3:
            return "BucksPurchase/Pack_4";
            case 4:
            return "BucksPurchase/Pack_5";
            case 5:
            return "BucksPurchase/Pack_6";
        }

        return "BucksPurchase/Pack_1";
    }
}
