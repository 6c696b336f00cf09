using UnityEngine;

/// <summary>
/// The status bar's pane listing what the player gets on reaching the next level:
/// credits, bucks, rewinds and any sponsor unlocked at that level.
/// </summary>
public class NextLevelPanel : MonoBehaviour
{
    public UILabel levelLabel;
    public UILabel creditsLabel;
    public UILabel bucksLabel;
    public UILabel rewindsLabel;
    public GameObject sponsorUnlock;

    private int level;

    public void InitialiseForLevel(int _level)
    {
        level = _level;
    }

    public void SyncChildren()
    {
        if (levelLabel != null)
        {
            levelLabel.mPreLocalised = true;
            levelLabel.text = StringDB.Get("NEXT_LEVEL_TITLE").Replace("%LEVEL%", level.ToString());
        }

        SetAmount(creditsLabel, RewardMechanics.CreditsForLevelUpTo(level));
        SetAmount(bucksLabel, RewardMechanics.BucksForLevelUpTo(level));
        SetAmount(rewindsLabel, RewardMechanics.RewindsForLevelUpTo(level));

        if (sponsorUnlock != null)
        {
            sponsorUnlock.SetActive(RewardMechanics.SponsorsUnlockedAtLevel(level) > 0);
        }
    }

    private void SetAmount(UILabel label, int amount)
    {
        if (label != null)
        {
            label.gameObject.SetActive(amount > 0);
            label.mPreLocalised = true;
            label.text = amount.ToString();
        }
    }
}
