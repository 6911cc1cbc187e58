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
    /// <summary>
    /// A new run on an empty profile folder (or the given one) at the menu (or the given scene);
    /// an exception in a script fails the test.
    /// </summary>
    public static string Boot(string folder = null, int scene = 0)
    {
        Engine.Quit();
        Engine.Reset();
        Engine.ThrowExceptions = true;
        SaveableObject.Init();
        folder = folder ?? Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        Engine.DataFolder = folder;
        User.started = false;
        User.Load(true);
        Scenes.RegisterAll();
        Engine.LoadScene(scene);
        Engine.Frame();
        return folder;
    }

    /// <summary>A profile that has finished the tutorial and reached level, with three stars in each mission before it.</summary>
    public static void Reached(int level, int coins = 0)
    {
        PlayerPrefs.SetInt("TUTORIAL_PLAYED", 1);
        User.ActLevel = level;
        for (int i = 2; i < level; i++)
            User.Missionrewards[i] = 7;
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

    /// <summary>
    /// Plays the first mission (build index 2) to its end: its four soldiers picked up and flown
    /// back to the base.
    /// </summary>
    public static void WinFirstMission()
    {
        Reached(2);
        Launch(2);
        FlyTo(32f);
        Engine.Frames(120);
        FlyTo(0f);
        Engine.Frames(150);
    }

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
            Press(keys);
            Engine.Frame();
        }
        return Release(false);
    }

    static bool Release(bool result)
    {
        Press(new KeyCode[0]);
        Engine.Frame();
        return result;
    }

    /// <summary>
    /// The flight input: keys A (left) and D (right); on a touch platform the left and right
    /// halves of the screen, as the host's touch command gives them.
    /// </summary>
    static void Press(KeyCode[] keys)
    {
        bool touch = Application.platform == RuntimePlatform.Android;
        foreach (KeyCode k in new[] { KeyCode.A, KeyCode.D }) Input.SetKey(k, !touch && keys.Contains(k));
        if (touch)
            Input.SetTouches(keys.Select(k => new Touch { fingerId = (int)k, position = new Vector2(k == KeyCode.A ? 200f : Screen.width - 200f, 300f) }).ToArray());
    }

    /// <summary>Whether the sound event that the object keeps in its private field is playing.</summary>
    public static bool Playing(object owner, string field)
    {
        var sound = (FMOD.Studio.EventInstance)owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
        FMOD.Studio.PLAYBACK_STATE state = FMOD.Studio.PLAYBACK_STATE.STOPPED;
        return sound != null && sound.getPlaybackState(out state) == FMOD.RESULT.OK && state == FMOD.Studio.PLAYBACK_STATE.PLAYING;
    }

    static void Run(string command) => Commands.Run(command, TextWriter.Null);

    /// <summary>
    /// Plays the tutorial on a touch screen: per step what it asks for (hold both halves, let go,
    /// swipe, hold one side, tap, the checkpoint buttons, fly and land); returns the steps seen.
    /// </summary>
    public static System.Collections.Generic.List<Tutorial.eTutorialState> PlayTutorial()
    {
        var seen = new System.Collections.Generic.List<Tutorial.eTutorialState>();
        for (int i = 0; i < 400 && CGame.gameManager.State == GameManager.eState.inprogress; i++)
        {
            Tutorial.eTutorialState s = UnityEngine.Object.FindObjectOfType<Tutorial>().currentState;
            if (seen.LastOrDefault() != s || seen.Count == 0) seen.Add(s);
            CheckpointGUI cp = CGame.popupLayer.checkpointGUI;
            switch (s)
            {
                case Tutorial.eTutorialState.TakeOff1: case Tutorial.eTutorialState.TakeOff2: Run("touch 100 300 1200 300 10"); break;
                case Tutorial.eTutorialState.Land2: Run(Heli.GetComponent<Rigidbody>().velocity.y < -2f ? "touch 100 300 1200 300 3" : "frames 3"); break;
                case Tutorial.eTutorialState.RotateLeft: Run("swipe 1000 300 500 300 10"); Run("frames 20"); break;
                case Tutorial.eTutorialState.GoLeft: Run("touch 100 300 10"); break;
                case Tutorial.eTutorialState.Restore: Run("touch 1200 300 5"); break;
                case Tutorial.eTutorialState.RotateRight: Run("swipe 300 300 800 300 10"); Run("frames 20"); break;
                case Tutorial.eTutorialState.RotateInfo: FlyTo(60f, 300); break;
                case Tutorial.eTutorialState.CheckpointMenu when cp != null && !cp.Panel.activeInHierarchy: Run("click CheckpointGUI.OnCheckpointButton"); break;
                case Tutorial.eTutorialState.CheckpointMenu when cp != null: Run("click CheckpointGUI.OnGetAmmo"); Run("click CheckpointGUI.OnTakeoff lightgray"); break;
                case Tutorial.eTutorialState.LeftHUD: case Tutorial.eTutorialState.Radar1: case Tutorial.eTutorialState.CheckpointMenu: Run("frames 30"); Run("touch 640 300 2"); break;
                case Tutorial.eTutorialState.PickUp: FlyTo(32f, 300); Run("frames 60"); break;
                case Tutorial.eTutorialState.RotateInfo2: case Tutorial.eTutorialState.EndMission: FlyTo(0f, 300); Run("frames 60"); break;
                case Tutorial.eTutorialState.Destroy when Time.timeScale < 0.5f: Run("frames 30"); Run("touch 640 300 2"); break;
                case Tutorial.eTutorialState.Destroy: FlyTo(UnityEngine.Object.FindObjectsOfType<TankController>().Max(t => t.transform.position.x) + 18f, 60); break;
                default: Run("frames 5"); break;
            }
        }
        return seen;
    }
}
