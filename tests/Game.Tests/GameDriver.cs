using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shared steps of the job tests: a fresh engine and profile folder, the host's scenes, and the
/// player's input through the host's commands (click, key, touch, show).
/// </summary>
public static class GameDriver
{
    /// <summary>A new run on an empty profile folder (or the given one) at the menu.</summary>
    public static string Boot(string folder = null)
    {
        Engine.Quit();
        Engine.Reset();
        SaveableObject.Init();
        folder = folder ?? Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        Engine.DataFolder = folder;
        User.started = false;
        User.Load(true);
        Scenes.RegisterAll();
        Engine.LoadScene(0);
        Engine.Frame();
        return folder;
    }

    /// <summary>A profile that has finished the tutorial and reached level.</summary>
    public static void Reached(int level, int coins = 0)
    {
        PlayerPrefs.SetInt("TUTORIAL_PLAYED", 1);
        User.ActLevel = level;
        User.coins = coins;
        User.Save(true);
    }

    public static void Click(string handler, string arg = null)
    {
        Commands.Click(handler, arg);
        Engine.Frame();
    }

    public static string Show() => Commands.Show();

    /// <summary>From the mission map through the briefing and the start screen into flight.</summary>
    public static GameManager Launch(int level)
    {
        Click("MainMenuGUI.OnStart");
        Click("SelectMissionGUI.OnSelectMission", level.ToString());
        Click("MissionDetailsGUI.OnStart");
        Engine.Frames(10);
        Click("StartGameGUI.OnStart");
        Engine.Frames(5);
        return CGame.gameManager;
    }

    public static System.Action<string> Trace;

    static Helicopter Heli => CGame.gameManager.helicopter;

    /// <summary>
    /// Flies with the keys (A left, D right, both up) to x and sets down there gently; false when
    /// it did not land within the frames.
    /// </summary>
    public static bool FlyTo(float x, int maxFrames = 900, float cruise = 8f)
    {
        for (int f = 0; f < maxFrames && CGame.gameManager.State == GameManager.eState.inprogress; f++)
        {
            Vector3 p = Heli.transform.position, v = Heli.GetComponent<Rigidbody>().velocity;
            float dx = x - p.x;
            bool near = Mathf.Abs(dx) < 1.5f && Mathf.Abs(v.x) < 1.5f;
            if (near && Heli.isLanded && v.magnitude < 0.1f)
                return Release(true);
            float wantVy = near ? -Mathf.Clamp(p.y * 0.5f, 0.8f, 2.5f) : Mathf.Clamp((cruise - p.y) * 0.8f, -2.5f, 4f);
            float wantVx = Mathf.Clamp(dx * 0.4f, -6f, 6f);
            bool lift = v.y < wantVy;
            bool right = !near && v.x < wantVx - 0.5f, left = !near && v.x > wantVx + 0.5f;
            KeyCode[] keys = right ? new[] { KeyCode.D } : left ? new[] { KeyCode.A } : lift ? new[] { KeyCode.A, KeyCode.D } : new KeyCode[0];
            if ((right || left) && !lift && p.y > 3f && v.y < -1f) keys = new[] { KeyCode.A, KeyCode.D };
            foreach (KeyCode k in new[] { KeyCode.A, KeyCode.D }) Input.SetKey(k, keys.Contains(k));
            Engine.Frame();
            if (Trace != null && f % 30 == 0) Trace($"f{f} p {p} v {v} landed {Heli.isLanded}");
        }
        return Release(false);
    }

    static bool Release(bool result)
    {
        Input.SetKey(KeyCode.A, false);
        Input.SetKey(KeyCode.D, false);
        Engine.Frame();
        return result;
    }
}
