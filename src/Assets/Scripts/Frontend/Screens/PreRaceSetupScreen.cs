/// <summary>
/// PreRaceSetupScreen.cs
///
/// The screen that displays upgrades overview and the tips about an upcoming race
/// </summary>

using System.Collections.Generic;

/// <summary>
/// Before a race, shows the upcoming track, the upgrade attribute panels and a capacity summary,
/// and lets the player pick upgrade specialisations. A pick is kept only if it fits within part
/// capacity. During the tutorial stage where only the race has started, the Go Race button stays
/// locked until the initial upgrade is equipped.
/// </summary>
public class PreRaceSetupScreen : BasicScreen
{
    public DriverState driverState;
    public UpgradeAttributeState attributeBeingModified;
    public TrackDetails trackDetails;

    public CrewChiefHelper crewChiefHelper;
    public TrackTypeInfoHelper trackTypeHelper;

    public UILabel trackTypeLabel;

    public FixedWidthScrollPane scrollPane;
    public UpgradeOverviewAttributePanel[] attributePanels;
    public UpgradeAreaSummaryPanel summaryPanel;

    public PurchaseButtonPair autoConfigureButton;
    public MenuButton2 goRaceButton;

    public ButtonBar buttonBar;

    public UISprite crewChiefExampleIcon;
    public MapScreen mapScreen;
    public TweenScale capacityBarScaleTween;

    /// <summary>
    /// Charged only once per race. SyncLowerBar shows 0 once PlayState records the purchase.
    /// </summary>
    const int kAutoConfigureBucksCost = 1;

    /// <summary>
    /// A queue of conversation keys whose head is index 0. The recommendation properties check the
    /// head, and OnContinueClicked removes it but always keeps the last entry.
    /// </summary>
    List<string> crewChiefLines = new List<string>();

    public PreRaceSetupScreen()
    {
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        if (GameState != null)
        {
            // If GameState is null, driverState and trackDetails keep whatever was assigned
            // before.
            driverState = GameState.CurrentDriver;

            if (GameState.CurrentRaceDetails != null)
            {
                trackDetails = GameState.CurrentRaceDetails.trackDetails;
            }
            else
            {
                DebugOut.LogError("Trying to activate PreRaceSetup screen without a valid race");
                trackDetails = null;
            }


        }
        else
        {
            DebugOut.LogWarning("Trying to activate PreRaceSetup screen without a valid GameState");
        }

        if (scrollPane != null)
        {
            // Opening the screen always returns the scroll pane to its first pane.
            scrollPane.SnapToPane(0);
        }

        attributeBeingModified = null;

        crewChiefLines.Clear();

        // Stops any capacity pulse left running from a previous visit and resets the tween to its
        // start.
        if (capacityBarScaleTween != null)
        {
            capacityBarScaleTween.enabled = false;
            capacityBarScaleTween.Reset();
        }

        // Tutorial prompts: "TUTORIAL3_F" if the initial upgrade has not been bought, or
        // "TUTORIAL3_D" if it is bought but not equipped. When it is already equipped, no prompt
        // is shown.
        if (RequireInitialUpgradeToBeEquipped)
        {
            if (!driverState.InitialUpgradePurchased)
            {
                Game.TriggerTutorialPopupWithLines("TUTORIAL3_F");
            }
            else if (!driverState.InitialUpgradeEquipped)
            {
                Game.TriggerTutorialPopupWithLines("TUTORIAL3_D");
            }
        }

        SyncChildren();
    }

    private bool RequireInitialUpgradeToBeEquipped
    {
        get
        {
            // True only while the tutorial is exactly at the OnlyRaceStarted stage.
            return GameState.PlayState.TutorialInProgress == (int)PlayerState.TutorialProgress.OnlyRaceStarted;
        }
    }

