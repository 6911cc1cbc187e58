using UnityEngine;

/// <summary>
/// Base class for all menu guis
/// </summary>
public class GUIMenu : GUILayer
{

    protected override bool IsTopLayer()
    {
        return !PopupLayer.HasOpenedPopup();
    }
}
