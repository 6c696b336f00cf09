/*
 * Fills a driver's detail card from a DriverState. The card shows the image, name, season rank
 * split into number and suffix labels, and season average start and finish. It also shows best
 * finish, laps led, poles, and lifetime starts, wins and poles. Each label is written only if
 * assigned. A negative best finish or average means there is no data, and shows as N/A.
 */
using UnityEngine;

public class StandingsDriverDetailsPanel : MonoBehaviour
{
    public DriverState driverState;

	public UITexture driverImage;
	public UILabel driverName;
	public UILabel racePosition;
    public UILabel racePositionSuffix;
	public UILabel seasonAverageStart;
	public UILabel seasonAverageFinish;
	public UILabel seasonBestFinish;
	public UILabel seasonLapsLed;
    public UILabel seasonPoles;

    public UILabel lifetimeStarts;
    public UILabel lifetimeSprintCupWins;
    public UILabel lifetimeChampionshipWins;
    public UILabel lifetimePoles;

    public UILabel season;
    public UILabel avgStart;
    public UILabel avgFinish;
    public UILabel bestFinish;

    public UILabel lapsLed;
    public UILabel seasonPolePositions;
    public UILabel lifetime;
    public UILabel starts;
    public UILabel sprintCupWin;

    public UILabel champWins;
    public UILabel lifePolePositions;
    
    string BestFinishText( int bestFinishPosition )
    {
        if (bestFinishPosition < 0)
        {
            return "N/A";
        }

        return PositionFormatter.SimplePlacing(bestFinishPosition);
    }

    string AveragePlacingText(float averagePlacing)
    {
        if (averagePlacing < 0)
        {
            return "N/A";
        }

        // Averages are zero-based, so 1 is added before formatting to one decimal. An average of
        // 3.46 shows as "4.5".
        return (averagePlacing + 1).ToString("N1");
    }

    [ContextMenu("Sync Children")]
    public void SyncChildren()
    {
        // With no driver, the panel keeps its previous contents.
        if (driverState != null)
        {
            if (driverImage != null)
            {
                driverImage.mainTexture = driverState.details.DriverImage;
            } 

            if (driverName != null)
            {
                driverName.text = driverState.DisplayName;
            }

            if (racePosition != null)
            {
                // Number and suffix go to separate labels so each can be styled apart. The suffix
                // is uppercased.
                racePosition.text = PositionFormatter.SimplePlacing(driverState.seasonRank);
            }

            if (racePositionSuffix != null)
            {
                racePositionSuffix.text = PositionFormatter.SuffixForPlacing(driverState.seasonRank).ToUpper();
            }

            if (seasonAverageStart != null)
            {
                seasonAverageStart.text = AveragePlacingText(driverState.SeasonAverageStartPosition);
            } 

            if (seasonAverageFinish != null)
            {
                seasonAverageFinish.text = AveragePlacingText(driverState.SeasonAverageFinishPosition);
            }

            if (seasonBestFinish != null)
            {
                seasonBestFinish.text = BestFinishText(driverState.seasonBestFinishPosition);
            }

            if (seasonLapsLed != null)
            {
                seasonLapsLed.text = driverState.seasonLapsLed.ToString();
            }

            if (seasonPoles != null)
            {
                seasonPoles.text = driverState.seasonPoles.ToString();
            }

            if (lifetimeStarts != null)
            {
                lifetimeStarts.text = driverState.lifetimeStarts.ToString();
            }

            if (lifetimeSprintCupWins != null)
            {
                lifetimeSprintCupWins.text = driverState.lifetimeSprintCupWins.ToString();
            }

            if (lifetimeChampionshipWins != null)
            {
                lifetimeChampionshipWins.text = driverState.lifetimeChampionshipWins.ToString();
            }

            if (lifetimePoles != null)
            {
                lifetimePoles.text = driverState.lifetimePoles.ToString();
            }
        }
    }

    protected virtual void Awake()
    {
    }
}
