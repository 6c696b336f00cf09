/*
 * Runs a scrolling team picker with a set of driver buttons below it. When a scroll ends, the
 * centered panel's team becomes selected, which clears the driver choice and refills the driver
 * buttons. The confirm button stays locked until a driver is picked. Confirming updates the driver
 * tags and then sends a configured message to a target object.
 */
using UnityEngine;

public class TeamSelectMenu : MonoBehaviour 
{	
	public DriverList driverList;
	
	public GameObject templatePanel;
	public PanelScrollMenu scrollMenu;
	public UIGrid grid;
	public TeamSelectPanel[] teamPanels;
	public DriverSelectButton[] driverButtons;
	public MenuButton2 confirmButton;
	
	public GameObject onConfirmedTarget;
	public string onConfirmedFunctionName;
	
	public TeamSelectPanel initialPanel;
	
	public TeamDetails currentlySelectedTeam;
	public DriverDetails currentlySelectedDriver;
	
	void Start()
	{
		// Selection follows the scroll: the team is chosen when centering finishes, not when a
		// panel is tapped.
		scrollMenu.centerOnChild.onFinished = OnTeamScrollFinished;
		
		if(initialPanel != null)
		{
			// The initial panel is selected directly as well as centered, so a team is set even
			// before any scroll callback fires.
			scrollMenu.CenterOnChild(initialPanel.gameObject);
			SelectTeam(initialPanel);
		}
	}
	
	void OnTeamScrollFinished()
	{
		TeamSelectPanel teamPanel = scrollMenu.centerOnChild.centeredObject.GetComponent<TeamSelectPanel>();
		if(teamPanel != null)
			SelectTeam(teamPanel);
	}
	
	void SelectTeam(TeamSelectPanel teamPanel)
	{
		// Choosing the team that is already selected does nothing, so the current driver choice
		// survives re-centering on the same panel.
		if(teamPanel.teamDetails != currentlySelectedTeam)
		{
			currentlySelectedDriver = null;
			currentlySelectedTeam = teamPanel.teamDetails;
			RefreshDriverButtons();
			SyncTeamPanels();
		}
	}
	
	public void Unload()
	{
		foreach(TeamSelectPanel teamPanel in teamPanels)
			teamPanel.Unload();
	}
	
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		SyncTeamPanels();
		RefreshDriverButtons();
	}
	
	void SyncTeamPanels()
	{
		foreach(TeamSelectPanel teamPanel in teamPanels)
		{
			teamPanel.selected = (teamPanel.teamDetails == currentlySelectedTeam);
			teamPanel.SyncChildren();
		}
	}
	
	void RefreshDriverButtons()
	{
		int nextButton = 0;
		
		if(currentlySelectedTeam != null)
		{
			foreach(DriverDetails driver in currentlySelectedTeam.Drivers)
			{
				// Drivers fill the buttons in order, and having more drivers than buttons throws.
				// For example, 2 drivers with 3 buttons leaves the third button with null details.
				if(nextButton >= driverButtons.Length)
					throw new System.Exception(string.Format("Not enough driver buttons for {0}, which has {1} drivers",
						currentlySelectedTeam.displayName, currentlySelectedTeam.Drivers.Count));
				DriverSelectButton driverButton = driverButtons[nextButton++];
				driverButton.driverDetails = driver;
				driverButton.selected = (driver == currentlySelectedDriver);
			}
		}
		
		for(;nextButton<driverButtons.Length;++nextButton)
		{
			driverButtons[nextButton].driverDetails = null;
		}
		
		foreach(DriverSelectButton driverButton in driverButtons)
			driverButton.SyncChildren();
		
		if(confirmButton != null)
		{
			confirmButton.locked = (currentlySelectedDriver == null);
			confirmButton.SyncChildren();
		}
	}
	
	public void OnDriverSelect(DriverSelectButton driverButton)
	{
		currentlySelectedDriver = driverButton.driverDetails;
		RefreshDriverButtons();
	}
	
	public void OnTeamSelectPanelClick(TeamSelectPanel teamPanel)
	{
		scrollMenu.CenterOnChild(teamPanel.gameObject);
	}
	
	void OnDriverConfirmed()
	{
		if(Appoxee.instance != null)
		{
			// All driver tags are removed before the chosen one is added, so at most one driver
			// tag from this list remains.
			Appoxee.instance.RemoveTags(GetAllDriverTags());
			Appoxee.instance.AddTag(GetDriverTag(currentlySelectedDriver));
		}
		
		// The message is sent only when a target is set and the function name is non-empty.
		if(onConfirmedTarget != null && onConfirmedFunctionName.Length > 0)
		{
			onConfirmedTarget.SendMessage(onConfirmedFunctionName);
		}
	}
	
	System.Collections.Generic.List<string> GetAllDriverTags()
	{
		System.Collections.Generic.List<string> tags = new System.Collections.Generic.List<string>();
		foreach( System.Collections.Generic.KeyValuePair<int,DriverDetails> driverPair in driverList.Drivers )
		{
			tags.Add("SD_"+driverPair.Value.name.Replace(" ", string.Empty));
		}
		return tags;
	}
	
	string GetDriverTag( DriverDetails driver )
	{
		// Spaces are removed from the name, so a driver named "A B" gives the tag "SD_AB".
		return "SD_"+driver.name.Replace(" ", string.Empty);
	}
}
