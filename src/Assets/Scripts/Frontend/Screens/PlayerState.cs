public class PlayerState
{
    /// <summary>
    /// Tutorial races, by the index CareerState keeps in TutorialInProgress
    /// </summary>
    public enum TutorialProgress
    {
        // the third tutorial race (index 2, the TUTORIAL3_* lines), where the first upgrade has to be
        // bought and fitted before the race is started
        OnlyRaceStarted = 2,
    }
}
