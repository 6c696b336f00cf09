using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The parts of GameScene that a race weekend uses, as the scene and its prefabs held them: the pre-race setup's
    /// car part panes and area summary, the qualifying stats panels' modes, the tuning screen's stage lamps and
    /// accelerator pedal, the race's own accelerator and brake pedals, the race overview's tabs, playback and order
    /// buttons, driver list and ticker places, and the map's driver marker and size.</summary>
    public static class WeekendScene
    {
        public static void Build(GameObject game, GameObject ui)
        {
            PreRaceSetup(ui.GetComponentsInChildren<PreRaceSetupScreen>(true)[0]);
            Tuning(ui.GetComponentsInChildren<TuningSimulator>(true)[0]);
            RaceSimulator race = game.GetComponentsInChildren<RaceSimulator>(true)[0];
            // An action sequence is driven with its own pedals: held, the car speeds up or brakes; let go, it stops.
            Pedal(Levels.Child(race.gameObject, "acceleratorPedal"), race.gameObject, "OnAcceleratorPedalPressed", "OnAcceleratorPedalReleased");
            Pedal(Levels.Child(race.gameObject, "brakePedal"), race.gameObject, "OnBrakePedalPressed", "OnBrakePedalReleased");
            RevArc(race.actionSimulator.combinedActionMeter.revArc);
            Hints(race.actionSimulator);
            // Qualifying: the leader's panel names the leader and the fastest lap, the player's shows their two laps.
            ui.GetComponentsInChildren<QualifyingScreen>(true)[0].playerStats.mode = QualifyingStatsPanel.Mode.Normal;
            GameObject raceStages = ui.transform.FindChild("race.stages").gameObject;
            // The wipe between the overview and the action sequences is part of the race screen (the overview finds it there).
            race.transitionHelperUI.transform.parent = raceStages.transform;
            RaceList(raceStages.transform.FindChild("driverStandingsUI").GetComponent<StandingsListControl>());
            Ticker(raceStages.GetComponentsInChildren<RaceTicker>(true)[0]);
            // The overview's tabs; the orders and the pit orders sit on the panels that their tabs show.
            OverviewUI overview = raceStages.GetComponentsInChildren<OverviewUI>(true)[0];
            Tabs(overview.tabSet);
            overview.ordersOptions.transform.parent = overview.ordersPanel.transform;
            overview.pittingOptions.transform.parent = overview.pitOptionsPanel.transform;
            // The rewind buttons: in the race (the last action sequence), mid-tuning, on the tuning results and on the race summary.
            Rewind(overview.rewindButton != null ? overview.rewindButton.gameObject : Levels.Child(overview.gameObject, "rewindButton"), overview.gameObject,
                "OnRewindPopupOpened", "OnRewindPopupCancelled", "OnRewindToPreviousActionSequence");
            TuningSimulator tuning = ui.GetComponentsInChildren<TuningSimulator>(true)[0];
            Rewind(Levels.Child(tuning.rewindPane, "rewindButton"), tuning.gameObject, "OnRewindButtonPressed", "OnRewindCancelled", "OnMidFlowRewind");
            foreach (TuningResultsPopup results in ui.GetComponentsInChildren<TuningResultsPopup>(true))
                Rewind(results.rewindButton != null ? results.rewindButton.gameObject : Levels.Child(results.gameObject, "rewindButton"), results.gameObject, null, null, "OnSuccessfulRewind");
            RaceSummaryScreen summary = ui.GetComponentsInChildren<RaceSummaryScreen>(true)[0];
            Rewind(Levels.Child(summary.gameObject, "rewindButton"), summary.gameObject, null, null, "OnSuccessfulRewind");
            // A map driver is touched through the collider on its own object.
            GameObject mapDriver = GameSceneBuilder.Prefab("MapDriver", "OverviewMapDriver", "UnityEngine.BoxCollider");
            mapDriver.GetComponent<OverviewMapDriver>().touchCollider = mapDriver.GetComponent<BoxCollider>();
            foreach (OverviewMap map in game.GetComponentsInChildren<OverviewMap>(true))
            {
                map.mapDriverPrefab = mapDriver;
                // The track's normalised square (-0.5 .. 0.5) drawn over the map's backdrop, in the UI's pixels.
                map.positioner.scale = new Vector3(512f, 512f, 1f);
            }
            PlaybackControls(overview.playbackControlsPanel, overview.gameObject);
            OrderButtons(overview);
        }

        /// <summary>
        /// The overview's order buttons, each sending its choice to the orders or the pit orders; the pit button of the pit
        /// orders, and under caution the pit and stay-out buttons, which tell the overview.</summary>
        static void OrderButtons(OverviewUI overview)
        {
            OrdersOptions orders = overview.ordersOptions;
            Orders(orders.gameObject, new MenuButton2[] { orders.fuelA, orders.fuelB, orders.fuelC, orders.tiresA, orders.tiresB, orders.tiresC, orders.aggressionA, orders.aggressionB, orders.aggressionC },
                "OnFuelSave", "OnFuelNormal", "OnFuelUse", "OnTiresSave", "OnTiresNormal", "OnTiresUse", "OnAggressionLow", "OnAggressionNormal", "OnAggressionHigh");
            PittingOptions pitting = overview.pittingOptions;
            Orders(pitting.gameObject, new MenuButton2[] { pitting.fuelA, pitting.fuelB, pitting.fuelC, pitting.repairA, pitting.repairB, pitting.repairC, pitting.tiresA, pitting.tiresB, pitting.tiresC, pitting.tiresD },
                "OnFuelNone", "OnFuelSplash", "OnFuelFull", "OnRepairNone", "OnRepairBasic", "OnRepairAll", "OnTiresNone", "OnTiresFull", "OnTires2Left", "OnTires2Right");
            overview.pitButtons = new MenuButton2[]
            {
                MenuScene.Button(overview.normalPitButtonPanel, "pitButton", "OVERVIEW_PIT_BUTTON", overview.gameObject, "OnPitButtonClick"),
                MenuScene.Button(overview.cautionPitButtonPanel, "pitButton", "OVERVIEW_PIT_BUTTON", overview.gameObject, "OnPitButtonClick"),
            };
            MenuScene.Button(overview.cautionPitButtonPanel, "stayOutButton", "OVERVIEW_STAYOUT_BUTTON", overview.gameObject, "OnStayOutButtonClick");
        }

        static void Orders(GameObject target, MenuButton2[] buttons, params string[] functionNames)
        {
            for (int i = 0; i < buttons.Length; i++) StoreScene.Clickable(buttons[i], target, functionNames[i]);
        }

        /// <summary>The overview's playback buttons: pause (its button tells the overview itself), slower and faster.</summary>
        static void PlaybackControls(OverviewPlaybackControlsPanel panel, GameObject overview)
        {
            panel.pauseButton.gameObject.AddComponent<BoxCollider>();
            panel.slowerButton.gameObject.AddComponent<BoxCollider>();
            SceneTools.Message(panel.slowerButton.gameObject, overview, "OnSlowButtonClick");
            panel.fasterButton.gameObject.AddComponent<BoxCollider>();
            SceneTools.Message(panel.fasterButton.gameObject, overview, "OnFastButtonClick");
        }

        /// <summary>
        /// The pre-race setup: a pane per car part in the scrolling pane's grid, each with its four specialisation
        /// bars (tapped: OnSpecialisationClicked, which equips that part); the summary's five area bars, which mark
        /// the areas the track favours.</summary>
        static void PreRaceSetup(PreRaceSetupScreen screen)
        {
            GameObject grid = (screen.scrollPane != null && screen.scrollPane.paneGrid != null) ? screen.scrollPane.paneGrid.gameObject : screen.gameObject;
            List<UpgradeOverviewAttributePanel> panels = new List<UpgradeOverviewAttributePanel>();
            foreach (UpgradeAttributeType type in StoreScene.kCarAttributes)
            {
                GameObject pane = Levels.Child(grid, type.ToString());
                UpgradeOverviewAttributePanel panel = pane.AddComponent<UpgradeOverviewAttributePanel>();
                panel.attributeType = type;
                foreach (UpgradeSpecialisation.Type specialisation in StoreScene.kCarSpecialisations)
                {
                    GameObject bar = Levels.Child(pane, specialisation.ToString());
                    bar.AddComponent<UpgradeOverviewSpecialisationPanel>().specialisation = specialisation;
                    bar.AddComponent<BoxCollider>();
                    UIButtonMessage message = bar.AddComponent<UIButtonMessage>();
                    message.target = bar;
                    message.functionName = "OnSpecialisationClicked";
                }
                SceneTools.FillInspectorFields(new GameObject[] { pane });
                panel.Setup();
                panels.Add(panel);
            }
            screen.attributePanels = panels.ToArray();

            UpgradeAreaSummaryPanel summary = screen.summaryPanel;
            List<UpgradeAreaPanel> areas = new List<UpgradeAreaPanel>();
            foreach (DriverState.Area area in Enum.GetValues(typeof(DriverState.Area)))
            {
                UpgradeAreaPanel areaPanel = Levels.Child(summary.gameObject, area.ToString()).AddComponent<UpgradeAreaPanel>();
                areaPanel.area = area;
                SceneTools.FillInspectorFields(new GameObject[] { areaPanel.gameObject });
                areas.Add(areaPanel);
            }
            summary.areaPanels = areas.ToArray();
        }

        /// <summary>The tuning screen's three stage lamps, and the accelerator pedal: held, it revs the engine; let go, it drops.</summary>
        static void Tuning(TuningSimulator tuningSimulator)
        {
            tuningSimulator.stageResultIndicators = new TuningStageIndicator[3];
            for (int i = 0; i < 3; i++)
            {
                TuningStageIndicator indicator = Levels.Child(tuningSimulator.gameObject, "stage" + (i + 1)).AddComponent<TuningStageIndicator>();
                indicator.stageIndex = i;
                SceneTools.FillInspectorFields(new GameObject[] { indicator.gameObject });
                tuningSimulator.stageResultIndicators[i] = indicator;
            }
            Pedal(tuningSimulator.acceleratorPedal, tuningSimulator.gameObject, "OnAcceleratorTouchStart", "OnAcceleratorTouchEnd");
        }

        /// <summary>
        /// The action meter's rev arc: its blocks, each an item turned along the arc carrying its sprite. The meter spans
        /// the targets' 0.1..0.9 levels with half the widest target area (10 bars, the easiest difficulty) to spare at each
        /// end, so the arc holds 50 blocks.</summary>
        static void RevArc(ArrangeAlongArc arc)
        {
            for (int i = 0; i < kRevArcBlocks; i++)
                Levels.Child(Levels.Child(arc.gameObject, "block" + (i + 1)), "sprite").AddComponent<UISprite>().spriteName = "block_dark";
            arc.CollectChildren();
            arc.ArrangeItems();
        }

        const int kRevArcBlocks = 50;

        /// <summary>
        /// The hints beside the meter while the speed is out of the target range: their lines, by how far out it is
        /// (a proportion of the meter), and the gas hint's bars, which fill up to it.</summary>
        static void Hints(RaceActionSimulator action)
        {
            GasIndicator gas = action.gasHintLabel;
            gas.strings = new string[] { "MORE GAS", "MORE GAS!", "FLOOR IT!" };
            gas.bars = new UISprite[4];
            for (int i = 0; i < gas.bars.Length; i++) gas.bars[i] = Levels.Child(gas.gameObject, "bar" + (i + 1)).AddComponent<UISprite>();
            BrakeIndicator brake = action.brakesHintLabel;
            brake.strings = new string[] { "EASE OFF", "BRAKE", "BRAKE HARD!" };
            brake.from = Color.white;
            brake.to = Color.red;
        }

        /// <summary>
        /// The race overview's tab set: a tab per view (the orders, the pit orders, the map, the field, the driver followed),
        /// each tapped on its own object, whose backdrop the tab restyles as selected, disabled or flashing; its message tells the tab.</summary>
        static void Tabs(OverviewTabSet tabSet)
        {
            foreach (OverviewTabSet.Tab tab in Enum.GetValues(typeof(OverviewTabSet.Tab)))
            {
                if (tab == OverviewTabSet.Tab.None) continue;
                GameObject go = Levels.Child(tabSet.gameObject, tab.ToString());
                OverviewTabButton button = go.AddComponent<OverviewTabButton>();
                button.tab = tab;
                go.AddComponent<OverviewTabButtonFlasher>().enabled = false;
                button.backdropButton = go.AddComponent<UIImageButton>();
                button.backdropButton.target = go.AddComponent<UISprite>();
                button.icon = Levels.Child(go, "icon").AddComponent<UISprite>();
                go.AddComponent<BoxCollider>();
                SceneTools.Message(go, go, "OnBackdropClick");
            }
        }

        /// <summary>The race overview's driver list: rows enough to fill its clipped height, and the player's latched row.</summary>
        static void RaceList(StandingsListControl list)
        {
            if (list.clippingPanel == null) list.clippingPanel = Levels.Child(list.gameObject, "clippingPanel").AddComponent<UIPanel>();
            if (list.unclippedPanel == null) list.unclippedPanel = Levels.Child(list.gameObject, "unclippedPanel").AddComponent<UIPanel>();
            list.placeControls = new Component[Mathf.CeilToInt(list.clipHeight / (list.controlHeight + list.controlSpacingY)) + 1];
            for (int i = 0; i < list.placeControls.Length; i++) list.placeControls[i] = RaceRow(list.clippingPanel.gameObject, "row" + (i + 1));
            list.latchedPlaceControl = RaceRow(list.unclippedPanel.gameObject, "playerRow");
        }

        /// <summary>A row of the race's driver list: place, name, and laps behind (or out, or in the pits); tapped to follow that driver.</summary>
        static DriverListItem RaceRow(GameObject parent, string name)
        {
            GameObject go = Levels.Child(parent, name);
            DriverListItem row = go.AddComponent<DriverListItem>();
            go.AddComponent<BoxCollider>();
            SceneTools.FillInspectorFields(new GameObject[] { go });
            return row;
        }

        /// <summary>The race ticker's places, which scroll along it with the drivers' names.</summary>
        static void Ticker(RaceTicker ticker)
        {
            ticker.placeControls = new RaceTickerPlace[8];
            for (int i = 0; i < ticker.placeControls.Length; i++)
            {
                RaceTickerPlace place = Levels.Child(ticker.placeListContainer.gameObject, "place" + (i + 1)).AddComponent<RaceTickerPlace>();
                SceneTools.FillInspectorFields(new GameObject[] { place.gameObject });
                ticker.placeControls[i] = place;
            }
        }

        /// <summary>A rewind button: its MenuButton2 sends OnRewindButtonClick to the RewindButton beside it, which asks
        /// for confirmation and then sends the owner's functions.</summary>
        static void Rewind(GameObject go, GameObject target, string attempted, string cancelled, string successful)
        {
            MenuButton2 button = go.GetComponent<MenuButton2>();
            if (button == null)
            {
                button = go.AddComponent<MenuButton2>();
                button.labelText = "REWIND";
                button.width = 200;
                go.AddComponent<UISlicedSprite>();
                SceneTools.FillInspectorFields(new GameObject[] { go });
            }
            // The button is tapped on its own object, which carries its backdrop and the message the button sets up.
            if (button.backdrop == null || button.backdrop.gameObject != go)
            {
                if (button.backdrop != null) UnityEngine.Object.DestroyImmediate(button.backdrop.gameObject);
                button.backdrop = go.GetComponent<UISlicedSprite>() ?? go.AddComponent<UISlicedSprite>();
            }
            if (go.GetComponent<BoxCollider>() == null) go.AddComponent<BoxCollider>();
            if (go.GetComponent<UIButtonMessage>() == null) go.AddComponent<UIButtonMessage>();
            button.target = go;
            button.functionName = "OnRewindButtonClick";
            RewindButton rewind = go.AddComponent<RewindButton>();
            rewind.target = target;
            rewind.attemptedRewindFunction = attempted ?? "";
            rewind.cancelledRewindFunction = cancelled ?? "";
            rewind.successfulRewindFunction = successful;
        }

        /// <summary>A pedal the player holds: the scene's two UIButtonMessages, on press and on release.</summary>
        public static void Pedal(GameObject pedal, GameObject target, string onPressed, string onReleased)
        {
            UIButtonMessage press = pedal.AddComponent<UIButtonMessage>();
            press.target = target;
            press.functionName = onPressed;
            press.trigger = UIButtonMessage.Trigger.OnPress;
            UIButtonMessage release = pedal.AddComponent<UIButtonMessage>();
            release.target = target;
            release.functionName = onReleased;
            release.trigger = UIButtonMessage.Trigger.OnRelease;
        }
    }
}
