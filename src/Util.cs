using System;
using System.Collections;
using UnityEngine;

public static class Util
{
    /// <summary>
    /// The signed angle from 0 in degrees, in -180..180: 350 gives -10.
    /// </summary>
    public static float AngleDiffFromZero(float angle)
    {
        angle %= 360f;
        if (angle > 180f)
            angle -= 360f;
        else if (angle < -180f)
            angle += 360f;
        return angle;
    }

    /// <summary>
    /// Calls action after delay seconds of real time, on the scene's CGame, so a scene change cancels it.
    /// </summary>
    public static void CallWithDelay(Action action, float delay)
    {
        CGame.Instance.StartCoroutine(Delayed(action, delay));
    }

    static IEnumerator Delayed(Action action, float delay)
    {
        while (delay > 0f)
        {
            delay -= Time.unscaledDeltaTime;
            yield return null;
        }
        action();
    }
}
