using UnityEngine;
#if !UNITY_FLASH
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
#endif

/// <summary>
/// The Game is intended to hold the current state of the entire game.</summary>
public class Game : MonoBehaviour 
{
    /// <summary>
    /// The most important attribute. This oversees all user interface.</summary>
    public FrontEnd FrontEnd;
    
    /// <summary>
    /// All game objects and resources which are specific to the current
    /// track are stored in this object. Only objects in this obejct will be
    /// destroyed when loading a new track.</summary>
    public GameState State;
    
    /// <summary>
    /// All permanent globally available game data, such as driver and team
    /// records, and race information.</summary>
    public GameData Data;

    /// <summary>
    /// Should be set to true when compiling a release 
    /// </summary>
    public static readonly bool finalBuild = true;

    public static readonly bool energyMechanicsEnabled = true;

    /// <summary>
    /// Contributes to the creation of a cheat mode. Has nothing to do with
    /// the taking of exceptions.
    /// </summary>
    public static readonly bool screenshotsEnabled = false;

    /// <summary>
    /// Contributes to the creation of a cheat mode. Means that collisions
    /// will do no damage at all.
    /// </summary>
    public static readonly bool freewheelEnabled = false;


    [HideInInspector]
    public BackgroundLevelManager backgroundLevelManager;
    
    /// <summary>
    /// Popup instance that mentors player about how to play the game
    /// </summary>
    [HideInInspector]
    public TutorialPopup tutorialPopup;
    
    private static PlayerPrefsKeyStore s_playerPrefsKeyStore = new PlayerPrefsKeyStore();
    
    /// <summary>
    /// Does nothing but prevent the Game object from being destroyed when
    /// we change track (which would only happen when playing in-editor, as
    /// each track is its own unique scene with its own Game object).</summary>
    void Awake() 
    {
        DontDestroyOnLoad(this);
    }
    
