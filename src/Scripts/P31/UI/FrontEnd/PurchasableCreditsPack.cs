// A pack of credits bought with bucks (listed by ICreditsPackProvider.PurchasableCreditsPacks)
public class PurchasableCreditsPack
{
	public int NumCredits { get; private set; }
	public int Price { get; private set; } // in bucks

	public PurchasableCreditsPack(int numCredits, int price)
	{
		NumCredits = numCredits;
		Price = price;
	}
}
