using UnityEngine;

/// <summary>
/// The main panel of the standings screens: the season standings list (the player's row latched at the top or bottom
/// when scrolled away) under a title naming the season and week. Tapping a row selects that driver.
/// </summary>
public class StandingsMainPanel : MonoBehaviour
{
    public GameData gameData;
    public int raceIndex;
    public int seasonNumber;
    public DriverState playerDriver;

    public StandingsListControl listControl;
    public UILabel titleLabel;

    public DriverState SelectedDriver
    {
        get
        {
            if (listControl != null)
            {
                return listControl.interestingDriver;
            }

            return null;
        }
    }

    /// <summary>
    /// Editor set-up ([ContextMenu("Setup")] of the owning screen)
    /// </summary>
    public void Setup(GameState gameState)
    {
        if (listControl != null && gameState != null)
        {
            listControl.driverManager = gameState.driverManager;
        }
    }

    public void Reset(DriverState selectedDriver)
    {
        if (listControl != null)
        {
            listControl.sortMode = StandingsListControl.SortMode.BySeasonRank;
            listControl.latchedDriver = playerDriver;
            listControl.interestingDriver = selectedDriver;
            listControl.RefreshItems();

            DriverState centreOn = (selectedDriver != null) ? selectedDriver : playerDriver;
            if (centreOn != null)
            {
                listControl.CenterDriver(centreOn, 0.0f);
            }
        }
    }

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        if (titleLabel != null)
        {
            titleLabel.mPreLocalised = true;
            titleLabel.text = StringDB.Get("STANDINGS_TITLE")
                                      .Replace("%SEASON%", (seasonNumber + 1).ToString())
                                      .Replace("%WEEK%", (raceIndex + 1).ToString());
        }

        if (listControl != null)
        {
            listControl.latchedDriver = playerDriver;
            listControl.RefreshItems();
            listControl.SyncChildren();
        }
    }
}
