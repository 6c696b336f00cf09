/*
 * Drives the race shop's purchases through GameRun.Do, then checks balances, upgrade levels, the
 * popup stack and recorded analytics. Most tests start at Career, a new player in the race shop
 * with no bucks. They add bucks or credits straight to the profile so each cost can be checked as
 * an exact difference, reading costs from the game's data where the data decides them. Timed work
 * is finished by moving its stored times into the past in Game.DefaultKeyStore, saving, and
 * starting a second GameRun on the same data directory.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The race shop's purchases: sponsors in the paint shop, car upgrades, training and boosts, the packs bought
    /// with bucks, and bucks bought from the store (which answers unpaid).</summary>
    public class StoreTests
    {
        /// <summary>
        /// A new player who skipped the tutorials (the tutorial menu's skip button, shown while the
        /// debug.allowtutorialskip setting is on) and went into the career: the race shop.</summary>
        internal static GameRun Career()
        {
            // The run is returned undisposed; callers own it and wrap it in using.
            GameRun run = new GameRun();
            MenuTests.StartCareer(run);
            return run;
        }

        /// <summary>
        /// The first upgrade, which opens the others and the training: the engine's short track part, free
        /// (the third tutorial has the player buy it); back to the race shop.</summary>
        internal static void FirstUpgrade(GameRun run)
        {
            run.Do("click raceshop/lowerBarMenu/UPGRADES");
            run.Do("click Engine/Specialisation2");
            // The part costs nothing, so no confirmation popup opens and this click buys it at
            // once.
            run.Do("click Engine/researchPurchasePanel/purchaseButtons/BucksButton");
            run.Do("click StatusBarUI/mainBarPane/backButton");
            // InitialUpgradePurchased is what opens the other upgrades and the training, so tests
            // that need them call this first.
            Assert.True(run.State.CurrentDriver.InitialUpgradePurchased);
            Assert.Equal("raceshop", run.Screen);
        }

        /// <summary>The label of that object, as the screen shows it.</summary>
        internal static string Label(string path)
        {
            // shownText is the displayed text, so tests compare against what the player reads,
            // e.g. "$83,250" rather than 83250.
            return Player.SceneTools.Find(path).GetComponent<UILabel>().shownText;
        }

        internal static string[] Popups()
        {
            // Names of the open popups, the first opened first and the topmost last, as pairs such
            // as SponsorPurchasePopup then PurchaseConfirmPopup show; an empty array means none is
            // open.
            return Player.SceneTools.PopupStack(FrontEnd.S_Instance()).Select(p => p.name).ToArray();
        }

        [Fact]
        public void PaintShopListsTheSponsorsAndBuysOneWithBucks()
        {
            using (GameRun run = Career())
            {
                UserProfile profile = run.State.Profile;
                // 50 bucks, enough for Sirius; the balance afterwards is checked as 50 minus its
                // cost from the data.
                profile.AddBucks(50);
                run.Do("click raceshop/lowerBarMenu/SPONSORS");
                run.Do("wait 1");
                Assert.Equal("paintshop", run.Screen);
                // the visible sponsors, the one in use (Sprint) centred
                string[] listed = FrontEnd.S_Instance().FindScreen("paintshop").GetComponentsInChildren<SponsorItem>().Select(i => i.details.name).ToArray();
                Assert.Equal(new[] { "Sprint", "Sirius", "Sunoco", "HD" }, listed);
                Assert.Equal("Sprint", Label("paintshop/detailsPanel/title"));
                Assert.Equal("USE", Label("paintshop/useButton/label"));

                // Selecting a sponsor only previews it on the car; the button turns from USE to
                // PURCHASE because it is not owned.
                run.Do("click SponsorB");
                run.Do("wait 1");
                Assert.Equal("Sirius", run.State.CurrentDriver.sponsor);    // previewed on the car
                Assert.Equal("Sirius", Label("paintshop/detailsPanel/title"));
                Assert.Equal("PURCHASE", Label("paintshop/useButton/label"));
                int cost = run.State.Data.carPrefabManager.FindSponsor("Sirius").bucksCost;
                Assert.Equal(cost.ToString(), Label("paintshop/detailsPanel/purchaseButton/BucksButton/Label"));

                run.Do("click paintshop/useButton");
                Assert.Equal(new[] { "SponsorPurchasePopup" }, Popups());
                // Choosing bucks stacks a confirmation on the purchase popup; nothing is spent
                // until OnConfirmButtonClick.
                run.Do("click SponsorPurchasePopup/purchaseButton/BucksButton");
                Assert.Equal(new[] { "SponsorPurchasePopup", "PurchaseConfirmPopup" }, Popups());
                Assert.Equal("Spend " + cost + " bucks?", Label("PurchaseConfirmPopup/promptLabel"));
                run.Do("send PurchaseConfirmPopup OnConfirmButtonClick");
                run.Do("wait 1");

                Assert.Equal(50 - cost, profile.playerBucks);
                Assert.True(profile.careerState.SponsorPurchased("Sirius"));
                Assert.Equal("raceshop", run.Screen);
                Assert.Equal("Sirius", run.State.CurrentDriver.sponsor);
                // analytics: the Google Analytics event through the Java bridge and deltaDNA's transaction
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.Contains("sendEvent(TEC_PURCHASE, Sirius, PaintSchemePurchased, java.lang.Long(" + cost + "))"));
                Assert.Contains("transaction", deltaDNA.DD.RecordedEvents);
                // the first paint scheme achievement
                Assert.Contains("achievement_11", PlayGameServices.UnlockedAchievements);
            }
        }

        [Fact]
        public void UpgradesAreImportedWithBucksAndDevelopedWithCreditsOverTime()
        {
            // Both are kept from the first run for the second: the directory to start it on, and
            // the store key that must be gone once the upgrade completes.
            string dataDir;
            string completionKey;
            using (GameRun run = Career())
            {
                dataDir = run.DataDir;
                UserProfile profile = run.State.Profile;
                DriverState driver = run.State.CurrentDriver;
                // 10 bucks cover the aero import below, checked as 10 minus its cost.
                profile.AddBucks(10);
                run.Do("click raceshop/lowerBarMenu/UPGRADES");
                Assert.Equal("upgrade.overview", run.Screen);
                Assert.Equal("ENGINE", Label("upgrade.overview/scrollPane/paneGrid/Engine/attributeName"));

                // the first upgrade is the engine's short track part, imported free (the tutorial's step)
                UpgradeAttributeState engine = driver.AttributeWithType(UpgradeAttributeType.Engine);
                int engineLevel = engine.LevelForSpecialisation(UpgradeSpecialisation.Type.Specialisation2);
                run.Do("click Engine/Specialisation2");
                Assert.Equal("RESEARCH SHORT TRACK", Label("Engine/researchPurchasePanel/researchPromptLabel"));
                // The first import is priced at zero, and its click opens no confirmation, so
                // Popups stays empty.
                Assert.Equal(0, engine.CostToBuy(UpgradeSpecialisation.Type.Specialisation2));
                Assert.Equal("0", Label("Engine/researchPurchasePanel/purchaseButtons/BucksButton/Label"));
                run.Do("click Engine/researchPurchasePanel/purchaseButtons/BucksButton");
                Assert.Empty(Popups());
                Assert.Equal(engineLevel + 1, engine.LevelForSpecialisation(UpgradeSpecialisation.Type.Specialisation2));
                Assert.True(driver.InitialUpgradePurchased);
                Assert.Contains("hasUpgraded", Appoxee.instance.Tags);

                // an import with bucks, confirmed
                UpgradeAttributeState aero = driver.AttributeWithType(UpgradeAttributeType.Aero);
                int aeroLevel = aero.LevelForSpecialisation(UpgradeSpecialisation.Type.General);
                int bucksCost = aero.CostToBuy(UpgradeSpecialisation.Type.General);
                Assert.Equal(bucksCost.ToString(), Label("Aero/researchPurchasePanel/purchaseButtons/BucksButton/Label"));
                run.Do("click Aero/researchPurchasePanel/purchaseButtons/BucksButton");
                // A priced import does ask for confirmation, unlike the free one.
                Assert.Equal(new[] { "PurchaseConfirmPopup" }, Popups());
                run.Do("send PurchaseConfirmPopup OnConfirmButtonClick");
                Assert.Equal(10 - bucksCost, profile.playerBucks);
                Assert.Equal(aeroLevel + 1, aero.LevelForSpecialisation(UpgradeSpecialisation.Type.General));
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.Contains("sendEvent(TEC_ECONOMY, UseBucks, upgrade.overview, java.lang.Long(" + bucksCost + "))"));

                // then the transmission is developed with credits: it takes time
                CareerState career = run.State.Profile.careerState;
                // Enough credits for the transmission's research; credits is read after the
                // addition so the cost shows as an exact difference.
                career.AddCredits(50000);
                int credits = career.PlayerCredits;
                UpgradeAttributeState transmission = driver.AttributeWithType(UpgradeAttributeType.Transmission);
                int creditsCost = transmission.CostToResearch(UpgradeSpecialisation.Type.General);
                run.Do("click Transmission/researchPurchasePanel/purchaseButtons/CreditsButton");
                Assert.Equal(credits - creditsCost, career.PlayerCredits);
                // Credits go at once, but the level is not raised yet: the part only starts
                // upgrading.
                Assert.True(transmission.IsUpgrading(UpgradeSpecialisation.Type.General));
                Assert.Contains(run.Session.Log, l => l.StartsWith("Notification: NI_COMPLETE for " + transmission.Type.name));
                // The key joins, with dots, the driver's prefix (built on the career's), the
                // attribute's keyPrefix and upgradeCompletion; the start time sits under the same
                // key ending in upgradeStart.
                completionKey = driver.PrefsKeyPrefix(career.PrefsKeyPrefix) + "." + transmission.Type.keyPrefix + ".upgradeCompletion";
                Assert.True(Game.DefaultKeyStore.HasKey(completionKey));
                // Two seconds of play do not finish it.
                run.Do("wait 2");
                Assert.True(transmission.IsUpgrading(UpgradeSpecialisation.Type.General));
                // the device's clock moves on past the completion time: the research started an hour ago
                TimeSpan researchTime = transmission.upgradeCompletion - transmission.upgradeStart;
                Game.DefaultKeyStore.SetString(completionKey.Replace("upgradeCompletion", "upgradeStart"), DateTime.Now.AddHours(-1).ToString("o"));
                Game.DefaultKeyStore.SetString(completionKey, (DateTime.Now.AddHours(-1) + researchTime).ToString("o"));
                // Saved so the second run, started fresh on dataDir, reads the moved times.
                Game.DefaultKeyStore.Save();
            }
            using (GameRun run = new GameRun(dataDir, null))
            {
                // The second run opens on the main menu; back, then the career pane, re-enter the
                // race shop, where the finished upgrade is announced.
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("send careerPane OnPaneClicked");
                run.Do("wait 2");
                Assert.Equal("raceshop", run.Screen);
                Assert.Equal(new[] { "UpgradeCompletePopup" }, Popups());
                Assert.Equal("Your Transmission General upgrade is complete: level 2!", Label("UpgradeCompletePopup/promptLabel"));
                UpgradeAttributeState transmission = run.State.CurrentDriver.AttributeWithType(UpgradeAttributeType.Transmission);
                Assert.False(transmission.IsUpgrading(UpgradeSpecialisation.Type.General));
                // Completion removes the stored completion time.
                Assert.False(Game.DefaultKeyStore.HasKey(completionKey));
                // the first part developed in the career
                Assert.Contains("achievement_07", PlayGameServices.UnlockedAchievements);
                run.Do("click UpgradeCompletePopup/continueButton");
                Assert.Empty(Popups());
            }
        }

        [Fact]
        public void TrainingIsFastTrackedWithBucksAndBoostsAreBought()
        {
            using (GameRun run = Career())
            {
                UserProfile profile = run.State.Profile;
                DriverState driver = run.State.CurrentDriver;
                // 40 bucks pay for the fast track and then a 10-buck boost pack.
                profile.AddBucks(40);
                FirstUpgrade(run);
                run.Do("click raceshop/lowerBarMenu/TRAINING");
                Assert.Equal("training.overview", run.Screen);
                run.Do("click training.overview/sidePanels/TrainingRefuel");
                Assert.Equal("REFUELLING TRAINING", Label("training.overview/mainPanel/longAttributeName"));
                // The label names the level on offer, one above the current level 0; after the
                // purchase it reads LEVEL 2 with the level at 1.
                Assert.Equal("LEVEL 1", Label("training.overview/mainPanel/researchOfferedPane/levelLabel"));

                // fast track with bucks: the next level at once
                UpgradeAttributeState refuel = driver.AttributeWithType(UpgradeAttributeType.TrainingRefuel);
                int cost = refuel.CostToBuy(UpgradeSpecialisation.Type.General);
                run.Do("click training.overview/mainPanel/purchasePanel/purchaseButtons/BucksButton");
                run.Do("send PurchaseConfirmPopup OnConfirmButtonClick");
                Assert.Equal(40 - cost, profile.playerBucks);
                Assert.Equal(1, refuel.LevelForSpecialisation(UpgradeSpecialisation.Type.General));
                Assert.Equal("LEVEL 2", Label("training.overview/mainPanel/researchOfferedPane/levelLabel"));
                Assert.Contains("hasTrained", Appoxee.instance.Tags);
                Assert.Contains("achievement_09", PlayGameServices.UnlockedAchievements);

                // a boost pack for the refuelling crew: three races
                run.Do("click training.overview/mainPanel/boostButton");
                Assert.Equal(new[] { "BoostPurchasePopup" }, Popups());
                run.Do("click BoostPurchasePopup/packs/pack1");
                Assert.Equal("Faster refuelling for 3 races.", Label("BoostPurchasePopup/crewChieflabel"));
                run.Do("click BoostPurchasePopup/packs/pack1/purchaseButton/BucksButton");
                run.Do("send PurchaseConfirmPopup OnConfirmButtonClick");
                // The boost pack costs 10 bucks on top of the fast track.
                Assert.Equal(40 - cost - 10, profile.playerBucks);
                Assert.Equal(3, run.State.PlayState.RacesRemainingOfBoostForAttribute(UpgradeAttributeType.TrainingRefuel));
                Assert.Empty(Popups());
                Assert.Equal("3 RACES LEFT", Label("training.overview/sidePanels/TrainingRefuel/boostPane/boostLabel"));
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.Contains("sendEvent(TEC_ECONOMY, BOOSTPACK, "));
            }
        }

        [Fact]
        public void PacksBoughtWithBucksGiveTheirGoods()
        {
            using (GameRun run = Career())
            {
                UserProfile profile = run.State.Profile;
                IPlayState play = run.State.PlayState;
                // 100 bucks, spent in steps: 5 for credits (95), 2 for energy (93) and 20 for the
                // combo pack (73).
                profile.AddBucks(100);

                // credits: 5 bucks for $83,250
                int credits = play.PlayerCredits;
                run.Do("send StatusBarUI OnCreditsButtonClicked");
                run.Do("wait 1");
                Assert.Equal("$83,250", Label("CreditsPurchasePopup/packs/pack2/creditsLabel"));
                run.Do("click CreditsPurchasePopup/packs/pack2/purchaseButton/BucksButton");
                run.Do("send PurchaseConfirmPopup OnConfirmButtonClick");
                Assert.Equal(95, profile.playerBucks);
                Assert.Equal(credits + 83250, play.PlayerCredits);
                Assert.Empty(Popups());

                // energy: 3 units for 2 bucks
                float energy = profile.energyRemaining;
                run.Do("send StatusBarUI OnEnergyButtonClick");
                run.Do("wait 1");
                Assert.Equal("x3", Label("EnergyPopup/packs/pack2/unitsLabel"));
                run.Do("click EnergyPopup/packs/pack2/purchaseButton/BucksButton");
                run.Do("send PurchaseConfirmPopup OnConfirmButtonClick");
                Assert.Equal(93, profile.playerBucks);
                Assert.Equal(energy + 3, profile.energyRemaining);

                // a combo pack (three races of each boost) from the boost popup
                run.Do("click raceshop/lowerBarMenu/TRAINING");
                run.Do("click training.overview/mainPanel/boostButton");
                // The combo popup opens over the boost popup, so both are on the stack.
                run.Do("send BoostPurchasePopup OnComboButtonPressed");
                Assert.Equal(new[] { "BoostPurchasePopup", "ComboPurchasePopup" }, Popups());
                run.Do("click ComboPurchasePopup/packs/pack1/purchaseButton/BucksButton");
                run.Do("send PurchaseConfirmPopup OnConfirmButtonClick");
                Assert.Equal(73, profile.playerBucks);
                // A combo gives three races of each boost; tires and repair are the ones checked.
                Assert.Equal(3, play.RacesRemainingOfBoostForAttribute(UpgradeAttributeType.TrainingTires));
                Assert.Equal(3, play.RacesRemainingOfBoostForAttribute(UpgradeAttributeType.TrainingRepair));
                Assert.Contains("hasPurchasedCombos", Appoxee.instance.Tags);

                // each reached its analytics call
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.Contains("sendEvent(TEC_BUCKS, PURCHASE, CreditsPack, java.lang.Long(83250))"));
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.Contains("sendEvent(TEC_BUCKS, PURCHASE, EnergyRefill, java.lang.Long(3))"));
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.Contains("sendEvent(TEC_BUCKS, COMBOPACK, "));
                // Exactly three transactions, one per pack; the bucks added straight to the
                // profile report none.
                Assert.Equal(3, deltaDNA.DD.RecordedEvents.Count(e => e == "transaction"));
            }
        }

        [Fact]
        public void TooFewBucksLeadsToTheBucksPopupAndTooFewCreditsToThePartExchange()
        {
            using (GameRun run = Career())
            {
                // No bucks are added: Career starts the player at zero, which sends the fast track
                // to BucksPurchasePopup.
                FirstUpgrade(run);
                run.Do("click raceshop/lowerBarMenu/TRAINING");
                // no bucks: the fast track asks for bucks and takes nothing
                run.Do("click training.overview/mainPanel/purchasePanel/purchaseButtons/BucksButton");
                Assert.Equal(new[] { "BucksPurchasePopup" }, Popups());
                // Back closes the popup and nothing is bought: the tires training stays at level
                // 0.
                run.Do("click StatusBarUI/mainBarPane/backButton");
                Assert.Equal(0, run.State.CurrentDriver.AttributeWithType(UpgradeAttributeType.TrainingTires).LevelForSpecialisation(UpgradeSpecialisation.Type.General));

                // $10,000 of credits against the training's price: exchange bucks for the rest
                int credits = run.State.PlayState.PlayerCredits;
                run.Do("click training.overview/mainPanel/purchasePanel/purchaseButtons/CreditsButton");
                Assert.Equal(new[] { "PartExchangePopup" }, Popups());
                // The career holds $10,000 here and the training costs $81,000, so $71,000 is
                // missing.
                Assert.StartsWith("You need $81,000 but have $10,000.", Label("PartExchangePopup/label"));
                Assert.Equal(credits, run.State.PlayState.PlayerCredits);
                UpgradeAttributeState tires = run.State.CurrentDriver.AttributeWithType(UpgradeAttributeType.TrainingTires);
                Assert.False(tires.IsBeingUpgraded);

                // with bucks for the rest, the exchange takes them and all the credits, and the training starts
                run.State.Profile.AddBucks(100);
                // The missing amount, 81000 minus the credits held (71000 at $10,000), is priced
                // in bucks by creditsPackProvider, and the button shows that price.
                int exchange = run.State.Data.creditsPackProvider.PartExchangeValue(81000 - credits);
                Assert.Equal(exchange.ToString(), Label("PartExchangePopup/bucksButton/BucksButton/Label"));
                run.Do("click PartExchangePopup/bucksButton/BucksButton");
                run.Do("send PurchaseConfirmPopup OnConfirmButtonClick");
                Assert.Empty(Popups());
                Assert.Equal(100 - exchange, run.State.Profile.playerBucks);
                // The exchange spends every credit held as well as the bucks, leaving zero, and
                // the training starts.
                Assert.Equal(0, run.State.PlayState.PlayerCredits);
                Assert.True(tires.IsUpgrading(UpgradeSpecialisation.Type.General));
            }
        }

        [Fact]
        public void BuyingBucksForMoneyEndsUnpaidWithTheBalanceUnchanged()
        {
            using (GameRun run = Career())
            {
                run.Do("send StatusBarUI OnBucksButtonClick");
                run.Do("wait 1");
                Assert.Equal(new[] { "BucksPurchasePopup" }, Popups());
                // Pack one offers 25 bucks at the displayed price of $0.99.
                Assert.Equal("25", Label("BucksPurchasePopup/packs/pack1/bucksLabel"));
                Assert.Equal("$0.99", Label("BucksPurchasePopup/packs/pack1/purchaseButton/label"));
                run.Do("click BucksPurchasePopup/packs/pack1/purchaseButton");
                run.Do("wait 1");
                // the store answers unpaid: the game's failure message
                Assert.Equal(new[] { "BucksPurchasePopup", "ConfirmPopup" }, Popups());
                Assert.Equal("The purchase did not go through. You have not been charged.", Label("ConfirmPopup/promptLabel"));
                run.Do("click ConfirmPopup/buttonBar/Confirm");
                Assert.Empty(Popups());
                // The store refused the payment, so the balance stays 0 and no transaction is
                // reported.
                Assert.Equal(0, run.State.Profile.playerBucks);
                // Bucks show as three digits, so zero reads 000.
                Assert.Equal("000", Label("StatusBarUI/mainBarPane/bucksLabel"));
                Assert.DoesNotContain("transaction", deltaDNA.DD.RecordedEvents);
            }
        }

        [Fact]
        public void TheBucksStoreIsCoveredUntilItsListIsIn()
        {
            using (GameRun run = new GameRun())
            {
                // straight after the start, before the store has answered the game's product query
                MenuTests.CloseDailyReward(run);
                // Opened right after boot, before the store's product list has arrived.
                run.Do("send StatusBarUI OnBucksButtonClick");
                run.Do("wait 1");
                Assert.Contains("StoreCommunicationPopup/messageLabel: Communicating with Google Play.", run.Do("screen"));
                // When another popup covers the target, Do returns this error text instead of
                // clicking.
                Assert.Equal("error: 'BucksPurchasePopup/packs/pack1/purchaseButton' takes no tap: it is covered by StoreCommunicationPopup", run.Do("click BucksPurchasePopup/packs/pack1/purchaseButton"));
                // After five seconds the product list is in and the cover is gone.
                run.Do("wait 5");
                Assert.DoesNotContain("StoreCommunicationPopup", run.Do("screen"));
                Assert.Equal("25", Label("BucksPurchasePopup/packs/pack1/bucksLabel"));
                // An empty string from Do means the click went through.
                Assert.Equal("", run.Do("click BucksPurchasePopup/packs/pack1/purchaseButton"));
            }
        }

        [Fact]
        public void APaidBucksPackIsCreditedAndReported()
        {
            using (GameRun run = Career())
            {
                run.Do("send StatusBarUI OnBucksButtonClick");
                run.Do("wait 1");
                // this test's own call: the store takes the payment this once
                GoogleIAB.TestSetNextPurchaseSucceeds(true);
                run.Do("click BucksPurchasePopup/packs/pack2/purchaseButton");
                run.Do("wait 1");
                Assert.Empty(Popups());
                // Pack two yields 60 bucks, credited to the profile and also reported as the bucks
                // count for tagging.
                Assert.Equal(60, run.State.Profile.playerBucks);
                Assert.Contains("hasPurchasedEbucks", Appoxee.instance.Tags);
                Assert.Equal(60, Appoxee.instance.BucksCount);
                Assert.Contains("transaction", deltaDNA.DD.RecordedEvents);
            }
        }

        [Fact]
        public void ASponsorNegotiatedForCreditsIsSignedWhenTheNegotiationEnds()
        {
            string dataDir;
            using (GameRun run = Career())
            {
                dataDir = run.DataDir;
                CareerState career = run.State.Profile.careerState;
                // Enough credits for Sirius's negotiation; credits is read after the addition so
                // the cost shows as an exact difference.
                career.AddCredits(300000);
                int credits = career.PlayerCredits;
                int cost = run.State.Data.carPrefabManager.FindSponsor("Sirius").creditsCost;
                run.Do("click raceshop/lowerBarMenu/SPONSORS");
                run.Do("click SponsorB");
                run.Do("click paintshop/useButton");
                // Credit prices show as "$" followed by the plain number from the data.
                Assert.Equal("$" + cost, Label("SponsorPurchasePopup/purchaseButton/CreditsButton/Label"));
                int days = run.State.Data.carPrefabManager.FindSponsor("Sirius").negotiationTimeInDays;
                Assert.Equal("NEGOTIATE: " + days + " DAYS", Label("SponsorPurchasePopup/creditsButtonTopLabel"));
                run.Do("click SponsorPurchasePopup/purchaseButton/CreditsButton");
                // Paying with credits asks for no confirmation: the credits go at once and a
                // negotiation starts instead of a purchase.
                Assert.Empty(Popups());
                Assert.Equal(credits - cost, career.PlayerCredits);
                Assert.True(career.SponsorNegotiationInProgress);
                Assert.False(career.SponsorPurchased("Sirius"));
                // the device will tell the player when the negotiation is done
                Assert.Contains(run.Session.Log, l => l.StartsWith("Notification: NI_COMPLETE for Sirius at"));
                Assert.True(Player.SceneTools.Find("paintshop/detailsPanel/negotiationPane").activeSelf);
                // a day passes
                Game.DefaultKeyStore.SetString("userprofile.career.sponsorNegotiationCompletionTime", DateTime.Now.AddMinutes(-1).ToString("o"));
                Game.DefaultKeyStore.Save();
            }
            using (GameRun run = new GameRun(dataDir, null))
            {
                run.Do("click StatusBarUI/mainBarPane/backButton");
                // Entering the career again is where a finished negotiation is noticed and
                // announced.
                run.Do("send careerPane OnPaneClicked");
                run.Do("wait 1");
                Assert.Equal(new[] { "SponsorUnlockPopup" }, Popups());
                Assert.Equal("Negotiations are complete: Sirius is now one of your sponsors!", Label("SponsorUnlockPopup/promptLabel"));
                Assert.True(run.State.Profile.careerState.SponsorPurchased("Sirius"));
                Assert.False(run.State.Profile.careerState.SponsorNegotiationInProgress);
                Assert.Contains("hasSponsors", Appoxee.instance.Tags);
                // The pending completion notification is cleared once the negotiation is done.
                Assert.Contains(run.Session.Log, l => l.StartsWith("Notification: cleared") && l.Contains("NI_COMPLETE"));
                run.Do("click SponsorUnlockPopup/continueButton");
                Assert.Empty(Popups());
            }
        }
    }
}
