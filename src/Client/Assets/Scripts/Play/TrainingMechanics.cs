/*
 * Keeps per-level tables of pit-stop task times and uses them to work out how long a pit stop
 * takes and how much that time changes between upgrade levels. Each table has five entries indexed
 * by level. The Delta methods and TimeForPitStop read the same public static arrays that
 * ParseDataString overwrites in place, so a parsed data string changes every later result.
 * CreateDataString and ParseDataString form a round trip of eight slash-separated sections: the
 * first two are single values and the rest are comma-separated table entries. All numbers use
 * invariant culture, so the decimal point does not depend on the device locale.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class TrainingMechanics
{
    // Time will be calculated based on levels
    // Time is between 0 and 7.5s

    public static float pitTimeVariation = 0.05f;
    // Shortest possible pit stop
    public static float minimumPitTime = 0.5f;

    // One can of fuel, 2 cans of fuel and 4 tires
    public static float[] fuelLevels2Cans = new float[] { 7.5f, 7.0f, 6.5f, 6.0f, 5.0f };
    /// <summary>
    /// Each table runs from level 0 (slowest) to level 4, and at every level the one-can table is
    /// 2.5 s below the two-can table; the same gap holds for two versus four tires and basic versus
    /// full repair.
    /// </summary>
    public static float[] fuelLevels1Can = new float[] { 5.0f, 4.5f, 4.0f, 3.5f, 2.5f };
    public static float[] tireLevels4Tires = new float[] { 7.5f, 7.0f, 6.5f, 6.0f, 5.0f };
    public static float[] tireLevels2Tires = new float[] { 5.0f, 4.5f, 4.0f, 3.5f, 2.5f };

    // Full and basic repair
    public static float[] repairLevelsFull = new float[] { 7.5f, 7.0f, 6.5f, 6.0f, 5.0f };
    public static float[] repairLevelsBasic = new float[] { 5.0f, 4.5f, 4.0f, 3.5f, 2.5f };

    /// <summary>
    /// The separator splits the top-level sections of the data string, and subSeparator splits the
    /// entries inside a table section.
    /// </summary>
    static readonly string separator = "/";
    static readonly string subSeparator = ",";
	
	/// <summary>
	/// Reports a level outside [0, range) to the error log but neither changes nor returns it, so
	/// callers still index their array with the original value.
	/// </summary>
	static void CheckLevelRange(int level, int range)
	{
		int clampedLevel = Mathf.Clamp(level, 0, range - 1);

        if (clampedLevel != level)
        {
            DebugOut.LogError(string.Format("Level is out of range {0} [0, {1})", level, range));
        }
	}
	
	static void CheckRefuelLevelRange(int level)
	{
		// Each pair's range is checked against its larger table; both tables in a pair have five
		// entries, and parsing never resizes them, so one check covers either.
		CheckLevelRange(level, fuelLevels2Cans.Length);
	}
	
	static void CheckRepairLevelRange(int level)
	{
		CheckLevelRange(level, repairLevelsFull.Length);
	}

	static void CheckTiresLevelRange(int level)
	{
		CheckLevelRange(level, tireLevels4Tires.Length);
	}

	/// <summary>
	/// Returns the new level's time minus the previous level's time from the two-can table, so a
	/// negative result is time saved; for example, going from 0 to 2 gives 6.5 - 7.5 = -1.0 s.
	/// </summary>
	public static float DeltaBetweenRefuelLevels(int previousLevel, int newLevel)
	{
		CheckRefuelLevelRange(previousLevel);
		CheckRefuelLevelRange(newLevel);

		float currentTime = fuelLevels2Cans[previousLevel];
		float optimalTime = fuelLevels2Cans[newLevel];

		return optimalTime - currentTime;
	}
	
	/// <summary>
	/// Does the same subtraction on the full-repair table; going from 1 to 4 gives 5.0 - 7.0 = -2.0
	/// s.
	/// </summary>
	public static float DeltaBetweenRepairLevels(int previousLevel, int newLevel)
	{
		CheckRepairLevelRange(previousLevel);
		CheckRepairLevelRange(newLevel);

		float actualTime = repairLevelsFull[previousLevel];
		float optimalTime = repairLevelsFull[newLevel];

		return optimalTime - actualTime;
	}

	/// <summary>
	/// Does the same subtraction on the four-tire table; going down a level gives a positive delta,
	/// so 3 to 1 gives 7.0 - 6.0 = 1.0 s.
	/// </summary>
	public static float DeltaBetweenTiresLevels(int previousLevel, int newLevel)
	{
        CheckTiresLevelRange(previousLevel);
        CheckTiresLevelRange(newLevel);

        float previousTime = tireLevels4Tires[previousLevel];
        float realTime = tireLevels4Tires[newLevel];
        return realTime - previousTime;
	}

	/// <summary>
	/// Adds at most one time each for fuel, tires and repair, skips any category flagged unlimited,
	/// and then applies the minimum pit time.
	/// </summary>
	public static float TimeForPitStop(
		DriverState.PitOrders pitOrders,
		bool unlimitedFuel,
		bool unlimitedDamage,
		bool unlimitedTyres,
		int refuelLevel,
		int repairLevel,
		int tiresLevel
	)
	{
		float requiredTime = 0.0f;

		if (!unlimitedFuel)
		{
			// When both FuelFull and FuelSplash are ordered, the else branch makes FuelFull win;
			// TiresAll and RepairFull take precedence in the same way below.
			if (DriverState.PitOrdersInclude(pitOrders, DriverState.PitOrders.FuelFull))
			{
				requiredTime += fuelLevels2Cans[refuelLevel];
			}
			else if (DriverState.PitOrdersInclude(pitOrders, DriverState.PitOrders.FuelSplash))
			{
				requiredTime += fuelLevels1Can[refuelLevel];
			}
		}

		if (!unlimitedTyres)
		{
			if (DriverState.PitOrdersInclude(pitOrders, DriverState.PitOrders.TiresAll))
			{
				requiredTime += tireLevels4Tires[tiresLevel];
			}
			else if (
				DriverState.PitOrdersInclude(pitOrders, DriverState.PitOrders.Tires2Left) ||
				DriverState.PitOrdersInclude(pitOrders, DriverState.PitOrders.Tires2Right)
			)
			{
				// Either two-tire order, or both at once, adds the single two-tire time once.
				requiredTime += tireLevels2Tires[tiresLevel];
			}
		}

		if (!unlimitedDamage)
		{
			if (DriverState.PitOrdersInclude(pitOrders, DriverState.PitOrders.RepairFull))
			{
				requiredTime += repairLevelsFull[repairLevel];
			}
			else if (DriverState.PitOrdersInclude(pitOrders, DriverState.PitOrders.RepairBasic))
			{
				requiredTime += repairLevelsBasic[repairLevel];
			}
		}
		
		// With FuelFull and TiresAll at level 0 the sum is 7.5 + 7.5 = 15.0 s; an order with
		// nothing to do, or with every category unlimited, sums to 0 and returns minimumPitTime.
		return Mathf.Max(minimumPitTime, requiredTime);
	}

	// Weak type safety, if more typesafety is needed, make a proper wrapper class or write to storage directly
	
	public static string CreateDataString()
	{
		// Every table entry is followed by a comma and every section by a slash, including the
		// last, so the default values give "0.05/0.5/7.5,7,6.5,6,5,/..." ending in a slash.
		string resultString = string.Empty;

		resultString += pitTimeVariation.ToString(CultureInfo.InvariantCulture) + separator;
		resultString += minimumPitTime.ToString(CultureInfo.InvariantCulture) + separator;
		
		// Fuel and tires
		
		foreach (float f in fuelLevels2Cans)
		{
			resultString += f.ToString(CultureInfo.InvariantCulture) + subSeparator;
		}
		resultString += separator;
		
		foreach (float f in fuelLevels1Can)
		{
			resultString += f.ToString(CultureInfo.InvariantCulture) + subSeparator;
		}
		resultString += separator;

		// Fuel and tires
		
		foreach (float f in tireLevels4Tires)
		{
			resultString += f.ToString(CultureInfo.InvariantCulture) + subSeparator;
		}
		resultString += separator;

		foreach (float f in tireLevels2Tires)
		{
			resultString += f.ToString(CultureInfo.InvariantCulture) + subSeparator;
		}
		resultString += separator;

		// Repair 
		
		foreach (float f in repairLevelsFull)
		{
			resultString += f.ToString(CultureInfo.InvariantCulture) + subSeparator;
		}
		resultString += separator;

		foreach (float f in repairLevelsBasic)
		{
			resultString += f.ToString(CultureInfo.InvariantCulture) + subSeparator;
		}
		resultString += separator;

		return resultString;
	}
	
	public static void ParseDataString(string dataString)
	{
		// Splitting CreateDataString output with StringSplitOptions.None gives nine parts, the
		// last one empty because of the trailing slash; sections 2 to 7 map to the six tables in
		// the order they were written.
		string[] pitStop = dataString.Split(new string[] { separator }, StringSplitOptions.None);
		
		// A value that fails to parse sets its target to 0, because TryParse writes its default on
		// failure and the result is not checked.
		float.TryParse(pitStop[0], NumberStyles.Float, CultureInfo.InvariantCulture, out pitTimeVariation);
		float.TryParse(pitStop[1], NumberStyles.Float, CultureInfo.InvariantCulture, out minimumPitTime);
		
		// Fuel time

		string[] fuelTime = pitStop[2].Split(new string[] { subSeparator }, StringSplitOptions.RemoveEmptyEntries);
		// RemoveEmptyEntries drops the empty piece after each trailing comma. Values are written
		// into the existing array by position, so a section with fewer than five values leaves the
		// later levels unchanged.
		for (int i = 0; i < fuelTime.Length; ++i)
		{
			float.TryParse(fuelTime[i], NumberStyles.Float, CultureInfo.InvariantCulture, out fuelLevels2Cans[i]);
		}

		fuelTime = pitStop[3].Split(new string[] { subSeparator }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < fuelTime.Length; ++i)
		{
			float.TryParse(fuelTime[i], NumberStyles.Float, CultureInfo.InvariantCulture, out fuelLevels1Can[i]);
		}


		// Tires time

		fuelTime = pitStop[4].Split(new string[] { subSeparator }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < fuelTime.Length; ++i)
		{
			float.TryParse(fuelTime[i], NumberStyles.Float, CultureInfo.InvariantCulture, out tireLevels4Tires[i]);
		}

		fuelTime = pitStop[5].Split(new string[] { subSeparator }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < fuelTime.Length; ++i)
		{
			float.TryParse(fuelTime[i], NumberStyles.Float, CultureInfo.InvariantCulture, out tireLevels2Tires[i]);
		}

		// Repair
		
		fuelTime = pitStop[6].Split(new string[] { subSeparator }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < fuelTime.Length; ++i)
		{
			float.TryParse(fuelTime[i], NumberStyles.Float, CultureInfo.InvariantCulture, out repairLevelsFull[i]);
		}

		fuelTime = pitStop[7].Split(new string[] { subSeparator }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < fuelTime.Length; ++i)
		{
			float.TryParse(fuelTime[i], NumberStyles.Float, CultureInfo.InvariantCulture, out repairLevelsBasic[i]);
		}
	}
}
