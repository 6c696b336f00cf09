/*
 * Asks whether to spend a rewind after fuel runs out, and shows the profile's remaining rewind
 * count in the prompt. Activate must be called first to store the profile and both callbacks, and
 * it then pushes the popup. Confirming dismisses the popup and then runs the confirm callback.
 * Every cancel route, back included, runs the cancel callback and then closes through the base
 * back handler.
 */
using System;
using UnityEngine;

public class FuelOutRewindPopup : BasicPopup
{
    public delegate void OnConfirmedDelegate();
    public delegate void OnCancelledDelegate();

    public UILabel promptLabel;

    private UserProfile userProfile;
    private OnConfirmedDelegate onConfirmed;
    private OnCancelledDelegate onCancelled;

    public static FuelOutRewindPopup FindInstance(FrontEnd frontEnd)
    {
        return frontEnd.FindPopup("FuelOutRewindPopup") as FuelOutRewindPopup;
    }

    public void Activate(UserProfile _userProfile, OnConfirmedDelegate _onConfirmed, OnCancelledDelegate _onCancelled)
    {
        DebugOut.Log("FuelOutRewindPopup.Activate");

        userProfile = _userProfile;
        onConfirmed = _onConfirmed;
        onCancelled = _onCancelled;

        frontEnd.PushPopup(name, true);
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        SyncChildren();
    }

    private void SyncChildren()
    {
        if (userProfile != null && promptLabel != null)
        {
            // For example, with 3 rewinds left, %REWINDS% becomes 3. Nothing is set when Activate
            // was given a null profile.
            promptLabel.text = StringDB.Get("OVERVIEW_FUELOUT_REWIND_PROMPT").Replace("%REWINDS%", userProfile.rewindsRemaining.ToString());
        }
    }

    private void OnRewindConfirmed()
    {
        DebugOut.Log("FuelOutRewindPopup.OnConfirmButtonClick");
        DismissSelf();

        if (onConfirmed != null)
        {
            onConfirmed();
        }
    }

    private void OnCancelButtonClick()
    {
        DebugOut.Log("RewindPurchasePopup.OnCancelButtonClick");
        CancelPopup();
    }

    private void OnRewindCancelled()
    {
        DebugOut.Log("RewindPurchasePopup.OnCancelButtonClick");
        CancelPopup();
    }

    private void CancelPopup()
    {
        // Runs before the popup closes, unlike the confirm path, which closes first.
        if (onCancelled != null)
        {
            onCancelled();
        }

        base.OnBackButton();
    }

    public override void OnBackButton()
    {
        CancelPopup();
    }
}
