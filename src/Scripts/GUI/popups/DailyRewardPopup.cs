/*
 * Shows the daily reward calendar for the current streak week. On activation it splits the
 * profile's consecutive-days count into a week and a day within it, fetches that week's rewards
 * and sets up one RewardDay slot per reward, hiding any slot beyond the reward count. Show pushes
 * the popup and OnContinue closes it.
 */
using UnityEngine;

public class DailyRewardPopup : BasicPopup 
{
    private const string kPopupName = "DailyRewardPopup";

    public RewardDay[] days;

    public static DailyRewardPopup FindInstance(FrontEnd frontEnd)
    {
        return frontEnd.FindPopup(kPopupName) as DailyRewardPopup;
    }

    public void Show()
    {
        frontEnd.PushPopup(kPopupName);
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        SyncChildren();
    }

    /// <summary>
    /// The dayOfWeek parameter receives a zero-based streak day index (consecutiveDays - 1), not a
    /// position in the week, and day is compared against it.
    /// </summary>
    private string TitleForDay(int day, int dayOfWeek)
    {
        if (day == dayOfWeek)
        {
            return StringDB.Get("DAY_TODAY");
        }
        else if (day == dayOfWeek + 1)
        {
            return StringDB.Get("DAY_TOMORROW");
        }
        else
        {
            return DailyRewardMechanics.TitleForDay(day);
        }
    }

	private void SyncChildren()
    {
        int weekOfConsecutive;
        int dayOfWeek;

        var consecutiveDays = GameState.Profile.tempConsecutiveDaysPlayed;

        DailyRewardMechanics.ConsecutiveDaysToWeekAndDay(consecutiveDays, out weekOfConsecutive, out dayOfWeek);
        var rewards = DailyRewardMechanics.RewardsForWeek(weekOfConsecutive);

        for (int i = 0; i < days.Length; i++)
        {
            // Absolute streak index of slot i, with five slots per week. For example, in week 1
            // slot 2 gives 7; with consecutiveDays at 7 the comparison value is 6, so this slot is
            // titled tomorrow.
            var day = weekOfConsecutive * 5 + i;

            if (i < rewards.Count)
            {
                days[i].gameObject.SetActive(true);
                days[i].Setup(i == dayOfWeek, i < dayOfWeek, TitleForDay(day, consecutiveDays - 1), rewards[i]);
            }
            else
            {
                days[i].gameObject.SetActive(false);
            }
        }
    }

    private void OnContinue()
    {
        DismissSelf();
    }
}
