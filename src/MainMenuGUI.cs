/*
 * Main menu screen. MenuLayer instantiates it and then calls Init, which fills the lives, coin and
 * slogan labels, hooks the Android alert events and sets up a quit confirmation. Init also warns
 * when no gamepad is connected on one platform type. Button callbacks play a tap sound and hand
 * control to the menu layer, the popup layer or a change of application level. Update rewrites the
 * coin, life and refill-timer labels from User each frame, and only when the values change. The
 * static shouldPopEscape flag is shared across instances and is set back to true by both alert
 * handlers.
 */
using UnityEngine;
using System.Collections;
using Prime31;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Main menu gui.
/// </summary>
public class MainMenuGUI : GUIMenu
{
    public Canvas canvas;

    public Button btn_start;
    public Button btn_options;
    public Button btn_tutorial;
    public Button btn_quit;
    public Button btn_playgames_log;
    public Button btn_playgames_ach;
    public Button btn_playgames_sav;
    public Text lbl_slogan;

    public Text lbl_start;
    public Text lbl_options;
    public Text lbl_tutorial;
    public Text lbl_slogen;
    public Text lbl_quit;
    public Text lbl_playgames_login;
    public Text lbl_playgames_logout;
    public Text lbl_playgames_ach;
    public Text lbl_playgames_sav;

    [Space(8)]
    public Text Lifes;
    public Text Money;
    public Text Timeleft;

    bool applicationQuit = false;
    bool moregamesopen = false;

    /// <summary>
    /// These are cached copies that Update compares with User, so the labels are rewritten only on
    /// change. currentCoins starts at 0, so the first Update rewrites Money unless the user has 0
    /// coins.
    /// </summary>
    int currentCoins;
    int currentLifes;


    /// <summary>
    /// Static, so the value outlives each menu instance. ExitGame and CancelExit both set it to
    /// true.
    /// </summary>
    public static bool shouldPopEscape = true;


    void Awake()
    {
    }

    void Start()
    {
    }

    // Use this for initialization
    public void Init()
    {
        currentLifes = User.Lifes;
        Lifes.text = currentLifes + "/"+User.MaxLifes;
        // The colour thresholds are 0 for red, 1 to 3 for yellow and anything above 3 for white.
        // For example, 2 lives show in yellow. Update applies the same rule.
        Lifes.color = currentLifes == 0 ? Color.red : currentLifes <= 3 ? Color.yellow : Color.white;
        // The upper bound is exclusive, so selection runs from 1 to 15, and the keys SLOGAN_1 to
        // SLOGAN_15 must exist.
        int selection = UnityEngine.Random.Range(1, 16);
        lbl_slogan.text = Localization.Localize("SLOGAN_" + selection);
        Money.text = User.coins.ToString();
        // Both handlers are removed in OnDestroy, so none stays attached across menu rebuilds.
        EtceteraAndroidManager.alertButtonClickedEvent += ExitGame;
        EtceteraAndroidManager.alertCancelledEvent += CancelExit;
        // This passes an empty button list and a delegate that opens the quit dialog. YES saves
        // the user and quits, and NO does nothing.
        InitOkButtons(new List<Button>(), new dClick(() =>
        {
            CGame.popupLayer.ShowDialogGUI(Localization.Localize("QUIT"), Localization.Localize("QUIT_TEXT"), () => {
                User.Save(true);
                Application.Quit();
            }, () => { }, Localization.Localize("YES"), Localization.Localize("NO"));
        }));

        // The alert is shown only when no controller is connected and the platform check matches
        // that one platform type.
        if (!ControlManager.IsControllerConnected && PlatformChecker.PlatformType == PlatformTypes.Ouya)
        {
            string joystickList = "";
            var names = Input.GetJoystickNames();
            foreach (var n in names)
            {
                joystickList += "- '" + n + "' \n";
            }
            EtceteraAndroid.showAlert("Gamepad Not Connected", "This game requires a Gamepad. Please connect your gamepad.", "Ok");
        }
    }

    void ShowPanelEventHandler()
    {
        // While the panel is shown, time runs at normal speed. Hiding the panel slows it to 0.1
        // and clears moregamesopen one real second later.
        moregamesopen = true;
        Time.timeScale = 1f;
    }

    void HidePanelEventHandler()
    {
        StartCoroutine(CloseMoreGamesOpen());
        Time.timeScale = 0.1f;
    }

    IEnumerator CloseMoreGamesOpen()
    {
        // The one second counts down in unscaled time, so it lasts one second at any frame rate
        // and time scale.
        float sec = 1f;
        while (sec > 0)
        {
            sec -= Time.unscaledDeltaTime;
            yield return null;
        }
        moregamesopen = false;
    }

