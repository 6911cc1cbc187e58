using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Waiting overlay, for example while the cloud save runs ("cloudsave", "cloudload"). Being in
/// front, it keeps the back key from the screens under it until PopupLayer closes it.
/// </summary>
public class WaitGUI : GUIPopup
{
    public Text lbl_wait;

    public void Init(string type)
    {
        lbl_wait.text = Localization.Localize("WAIT_" + type);
    }
}
