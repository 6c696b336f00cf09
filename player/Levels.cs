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
            // What ProfilingDriver switches on and off: the cars, the track, its lights, the UI and the crowd.
            foreach (string part in new string[] { "Cars", "Tracks", "Lights", "UIs", "crowds" }) Child(Child(root, part), part.TrimEnd('s'));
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
            foreach (string name in kSequenceNames) Sequence(sequences, name, 7.0f, true);
            Sequence(root, "INTRO", 5.0f, false);
            Sequence(root, "StartEngines", 3.0f, false);
            Sequence(root, "Victory", 5.0f, false);
            Child(root, "DefaultCamera").AddComponent<Camera>();
            Finish(root);
        }

        /// <summary>The track's action sequences, named after their SequenceSpecification (TrackSetup finds the start,
        /// the finish ("Final") and the pit stop by name).</summary>
        static readonly string[] kSequenceNames = { "Start01", "PassStraight01", "PassOnBend01", "BumpDraft01", "BigOneStr01", "Pitting01", "FinalPush01" };

        /// <summary>
        /// An action sequence as the track's scene held it: its animation (the intro clip, then the win or the
        /// fail clip), two cameras and four car slots. The clips' events drive the CameraSwitcher: the intro picks
        /// the cameras; an interactive sequence opens the action window 2 s in (the inspector's actionWindowOpenTime)
        /// and branches to win or fail at the intro's end, where the result shows and the sequence finishes; a
        /// cut scene (intro, engines, victory) finishes at the intro's end.</summary>
        static void Sequence(GameObject parent, string name, float introLength, bool interactive)
        {
            GameObject go = Child(parent, name);
            Animation animation = go.AddComponent<Animation>();
            AnimatableObject animatable = go.AddComponent<AnimatableObject>();
            animatable.IntroAnimation = Clip(animation, name, introLength, ClipEvent("SelectCamera", 0.0f, "Camera1"), ClipEvent("SelectCamera", introLength * 0.5f, "Camera2"),
                interactive ? ClipEvent("BranchToSuccessOrFail", introLength, null) : ClipEvent("FinishSequence", introLength, null));
            if (interactive)
            {
                animatable.WinAnimation = Clip(animation, name + "_win", 3.0f, ClipEvent("ShowActionResult", 0.5f, null), ClipEvent("FinishSequence", 3.0f, null));
                animatable.FailAnimation = Clip(animation, name + "_fail", 3.0f, ClipEvent("ShowActionResult", 0.5f, null), ClipEvent("FinishSequence", 3.0f, null));
            }
            animation.clip = animatable.IntroAnimation;
            animation.playAutomatically = false;
            List<AnimatableObject> cameras = new List<AnimatableObject>();
            foreach (string cameraName in new string[] { "Camera1", "Camera2" })
            {
                GameObject camera = Child(go, cameraName);
                Child(camera, "Camera").AddComponent<Camera>();
                cameras.Add(camera.AddComponent<AnimatableObject>());
            }
            List<SwappableCar> cars = new List<SwappableCar>();
            for (int i = 1; i <= 4; i++)
            {
                SwappableCar car = Child(go, "Car" + i).AddComponent<SwappableCar>();
                car.carInstance = Child(car.gameObject, "Model").transform;
                cars.Add(car);
            }
            CameraSwitcher switcher = go.AddComponent<CameraSwitcher>();
            switcher.sequenceCameras = cameras.ToArray();
            switcher.sequenceCars = cars.ToArray();
            if (interactive) switcher.actionWindowOpenTime = 2.0f;
            // The keys of its commentary lines (SEQUENCE_<name>_PRE/WIN/FAIL), set in the scene with the inspector's "Establish defaults".
            typeof(CameraSwitcher).GetMethod("EstablishDefaults", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(switcher, null);
        }

        static AnimationClip Clip(Animation animation, string name, float length, params AnimationEvent[] events)
        {
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip.length = length;
            foreach (AnimationEvent e in events) clip.AddEvent(e);
            animation.AddClip(clip, name);
            return clip;
        }

        static AnimationEvent ClipEvent(string function, float time, string parameter)
        {
            AnimationEvent e = new AnimationEvent();
            e.functionName = function;
            e.time = time;
            if (parameter != null) e.stringParameter = parameter;
            return e;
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
