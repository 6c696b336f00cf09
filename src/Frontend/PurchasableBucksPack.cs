// A pack of bucks bought with real money, as validated by the store (listed by IInAppPurchaseValidator.PurchasableBucksPacks)
public class PurchasableBucksPack
{
	public int StoreID { get; private set; }
	public string Title { get; private set; }
	public float Price { get; private set; }
	public string DisplayPrice { get; private set; }
	public int NumBucks { get; private set; }
	public string CurrencyCode { get; private set; }

	public PurchasableBucksPack(int storeID, string title, float price, string displayPrice, int numBucks, string currencyCode)
	{
		StoreID = storeID;
		Title = title;
		Price = price;
		DisplayPrice = displayPrice;
		NumBucks = numBucks;
		CurrencyCode = currencyCode;
	}
}
