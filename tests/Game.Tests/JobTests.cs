/*
 * Each test boots the engine on a temporary profile folder through GameDriver, drives menus and
 * flight with named handler clicks and key, touch and swipe commands, and then checks the screen
 * dump from Show or fields of User. Persistence is tested by calling Boot again with the folder an
 * earlier Boot returned, which reloads the saved profile before the checks. Several tests change
 * global engine settings (graphics device name, platform, frame time) and set them back by hand,
 * so later tests depend on that restore and on the non-parallel game collection. The frame counts
 * after clicks give scene loads and popups time to appear before the next check.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static GameDriver;

/// <summary>
/// One test per job the game offers: the scenes come from the host's builders, the player acts
/// through the host's click/key/touch commands, and the checks read what the screen shows (show)
/// or what the profile keeps after a restart.
/// </summary>
[Collection("game")]
public class JobTests
{
    [Fact]
    public void StartTheGame()
    {
        // The first boot uses a fast GPU name and the second a slow one on the same folder.
        // Quality is still expected to be high, so the choice from the first run must be kept in
        // the profile rather than picked again from the device.
        Engine.GraphicsDeviceName = "Adreno (TM) 540";
        string folder = Boot();
        Engine.GraphicsDeviceName = "Mali-400 MP";
        Boot(folder);
        Engine.GraphicsDeviceName = "Stand-in Graphics Device";
        Assert.Equal(eQuality.high, User.Quality);
        // A fixed step of 0.01 seconds means physics runs at 100 steps per second.
        Assert.Equal(0.01f, Time.fixedDeltaTime);
        string screen = Show();
        Assert.Contains("[MainMenuGUI]", screen);
        Assert.Contains("Lifes: 10/10", screen);
        Assert.Contains("Money: 0", screen);
        // The pattern only requires some word text after the label, not a particular slogan.
        Assert.Matches("lbl_slogan: \\w+", screen);
        Assert.NotNull(CGame.Instance.audio_menumusic);
        Assert.NotNull(Object.FindObjectOfType<HelicopterMenu>());
    }

    [Fact]
    public void Options()
    {
        string folder = Boot();
        Click("MainMenuGUI.OnOptions");
        Click("OptionsGUI.OnSounds");
        Click("OptionsGUI.OnMusic");
        Click("OptionsGUI.OnControlDifficulty");
        // The quality is read just before its toggle so the reboot can check that it changed,
        // whatever it started at.
        eQuality before = User.Quality;
        Click("OptionsGUI.OnQuality");
        Assert.Contains("SoundsButton: <SwitchOff>", Show());
        Assert.Contains("ADVANCED FLIGHT ON", Show());
        Assert.Null(CGame.Instance.audio_menumusic);
        // After two save-to-cloud clicks and 90 frames, no wait popup may be left on screen.
        Click("OptionsGUI.OnSaveToCloud");
        Click("OptionsGUI.OnSaveToCloud");
        Engine.Frames(90);
        Assert.DoesNotContain("[WaitGUI]", Show());
        Click("OptionsGUI.OnClose");
        Assert.Contains("[MainMenuGUI]", Show());
        // Booting on the same folder shows that the switches were written to the profile, not only
        // held in memory.
        Boot(folder);
        Assert.False(User.IsSoundEnabled);
        Assert.False(User.IsMusicEnabled);
        Assert.Equal(eControl.pro, User.ControlDifficulty);
        Assert.NotEqual(before, User.Quality);
    }

    [Fact]
    public void MissionMap()
    {
        Boot();
        // Reached(2) sets ActLevel 2 and marks no earlier missions, since its loop from 2 to below
        // 2 never runs; so mission 2 is open and 3 is locked.
        Reached(2);
        Click("MainMenuGUI.OnStart");
        string map = Show();
        Assert.Contains("mission 2: open", map);
        Assert.Contains("mission 3: locked", map);
        Click("SelectMissionGUI.OnSelectMission", "3");
        Assert.Contains("Mission locked", Show());
        Click("DialogGUI.OnYes");
        Click("SelectMissionGUI.OnSelectMission", "2");
        string briefing = Show();
        Assert.Contains("[MissionDetailsGUI]", briefing);
        // The scene with build index 2 is titled Mission 1, so the shown mission number is one
        // less than the index passed to OnSelectMission.
        Assert.Contains("Title: Mission 1", briefing);
        Assert.Contains("timeLimit: 02:30", briefing);
        Click("MissionDetailsGUI.OnBack");
        Assert.DoesNotContain("MissionDetailsGUI", Show());
        Assert.Contains("[SelectMissionGUI]", Show());
    }

    [Fact]
    public void LaunchAMission()
    {
        Boot();
        Reached(2);
        Click("MainMenuGUI.OnStart");
        Click("SelectMissionGUI.OnSelectMission", "2");
        Click("MissionDetailsGUI.OnStart");
        // Right after the start click only the loading screen is expected; the switch to scene 2
        // is checked after 10 frames.
        Assert.Contains("[LoadingGUI]", Show());
        Engine.Frames(10);
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.Contains("[StartGameGUI]", Show());
        // A horizontal swipe on the start screen must give a heading whose first digit is not
        // zero.
        Commands.Run("swipe 900 300 500 300 10", System.IO.TextWriter.Null);
        Assert.Matches("helicopter heading [1-9]", Show());
    }

    [Fact]
    public void Shop()
    {
        Boot();
        Reached(2, coins: 50);
        User.Lifes = 5;
        Click("MainMenuGUI.OnShop");
        Assert.Contains("[ShopPopupGUI]", Show());
        // Buying a coin pack first opens a dialog and leaves the 50 coins untouched.
        Click("ShopPopupGUI.OnBuy", ((int)eIAP.CoinPack1).ToString());
        Assert.Contains("[DialogGUI]", Show());
        Assert.Equal(50, User.coins);
        Click("DialogGUI.OnYes");
        int fuel = User.Lifes;
        Click("ShopPopupGUI.OnBuyFuelCoins5");
        Click("ShopPopupGUI.OnBuyFuelVideo");
        // With 50 coins and 5 lives, neither fuel purchase is expected to change lives or coins.
        Assert.Equal(fuel, User.Lifes);
        Assert.Equal(50, User.coins);
        Click("ShopPopupGUI.OnClose");
        Assert.Contains("[MainMenuGUI]", Show());
    }

    [Fact]
    public void Quit()
    {
        string folder = Boot();
        Reached(2, coins: 70);
        Click("MainMenuGUI.OnQuit");
        Assert.Contains("[DialogGUI]", Show());
        Click("DialogGUI.OnYes");
        // Confirming quit only sets QuitRequested; the reboot on the same folder then checks that
        // the 70 coins saved by Reached survived.
        Assert.True(Engine.QuitRequested);
        Boot(folder);
        Assert.Equal(70, User.coins);
    }

    [Fact]
    public void Tutorial()
    {
        // On Android, GameDriver.Press gives flight input as touches on the screen halves instead
        // of keys; the finally block puts the platform back so later tests fly with keys.
        Engine.Platform = RuntimePlatform.Android;
        try
        {
            string folder = Boot();
            Click("MainMenuGUI.OnTutorial");
            Engine.Frames(30);
            // The tutorial runs in the scene with build index 1.
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            Assert.Contains("[TutorialGUI]", Show());
            var steps = PlayTutorial();
            // PlayTutorial records a state each time it changes, so the steps must appear in
            // exactly this order, none skipped or repeated.
            Assert.Equal(new[] { "TakeOff1", "Land1", "Land2", "TakeOff2", "RotateLeft", "GoLeft", "Restore", "RotateRight", "RotateInfo",
                "LeftHUD", "CheckpointMenu", "Radar1", "PickUp", "RotateInfo2", "Destroy", "EndMission" }, steps.Select(s => s.ToString()));
            Engine.Frames(40);
            Assert.Contains("[TutorialSuccessGUI]", Show());
            Click("TutorialSuccessGUI.OnContinue");
            Engine.Frames(10);
            Assert.Contains("[MainMenuGUI]", Show());
            Boot(folder);
            // After the tutorial the profile marks it as played and opens level 2.
            Assert.Equal(1, PlayerPrefs.GetInt("TUTORIAL_PLAYED", 0));
            Assert.Equal(2, User.ActLevel);
        }
        finally
        {
            Engine.Platform = RuntimePlatform.WindowsPlayer;
        }
    }

    [Fact]
    public void MissionStart()
    {
        Boot();
        Reached(2);
        // With one life the launch uses it up (0 afterwards), so the second start from the menu
        // must show the out-of-fuel popup and leave the mission waiting to start.
        User.Lifes = 1;
        GameManager gm = Launch(2);
        Assert.Equal(GameManager.eState.inprogress, gm.State);
        Assert.Equal(HelicopterInfo.eType.Sokol, gm.helicopter.Type);
        // 0/4 means none saved of the first mission's four soldiers.
        Assert.Contains("savedText: 0/4", Show());
        Assert.Equal(0, User.Lifes);
        Click("HUD.OnPause");
        Click("PauseGUI.OnMenu");
        Engine.Frames(10);
        Click("SelectMissionGUI.OnSelectMission", "2");
        Click("MissionDetailsGUI.OnStart");
        Engine.Frames(10);
        Click("StartGameGUI.OnStart");
        Assert.Contains("[OutOfFuelGUI]", Show());
        Assert.Equal(GameManager.eState.waitToStart, CGame.gameManager.State);
    }

    [Fact]
    public void Fly()
    {
        Boot();
        Reached(2);
        GameManager gm = Launch(2);
        // Holding A and D together lifts the helicopter above y 3; D alone then moves it more than
        // one unit to the right, the same keys GameDriver.FlyTo uses.
        Commands.Run("key A+D 20", System.IO.TextWriter.Null);
        Assert.True(gm.helicopter.transform.position.y > 3f);
        float x = gm.helicopter.transform.position.x;
        Commands.Run("key D 30", System.IO.TextWriter.Null);
        Assert.True(gm.helicopter.transform.position.x > x + 1f);
        Assert.True(FlyTo(20f));
    }

    [Fact]
    public void Soldiers()
    {
        Boot();
        Reached(15);
        GameManager gm = Launch(15);
        // In level 15 landing at x 25 must free the prisoner: no Cage remains and a soldier named
        // Prisoner is among the helicopter's children.
        FlyTo(25f);
        Engine.Frames(60);
        Assert.Null(Object.FindObjectOfType<Cage>());
        Assert.Contains(gm.helicopter.GetComponentsInChildren<Soldier>(), s => s.name == "Prisoner");
        int boarded = gm.onHeli;
        Assert.True(FlyTo(0f));
        Engine.Frames(90);
        // Landing at the base at x 0 must count every boarded soldier as saved.
        Assert.Equal(boarded, gm.saved);

        Boot();
        Reached(10);
        gm = Launch(10);
        // In level 10 soldiers board during the climb alone, and landing at x 40 must count them
        // all as saved.
        Commands.Run("key A+D 30", System.IO.TextWriter.Null);
        boarded = gm.onHeli;
        Assert.True(boarded > 0);
        FlyTo(40f);
        Engine.Frames(90);
        Assert.Equal(boarded, gm.saved);
    }

    [Fact]
    public void MissionComplete()
    {
        string folder = Boot();
        // WinFirstMission calls Reached(2) itself, so the profile starts at mission 2 with no
        // coins.
        WinFirstMission();
        string result = Show();
        Assert.Contains("[MissionCompletedGUI]", result);
        Assert.Contains("reward: 150", result);
        Click("MissionCompletedGUI.OnMenu");
        Engine.Frames(10);
        Boot(folder);
        // After the reboot the reward of 150 is in the coins, mission 3 is open and three stars
        // are counted.
        Assert.Equal(3, User.ActLevel);
        Assert.Equal(150, User.coins);
        Assert.Equal(3, User.CollectedStars);
    }

    /// <summary>Climbs, speeds to the right and drops until the helicopter hits the ground hard.</summary>
    static void Crash()
    {
        // Up to four rounds each climb, push right and let the helicopter fall for up to 200
        // frames; every loop stops as soon as the mission leaves inprogress, and the last 150
        // frames give the failure screen time to show.
        for (int i = 0; i < 4 && CGame.gameManager.State == GameManager.eState.inprogress; i++)
        {
            Commands.Run("key A+D 60", System.IO.TextWriter.Null);
            Commands.Run("key D 100", System.IO.TextWriter.Null);
            for (int f = 0; f < 200 && CGame.gameManager.State == GameManager.eState.inprogress; f++)
                Engine.Frame();
        }
        Engine.Frames(150);
    }

    [Fact]
    public void CargoAndBuilding()
    {
        Boot();
        Reached(3);
        GameManager gm = Launch(3);
        // In level 3 landing at x 30 loads one cargo item, which delivered at the base counts as 1
        // of 3.
        Assert.True(FlyTo(30f));
        Assert.Equal(1, gm.helicopter.NumberOfSoldiersAndCargoCarried());
        FlyTo(0f);
        Engine.Frames(30);
        Assert.Equal(1, gm.saved);
        Assert.Contains("savedText: 1/3", Show());

        Boot();
        Reached(6);
        gm = Launch(6);
        // In level 6, after landing at x 20 and then x 40, one of 3 is done and the only active
        // BuildPoint is expected to be BuildPoint1.
        Assert.True(FlyTo(20f));
        FlyTo(40f);
        Engine.Frames(60);
        Assert.Contains("savedText: 1/3", Show());
        Assert.Equal("BuildPoint1", Object.FindObjectsOfType<BuildPoint>().Single().name);
        // FindObjectsOfTypeAll also returns inactive objects; none of the inactive build points
        // may have a radar entry.
        Assert.All(Resources.FindObjectsOfTypeAll<BuildPoint>().Where(b => !b.gameObject.activeSelf), b => Assert.Null(gm.radar.GetRadarObject(b.transform)));
    }

    [Fact]
    public void Combat()
    {
        Boot();
        Reached(13);
        GameManager gm = Launch(13);
        // The total main-weapon ammo is taken before the fight so the later check can show that
        // shots were fired.
        int ammo = gm.helicopter.mainWeapons.Sum(w => w.CurrentAmmo);
        // the enemy supply convoy sets off beyond the guns' reach of the base: the helicopter goes
        // after it and sets down on its route, off the guns' rest line, where only aimed fire stops it
        FlyTo(-70f);
        // After 150 frames on the convoy's route all 5 enemies must be destroyed, the helicopter
        // must have taken damage and spent ammo.
        Engine.Frames(150);
        Assert.Equal(5, gm.destroyed);
        Assert.True(gm.health < gm.helicopter.maxHealth);
        Assert.True(gm.helicopter.mainWeapons.Sum(w => w.CurrentAmmo) < ammo);
        FlyTo(0f);
        // Returning to the base then ends the mission as a success.
        Assert.Equal(GameManager.eState.success, gm.State);
    }

    [Fact]
    public void DamageAndFailure()
    {
        Boot();
        Reached(2);
        GameManager gm = Launch(2);
        Crash();
        Assert.Equal(GameManager.eState.failed, gm.State);
        string failed = Show();
        Assert.Contains("[MissionFailedGUI]", failed);
        Assert.Contains("lbl_deathType: ", failed);
        // Restart from the failure screen goes back to the mission's start screen after 10 frames.
        Click("MissionFailedGUI.OnRestart");
        Engine.Frames(10);
        Assert.Contains("[StartGameGUI]", Show());
    }

    [Fact]
    public void Checkpoints()
    {
        Boot();
        Reached(2, coins: 500);
        GameManager gm = Launch(2);
        // Landing at x 60 opens the checkpoint screen, and flying off to x 40 must close it again.
        Assert.True(FlyTo(60f));
        Engine.Frames(5);
        Assert.Contains("[CheckpointGUI]", Show());
        Assert.True(FlyTo(40f));
        Assert.DoesNotContain("[CheckpointGUI]", Show());
        Assert.True(FlyTo(60f));
        Engine.Frames(5);
        Click("CheckpointGUI.OnCheckpointButton");
        // Saving at the checkpoint costs some of the 500 coins.
        Click("CheckpointGUI.OnCheckpoint");
        Assert.True(User.coins < 500);
        Click("CheckpointGUI.OnTakeoff", "lightgray");
        Assert.True(gm.HasSavedOnCheckpoint);
        Assert.DoesNotContain("[CheckpointGUI]", Show());
        // The saved checkpoint must lie within 5 units of the landing spot at x 60.
        Assert.InRange(gm.checkPoint.x, 55f, 65f);
    }

    [Fact]
    public void Pause()
    {
        Boot();
        Reached(2);
        GameManager gm = Launch(2);
        Click("HUD.OnPause");
        // Pausing stops game time completely; resume must restore a time scale of 1.
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("[PauseGUI]", Show());
        Click("PauseGUI.OnSound");
        Assert.False(User.IsSoundEnabled);
        Click("PauseGUI.OnResume");
        Engine.Frames(5);
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("[PauseGUI]", Show());
        Click("HUD.OnPause");
        Click("PauseGUI.OnRestart");
        Click("DialogGUI.OnNo");
        Engine.Frames(10);
        Assert.Contains("[StartGameGUI]", Show());

        Engine.GraphicsDeviceName = "Adreno (TM) 540"; // a fast device plays the vehicles' engines
        Boot();
        Reached(13);
        Launch(13);
        // Sound is switched off on the first pass and on again on the second, so each tank's and
        // enemy helicopter's movement sound must be playing after the last resume.
        for (int i = 0; i < 2; i++)
        {
            Click("HUD.OnPause");
            Click("PauseGUI.OnSound");
            Click("PauseGUI.OnResume");
            Engine.Frames(5);
        }
        Assert.All(Object.FindObjectsOfType<EnemyController>().Where(e => e is TankController || e is HelicopterController), e => Assert.True(Playing(e, "audio_movement")));
        // Puts back the default device name so later boots do not get the fast-device behaviour.
        Engine.GraphicsDeviceName = "Stand-in Graphics Device";
    }

    [Fact]
    public void OutOfFuel()
    {
        Boot();
        Reached(2, coins: 400);
        User.Lifes = 0;
        User.Save(true);
        Launch(2);
        Assert.Contains("[OutOfFuelGUI]", Show());
        // The video offer gives no fuel here, while the coin offer gives 3 lives for 300 coins
        // (400 down to 100).
        Click("OutOfFuelGUI.OnBuyFuelVideo");
        Assert.Equal(0, User.Lifes);
        Click("OutOfFuelGUI.OnBuyFuelCoins5");
        Assert.Equal(3, User.Lifes);
        Assert.Equal(100, User.coins);
        Click("StartGameGUI.OnStart");
        Assert.Equal(GameManager.eState.inprogress, CGame.gameManager.State);
        // 61 frames of 10 seconds pass about 610 seconds of game time; the lives are still
        // expected to be 3 afterwards.
        Engine.FrameTime = 10f;
        Engine.Frames(61);
        // Puts back the 30-frames-per-second step for the tests that follow.
        Engine.FrameTime = 1f / 30f;
        Assert.Equal(3, User.Lifes);
    }

    [Fact]
    public void CoinsAndDogtags()
    {
        string folder = Boot();
        Reached(5);
        GameManager gm = Launch(5);
        // Landing at x -22 and waiting 300 frames must collect coins, and the HUD shows the
        // profile's coins plus those collected in the mission.
        FlyTo(-22f);
        Engine.Frames(300);
        Assert.True(gm.CollectedCoins > 0);
        Assert.Contains("coinsText: " + (User.coins + gm.CollectedCoins), Show());
        // Picks the dogtag closest to x -22 and flies to it.
        float tag = Object.FindObjectsOfType<Dogtag>().OrderBy(d => Mathf.Abs(d.transform.position.x + 22f)).First().transform.position.x;
        FlyTo(tag);
        int dogtags = User.GetFoundDogtags(5);
        Assert.True(dogtags > 0);
        Assert.Contains("dogtagsText: " + dogtags + "/5", Show());
        Click("HUD.OnPause");
        Click("PauseGUI.OnMenu");
        Engine.Frames(10);
        Boot(folder);
        // The found dogtags are kept in the profile after leaving through the pause menu and
        // rebooting, and the mission map lists them.
        Assert.Equal(dogtags, User.GetFoundDogtags(5));
        Click("MainMenuGUI.OnStart");
        Assert.Contains("mission 5: open, stars 0, dogtags " + dogtags, Show());
    }

    [Fact]
    public void IngameOffer()
    {
        Boot();
        Reached(8);
        Launch(7);
        // The first launch and four restarts make five plays; the crash after them is expected to
        // show the in-game offer before the failure screen.
        for (int i = 0; i < 4; i++)
        {
            Click("HUD.OnPause");
            Click("PauseGUI.OnRestart");
            Click("DialogGUI.OnNo");
            Engine.Frames(10);
            Click("StartGameGUI.OnStart");
        }
        Assert.Equal(5, TimeManager.Instance.playTimes);
        Crash();
        Assert.Contains("[IngameOfferGUI]", Show());
        Assert.DoesNotContain("[MissionFailedGUI]", Show());
        Click("IngameOfferGUI.ClosePopup");
        Assert.DoesNotContain("[IngameOfferGUI]", Show());
        Assert.Contains("[MissionFailedGUI]", Show());
    }

    [Fact]
    public void ProgressKept()
    {
        string folder = Boot();
        WinFirstMission();
        Click("MissionCompletedGUI.OnMenu");
        Engine.Frames(10);
        Click("SelectMissionGUI.OnBack");
        Click("MainMenuGUI.OnOptions");
        Click("OptionsGUI.OnMusic");
        Click("OptionsGUI.OnClose");
        string before = Show();
        Click("MainMenuGUI.OnQuit");
        Click("DialogGUI.OnYes");
        Boot(folder);
        // The last line starting with coins must be the same before quitting and after the reboot,
        // so the shown coin total survives a restart.
        Assert.Equal(before.Split('\n').Last(l => l.StartsWith("coins")), Show().Split('\n').Last(l => l.StartsWith("coins")));
        Assert.False(User.IsMusicEnabled);
        Click("MainMenuGUI.OnStart");
        Assert.Contains("mission 2: open, completed, stars 3", Show());
        Assert.Contains("mission 3: open", Show());
    }
}
