/// <summary>
/// The steps of a race weekend, in the order they are played.
/// Saved by name (PlayState "race.phase"), so the names must not change.
/// </summary>
public enum RaceWeekendPhase
{
    /// <summary>
    /// First member, value 0, so an unset or default phase reads Invalid.
    /// </summary>
    Invalid,
    PreSetup,
    PreTuning,
    TuningInProgress,
    TuningResults,
    Qualifying,
    PreRace,
    RaceInProgress,
    RaceResults,
    PostRace,
}
