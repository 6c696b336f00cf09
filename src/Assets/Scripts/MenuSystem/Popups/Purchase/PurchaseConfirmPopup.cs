/*
 * Asks the player to confirm spending bucks. Activate stores the amount and both callbacks and
 * pushes the popup, and OnBecameActive writes the amount into the prompt. The confirm button calls
 * back with the amount, while cancel and back both go through CancelPopup.
 */
using System;
using UnityEngine;

public class PurchaseConfirmPopup : BasicPopup 
{
    public string prompt = "PURCHASEWITHBUCKS_CONFIRMPROMPT";
    public UILabel promptLabel;
    private int bucksAmount;
    public delegate void OnConfirmedDelegate(int amountInBucks);
    public delegate void OnCancelledDelegate();
    private OnConfirmedDelegate onConfirmed;
    private OnCancelledDelegate onCancelled;

    public void Activate(int _amountInBucks, OnConfirmedDelegate _onConfirmed, OnCancelledDelegate _onCancelled)
    {	
        bucksAmount = _amountInBucks;
        onConfirmed = _onConfirmed;
        onCancelled = _onCancelled;
        frontEnd.PushPopup(name, true);
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        SyncChildren();
    }

    void SyncChildren()
    {
        if (promptLabel != null)
        {
            string text = StringDB.Get(prompt).Replace("%BUCKS_AMOUNT%", bucksAmount.ToString());
            promptLabel.text = text;
        }
    }

    void OnConfirmButtonClick()
    {
        // Dismissing first means onConfirmed runs with this popup already closed.
        DismissSelf();
        
        if (onConfirmed != null) 
        {
            onConfirmed(bucksAmount);
        }
    }

    void OnCancelButtonClick()
    {
        CancelPopup();
    }
    
    void CancelPopup()
    {
        if (onCancelled != null) 
        {
            onCancelled();
        }
        
        // Calls the base handler, since this class's OnBackButton would re-enter CancelPopup.
        base.OnBackButton();
    }

    public override void OnBackButton()
    {
        CancelPopup();
    }
}
