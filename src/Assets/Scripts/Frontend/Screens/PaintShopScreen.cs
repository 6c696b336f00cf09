/// <summary>
/// PaintShopScreen.cs
/// Displays the paint available to the player (both purchaseable and non-purchaseable)
/// </summary>

using System;
using System.Collections.Generic;


/// <summary>
/// The player scrolls through the visible sponsors and previews one by applying it to the car
/// without saving. From the focused item the player then buys it or makes it the driver's saved
/// sponsor. While a preview is showing, currentSponsor still holds the saved choice, and leaving
/// the screen reverts the car to it.
/// </summary>
public class PaintShopScreen : BasicScreen
{
    // Pane Game objects that need to be disabled/enabled during switches
    public UnityEngine.GameObject schemeBrowsingPanel;
    public UnityEngine.GameObject schemePreviewPanel;

    /// <summary>
    /// Fetched again on every SyncChildren. After a purchase, OnPurchaseWithBucks uses the cached
    /// value to change the share text.
    /// </summary>
    private ShareButton m_shareButton = null;

    // The main container that all the sponsor items will be instianted at
    public UnityEngine.GameObject sponsorContainer;

    // this is the grid that reposition everytime items are instantiated
    public UIGrid sponsorGrid;

    // The scrollable transition handler
    public PanelScrollMenu scrollMenu;

    // SponsorDetailsPanel
    public SponsorDetailsPanel detailsPanel;

    public MenuButton2 useButton;

    // The current sponsor
    private SponsorDetails currentSponsor;

    // The sponsor item prefab (for instantiation)
    public UnityEngine.GameObject sponsorItemPrefab;

    // All sponsor items that are instantiated in the scene
    private SponsorItem[] sponsorItems;

    // The sponsor (if any) that is being previewed
    private SponsorItem previewing;

    public ButtonBar buttonBar;

    public override void OnBackButton()
    {
        ExitScreen();
    }

    /// <summary>
    /// The preview is cancelled first, so the car goes back to the saved sponsor before the screen
    /// changes. The sponsor items are destroyed last, after the switch to the race shop.
    /// </summary>
    private void ExitScreen()
    {
        if (previewing != null)
        {
            CancelPreviewing();
        }

        FrontEnd.ChangeScreen("raceshop");
        CleanupSponsorItems();
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        RaceShopConfig.ResetCameraToDefault();

        // The sponsor saved on the driver is the starting selection. Previews are measured against
        // it and the "selected" mark follows it.
        currentSponsor = GameState.Data.carPrefabManager.FindSponsor(GameState.CurrentDriver.sponsor);

        // InstantiateSponsorItems also destroys any old items, so this leaves one fresh set built
        // from the current GameState.VisibleSponsors.
        CleanupSponsorItems();
        InstantiateSponsorItems();

        previewing = null;

        // The match is by sponsor name among the children of sponsorContainer. When there is no
        // match, the scroll menu is not moved and the warning below is logged.
        SponsorItem sponsorItem = FindSponsor(currentSponsor.name);
        if (sponsorItem != null)
        {
            scrollMenu.CenterOnChild(sponsorItem.gameObject);
        }
        else
        {
            DebugOut.LogWarning("Couldn't find previously selected sponsor: " + currentSponsor.name);
        }

        // Whenever centering finishes, whatever ends up in the middle is previewed. Scrolling to
        // an item therefore previews it without a button press.
        if (scrollMenu.centerOnChild != null)
        {
            scrollMenu.centerOnChild.onFinished = OnScrollRecenterFinished;
        }
        // The item found above is passed in directly. If it is null, the button shows a locked
        // Purchase and the details panel is left as it was.
        SyncChildren(sponsorItem);

        CheckForSponsor();

        // Clears the pending negotiation count now, so Update does not run a second full
        // SyncChildren on the first frame.
        GameState.Profile.careerState.AcknowledgeRecentlyNegotiatedSponsor();
    }

