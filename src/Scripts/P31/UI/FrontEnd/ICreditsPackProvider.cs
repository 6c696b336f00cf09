using System.Collections.Generic;

// Where the credits popups and the part exchange get their prices from
public interface ICreditsPackProvider
{
	// The packs of credits on sale for bucks, in the order the data lists them; empty until the data has arrived
	IList<PurchasableCreditsPack> PurchasableCreditsPacks { get; }

	// How many bucks it costs to make up a shortfall of this many credits
	int PartExchangeValue(int credits);
}
