/*
 * Starts the game once per test in its own temporary data folder, named to it through the
 * GAME_DATA_DIR environment variable. It then passes typed commands to the session and reads the
 * screen name and game state from the front end singleton. That variable and the singleton are
 * shared by the whole process, which is why the assembly turns off parallel tests.
 */
using System;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A run of the game through the real start, on a fresh data folder, driven with the typed commands.</summary>
    public sealed class GameRun : IDisposable
    {
        public readonly Session Session = new Session();
        public readonly string DataDir;

        public GameRun() : this(null, null) { }

        public GameRun(string dataDir, string serverUrl)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            // Set before Boot so the started game uses this folder. Passing an earlier run's
            // folder restarts on that run's data.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Session.Boot(serverUrl, null);
        }

        public string Do(string command)
        {
            return Session.Execute(command);
        }

        public string Screen
        {
            get { return FrontEnd.S_Instance().CurrentScreenName; }
        }

        public GameState State
        {
            get { return FrontEnd.S_Instance().Game.State; }
        }

        public void Dispose()
        {
            Session.Shutdown();
        }
    }
}
