/*
 * Renders one specialisation button inside an attribute pane. The parent panel sets driverState,
 * the attribute, the flags and the specialisation, then calls SyncChildren. That shows either the
 * research-and-development bar or the plain development bar, sets the title, and colours the title
 * bar. Selection outranks lock, and lock outranks flashing. Clicks and upgrade-complete events go
 * to the nearest UpgradeOverviewAttributePanel above it.
 */
using System;
using UnityEngine;

public class UpgradeOverviewSpecialisationPanel : MonoBehaviour
{
    public DriverState driverState;
    public UpgradeAttributeState attributeBeingModified;
    public UpgradeSpecialisation.Type specialisation;
    
    public bool selected;
    public bool locked;
    public bool flashTitle;

    /// <summary>
    /// Chooses the research-and-development bar (true) or the plain development bar (false).
    /// </summary>
    public bool showUpgradePotential = true;

    public StandardBar.Type selectedType = StandardBar.Type.Red;
    public StandardBar.Type unselectedType = StandardBar.Type.White;
    public StandardBar.Type lockedType = StandardBar.Type.Grey;

    public UISlicedSprite highlight;
    public StandardBar titleBar;
    public StandardBarFlasher titleBarFlasher;
    public UILabel titleLabel;
    
    public ResearchDevelopmentBar researchDevelopmentBar;
    public DevelopmentBar developmentBar;
    
    public bool Selected
    {
        get { return selected; }
    }

    public void SyncChildren()
    {
        // Nothing is drawn until an attribute is assigned.
        if(attributeBeingModified != null)
        {          
            if(showUpgradePotential)
            {
                if(researchDevelopmentBar != null)
                {
                    researchDevelopmentBar.driver = driverState;
                    researchDevelopmentBar.attribute = attributeBeingModified;
                    researchDevelopmentBar.specialisation = specialisation;
                    // The combined bar always shows the next level here.
                    researchDevelopmentBar.developmentBar.showNextLevel = true;
                    researchDevelopmentBar.SyncChildren();
                }
            }
            else
            {
                if(developmentBar != null)
                {
                    developmentBar.attribute = attributeBeingModified;
                    developmentBar.specialisation = specialisation;
                    // This branch runs only when showUpgradePotential is false, so the next level
                    // is hidden.
                    developmentBar.showNextLevel = showUpgradePotential;
                    developmentBar.SyncChildren();
                }
            }
            
            if(titleLabel != null)
            {
				// The text below is already looked up through StringDB, so the label is marked as
				// pre-localised first.
				titleLabel.mPreLocalised = true;
                titleLabel.text = StringDB.Get(attributeBeingModified.TitleForSpecialisation(specialisation)).ToUpper();
            }

            if(highlight != null)
            {
                highlight.enabled = Selected;
            }

            if(titleBar != null)
            {
                // A selected or locked panel never flashes, even when flashTitle is set; only an
                // unselected, unlocked panel can flash.
                bool shouldFlash = flashTitle;
                
                if(Selected)
                {
                    shouldFlash = false;
                    titleBar.type = selectedType;
                }
                else if(locked)
                {
                    shouldFlash = false;
                    titleBar.type = lockedType;
                }
                else
                {
                    titleBar.type = unselectedType; 
                }
                
                if(titleBarFlasher != null)
                {
                    titleBarFlasher.SetFlashing(shouldFlash);
                }
                
                // The title bar is re-synced only when it is not flashing; while it flashes, the
                // type chosen above is not pushed by this call.
                if(!shouldFlash)
                {
                    titleBar.SyncChildren();
                }
            }
        }
    }
    
    //called by NGUI
    void OnSpecialisationClicked()
    {
        // Looks up the enclosing attribute panel, which decides whether the click changes focus.
        UpgradeOverviewAttributePanel attributePanel = IterationTools.FindComponentInParents<UpgradeOverviewAttributePanel>(gameObject);
        if(attributePanel != null)
        {
            attributePanel.OnSpecialisationClicked(this);
        }
    }
    
    /// <summary>
    /// Passes completion up so the attribute panel, and through it the screen, can resync.
    /// </summary>
    void OnUpgradeComplete()
    {
        UpgradeOverviewAttributePanel attributePanel = IterationTools.FindComponentInParents<UpgradeOverviewAttributePanel>(gameObject);
        if(attributePanel != null)
        {
            attributePanel.OnUpgradeComplete();
        }
    }
}