    /// <summary>
    /// Shows a popup for the first entry in the newly unlocked list. The method is registered as
    /// the popup's continue callback, so dismissing one popup checks for the next unlock. Removing
    /// the handler before adding it keeps exactly one subscription on repeat calls.
    /// </summary>
    private void CheckForSponsor()
    {
        if (GameState.Profile.careerState.NewlyUnlockedSponsorList.Count > 0)
        {
            string unlockedSponsorName = GameState.Profile.careerState.NewlyUnlockedSponsorList[0];

            // An empty name is neither acknowledged nor shown, and no popup is pushed, so the
            // chain of popups stops here.
            if (unlockedSponsorName != string.Empty)
            {
                // The entry is acknowledged before the popup is shown. The name was already copied
                // out of the list.
                GameState.Profile.careerState.AcknowledgeNewlyUnlockedSponsor();

                SponsorDetails outDetails = GameState.Data.carPrefabManager.FindSponsor(unlockedSponsorName);
                if (outDetails != null)
                {
                    SponsorUnlockPopup outPopup = SponsorUnlockPopup.Find(frontEnd);
                    if (outPopup != null)
                    {
                        outPopup.justUnlocked = outDetails.name;
                        outPopup.unlockDescription = StringDB.Get(outDetails.UnlockConditionDescription);
                        outPopup.promptTextKey = "PAINTSHOP_NEWUNLOCK_PROMPT";
                        outPopup.frontEnd.PushPopup(outPopup.name);
                        outPopup.continueDelgate -= CheckForSponsor;
                        outPopup.continueDelgate += CheckForSponsor;

                        DebugOut.Log("Queuing popup for " + unlockedSponsorName);
                    }
                }
                else
                {
                    DebugOut.LogError("Could not find sponsor called " + unlockedSponsorName);
                }
            }
        }
    }

    void OnScrollRecenterFinished()
    {
        OnPreviewButton();
    }

    /// <summary>
    /// Null when nothing is centered or when the centered object has no SponsorItem component.
    /// </summary>
    private SponsorItem CenteredSponsor
    {
        get
        {
            if (scrollMenu.centerOnChild.centeredObject != null)
            {
                return scrollMenu.centerOnChild.centeredObject.GetComponent<SponsorItem>();
            }

            return null;
        }
    }

