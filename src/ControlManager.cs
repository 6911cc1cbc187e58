using System;
using UnityEngine;

/// <summary>
/// Gamepad input: finds a connected pad by its name in the known profiles and reads its buttons once a frame
/// (CGame.LateUpdate). A press calls OnButtonPressed while ControlManagerUpdateInput is on.
/// </summary>
public static class ControlManager
{
    /// <summary>The action slots of IControlProfile.mapping, in order.</summary>
    public enum eControlButton { START, SELECT, LEFT, RIGHT, UP, DOWN, X, Y, B, A }

    public static bool ControlManagerUpdateInput;
    /// <summary>Seconds of real time during which no button is read, e.g. right after a scene change.</summary>
    public static float sleep;
    /// <summary>Handler of the screen that takes gamepad presses; it asks GetButton(button, false) which one.</summary>
    public static Action OnButtonPressed;

    static readonly IControlProfile[] profiles = { new PLogitech(), new PLogitech2(), new PLogitech3(), new PLogitech4(), new PXbox360Windows() };
    static readonly bool[] held = new bool[10];
    static readonly bool[] pressed = new bool[10];

    public static bool IsControllerConnected
    {
        get { return GetProfile() != null; }
    }

    static IControlProfile GetProfile()
    {
        foreach (string name in Input.GetJoystickNames())
        {
            foreach (IControlProfile profile in profiles)
            {
                if (Array.IndexOf(profile.controllerNames, name) >= 0)
                {
                    return profile;
                }
            }
        }
        return null;
    }

    public static void UpdateInput()
    {
        ResetButtons();
        if (sleep > 0f)
        {
            sleep -= Time.unscaledDeltaTime;
            return;
        }
        IControlProfile profile = GetProfile();
        if (profile == null)
        {
            return;
        }
        bool anyPressed = false;
        for (int i = 0; i < profile.mapping.Length; i++)
        {
            held[i] = Input.GetKey(profile.mapping[i]);
            pressed[i] = Input.GetKeyDown(profile.mapping[i]);
            anyPressed |= pressed[i];
        }
        if (anyPressed && ControlManagerUpdateInput && OnButtonPressed != null)
        {
            OnButtonPressed();
        }
    }

    /// <summary>hold: the button is down; otherwise: it went down this frame.</summary>
    public static bool GetButton(eControlButton button, bool hold)
    {
        return hold ? held[(int)button] : pressed[(int)button];
    }

    public static void ResetButtons()
    {
        Array.Clear(held, 0, held.Length);
        Array.Clear(pressed, 0, pressed.Length);
    }
}
