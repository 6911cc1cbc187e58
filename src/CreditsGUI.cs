using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Credits popup, opened from the options or at the end of the game; closing it goes back to the
/// main menu.
/// </summary>
public class CreditsGUI : GUIPopup
{
    public Text lbl_title;
    public Text lbl_credits;

    private bool end;

    public void Init(bool end)
    {
        this.end = end;
        lbl_title.text = Localization.Localize("CREDITS");
        lbl_credits.text = Localization.Localize("CREDITS_TEXT");
        InitOkButtons(null, OnClose);
    }

    public void OnClose()
    {
        SoundManager.Instance.PlayGUIBack();
        CGame.popupLayer.CloseCreditsGUI();
        // At the end of the game the credits run in a mission scene, so the menu scene is loaded.
        if (end)
            CGame.Instance.ChangeApplicationLevel(CGame.eApplicationLevel.menu);
        else
            CGame.menuLayer.ShowMainMenuGUI();
    }
}
