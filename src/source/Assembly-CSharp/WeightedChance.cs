/*
 * Picks one outcome at random, each weighted by its number of chances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WeightedChance
{
	public WeightedChance()
	{
		Clear();
	}
	
	public void Clear()
	{
		sumOfChances = 0;
		chancesAndOutcomes = new Dictionary<int,int>();
	}
	
	/// <summary>
	/// Outcomes are dictionary keys, so adding the same outcome twice throws. Returns this so calls
	/// can be chained.
	/// </summary>
	public WeightedChance Add(int chances, int outcome)
	{
		sumOfChances += chances;
		chancesAndOutcomes.Add(outcome, chances);
		return this;
	}
	
	public int CheckForOutcome()
	{
		// Range with ints excludes the maximum. Example: A with 3 chances and B with 1 gives a
		// roll of 0 to 3. Each outcome owns a run of rolls equal to its chances, so A covers three
		// rolls and B one. With no entries nothing matches and the exception below is thrown.
		int randomChance = UnityEngine.Random.Range(0, sumOfChances);
		
		int minRangeForOutcome = 0;
		foreach (KeyValuePair<int, int> chanceAndOutcome in chancesAndOutcomes)
		{
			int maxRangeForOutcome = minRangeForOutcome + chanceAndOutcome.Value;
			
			if (randomChance < maxRangeForOutcome)
			{
				return chanceAndOutcome.Key;
			}
			
			minRangeForOutcome = maxRangeForOutcome;
		}
		
		throw new Exception(String.Format("UnityEngine.Random.Range returned greater than the sum of all the possible chances ({0} / {1}", randomChance, sumOfChances));
	}
	
	int sumOfChances;
	Dictionary<int, int> chancesAndOutcomes;
	
}