    private string CrewChiefText
    {
        get
        {
            // [RECn] tokens in the track text are replaced with the summary panel's
            // recommendations. Example: with ["Engine", "Tires"], [REC1] becomes Engine and [REC2]
            // becomes Tires. A token with no matching recommendation stays as written.
            string msg = StringDB.Get( trackDetails.preRaceText );

            List<string> recommendations = summaryPanel.GetRecommendedAreas();
            for (int i = 0; i < recommendations.Count; i++)
            {
                msg = msg.Replace("[REC" + (i + 1) + "]", recommendations[i]);
            }

            if ( AutoConfigureAvailable )
            {
                msg += "\n" + StringDB.Get("PRERACE_SETUP_AUTOCONFIGURE_PROMPT");
            }

            return msg;
        }
    }

    private void SyncText()
    {
        if (crewChiefHelper != null)
        {
            crewChiefHelper.SetText(CrewChiefText);
        }
    }

    private void SyncLowerBar()
    {
        if (autoConfigureButton != null)
        {
            bool showAutoConfigure = AutoConfigureAvailable;

            // The button is shown only when the driver can auto-configure. The bar is relaid out
            // afterwards, because the button's visibility may have changed.
            autoConfigureButton.gameObject.SetActive(showAutoConfigure);
            if (showAutoConfigure)
            {
                if (AutoConfigureAlreadyPurchased)
                {
                    autoConfigureButton.bucksAmount = 0;
                }
                else
                {
                    autoConfigureButton.bucksAmount = kAutoConfigureBucksCost;
                }

                autoConfigureButton.SyncChildren();
            }

            if (buttonBar != null)
            {
                buttonBar.Relayout();
            }
        }
    }

    private void OnContinueClicked()
    {
        // Advances only while more than one line remains, so the final line stays displayed.
        if (crewChiefLines.Count > 1)
        {
            crewChiefLines.RemoveAt(0);
            SyncChildren();
        }
    }

    [UnityEngine.ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        SyncChildren(false);
    }

    bool ShowShowCCRecommendations
    {
        get
        {
            // Recommendations are hidden only in career mode, on the second race, while the first
            // pre-race crew chief line is at the head of the queue.
            if ( GameState.InCareerMode &&
                 GameState.PlayState.OnSecondRace &&
                 crewChiefLines.Count > 0 &&
                 crewChiefLines[0] == "CONVERSATION_PRERACE_SETUP_01_CREWCHIEF")
            {
                return false;
            }

            return true;
        }
    }

    bool ShouldHighlightCCRecommendations
    {
        get
        {
            // True in the same situation, but for the second conversation line, which is the step
            // that points at the recommendations.
            return GameState.InCareerMode &&
                   GameState.PlayState.OnSecondRace &&
                   crewChiefLines.Count > 0 &&
                   crewChiefLines[0] == "CONVERSATION_PRERACE_SETUP_02_CREWCHIEF";
        }
    }

    public void SyncLowerPane(bool animateChange)
    {
        if (driverState != null)
        {
            summaryPanel.driverState = driverState;
            summaryPanel.trackDetails = trackDetails;
            summaryPanel.showCCRecommendations = ShowShowCCRecommendations;
            summaryPanel.flashCCRecommendations = false;
            summaryPanel.SyncChildren(animateChange);
        }
    }

    /// <summary>
    /// The lower pane is synced before SyncText because it hands driverState and trackDetails to
    /// the summary panel. SyncText then reads the recommended areas from that panel.
    /// </summary>
    public void SyncChildren(bool animateChange)
    {
        SyncTopBar();
        SyncLowerBar();

        SyncLowerPane(animateChange);

        if (driverState != null)
        {
            SyncText();


            foreach ( UpgradeOverviewAttributePanel panel in attributePanels )
            {
                // During the tutorial, until the initial upgrade is equipped, only the panel for
                // DriverState.kInitialUpgradeAttribute flashes and is highlighted. All other
                // panels are cleared.
                if ( RequireInitialUpgradeToBeEquipped && !driverState.InitialUpgradeEquipped )
                {
                    panel.flashTitle = panel.highlightTitle = panel.highlightInitialUpgrade = ( panel.attributeType == DriverState.kInitialUpgradeAttribute );
                }
                else
                {
                    panel.flashTitle = panel.highlightTitle = panel.highlightInitialUpgrade = false;
                }

                panel.paneIndex = System.Array.IndexOf(attributePanels, panel);
                panel.paneCount = attributePanels.Length;
                panel.driverState = driverState;
                // Every full sync moves each panel's focus back to the attribute's last selected
                // specialisation.
                panel.focusedSpecialisation = panel.Attribute.lastSelectedSpecialisation;
                panel.showUpgradePotential = false;
                panel.allowSelectionOfLockedSpecialisations = false;
                panel.SyncChildren();

            }

            if ( crewChiefExampleIcon != null )
            {
                crewChiefExampleIcon.enabled = ShouldHighlightCCRecommendations;
            }

            if (goRaceButton != null)
            {
                // Go Race is locked whenever AbleToProgress is false, meaning the tutorial still
                // requires the initial upgrade to be equipped.
                goRaceButton.locked = !AbleToProgress;
                goRaceButton.SyncChildren();
            }
        }
    }

