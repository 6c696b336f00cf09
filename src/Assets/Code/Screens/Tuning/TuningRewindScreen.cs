/*
 * Offers to rewind tuning, either outright or by buying a tuning kit with bucks or credits. Each
 * handler first pays the matching amount from PurchaseButtons, if there is one. It then consumes
 * one rewind, restarts tuning and saves the profile. Back returns to the tuning results screen.
 */
using UnityEngine;

public class TuningRewindScreen : BasicScreen
{
    public UILabel promptLabel;
    public PurchaseButtonPair PurchaseButtons;

    protected override void Start()
    {
        base.Start();

        if (promptLabel != null)
        {
            promptLabel.text = StringDB.Get("QUALIFYINGREWIND_PURCHASETUNINGPROMPT");
        }
    }

    void OnPurchaseTuningKitWithBucks()
    {
        GameState.Profile.UseBucks(PurchaseButtons.bucksAmount);
        GameState.Profile.UseRewind();
        GameState.RaceWeekend.RewindTuning(true);
        GameState.Profile.Save();
    }

    void OnPurchaseTuningKitWithCredits()
    {
        GameState.PlayState.UseCredits(PurchaseButtons.creditsAmount);
        GameState.Profile.UseRewind();
        GameState.RaceWeekend.RewindTuning(true);
        GameState.Profile.Save();
    }

    void OnRewindButton()
    {
        GameState.Profile.UseRewind();
        GameState.RaceWeekend.RewindTuning(true);
        GameState.Profile.Save();
    }

    public override void OnBackButton()
    {
        FrontEnd.ChangeScreen("tuning.results");
    }
}
