using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Base of every screen: selects its first button for a gamepad and keeps its back action,
/// which the back key (Escape, Android's back button) runs on the screen in front.
/// </summary>
public class GUILayer : MonoBehaviour
{
    /// <summary>
    /// Screens in the order they were shown; the last active one is in front.
    /// </summary>
    private static readonly List<GUILayer> shown = new List<GUILayer>();
    private static int lastBackFrame = -1;

    private dClick backAction;

    protected void InitOkButtons(List<Button> buttons, dClick back)
    {
        backAction = back;
        // A gamepad starts on the first button, so it can move through the others from there.
        if (ControlManager.IsControllerConnected && buttons != null && buttons.Count > 0)
            buttons[0].Select();
    }

    protected virtual bool IsTopLayer()
    {
        return IsInFront();
    }

    private bool IsInFront()
    {
        for (int i = shown.Count - 1; i >= 0; i--)
        {
            if (shown[i] != null && shown[i].gameObject.activeInHierarchy)
                return shown[i] == this;
        }
        return false;
    }

    protected void OnEnable()
    {
        shown.Remove(this);
        shown.Add(this);
    }

    protected virtual void OnDestroy()
    {
        shown.Remove(this);
    }

    /// <summary>
    /// One back action per frame, so a screen that the back key opens does not take the same
    /// press.
    /// </summary>
    protected void Update()
    {
        if (backAction != null && Input.GetKeyDown(KeyCode.Escape) && lastBackFrame != Time.frameCount && IsTopLayer() && IsInFront())
        {
            lastBackFrame = Time.frameCount;
            backAction();
        }
    }
}
