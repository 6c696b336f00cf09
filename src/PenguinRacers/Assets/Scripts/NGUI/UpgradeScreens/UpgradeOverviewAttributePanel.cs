/*
 * Drives one attribute's pane on the upgrade screens. It reads the attribute from driverState by
 * attributeType. SyncChildren then pushes that state, and the focused specialisation, into the
 * child specialisation panels, the suitability control and the research purchase panel. Update
 * calls SyncChildren whenever NeedsRefresh holds. Clicks and purchase events from the children
 * come in through the On... methods. They are forwarded to the nearest UpgradeOverviewScreen and,
 * for focus changes, also to a PreRaceSetupScreen ancestor.
 */
using System;
using UnityEngine;

public class UpgradeOverviewAttributePanel : MonoBehaviour
{
    public DriverState driverState;
    public UpgradeAttributeType attributeType;
    /// <summary>
    /// The specialisation whose cost, suitability and purchase options this pane shows; clicks
    /// change it.
    /// </summary>
    public UpgradeSpecialisation.Type focusedSpecialisation = UpgradeSpecialisation.Type.General;
    
    /// <summary>
    /// When false, a click on a locked specialisation plays an error sound and leaves the focus
    /// unchanged.
    /// </summary>
    public bool allowSelectionOfLockedSpecialisations = true;
    public bool highlightInitialUpgrade = true;
    /// <summary>
    /// When true, every child panel is shown unlocked with its research bar; when false, lock state
    /// comes from the attribute.
    /// </summary>
    public bool showUpgradePotential = true;
    
    public bool highlightTitle;
    public bool flashTitle;
    
    /// <summary>
    /// Zero-based position; the label shows paneIndex + 1 over paneCount, so 0 of 3 reads "1/3".
    /// </summary>
    public int paneIndex;
    public int paneCount;
    
    public UILabel paneLabel;
    public UILabel attributeName;
    public UISprite icon;
    public UISlicedSprite iconBackdrop;
    public StandardBar titleBar;
    public StandardBarFlasher titleBarFlasher;
    public UILabel capacityLabel;
    public SuitabilityControl suitabilityControl;
    public ResearchPurchasePanel researchPurchasePanel;
    public UpgradeOverviewSpecialisationPanel[] specialisationPanels;
    
    
    [ContextMenu("Setup")]
    public virtual void Setup()
    {
        // Run from the context menu to collect every specialisation panel under this object.
        specialisationPanels = IterationTools.FindInChildren<UpgradeOverviewSpecialisationPanel>(gameObject).ToArray();
    }
    
    /// <summary>
    /// Looked up fresh on each read; null when no driverState is set.
    /// </summary>
    public UpgradeAttributeState Attribute
    {      
        get
        {
            if(driverState != null)
            {
                return driverState.AttributeWithType(attributeType);
            }
            
            return null;
        }
    }
    
    /// <summary>
    /// Starts negative, which NeedsRefresh treats as never synced.
    /// </summary>
    float lastSyncedProgress = -1;
    void Update()
    {
       if(NeedsRefresh)
       {
            SyncChildren();
       }       
    }
    
    bool NeedsRefresh
    {
        get
        {
            if(lastSyncedProgress < 0)
            {
                return true;
            }
            
            // Uses a tolerance compare so float noise in the progress does not count as a change.
            if(!Mathf.Approximately(lastSyncedProgress, CurrentProgress))
            {
                return true;
            }
            
            return false;
        }
    }
    
    /// <summary>
    /// Reports upgrade progress while an upgrade runs, otherwise the attribute's average level; 0
    /// when there is no attribute.
    /// </summary>
    float CurrentProgress
    {
        get
        {
            UpgradeAttributeState attribute = Attribute;
            if(attribute != null)
            {              
                if(attribute.IsBeingUpgraded)
                {
                    return attribute.UpgradeProgress;
                }
                else
                {
                    return attribute.AverageLevel;
                }
            }
            
            return 0;
        }
    }
    
    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        UpgradeAttributeState attribute = Attribute;
        
        if(paneLabel != null)
        {
            paneLabel.text = string.Format("{0}/{1}", paneIndex + 1, paneCount);
        }
        
