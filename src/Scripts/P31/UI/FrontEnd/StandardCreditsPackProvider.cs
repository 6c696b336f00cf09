using UnityEngine;
using System.Collections.Generic;

// Sits on the GameScene object "CreditsPackProvider" (GameData.creditsPackProvider points at it).
// Game.initGameData hands it the server's CreditsData string (ServerListener.m_creditsData), e.g. the default
//   "15000,15000/15000,1/83250,5/200000,10/562000,25/1312500,50/3000000,100"
// Groups are separated by '/', values within a group by ',':
//   first group:  <part exchange: credits per buck>,<part exchange: smallest shortfall charged, in credits>
//   every other:  <credits in the pack>,<price of the pack in bucks>
public class StandardCreditsPackProvider : MonoBehaviour, ICreditsPackProvider
{
	public int partExchangeCreditsPerBuck = 15000;
	public int partExchangeMinimumCredits = 15000;

	private List<PurchasableCreditsPack> m_packs = new List<PurchasableCreditsPack>();

	public IList<PurchasableCreditsPack> PurchasableCreditsPacks
	{
		get { return m_packs; }
	}

	// Bucks needed to make up a shortfall of credits: whole bucks, rounded up, never less than the minimum charge
	public int PartExchangeValue(int credits)
	{
		int chargedCredits = System.Math.Max(credits, partExchangeMinimumCredits);
		return (chargedCredits + partExchangeCreditsPerBuck - 1) / partExchangeCreditsPerBuck;
	}

	public void ParseCreditsDetails(string data)
	{
		if (data == null || data == string.Empty)
		{
			return;
		}

		string[] groups = data.Split('/');

		string[] exchange = groups[0].Split(',');
		int value;
		if (int.TryParse(exchange[0].Trim(), out value) && value > 0)
		{
			partExchangeCreditsPerBuck = value;
		}
		else
		{
			DebugOut.LogError("StandardCreditsPackProvider: bad part exchange rate: " + groups[0]);
		}
		if (exchange.Length > 1 && int.TryParse(exchange[1].Trim(), out value) && value >= 0)
		{
			partExchangeMinimumCredits = value;
		}

		m_packs.Clear();
		for (int i = 1; i < groups.Length; i++)
		{
			string[] packData = groups[i].Split(',');
			int numCredits;
			int price;
			if (packData.Length >= 2 && int.TryParse(packData[0].Trim(), out numCredits) && int.TryParse(packData[1].Trim(), out price))
			{
				m_packs.Add(new PurchasableCreditsPack(numCredits, price));
			}
			else if (groups[i].Trim() != string.Empty)
			{
				DebugOut.LogWarning("StandardCreditsPackProvider: skipping bad credits pack: " + groups[i]);
			}
		}

		DebugOut.Log("StandardCreditsPackProvider: " + m_packs.Count + " credits packs, " + partExchangeCreditsPerBuck + " credits per buck in part exchange");
	}
}
