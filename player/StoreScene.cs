using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The shop parts of GameScene's front end as the scene and its prefabs held them: the purchase button pairs
    /// (credits and bucks buttons, and the target and messages set in the inspector), the paint shop's details panel,
    /// the upgrade overview's attribute panes, the training screen's panels, the packs of the purchase popups, the
    /// store's communicating popup, and the share buttons with the share popup's gift alerts. Runs after
    /// SceneTools.FillInspectorFields: the parts it made for these fields are replaced or moved where the prefab had them.</summary>
    public static class StoreScene
    {
        /// <summary>The car parts the upgrade overview pages through, in the order of the lower bar's upgrades.</summary>
        internal static readonly UpgradeAttributeType[] kCarAttributes =
        {
            UpgradeAttributeType.Engine, UpgradeAttributeType.Transmission, UpgradeAttributeType.Suspension,
            UpgradeAttributeType.Brakes, UpgradeAttributeType.Aero, UpgradeAttributeType.Chassis,
        };

        internal static readonly UpgradeSpecialisation.Type[] kCarSpecialisations =
        {
            UpgradeSpecialisation.Type.General, UpgradeSpecialisation.Type.Specialisation1,
            UpgradeSpecialisation.Type.Specialisation2, UpgradeSpecialisation.Type.Specialisation3,
        };

        static readonly UpgradeAttributeType[] kTrainingAttributes =
        {
            UpgradeAttributeType.TrainingTires, UpgradeAttributeType.TrainingRefuel, UpgradeAttributeType.TrainingRepair,
        };

        public static void Build(GameObject ui)
        {
            PaintShop(SceneTools.Screen<PaintShopScreen>(ui, "paintshop"));
            UpgradeOverview(SceneTools.Screen<UpgradeOverviewScreen>(ui, "upgrade.overview"));
            Training(SceneTools.Screen<TrainingOverviewScreen>(ui, "training.overview"));
            Packs(SceneTools.Screen<BoostPurchasePopup>(ui, "BoostPurchasePopup"), "packs", 3);      // BoostPurchasePopup.kDefaultPackSpecifications
            Packs(SceneTools.Screen<ComboPurchasePopup>(ui, "ComboPurchasePopup"), "packs", 6);      // the server's combo packs
            Packs(SceneTools.Screen<CreditsPurchasePopup>(ui, "CreditsPurchasePopup"), "packs", 6);  // CreditsPurchasePopup.ImageAssetForPack
            Packs(SceneTools.Screen<BucksPurchasePopup>(ui, "BucksPurchasePopup"), "packs", 6);      // BucksPurchasePopup.ImageAssetForPack
            Packs(SceneTools.Screen<EnergyPopup>(ui, "EnergyPopup"), "packs", 3);                    // the server's energy packs
            CommunicatingPopup(SceneTools.Screen<StoreCommunicationPopup>(ui, "StoreCommunicationPopup"));
            SharePopup(ui);
            // Every pair the scene held: its two buttons and where their purchases go.
            foreach (PurchaseButtonPair pair in ui.GetComponentsInChildren<PurchaseButtonPair>(true)) Pair(pair);
            foreach (DevelopmentBar bar in ui.GetComponentsInChildren<DevelopmentBar>(true)) Segments(bar);
            ShareButtons(ui);
        }

        /// <summary>A level bar's five segments (DevelopmentBar.ExpectedNumberOfSegments): a cell each, holding the
        /// fill and its border.</summary>
        static void Segments(DevelopmentBar bar)
        {
            if (bar.segments != null && bar.segments.Length > 0) return;
            bar.segments = new UISprite[5];
            bar.borders = new UISprite[5];
            for (int i = 0; i < 5; i++)
            {
                GameObject cell = Levels.Child(bar.gameObject, "segment" + (i + 1));
                bar.segments[i] = Levels.Child(cell, "fill").AddComponent<UISprite>();
                bar.borders[i] = Levels.Child(cell, "border").AddComponent<UISprite>();
            }
        }

        /// <summary>Moves the parts SceneTools made under the owner into the pane that shows them.</summary>
        static void Under(GameObject pane, params Component[] parts)
        {
            foreach (Component part in parts)
            {
                if (part != null && pane != null) part.transform.parent = pane.transform;
            }
        }

        /// <summary>
        /// The paint shop: the sponsor's payout, unlock condition and negotiation time sit in their panes; the use
        /// button (whose function the screen switches between OnUseButton and OnPurchaseButton) targets the screen;
        /// the details panel's pair buys the shown sponsor with bucks; the sponsor items are tapped on their collider.</summary>
        static void PaintShop(PaintShopScreen screen)
        {
            if (screen == null) return;
            SponsorDetailsPanel details = screen.detailsPanel;
            Under(details.payoutPane, details.perRaceAmount, details.top10Amount);
            Under(details.unlockPane, details.unlockCondition);
            Under(details.negotiationPane, details.negotiationCompletion);
            Clickable(screen.useButton, screen.gameObject, "OnUseButton");
            // The sponsor items are laid out by the scrolling panel's own grid.
            UIGrid grid = screen.sponsorContainer != null ? screen.sponsorContainer.GetComponent<UIGrid>() : null;
            if (grid != null && screen.sponsorGrid != grid)
            {
                Replace(screen.sponsorGrid);
                screen.sponsorGrid = grid;
            }
        }

        /// <summary>
        /// The upgrade overview: a pane per car part in the scrolling pane's grid, each with its four specialisation
        /// bars (tapped: OnSpecialisationClicked) and its research and import panel.</summary>
        static void UpgradeOverview(UpgradeOverviewScreen screen)
        {
            if (screen == null || screen.scrollPane == null || screen.scrollPane.paneGrid == null) return;
            foreach (UpgradeAttributeType type in kCarAttributes)
            {
                GameObject pane = Levels.Child(screen.scrollPane.paneGrid.gameObject, type.ToString());
                UpgradeOverviewAttributePanel panel = pane.AddComponent<UpgradeOverviewAttributePanel>();
                panel.attributeType = type;
                foreach (UpgradeSpecialisation.Type specialisation in kCarSpecialisations)
                {
                    GameObject bar = Levels.Child(pane, specialisation.ToString());
                    bar.AddComponent<UpgradeOverviewSpecialisationPanel>().specialisation = specialisation;
                    bar.AddComponent<BoxCollider>();
                    SceneTools.Message(bar, bar, "OnSpecialisationClicked");
                }
                SceneTools.FillInspectorFields(new GameObject[] { pane });
                panel.Setup();
            }
            screen.Setup();
            // One part a page, paged with the arrows at the sides; the screen hears of each page change.
            FixedWidthScrollPane scroll = screen.scrollPane;
            scroll.paneWidth = 600;
            if (scroll.observer != null && scroll.observer.transform.parent == scroll.transform) UnityEngine.Object.DestroyImmediate(scroll.observer);
            scroll.observer = screen.gameObject;
            scroll.onPaneChangeMessage = "OnCurrentPaneChanged";
            if (scroll.leftTapControl != null) SceneTools.Message(scroll.leftTapControl.tapCollider.gameObject, scroll.gameObject, "OnScrollLeftClicked");
            if (scroll.rightTapControl != null) SceneTools.Message(scroll.rightTapControl.tapCollider.gameObject, scroll.gameObject, "OnScrollRightClicked");
        }

        /// <summary>
        /// The training screen: a side panel per kind of training (tapped: OnPanelClicked), the main panel with the
        /// level shown while no training runs, and the boost button (its target and function set by the screen).</summary>
        static void Training(TrainingOverviewScreen screen)
        {
            if (screen == null) return;
            GameObject sides = Levels.Child(screen.gameObject, "sidePanels");
            screen.sidePanels = new TrainingSidePanel[kTrainingAttributes.Length];
            for (int i = 0; i < kTrainingAttributes.Length; i++)
            {
                GameObject go = Levels.Child(sides, kTrainingAttributes[i].ToString());
                TrainingSidePanel side = go.AddComponent<TrainingSidePanel>();
                side.attributeType = kTrainingAttributes[i];
                go.AddComponent<BoxCollider>();
                SceneTools.Message(go, go, "OnPanelClicked");
                SceneTools.FillInspectorFields(new GameObject[] { go });
                Under(side.boostPane, side.boostLabel);
                screen.sidePanels[i] = side;
            }
            TrainingMainPanel main = screen.mainPanel;
            Under(main.researchOfferedPane, main.levelBar, main.levelLabel, main.nextLevelBoost);
            Clickable(main.boostButton, screen.gameObject, "OnBoostButton");
            if (main.boostButton.icon == null) main.boostButton.icon = Levels.Child(main.boostButton.gameObject, "icon").AddComponent<UISprite>();
        }

        /// <summary>
        /// A purchase popup's packs (its array field `field`): `count` pack objects of the array's type, each made
        /// as its prefab was; a pack is selected by tapping it (OnSelectionClick, where the pack has one).</summary>
        static void Packs(Component popup, string field, int count)
        {
            if (popup == null) return;
            System.Reflection.FieldInfo info = popup.GetType().GetField(field);
            Array current = (Array)info.GetValue(popup);
            if (current != null && current.Length > 0) return;
            Type packType = info.FieldType.GetElementType();
            GameObject holder = Levels.Child(popup.gameObject, field);
            Array packs = Array.CreateInstance(packType, count);
            for (int i = 0; i < count; i++)
            {
                GameObject go = Levels.Child(holder, "pack" + (i + 1));
                Component pack = go.AddComponent(packType);
                if (packType.GetMethod("OnSelectionClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public) != null)
                {
                    go.AddComponent<BoxCollider>();
                    SceneTools.Message(go, go, "OnSelectionClick");
                }
                SceneTools.FillInspectorFields(new GameObject[] { go });
                // A bucks pack's price button buys it from the store (BucksPack sets its target).
                BucksPack bucksPack = pack as BucksPack;
                if (bucksPack != null) Clickable(bucksPack.purchaseButton, go, "OnPurchaseClick");
                packs.SetValue(pack, i);
            }
            info.SetValue(popup, packs);
        }

        /// <summary>
        /// The popup the store popups show while they talk to the store ("Communicating with Google Play..."): its
        /// message, and its backdrop's collider over the whole screen, which keeps taps off the packs until their list is in.</summary>
        static void CommunicatingPopup(StoreCommunicationPopup popup)
        {
            popup.communicatingMessage = "STORE_COMMUNICATING";
            popup.gameObject.AddComponent<BoxCollider>().size = new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 1f);
        }

        /// <summary>
        /// The share popup's gift alerts: SharePopup.Awake finds them by name (GameObject.Find, so they are active
        /// then), each with its label. They sit under the popup.</summary>
        static void SharePopup(GameObject ui)
        {
            SharePopup popup = SceneTools.Screen<SharePopup>(ui, "SharePopup");
            if (popup == null) return;
            foreach (string alert in new string[] { "GiftAlertFacebookBucks", "GiftAlertFacebookCredits", "GiftAlertTwitterBucks", "GiftAlertTwitterCredits" })
            {
                if (popup.transform.FindChild(alert) == null) Levels.Child(Levels.Child(popup.gameObject, alert), "Label").AddComponent<UILabel>();
            }
        }

        /// <summary>
        /// The share buttons of the screens and popups that have one (ShareButton.OnButtonSharePressed on tap), where
        /// the scene had them and the code looks for them (GetComponentInChildren or an inspector field).</summary>
        static void ShareButtons(GameObject ui)
        {
            foreach (string id in new string[] { "paintshop", "race.results", "tutorial.results", "race.prerace", "SharableScreenShotPopup" })
            {
                Transform screen = ui.transform.FindChild(id);
                if (screen == null || screen.GetComponentsInChildren<ShareButton>(true).Length > 0) continue;
                GameObject go = Levels.Child(screen.gameObject, "shareButton");
                go.AddComponent<ShareButton>();
                SceneTools.FillInspectorFields(new GameObject[] { go });
            }
            foreach (ShareButton button in ui.GetComponentsInChildren<ShareButton>(true))
            {
                if (button.GetComponent<UIButtonMessage>() != null) continue;
                button.gameObject.AddComponent<BoxCollider>();
                SceneTools.Message(button.gameObject, button.gameObject, "OnButtonSharePressed");
            }
        }

        /// <summary>
        /// A purchase button pair as its prefab was: children "CreditsButton" and "BucksButton", pointed at the pair
        /// as PurchaseButtonPair.EstablishDefaults points them (the credits button is switched off where the owner
        /// sells for bucks only); and the pair's target and success messages (and the research panels' zero bucks
        /// cost shown) as the inspector set them for each owner. Owners that set the target in their code (BoostPack, ComboPack, PartExchangePopup,
        /// RewindPurchasePopup) keep theirs.</summary>
        static void Pair(PurchaseButtonPair pair)
        {
            if (pair.bucksButton != null && pair.bucksButton.name == "BucksButton") return;    // already as the prefab was
            string creditsMessage;
            string bucksMessage;
            GameObject target = PairTarget(pair, out creditsMessage, out bucksMessage);
            Replace(pair.creditsButton);
            Replace(pair.bucksButton);
            if (pair.target != null && pair.target.transform.parent == pair.transform) UnityEngine.Object.DestroyImmediate(pair.target);
            pair.target = target;
            pair.onSuccessfulCreditPurchase = creditsMessage ?? "";
            pair.onSuccessfulBucksPurchase = bucksMessage ?? "";
            pair.creditsButton = Button(pair.gameObject, "CreditsButton", false);
            pair.creditsButton.target = pair.gameObject;
            pair.creditsButton.functionName = "OnAttemptPurchaseWithCredits";
            pair.creditsButton.gameObject.SetActive(creditsMessage != null);
            pair.bucksButton = Button(pair.gameObject, "BucksButton", true);
            pair.bucksButton.target = pair.gameObject;
            pair.bucksButton.functionName = "OnAttemptPurchaseWithBucks";
        }

        static GameObject PairTarget(PurchaseButtonPair pair, out string creditsMessage, out string bucksMessage)
        {
            creditsMessage = null;
            bucksMessage = null;
            Transform owner = pair.transform.parent;
            if (owner == null) return null;
            if (owner.GetComponent<SponsorDetailsPanel>() != null)
            {
                bucksMessage = "OnPurchaseWithBucks";
                return Parent<PaintShopScreen>(owner);
            }
            if (owner.GetComponent<SponsorPurchasePopup>() != null || owner.GetComponent<UpgradeSuggestionPopup>() != null)
            {
                creditsMessage = "OnCreditsPurchase";
                bucksMessage = "OnBucksPurchase";
                return owner.gameObject;
            }
            if (owner.GetComponent<ResearchPurchasePanel>() != null)
            {
                // A free import (the first upgrade, the tutorial's) shows its cost of 0 on the bucks button.
                pair.showZeroBucksCost = true;
                if (owner.parent != null && owner.parent.GetComponent<TrainingMainPanel>() != null)
                {
                    creditsMessage = "OnStartTrainingClicked";
                    bucksMessage = "OnFastTrackClicked";
                    return Parent<TrainingOverviewScreen>(owner);
                }
                creditsMessage = "OnDevelopPurchased";
                bucksMessage = "OnImportPurchased";
                return Parent<UpgradeOverviewAttributePanel>(owner);
            }
            if (owner.GetComponent<CreditsPack>() != null || owner.GetComponent<EnergyPack>() != null ||
                owner.GetComponent<TeirSelectMenu>() != null || owner.GetComponent<PayToSkipTuningPopup>() != null)
            {
                bucksMessage = "OnPurchaseWithBucks";
                return owner.gameObject;
            }
            if (owner.GetComponent<PreRaceSetupScreen>() != null)
            {
                bucksMessage = "OnAutoConfigurePurchased";
                return owner.gameObject;
            }
            // set by the owner's code
            return null;
        }

        static GameObject Parent<T>(Transform from) where T : Component
        {
            T found = IterationTools.FindComponentInParents<T>(from.gameObject);
            return found != null ? found.gameObject : null;
        }

        static void Replace(Component made)
        {
            if (made != null) UnityEngine.Object.DestroyImmediate(made.gameObject);
        }

        /// <summary>A MenuButton2 made by SceneTools, tapped on its own object: the backdrop there carries the
        /// UIButtonMessage that MenuButton2.SyncChildren keeps in step with its target and function.</summary>
        internal static void Clickable(MenuButton2 button, GameObject target, string functionName)
        {
            if (button == null) return;
            if (button.backdrop != null && button.backdrop.gameObject != button.gameObject) UnityEngine.Object.DestroyImmediate(button.backdrop.gameObject);
            if (button.target != null && button.target.transform.parent == button.transform) UnityEngine.Object.DestroyImmediate(button.target);
            button.backdrop = button.GetComponent<UISlicedSprite>() ?? button.gameObject.AddComponent<UISlicedSprite>();
            if (button.GetComponent<BoxCollider>() == null) button.gameObject.AddComponent<BoxCollider>();
            if (button.GetComponent<UIButtonMessage>() == null) button.gameObject.AddComponent<UIButtonMessage>();
            button.target = target;
            button.functionName = functionName;
            button.SyncChildren();
        }

        /// <summary>A pair's button as the prefab made it: backdrop, collider and message on its own object, a label,
        /// and for bucks the bucks icon.</summary>
        static MenuButton2 Button(GameObject pair, string name, bool bucks)
        {
            GameObject go = Levels.Child(pair, name);
            MenuButton2 button = go.AddComponent<MenuButton2>();
            button.width = 120;
            button.backdrop = go.AddComponent<UISlicedSprite>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<UIButtonMessage>();
            button.label = Levels.Child(go, "Label").AddComponent<UILabel>();
            if (bucks) button.icon = Levels.Child(go, "icon").AddComponent<UISprite>();
            return button;
        }
    }
}
