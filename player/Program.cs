using System;
using System.IO;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start. Plays the part of the Unity player: boots the first scene, runs the frames and
    /// takes typed commands, one a line, from standard input. Game time advances only inside commands.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string serverUrl = null;
            bool verbose = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length) serverUrl = args[++i];
                else if (args[i] == "--verbose") verbose = true;
                else { Console.Error.WriteLine("usage: player [--server URL] [--verbose]"); return 2; }
            }

            Session session = new Session();
            session.Boot(serverUrl, verbose ? (Action<string>)Console.Error.WriteLine : null);
            Console.WriteLine("Log: " + session.LogPath);
            if (session.BootErrors.Length > 0) Console.WriteLine(session.BootErrors);
            Console.WriteLine(session.Execute("screen"));

            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                string output = session.Execute(line);
                if (output.Length > 0) Console.WriteLine(output);
                if (line == "quit") break;
            }
            session.Shutdown();
            return 0;
        }
    }
}
