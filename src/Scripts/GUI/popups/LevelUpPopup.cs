using UnityEngine;

/// <summary>
/// Congratulates the player on reaching a new level and hands out that level's rewards (credits, bucks, rewinds, the level's sponsor).
/// Shown by the race shop and the tutorial menu when UserProfile.CanLevelUp says a rise has not been shown yet;
/// they carry on with their other prompts when it is dismissed.
/// </summary>
public class LevelUpPopup : BasicPopup
{
    public const string kPopupName = "LevelUpPopup";

    public UILabel levelLabel;
    public UILabel creditsLabel;
    public UILabel bucksLabel;
    public UILabel rewindsLabel;
    public GameObject sponsorUnlock;

    private int level;
    private int creditsReward;
    private int bucksReward;
    private int rewindsReward;

    public static void Show(FrontEnd frontEnd)
    {
        LevelUpPopup popup = frontEnd.FindPopup(kPopupName) as LevelUpPopup;
        if (popup != null)
        {
            popup.AwardRewardsForCurrentLevel();
            frontEnd.PushPopup(popup.name);
        }
        else
        {
            DebugOut.LogError("No level-up popup (\"" + kPopupName + "\") to show");
        }
    }

    private void AwardRewardsForCurrentLevel()
    {
        GameState gameState = GameState;
        if (gameState == null || gameState.Profile == null)
        {
            return;
        }

        level = gameState.Profile.playerLevel;
        creditsReward = RewardMechanics.CreditsForLevelUpTo(level);
        bucksReward = RewardMechanics.BucksForLevelUpTo(level);
        rewindsReward = RewardMechanics.RewindsForLevelUpTo(level);

        DebugOut.Log(string.Format("Level {0} reached: {1} credits, {2} bucks, {3} rewinds", level, creditsReward, bucksReward, rewindsReward));

        if (creditsReward > 0 && gameState.PlayState != null)
        {
            gameState.PlayState.AddCredits(creditsReward);
            gameState.PlayState.Save();
        }

        if (bucksReward > 0)
        {
            gameState.Profile.AddBucks(bucksReward);
        }

        if (rewindsReward > 0)
        {
            gameState.Profile.AddBoughtRewinds(rewindsReward);
        }

        // the level's sponsor, counted from 1 as the popup shows it; the paint shop announces it on the next visit
        gameState.Profile.careerState.HandleLevelUnlocks(level + 1, frontEnd);
        gameState.Profile.careerState.Save();

        gameState.Profile.Save();
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        if (levelLabel != null)
        {
            levelLabel.mPreLocalised = true;
            levelLabel.text = StringDB.Get("LEVELUP_TITLE").Replace("%LEVEL%", (level + 1).ToString());
        }

        SetAmount(creditsLabel, creditsReward);
        SetAmount(bucksLabel, bucksReward);
        SetAmount(rewindsLabel, rewindsReward);

        if (sponsorUnlock != null)
        {
            sponsorUnlock.SetActive(RewardMechanics.SponsorsUnlockedAtLevel(level) > 0);
        }

        AudioController.PlayEvent("SFX_RACE_POSITIVECONFIRM");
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

    void OnContinueButton()
    {
        DismissSelf();
    }
}
