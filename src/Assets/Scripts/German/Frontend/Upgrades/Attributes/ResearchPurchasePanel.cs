/*
 * Fills the research and purchase panel for one attribute specialisation. It sets prices and locks
 * on the credits and premium buttons, a localised prompt, the research time, the import label and
 * a nested ResearchProgressBar. SyncChildren reads everything from the attribute and driver each
 * time it runs. It must be called after those fields are set, and again after any change to the
 * upgrade state.
 */
using System;
using UnityEngine;

public class ResearchPurchasePanel : MonoBehaviour
{
    public DriverState driver;
    public UpgradeAttributeState attribute;
    public UpgradeSpecialisation.Type specialisation;
    public UILabel researchPromptLabel;
    public UILabel researchTimeLabel;
    public UILabel importButtonLabel;
    public ResearchProgressBar progressBar;
    public PurchaseButtonPair purchaseButtons;

    public String upgradingProgressText = "UPGRADE_RESEARCHING";
    public String normalProgressText = "ATTRIBUTE_PROGRESS";

    public string researchTimePrompt = "UPGRADE_ATTRIBUTE_RESEARCH_TIME_PROMPT";
    public string importPrompt = "UPGRADE_ATTRIBUTE_IMPORT_PROMPT";
    public String researchPrompt = "DEVELOPMENT_DETAILS_DEVELOPMENT_PROMPT";
    public String fullyUpgradedPrompt = "UPGRADED_FULLY";
    
    /// <summary>
    /// Expects a non-null attribute. It picks the fully-upgraded text, the next-level research text
    /// or the unlock text from whether the specialisation is unlocked and fully upgraded.
    /// </summary>
    string PromptText
    {
        get
        {
            if (attribute.SpecialisationUnlocked(specialisation))
            {
                if (attribute.FullyUpgraded(specialisation))
                    return StringDB.Get(fullyUpgradedPrompt);
                else
                {
                    string promptString = StringDB.Get(researchPrompt);
                    string attributeName = StringDB.Get(attribute.Type.displayName);
                    string specialisationName = attribute.TitleForSpecialisation(specialisation);
                    // The next level shown is the current value plus 2, formatted to at least two
                    // digits. For example, a value of 3 gives "05".
                    string nextLevel = string.Format("{0:00}", attribute.ValueForSpecialisation(specialisation) + 2.0f);
                    return promptString.Replace("%ATTRIBUTE_NAME%", attributeName).Replace("%SPECIALISATION_NAME%", specialisationName).Replace("%NEXT_LEVEL%", nextLevel);
                }
            }
            else
            {
                // A locked specialisation uses a fixed string key rather than a configurable
                // field, and only the specialisation name is substituted.
                string promptString = StringDB.Get("DEVELOPMENT_DETAILS_RESEARCH_PROMPT");
                string specialisationName = attribute.TitleForSpecialisation(specialisation);
                return promptString.Replace("%SPECIALISATION_NAME%", specialisationName);
            }
        }
    }

    public void SyncChildren()
    {
        if (attribute != null)
        {
            if (purchaseButtons != null)
            {
                // The in-progress check uses the driver's training flag or its part flag,
                // depending on whether this attribute is a training one.
                bool otherUpgradeInProgress = attribute.IsTraining ? driver.TrainingUpgradeInProgress : driver.PartUpgradeInProgress ;

                // If this attribute is fully upgraded, disable eBucks/Credits buttons
                bool fullyUpgraded = attribute.FullyUpgraded(specialisation);
                // Disable credits button if an upgrade is already in progress, or if the attribute is already fully upgraded
                bool credits_Enabled = !fullyUpgraded && !otherUpgradeInProgress;
                bool bucks_Enabled = !fullyUpgraded;
                
                // Until the initial upgrade is purchased, credits stay locked. The premium button
                // unlocks only for the driver's designated initial attribute and specialisation,
                // and this replaces the fully-upgraded check made above.
                if (!driver.InitialUpgradePurchased)
                {
                    credits_Enabled = false;
                    bucks_Enabled = attribute.attributeType == DriverState.kInitialUpgradeAttribute && specialisation == DriverState.kInitialUpgradeSpecialisation;
                }

                // Prices are set even when a button is locked.
                purchaseButtons.creditsAmount = attribute.CostToResearch(specialisation);
                purchaseButtons.bucksAmount = attribute.CostToBuy(specialisation);        
                purchaseButtons.lockCreditsButton = !credits_Enabled;
                purchaseButtons.lockBucksButton = !bucks_Enabled;                
                purchaseButtons.SyncChildren();
            }

            if (researchPromptLabel != null) researchPromptLabel.text = PromptText.ToUpper();

            if (progressBar != null)
            {
                progressBar.driver = driver;
                progressBar.attribute = attribute;
                progressBar.specialisation = specialisation;
                // Makes the nested bar hide itself when no upgrade is running, and passes this
                // panel's upgrading text key to it.
                progressBar.showProgressWhenNotUpgrading = false;
                progressBar.upgradingProgressText = upgradingProgressText;
                progressBar.SyncChildren();
            }

            if (researchTimeLabel != null)
            {
                // The time label is hidden when fully upgraded and while upgrading, so it only
                // shows when a new research could be started.
                if (attribute.FullyUpgraded(specialisation))
                {
                    researchTimeLabel.enabled = false;
                }
                else if (attribute.IsUpgrading(specialisation))
                {
                    researchTimeLabel.enabled = false;
                }
                else
                {
                    researchTimeLabel.enabled = true;

                    TimeSpan researchTime = attribute.TimeToResearch(specialisation);
                    // TotalMinutes is formatted with N0: rounded to a whole number with group
                    // separators for the current culture. For example, 1500.4 minutes shows as
                    // "1,500" in an English culture.
                    researchTimeLabel.text = StringDB.Get(researchTimePrompt).Replace("%MINUTES%", researchTime.TotalMinutes.ToString("N0"));
                }
            }

            if (importButtonLabel != null)
            {
                if (attribute.FullyUpgraded(specialisation))
                {
                    importButtonLabel.enabled = false;
                }
                else
                {
                    importButtonLabel.enabled = true;
                    importButtonLabel.text = StringDB.Get(importPrompt);
                }
            }
        }
    }
}
