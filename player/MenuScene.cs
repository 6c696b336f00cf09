using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The menus of GameScene's front end as the scene held them: the main menu's scrolling panes (tutorial, career
    /// and the five season tiers), the tutorial menu's panes, the tutorial results' stars, the name entry's fields, the
    /// daily reward calendar, the season's tier and team selection, the standings list and season browser, and the scene
    /// buttons whose target and function were set in the inspector (the main menu's settings and inbox buttons, the main
    /// menu's and race shop's background, the options, name and audio popups, the crew chief's continue, the tutorial
    /// results' continue, the name entry's confirm, the status bar's back and energy buttons, and the screens' own in
    /// ScreenButtons). Runs after SceneTools.FillInspectorFields: the parts it made for these fields are
    /// replaced; every field of the new parts that their code reads without a null check is set here.</summary>
    public static class MenuScene
    {
        /// <summary>Tutorial panes: title and description ids (StringDB), one per GameData.tutorialRaces entry.</summary>
        static readonly string[,] kTutorials =
        {
            { "TUTORIALMENU_TITLE_1", "TUTORIALMENU_DESCRIPTION_1" },
            { "TUTORIALMENU_TITLE_2", "TUTORIALMENU_DESCRIPTION_2" },
            { "TUTORIALMENU_TITLE_3", "TUTORIALMENU_DESCRIPTION_3" },
            { "TUTORIALMENU_TITLE_4", "TUTORIALMENU_DESCRIPTION_4" },
        };

        const int kSeasonTiers = 5;    // MainMenuScreen.OnSeasonTier0Click .. OnSeasonTier4Click

        public static void Build(GameObject ui)
        {
            MainMenu(SceneTools.Screen<MainMenuScreen>(ui, "main"), ui);
            TutorialMenu(SceneTools.Screen<TutorialMenuScreen>(ui, "tutorial.select"));
            Options(SceneTools.Screen<OptionsPopup>(ui, "OptionsPopup"), SceneTools.Screen<MainMenuScreen>(ui, "main"));
            NameChange(SceneTools.Screen<NameChangePopup>(ui, "NameChangePopup"));
            AudioOptions(SceneTools.Screen<AudioOptionsPopup>(ui, "AudioOptionsPopup"));
            StatusBar(ui.transform.FindChild("StatusBarUI").GetComponent<StatusBarUI>());
            DailyReward(SceneTools.Screen<DailyRewardPopup>(ui, "DailyRewardPopup"));
            // The crew chief's lines: continue shows the next line, and closes the popup after the last.
            TutorialPopup tutorialPopup = SceneTools.Screen<TutorialPopup>(ui, "TutorialPopup");
            Button(tutorialPopup.gameObject, "continueButton", "CONTINUE", tutorialPopup.gameObject, "OnContinueButtonClick");
            TutorialResults(SceneTools.Screen<TutorialResultsScreen>(ui, "tutorial.results"));
            NameEntry(SceneTools.Screen<NameEntryScreen>(ui, "name.entry"));
            TeirSelect(SceneTools.Screen<TeirSelectScreen>(ui, "season.teirselect"));
            TeamSelect(SceneTools.Screen<TeamSelectScreen>(ui, "season.teamselect"));
            Standings(SceneTools.Screen<StandingsScreen>(ui, "standings"));
            MainMenuScreen main = SceneTools.Screen<MainMenuScreen>(ui, "main");
            Replace(main.menuUICamera, main);
            main.menuUICamera = Background(main);
            RaceShopScreen shop = SceneTools.Screen<RaceShopScreen>(ui, "raceshop");
            Replace(shop.menuUICamera, shop);
            shop.menuUICamera = Background(shop);
            ScreenButtons(ui);
        }

        /// <summary>
        /// Buttons of the screens and popups whose target and function were set in the inspector: the screen or popup,
        /// the button (in the screen's button bar where it has one), its label key, and the function it sends the screen.</summary>
        static readonly string[,] kScreenButtons =
        {
            { "PurchaseConfirmPopup", "confirmButton", "CONFIRM", "OnConfirmButtonClick" },
            { "TwitterConfirmPopup", "confirmButton", "CONFIRM", "OnConfirmButtonClick" },
            { "SharePopup", "facebookButton", "SHARE_FACEBOOK", "OnButtonFacebook" },
            { "SharePopup", "twitterButton", "SHARE_TWITTER", "OnButtonTwitter" },
            { "LevelUpPopup", "continueButton", "CONTINUE", "OnContinueButton" },
            { "RatingPopup", "rateNowButton", "RATING_RATE_NOW", "OnRateNowButton" },
            { "map.screen", "continueButton", "CONTINUE", "OnContinueButton" },
            { "estimation.popup", "continueButton", "CONTINUE", "OnContinueButton" },
            { "tuning.stages", "autoTuneButton", "TUNING_AUTOTUNE", "OnAutoTuneButton" },
            { "TuningResultsPopup", "continueButton", "CONTINUE", "OnContinueButton" },
            { "race.summary", "continueButton", "CONTINUE", "OnContinueButton" },
            { "race.results", "continueButton", "CONTINUE", "OnContinueButton" },
            { "postrace.standings", "continueButton", "CONTINUE", "OnContinue" },
            { "season.victory", "continueButton", "CONTINUE", "OnContinueButton" },
            { "UpgradeCompletePopup", "continueButton", "CONTINUE", "OnContinue" },
            { "SponsorUnlockPopup", "continueButton", "CONTINUE", "OnContinue" },
            { "PayToSkipTuningPopup", "cancelButton", "CANCEL", "OnCancelClicked" },
        };

        static void ScreenButtons(GameObject ui)
        {
            for (int i = 0; i < kScreenButtons.GetLength(0); i++)
            {
                GameObject screen = ui.transform.FindChild(kScreenButtons[i, 0]).gameObject;
                ButtonBar[] bars = screen.GetComponentsInChildren<ButtonBar>(true);
                Button(bars.Length > 0 ? bars[0].gameObject : screen, kScreenButtons[i, 1], kScreenButtons[i, 2], screen, kScreenButtons[i, 3]);
            }
            // Buttons that the screens' own fields hold.
            PreRaceSetupScreen preRace = SceneTools.Screen<PreRaceSetupScreen>(ui, "prerace.setup");
            StoreScene.Clickable(preRace.goRaceButton, preRace.gameObject, "OnProgressToRaceWeekendClick");
            preRace.goRaceButton.labelText = "INTERACTION_GO";
            RewindConfirmPopup rewind = SceneTools.Screen<RewindConfirmPopup>(ui, "RewindConfirmPopup");
            StoreScene.Clickable(rewind.confirmButton, rewind.gameObject, "OnConfirmButtonClick");
            BoostPurchasePopup boosts = SceneTools.Screen<BoostPurchasePopup>(ui, "BoostPurchasePopup");
            boosts.comboButtonBackdrop.gameObject.AddComponent<BoxCollider>();
            SceneTools.Message(boosts.comboButtonBackdrop.gameObject, boosts.gameObject, "OnComboButtonPressed");
            // The crew chief's and owner's lines go on with the continue button, or with a tap anywhere when the popup asks for one.
            OwnerCrewChiefPopup crewChief = SceneTools.Screen<OwnerCrewChiefPopup>(ui, "OwnerCrewChiefPopup");
            Button(crewChief.continueButtonPanel, "continueButton", "CONTINUE", crewChief.gameObject, "Continue");
            crewChief.tapToContinuePanel.AddComponent<BoxCollider>();
            SceneTools.Message(crewChief.tapToContinuePanel, crewChief.gameObject, "Continue");
        }

        /// <summary>
        /// The part SceneTools made (a child of the owner) for a field that the scene sets up itself; a field it
        /// pointed at an object elsewhere is only let go.</summary>
        static void Replace(Component made, Component owner)
        {
            if (made != null) Replace(made.gameObject, owner);
        }

        static void Replace(GameObject made, Component owner)
        {
            if (made != null && made.transform.parent == owner.transform) UnityEngine.Object.DestroyImmediate(made);
        }

        /// <summary>
        /// The main menu: the panes sit in a grid inside the scrolling pane; each is tapped on its own collider, whose
        /// UIButtonMessage sends OnPaneClicked to the pane. The panes are narrow enough for all seven to fit the
        /// screen, so the scroller gives each of them focus.</summary>
        static void MainMenu(MainMenuScreen main, GameObject ui)
        {
            Replace(main.scrollMenu, main);
            Replace(main.tutorialPane, main);
            Replace(main.careerPane, main);
            Replace(main.optionButtons, main);
            Replace(main.resetCareerButton, main);
            Replace(main.resetSeasonButton, main);
            GameObject scroll = Levels.Child(main.gameObject, "scrollMenu");
            FixedWidthScrollPane scrollPane = scroll.AddComponent<FixedWidthScrollPane>();
            scrollPane.paneWidth = 160;
            scrollPane.fullWidthUI = scroll.AddComponent<FullWidthUI>();
            scrollPane.clippingPanel = scroll.AddComponent<UIPanel>();
            GameObject container = Levels.Child(scroll, "scrollContainer");
            scrollPane.scrollContainer = container.AddComponent<TweenPosition>();
            scrollPane.scrollContainer.enabled = false;
            GameObject grid = Levels.Child(container, "paneGrid");
            scrollPane.paneGrid = grid.AddComponent<UIGrid>();
            main.scrollMenu = scrollPane;

            main.tutorialPane = Pane(grid, "tutorialPane", "TUTORIALSCREEN_TITLE", "MAINMENU_TUTORIAL_SUBTITLE");
            main.careerPane = Pane(grid, "careerPane", "CAREERSCREEN_TITLE", "MAINMENU_CAREER_SUBTITLE");
            main.seasonPanes = new MainMenuPane[kSeasonTiers];
            for (int i = 0; i < kSeasonTiers; i++)
            {
                main.seasonPanes[i] = Pane(grid, "seasonPane" + i, "SEASONSCREEN_TITLE", "MAINMENU_SEASON_TIER_" + (i + 1));
            }

            // The settings button opens the options popup through the front end's options menu.
            main.optionButtons = Levels.Child(main.gameObject, "optionButtons");
            OptionsMenu optionsMenu = ui.transform.FindChild("OptionsMenu").GetComponent<OptionsMenu>();
            Button(main.optionButtons, "settingsButton", "SETTINGS", optionsMenu.gameObject, "OnOptionsButtonClick");
            // The inbox button beside it opens Appoxee's inbox.
            GameObject inbox = Levels.Child(main.optionButtons, "inboxButton");
            inbox.AddComponent<BoxCollider>();
            SceneTools.Message(inbox, main.gameObject, "OnInboxButtonPress");
            // A long press on the menu opens the debug screen; the activator switches itself off in the final build.
            DebugScreenActivator activator = main.gameObject.AddComponent<DebugScreenActivator>();
            activator.frontEnd = ui.GetComponent<FrontEnd>();
            activator.screen = SceneTools.Screen<DebugScreen>(ui, "debug");
        }

        /// <summary>
        /// The background behind a screen's menus, drawn by a camera of its own and tapped through them: a double tap on
        /// it sends OnBackgroundDoubleTap to the screen, which hides or shows its menu UI camera (the screen's own, which
        /// draws and takes the menus). The screen's InteractiveScreen holds both cameras. Returns the menu UI camera.</summary>
        static Camera Background(BasicScreen screen)
        {
            GameObject background = Levels.Child(screen.gameObject, "background");
            InteractiveScreen interactive = screen.GetComponent<InteractiveScreen>();
            interactive.cameras = new UICamera[] { interactive.cameras[0], GameSceneBuilder.UICameraOn(background) };
            background.AddComponent<BoxCollider>();
            SceneTools.Message(background, screen.gameObject, "OnBackgroundDoubleTap");
            background.GetComponent<UIButtonMessage>().trigger = UIButtonMessage.Trigger.OnDoubleClick;
            return screen.screenCamera;
        }

        static MainMenuPane Pane(GameObject grid, string name, string titleKey, string subtitleKey)
        {
            GameObject go = Levels.Child(grid, name);
            MainMenuPane pane = go.AddComponent<MainMenuPane>();
            pane.tapCollider = go.AddComponent<BoxCollider>();
            UIButtonMessage message = go.AddComponent<UIButtonMessage>();
            message.target = go;
            message.functionName = "OnPaneClicked";
            pane.titleLabel = Label(go, "titleLabel", titleKey);
            pane.subtitleLabel = Label(go, "subtitleLabel", subtitleKey);
            return pane;
        }

        /// <summary>
        /// The tutorial menu: a pane per tutorial race, tapped like the main menu's (TutorialMenuPane.OnPaneClicked);
        /// tapping the focused pane starts that tutorial. The race and reshow buttons sit under the panes.</summary>
        static void TutorialMenu(TutorialMenuScreen screen)
        {
            GameObject panes = Levels.Child(screen.gameObject, "panes");
            screen.tutorialPanes = new TutorialMenuPane[kTutorials.GetLength(0)];
            for (int i = 0; i < screen.tutorialPanes.Length; i++)
            {
                GameObject go = Levels.Child(panes, "tutorial" + (i + 1));
                TutorialMenuPane pane = go.AddComponent<TutorialMenuPane>();
                pane.displayName = kTutorials[i, 0];
                pane.description = kTutorials[i, 1];
                pane.tapCollider = go.AddComponent<BoxCollider>();
                UIButtonMessage message = go.AddComponent<UIButtonMessage>();
                message.target = go;
                message.functionName = "OnPaneClicked";
                pane.titleLabel = Levels.Child(go, "titleLabel").AddComponent<UILabel>();
                pane.starRating = Stars(Levels.Child(go, "starRating").AddComponent<StarRating>());
                screen.tutorialPanes[i] = pane;
            }
            GameObject buttons = Levels.Child(screen.gameObject, "buttons");
            Button(buttons, "raceButton", "TUTORIALMENU_RACE_BUTTON", screen.gameObject, "OnRaceButton");
            Button(buttons, "reshowButton", "TUTORIALMENU_RESHOW_BUTTON", screen.gameObject, "OnReshowTutorialButton");
            // The developers' skip button, shown while the PlayerPrefs key debug.allowtutorialskip is set.
            Button(screen.debugButtons, "skipButton", "TUTORIALMENU_SKIP_BUTTON", screen.gameObject, "OnSkipButton");
        }

        /// <summary>A tutorial's rating: three stars, lit up to the rating.</summary>
        static StarRating Stars(StarRating rating)
        {
            rating.stars = new UISprite[3];
            for (int i = 0; i < rating.stars.Length; i++) rating.stars[i] = Levels.Child(rating.gameObject, "star" + (i + 1)).AddComponent<UISprite>();
            return rating;
        }

        /// <summary>The tutorial results: the stars the race earned, the energy reward (shown once it is given) and the continue button.</summary>
        static void TutorialResults(TutorialResultsScreen screen)
        {
            Stars(screen.starRating);
            Label(screen.energyReward, "label", "TUTORIALRESULTS_ENERGY_REWARD");
            Button(screen.gameObject, "continueButton", "CONTINUE", screen.gameObject, "OnContinueButton");
        }

        /// <summary>
        /// The name entry after the first tutorial race: the driver's and the team's name fields, each showing its hint
        /// while nothing is typed, and the confirm button.</summary>
        static void NameEntry(NameEntryScreen screen)
        {
            Label(screen.gameObject, "titleLabel", "NAMEENTRY_TITLE");
            screen.driverNameInput.label = Levels.Child(screen.driverNameInput.gameObject, "label").AddComponent<UILabel>();
            screen.driverNameInput.label.text = "NAMEENTRY_DRIVER_NAME";
            screen.teamNameInput.label = Levels.Child(screen.teamNameInput.gameObject, "label").AddComponent<UILabel>();
            screen.teamNameInput.label.text = "NAMEENTRY_TEAM_NAME";
            Replace(screen.confirmButton, screen);
            screen.confirmButton = Button(screen.gameObject, "confirmButton", "CONFIRM", screen.gameObject, "OnConfirmButton");
        }

        /// <summary>
        /// The options popup: reset season, reset career, change name and audio, in a grid. The reset buttons are the
        /// ones the main menu locks while there is nothing to reset.</summary>
        static void Options(OptionsPopup options, MainMenuScreen main)
        {
            Replace(options.grid, options);
            Replace(options.seasonButton, options);
            Replace(options.careerButton, options);
            Replace(options.nameButton, options);
            GameObject grid = Levels.Child(options.gameObject, "grid");
            options.grid = grid.AddComponent<UIGrid>();
            options.seasonButton = Button(grid, "seasonButton", "OPTIONS_RESET_SEASON", options.gameObject, "OnResetSeasonButtonClick");
            options.careerButton = Button(grid, "careerButton", "OPTIONS_RESET_CAREER", options.gameObject, "OnResetCareerButtonClick");
            options.nameButton = Button(grid, "nameButton", "OPTIONS_CHANGE_NAME", options.gameObject, "OnNameButttonClicked");
            Button(grid, "audioButton", "OPTIONS_AUDIO", options.gameObject, "OnAudioButtonClick");
            main.resetCareerButton = options.careerButton;
            main.resetSeasonButton = options.seasonButton;
        }

        static void NameChange(NameChangePopup popup)
        {
            Label(popup.gameObject, "promptLabel", "NAME_CHANGE_PROMPT");
            // The field shows what is typed, or the current name as its hint.
            if (popup.inputBox.label == null) popup.inputBox.label = Levels.Child(popup.inputBox.gameObject, "label").AddComponent<UILabel>();
            Button(popup.gameObject, "confirmButton", "CONFIRM", popup.gameObject, "OnConfirm");
        }

        static void AudioOptions(AudioOptionsPopup popup)
        {
            Replace(popup.onMusic, popup);
            Replace(popup.offMusic, popup);
            Replace(popup.onSFX, popup);
            Replace(popup.offSFX, popup);
            popup.onMusic = Button(popup.gameObject, "onMusic", "AUDIO_MUSIC_ON", popup.gameObject, "MusicOn");
            popup.offMusic = Button(popup.gameObject, "offMusic", "AUDIO_MUSIC_OFF", popup.gameObject, "MusicOff");
            popup.onSFX = Button(popup.gameObject, "onSFX", "AUDIO_SFX_ON", popup.gameObject, "SFXOn");
            popup.offSFX = Button(popup.gameObject, "offSFX", "AUDIO_SFX_OFF", popup.gameObject, "SFXOff");
            Button(popup.gameObject, "confirmButton", "CONFIRM", popup.gameObject, "OnConfirm");
        }

        /// <summary>
        /// The daily reward calendar: a day of the week per reward pack (DailyRewardMechanics gives five a week), each
        /// with its title, the count and icons of its items and its credits; the continue button closes it.</summary>
        static void DailyReward(DailyRewardPopup popup)
        {
            Label(popup.gameObject, "titleLabel", "DAILYREWARD_TITLE");
            GameObject days = Levels.Child(popup.gameObject, "days");
            popup.days = new RewardDay[5];
            for (int i = 0; i < popup.days.Length; i++)
            {
                GameObject go = Levels.Child(days, "day" + (i + 1));
                RewardDay day = go.AddComponent<RewardDay>();
                day.headerLabel = Levels.Child(go, "headerLabel").AddComponent<UILabel>();
                day.count = Levels.Child(go, "count").AddComponent<UILabel>();
                day.credits = Levels.Child(go, "credits").AddComponent<UILabel>();
                day.boxImage = Levels.Child(go, "boxImage").AddComponent<UITexture>();
                GameObject items = Levels.Child(go, "items");
                day.itemSpriteCentre = items.transform;
                day.itemSprites = new UISprite[4];
                for (int s = 0; s < day.itemSprites.Length; s++) day.itemSprites[s] = Levels.Child(items, "item" + s).AddComponent<UISprite>();
                popup.days[i] = day;
            }
            Button(popup.gameObject, "continueButton", "CONTINUE", popup.gameObject, "OnContinue");
        }

        /// <summary>
        /// The season's tier select: the tier panels (made from the prefab by TeirSelectMenu.ParseTeirsFromString) are
        /// tapped to centre them; under them a driver button for each driver of the tier (the server's tiers hold
        /// nine), and the confirm button, which the menu passes on to the screen as OnDriverConfirmed.</summary>
        static void TeirSelect(TeirSelectScreen screen)
        {
            TeirSelectMenu menu = screen.menu;
            Panel(menu.teirPanelPrefab, "OnTeamPanelClick");
            menu.driverButtons = DriverButtons(menu.gameObject, 9);
            Replace(menu.confirmButton, menu);
            menu.confirmButton = Button(menu.gameObject, "confirmButton", "CONFIRM", menu.gameObject, "OnDriverConfirmed");
            menu.onConfirmedTarget = screen.gameObject;
            menu.onConfirmedFunctionName = "OnDriverConfirmed";
        }

        /// <summary>
        /// The season's team select: a panel per team of the driver list (the player's own team left out) in the
        /// scrolling grid, the first one centred at the start; its drivers' buttons, and the confirm button.</summary>
        static void TeamSelect(TeamSelectScreen screen)
        {
            TeamSelectMenu menu = screen.menu;
            List<TeamSelectPanel> panels = new List<TeamSelectPanel>();
            int mostDrivers = 0;
            foreach (TeamDetails team in menu.driverList.GetComponentsInChildren<TeamDetails>(true))
            {
                IList<DriverDetails> drivers = team.Drivers;
                bool raced = drivers.Count > 0;
                foreach (DriverDetails driver in drivers) raced &= !driver.IsPlayer && !driver.IsPaceCar;
                if (!raced) continue;
                GameObject go = Levels.Child(menu.grid.gameObject, team.name);
                TeamSelectPanel panel = go.AddComponent<TeamSelectPanel>();
                panel.teamDetails = team;
                panel.backdrop = go.AddComponent<UISlicedSprite>();
                Panel(go, "OnTeamPanelClick");
                UILabel name = Levels.Child(go, "nameLabel").AddComponent<UILabel>();
                name.mPreLocalised = true;
                name.text = team.displayName;
                panels.Add(panel);
                mostDrivers = Math.Max(mostDrivers, drivers.Count);
            }
            menu.teamPanels = panels.ToArray();
            menu.initialPanel = panels.Count > 0 ? panels[0] : null;
            menu.driverButtons = DriverButtons(menu.gameObject, mostDrivers);
            Replace(menu.confirmButton, menu);
            menu.confirmButton = Button(menu.gameObject, "confirmButton", "CONFIRM", menu.gameObject, "OnDriverConfirmed");
            menu.onConfirmedTarget = screen.gameObject;
            menu.onConfirmedFunctionName = "OnDriverConfirmed";
        }

        /// <summary>
        /// The standings screen: the list's rows (enough to fill its clipped height, recycled as it scrolls) and the
        /// player's latched row, each with position, name, points, points behind, change and wins; the season browser's
        /// race panels, tapped to show that race.</summary>
        static void Standings(StandingsScreen screen)
        {
            // The list of the screen's own (SceneTools pointed the field at the race screen's list, the only one it found).
            StandingsListControl raceList = screen.mainPanel.listControl;
            StandingsListControl list = Levels.Child(screen.mainPanel.gameObject, "listControl").AddComponent<StandingsListControl>();
            list.driverManager = raceList != null ? raceList.driverManager : null;
            screen.mainPanel.listControl = list;
            GameObject clipped = Levels.Child(list.gameObject, "clippingPanel");
            list.clippingPanel = clipped.AddComponent<UIPanel>();
            GameObject unclipped = Levels.Child(list.gameObject, "unclippedPanel");
            list.unclippedPanel = unclipped.AddComponent<UIPanel>();
            int rows = Mathf.CeilToInt(list.clipHeight / (list.controlHeight + list.controlSpacingY)) + 1;
            list.placeControls = new Component[rows];
            for (int i = 0; i < rows; i++) list.placeControls[i] = StandingsRow(clipped, "row" + (i + 1));
            list.latchedPlaceControl = StandingsRow(unclipped, "playerRow");

            SeasonBrowser browser = screen.seasonBrowser;
            browser.racePanels = new SeasonBrowserRacePanel[4];
            for (int i = 0; i < browser.racePanels.Length; i++)
            {
                GameObject go = Levels.Child(browser.gameObject, "race" + (i + 1));
                SeasonBrowserRacePanel panel = go.AddComponent<SeasonBrowserRacePanel>();
                panel.trackName = Levels.Child(go, "trackName").AddComponent<UILabel>();
                panel.raceNumber = Levels.Child(go, "raceNumber").AddComponent<UILabel>();
                panel.barEnd = go.AddComponent<UISlicedSprite>();
                Panel(go, "OnPanelClicked");
                browser.racePanels[i] = panel;
            }
        }

        internal static StandingsListItem StandingsRow(GameObject parent, string name)
        {
            GameObject go = Levels.Child(parent, name);
            StandingsListItem row = go.AddComponent<StandingsListItem>();
            go.AddComponent<BoxCollider>();
            row.backdrop = go.AddComponent<UISlicedSprite>();
            row.position = Levels.Child(go, "position").AddComponent<UILabel>();
            row.positionBackdrop = row.position.gameObject.AddComponent<UISlicedSprite>();
            row.driverName = Levels.Child(go, "driverName").AddComponent<UILabel>();
            row.points = Levels.Child(go, "points").AddComponent<UILabel>();
            row.pointsBehind = Levels.Child(go, "pointsBehind").AddComponent<UILabel>();
            row.delta = Levels.Child(go, "delta").AddComponent<UILabel>();
            row.winCount = Levels.Child(go, "winCount").AddComponent<UILabel>();
            return row;
        }

        /// <summary>A panel tapped on its own collider, whose UIButtonMessage sends the function to the panel.</summary>
        static void Panel(GameObject go, string functionName)
        {
            go.AddComponent<BoxCollider>();
            SceneTools.Message(go, null, functionName);
        }

        /// <summary>Driver buttons (DriverSelectButton takes the tap itself), hidden until the menu gives them a driver.</summary>
        static DriverSelectButton[] DriverButtons(GameObject menu, int count)
        {
            GameObject holder = Levels.Child(menu, "drivers");
            DriverSelectButton[] buttons = new DriverSelectButton[count];
            for (int i = 0; i < count; i++)
            {
                GameObject go = Levels.Child(holder, "driver" + (i + 1));
                DriverSelectButton button = go.AddComponent<DriverSelectButton>();
                go.AddComponent<BoxCollider>();
                button.backdrop = go.AddComponent<UISlicedSprite>();
                button.nameLabel = Levels.Child(go, "nameLabel").AddComponent<UILabel>();
                button.numberLabel = Levels.Child(go, "numberLabel").AddComponent<UILabel>();
                buttons[i] = button;
            }
            return buttons;
        }

        /// <summary>
        /// The status bar's back button and energy button: tapped, they send their message to the status bar.
        /// Everything of the bar is in its main pane.</summary>
        static void StatusBar(StatusBarUI statusBar)
        {
            Replace(statusBar.backButtonCollider, statusBar);
            GameObject back = Levels.Child(statusBar.gameObject, "backButton");
            statusBar.backButtonCollider = back.AddComponent<BoxCollider>();
            back.AddComponent<UISprite>();
            back.AddComponent<UIImageButton>();
            SceneTools.Message(back, statusBar.gameObject, "OnBackButtonClick");
            Replace(statusBar.energyButtonTinter, statusBar);
            GameObject energy = Levels.Child(statusBar.gameObject, "energyButton");
            statusBar.energyButtonTinter = energy.AddComponent<UISprite>();
            energy.AddComponent<BoxCollider>();
            SceneTools.Message(energy, statusBar.gameObject, "OnEnergyButtonClick");
            // The bucks and credits balances are tapped to open their stores.
            statusBar.bucksButtonTinter.gameObject.AddComponent<BoxCollider>();
            SceneTools.Message(statusBar.bucksButtonTinter.gameObject, statusBar.gameObject, "OnBucksButtonClick");
            statusBar.creditsButtonTinter.gameObject.AddComponent<BoxCollider>();
            SceneTools.Message(statusBar.creditsButtonTinter.gameObject, statusBar.gameObject, "OnCreditsButtonClicked");
            // The bar's parts sit in its main pane, which the status bar shows and hides (FrontEnd.EnableStatusBarUI).
            List<Transform> parts = new List<Transform>();
            for (int i = 0; i < statusBar.transform.childCount; i++) parts.Add(statusBar.transform.GetChild(i));
            foreach (Transform part in parts) if (part != statusBar.mainBarPane.transform) part.parent = statusBar.mainBarPane.transform;
        }

        /// <summary>
        /// A MenuButton2 as the scene's prefab made it: the backdrop on the button's own object takes the tap and its
        /// UIButtonMessage (kept in step by MenuButton2.SyncChildren) sends the function to the target.</summary>
        internal static MenuButton2 Button(GameObject parent, string name, string labelKey, GameObject target, string functionName)
        {
            GameObject go = Levels.Child(parent, name);
            MenuButton2 button = go.AddComponent<MenuButton2>();
            button.labelText = labelKey;
            button.width = 200;
            button.target = target;
            button.functionName = functionName;
            button.backdrop = go.AddComponent<UISlicedSprite>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<UIButtonMessage>();
            button.label = Levels.Child(go, "Label").AddComponent<UILabel>();
            return button;
        }

        static UILabel Label(GameObject parent, string name, string key)
        {
            UILabel label = Levels.Child(parent, name).AddComponent<UILabel>();
            label.text = key;
            return label;
        }
    }
}
