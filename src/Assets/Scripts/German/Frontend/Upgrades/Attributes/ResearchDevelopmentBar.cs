/*
 * Chooses which of two child bars shows one attribute specialisation. While an upgrade for that
 * specialisation is running, the research progress bar is shown and given the driver, attribute
 * and specialisation. Otherwise the development bar is shown and given the attribute and
 * specialisation. Only the visible child is refreshed.
 */
using System;
using UnityEngine;

public class ResearchDevelopmentBar : MonoBehaviour
{
    public DriverState driver;
    public UpgradeAttributeState attribute;
    public UpgradeSpecialisation.Type specialisation;
    public ResearchProgressBar progressBar;
    public DevelopmentBar developmentBar;
    
    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        // When there is no attribute or the specialisation is None, neither child is toggled, so
        // both keep whatever active state they had before.
        if (attribute != null && specialisation != UpgradeSpecialisation.Type.None)
        {
            if (attribute.IsUpgrading(specialisation))
            {
                // Show research bar
                developmentBar.gameObject.SetActive(false);
                progressBar.gameObject.SetActive(true);
                progressBar.driver = driver;
                progressBar.attribute = attribute;
                progressBar.specialisation = specialisation;
                progressBar.SyncChildren();

            }
            else
            {
                // Show development bar
                progressBar.gameObject.SetActive(false);
                developmentBar.gameObject.SetActive(true);
                developmentBar.attribute = attribute;
                developmentBar.specialisation = specialisation;
                developmentBar.SyncChildren();
            }
        }
    }
}
