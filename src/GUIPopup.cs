/*
 * Counts a popup as the top layer when its local z equals the z PopupLayer reports.
 */
using UnityEngine;

public class GUIPopup : GUILayer
{
    protected override bool IsTopLayer()
    {
        return PopupLayer.GetActualPopupZ(gameObject.transform) == transform.localPosition.z;
    }
}
