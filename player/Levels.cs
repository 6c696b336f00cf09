using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The game's scenes, which are not in the repository: a builder per level name that creates the
    /// objects the code looks for there, as the scene files held them.</summary>
    public static class Levels
    {
        public const string kBootScene = "Boot";
        public static string ServerUrl;

        public static void RegisterAll()
        {
            EngineHost.RegisterLevel(kBootScene, BuildBoot);
            EngineHost.RegisterLevel("GameScene", GameSceneBuilder.Build);
            EngineHost.RegisterLevel("RaceShop", BuildRaceShop);
            EngineHost.RegisterLevel("LoadingScreenScene", delegate { });
            EngineHost.RegisterLevel("InfieldGarage", BuildInfieldGarage);
            EngineHost.RegisterLevel("ProfilingScene", BuildProfilingScene);
        }

        /// <summary>
        /// The boot scene holds DownloadObb, which loads GameScene.</summary>
        static void BuildBoot()
        {
            new GameObject("DownloadObb").AddComponent<DownloadObb>();
        }

        /// <summary>
        /// The race shop backdrop: the car on its stand and the orbiting camera.</summary>
        static void BuildRaceShop()
        {
            GameObject root = Inactive("RaceShop");
            GameObject camera = Child(root, "OrbitCamera");
            camera.AddComponent<Camera>();
            OrbitRotateZoom orbit = camera.AddComponent<OrbitRotateZoom>();
            RaceShopCar car = Child(root, "RaceShopCar").AddComponent<RaceShopCar>();
            car.gameObject.AddComponent<SwappableCar>();
            RaceShopConfig config = root.AddComponent<RaceShopConfig>();
            config.car = car;
            config.orbitCamera = orbit;
            Finish(root);
        }

        static void BuildInfieldGarage()
        {
            GameObject root = Inactive("InfieldGarage");
            Child(root, "GarageCamera").AddComponent<Camera>();
            Finish(root);
        }

        static void BuildProfilingScene()
        {
            GameObject root = Inactive("ProfilingScene");
            Finish(root);
        }

        /// <summary>
        /// A track's scene: TrackSetup with its Sequences, INTRO, StartEngines, Victory and DefaultCamera.
        /// TrackSetup.Start tells the front end that the track is ready.</summary>
        public static void BuildTrack()
        {
            GameObject root = Inactive("Track");
            TrackSetup setup = root.AddComponent<TrackSetup>();
            GameObject sequences = Child(root, "Sequences");
            foreach (string name in kSequenceNames) Sequence(sequences, name);
            Sequence(root, "INTRO");
            Sequence(root, "StartEngines");
            Sequence(root, "Victory");
            Child(root, "DefaultCamera").AddComponent<Camera>();
            Finish(root);
        }

        static readonly string[] kSequenceNames = { "Start", "Overtake", "Defend", "Draft", "Pit", "Finish" };

        static void Sequence(GameObject parent, string name)
        {
            GameObject go = Child(parent, name);
            go.AddComponent<CameraSwitcher>();
        }

        public static GameObject Inactive(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>
        /// As a scene finishes loading: the inspector fields filled, then the objects woken.</summary>
        public static void Finish(params GameObject[] roots)
        {
            SceneTools.FillInspectorFields(roots);
            foreach (GameObject root in roots) root.SetActive(true);
        }
    }
}
