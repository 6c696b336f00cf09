/*
 * Builds a scrollable menu of season tiers from a delimited string and creates one panel per tier
 * under the grid. Tiers above the profile's unlocked tier are locked. When the scroll settles on a
 * panel, it shows either the confirm button or the purchase button and selects that tier.
 * Selecting a tier clears the chosen driver and fills the driver buttons with that tier's drivers.
 * Choosing a driver then lets the confirm button unlock.
 */
using UnityEngine;

public class TeirSelectMenu : MonoBehaviour 
{	
	public DriverList driverList;
	
	public GameObject templatePanel;
	public PanelScrollMenu scrollMenu;
	public UIGrid grid;
	public GameObject teirPanelPrefab;
	public TeirSelectPanel[] teirPanels;
	public DriverSelectButton[] driverButtons;
	public MenuButton2 confirmButton;
	
	public PurchaseButtonPair bucksButton;
	
	
	public GameObject onConfirmedTarget;
	public string onConfirmedFunctionName;
	
	public TeirSelectPanel initialPanel;
	
	public SeasonTeir currentlySelectedTeir;
	public DriverDetails currentlySelectedDriver;
	
	private UserProfile userProfile;
	
	
	/// <summary>
	/// Caches the profile from the root Game's state on first success. While no state exists it
	/// returns null, and it retries on later calls because the cache stays null.
	/// </summary>
	private UserProfile getUserProfile()
	{
		if(userProfile == null)
		{
			Game gameRoot = Game.FindRootGameObject(gameObject);
			if(gameRoot.State != null)
			{
				this.userProfile = gameRoot.State.Profile;
			}
			else
			{
				DebugOut.LogError("Has no game state!");
			}
		}
		return userProfile;
	}
	
	void Start()
	{
		// Registered before any centering so that every settled scroll is routed to
		// OnTeirScrollFinished.
		scrollMenu.centerOnChild.onFinished = OnTeirScrollFinished;
		
		if(initialPanel != null)
		{
			scrollMenu.CenterOnChild(initialPanel.gameObject);
			SelectTeir(initialPanel);
		}
		
		DebugOut.Log("Getting user profile!");
		getUserProfile();
		if(userProfile == null)
		{
			DebugOut.Log("Has no user profile yet!");
		}
		Game gameRoot = Game.FindRootGameObject(gameObject);
		bucksButton.gameState = gameRoot.State;
		bucksButton.userProfile = getUserProfile();
		
		// Uses the server's tier string when a listener exists, otherwise a built-in string in the
		// same format.
		if(ServerListener.Instance() != null)
		{
			DebugOut.Log("Reading from server in stance!");
			ParseTeirsFromString(ServerListener.Instance().m_teirs);
		}
		else
		{
			DebugOut.Log("Reading from debug string");
			ParseTeirsFromString("0,5,98,95,35,33,51,21,87,6,777/1,6,55,10,34,14,7,93,83,47,30/2,7,27,17,43,31,42,9,11,13,38/3,8,22,78,39,05,99,02,01,56/4,9,48,20,29,18,88,24,16,15");
		}
		
		
	}
	
	/// <summary>
	/// Tiers are separated by '/' and each tier is a comma list: eBucks cost, level cost, then
	/// driver IDs. The tier number is its position. For example "10,3,7,8/20,5,9" gives tier 0
	/// costing 10 bucks at level 3 with drivers 7 and 8, and tier 1 costing 20 at level 5 with
	/// driver 9.
	/// </summary>
	public void ParseTeirsFromString(string data)
	{
		if(data == null || data == string.Empty)
		{
			DebugOut.Log("Got null string!");
			return;
		}
		string[] teirDatas = data.Split(new char[]{'/'});
		teirPanels = new TeirSelectPanel[teirDatas.Length];
		DebugOut.Log("Has "+teirDatas.Length+" teirs");
		for(int i=0; i<teirDatas.Length; ++i)
		{
			string teirText = teirDatas[i];
			string[] teirValues = teirText.Split(new char[]{','});
			SeasonTeir teir = new SeasonTeir();
			teir.teirNumber = i;
			// A cost that fails to parse becomes 0, because TryParse writes 0 on failure.
			int.TryParse(teirValues[0], out teir.ebucksCost);
			int.TryParse(teirValues[1], out teir.levelCost);
			
			for(int j=2; j<teirValues.Length; j++)
			{
				int newDriverID = -1;
				// IDs that aren't numbers or aren't in the driver list are skipped silently.
				if(int.TryParse(teirValues[j], out newDriverID))
				{
					if(driverList == null)
					{
						DebugOut.LogError("TeirSelectMenu needs a driver list!!");
					}
					else
					{
						if(driverList.Drivers == null)
						{
							// Builds the driver dictionary on demand the first time an ID is
							// looked up.
							driverList.RefreshDriverDetails();
						}
						if(driverList.Drivers.ContainsKey(newDriverID))
						{
							teir.driversInTeir.Add(driverList.Drivers[newDriverID]);
						}
					}
				}
			}
			
			GameObject teirObject = Instantiate(teirPanelPrefab) as GameObject;
			DebugOut.Log("Creating Teir"+i);
			teirObject.name = "Teir"+i;
			teirObject.transform.parent = grid.transform;
			// After reparenting, the local position and scale are reset so the panel starts at the
			// grid's origin at unit size.
			teirObject.transform.localPosition = Vector3.zero;
			teirObject.transform.localScale = new Vector3(1,1,1);
			
			TeirSelectPanel teirPanel = teirObject.GetComponent<TeirSelectPanel>();
			teirPanel.teir = teir;
			teirPanels[i] = teirPanel;
		}
		CheckLevels();
		
		initialPanel = teirPanels[0];
		// SelectTeir ignores a tier equal to the current one. Clearing it first makes the direct
		// call below fully refresh tier 0 without waiting for a scroll.
		currentlySelectedTeir = null;
		scrollMenu.CenterOnChild(initialPanel.gameObject);
		OnTeirScrollFinished();
	}
	
