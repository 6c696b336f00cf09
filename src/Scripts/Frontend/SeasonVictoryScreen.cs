/*
 * Shows the end-of-season result and moves on to the race shop. On activation the crew chief text
 * congratulates the player or names the leading driver, and the winner image is loaded from
 * Resources if none is set. On deactivation that texture is cleared and unloaded. Continuing
 * unlocks a sponsor only when the player leads.
 */
using UnityEngine;

public class SeasonVictoryScreen : BasicScreen
{
    public CrewChiefHelper crewChiefHelper;
    public UITexture image;

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        if (crewChiefHelper != null)
        {
            string victoryMessage;
            DriverState winner = GameState.LeadingDriver;

            if (winner == GameState.CurrentDriver)
            {
                victoryMessage = StringDB.Get("VICTORY_PLAYER");
            }
            else
            {
                victoryMessage = StringDB.Get("VICTORY_OTHER").Replace("%WINNER%", winner.DisplayName);
            }

            crewChiefHelper.SetText(victoryMessage);
        }

        // Loads only when the widget is empty, so a texture that is already assigned is kept.
        if (image != null && image.mainTexture == null)
        {
            image.mainTexture = Resources.Load("sprint_cup_winner") as Texture2D;
        }
    }

    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();

        if (image != null)
        {
            // The reference is kept so the texture can still be unloaded after the widget is
            // cleared, whether it came from Resources or was assigned beforehand.
            Texture oldTexture = image.mainTexture;
            image.mainTexture = null;
            Resources.UnloadAsset(oldTexture);
        }
    }

    void OnContinueButton()
    {
        if (GameState.LeadingDriver == GameState.CurrentDriver)
        {
            GameState.Profile.careerState.UnlockSponsor(GameState.Profile.careerState.unlockSponsorOnWinSprintCup.name);
        }

        GameState.ProgressToRaceShop();
    }
}