    void Start()
    {
        if (ServerListener.Instance() != null) {
            ServerListener.Instance().GetServerData();
            initGameData();//will not have data at this point, but will add init options for livetuning
        }

        if (Application.genuineCheckAvailable)
        {
            if (Application.genuine)
            {
                Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GLOBAL, "Genuine user :)", "genunieCheck", 1);
            }
            else
            {
                Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GLOBAL, "Possible piracy detected!!", "genunieCheck", 1);
            } 
        }
        else
        {
            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GLOBAL, "Unable to verify", "genunieCheck", 1);   
        }
    }
    
    /// <summary>
    /// Return a Game object above the speceified object in the Unity object
    /// tree.</summary>
    public static Game FindRootGameObject(GameObject startObject)
    {
        Game game = null;
        GameObject node = startObject;
        while (node != null) 
        {
            if (node.GetComponent<Game>())
            {
                if (game != null)
                {
                    DebugOut.LogError(string.Format("More than one "
                        + "Game object in the tree ({0} and {1})",
                        game.name, node.name));
                }
                game = node.GetComponent<Game>();
            }
            if (node.transform.parent != null)
            { node = node.transform.parent.gameObject; }
            else
            { node = null; }
        }
        if (game != null) { return game; }
        else { return FindTopLevelGameObject(); }
    }
    
    /// <summary>
    /// Return the Game object which we assume is the root of all other objects</summary>
    public static Game FindTopLevelGameObject()
    {
        Game game = null;
        foreach (GameObject go in (GameObject[])FindObjectsOfType(
            typeof(GameObject)))
        {
            if ((go.GetComponent<Game>() != null) 
                && (go.transform.parent == null))
            {
                if (game != null)
                {
                    DebugOut.LogError(string.Format("More than one Game "
                        + "object at the top level ({0} and {1})", game.name,
                        go.name));
                }
                game = go.GetComponent<Game>();
            }
        }
        return game;
    }

    /// <summary>
    /// Show the add energy popup
    /// </summary>
    /// <param name="dismissedDelegate">Dismissed delegate.</param>
    public static void ShowAddEnergyPopup(EnergyPopup.OnDismissedDelegate dismissedDelegate)
    {
        Game game = FindTopLevelGameObject();
        if(game != null && game.FrontEnd != null)
        {
            EnergyPopup popup = game.FrontEnd.FindPopup("EnergyPopup") as EnergyPopup;
            if((bool)popup)
            {
                popup.Show(dismissedDelegate);
                return;
            }
        }
        
        throw new System.Exception("Failed to find an EnergyPopup to show");
    }
    
    public static bool TriggerTutorialPopupWithLines(string line_prefix, TutorialPopup.TutorialAcknowledgedDelegate completionDelegate, OwnerCrewChiefPopup.TriggerOptions options)
    {
        Game game = FindTopLevelGameObject();
        if(game != null)
        {
            bool trigger_tutorial = true;
            if(game.State.Profile != null)
            {
                if((options & OwnerCrewChiefPopup.TriggerOptions.ForceTutorial) != 0)
                {
                    trigger_tutorial = true;
                }
                else
                {
                    trigger_tutorial = !game.State.Profile.TutorialAlreadySeen(line_prefix);
                }
            }
            if(trigger_tutorial && game.tutorialPopup != null)
            {
                if(game.State.Profile != null) { game.State.Profile.MarkTutorialAsSeen(line_prefix); }
                game.tutorialPopup.TriggerWithLines(line_prefix, completionDelegate, options);
                return true;
            }
            else if(game.tutorialPopup == null)
            {
                DebugOut.LogError("No tutorial popup, can't trigger tutorial " + line_prefix);
            }
        }
        else
        {
            DebugOut.LogWarning("No Game, can't trigger tutorial " + line_prefix);
        }
        return false;
    }
    
    public static bool TriggerTutorialPopupWithLines(string line_prefix, OwnerCrewChiefPopup.TriggerOptions options)
    {
        return Game.TriggerTutorialPopupWithLines(line_prefix, null, options);
    }
    
    public static bool TriggerTutorialPopupWithLines(string line_prefix)
    {
        return Game.TriggerTutorialPopupWithLines(line_prefix, OwnerCrewChiefPopup.TriggerOptions.None);
    }

    #region Save/Load Game data

    /// <summary>
    /// Create a string that represents the current set of game data parameters.
    /// </summary>
    /// <returns></returns>
    public string CreateGameDataString()
    {
        string retVal = TuningSimulator.CreateTuningDataString() + ";"
                        + RaceActionSimulator.PrintRaceDataString() + ";"
                        + CreateUpgradeString();
        return retVal;
    }

    /// <summary>
    /// Waits until we have game data loaded from the web service, then attempts to assign it.
    /// Y'know, for when it's inconvenient. 
    /// </summary>
    /// <returns></returns>
    IEnumerator waitForGameData()
    {
        if (ServerListener.Instance()) {
            bool bWaited = false;
            //sometime this fails (not sure exactly why) so lets wait again, one more time
            while (true)
            {
                if (bWaited || ServerListener.Instance() == null || ServerListener.Instance().m_bReceivedData == true)
                {
                    DebugOut.Log("WaitForInitComplete final call");
                    initGameData();
                    break;
                }
                else
                {
                    DebugOut.Log("WaitForInitComplete yielding for time");

                    bWaited = true;
                    yield return new WaitForSeconds(4f);
                }
            }
        }
    }

    private void initGameData()
    {
        //parse tuning data
        TuningSimulator.ParseTuningData(ServerListener.Instance().m_tuningData);

        //parse race data
        RaceActionSimulator.ParseRaceData(ServerListener.Instance().m_raceData);

        //parse driver state LUT data
        DriverState.ParseSimulationParameters(ServerListener.Instance().m_simulationParameters);

        //parse upgrade data
        parseUpgrades(ServerListener.Instance().m_upgradeData);

        //parse level up data
        parseLevelUp(ServerListener.Instance().m_levelData);

        //parse sponsor skin data
        UnityEngine.Object cpm_obj = FindObjectOfType(typeof(CarPrefabManager));
        CarPrefabManager cpm = (CarPrefabManager)cpm_obj;
        if (cpm)
        {
            cpm.ParseSponsorDetails(ServerListener.Instance().m_skins);
        }
        
        //parse season details
        GameObject tsmGO = GameObject.Find("season.teirselect");
        if (tsmGO != null)
        {
            TeirSelectScreen tss = tsmGO.GetComponent<TeirSelectScreen>();
            if (tss)
            {
                DebugOut.Log("initing teirs!");
                tss.menu.ParseTeirsFromString(ServerListener.Instance().m_teirs);
            }
            else
            {
                DebugOut.Log("Couldn't find tsm!");
            }
        }
        else
        {
            DebugOut.Log("Couldn't find season.teirselect!");
        }

        //parse target bonus
        RewardMechanics.ParseTargetBonusServerData(ServerListener.Instance().m_raceRewards);

        //parse energy mechanics
        if (this.State.Profile.energyMechanics != null)
        {
            this.State.Profile.energyMechanics.ParseEnergyData(ServerListener.Instance().m_energyCosts);
        }

        //prase credit provider details, yeah, this requires lots of object queries
        GameObject creditsProviderGO = GameObject.Find("CreditsPackProvider");
        StandardCreditsPackProvider stdCPP = (StandardCreditsPackProvider)creditsProviderGO.GetComponent(typeof(StandardCreditsPackProvider));

        if (stdCPP != null)
        {
            stdCPP.ParseCreditsDetails(ServerListener.Instance().m_creditsData);
        }

        //parse training mechanics
        TrainingMechanics.ParseDataString(ServerListener.Instance().m_trainingMechanics);

        //prase combo pack data
        ComboPurchasePopup.FindInstance(FrontEnd).SetPackSpecifications(ServerListener.Instance().m_comboPacks);

        //parse boost popup data
        BoostPurchasePopup.FindInstance(FrontEnd).ParsePackDataFromString(ServerListener.Instance().m_boostPacks);
    }
    
    private void parseLevelUp(string data)
    {
        if (data == null || data == string.Empty)
        { return; }
        
        string[] szableSets = data.Split('/');
        RewardMechanics.rewardSets = new RewardMechanics.RewardSet[szableSets.Length];
        
        string[] szables = szableSets[0].Split(',');
        RewardMechanics.sponsorLevels = new int[szables.Length];
        for(int i = 0; i < szables.Length; i++)
        {
            int result;
            if(int.TryParse(szables[i], out result))
            {
                RewardMechanics.sponsorLevels[i] = result;
            }
            else
            {
                RewardMechanics.sponsorLevels[i] = -1;
            }
        }
        
        for (int i = 1; i < szableSets.Length; i++)
        {
            string[] rewards = szableSets[i].Split(',');
            int variance = 0;
            int minMoney = 0;
            int maxMoney = 0;
            int bonusBucks = 0;
            int bonusPerkPoint = 0;
            
            bool succeeded = int.TryParse(rewards[0], out variance);
            succeeded &= int.TryParse(rewards[1], out minMoney);
            succeeded &= int.TryParse(rewards[2], out maxMoney);
            succeeded &= int.TryParse(rewards[3], out bonusBucks);
            succeeded &= int.TryParse(rewards[4], out bonusPerkPoint);
            
            if (succeeded)
            {
                RewardMechanics.rewardSets[i] = 
                    new RewardMechanics.RewardSet(variance, minMoney, maxMoney, bonusBucks, bonusPerkPoint);
            }
        }
    }
    
    private void parseUpgrades(string data)
    {
        if (data == null || data == string.Empty)
        { return; }
        
        string[] upgradeSets = data.Split('|');
        if (upgradeSets.Length == 0) 
        { return; }
        
        for (int i = 0; i < upgradeSets.Length; ++i)
        {
            string[] upgradeString = upgradeSets[i].Split('/');
            
            GameObject attrObj = GameObject.Find("UpgradeAttributes/" + upgradeString[0]);
            UpgradeAttribute upgradeAttribute = attrObj.GetComponent<UpgradeAttribute>();
            
            for (int j = 1; j < upgradeString.Length; ++j)
            {
                string[] specialisation = upgradeString[j].Split(',');
                
                int spec;
                if (int.TryParse(specialisation[0], out spec)) 
                {
                    UpgradeSpecialisation spec_obj = upgradeAttribute.GetSpecialisation((UpgradeSpecialisation.Type)spec);
                    
                    float.TryParse(specialisation[1], NumberStyles.Float, CultureInfo.InvariantCulture, out spec_obj.capacityCost);
                    float.TryParse(specialisation[2], NumberStyles.Float, CultureInfo.InvariantCulture, out spec_obj.min1);
                    float.TryParse(specialisation[3], NumberStyles.Float, CultureInfo.InvariantCulture, out spec_obj.max1);
                    float.TryParse(specialisation[4], NumberStyles.Float, CultureInfo.InvariantCulture, out spec_obj.min2);
                    float.TryParse(specialisation[5], NumberStyles.Float, CultureInfo.InvariantCulture, out spec_obj.max2);
                    float.TryParse(specialisation[6], NumberStyles.Float, CultureInfo.InvariantCulture, out spec_obj.min3);
                    float.TryParse(specialisation[7], NumberStyles.Float, CultureInfo.InvariantCulture, out spec_obj.max3);
                    
                    for (int k = 0; k < 5; ++k)
                    {
                        int.TryParse(specialisation[k+8], out spec_obj.costPerLevel[k]);
                    }
                    
                    for (int k = 0; k < 5; ++k)
                    {
                        int.TryParse(specialisation[k+13], out spec_obj.bucksPerLevel[k]);
                    }
                    
                    for (int k = 0; k < 5; ++k)
                    {
                        int.TryParse(specialisation[k+18], out spec_obj.timePerLevel[k]);
                    }
                    
                    if (spec_obj.GetType() == typeof(TrainingSpecialisation))
                    {
                        TrainingSpecialisation trainingSpec = (TrainingSpecialisation)spec_obj;
                        
                        if (trainingSpec != null)
                        {
                            for (int k = 0; k < 5; ++k)
                            {
                                float.TryParse(specialisation[k+23], NumberStyles.Float, CultureInfo.InvariantCulture, out trainingSpec.chanceOfMistakePerLevel[k]);
                            }
                            
                            for (int k = 0; k < 5; ++k)
                            {
                                float.TryParse(specialisation[k+28], NumberStyles.Float, CultureInfo.InvariantCulture, out trainingSpec.efficiencyPerLevel[k]);
                            }                    
                        }
                    }
                }
            }
        }
    }
    
    [ContextMenu ("Create Upgrades String")]
    private string CreateUpgradeString()
    {
        string upgradeString = string.Empty;
        
        GameObject upgradeObj = GameObject.Find("UpgradeAttributes");
        int count = 0;
        foreach (Transform go in upgradeObj.transform) 
        {
            count++;
            
            GameObject attrObj = go.gameObject;
            UpgradeAttribute upgradeAttribute = attrObj.GetComponent<UpgradeAttribute>();
            
            upgradeString += attrObj.gameObject.name + "/";
            
            for (int i = 0; i < upgradeAttribute.Specialisations.Count; ++i)
            {
                UpgradeSpecialisation specialisation = upgradeAttribute.Specialisations[i];
                
                upgradeString += (int)specialisation.specialisation + ",";
                
                upgradeString += specialisation.capacityCost + ",";
                upgradeString += specialisation.min1 + ",";
                upgradeString += specialisation.max1 + ",";
                upgradeString += specialisation.min2 + ",";
                upgradeString += specialisation.max2 + ",";
                upgradeString += specialisation.min3 + ",";
                upgradeString += specialisation.max3 + ",";
      
                    for (int j = 0; j < 5; ++j)
                {
                        upgradeString += specialisation.costPerLevel[j] + ",";
                }
                    
                    for (int j = 0; j < 5; ++j)
                {
                        upgradeString += specialisation.bucksPerLevel[j] + ",";
                }
                
                    for (int j = 0; j < 5; ++j)
                {
                        upgradeString += specialisation.timePerLevel[j] + ",";
                }
                
                if (specialisation is TrainingSpecialisation)
                {
                    TrainingSpecialisation trainingSpec = (TrainingSpecialisation)specialisation;
                    
                    if (trainingSpec != null)
                    {
                        for (int j = 0; j < 5; ++j)
                        {
                            upgradeString += trainingSpec.chanceOfMistakePerLevel[j] + ",";
                        }
                        
                        for (int j = 0; j < 5; ++j)
                        {
                            upgradeString += trainingSpec.efficiencyPerLevel[j] + ",";
                        }                    
                    }
                }
                
                upgradeString = upgradeString.TrimEnd(',');
                
                if (i < upgradeAttribute.Specialisations.Count - 1)
                {
                    upgradeString += "/";
                }
            }
            
            upgradeString += "|";
        }
        
        upgradeString = upgradeString.TrimEnd(new char[] {'|', ','});
        
        DebugOut.Log(upgradeString);

        return upgradeString;
    }

    #endregion

    void serviceNotReadyHandler(string error)
    {
        DebugOut.Log("Service is not ready");
    }
    
    void serviceReadyHandler()
    {
        DebugOut.Log("Service is ready ");
    }

    ///<summary>
    ///NOTE: Base key store on PlayerPrefs. This means that certain values (currently 
    ///those stored using MarkTutorialAsSeen()) will be device-specific; if you like, 
    /// games can keep that data stored in its save game.
    ///</summary>
    public static IPersistentKeyStore DefaultKeyStore
    {
        get 
        { 
            return s_playerPrefsKeyStore; 
        }
    }
}
