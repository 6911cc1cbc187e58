using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Start screen of a mission scene: shows the mission's title, goal and the fuel left. Starting
/// spends one fuel unit unless the fuel purchase is owned; with none left the out-of-fuel screen
/// opens instead.
/// </summary>
public class StartGameGUI : GUIMenu
{
    public Text lbl_title;
    public Text lbl_goal;
    public Text lbl_fuel;
    public Button btn_start;
    public Button btn_back;

    public void Init()
    {
        Mission mission = CGame.gameManager.mission;
        // Level 1 is the tutorial, so mission numbers and description keys are one lower, as on
        // the briefing.
        lbl_title.text = mission.Level != (int)CGame.eApplicationLevel.tutorial ? string.Format(Localization.Localize("MISSION_TITLE"), mission.Level - 1) : Localization.Localize("TUTORIAL");
        lbl_goal.text = Localization.Localize("MISSION_" + (mission.Level - 1));
        RefreshFuel();
        // PopupLayer keeps the HUD hidden while this screen is active.
        CGame.popupLayer.StartGameGUI = this;
        InitOkButtons(new List<Button> { btn_start, btn_back }, OnBack);
    }

    private static bool HasUnlimitedFuel()
    {
        return User.HasIAP_fuel || User.hasIAP_HindCPFuel;
    }

    private void RefreshFuel()
    {
        lbl_fuel.text = HasUnlimitedFuel() ? "§" : User.Lifes + "/" + User.MaxLifes;
    }

    private void Update()
    {
        base.Update();
        // Fuel bought on the out-of-fuel screen shows at once.
        RefreshFuel();
    }

    public void OnStart()
    {
        SoundManager.Instance.PlayGUITap();
        if (!HasUnlimitedFuel())
        {
            if (User.Lifes <= 0)
            {
                CGame.popupLayer.ShowOutOfFuelGUI();
                return;
            }
            User.Lifes--;
            User.Save(true);
        }
        CGame.menuLayer.CloseStartGameGUI();
        CGame.gameManager.ChangeState(GameManager.eState.inprogress);
        CGame.gameManager.ShowHud(!GameManager.disableHUD);
        CGame.gameManager.StartGame();
    }

    /// <summary>
    /// Leaves the mission for the mission map without spending fuel.
    /// </summary>
    public void OnBack()
    {
        SoundManager.Instance.PlayGUIBack();
        User.ShowMissionSelect = true;
        CGame.Instance.ChangeApplicationLevel(CGame.eApplicationLevel.menu);
    }
}
