using UnityEngine;

/// <summary>
/// The game's logging facade. Everything goes through here so that the
/// output can be routed or silenced in one place.</summary>
public static class DebugOut
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }
}
