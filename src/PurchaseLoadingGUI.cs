/*
 * Popup holding a text label, whose Init, called by PopupLayer, sets nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseLoadingGUI : GUIPopup
{ 
	public Text lbl_text;
	public void Init()
	{
		
    }
}
