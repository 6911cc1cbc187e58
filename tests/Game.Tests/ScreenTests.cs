using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameDriver;

/// <summary>
/// The screens: the back key closes only the screen in front, a dialog's buttons run their
/// callbacks and close it, and the mission start screen spends fuel or sends to the fuel screen.
/// </summary>
public class ScreenTests
{
    static string[] Open()
    {
        return Commands.Screens().Select(s => s.GetType().Name).ToArray();
    }

    [Fact]
    public void BackKeyClosesTheTopScreenOnly()
    {
        Boot();
        Click("MainMenuGUI.OnOptions");
        CGame.popupLayer.ShowInfoPopupGUI("info");

        Commands.Key(new[] { KeyCode.Escape }, 1);
        Assert.DoesNotContain("InfoPopupGUI", Open());
        Assert.Contains("OptionsGUI", Open());

        Commands.Key(new[] { KeyCode.Escape }, 1);
        Assert.Equal(new[] { "MainMenuGUI" }, Open());
    }

    [Fact]
    public void DialogButtonsRunTheirCallbackAndClose()
    {
        Boot();
        int yes = 0, no = 0;
        CGame.popupLayer.ShowDialogGUI("t", "d", () => yes++, () => no++, "Y", "N");
        Click("DialogGUI.OnYes");
        Assert.Equal((1, 0), (yes, no));
        Assert.DoesNotContain("DialogGUI", Open());

        CGame.popupLayer.ShowDialogGUI("t", "d", () => yes++, () => no++, "Y", "N");
        Click("DialogGUI.OnNo");
        Assert.Equal((1, 1), (yes, no));
        Assert.DoesNotContain("DialogGUI", Open());

        CGame.popupLayer.ShowDialogGUI("t", "d", null, null, "OK", null);
        Click("DialogGUI.OnYes");
        Assert.DoesNotContain("DialogGUI", Open());
    }

    [Fact]
    public void StartScreenSpendsFuelOrOpensTheFuelScreen()
    {
        Boot(scene: 7);
        User.Lifes = 0;
        Click("StartGameGUI.OnStart");
        Assert.Contains("OutOfFuelGUI", Open());
        Assert.Equal(GameManager.eState.waitToStart, CGame.gameManager.State);
        Assert.Equal(0, User.Lifes);

        Click("OutOfFuelGUI.OnClose");
        User.Lifes = 2;
        Click("StartGameGUI.OnStart");
        Assert.Equal(1, User.Lifes);
        Assert.Equal(GameManager.eState.inprogress, CGame.gameManager.State);
        Assert.DoesNotContain("StartGameGUI", Open());
        Assert.True(CGame.gameManager.hud.GetComponent<Canvas>().enabled);
    }
}
