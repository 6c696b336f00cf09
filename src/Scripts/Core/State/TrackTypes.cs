/// <summary>
/// Tracking types passed along with analytics events.
/// </summary>
public class TrackTypes
{
    public enum TrackType_e
    {
        TT_USER_ACTION = 1,
    }
}
