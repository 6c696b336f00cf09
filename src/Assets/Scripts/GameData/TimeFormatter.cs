/*
 * Turns durations into localized display strings by fetching templates from StringDB and filling
 * in placeholders such as %MINUTES% and %SECONDS%. FormattedSeconds converts a float second count
 * into a TimeSpan with millisecond precision and passes it to FormattedTime. FormattedTime picks a
 * template by style and by whether the span is under a minute. FormattedLargeTime uses day or hour
 * templates for long spans and otherwise falls back to FormattedTime with the Full style.
 */
using System;
using UnityEngine;

public static class TimeFormatter
{
    public enum TimeFormatStyle
    {
        Short,
        Full,
        FullSubSeconds,
    };

    public static string FormattedSeconds(float seconds, TimeFormatStyle style)
    {
        int seconds_floor = Mathf.FloorToInt(seconds);
        // The fraction is truncated to whole milliseconds, so 75.4567 becomes 75 seconds and 456
        // milliseconds.
        int subSeconds = Mathf.FloorToInt((seconds - Mathf.Floor(seconds)) * 1000);
        return FormattedTime(new TimeSpan(0, 0, 0, seconds_floor, subSeconds), style);
    }

    public static string FormattedTime(TimeSpan span, TimeFormatStyle style)
    {
        // Seconds are taken modulo 60 and truncated to one decimal rather than rounded, so 125.99
        // gives minutes "2" and seconds "5.9".
        string seconds = string.Format("{0:0.0}", Math.Floor((span.TotalSeconds % 60) * 10) / 10);
        string seconds_int = string.Format("{0:0}", Math.Floor(span.TotalSeconds % 60));
        string minutes = string.Format("{0:0}", Math.Floor(span.TotalMinutes));

        if (style == TimeFormatStyle.Short)
        {			
            if (span.TotalMinutes < 1)
            {
                return StringDB.Get("TIME_SHORT_SUBMINUTE").Replace("%SECONDS%", seconds_int);				
            }
            else
            {
                return StringDB.Get("TIME_SHORT").Replace("%MINUTES%", minutes).Replace("%SECONDS%", seconds_int);				
            }
        }
        else if (style == TimeFormatStyle.Full || style == TimeFormatStyle.FullSubSeconds)
        {
            string secondsText = (style == TimeFormatStyle.FullSubSeconds ? seconds : seconds_int);
            if (span.TotalMinutes < 1)
            {
                return StringDB.Get("TIME_FULL_SUBMINUTE").Replace("%SECONDS%", secondsText);				
            }
            else
            {
                return StringDB.Get("TIME_FULL").Replace("%MINUTES%", minutes).Replace("%SECONDS%", secondsText);				
            }
        }
        else
        {
            // Reached only for enum values outside the three named styles.
            return span.ToString();
        }
    }

    public static string FormattedLargeTime(TimeSpan timeSpan)
    {
        // The branch is picked from the Days component, but the count shown is the rounded total,
        // so 2 days 20 hours displays 3.
        if (timeSpan.Days > 0)
        {
            if (timeSpan.Days == 1)
            {
                return StringDB.Get("DAYS_SINGULAR");
            }
            else
            {
                return StringDB.Get("DAYS_PLURAL").Replace("%DAYS%", Mathf.RoundToInt((float)timeSpan.TotalDays).ToString());
            }
        }
        else if (timeSpan.Hours > 0)
        {
            if (timeSpan.Hours == 1)
            {
                return StringDB.Get("HOURS_SINGULAR");
            }
            else
            {
                return StringDB.Get("HOURS_PLURAL").Replace("%HOURS%", Mathf.RoundToInt((float)timeSpan.TotalHours).ToString());
            }
        }
        else
        {
            return FormattedTime(timeSpan, TimeFormatter.TimeFormatStyle.Full);
        }
    }
};
