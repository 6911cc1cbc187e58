using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Soldiers, safe zones, checkpoints and defended buildings in the host's mission layout: the
/// base zone at x 0 where the helicopter starts, soldiers from x 30, the first checkpoint at x 60.
/// The helicopter is set down at a place as a landing would leave it.
/// </summary>
public class GameplayTests
{
    /// <summary>The mission's scene loaded after the menu, as the game starts it, and its start screen passed.</summary>
    static GameManager StartMission(int level, int reached = 1)
    {
        GameDriver.Boot();
        User.ActLevel = reached;
        Engine.LoadScene(level);
        Engine.Frame();
        Commands.Click("StartGameGUI.OnStart");
        return CGame.gameManager;
    }

    static void LandAt(GameManager gm, float x, int frames)
    {
        gm.helicopter.transform.position = new Vector3(x, 0f, 0f);
        Engine.Frames(frames);
    }

    static Soldier[] Soldiers()
    {
        return UnityEngine.Object.FindObjectsOfType<Soldier>();
    }

    [Fact]
    public void SoldiersBoardUpToTheFreeSeats()
    {
        GameManager gm = StartMission(7); // 8 soldiers, the Sokol seats 4

        LandAt(gm, 35f, 90);

        Assert.Equal(4, gm.onHeli);
        Assert.Equal(4, Soldiers().Count(s => !s.takePlace));
    }

    [Fact]
    public void CheckpointSaveLetsAFailedMissionGoOnFromThere()
    {
        GameManager gm = StartMission(2, reached: 34); // the Moonpod, whose wind limit is cut
        float windLimit = gm.maxWindSpeed;
        LandAt(gm, 60f, 10);
        gm.GetCurrentSafeZone().SaveState();

        LandAt(gm, 32f, 90);
        Assert.Equal(4, gm.onHeli);
        gm.helicopter.AddHealth(-1000f, GameManager.eDeathType.crash);
        Engine.Frames(150);
        MissionFailedGUI failed = UnityEngine.Object.FindObjectsOfType<MissionFailedGUI>().Single();
        Assert.True(failed.btn_checkpoint.gameObject.activeSelf);

        Commands.Click("MissionFailedGUI.OnLastCheckPoint");

        Assert.Equal(GameManager.eState.inprogress, gm.State);
        Assert.Equal(windLimit, gm.maxWindSpeed);
        Assert.True(gm.helicopter.gameObject.activeSelf);
        Assert.Equal(60f, gm.helicopter.transform.position.x);
        Assert.Equal(gm.helicopter.maxHealth, gm.health);
        Assert.Equal(0, gm.helicopter.NumberOfSoldiersAndCargoCarried());
        Assert.All(Soldiers(), s => Assert.InRange(s.transform.position.x, 30f, 35f));
    }

    [Theory]
    [InlineData(12, "The buildings you defended were destroyed.")] // close air support: the tanks reach the bunker
    [InlineData(13, "The enemy convoy got away.")] // supply: the convoy reaches the end of its route
    public void TheMissionIsLostWhileTheHelicopterStaysAtTheBase(int level, string cause)
    {
        GameManager gm = StartMission(level);
        int silentRockets = 0;
        for (int i = 0; i < 4000 && gm.State == GameManager.eState.inprogress; i++)
        {
            Engine.Frame();
            silentRockets += UnityEngine.Object.FindObjectsOfType<Ammo>().Count(a => a.type == WeaponInfo.eType.Enemy_Rocket && a.GetComponent<Renderer>().enabled && !GameDriver.Playing(a, "audio_rocket_sound"));
        }

        Assert.Equal(0, silentRockets);
        Assert.Equal(GameManager.eState.failed, gm.State);
        Assert.Equal(gm.maxHealth, gm.health);
        Engine.Frames(300);
        Assert.Contains("lbl_deathType: " + cause, GameDriver.Show());
    }
}
