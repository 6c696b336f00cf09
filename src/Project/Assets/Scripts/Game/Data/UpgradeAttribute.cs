/*
 * Unity component that describes one upgradeable attribute: its display text, images loaded from
 * Resources, the three driver areas it touches and its child specialisations. The Specialisations
 * list is gathered from child components on first access and cached. A warning is logged when the
 * count differs from four, or from one for a non-specialisable attribute. GetSpecialisation
 * searches that cached list by type. The static helpers map the three training attribute types to
 * boost name keys, button label keys, sprite names, pack ids and description keys. Other types get
 * an empty string or a tires default.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeAttribute : MonoBehaviour
{
    public string displayName = string.Empty;
    public string keyPrefix = string.Empty;
    public string iconName = "Icon_engine";
    public string longDisplayName = string.Empty;
    public string descriptionText = string.Empty;

    public UpgradeAttributeType type;
    public bool specialisable = true;

    public string image2;
    public string shortImage2;

    public DriverState.Area area1;
    public DriverState.Area area2 = DriverState.Area.Acceleration;
    public DriverState.Area area3 = DriverState.Area.Durability;

    /// <summary>
    /// Resources.Load runs on every access with no caching, and the as-cast gives null when the
    /// path is not found or is not a Texture2D.
    /// </summary>
    public Texture2D Image { get { return Resources.Load(image2) as Texture2D; } }
    public Texture2D ShortImage { get { return Resources.Load(shortImage2) as Texture2D; } }

    public IList<UpgradeSpecialisation> Specialisations {
        get 
        {
            // The list is gathered only while the field is null, so children added after the first
            // access are not picked up.
            if (specialisations == null)
                GatherSpecialisations ();
            return specialisations;
        }
    }
    private List<UpgradeSpecialisation> specialisations;
    
    public const int kExpectedSpecialisations = 4;
    
    private void GatherSpecialisations ()
    {
        specialisations = IterationTools.FindInChildren<UpgradeSpecialisation> (gameObject);
        // A specialisable attribute expects 4 children and a non-specialisable one expects 1; a
        // mismatch only warns, and the list is still used as found.
        int expected = specialisable ? kExpectedSpecialisations : 1;
        if (specialisations.Count != expected)
            DebugOut.LogWarning (string.Format ("Found {0} specialisations of {1} instead of the expected {2}",
                                                specialisations.Count, this, expected));
    }

    public UpgradeSpecialisation GetSpecialisation (UpgradeSpecialisation.Type specialisation)
    {
        // Compares the flags value exactly, returning the first child whose type matches, or null
        // when none does.
        foreach (UpgradeSpecialisation cand in Specialisations)
            if (cand.specialisation == specialisation)
                return cand;
        return null;
    }
    
    public static bool IsTrainingAttributeType (UpgradeAttributeType attributeType)
    {
        // Only these three types count as training attributes; every other type falls through to
        // false.
        switch (attributeType) {
        case UpgradeAttributeType.TrainingTires:
        case UpgradeAttributeType.TrainingRepair:
        case UpgradeAttributeType.TrainingRefuel:
            return true;
        }
        return false;
    }

    public static string BoostNameForAttribute(UpgradeAttributeType attributeType)
    {
        switch(attributeType)
        {
            case UpgradeAttributeType.TrainingRefuel:
            return "BOOST_NAME_REFUEL";
            case UpgradeAttributeType.TrainingRepair:
            return "BOOST_NAME_REPAIR";
            case UpgradeAttributeType.TrainingTires:
            return "BOOST_NAME_TIRES";
        }
        
        // Non-training types have no boost name and get an empty string.
        return string.Empty;
    }
    
    public static string BoostButtonLabelForAttribute(UpgradeAttributeType attributeType)
    {
        switch(attributeType)
        {
            case UpgradeAttributeType.TrainingRefuel:
            return "BOOST_PURCHASEBUTTON_REFUEL";
            case UpgradeAttributeType.TrainingRepair:
            return "BOOST_PURCHASEBUTTON_REPAIR";
            case UpgradeAttributeType.TrainingTires:
            return "BOOST_PURCHASEBUTTON_TIRES";
        }
        
        return string.Empty;
    }   
    
    public static string BoostSpriteForAttribute(UpgradeAttributeType attributeType)
    {
        switch(attributeType)
        {
            case UpgradeAttributeType.TrainingRefuel:
            return "icon_super_fuel";
            case UpgradeAttributeType.TrainingRepair:
            return "icon_super_chassis";
            case UpgradeAttributeType.TrainingTires:
            return "icon_super_tires";
        }
        
        // Any non-training type falls back to the tires sprite.
        return "icon_super_tires";
    }
    
    public static string BoostPackForAttribute(UpgradeAttributeType attributeType)
    {
        switch(attributeType)
        {
            case UpgradeAttributeType.TrainingRefuel:
            return "super_fuel";
            case UpgradeAttributeType.TrainingRepair:
            return "super_chassis";
            case UpgradeAttributeType.TrainingTires:
            return "super_tires";
        }
        
        // Any non-training type falls back to the tires pack.
        return "super_tires";
    }
    
    public static string SmallBoostSpriteForAttribute(UpgradeAttributeType attributeType)
    {
        switch(attributeType)
        {
            case UpgradeAttributeType.TrainingRefuel:
            return "icon_super_fuel_small";
            case UpgradeAttributeType.TrainingRepair:
            return "icon_super_chassis_small";
            case UpgradeAttributeType.TrainingTires:
            return "icon_super_tires_small";
        }
        
        return "icon_super_tires";
    }
    
    public static string BoostPackDescriptionForAttribute(UpgradeAttributeType attributeType)
    {
        switch(attributeType)
        {
            case UpgradeAttributeType.TrainingRefuel:
            return "BOOST_PACK_REFUEL_DESC";
            case UpgradeAttributeType.TrainingRepair:
            return "BOOST_PACK_REPAIR_DESC";
            case UpgradeAttributeType.TrainingTires:
            return "BOOST_PACK_TIRES_DESC";
        }
        
        return "icon_super_tires";
    }
}