    /// <summary>
    /// True only when the centered sponsor is not the saved one and has been purchased. A null
    /// centered item, the current sponsor, or an unpurchased one all give false.
    /// </summary>
    private bool CenteredSponsorIsUsable
    {
        get
        {
            SponsorItem sponsorItem = CenteredSponsor;
            if (sponsorItem != null)
            {
                if (sponsorItem.details == currentSponsor)
                {
                    return false;
                }
                else
                {
                    bool bPurchased = GameState.Profile.careerState.SponsorPurchased(sponsorItem.details.name);
                    if (bPurchased)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    // Called when the preview button has been hit
    private void OnPreviewButton()
    {
        if (scrollMenu.centerOnChild.centeredObject != null)
        {
            SponsorItem sponsorItem = scrollMenu.centerOnChild.centeredObject.GetComponent<SponsorItem>();
            if (sponsorItem != null)
            {
                PreviewSponsor(sponsorItem);
            }
        }
        else
        {
            DebugOut.LogWarning("No centered object");
        }
    }

    // Called when the schemes button has been hit
    private void OnSchemesButton()
    {
        if (previewing != null)
        {
            CancelPreviewing();
        }
    }

    // Called when the purchase button has been hit
    private void OnPurchaseButton()
    {
        // A locked button means the focused sponsor is not yet unlocked, so presses are ignored.
        if (useButton.locked)
        {
            return;
        }

        if (previewing != null)
        {
            if (previewing.alreadyPurchased)
            {
                DebugOut.LogWarning("Somehow purchasing a sponsor already purchased " + previewing.name);
            }

            SponsorPurchasePopup outInstance = SponsorPurchasePopup.FindInstance(frontEnd);
            if (outInstance != null)
            {
                // The popup gets two callbacks: one for when negotiation starts, and one for an
                // instant purchase with bucks.
                outInstance.Show(
                        previewing.details,
                        OnNegotiationStart,
                        OnPurchaseWithBucks);
            }
        }
    }

    // Called when the use button has been hit
    private void OnUseButton()
    {
        if (useButton.locked)
        {
            return;
        }

        // PreviewSponsor already applied the previewed sponsor through ChooseSponsor. This records
        // it as the saved choice and persists the driver state.
        if (previewing != null)
        {
            if (previewing.alreadyPurchased == false)
            {
                DebugOut.LogWarning("Somehow using a sponsor not yet purchased " + previewing.name);
            }

            currentSponsor = previewing.details;
            GameState.SaveDriverState();

            // Clearing previewing before ExitScreen stops CancelPreviewing from reverting the car
            // to the sponsor it replaced.
            previewing = null;
            Dictionary<string, object> eventExtraData = new Dictionary<string, object>()
            {
                { "sponsorName", currentSponsor.displayName},
                { "racePayout", currentSponsor.perRaceBonus},
                { "raceBonus", currentSponsor.top10Bonus}
            };
            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_OTHER, "Choose Sponsor: " + currentSponsor.displayName, "MainMenuScreen", 1, "selectSponsor", null, eventExtraData);

        }

        // The screen is left even when nothing was being previewed.
        ExitScreen();
    }

    private void CancelPreviewing()
    {
        // Reapplies the saved sponsor to the car. UnloadUnusedAssets then releases assets that
        // only the abandoned preview was still using.
        GameState.ChooseSponsor(currentSponsor, true);
        previewing = null;
        UnityEngine.Resources.UnloadUnusedAssets();
        SyncChildren();
    }

    /// <summary>
    /// The previewed item takes priority as the focus. Without one, the centered item is used,
    /// which may be null.
    /// </summary>
    private void SyncChildren()
    {
        SponsorItem child;
        if (previewing != null)
        {
            child = previewing;
        }
        else
        {
            child = CenteredSponsor;
        }

        SyncChildren(child);
    }

    /// <summary>
    /// Use button states: purchased gives "Use", unlocked but unpurchased gives an active
    /// "Purchase", and locked or no focus gives a locked "Purchase". functionName selects which
    /// handler the button calls.
    /// </summary>
    private void SyncChildren(SponsorItem focusedSponsor)
    {
        bool bPurchased = focusedSponsor != null ? GameState.Profile.careerState.SponsorPurchased(focusedSponsor.details.name) : false;
        bool bSponsorUnlocked = focusedSponsor != null ? GameState.Profile.careerState.SponsorUnlocked(focusedSponsor.details.name) : false;
        if (useButton != null)
        {
            if (bPurchased)
            {
                useButton.labelText = "SPONSOR_USE_BUTTON";
                useButton.functionName = "OnUseButton";
                useButton.locked = false;
            }
            else
            {
                useButton.labelText = "SPONSOR_PURCHASE_BUTTON";
                useButton.functionName = "OnPurchaseButton";
                useButton.locked = !bSponsorUnlocked;
            }

            useButton.SyncChildren();
        }

        if (focusedSponsor != null && detailsPanel != null)
        {
            detailsPanel.careerState = GameState.Profile.careerState;
            detailsPanel.sponsorDetails = focusedSponsor.details;
            // alreadyPurchased comes from the item's own flag, which RefreshSponsorItems sets
            // further down in this same method. So after a purchase the panel can show the value
            // from the previous sync.
            detailsPanel.alreadyPurchased = focusedSponsor.alreadyPurchased;
            detailsPanel.locked = !bSponsorUnlocked;
            detailsPanel.SyncChildren();
        }

        if (schemeBrowsingPanel != null)
        {
            // Items are built on demand if this runs before OnBecameActive has created them.
            if (sponsorItems == null)
            {
                InstantiateSponsorItems();
            }
            RefreshSponsorItems();
        }

        m_shareButton = GetComponentInChildren<ShareButton>();
        if (m_shareButton != null)
        {
            m_shareButton.SetPostingText(StringDB.Get("DEFAULT_SOCIAL_SHARE_PAINT_SHOP"));
        }
    }

    /// <summary>
    /// The array is nulled after destroying, so a second call does nothing.
    /// </summary>
    private void CleanupSponsorItems()
    {
        if (sponsorItems != null)
        {
            foreach (SponsorItem item in sponsorItems)
            {
                Destroy(item.gameObject);
            }
            sponsorItems = null;
        }
    }

    private void InstantiateSponsorItems()
    {
        CleanupSponsorItems();

        List<SponsorItem> items = new List<SponsorItem>();

        int itemNo = 0;
        // Each visible sponsor gets one prefab instance under sponsorContainer, with its position
        // reset to zero and scale reset to one. The grid lays them out afterwards.
        foreach (SponsorDetails sponsor in GameState.VisibleSponsors)
        {
            UnityEngine.GameObject item = UnityEngine.Object.Instantiate(sponsorItemPrefab) as UnityEngine.GameObject;

            item.transform.parent = sponsorContainer.transform;
            item.transform.localPosition = UnityEngine.Vector3.zero;
            item.transform.localScale = new UnityEngine.Vector3(1, 1, 1);

            // Items are named with capital letters in creation order. For example, index 0 gives
            // "SponsorA" and index 2 gives "SponsorC".
            char c = (char)('A' + itemNo);
            itemNo++;

            item.name = string.Format("Sponsor{0}", c);

            SponsorItem sponsorItem = item.GetComponent<SponsorItem>();
            sponsorItem.details = sponsor;
            sponsorItem.SyncChildren();

            items.Add(sponsorItem);
        }

        sponsorItems = items.ToArray();

        if (sponsorGrid != null)
        {
            sponsorGrid.Reposition();
        }
    }

    /// <summary>
    /// Marks only the item whose details match currentSponsor as selected, and reads purchase state
    /// fresh from the career state for each item.
    /// </summary>
    private void RefreshSponsorItems()
    {
        if (sponsorItems != null)
        {
            foreach (SponsorItem item in sponsorItems)
            {
                item.selected = (item.details == currentSponsor);
                item.alreadyPurchased = GameState.Profile.careerState.SponsorPurchased(item.details.name);
                if (item.alreadyPurchased)
                {
                    DebugOut.Log(item.details.name + " already purchased");
                }
                item.SyncChildren();
            }
        }
    }

    /// <summary>
    /// Searches the live children rather than sponsorItems, with a case-sensitive match on the
    /// sponsor name. The first match is returned, or null if there is none.
    /// </summary>
    private SponsorItem FindSponsor(string sponsorName)
    {
        foreach (SponsorItem item in IterationTools.FindInChildren<SponsorItem>(sponsorContainer))
        {
            if (item.details.name.Equals(sponsorName))
            {
                return item;
            }
        }
        return null;
    }

    private void OnNegotiationStart()
    {
        DebugOut.Log("Just started negotiating for sponsorship of " + detailsPanel.sponsorDetails.name);
        SyncChildren();
    }

    /// <summary>
    /// Each frame, a non-zero negotiated count triggers one resync and is acknowledged. This is how
    /// the UI picks up negotiations that finish while the screen is open.
    /// </summary>
    void Update()
    {
        // This is the only reliable way I've been able
        // to find to work out if sponsor negotiations have just
        // completed and then, in turn, update the UI
        if (GameState.Profile.careerState.sponsorsRecentlyNegotiated > 0)
        {
            GameState.Profile.careerState.AcknowledgeRecentlyNegotiatedSponsor();
            SyncChildren();
        }
    }

    /// <summary>
    /// Purchase order: record the purchase and XP, then OnUseButton commits the previewed sponsor
    /// and leaves the screen. After that the share text is set, the profile is saved and analytics
    /// are reported, all from detailsPanel.sponsorDetails, which is still assigned.
    /// </summary>
    private void OnPurchaseWithBucks()
    {
        if (detailsPanel.sponsorDetails != null)
        {
            GameState.Profile.careerState.PurchaseSponsor(detailsPanel.sponsorDetails.name);
            GameState.Profile.AddLevelProgress(RewardMechanics.ExperienceForPurchasingSponsor);
            DebugOut.Log("Just purchased sponsorship of " + detailsPanel.sponsorDetails.name);
            // This goes through the useButton.locked check. That check passes here, because the
            // purchase path is only reached when the button is unlocked.
            OnUseButton();

            SocialProfile.S_Instance().EarnedAchievementProgress(11, 100.0f);
            if (m_shareButton != null)
            {
                // The [SPONSOR] placeholder in the localized text is replaced with the sponsor's
                // name.
                m_shareButton.SetPostingText(StringDB.Get("UNLOCKED_SOCIAL_SHARE_PAINT_SHOP").Replace("[SPONSOR]", detailsPanel.sponsorDetails.name));
            }

            GameState.Profile.Save();

            // Report to DeltaDNA

            deltaDNA.DDProductSet productsReceived = new deltaDNA.DDProductSet();
            productsReceived.AddItem("Paint Scheme", "Upgrade", 1);

            deltaDNA.DDProductSet productsSpent = new deltaDNA.DDProductSet();
            // The amount reported as spent is the sponsor's bucksCost, the same value passed as
            // the event value below.
            productsSpent.AddVirtualCurrency("eBucks", "PREMIUM", detailsPanel.sponsorDetails.bucksCost);

            Dictionary<string, object> eventExtraData = new Dictionary<string, object>()
            {
                { "transactionName", "Paint Scheme" },
                { "transactionID", "InGame" },
                { "transactorID", "Player" },
                { "productID", detailsPanel.sponsorDetails.name },
                { "transactionType", "PURCHASE" },
                { "productsReceived", productsReceived.GetAsDict() },
                { "productsSpent", productsSpent.GetAsDict() }
            };

            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_PURCHASE, detailsPanel.sponsorDetails.name, "PaintSchemePurchased", detailsPanel.sponsorDetails.bucksCost, "transaction", eventExtraData, new Dictionary<string, object>() { { "purchaseScreen", "PaintShop" } });

    }
    }

    // Called when one of the sponsor items have been clicked/tapped
    public void OnSponsorClicked(SponsorItem sponsorItem)
    {
        // A tap both centers the item and previews it at once, instead of waiting for the scroll
        // to finish.
        scrollMenu.CenterOnChild(sponsorItem.gameObject);
        PreviewSponsor(sponsorItem);
    }

    // A completely unfiltered method for viewing a current sponsor (use with caution)
    public void PreviewSponsor(SponsorItem sponsorItem)
    {
        // Applies the sponsor to the car without checking whether it is purchased or unlocked, and
        // without changing currentSponsor. CancelPreviewing or ExitScreen reverts it.
        previewing = sponsorItem;
        GameState.ChooseSponsor(sponsorItem.details, true);
        SyncChildren();
    }
}
