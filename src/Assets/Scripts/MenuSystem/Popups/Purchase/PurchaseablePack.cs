/*
 * Abstract pack data shared by the purchase carousels. Purchase stores the completion callback
 * that OnPurchaseComplete later invokes.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PurchaseablePack
{
	public enum PurchaseType {IAP, EBUCKS, SPECIAL};
	UITexture DisplayImage;
	public string packTexture;
	public string packTitle;
	public string packDescription;
	public int discountPercentage = 0;
	public delegate void PurchaseComplete();
	PurchaseComplete onComplete;
	
	// get back a analytics data dictionary which can be bundled into deltaDNAs
	public abstract Dictionary<string, object> AnalyticsData();

	public abstract float Price();
	public abstract int UnitCount();
	public abstract string GetDisplayPrice();
	public abstract string GetDisplayUnitCount();
	
	public virtual void Purchase(PurchaseComplete success) 
	{
		onComplete = success;
	}

	protected void OnPurchaseComplete () 
	{
		// Throws if Purchase was never called, because the callback is only set there.
		onComplete();
	}
	
	public void SetDiscount (int amount)
	{
		discountPercentage = amount;
	}
	
	public static int CalculateDiscount(PurchaseablePack basePack,PurchaseablePack pack)
	{
		if (basePack == pack)
		{
			return 0;
		}
		// Compares price per unit and rounds down to a multiple of 5. For example, base 100 for 10
		// units and pack 400 for 50 units give 10/8 = 1.25, so floor(0.25 × 20) × 5 = 25; a pack
		// dearer per unit gives a negative value.
		var basePackUnitCost = basePack.Price() / basePack.UnitCount();
		var unitCost = pack.Price() / pack.UnitCount();
		var discount = (basePackUnitCost) / (unitCost);
		var discount80 = discount - 1f;
		var discountPercent = Mathf.FloorToInt(discount80 * 20f);
		return discountPercent * 5;
	}
}