    /// <summary>
    /// This is an odd thing to have to do, but it's because if you reject a change you want the focus to revert back
    /// to it's previous point, but it becuase each row instance is updating it's focus while being synced, the focus
    /// won't revert until they are all synced.  Hence, the focus gets out of sync when you reject a change, as we don't
    /// then immediately SyncChildren() (on the panels in question anyway), because it wouldn't help anyway.  But when you then SyncChildren()
    /// on everything else it does, and they are all up to the correct latest focus.
    /// </summary>
    private void SyncFocusedSpecialisationsToSelected()
    {
        foreach (UpgradeOverviewAttributePanel panel in attributePanels)
        {
            // Only panels whose focus has drifted are re-synced, so untouched panels are not
            // redrawn.
            if (panel.focusedSpecialisation != panel.Attribute.lastSelectedSpecialisation)
            {
                panel.focusedSpecialisation = panel.Attribute.lastSelectedSpecialisation;
                panel.SyncChildren();
            }
        }
    }

    private bool AbleToProgress
    {
        get
        {
            // Outside the OnlyRaceStarted tutorial stage this is always true.
            return !RequireInitialUpgradeToBeEquipped || driverState.InitialUpgradeEquipped;
        }
    }

    public void SyncTopBar()
    {
        if (trackDetails != null)
        {
            if (trackTypeHelper != null)
            {
                trackTypeHelper.trackType = trackDetails.trackType;
                trackTypeHelper.SyncChildren();
            }

            if( trackTypeLabel != null )
            {
                // The localized template's %TRACKNAME% and %TRACKTYPE% placeholders are filled,
                // and the whole label is uppercased.
                string labelText = StringDB.Get("PRERACESETUP_TRACKTYPELABEL")
                                           .Replace("%TRACKNAME%", trackDetails.displayName)
                                           .Replace("%TRACKTYPE%", TrackTypeHelper.TrackTypeToString(trackDetails.trackType));
                trackTypeLabel.text = labelText.ToUpper();
            }
        }
    }

    public override void OnBackButton()
    {
        frontEnd.ChangeScreen("raceshop");
    }

