using UnityEngine;

/// <summary>
/// Slow motion: sets the game's time scale (never below 0).
/// </summary>
public static class TimeScaling
{
    public static void TimeScale(float scale)
    {
        Time.timeScale = Mathf.Max(0f, scale);
    }
}
