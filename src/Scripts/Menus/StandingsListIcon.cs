/// <summary>
/// The movement icon beside a row of a standings list: up, down or unchanged since the last ordering.
/// </summary>
public enum StandingsListIcon
{
    Neutral,
    MovedUp,
    MovedDown,
}
