using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when the tutorial is won: its time, then on to the mission map, or to the menu when the
/// tutorial was started from there.
/// </summary>
public class TutorialSuccessGUI : GUIPopup
{
    public Text lbl_title;
    public Text lbl_time;

    public void Init(Result result)
    {
        lbl_title.text = Localization.Localize("TUTORIAL_SUCCESS_TITLE");
        lbl_time.text = string.Format(Localization.Localize("CURRENT_TIME_FORMAT"), (int)result.ElapsedTime / 60, (int)result.ElapsedTime % 60);
        InitOkButtons(null, OnContinue);
    }

    public void OnContinue()
    {
        SoundManager.Instance.PlayGUITap();
        PlayerPrefs.SetInt("TUTORIAL_PLAYED", 1);
        PlayerPrefs.Save();
        User.ShowMissionSelect = !Tutorial.goBackToMenu;
        CGame.popupLayer.CloseTutorialSuccessGUI();
        CGame.Instance.ChangeApplicationLevel(CGame.eApplicationLevel.menu);
    }
}
