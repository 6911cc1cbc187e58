using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The typed commands: frames N, click Type.Method [arg], key NAME[+NAME] N, touch X Y [X2 Y2] N,
/// swipe X1 Y1 X2 Y2 N, show, quit. Tests drive the game through the same calls.
/// </summary>
public static class Commands
{
    /// <summary>Runs one command line; false when it asks to quit.</summary>
    public static bool Run(string line, TextWriter output)
    {
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#"))
            return true;
        try
        {
            switch (w[0])
            {
                case "quit":
                    return false;
                case "frames":
                    Engine.Frames(w.Length > 1 ? int.Parse(w[1]) : 1);
                    break;
                case "click":
                    Click(w[1], w.Length > 2 ? string.Join(" ", w.Skip(2)) : null);
                    Engine.Frame();
                    break;
                case "key":
                    Key(w[1].Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray(), w.Length > 2 ? int.Parse(w[2]) : 1);
                    break;
                case "touch":
                    Touch(w.Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray());
                    break;
                case "swipe":
                    float[] p = w.Skip(1).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    Swipe(p[0], p[1], p[2], p[3], (int)p[4]);
                    break;
                case "show":
                    output.Write(Show());
                    break;
                case "pad":
                    Input.SetJoystickNames(w.Length > 1 && w[1] != "none" ? new[] { string.Join(" ", w.Skip(1)) } : new string[0]);
                    Engine.Frame();
                    break;
                case "alert":
                    if (!(w.Length > 1 && w[1] == "cancel" ? Prime31.EtceteraAndroidManager.CancelAlert() : Prime31.EtceteraAndroidManager.AnswerAlert(w.Length > 1 ? w[1] : "Ok")))
                        output.WriteLine("no alert is open");
                    Engine.Frame();
                    break;
                default:
                    output.WriteLine("unknown command: " + w[0] + " (frames N | click Type.Method [arg] | key NAME[+NAME] N | touch X Y [X2 Y2] N | swipe X1 Y1 X2 Y2 N | pad NAME|none | alert BUTTON|cancel | show | quit)");
                    break;
            }
        }
        catch (Exception e)
        {
            Exception inner = (e as TargetInvocationException)?.InnerException ?? e;
            output.WriteLine("error: " + inner.GetType().Name + ": " + inner.Message);
        }
        return !Engine.QuitRequested;
    }

    /// <summary>
    /// Handlers no button of the screens is wired to (they would hand out coins or fuel unpaid).
    /// </summary>
    static readonly string[] Unwired = { "ShopPopupGUI.OnBuyCoinPack", "ShopPopupGUI.OnBuyLifeVideo" };

    /// <summary>The buttons of handlers that a screen hides or disables: such a click needs its button usable.</summary>
    static readonly Dictionary<string, string> Wired = new Dictionary<string, string>
    {
        { "CheckpointGUI.OnCheckpointFree", "btn_cp_free" }, { "CheckpointGUI.OnCheckpoint", "btn_cp_coin" },
        { "CheckpointGUI.OnVideoCheckpoint", "btn_cp_video" }, { "CheckpointGUI.OnGetAmmo", "btn_ammo_coin" },
        { "CheckpointGUI.OnGetAmmoVideo", "btn_ammo_video" }, { "CheckpointGUI.OnGetHealth", "btn_health_coin" },
        { "CheckpointGUI.OnCheckpointButton", "CPButton" }, { "MissionFailedGUI.OnLastCheckPoint", "btn_checkpoint" },
        { "MissionCompletedGUI.OnNext", "btn_next" }, { "MissionCompletedGUI.OnRewardDouble", "btn_double" },
        { "MissionCompletedGUI.OnBuyIAPDoubleReward", "btn_iapdouble" },
        { "ShopPopupGUI.OnBuyFuelCoins5", "LifeBuy5" }, { "OutOfFuelGUI.OnBuyFuelCoins5", "LifeBuy5" },
    };

