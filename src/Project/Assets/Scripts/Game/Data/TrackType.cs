using System;

/// <summary>
/// The kinds of track on the calendar. A flags set, so that a specialisation can suit several kinds of track
/// at once (see TrackTypeHelper.TrackTypeToString and SuitabilityControl).
/// </summary>
[Flags]
public enum TrackType
{
    Intermediate = 1,
    Plate = 2,
    Road = 4,
    Short = 8,
    Speedway = 16,
}
