/*
 * Unity component that describes one specialisation of an upgrade attribute. It holds ranges for
 * three values, a capacity cost, display text and per-level credit, bucks and time costs. The
 * three cost methods take the level already reached and read the entry for the next level,
 * returning -1 when the array has no next level.
 */
using System;
using UnityEngine;

public class UpgradeSpecialisation : MonoBehaviour
{
    public float min1 = 0.1f;
    public float max1 = 0.5f;
    public float min2 = 0.1f;
    public float max2 = 0.5f;
    public float min3;
    public float max3;

    public float capacityCost;
    public string displayName;
    public string shortDisplayName;
    
    public int[] costPerLevel = new int[] { 1, 2, 3, 4, 5 };        // In credits
    public int[] bucksPerLevel = new int[] { 1, 2, 3, 4, 5 };
    public int[] timePerLevel = new int[] { 1, 2, 3, 4, 5 };
    
    public Type specialisation;

    public string crewChiefText;
    
    /// <summary>
    /// Values are powers of two so types can be combined as flags, with None as zero.
    /// </summary>
    [Flags]
    public enum Type
    {
        None = 0,
        General = 1,
        Specialisation1 = 2,
        Specialisation2 = 4,
        Specialisation3 = 8,
        Specialisation4 = 16
    }
    
    [HideInInspector]
    public TrackType suitability;

    public float Capacity
    {
        get
        {
            // Converts capacityCost from a percentage to a fraction; for example 25 gives 0.25.
            return capacityCost / 100f;
        }
    }

    public int CreditsCostToUpgrade(int previousLevel)
    {
        // Example with the default arrays: previousLevel 0 reads index 1, giving 2, while
        // previousLevel 4 reads index 5, giving -1. A previousLevel below -1 makes a negative
        // index, which throws IndexOutOfRangeException.
        int level = previousLevel + 1;
        
        if(level < costPerLevel.Length)
        {
            return costPerLevel[level];
        }
        
        return -1;
    }
    
    public int TimeToUpgrade(int previousLevel)
    {
        // Same next-level lookup as CreditsCostToUpgrade, applied to timePerLevel, with -1 when
        // past the last level.
        int level = previousLevel + 1;
        
        if(level < timePerLevel.Length)
        {
            return timePerLevel[level];
        }
        
        return -1;
    }
    
    public int BucksCostToUpgrade(int previousLevel)
    {
        // Same next-level lookup, applied to bucksPerLevel, with -1 when past the last level.
        int level = previousLevel + 1;
        
        if(level < bucksPerLevel.Length)
        {
            return bucksPerLevel[level];
        }
        
        return -1;
    }
}
