/*
 * Fills three labelled two-colour bars for one attribute and specialisation. Bar A takes the
 * current display value and bar B the upgraded one. The owner sets attribute and specialisation
 * first, then calls SyncChildren. With no attribute set, nothing changes.
 */
using System;
using UnityEngine;

public class UpgradeOverviewLowerPane : MonoBehaviour
{
    public UpgradeAttributeState attribute;
    public UpgradeSpecialisation.Type specialisation;
    
    public UILabel bar1Label;
    public UILabel bar2Label;
    public UILabel bar3Label;
    public TwoColourBar bar1;
    public TwoColourBar bar2;
    public TwoColourBar bar3;
   
    public void SyncChildren()
    {
        if(attribute != null)
        {
            if(bar1Label != null)
            {
                bar1Label.text = attribute.AreaLabel1;
            }
            
            if(bar2Label != null)
            {
                bar2Label.text = attribute.AreaLabel2;
            }
            
            if(bar3Label != null)
            {
                bar3Label.text = attribute.AreaLabel3;
            }
            
            if(bar1 != null)
            {
                // Value 1 is paired with AreaLabel1; bars 2 and 3 follow the same pattern with
                // their own label and values.
                bar1.progressA = attribute.SpecialisationDisplayValue1(specialisation);
                bar1.progressB = attribute.SpecialisationUpgradedDisplayValue1(specialisation);
                // Each bar is synced right after both of its values are set.
                bar1.SyncChildren();
            }
            
            if(bar2 != null)
            {
                bar2.progressA = attribute.SpecialisationDisplayValue2(specialisation);
                bar2.progressB = attribute.SpecialisationUpgradedDisplayValue2(specialisation);
                bar2.SyncChildren();
            }
            
            if(bar3 != null)
            {
                bar3.progressA = attribute.SpecialisationDisplayValue3(specialisation);   
                bar3.progressB = attribute.SpecialisationUpgradedDisplayValue3(specialisation);
                bar3.SyncChildren();
            }
        }
    }
}
