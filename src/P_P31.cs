/*
 * Declares four IControlProfile presets. Each constructor sets the controller name it applies to
 * and a ten-entry KeyCode mapping. The first three share an identical mapping; the fourth differs
 * only in its first two entries.
 */
using UnityEngine;

public class PLogitech : IControlProfile
{
    public PLogitech()
    {
        // A single controller name is listed for this profile.
        controllerNames = new string[] { "Logitech RumblePad 2 USB" };
        // Ten entries mixing joystick buttons with the Up and Down arrow keys; JoystickButton2
        // appears at both the seventh and ninth positions.
        mapping = new KeyCode[] {
                KeyCode.JoystickButton9,
                KeyCode.JoystickButton8,
                KeyCode.JoystickButton4,
                KeyCode.JoystickButton5,
                KeyCode.UpArrow,
                KeyCode.DownArrow,
                KeyCode.JoystickButton2,
                KeyCode.JoystickButton3,
                KeyCode.JoystickButton2,
                KeyCode.JoystickButton1
            };
    }
}

public class PLogitech2 : IControlProfile
{
    public PLogitech2()
    {
        controllerNames = new string[] { "Logitech(R) Precision(TM) Gamepad" };
        // Same entries in the same order as PLogitech.
        mapping = new KeyCode[] {
                KeyCode.JoystickButton9,
                KeyCode.JoystickButton8,
                KeyCode.JoystickButton4,
                KeyCode.JoystickButton5,
                KeyCode.UpArrow,
                KeyCode.DownArrow,
                KeyCode.JoystickButton2,
                KeyCode.JoystickButton3,
                KeyCode.JoystickButton2,
                KeyCode.JoystickButton1
            };
    }
}

public class PLogitech3 : IControlProfile
{
    public PLogitech3()
    {
        controllerNames = new string[] { "Logitech Cordless RumblePad 2" };
        // Same entries in the same order as PLogitech.
        mapping = new KeyCode[] {
                KeyCode.JoystickButton9,
                KeyCode.JoystickButton8,
                KeyCode.JoystickButton4,
                KeyCode.JoystickButton5,
                KeyCode.UpArrow,
                KeyCode.DownArrow,
                KeyCode.JoystickButton2,
                KeyCode.JoystickButton3,
                KeyCode.JoystickButton2,
                KeyCode.JoystickButton1
            };
    }
}

public class PLogitech4 : IControlProfile
{
    public PLogitech4()
    {
        controllerNames = new string[] { "Controller (XUSB Gamepad)" };
        // Only the first two entries differ from the other profiles, using JoystickButton7 and
        // JoystickButton6 in place of 9 and 8.
        mapping = new KeyCode[] {
                KeyCode.JoystickButton7,
                KeyCode.JoystickButton6,
                KeyCode.JoystickButton4,
                KeyCode.JoystickButton5,
                KeyCode.UpArrow,
                KeyCode.DownArrow,
                KeyCode.JoystickButton2,
                KeyCode.JoystickButton3,
                KeyCode.JoystickButton2,
                KeyCode.JoystickButton1
            };
    }
}
