using System;

/// <summary>
/// One pack of energy offered in the energy popup: how much energy it holds and what it costs in bucks
/// </summary>
[Serializable]
public class EnergyPackData
{
    public int energy;
    public int bucksCost;
}
