/*
 * Holds the energy tuning values, with inspector defaults that ParseEnergyData can overwrite from
 * a comma-separated string. EnergyCostForStrategy turns a set of strategy flags into an energy
 * cost by summing the per-aggression costs.
 */
using System;
using System.Globalization;
using UnityEngine;

public class EnergyMechanics : MonoBehaviour
{
    public float maxEnergy = 100.0f;
    
    public float nominalEnergyLevel = 5.0f;
    
    public float energyPerDelivery = 1.0f; 
    
    public float energyCostPerRace = 1.0f;
    
    public int bucksToReplenishEnergy = 1;

    public int secondsBetweenDeliveries = 60 * 5; /* 5 minutes */

    public EnergyPackData[] energyData;
    private int numEnergyPacks;

    public float energyCostForAggressionLow2 = 0.0f;
    
    public float energyCostForAggressionNormal2 = 0.0004167f;
    
    public float energyCostForAggressionHigh2 = 0.000833f;

    /// <summary>
    /// Gets the time span between energy deliveries.
    /// </summary>
    /// <value>The time span between energy deliveries.</value>
    public TimeSpan TimeSpanBetweenEnergyDeliveries
    {
        // Seconds above 59 carry into minutes, so the default of 300 gives a five-minute span.
        get { return new TimeSpan(0, 0, secondsBetweenDeliveries); }
    }

    /// <summary>
    /// Bitwise flag test: true when any bit of the requested strategy is set in the actual one.
    /// </summary>
    bool IsUsingStrategy(DriverState.Strategy actualStrategy, DriverState.Strategy strategy)
    {
        return ((actualStrategy & strategy) != 0);
    }

    /// <summary>
    /// Each aggression flag present adds its own cost, so combined flags add up. For example, High
    /// plus Normal with the defaults gives 0.000833 + 0.0004167 = 0.0012497.
    /// </summary>
    public float EnergyCostForStrategy(DriverState.Strategy strategy)
    {
        float totalEnergyCost = 0.0f;
        
        if (IsUsingStrategy(strategy, DriverState.Strategy.AggressionHigh))
        {
            totalEnergyCost += energyCostForAggressionHigh2;
        }
        
        if (IsUsingStrategy(strategy, DriverState.Strategy.AggressionNormal))
        {
            totalEnergyCost += energyCostForAggressionNormal2;
        }
        
        if (IsUsingStrategy(strategy, DriverState.Strategy.AggressionLow))
        {
            totalEnergyCost += energyCostForAggressionLow2;
        }

        return totalEnergyCost;
    }

    public void ParseEnergyData(string data)
    {
        // A null or empty string leaves every current value unchanged.
        if(null == data || data == string.Empty) 
        { 
            return; 
        }
        
        var dataPieces = data.Split(',');

        // Fields 0 to 8 map to the scalars in this fixed order. A field that fails to parse sets
        // its value to 0 rather than keeping the old one.
        float.TryParse(dataPieces[0], NumberStyles.Float, CultureInfo.InvariantCulture, out maxEnergy);
        float.TryParse(dataPieces[1], NumberStyles.Float, CultureInfo.InvariantCulture, out nominalEnergyLevel);
        float.TryParse(dataPieces[2], NumberStyles.Float, CultureInfo.InvariantCulture, out energyPerDelivery);
        float.TryParse(dataPieces[3], NumberStyles.Float, CultureInfo.InvariantCulture, out energyCostPerRace);
        int.TryParse(dataPieces[4], out bucksToReplenishEnergy);

        int.TryParse(dataPieces[5], out secondsBetweenDeliveries);

        float.TryParse(dataPieces[6], NumberStyles.Float, CultureInfo.InvariantCulture, out energyCostForAggressionLow2);
        float.TryParse(dataPieces[7], NumberStyles.Float, CultureInfo.InvariantCulture, out energyCostForAggressionNormal2);
        float.TryParse(dataPieces[8], NumberStyles.Float, CultureInfo.InvariantCulture, out energyCostForAggressionHigh2);

        // Field 9 is the pack count, and each pack follows at index 10 + i as "energy/bucksCost".
        // For example, "...,2,10/1,25/2" yields two packs.
        if(int.TryParse(dataPieces[9], out numEnergyPacks))
        {
            // The pack array is replaced only when the count parses; otherwise the previous
            // energyData stays.
            energyData = new EnergyPackData[numEnergyPacks];

            for(int i = 0; i < numEnergyPacks; i++)
            {
                energyData[i] = new EnergyPackData();

                var energyPackData = dataPieces[i + 10].Split('/');
                
                int.TryParse(energyPackData[0], out energyData[i].energy);
                int.TryParse(energyPackData[1], out energyData[i].bucksCost);
            }
        }
    }
}
