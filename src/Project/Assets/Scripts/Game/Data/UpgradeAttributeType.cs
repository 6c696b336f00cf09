/// <summary>
/// The parts of the car that can be upgraded and the three kinds of pit crew training.
/// The names are those of the server's upgrade data and of the UpgradeAttributes objects.
/// </summary>
public enum UpgradeAttributeType
{
    Engine,
    Transmission,
    Suspension,
    Brakes,
    Aero,
    Chassis,

    TrainingTires,
    TrainingRefuel,
    TrainingRepair,
}
