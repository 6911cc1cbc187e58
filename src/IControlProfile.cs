using UnityEngine;

/// <summary>
/// A gamepad layout: the names the pad reports (Input.GetJoystickNames) and one KeyCode per action slot, in the order
/// of ControlManager.eControlButton (start, select, left and right shoulder, up, down, X, Y, B, A).
/// </summary>
public abstract class IControlProfile
{
    public string[] controllerNames;
    public KeyCode[] mapping;
}
