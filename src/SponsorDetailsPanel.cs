/*
 * Fills in the detail panel for one sponsor. One of three panes is shown, chosen from careerState
 * and the locked flag: a negotiation countdown, the payout amounts, or the unlock condition. The
 * purchase button gets the cost and a lock state. While any negotiation is in progress, Update
 * reruns SyncChildren every frame so the countdown stays current.
 */
using System;
using System.Globalization;

using UnityEngine;

public class SponsorDetailsPanel : MonoBehaviour
{
    public CareerState careerState;
    public SponsorDetails sponsorDetails;
    public bool alreadyPurchased = false;
    /// <summary>
    /// Locked and alreadyPurchased both lock the purchase button, but only locked affects which
    /// pane is shown.
    /// </summary>
    public bool locked = false;
    
    public UILabel title;
    
    public GameObject payoutPane;
    public UILabel perRaceAmount;
    public UILabel top10Amount;
    
    public GameObject unlockPane;
    public UILabel unlockCondition;
    
    public GameObject negotiationPane;
    public UILabel negotiationCompletion;
    
    public PurchaseButtonPair purchaseButton;

    private enum Mode
    {
        Locked,
        Unlocked,
        Negotiation
    };

    //
    // Main loop
    //

    private void Update()
    {
        if (careerState != null && careerState.SponsorNegotiationInProgress)
        {
            SyncChildren();
        }
    }

    //
    // External binding methods
    //

    public void SyncChildren()
    {
        if (sponsorDetails != null && careerState != null)
        {
            // Title
            if (title != null)
            {
                title.text = StringDB.Get("PAINTSHOP_TITLE").Replace("%SPONSOR_NAME%", sponsorDetails.displayName);
            }
            
            // Body pane
            Mode mode = Mode.Locked; // Yuck
            // Negotiation takes priority over locked, but only when the sponsor under negotiation
            // has this panel's sponsor name.
            if (careerState.SponsorNegotiationInProgress && careerState.sponsorBeingNegotiated.Equals(sponsorDetails.name))
                mode = Mode.Negotiation;
            else if (locked)
                mode = Mode.Locked;
            else
                mode = Mode.Unlocked;
            
            if (negotiationPane != null)
            {
                negotiationPane.SetActive(mode == Mode.Negotiation);
                if (negotiationPane.activeSelf)
                {
                    // Needs a completion time while negotiating, since Value on an empty nullable
                    // throws. Once that time has passed the span is negative.
                    TimeSpan remainingSpan = careerState.sponsorNegotiationCompletionTime.Value - DateTime.Now;
                    negotiationCompletion.text = TimeFormatter.FormattedLargeTime(remainingSpan);
                }
            }

            if (payoutPane != null)
            {
                payoutPane.SetActive(mode == Mode.Unlocked);
                if (perRaceAmount != null)
                {
                    // "C0" formats as currency with no decimals in the current culture, so 1500
                    // reads "$1,500" under en-US.
                    perRaceAmount.text = sponsorDetails.perRaceBonus.ToString("C0", CultureInfo.CurrentCulture);
                }

                if (top10Amount != null)
                {
                    top10Amount.text = string.Format("+{0}", sponsorDetails.top10Bonus.ToString("C0", CultureInfo.CurrentCulture));
                }
            }
            
            if (unlockPane != null)
            {
                unlockPane.SetActive(mode == Mode.Locked);
                if (unlockCondition != null)
                {
                    unlockCondition.text = sponsorDetails.UnlockConditionDescription;
                }
            }
            
            // Purchase button
            if (purchaseButton != null)
            {
                purchaseButton.bucksAmount = sponsorDetails.bucksCost;
                // The bucks button is locked when the sponsor is owned or not yet unlocked.
                purchaseButton.lockBucksButton = alreadyPurchased || locked;
                purchaseButton.SyncChildren();
            }
        }
    }
}