    public void OnProgressToRaceWeekendClick()
    {
        if (AbleToProgress)
        {
            if (driverState != null)
            {
                // The event records the selected specialisations and the race number before the
                // driver state is saved.
                Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_INTERSTITAL, 
                                                    "UpgradesConfirmed",
                                                    driverState.GetCurrentlySelectedSpecialsiations(),
                                                    GameState.CurrentRaceDetails.raceNumber);
            }


            GameState.SaveDriverState();
            SkipStraightToMapScreen();
        }
    }

    public void SkipStraightToMapScreen()
    {
        if (mapScreen != null)
        {
            mapScreen.TransitionToScreen();
        }
    }

    private void DelayedInitialUpgradeEquipMessage()
    {
        // Replaces the whole conversation queue with a single line and refreshes only the text and
        // the lower bar.
        crewChiefLines.Clear();
        crewChiefLines.Add("CONVERSATION_FINISHTUTORIAL_POWERMAP_01_CREWCHIEF");
        SyncText();
        SyncLowerBar();
    }

    public void OnFocusedSpecialisationChanged(UpgradeAttributeState attribute, UpgradeSpecialisation.Type focusedSpecialisation)
    {
        if (attribute != null)
        {
            if (attribute.SpecialisationUnlocked(focusedSpecialisation))
            {
                // The equipped state and the old selection are captured first. This lets the
                // change be reverted and lets an equip transition be detected.
                bool wasEquipped = driverState.InitialUpgradeEquipped;
                UpgradeSpecialisation.Type oldSelection = attribute.lastSelectedSpecialisation;

                driverState.SelectSpecialisation(attribute, focusedSpecialisation);
                // The new selection is applied tentatively and kept only if needed capacity stays
                // at or below 1.0. At 1.2, for example, the old selection is restored, panel focus
                // is resynced, and an error sound and the capacity pulse are played.
                if (driverState.CapacityNeededForParts <= 1.0f)
                {
                    SyncLowerPane(true);

                    if (RequireInitialUpgradeToBeEquipped)
                    {
                        bool isEquipped = driverState.InitialUpgradeEquipped;

                        // Any change in the equipped state needs a full sync, because panel
                        // highlighting and the Go Race lock both depend on it.
                        if (wasEquipped != isEquipped)
                        {
                            SyncChildren();
                        }

                        // The tutorial popup fires only on the change from not equipped to
                        // equipped.
                        if (!wasEquipped && isEquipped)
                        {
                            Game.TriggerTutorialPopupWithLines("TUTORIAL3_E",
                                                               OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
                        }
                    }

                    AudioController.PlayEvent("SFX_SELECT");
                }
                else
                {
                    driverState.SelectSpecialisation(attribute, oldSelection);
                    SyncFocusedSpecialisationsToSelected();

                    AudioController.PlayEvent("SFX_ERROR");
                    Game.TriggerTutorialPopupWithLines("TUTORIAL_CAPLIMITREACHED");
                    PulseCapacityBar();
                }
            }
            else
            {
                // A locked specialisation changes nothing and only plays the error sound.
                AudioController.PlayEvent("SFX_ERROR");
                return;
            }
        }
    }

    private void PulseCapacityBar()
    {
        if (capacityBarScaleTween != null)
        {
            // Enabling the tween and resetting it restarts the pulse from the beginning, even if a
            // pulse is already running.
            capacityBarScaleTween.enabled = true;
            capacityBarScaleTween.Reset();
        }
    }

    #region AUTOCONFIGURE

    private bool AutoConfigureAvailable
    {
        get
        {
            return driverState.AutoConfigureAvailable;
        }
    }

    private bool AutoConfigureAlreadyPurchased
    {
        get
        {
            return GameState.PlayState.AutoConfigurePurchasedForThisRace;
        }
    }

    private void OnAutoConfigurePurchased()
    {
        DebugOut.Log("OnAutoConfigurePurchased");

        // The driver is configured for this track and that driver's state is saved. The purchase
        // is then recorded on PlayState and saved, so the button drops to a cost of 0 for the rest
        // of this race.
        driverState.AutoConfigure(trackDetails);

        GameState.SaveIndividualDriverState(driverState);

        GameState.PlayState.PurchaseAutoConfigure();
        GameState.PlayState.Save();

        // The full sync is animated so the changes made by auto-configure are visible.
        SyncChildren(true);
    }

    #endregion

    private void OnCrewChiefTapped()
    {
        TutorialPopup tutorialPopup = TutorialPopup.FindInstance(frontEnd);
        if (tutorialPopup != null)
        {
            // Uses the same [RECn] substitution as CrewChiefText but without the auto-configure
            // prompt. The text is passed as PreTranslated because it is already localized.
            string msg = StringDB.Get(trackDetails.preRaceText);

            List<string> recommendations = summaryPanel.GetRecommendedAreas();
            for (int i = 0; i < recommendations.Count; i++)
            {
                string substitute = string.Format("[REC{0}]", i + 1);
                msg = msg.Replace(substitute, recommendations[i]);
            }

            tutorialPopup.TriggerWithLines(msg, OwnerCrewChiefPopup.TriggerOptions.PreTranslated);
        }
    }
}

/// <summary>
/// Has no members of its own, so all of its behavior comes from BasicScreen.
/// </summary>
public class RaceLoadingScreen : BasicScreen
{
}
