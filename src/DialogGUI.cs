using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Yes/no dialog. Each button closes the dialog through PopupLayer, then runs its callback; a
/// dialog without a no label shows only the yes button. The back key answers no.
/// </summary>
public class DialogGUI : GUIPopup
{
    public enum eDialogType { none, coins, Locked }

    public Text lbl_title;
    public Text lbl_text;
    public Text lbl_yes;
    public Text lbl_no;
    public Button btn_yes;
    public Button btn_no;
    [Space(8)]
    public GameObject icon_coins;
    public GameObject icon_locked;
    /// <summary>
    /// Store page that the rate prompt opens.
    /// </summary>
    public string rateUrl;

    private Action onYes;
    private Action onNo;
    private Action close;

    public void Init(string title, string text, Action yes, Action no, string yesLabel, string noLabel, eDialogType type)
    {
        lbl_title.text = title;
        lbl_text.text = text;
        lbl_yes.text = yesLabel;
        lbl_no.text = noLabel;
        btn_no.gameObject.SetActive(!string.IsNullOrEmpty(noLabel));
        icon_coins.SetActive(type == eDialogType.coins);
        icon_locked.SetActive(type == eDialogType.Locked);
        onYes = yes;
        onNo = no;
        if (close == null)
            close = CGame.popupLayer.CloseDialogGUI;
        InitOkButtons(new List<Button> { btn_yes, btn_no }, OnNo);
    }

    /// <summary>
    /// Asks to allow notifications. Yes is kept in the profile and ends the asking; each no counts
    /// one more ask.
    /// </summary>
    public void InitNotificationAsk()
    {
        close = CGame.popupLayer.CloseNotificationGUI;
        Init(Localization.Localize("NOTIFICATION_TITLE"), Localization.Localize("NOTIFICATION_TEXT"), () =>
        {
            User.askedForNotification = false;
            User.Save(true);
        }, () =>
        {
            LocalNotification.notifasktimes++;
            User.Save(true);
        }, Localization.Localize("YES"), Localization.Localize("NO"), eDialogType.none);
    }

    /// <summary>
    /// Asks for a rating, then carries on to where the pressed button led ("menu" or "restart" on
    /// the mission completed screen). Rating ends the asking; later asks again after five more won
    /// missions.
    /// </summary>
    public void InitRateAsk(string button)
    {
        close = CGame.popupLayer.CloseRateGUI;
        User.rateasktimes++;
        Action carryOn = () =>
        {
            User.Save(true);
            MissionCompletedGUI completed = CGame.popupLayer.missionCompletedGUI;
            if (completed != null && button == "menu")
                completed.GoMenu();
            else if (completed != null && button == "restart")
                completed.GoRestart();
        };
        Init(Localization.Localize("RATE_TITLE"), Localization.Localize("RATE_TEXT"), () =>
        {
            User.askForRate = false;
            Application.OpenURL(rateUrl);
            carryOn();
        }, () =>
        {
            User.nextRateAsk = 5;
            carryOn();
        }, Localization.Localize("RATE"), Localization.Localize("LATER"), eDialogType.none);
    }

    public void OnYes()
    {
        Answer(onYes);
    }

    public void OnNo()
    {
        Answer(onNo);
    }

    private void Answer(Action callback)
    {
        SoundManager.Instance.PlayGUITap();
        close();
        if (callback != null)
            callback();
    }
}