    protected void OnApplicationQuit()
    {
        applicationQuit = true;
    }

    protected override void OnDestroy()
    {
        // The base cleanup runs first, then the two alert handlers added in Init are removed.
        base.OnDestroy();
        EtceteraAndroidManager.alertButtonClickedEvent -= ExitGame;
        EtceteraAndroidManager.alertCancelledEvent -= CancelExit;
    }


    void ExitGame(string button)
    {
        // The user is saved for any button, but the game quits only when the button label is
        // exactly "Yes".
        User.Save(true);
        shouldPopEscape = true;
        if (button == "Yes")
        {
            Application.Quit();
        }
    }

    void CancelExit()
    {
        shouldPopEscape = true;
    }

    #region UI Callbacks

    public void OnStart()
    {
        SoundManager.Instance.PlayGUITap();
        CGame.menuLayer.CloseMainMenuGUI();
        // A missing TUTORIAL_PLAYED key counts as 0, so a first launch goes to the details of
        // mission 1 with a start time in ticks. Any later launch opens mission selection. The main
        // menu is closed before either.
        if (PlayerPrefs.GetInt("TUTORIAL_PLAYED", 0) == 0)
        {
            UserAnalytics.MissionPlayTime = System.DateTime.Now.Ticks;
            Tutorial.goBackToMenu = false;
            CGame.popupLayer.ShowMissionDetailsGUI(1);
        }
        else
        {
            CGame.menuLayer.ShowSelectMissionGUI();
        }
    }

    public void OnOptions()
    {
        SoundManager.Instance.PlayGUITap();
        CGame.menuLayer.CloseMainMenuGUI();
        CGame.popupLayer.ShowOptionsGUI();
    }

    public void OnMoreGames()
    {
        UserAnalytics.Dustoff1PressedEvent();
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.zalderex.heli.rescue.dustoff.vietnam&hl=en");
    }

    public void OnTutorial()
    {
        SoundManager.Instance.PlayGUITap();
        Tutorial.goBackToMenu = true;
        CGame.Instance.ChangeApplicationLevel(CGame.eApplicationLevel.tutorial);
    }

    public void OnQuit()
    {
        SoundManager.Instance.PlayGUITap();
        // The user is saved both before the dialog opens and again on confirmation, so declining
        // still leaves a saved state.
        User.Save(true);
        CGame.popupLayer.ShowDialogGUI(Localization.Localize("QUIT"), Localization.Localize("QUIT_TEXT"), () =>
        {
            User.Save(true);
            Application.Quit();
        }, () => { }, Localization.Localize("YES"), Localization.Localize("NO"));
    }

    public void OnControlHint()
    {
    }

    public void OnShop()
    {
        SoundManager.Instance.PlayGUITap();
        UserAnalytics.ShopVisitedEvent();
        CGame.popupLayer.ShowShopPopupGUI();
    }
    #endregion

    private void Update()
    {
        base.Update();

        if (currentCoins != User.coins)
        {
            currentCoins = User.coins;
            Money.text = currentCoins.ToString();
        }
        // This marks the coin label dirty every third frame, which forces its graphic to rebuild
        // even when the text has not changed.
        if (Time.frameCount % 3 == 0)
        {
            Money.SetAllDirty();
        }

        if(!User.HasIAP_fuel)
        {

            // The counter's seconds are truncated to an int and split into minutes and seconds.
            // For example, 125.7 becomes 125, which shows as "02:05".
            int minute = ((int)TimeManager.Instance.Counter / 60);
            int second = ((int)TimeManager.Instance.Counter % 60);
            Timeleft.text = string.Format("{0:00}:{1:00}", minute, second);
            // The timer's parent stays visible while the cached life count differs from the
            // maximum. currentLifes is refreshed further down, so this uses the previous frame's
            // value.
            Timeleft.transform.parent.gameObject.SetActive(currentLifes != User.MaxLifes);
        }
        else if(Timeleft.transform.parent.gameObject.activeInHierarchy)
        {
            Timeleft.transform.parent.gameObject.SetActive(false);
        }

        // With the fuel purchase, a fixed symbol in white replaces the count every frame, and
        // currentLifes is no longer updated.
        if (User.HasIAP_fuel)
        {
            Lifes.text = @"§";
            Lifes.color = Color.white;
        }
        else if (currentLifes != User.Lifes)
        {
            currentLifes = User.Lifes;
            Lifes.text = currentLifes + "/" + User.MaxLifes;
            Lifes.color = currentLifes == 0 ? Color.red : currentLifes <= 3 ? Color.yellow : Color.white;
        }
    }
}
