using UnityEngine;

/// <summary>
/// A row of a StandingsListControl (season standings, qualifying times, last week's results, race order):
/// the control hands each visible row its driver, highlight and movement icon and positions it by ItemTransform.
/// </summary>
public interface IStandingsListItem
{
    DriverState Driver { get; }

    Transform ItemTransform { get; }

    void FindParentControl();

    void SetDriver(DriverState driverState);

    void SetIcon(StandingsListIcon iconType);

    void SetInteresting(bool interesting);

    void SetVisible(bool visible);

    void SyncChildren();
}
