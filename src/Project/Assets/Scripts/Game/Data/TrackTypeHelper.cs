/*
 * Turns TrackType values, including flag combinations, into display text and into asset or string
 * keys. TrackTypeToString walks the five known components and joins their localized names with
 * commas. It swaps the last comma for a localized final separator, and returns a localized "all"
 * text instead when every component is set. The other lookups map single values to icon names,
 * info-text keys and backdrop names. InfoTextForTrackType falls back to a sentence built from
 * TrackTypeToString for any other value, while the icon and backdrop lookups return null.
 */
using System.Text;

public static class TrackTypeHelper
{
    /// <summary>
    /// The order here fixes the order of names in TrackTypeToString's output, and bits outside
    /// these five are ignored there.
    /// </summary>
    public static readonly TrackType[] allTrackTypes =
    {
        TrackType.Intermediate,
        TrackType.Plate,
        TrackType.Road,
        TrackType.Short,
        TrackType.Speedway
    };

    /// <summary>
    /// Converts a TrackType enum value.
    /// Handles composite values (i.e. more than one enum component)
    /// </summary>
    /// <returns>The type to string.</returns>
    /// <param name="value">Value.</param>
    public static string TrackTypeToString(TrackType value)
    {
        StringBuilder sb = new StringBuilder ();
        string finalSeparator = StringDB.Get ("FINAL_LIST_SEPARATOR");
        // Starts true and is cleared by any known component missing from value, so it survives
        // only when all five bits are set.
        bool allTrackTypesMatch = true;
        
        // We're only interested in components we know and care about.
        foreach (TrackType type in allTrackTypes) 
        {
            // If this enum value is a component of the enum value parameter.
            if ((value & type) == type) 
            {
                // If we have things to add to the string already, add the list separator
                if(sb.Length > 0)
                    sb.Append(", ");
                
                // Convert display type index to display string.
                string typeStr = string.Empty;
                switch(type) 
                {
                case TrackType.Intermediate:
                    typeStr = StringDB.Get ("TT_INTERMEDIATE");
                    break;
                case TrackType.Plate:
                    typeStr = StringDB.Get ("TT_PLATE");
                    break;
                case TrackType.Road:
                    typeStr = StringDB.Get ("TT_ROAD");
                    break;
                case TrackType.Short:
                    typeStr = StringDB.Get ("TT_SHORT");
                    break;
                case TrackType.Speedway:
                    typeStr = StringDB.Get ("TT_SPEEDWAY");
                    break;
                }
                
                sb.Append(typeStr);
            }
            else 
            {
                allTrackTypesMatch = false;
            }
        }
        
        // When all five are present the built list is discarded in favour of the single "all"
        // text.
        if(allTrackTypesMatch) 
        {
            return StringDB.Get ("LIST_ALL");
        }
        
        // Example: Plate|Road|Short builds "Plate, Road, Short", and the last ", " becomes the
        // final separator between Road and Short. A single component has no ", " and is returned
        // unchanged, and a value with no known components yields an empty string.
        if (sb.ToString().Contains(", "))
        {
            int index = sb.ToString().LastIndexOf(", ");
            // StringBuilder.Replace with a start index and count only touches that span, so
            // earlier separators stay as commas.
            sb.Replace(", ", finalSeparator, index, ", ".Length);
        }
        
        return sb.ToString ();
    }
    
    public static string IconForTrackType(TrackType trackType)
    {
        switch(trackType)
        { 
        case TrackType.Intermediate:
            return "trk_icon_intermediate";
        case TrackType.Plate:
            return "trk_icon_plate";
        case TrackType.Road:
            return "trk_icon_road";
        case TrackType.Short:
            return "trk_icon_short";
        case TrackType.Speedway:
            return "trk_icon_speed";
        }
        
        // Composite values, None and unknown values have no icon and get null.
        return null;
    }
    
    public static string InfoTextForTrackType(TrackType trackType)
    {
        switch(trackType)
        {
        case TrackType.Intermediate:
            return "TRACKTYPE_INFO_INTERMEDIATE";
        case TrackType.Plate:
            return "TRACKTYPE_INFO_PLATE";
        case TrackType.Road:
            return "TRACKTYPE_INFO_ROAD";
        case TrackType.Short:
            return "TRACKTYPE_INFO_SHORT";
        case TrackType.Speedway:
            return "TRACKTYPE_INFO_SPEEDWAY";
        }
        
        // Reached for any value that is not exactly one of the five, such as None or a
        // combination.
        return CompositeInfoText(trackType);
    }
    
    private static string CompositeInfoText(TrackType trackType)
    {
        // Unlike the single-type cases, which return keys, this returns already-localized text
        // with the placeholder replaced by the joined list.
        return StringDB.Get("SUITABILITY_CONTROL_INFO_TEXT").Replace("%TRACK_TYPE_LIST%", TrackTypeToString(trackType));
    }

    public static string BackdropForTrackType(TrackType trackType)
    {
        switch(trackType)
        {
        case TrackType.Intermediate:
            return "BAR_RED";
        case TrackType.Plate:
            return "BAR_YELLOW";
        case TrackType.Road:
            return "BAR_BLUE";
        case TrackType.Short:
            return "BAR_PURPLE";
        case TrackType.Speedway:
            return "BAR_GREEN";
        }

        // Composite and unknown values have no backdrop and get null.
        return null;
    }
}
