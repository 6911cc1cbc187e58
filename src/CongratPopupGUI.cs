using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Congratulation popup for finishing every mission; OK runs the given action, or goes to the
/// menu when none is given.
/// </summary>
public class CongratPopupGUI : GUIPopup
{
    public Text lbl_title;
    public Text lbl_text;

    private Action onOk;

    public void Init(Action onOk)
    {
        this.onOk = onOk;
        lbl_title.text = Localization.Localize("CONGRAT_TITLE");
        lbl_text.text = Localization.Localize("CONGRAT_TEXT");
        InitOkButtons(null, OnOk);
    }

    public void OnOk()
    {
        SoundManager.Instance.PlayGUITap();
        CGame.popupLayer.CloseCongratPopupGUI();
        if (onOk != null)
            onOk();
        else
            CGame.Instance.ChangeApplicationLevel(CGame.eApplicationLevel.menu);
    }
}
