using System.Collections.Generic;
using UnityEngine;

public class SeasonTeir
{
    public List<DriverDetails> driversInTeir; //the array of drivers (one for each stage)
    public int ebucksCost;
    public int levelCost;
    public string displayName; //the name of the teir
    public Texture2D logo; //the logo to use for the teir
    public int teirNumber; //the unique identified for the teir

    public SeasonTeir()
    {
        driversInTeir = new List<DriverDetails>();
    }
}
