using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// GameScene, as the scene file held it: the Game root with the state, data and front end, the
    /// simulators of the race weekend, the services, and every screen and popup on an object named by
    /// the id the code uses. The inspector's cross-references are set here or by SceneTools.</summary>
    public static class GameSceneBuilder
    {
        /// <summary>Screen ids the code changes to, by class; other screens and popups are named after their class.</summary>
        static readonly Dictionary<string, string> kIds = new Dictionary<string, string>
        {
            { "MainMenuScreen", "main" },
            { "RaceShopScreen", "raceshop" },
            { "RaceLoadingScreen", "race.loading" },
            { "TeirSelectScreen", "season.teirselect" },
            { "TeamSelectScreen", "season.teamselect" },
            { "TutorialMenuScreen", "tutorial.select" },
            { "TutorialResultsScreen", "tutorial.results" },
            { "PaintShopScreen", "paintshop" },
            { "UpgradeOverviewScreen", "upgrade.overview" },
            { "TrainingOverviewScreen", "training.overview" },
            { "PreRaceSetupScreen", "prerace.setup" },
            { "MapScreen", "map.screen" },
            { "TuningScreen", "tuning.stages" },
            { "RaceModeScreen", "race.stages" },
            { "QualifyingScreen", "race.prerace" },
            { "RaceSummaryScreen", "race.summary" },
            { "RaceResultsScreen", "race.results" },
            { "PostRaceStandingsScreen", "postrace.standings" },
            { "SeasonVictoryScreen", "season.victory" },
            { "StandingsScreen", "standings" },
            { "DebugScreen", "debug" },
            { "NameEntryScreen", "name.entry" },
            { "EstimationPopup", "estimation.popup" },
        };

        public static void Build()
        {
            GameObject game = Levels.Inactive("Game");
            Game gameComponent = game.AddComponent<Game>();

            // Services.
            GameObject services = Levels.Child(game, "Services");
            ServerListener serverListener = Levels.Child(services, "ServerListener").AddComponent<ServerListener>();
            serverListener.m_serverUrl = Levels.ServerUrl;
            Add(Levels.Child(services, "StringDB"), "StringDB");
            Add(Levels.Child(services, "SocialProfile"), "SocialProfile");
            Add(Levels.Child(services, "SocialNetwork"), "SocialNetwork");
            Add(Levels.Child(services, "OnlineServices"), "OnlineServices");
            Add(Levels.Child(services, "InAppPurchaseValidator"), "InAppPurchaseValidator");
            Add(Levels.Child(services, "DeltaDNAInstance"), "DeltaDNAInstance");
            Add(Levels.Child(services, "Notification"), "Notification");
            Add(Levels.Child(services, "AudioController"), "AudioController");
            Add(Levels.Child(game, "CreditsPackProvider"), "StandardCreditsPackProvider");
            StringDB stringDB = services.transform.FindChild("StringDB").GetComponent<StringDB>();
            stringDB.textFiles = new TextAsset[] { (TextAsset)Resources.Load("StringDB") };
            // The studio's NGUI looks label text up in the string table and plays the button sounds.
            UILabel.Localise = StringDB.Get;
            UIButtonSound.PlayEvent = AudioController.PlayEvent;

            // State, data and the mechanics that hang off them.
            GameObject stateObject = Levels.Child(game, "GameState");
            GameState state = stateObject.AddComponent<GameState>();
            Add(stateObject, "UserProfile", "CareerState", "SeasonState", "TestState");
            GameObject dataObject = Levels.Child(game, "GameData");
            GameData data = dataObject.AddComponent<GameData>();
            Add(Levels.Child(game, "EnergyMechanics"), "EnergyMechanics");
            DriverManager driverManager = Levels.Child(game, "DriverManager").AddComponent<DriverManager>();

            // The race weekend and its simulators.
            GameObject weekendObject = Levels.Child(game, "RaceWeekend");
            Add(weekendObject, "RaceWeekend", "SimulationState");
            Add(Levels.Child(weekendObject, "QualifyingSimulator"), "QualifyingSimulator");
            GameObject raceObject = Levels.Child(weekendObject, "RaceSimulator");
            RaceSimulator raceSimulator = raceObject.AddComponent<RaceSimulator>();
            Add(raceObject, "RaceSimulation", "RaceActionSimulator", "RaceSequences", "RaceOrder");
            SequenceTransitionHelper transitionHelper = Levels.Child(raceObject, "transitionHelperUI").AddComponent<SequenceTransitionHelper>();
            transitionHelper.screenWipe = Levels.Child(transitionHelper.gameObject, "screenWipe").AddComponent<ScreenWipe>();
            transitionHelper.screenWipe.observer = transitionHelper.gameObject;
            raceSimulator.transitionHelperUI = transitionHelper;
            raceSimulator.target = weekendObject;
            raceSimulator.onRaceCompleteMessage = "OnRaceComplete";

            // The front end: its own parts, then every screen and popup.
            GameObject ui = Levels.Child(game, "FrontEnd");
            FrontEnd frontEnd = ui.AddComponent<FrontEnd>();
            Add(ui, "CameraTapDetector");
            BackgroundLevelManager levelManager = Levels.Child(ui, "BackgroundLevelManager").AddComponent<BackgroundLevelManager>();
            levelManager.wipeUI = Levels.Child(levelManager.gameObject, "wipeUI").AddComponent<ScreenWipe>();
            levelManager.wipeUI.observer = levelManager.gameObject;
            // The status bar and the notifications are drawn by cameras of their own, above the screens and popups.
            StatusBarUI statusBar = Levels.Child(ui, "StatusBarUI").AddComponent<StatusBarUI>();
            statusBar.statusBarCamera = UICameraOn(statusBar.gameObject).GetComponent<Camera>();
            NotificationUI notifications = Levels.Child(ui, "NotificationUI").AddComponent<NotificationUI>();
            notifications.notificationCamera = UICameraOn(notifications.gameObject).GetComponent<Camera>();
            Add(Levels.Child(ui, "MapBackdrop"), "MapBackdrop");
            Add(Levels.Child(ui, "OptionsMenu"), "OptionsMenu");
            Add(Levels.Child(ui, "PopupBackdrop"), "PopupBackdrop");
            Add(Levels.Child(ui, "FPSHelper"), "FPSHelper");
            foreach (Type type in ScreenTypes())
            {
                string id;
                if (!kIds.TryGetValue(type.Name, out id)) id = type.Name;
                GameObject screen = Levels.Child(ui, id);
                screen.AddComponent(type);
                InteractiveCamera(screen);
            }
            // The tuning results are the tuning screen's second object; the summary has its own wipe.
            GameObject tuningResults = Levels.Child(ui, "tuning.results");
            tuningResults.AddComponent<TuningScreen>();
            InteractiveCamera(tuningResults);
            // The tuning mini-game and the race's overview sit on the screens that show them.
            Add(Levels.Child(ui.transform.FindChild("tuning.stages").gameObject, "TuningSimulator"), "TuningSimulator");
            GameObject raceStages = ui.transform.FindChild("race.stages").gameObject;
            // The overview is the race screen's UI: its camera takes the overview's taps.
            Levels.Child(raceStages, "overviewUI").AddComponent<OverviewUI>().uiCamera = raceStages.GetComponent<UICamera>();
            Add(Levels.Child(raceStages, "raceTicker"), "RaceTicker");
            Add(Levels.Child(raceStages, "pittingUI"), "PittingUI");
            Add(Levels.Child(raceStages, "driverStandingsUI"), "StandingsListControl");
            RaceSummaryScreen summary = ui.transform.FindChild("race.summary").GetComponent<RaceSummaryScreen>();
            summary.wipeUI = Levels.Child(summary.gameObject, "wipeUI").AddComponent<ScreenWipe>();

            // The content: drivers, teams, tracks, races, sponsors and upgrade attributes.
            GameContent.Build(game, data, driverManager);
            GameContent.WireCareer(stateObject.GetComponent<CareerState>(), data.carPrefabManager);

            gameComponent.FrontEnd = frontEnd;
            gameComponent.State = state;
            gameComponent.Data = data;
            SceneTools.FillInspectorFields(new GameObject[] { game });
            // Scrolling lists: the draggable panel carries its clipping, its grid and the centring of its items.
            foreach (PanelScrollMenu scrollMenu in game.GetComponentsInChildren<PanelScrollMenu>(true)) ScrollList(scrollMenu);
            foreach (TeirSelectMenu menu in game.GetComponentsInChildren<TeirSelectMenu>(true)) menu.grid = menu.scrollMenu.contentPanel.GetComponent<UIGrid>();
            foreach (TeamSelectMenu menu in game.GetComponentsInChildren<TeamSelectMenu>(true)) menu.grid = menu.scrollMenu.contentPanel.GetComponent<UIGrid>();
            foreach (PaintShopScreen paintShop in game.GetComponentsInChildren<PaintShopScreen>(true)) paintShop.sponsorContainer = paintShop.scrollMenu.contentPanel.gameObject;
            // The shop: purchase button pairs, paint shop, upgrade and training panes, purchase packs, sharing.
            // The race weekend's parts: tuning lamps and pedal, the race's pedals, lists, ticker and map, the pre-race panes (before the
            // shop's wiring, which also wires their bars and purchase buttons).
            WeekendScene.Build(game, ui);
            StoreScene.Build(ui);

            // The prefabs the code instantiates.
            ui.GetComponentsInChildren<TeirSelectMenu>(true)[0].teirPanelPrefab = Prefab("TeirPanel", "TeirSelectPanel");
            ui.GetComponentsInChildren<PaintShopScreen>(true)[0].sponsorItemPrefab = Prefab("SponsorItem", "SponsorItem");
            TuningSimulator tuningSimulator = ui.GetComponentsInChildren<TuningSimulator>(true)[0];
            tuningSimulator.prefabTraceBar = Prefab("TraceBar", "UISprite");
            tuningSimulator.prefabTargetRange = Prefab("TargetRange", "UISlicedSprite", "TweenScale", "TweenPosition");
            // The layout marker that TestOverviewMapDriver's test layout mode puts round the track.
            GameObject layoutMarker = Prefab("TestLayoutPosition", "OverviewMapTestLayoutPosition");
            foreach (OverviewMap map in game.GetComponentsInChildren<OverviewMap>(true)) map.testLayoutPositionPrefab = layoutMarker;
            foreach (PurchaseCarousel carousel in ui.GetComponentsInChildren<PurchaseCarousel>(true)) carousel.PackPrefab = Prefab("Pack", "PurchaseablePackDisplay");
            // The editor's "Setup" step of these screens.
            ui.GetComponentsInChildren<TeirSelectScreen>(true)[0].Setup();
            ui.GetComponentsInChildren<UpgradeOverviewScreen>(true)[0].Setup();
            ui.GetComponentsInChildren<PostRaceStandingsScreen>(true)[0].Setup();
            // The menus: main menu and tutorial panes, season selection, daily rewards, the options popups' buttons.
            MenuScene.Build(ui);
            Levels.Finish(game);

            // A scene per track, for the level loads of the race weekend.
            foreach (TrackDetails track in data.detailsForTracks)
            {
                if (!string.IsNullOrEmpty(track.sceneName)) EngineHost.RegisterLevel(track.sceneName, Levels.BuildTrack);
            }
        }

        /// <summary>
        /// The camera that draws a screen or popup, with NGUI's UICamera on it taking the taps of the UI under it; the
        /// screen's InteractiveScreen holds it, so that the front end switches its input off under a popup.</summary>
        static void InteractiveCamera(GameObject screen)
        {
            UICamera input = UICameraOn(screen);
            screen.AddComponent<InteractiveScreen>().cameras = new UICamera[] { input };
            BasicScreen basicScreen = screen.GetComponent<BasicScreen>();
            if (basicScreen != null) basicScreen.screenCamera = input.GetComponent<Camera>();
            BasicPopup popup = screen.GetComponent<BasicPopup>();
            if (popup != null) popup.popupCamera = input.GetComponent<Camera>();
        }

        /// <summary>A UI camera: a Camera with NGUI's UICamera, on the object whose UI it draws and takes the taps of.</summary>
        internal static UICamera UICameraOn(GameObject go)
        {
            go.AddComponent<Camera>();
            return go.AddComponent<UICamera>();
        }

        static IEnumerable<Type> ScreenTypes()
        {
            return typeof(Game).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && (typeof(BasicScreen).IsAssignableFrom(t) || typeof(BasicPopup).IsAssignableFrom(t)))
                .OrderBy(t => t.Name);
        }

        static void ScrollList(PanelScrollMenu scrollMenu)
        {
            GameObject content = scrollMenu.contentPanel.gameObject;
            if (content.GetComponent<UIPanel>() == null) content.AddComponent<UIPanel>();
            if (content.GetComponent<UIGrid>() == null) content.AddComponent<UIGrid>();
            if (scrollMenu.centerOnChild.gameObject != content)
            {
                UnityEngine.Object.DestroyImmediate(scrollMenu.centerOnChild.gameObject);
                scrollMenu.centerOnChild = content.AddComponent<UICenterOnChild>();
            }
        }

        /// <summary>A prefab: a template that gets no messages until it is instantiated.</summary>
        internal static GameObject Prefab(string name, params string[] typeNames)
        {
            GameObject prefab = new GameObject(name);
            EngineHost.MakePrefab(prefab);
            Add(prefab, typeNames);
            SceneTools.FillInspectorFields(new GameObject[] { prefab });
            return prefab;
        }

        /// <summary>Adds the named components of the game (or NGUI), as a scene object carried them.</summary>
        static void Add(GameObject go, params string[] typeNames)
        {
            foreach (string typeName in typeNames)
            {
                Type type = typeof(Game).Assembly.GetType(typeName) ?? typeof(UILabel).Assembly.GetType(typeName);
                if (type == null)
                {
                    Debug.LogError("GameScene: no class " + typeName + " in this build");
                    continue;
                }
                go.AddComponent(type);
            }
        }
    }
}
