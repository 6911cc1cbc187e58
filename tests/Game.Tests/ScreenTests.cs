/*
 * Boots the game, stacks screens or opens dialogs, then checks which screen types stay open by
 * name after back-key presses or button clicks.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameDriver;

/// <summary>
/// The screens: the back key closes only the screen in front, and a dialog's buttons run their
/// callbacks and close it.
/// </summary>
public class ScreenTests
{
    /// <summary>
    /// Type names of the screens open now, for asserting by name.
    /// </summary>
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

        // The info popup lies above options, so it alone closes.
        Commands.Key(new[] { KeyCode.Escape }, 1);
        Assert.DoesNotContain("InfoPopupGUI", Open());
        Assert.Contains("OptionsGUI", Open());

        // A second press closes options, leaving the main menu.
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

        // With null callbacks and no second label, OnYes must still close the dialog.
        CGame.popupLayer.ShowDialogGUI("t", "d", null, null, "OK", null);
        Click("DialogGUI.OnYes");
        Assert.DoesNotContain("DialogGUI", Open());
    }
}
