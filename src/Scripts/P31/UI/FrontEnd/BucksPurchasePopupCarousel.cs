using System.Collections;
using UnityEngine;

/// <summary>
/// Bucks purchase popup.
/// </summary>
public class BucksPurchasePopupCarousel : PurchaseCarousel
{
	public UserProfile userProfile;
	public OnBucksPurchasedDelegate purchasedDelegate;
	
	private IInAppPurchaseValidator validatorInstance;
	
	/// <summary>
	/// Raises the became active event.
	/// </summary>
	protected override void OnBecameActive()
	{
		base.OnBecameActive();
		DebugOut.Log("BucksPurchasePopupCarousel.OnBecameActive");
		
		// Once successful authentication has been achieved, the full set of
		// purchasable products are retrieved - we can use any string
		// stored locally for a while until this logic  takes place
		
		validatorInstance = InAppPurchaseValidator.S_Instance();
		
		if (validatorInstance != null)
		{
			DebugOut.Log("Validator instance not null!");
			string retrievedPacks = validatorInstance.GetPurchaseData();
			
			if (string.IsNullOrEmpty(retrievedPacks))
			{
				DebugOut.Log("Cant contact server");
				DismissAndShowConnectivityNotification();
			}
			else
			{
				// Already authenticated
				if(validatorInstance.IsFullyAuthenticated())
				{
					DebugOut.Log ("IsFullyAuthenticated already");
					GetIAPData(retrievedPacks);
				}
				else
				{
					DebugOut.Log ("Wiating for authentiaction");
					StartCoroutine(WaitForIAPAuthentiaction());
				}
			}
		}
		else
		{
			DebugOut.LogError("Unable to access IAP validator instance!");				
		}
	}
	
	/// <summary>
	/// Waits for IAP authentiaction.
	/// </summary>
	private IEnumerator WaitForIAPAuthentiaction()
	{
		// Wait for the purchase powerup logic to authenticate
		communicatingPopup.enabled = true;
		communicatingPopup.MakeActive(true);
		
		if(validatorInstance != null)
		{
			while(true)
			{
				if(validatorInstance.IsFullyAuthenticated())
				{
					string retrievedPacks = validatorInstance.GetPurchaseData();
				
					if (string.IsNullOrEmpty(retrievedPacks))
					{
						DebugOut.Log("Can't contact server whilst waiting");
						DismissAndShowConnectivityNotification();
					}
					else
					{
						DebugOut.Log ("got data");
						GetIAPData(retrievedPacks);
					}
					
					break;
				}
				
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		communicatingPopup.enabled = false;
		communicatingPopup.MakeActive(false);
	}
	
	/// <summary>
	/// Gets the I A p data.
	/// </summary>
	/// <param name='s'>
	/// S.
	/// </param>
	private void GetIAPData(string s)
	{
		if(!validatorInstance.ReadIAPDataFromString(s))
		{
			return;
		}
		
		var serverPacks = validatorInstance.PurchasableBucksPacks;
		
		// Use this to populate the carousel
		var	activePacks = new System.Collections.Generic.List<PurchaseablePack>();
		DebugOut.Log("Has "+serverPacks.Count+" active packs!");
		
		for (int i = 0; i < serverPacks.Count; i++)
		{
			var newPack = new BucksPackTwo();
			newPack.packTexture = ImageAssetForPack(i);
			newPack.SetupFromPurchasableBucksPack(serverPacks[i], this.purchasedDelegate);
			newPack.frontEnd = frontEnd;
			newPack.userProfile = this.userProfile;
			activePacks.Add(newPack);
		}
		
		this.InitalisePacks(activePacks);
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
			case 0: return "BucksPurchase/EBUCKS_1";
			case 1: return "BucksPurchase/EBUCKS_2";
			case 2: return "BucksPurchase/EBUCKS_3";
			case 3: return "BucksPurchase/EBUCKS_4";
			case 4: return "BucksPurchase/EBUCKS_5";
			case 5: return "BucksPurchase/EBUCKS_6";
		}
		
		return "BucksPurchase/EBUCKS_1";
	}
	
	public delegate void OnBucksPurchasedDelegate();
}
