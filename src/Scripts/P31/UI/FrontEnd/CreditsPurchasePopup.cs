using UnityEngine;
using System.Collections;

public class CreditsPurchasePopup : BasicPopup
{
    /// <summary>
    /// The state of the play.
    /// </summary>
    private IPlayState playState;

    /// <summary>
    /// The packs.
    /// </summary>
    public CreditsPack[] packs;

    /// <summary>
    /// The crew chieflabel.
    /// </summary>
    public UILabel crewChieflabel;
	
    // For controlling up a bit of a barrier screen whilst asking the server for stuff
    public StoreCommunicationPopup communicatingPopup;

    /// <summary>
    /// The provider.
    /// </summary>
    private ICreditsPackProvider provider;
	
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
		
        frontEnd.PushPopup(this.name);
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
		
        int packIndex = 0;

        packIndex = 0;
        while (packIndex < this.provider.PurchasableCreditsPacks.Count)
        {
            if (packIndex < packs.Length)
            {
                packs[packIndex].imageAsset = ImageAssetForPack(packIndex);
                packs[packIndex].SetupFromPurchasableCreditsPack(this.provider.PurchasableCreditsPacks[packIndex]);
            }
            else
            {
                DebugOut.LogWarning(string.Format("Too many packs ({0}) returned from provider, can't display them all.", provider.PurchasableCreditsPacks.Count));
            }
            ++packIndex;
        }

        while (packIndex < packs.Length)
        {
            packs[packIndex].Deactivate();
            packIndex++;
        }

        if (packs.Length > 0)
        {
            foreach (var pack in packs)
            {
                if (pack.gameObject.activeSelf)
                {
                    pack.frontEnd = frontEnd;
                    pack.playState = playState;
                    pack.SyncChildren();
                }
            }
        }
		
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
        if (crewChieflabel != null)
        {
            crewChieflabel.text = StringDB.Get("CREDITS_PROMPT");
        }
		
        StartCoroutine("WaitForData");
    }

    /// <summary>
    /// Raises the became inactive event.
    /// </summary>
    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();

        foreach (var pack in packs)
        {
            pack.Unload();
        }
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
