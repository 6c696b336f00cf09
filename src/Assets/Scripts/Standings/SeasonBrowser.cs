/*
 * Pages through a season's races one window at a time. racePanels holds one panel per row, and
 * raceRangeStart is the race index shown in the first row. Paging moves the window by the panel
 * count and then focuses the first panel. Focusing marks that race as selected, pushes it to the
 * info panel, and tells the enclosing StandingsScreen.
 */
using UnityEngine;

public class SeasonBrowser : MonoBehaviour
{
	
	public GameData gameData;
	public int raceIndex;
    public int seasonNumber;

	public int raceRangeStart;
	
	public SeasonBrowserRacePanel[] racePanels;
	
	RaceDetails focusedRace;
    public StandingsRaceDetailsPanel raceInfoPanel;
	
	public void Reset()
    {
        focusedRace = null;
    }

    public void Unload()
    {
        foreach (SeasonBrowserRacePanel panel in racePanels)
        {
            panel.Unload();
        }
    }
	
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		if (gameData != null)
		{
			for (int row=0; row<racePanels.Length; row++)
			{
				int currentRace = raceRangeStart + row;
				
				SeasonBrowserRacePanel panel = racePanels[row];
				// Rows past the last race are hidden instead of being filled.
				if (currentRace < gameData.races.Length)
				{
					panel.MakePanelVisible(true);
					panel.raceDetails = gameData.races[currentRace];
					panel.selected = (panel.raceDetails == focusedRace);
					panel.SyncChildren();
				}
				else
				{
					panel.MakePanelVisible(false);
				}
			}
		}
	}
	
	public void OnRacePanelClicked(SeasonBrowserRacePanel panel)
	{
		FocusOnPanel(panel);
	}
	
	/// <summary>
	/// Resyncs so that only the panel whose race matches focusedRace is drawn as selected.
	/// </summary>
	void FocusOnPanel( SeasonBrowserRacePanel panel )
	{
		focusedRace = panel.raceDetails;
		SyncChildren();

        if( raceInfoPanel != null )
        {
            raceInfoPanel.raceDetails = panel.raceDetails;
            raceInfoPanel.SyncChildren();
        }
		
		StandingsScreen standingsScreen = IterationTools.FindComponentInParents<StandingsScreen>(gameObject);
		if (standingsScreen != null)
		{
			standingsScreen.OnRaceBrowserSelectedNewRace(panel.raceDetails);
		}
	}
	
	public void StartBrowsing(int _initialRace)
	{
		raceRangeStart = _initialRace;
		// SyncChildren has to run first, because FocusOnPanel reads racePanels[0].raceDetails,
		// which it sets. This needs at least one panel.
		SyncChildren();	

		FocusOnPanel(racePanels[0]);
	}
	
	public void BrowseToPriorRaces()
	{
		if( CanProgressToPriorRaces )
		{
			raceRangeStart -= racePanels.Length;
			SyncChildren();
	
			FocusOnPanel(racePanels[0]);
		}
	}
	
	public void BrowseToNextRaces()
	{
		if( CanProgressToNextRaces )
		{
			raceRangeStart += racePanels.Length;
			SyncChildren();
	
			FocusOnPanel(racePanels[0]);
		}
	}
	
	public bool CanProgressToPriorRaces
    {
        get
        {
            // Going back is allowed only if the new start stays at or after raceIndex. With 4
            // panels and raceIndex 2, a start of 6 may go back (6 - 4 = 2), but a start of 5 may
            // not.
            return (raceRangeStart - racePanels.Length >= raceIndex);
        }
    }
	
	public bool CanProgressToNextRaces
    {
        get
        {
            // With 10 races and 4 panels, a start of 6 cannot advance because 10 is not less than
            // 10.
            return (raceRangeStart + racePanels.Length < gameData.races.Length);
        }
    }
}
