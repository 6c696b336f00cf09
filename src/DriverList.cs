using System;
using System.Collections.Generic;
using UnityEngine;

public class DriverList : MonoBehaviour
{
    /// <summary>
    /// All the drivers in the game, apart from the pace cars
    /// </summary>
    private Dictionary<int, DriverDetails> drivers;

    /// <summary>
    /// The player driver (may not be present in a continuation)
    /// </summary>
    public DriverDetails Player { get; private set; }

    /// <summary>
    /// All drivers, including the player
    /// </summary>
    public IDictionary<int, DriverDetails> Drivers
    {
        get { return drivers; }
    }
    
    void Start()
    {
        RefreshDriverDetails();
    }

    /// <summary>
    /// Re-examines the scene in order to refresh the details of the AI drivers
    /// </summary>
    public void RefreshDriverDetails()
    {
        drivers = new Dictionary<int, DriverDetails>();
        foreach(DriverDetails driver in IterationTools.FindInChildren<DriverDetails>(gameObject))
        {
            if(driver.IsPlayer)
            {
                Player = driver;
                DebugOut.Log(string.Format("Adding {0}/{1} as the player", driver.driverNumber, driver.name));
                drivers.Add(driver.driverNumber, driver);
            }
            else if(driver.IsPaceCar)
            {
                // Ignore it!
            }
            else if(driver.carPrefab == null)
            {
                DebugOut.LogWarning(string.Format("Skipping {0}/{1} as we don't know what car they drive", driver.driverNumber, driver.name));
            }
            else if(drivers.ContainsKey(driver.driverNumber))
            {
                DebugOut.LogError(string.Format("Duplicate driver number found for {0} ({1}/{2} already present)", driver.name, driver.driverNumber, drivers[driver.driverNumber].name));
            }
            else
            {
                drivers.Add(driver.driverNumber, driver);
            }
        }
    }
    
    public IList<int> InitialDriverOrder(int weekendSeed)
    {
        List<WeightedInt> driverValues = new List<WeightedInt>();
        foreach(DriverDetails driver in drivers.Values)
        {
            int numValues = 1; 
            driverValues.Add(new WeightedInt(driver.driverNumber, numValues));
        }
        UnityEngine.Random.seed = weekendSeed + 5;
        WeightedInt.Shuffle(driverValues);
        
        List<int> result = new List<int>();
        foreach(WeightedInt weightedValue in driverValues)
        {
            result.Add(weightedValue.m_intValue);
        }
        
        return result;
    }
}
