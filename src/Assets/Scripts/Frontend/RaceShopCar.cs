/// <summary>
/// RaceShopCar.cs
/// Selects and dislays the players currently selected driver (and car)
/// </summary>

using UnityEngine;

[RequireComponent(typeof(SwappableCar))]
public class RaceShopCar : MonoBehaviour
{
    public Cubemap cubeMap;
    public GameState gameState;
    public GameObject Ford;
    public GameObject Toyota;
    public GameObject Chevy;

    private SwappableCar SwappableCarComponent
    {
        get
        {
            return gameObject.GetComponent<SwappableCar>();
        }
    }

    void Start()
    {
        if (gameState == null)
        {
            Game game = Game.FindTopLevelGameObject();
            if ((game != null) && (game.State != null))
            {
                gameState = game.State;
            }
        }

        if (gameState != null)
        {
            gameState.SyncRaceShopCars();
        }

        UpdateCubemap();
        SwappableCarComponent.UpdateShadowToZTest();
    }

    // This is the main method for this object. It instances (as a child to the swappable
    // car component) the car prefab that should be displayed in the garage, with the
    // correct vinyl!
    public void SyncCar(DriverState driverState)
    {
        if (driverState != null)
        {
            QualitySelector.forceHighQualityVinyls = true;

            // Create the car model
            switch (driverState.Manufacturer)
            {
                case Car.Manufacturer.Chevy:
                    SwappableCarComponent.ChangeCar(Chevy, driverState.Vinyl, true);
                    break;
                case Car.Manufacturer.Ford:
                    SwappableCarComponent.ChangeCar(Ford, driverState.Vinyl, true);
                    break;
                case Car.Manufacturer.Toyota:
                case Car.Manufacturer.Unknown:
                    SwappableCarComponent.ChangeCar(Toyota, driverState.Vinyl, true);
                    break;
            }

            // Reset the forceHighQualityVinyls
            QualitySelector.forceHighQualityVinyls = false;
        }
    }

    [ContextMenu("Update cubemap")]
    public void UpdateCubemap()
    {
        if (cubeMap != null)
        {
            SwappableCarComponent.UpdateCubemap(cubeMap);
        }
    }
}
