/// <summary>
/// Text for a placing. Placings are 0-based (0 is the winner); the text is 1-based: "1", "1st", "st".
/// </summary>
public static class PositionFormatter
{
    public static string SimplePlacing(int placing)
    {
        return (placing + 1).ToString();
    }

    public static string SuffixForPlacing(int placing)
    {
        int position = placing + 1;

        // 11th, 12th, 13th, 111th...
        int lastTwoDigits = position % 100;
        if (lastTwoDigits >= 11 && lastTwoDigits <= 13)
        {
            return "th";
        }

        switch (position % 10)
        {
            case 1:
                return "st";
            case 2:
                return "nd";
            case 3:
                return "rd";
            default:
                return "th";
        }
    }

    public static string FormattedPlacing(int placing)
    {
        return SimplePlacing(placing) + SuffixForPlacing(placing);
    }

    public static string SuffixSpriteNameForPlacing(int placing)
    {
        return "position_" + SuffixForPlacing(placing);
    }
}