    /// <summary>
    /// What a button wired to Type.Method does: the handler (On..., or ClosePopup) runs on the open
    /// screen or HUD of that type (the last one opened if several), with the one argument
    /// converted to its parameter.
    /// </summary>
    public static void Click(string target, string arg = null)
    {
        int dot = target.LastIndexOf('.');
        string typeName = dot < 0 ? target : target.Substring(0, dot), name = target.Substring(dot + 1);
        if (dot < 0 || !(name.StartsWith("On") || name == "ClosePopup") || Unwired.Contains(target))
            throw new ArgumentException(target + " is not a button handler");
        Component self = Screens().Concat(new Component[] { CGame.gameManager ? CGame.gameManager.hud : null })
            .LastOrDefault(c => c != null && c.GetType().Name == typeName && c.gameObject.activeInHierarchy)
            ?? throw new InvalidOperationException("no open " + typeName);
        if (Wired.TryGetValue(target, out string field))
        {
            Button b = (Button)self.GetType().GetField(field).GetValue(self);
            if (!b.gameObject.activeInHierarchy || !b.interactable)
                throw new InvalidOperationException(field + " is not shown");
        }
        MethodInfo m = self.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (arg == null ? 0 : 1))
            ?? throw new ArgumentException("no handler " + target + (arg == null ? "()" : "(arg)"));
        object[] args = arg == null ? new object[0] : new[] { Convert(arg, m.GetParameters()[0].ParameterType, self) };
        m.Invoke(self, args);
    }

    /// <summary>
    /// The argument as the parameter's type; for pointer-event handlers it names the object under
    /// the pointer (a child of the clicked screen, or any object).
    /// </summary>
    static object Convert(string s, Type t, Component self)
    {
        if (typeof(UnityEngine.EventSystems.BaseEventData).IsAssignableFrom(t))
        {
            Transform under = self != null ? self.GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name == s) : null;
            return new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerEnter = under != null ? under.gameObject : GameObject.Find(s) };
        }
        if (t.IsEnum)
            return Enum.Parse(t, s, true);
        return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    /// <summary>Holds the keys (NAME or NAME+NAME) for n frames, then lets them go for one.</summary>
    public static void Key(KeyCode[] keys, int n)
    {
        foreach (KeyCode k in keys) Input.SetKey(k, true);
        Engine.Frames(n);
        foreach (KeyCode k in keys) Input.SetKey(k, false);
        Engine.Frame();
    }

    /// <summary>
    /// Fingers at the (x, y) pairs, held for the last number of frames, then lifted; the first
    /// finger also works the mouse button, as a touch screen does.
    /// </summary>
    public static void Touch(float[] v)
    {
        int fingers = (v.Length - 1) / 2;
        UnityEngine.Touch[] touches = new UnityEngine.Touch[fingers];
        for (int i = 0; i < fingers; i++)
            touches[i] = new UnityEngine.Touch { fingerId = i, position = new Vector2(v[2 * i], v[2 * i + 1]) };
        Hold(touches, (int)v[v.Length - 1]);
        Lift(new Vector3(v[0], v[1]));
    }

    /// <summary>
    /// One finger dragged from (x1, y1) to (x2, y2) over n frames, then lifted; while the start
    /// screen is up its drag area (HeliRotator, wired by an event trigger) gets the pointer events.
    /// </summary>
    public static void Swipe(float x1, float y1, float x2, float y2, int n)
    {
        HeliRotator rotator = UnityEngine.Object.FindObjectOfType<HeliRotator>();
        var data = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = new Vector2(x1, y1) };
        rotator?.PointerDown(data);
        for (int f = 0; f <= n; f++)
        {
            float k = n == 0 ? 1f : (float)f / n;
            Vector2 p = new Vector2(x1 + (x2 - x1) * k, y1 + (y2 - y1) * k);
            data.delta = p - data.position;
            data.position = p;
            if (f > 0) rotator?.PointerDrag(data);
            Hold(new[] { new UnityEngine.Touch { position = p } }, 1);
        }
        rotator?.PointerUp(data);
        Lift(new Vector3(x2, y2));
    }

    static void Hold(UnityEngine.Touch[] touches, int frames)
    {
        Input.SetTouches(touches);
        Input.SetMouse(touches[0].position, true);
        Engine.Frames(frames);
    }

    static void Lift(Vector3 at)
    {
        Input.SetTouches();
        Input.SetMouse(at, false);
        Engine.Frame();
    }

    /// <summary>
    /// What the screen shows: the open screens with their texts, the HUD's values, coins, fuel
    /// and level.
    /// </summary>
    public static string Show()
    {
        StringWriter o = new StringWriter();
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        o.WriteLine("scene " + scene.buildIndex + " " + scene.name);
        foreach (MonoBehaviour screen in Screens())
        {
            o.WriteLine("[" + screen.GetType().Name + "]");
            foreach (Text t in screen.GetComponentsInChildren<Text>())
                if (!string.IsNullOrEmpty(t.text) && t.GetComponentInParent<SelectMissionItemGUI>() == null)
                    o.WriteLine("  " + t.name + ": " + t.text.Replace("\n", " / "));
            if (screen.GetType().GetField("stars")?.GetValue(screen) is GameObject[] stars)
                o.WriteLine("  stars: " + stars.Count(s => s.activeSelf) + "/" + stars.Length);
            foreach (Image i in screen.GetComponentsInChildren<Image>())
                if (i.overrideSprite != null && i.GetComponentInParent<SelectMissionItemGUI>() == null)
                    o.WriteLine("  " + i.name + ": <" + i.overrideSprite.name + ">");
            foreach (SelectMissionItemGUI item in screen.GetComponentsInChildren<SelectMissionItemGUI>())
                o.WriteLine("  mission " + item.mission.Level + ": " + (item.locked.activeSelf ? "locked, needs " + item.mission.unlockCondition.stars + " stars" : "open")
                    + (item.completed.activeSelf ? ", completed" : "") + ", stars " + item.stars.Count(s => s.activeSelf)
                    + ", dogtags " + CGame.menuLayer.p_SelectMissionGUI.dogTagSprites.IndexOf(item.transform.Find("dogtag").GetComponent<Image>().overrideSprite));
        }
        if (UnityEngine.Object.FindObjectOfType<HeliRotator>() != null && CGame.gameManager.helicopter != null)
            o.WriteLine(string.Format(CultureInfo.InvariantCulture, "  helicopter heading {0:0}", CGame.gameManager.helicopter.transform.eulerAngles.y));
        if (Prime31.EtceteraAndroid.openAlert != null)
            o.WriteLine("[alert] " + Prime31.EtceteraAndroid.openAlert);
        GameManager gm = CGame.gameManager;
        if (gm != null && gm.hud != null && gm.hud.GetComponent<Canvas>().enabled)
        {
            o.WriteLine(string.Format(CultureInfo.InvariantCulture, "[HUD] state {0} health {1:0}/{2:0} saved {3} destroyed {4} onboard {5} altitude {6:0.0} x {7:0.0} tilt {8:0} v {9}",
                gm.State, gm.health, gm.maxHealth, gm.saved, gm.destroyed, gm.onHeli, gm.altitude, gm.helicopter ? gm.helicopter.transform.position.x : 0f, gm.helicopter ? gm.helicopter.transform.eulerAngles.z : 0f, gm.helicopter ? gm.helicopter.GetComponent<Rigidbody>().velocity : Vector3.zero));
            foreach (Text t in gm.hud.GetComponentsInChildren<Text>())
                if (!string.IsNullOrEmpty(t.text))
                    o.WriteLine("  " + t.name + ": " + t.text);
        }
        o.WriteLine("coins " + User.coins + "  fuel " + User.Lifes + "/" + User.MaxLifes + "  level " + User.ActLevel + "  stars " + User.CollectedStars);
        return o.ToString();
    }

    /// <summary>The screens now open: active children of the popup and menu layers.</summary>
    public static MonoBehaviour[] Screens()
    {
        return new Component[] { CGame.popupLayer, CGame.menuLayer }
            .Where(layer => layer != null && layer.gameObject.activeInHierarchy)
            .SelectMany(layer => Enumerable.Range(0, layer.transform.childCount).Select(i => layer.transform.GetChild(i)))
            .Where(t => t.gameObject.activeInHierarchy)
            .Select(t => t.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Assembly == typeof(CGame).Assembly))
            .Where(c => c != null)
            .ToArray();
    }
}
