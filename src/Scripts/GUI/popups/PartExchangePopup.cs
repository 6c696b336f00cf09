/*
 * Offers to cover a credit shortfall with bucks when buying a part. Show stores the amounts, the
 * credits provider and both callbacks, then pushes the popup. Activation fills in the prompt and
 * sets up the bucks purchase button with the shortfall converted to bucks. A successful bucks
 * purchase, reported back by method name, dismisses the popup and passes the current balance and
 * the bucks amount to the success callback. Back runs the cancel callback, then closes.
 */
using System;
using System.Globalization;
using UnityEngine;

public class PartExchangePopup : BasicPopup
{
    public delegate void OnPartExchangeCompleteDelegate(int creditsAmount, int bucksAmount);
    public delegate void OnPartExchangeCancelDelegate();

    private int purchaseAmountInCredits;

    private int currentBalance;

    private int missingBalanceInCredits;

    private ICreditsPackProvider creditsProvider;

    public UILabel label;
    public PurchaseButtonPair bucksButton;

    private OnPartExchangeCompleteDelegate successDelegate;
    private OnPartExchangeCancelDelegate cancelDelegate;

    public void Show(int _purchaseAmountInCredits, int _currentBalance, int _missingBalanceInCredits, ICreditsPackProvider _creditsProvider, OnPartExchangeCompleteDelegate _successDelegate, OnPartExchangeCancelDelegate _cancelDelegate)
    {
        purchaseAmountInCredits = _purchaseAmountInCredits;
        currentBalance = _currentBalance;
        missingBalanceInCredits = _missingBalanceInCredits;
        creditsProvider = _creditsProvider;
        successDelegate = _successDelegate;
        cancelDelegate = _cancelDelegate;
        frontEnd.PushPopup(name);
    }

    private int MissingBalanceInBucks
    {
        get
        {
            // Worked out through the provider on each read, so creditsProvider must already be set
            // by Show.
            return creditsProvider.PartExchangeValue(missingBalanceInCredits);
        }
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        SyncChildren();
    }

    private void OnSuccessfulBucksPurchase()
    {
        frontEnd.DismissPopup();

        if (successDelegate != null)
        {
            successDelegate.Invoke(currentBalance, MissingBalanceInBucks);
        }
    }

    public override void OnBackButton()
    {
        if (cancelDelegate != null)
        {
            cancelDelegate.Invoke();
        }

        base.OnBackButton();
    }

    private void SyncChildren()
    {
        if (label != null)
        {
            string prompt = StringDB.Get("PARTEXCHANGE_PROMPT");
            // C0 formats the value as currency with no decimals in the current culture; for
            // example, 1500 becomes $1,500 under en-US.
            prompt = prompt.Replace("%PURCHASE_AMOUNT%", purchaseAmountInCredits.ToString("C0", CultureInfo.CurrentCulture));
            prompt = prompt.Replace("%CURRENT_BALANCE%", currentBalance.ToString("C0", CultureInfo.CurrentCulture));
            label.text = prompt;
        }

        if (bucksButton != null)
        {
            bucksButton.bucksAmount = MissingBalanceInBucks; 
            bucksButton.target = gameObject;
            // The button gets this object and the handler's method name rather than a delegate.
            bucksButton.onSuccessfulBucksPurchase = "OnSuccessfulBucksPurchase";
            bucksButton.SyncChildren();
        }
    }
}
