using System.Globalization;
using System.Collections.Generic;

public class CreditsPackTwo : PurchasableForBucksPack
{
    /// <summary>
    /// The front end.
    /// </summary>
    public FrontEnd frontEnd;
    public IPlayState playState;
    public int creditsAmount;
	
    //
    // a set we're using at the moment
    //
    PurchasableCreditsPack pack;

    /// <summary>
    /// Units the count.
    /// </summary>
    /// <returns>
    /// The count.
    /// </returns>
    public override int UnitCount()
    {
        return this.creditsAmount;
    }

    /// <summary>
    /// Gets the display unit count.
    /// </summary>
    /// <returns>
    /// The display unit count.
    /// </returns>
    public override string GetDisplayUnitCount()
    {
        return StringDB.Get("EMBEDDED_CREDITS_ICON") + creditsAmount.ToString("##,#", CultureInfo.CurrentCulture);
	}
	
    /// <summary>
    /// Setups from purchasable credits pack.
    /// </summary>
    /// <param name='_pack'>
    /// _pack.
    /// </param>
	public void SetupFromPurchasableCreditsPack (PurchasableCreditsPack _pack)
	{
        shouldCostBucks = true;
		
        pack = _pack;
        priceInBucks = pack.Price;
        creditsAmount = pack.NumCredits;
    }

    /// <summary>
    /// Analyticses the data.
    /// </summary>
    /// <returns>
    /// The data.
    /// </returns>
    public override System.Collections.Generic.Dictionary<string, object> AnalyticsData ()
    {
        deltaDNA.DDProductSet grindProductsSet = new deltaDNA.DDProductSet();
        grindProductsSet.AddItem("Credits", "GRIND", creditsAmount);
		
        deltaDNA.DDProductSet premiumProductsSet = new deltaDNA.DDProductSet();
        premiumProductsSet.AddVirtualCurrency("eBucks", "PREMIUM", priceInBucks);
		
        var analyticsData = new Dictionary<string, object>
        {
            {"transactionName", "CreditsPack"},
            {"transactionID", "InGame"},
            {"transactorID", "Player"},
            {"productID", packTitle},
            {"transactionType", "PURCHASE"},
            {"productsReceived", grindProductsSet.GetAsDict()},
            {"productsSpent", premiumProductsSet.GetAsDict()},
			
        };
        return analyticsData;
    }

    /// <summary>
    /// Raises the purchase with bucks confirmed event.
    /// </summary>
    protected override void OnPurchaseWithBucksConfirmed()
    {
		this.playState.AddCredits(this.creditsAmount);
	}
}
