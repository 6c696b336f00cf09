// Stands in for the Unity 4 engine's runtime services: Time (fixed 1/30 s frames), a deterministic Random,
// Debug (to EngineHost.LogSink), Screen, SystemInfo and Input (no key pressed).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        internal const float kFrame = 1f / 30f;
        internal static float s_time, s_deltaTime, s_realtime, s_timeScale = 1f, s_fixedDeltaTime = kFrame;
        internal static int s_frameCount;

        public static float time { get { return s_time; } }
        public static float deltaTime { get { return s_deltaTime; } }
        // the fixed step is unscaled, as Unity's; FixedUpdate runs once a frame here
        public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = value; } }
        public static float fixedTime { get { return s_time; } }
        public static float realtimeSinceStartup { get { return s_realtime; } }
        public static int frameCount { get { return s_frameCount; } }
        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        internal static void Reset() { s_time = s_deltaTime = s_realtime = 0f; s_timeScale = 1f; s_fixedDeltaTime = kFrame; s_frameCount = 0; }
        internal static void Advance()
        {
            s_frameCount++;
            s_deltaTime = kFrame * s_timeScale;
            s_time += s_deltaTime;
            s_realtime += kFrame;
        }
    }

    // A deterministic generator (xorshift128, seeded by a 32-bit seed as Unity's is), so the same seed gives the same race.
    public static class Random
    {
        const int kDefaultSeed = 12345;
        static int s_seed = kDefaultSeed;
        static uint s_x, s_y, s_z, s_w;
        static bool s_seeded;

        public static int seed
        {
            get { return s_seed; }
            set { s_seed = value; Init(value); }
        }

        static void Init(int value)
        {
            s_x = (uint)value;
            s_y = s_x * 1812433253u + 1u;
            s_z = s_y * 1812433253u + 1u;
            s_w = s_z * 1812433253u + 1u;
            s_seeded = true;
        }

        internal static void Reset() { seed = kDefaultSeed; }

        static uint Next()
        {
            if (!s_seeded) Init(s_seed);
            uint t = s_x ^ (s_x << 11);
            s_x = s_y; s_y = s_z; s_z = s_w;
            s_w = s_w ^ (s_w >> 19) ^ (t ^ (t >> 8));
            return s_w;
        }

        // [0,1] inclusive at both ends, as Unity's
        public static float value { get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return min + (int)(Next() % (uint)(max - min));
        }
    }

    public static class Debug
    {
        public static void Log(object message) { EngineHost.Write("", message); }
        public static void LogWarning(object message) { EngineHost.Write("W: ", message); }
        public static void LogError(object message) { EngineHost.Write("E: ", message); }
        public static void LogException(Exception exception) { EngineHost.Write("E: ", exception); }
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public static class SystemInfo
    {
        static string s_id;

        // A fixed id made from this machine (its name and user), 32 hex digits as on a device: the key of the config server data.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_id == null)
                {
                    byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes("stockcar-manager:" + Environment.MachineName + ":" + Environment.UserName));
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hash) sb.Append(b.ToString("x2"));
                    s_id = sb.ToString();
                }
                return s_id;
            }
        }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class Input
    {
        // No key is ever pressed here.
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
    }
}
