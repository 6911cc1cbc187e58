/*
 * Loading popup that shows localized loading text, turns off control input updates and clears any
 * button-press handler and button state.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingGUI : GUIPopup {
    public Text lbl_text;
    public LoadingGUI()
    {
    
    }
    /// <summary>
    /// lbl_text must be assigned before this is called.
    /// </summary>
    public void Init()
    {
        lbl_text.text = Localization.Localize("loading");

        ControlManager.ControlManagerUpdateInput = false;
        ControlManager.OnButtonPressed = null;
        ControlManager.ResetButtons();
    }
}