        // Without an attribute, only the pane label above is updated.
        if(attribute != null)
        {           
            if(attributeName != null)
            {
                attributeName.text = StringDB.Get(attribute.Type.displayName).ToUpper();
            }
            
            if(titleBarFlasher != null)
            {
                titleBarFlasher.SetFlashing(flashTitle); 
            }
            
            if(icon != null)
            {
                icon.spriteName = attribute.Type.iconName;
                icon.MakePixelPerfect();
            }
            
            if(iconBackdrop != null)
            {
                // A highlighted title uses the red backdrop, otherwise grey.
                iconBackdrop.spriteName = highlightTitle ? "BAR_RED" : "BAR_GREY";
            }
            
            if(capacityLabel != null)
            {   
                // "N0" gives a whole number with group separators, for example 12500 becomes
                // "12,500" in a culture that uses commas. The result replaces %CAPACITY% in the
                // localised label.
                string capacity = attribute.SpecialisationData(focusedSpecialisation).capacityCost.ToString("N0");
                string capacityString = StringDB.Get("CAPACITY_LABEL");
                capacityLabel.text = capacityString.Replace("%CAPACITY%", capacity);
            }
            
            if(specialisationPanels != null)
            {
                foreach(UpgradeOverviewSpecialisationPanel panel in specialisationPanels)
                {
                    panel.driverState = driverState;
                    panel.attributeBeingModified = attribute;
                    // Only panels whose specialisation matches the focus are marked selected.
                    panel.selected = (panel.specialisation == focusedSpecialisation);
                    panel.showUpgradePotential = showUpgradePotential;
                    if(showUpgradePotential)
                    {
                        panel.locked = false;
                    }
                    else
                    {
                        panel.locked = !attribute.SpecialisationUnlocked(panel.specialisation);
                    }
                    // True only for the panel holding the driver's fixed initial-upgrade attribute
                    // and specialisation pair, and it flashes only when highlightInitialUpgrade is
                    // on.
                    bool isInitialUpgrade = attribute.attributeType == DriverState.kInitialUpgradeAttribute && panel.specialisation == DriverState.kInitialUpgradeSpecialisation;
                    if(highlightInitialUpgrade)
                    {
                        panel.flashTitle = isInitialUpgrade;
                    }
                    else
                    {
                        panel.flashTitle = false;
                    }
                    // Called last, after every field above is set, so the panel draws with the new
                    // values.
                    panel.SyncChildren();
                }
            }
            
            if(suitabilityControl != null)
            {
                UpgradeSpecialisation upgrade = attribute.SpecialisationData(focusedSpecialisation);
                // A null specialisation entry leaves the suitability control as it was.
                if(upgrade != null)
                {
                    suitabilityControl.suitability = upgrade.suitability;
                    suitabilityControl.SyncChildren();
                }
            }
            
            if(researchPurchasePanel != null)
            {
                // An unlocked specialisation is shown as development, a locked one as research;
                // these are StringDB keys, not display text.
                if(attribute.SpecialisationUnlocked(focusedSpecialisation))
                {
                    researchPurchasePanel.researchTimePrompt = "UPGRADE_ATTRIBUTE_DEVELOPMENT_TIME_PROMPT";
                    researchPurchasePanel.upgradingProgressText = "UPGRADE_DEVELOPING";
                }
                else
                {
                    researchPurchasePanel.researchTimePrompt = "UPGRADE_ATTRIBUTE_RESEARCH_TIME_PROMPT";
                    researchPurchasePanel.upgradingProgressText = "UPGRADE_RESEARCHING";
                }
                
                researchPurchasePanel.driver = driverState;
                researchPurchasePanel.attribute = attribute;
                researchPurchasePanel.specialisation = focusedSpecialisation;
                researchPurchasePanel.SyncChildren();
            }
        }
        
    }
   
    /// <summary>
    /// Clicking the focused specialisation again does nothing. A new focus is synced here before
    /// the parents are told, so they read the updated focusedSpecialisation. Both parent screens
    /// are notified when both are ancestors.
    /// </summary>
    public void OnSpecialisationClicked(UpgradeOverviewSpecialisationPanel specialisationPanel)
    {
        if(!allowSelectionOfLockedSpecialisations && !Attribute.SpecialisationUnlocked(specialisationPanel.specialisation))
        {
            AudioController.PlayEvent("SFX_ERROR");
            return;
        }
        
        if(focusedSpecialisation != specialisationPanel.specialisation)
        {
            AudioController.PlayEvent("SFX_SELECT");
            focusedSpecialisation = specialisationPanel.specialisation;
            
            SyncChildren();
            UpgradeOverviewScreen overviewScreen = IterationTools.FindComponentInParents<UpgradeOverviewScreen>(gameObject);
            if(overviewScreen != null)
            {
                overviewScreen.OnFocusedSpecialisationChanged(Attribute, focusedSpecialisation);
            }

            PreRaceSetupScreen quickUpgrade = IterationTools.FindComponentInParents<PreRaceSetupScreen>(gameObject);
            if(quickUpgrade != null)
            {
                quickUpgrade.OnFocusedSpecialisationChanged(Attribute, focusedSpecialisation);
            }
        }
    }
    
    /// <summary>
    /// Forwards to the screen, which records analytics, starts research and resyncs.
    /// </summary>
    public void OnDevelopPurchased()
    {
        Debug.Log("UpgradeOverviewAttributePanel.OnDevelopPurchased");  
        
        UpgradeOverviewScreen screen = IterationTools.FindComponentInParents<UpgradeOverviewScreen>(gameObject);
        if(screen != null)
        {
            screen.OnDevelopPurchased(Attribute, focusedSpecialisation);
        }
        
    }
    
    /// <summary>
    /// Forwards a premium purchase of the focused specialisation to the enclosing overview screen.
    /// </summary>
    public void OnImportPurchased()
    {
        Debug.Log("UpgradeOverviewAttributePanel.OnImportPurchased");  
        
        UpgradeOverviewScreen screen = IterationTools.FindComponentInParents<UpgradeOverviewScreen>(gameObject);
        if(screen != null)
        {
            screen.OnImportPurchased(Attribute, focusedSpecialisation);
        }
    }
    
    /// <summary>
    /// Lets the overview screen resync all panels once an upgrade finishes.
    /// </summary>
    public void OnUpgradeComplete()
    {
        Debug.Log("UpgradeOverviewAttributePanel.OnUpgradeComplete");
        
        UpgradeOverviewScreen screen = IterationTools.FindComponentInParents<UpgradeOverviewScreen>(gameObject);
        if(screen != null)
        {
            screen.OnUpgradeComplete();
        }
    }
}
