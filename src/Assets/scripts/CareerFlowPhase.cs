/// <summary>
/// Where the player is in the flow of a mode of play (career, season, tutorial).
/// Saved by name (PlayState "current_phase"), so the names must not change.
/// </summary>
public enum CareerFlowPhase
{
    /// <summary>
    /// Invalid comes first, so it is the default value of an unset field.
    /// </summary>
    Invalid,
    InitialSetup,
    InRaceShop,
    InRaceWeekend,
}
