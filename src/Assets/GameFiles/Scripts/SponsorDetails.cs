using UnityEngine;


public class SponsorDetails : MonoBehaviour
{
    #region Inspector Members
    public string displayName;
    public int bucksCost;
    public int creditsCost;
    public int perRaceBonus;
    public int top10Bonus;

    // Path to the resource to load for the logo (second version as per traditional naming conventions)
    public string logo2;
    // Paths for the various resources to load for team specific vinyls
    public string chevyVinyl;
    public string fordVinyl;
    public string toyotaVinyl;
    // Path to the resource to load for the topdown view image for this car
    public string topDownCarImage;
    public int negotiationTimeInDays = 1;
    public bool visibleByDefault = true;
    #endregion


    #region Properties
    public Texture2D Logo { get { return Resources.Load(logo2) as Texture2D; } }
    public Texture2D ChevyVinyl { get { return DriverDetails.LoadVinyl(chevyVinyl); } }
    public Texture2D FordVinyl { get { return DriverDetails.LoadVinyl(fordVinyl); } }
    public Texture2D ToyotaVinyl { get { return DriverDetails.LoadVinyl(toyotaVinyl); } }
    public Texture2D VinylForManufacturer( Car.Manufacturer manufacturer )
    {
        switch( manufacturer )
        {
            default:
                return ChevyVinyl;
            case Car.Manufacturer.Ford:
                return FordVinyl;
            case Car.Manufacturer.Toyota:
                return ToyotaVinyl;
        }
    }
    public Texture2D TopDownCarImage { get { return Resources.Load(topDownCarImage) as Texture2D; } }
    public string UnlockConditionDescription { get { return string.Format( "SPONSOR_UNLOCK_{0}", gameObject.name.ToUpper() ); } }
    public System.TimeSpan NegotiationTime { get { return new System.TimeSpan( negotiationTimeInDays, 0, 0, 0 ); } }
    #endregion
}
