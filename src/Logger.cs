using UnityEngine;

/// <summary>
/// The game's log, written through the engine's Debug log.
/// </summary>
public static class Logger
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void LogWarning(object message)
    {
        Debug.Log("WARNING: " + message);
    }
}
