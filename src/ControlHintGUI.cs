using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows how to fly with the device in use: a connected gamepad, touch on phones, else the
/// keyboard.
/// </summary>
public class ControlHintGUI : GUIPopup
{
    public Text lbl_title;
    public Text lbl_hint;
    [Space(8)]
    public GameObject touchHint;
    public GameObject keyboardHint;
    public GameObject gamepadHint;

    public void Init()
    {
        string device = ControlManager.IsControllerConnected ? "gamepad"
            : Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ? "touch" : "keyboard";
        touchHint.SetActive(device == "touch");
        keyboardHint.SetActive(device == "keyboard");
        gamepadHint.SetActive(device == "gamepad");
        lbl_title.text = Localization.Localize("CONTROLS");
        lbl_hint.text = Localization.Localize("CONTROLS_" + device);
        InitOkButtons(null, OnClose);
    }

    public void OnClose()
    {
        SoundManager.Instance.PlayGUIBack();
        CGame.popupLayer.CloseControlHintGUI();
    }
}
