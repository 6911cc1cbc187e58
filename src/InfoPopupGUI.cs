using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup with one message and an OK button that closes it.
/// </summary>
public class InfoPopupGUI : GUIPopup
{
    public Text lbl_text;
    public Text lbl_ok;

    public void Init(string text)
    {
        lbl_text.text = text;
        lbl_ok.text = Localization.Localize("OK");
        InitOkButtons(null, OnOk);
    }

    public void OnOk()
    {
        SoundManager.Instance.PlayGUITap();
        CGame.popupLayer.CloseInfoPopupGUI();
    }
}
