using UnityEngine;

/// <summary>
/// Control profile for one reported controller name, filling controllerNames and a fixed ten-entry
/// table of joystick buttons and arrow keys.
/// </summary>
public class PXbox360Windows : IControlProfile
{
	public PXbox360Windows()
	{
		this.controllerNames = new string[1] { "Controller (XBOX 360 For Windows)" };
		this.mapping = new KeyCode[10]
		{
			KeyCode.JoystickButton7,
			KeyCode.JoystickButton6,
			KeyCode.JoystickButton4,
			KeyCode.JoystickButton5,
			KeyCode.UpArrow,
			KeyCode.DownArrow,
			KeyCode.JoystickButton2,
			KeyCode.JoystickButton3,
			KeyCode.JoystickButton1,
			KeyCode.JoystickButton0
		};
	}
}
