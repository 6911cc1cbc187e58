/*
 * Shows the mission-failed popup, with restart, menu and return-to-checkpoint actions, the death
 * cause, and the dogtags found on the level. Init prepares the texts and buttons and closes any
 * open tutorial. Restart and menu both reset SaveableObject state and save the user before loading
 * a scene.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MissionFailedGUI : GUIPopup
{
    [SerializeField]
    public LocalizedData[] LocalizableTexts;

    public Button btn_restart;
    public Button btn_menu;
    public Button btn_checkpoint;

    public Text lbl_deathType;
    private Result _result;

    public GameObject dogtags;

    public void Init(Result result)
    {
        // Return-to-checkpoint is offered only when a checkpoint save exists and the mission is
        // not the tutorial.
        btn_checkpoint.gameObject.SetActive(SaveableObject.Saved && CGame.gameManager.mission.AppLevel != CGame.eApplicationLevel.tutorial);

        Text[] texts = GetComponentsInChildren<Text>(true);
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].font = Localization.GetFont();
            texts[i].font.material.mainTexture.filterMode = FilterMode.Point;
            texts[i].font.material.mainTexture.anisoLevel = 0;

        }
        foreach (LocalizedData data in LocalizableTexts)
        {
            data.textObject.text = Localization.Localize(data.ID);
        }

        if (CGame.popupLayer.IsTutorialOpen())
        {
            CGame.popupLayer.CloseTutorialGUI();
        }
        _result = result;
        InitOkButtons(null, () => OnMenu());

        InitDogTagGUI(_result.mission);
        SoundManager.Instance.PlayGUIMissionFailed();

        List<Button> buttons = new List<Button>();
        buttons.Add(btn_restart);
        buttons.Add(btn_menu);
        InitOkButtons(buttons, OnMenu);

        // The death cause is localized through a key built from "MISSION_FAILED_" and the Result's
        // deathType.
        lbl_deathType.text = Localization.Localize("MISSION_FAILED_" + _result.deathType);
        CGame.gameManager.ShowInterstitial(false);

        for (int i = 0; i < User.GetFoundDogtags(CGame.gameManager.mission.Level); i++)
        {
            dogtags.transform.Find((i + 1).ToString()).gameObject.SetActive(true);
        }
    }

    private void InitDogTagGUI(Mission mission)
    {
    }

    private void restart()
    {
        SaveableObject.Init();

        CGame.popupLayer.CloseMissionFailedGUI();
        User.isRestart = true;
        User.Save(true);
        // The current scene is reloaded through its build index, so the enum values must match the
        // build indices. isRestart is saved first so the reload can see it.
        CGame.Instance.ChangeApplicationLevel((CGame.eApplicationLevel)SceneManager.GetActiveScene().buildIndex);
    }

    public void OnRestart()
    {
        SoundManager.Instance.PlayGUITap();

        // Restarting throws away checkpoint progress, so a confirmation dialog is shown only when
        // a checkpoint was saved.
        if (CGame.gameManager.HasSavedOnCheckpoint)
        {
            CGame.popupLayer.ShowDialogGUI(Localization.Localize("RESTART_TITLE"), Localization.Localize("RESTART_DESC_CP"), () => { }, () =>
            {
                restart();

            }, Localization.Localize("back"), Localization.Localize("restart"), DialogGUI.eDialogType.none);
        }
        else
        {
            restart();
        }
    }

    public void OnMenu()
    {
        // Mission select is skipped only when failing the tutorial before the TUTORIAL_PLAYED
        // preference is set.
        User.ShowMissionSelect = !CGame.Instance.IsTutorial || PlayerPrefs.GetInt("TUTORIAL_PLAYED", 0) == 1;
        SaveableObject.Init();
        SoundManager.Instance.PlayGUIBack();

        CGame.popupLayer.CloseMissionFailedGUI();
        User.Save(true);
        CGame.Instance.ChangeApplicationLevel(CGame.eApplicationLevel.menu);
    }

    private void ContinueGame()
    {
        SoundManager.Instance.PlayGUITap();

        CGame.gameManager.ContinueGame();

        CGame.popupLayer.CloseMissionFailedGUI();
    }

    public void OnLastCheckPoint()
    {
        SoundManager.Instance.PlayGUITap();

        // The checkpoint is loaded before SaveableObject.ResetObjects and before the
        // soldier-collector check, so both of those work on the restored state.
        CGame.gameManager.LoadCheckpoint();

        SaveableObject.ResetObjects();
        CGame.popupLayer.CloseMissionFailedGUI();

        CGame.gameManager.helicopter.CheckSoldierCollector();
    }
}
