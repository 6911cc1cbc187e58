using System;
using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ZzScratchE
{
    readonly ITestOutputHelper log;
    public ZzScratchE(ITestOutputHelper log) { this.log = log; }

    [Fact]
    public void PadFlight()
    {
        Engine.Reset();
        Engine.ThrowExceptions = true;
        Engine.Platform = RuntimePlatform.Android;
        Engine.DataFolder = Path.Combine(Path.GetTempPath(), "e-" + Guid.NewGuid().ToString("N"));
        Input.SetJoystickNames("Controller (XBOX 360 For Windows)");
        User.Load(true);
        Scenes.RegisterAll();
        Engine.LoadScene(7);
        Engine.Frame();
        Commands.Click("StartGameGUI.OnStart");
        Engine.Frames(30);
        GameManager gm = CGame.gameManager;
        Helicopter h = gm.helicopter;
        log.WriteLine($"state {gm.State} heli {h.transform.position} sleep {ControlManager.sleep}");
        Input.SetKey(KeyCode.JoystickButton4, true);
        Input.SetKey(KeyCode.JoystickButton5, true);
        Engine.Frames(60);
        log.WriteLine($"state {gm.State} heli {h.transform.position} L {ControlManager.GetButton(ControlManager.eControlButton.LEFT, true)}");
        Engine.Platform = RuntimePlatform.WindowsPlayer;
    }
}