	/// <summary>
	/// Raises the profile's unlockedSeasonTeir to the highest index whose level cost the player
	/// meets, and never lowers it. Tiers numbered above it are locked. For example, level 5 with
	/// costs 0, 3 and 8 unlocks tier 1 and locks tier 2.
	/// </summary>
	void CheckLevels()
	{
		for(int i=0; i<teirPanels.Length; ++i)
		{
			if(teirPanels[i].teir != null && getUserProfile() != null)
			{
				if(getUserProfile().playerLevel >= teirPanels[i].teir.levelCost && getUserProfile().unlockedSeasonTeir < i)
				{
					getUserProfile().unlockedSeasonTeir = i;
				}
				teirPanels[i].locked = (teirPanels[i].teir.teirNumber > getUserProfile().unlockedSeasonTeir);
				
			}
		}
	}
	
	void OnTeirScrollFinished()
	{
		// The centred panel decides which button shows: a locked tier shows the purchase button
		// with its cost, and an unlocked tier shows confirm.
		TeirSelectPanel teirPanel = scrollMenu.centerOnChild.centeredObject.GetComponent<TeirSelectPanel>();
		if(teirPanel != null)
		{
			if(teirPanel.locked)
			{
				DebugOut.Log("Locking teir!");
				confirmButton.gameObject.SetActive(false);
				confirmButton.enabled = false;
				confirmButton.SyncChildren();
				bucksButton.bucksAmount = teirPanel.ebucksCost;
				bucksButton.gameObject.SetActive(true);
				bucksButton.enabled = true;
				bucksButton.SyncChildren();
				
				
			}
			else
			{
				DebugOut.Log("unlocking teir!");
				confirmButton.gameObject.SetActive(true);
				confirmButton.enabled = true;
				confirmButton.SyncChildren();

				bucksButton.gameObject.SetActive(false);
				bucksButton.enabled = false;
				bucksButton.SyncChildren();
			}
			SelectTeir(teirPanel);
		}
	}
	
	void SelectTeir(TeirSelectPanel teirPanel)
	{
		// Re-selecting the current tier keeps the chosen driver.
		if(teirPanel.teir != currentlySelectedTeir)
		{
			currentlySelectedDriver = null;
			currentlySelectedTeir = teirPanel.teir;
			RefreshDriverButtons();
			SyncTeirPanels();
		}
	}
	
	public void Unload()
	{
		if(teirPanels != null)
		{
			foreach(TeirSelectPanel teirPanel in teirPanels)
				teirPanel.Unload();
		}
	}
	
	[ContextMenu("Sync Children")]
	public void SyncChildren()
	{
		CheckLevels();
		SyncTeirPanels();
		RefreshDriverButtons();
	}
	
	void SyncTeirPanels()
	{
		foreach(TeirSelectPanel teirPanel in teirPanels)
		{
			teirPanel.selected = (teirPanel.teir == currentlySelectedTeir);
			teirPanel.SyncChildren();
		}
	}
	
	/// <summary>
	/// Fills the buttons in order with the tier's drivers and clears the rest. It throws if the
	/// tier has more drivers than there are buttons. Confirm stays locked until a driver is chosen.
	/// </summary>
	void RefreshDriverButtons()
	{
		int nextButton = 0;
		
		if(currentlySelectedTeir != null)
		{
			foreach(DriverDetails driver in currentlySelectedTeir.driversInTeir)
			{
				if(nextButton >= driverButtons.Length)
					throw new System.Exception(string.Format("Not enough driver buttons for {0}, which has {1} drivers",
						currentlySelectedTeir.displayName, currentlySelectedTeir.driversInTeir.Count));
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
	
	public void OnPurchaseWithBucks()
	{
		// After the profile unlock, locks are re-derived from unlockedSeasonTeir. The scroll
		// handler then re-runs so the buttons for the centred panel update.
		getUserProfile().UnlockSeasonMode();
		foreach(TeirSelectPanel teirPanel in teirPanels)
		{
			teirPanel.locked = (teirPanel.teir.teirNumber > getUserProfile().unlockedSeasonTeir);	
		}
		OnTeirScrollFinished();
	}
	
	public void OnTeirSelectPanelClick(TeirSelectPanel teirPanel)
	{
		// Selection follows from the scroll-finished callback, not from this call.
		scrollMenu.CenterOnChild(teirPanel.gameObject);
	}
	
	void OnDriverConfirmed()
	{
		// Sends the confirmation by method name. It does nothing when no target is set or the name
		// is empty.
		if(onConfirmedTarget != null && onConfirmedFunctionName.Length > 0)
		{
			onConfirmedTarget.SendMessage(onConfirmedFunctionName);
		}
	}
}
