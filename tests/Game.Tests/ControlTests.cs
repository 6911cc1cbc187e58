/*
 * Checks that ControlManager reads buttons only for a recognised joystick name: an unknown pad
 * connects nothing, the XBOX 360 name maps JoystickButton4 to LEFT, and ResetButtons clears it.
 */
using UnityEngine;
using Xunit;

public class ControlTests
{
    [Fact]
    public void MatchedProfileDrivesButtonsAndUnknownPadConnectsNothing()
    {
        Engine.Reset();
        ControlManager.sleep = 0f;
        Input.SetKey(KeyCode.JoystickButton4, true); // left shoulder on both pad layouts
        Input.SetJoystickNames("Some Unknown Pad");
        Engine.Frame();
        ControlManager.UpdateInput();
        Assert.False(ControlManager.IsControllerConnected);
        Assert.False(ControlManager.GetButton(ControlManager.eControlButton.LEFT, true));

        Input.SetJoystickNames("Controller (XBOX 360 For Windows)");
        Engine.Frame();
        ControlManager.UpdateInput();
        Assert.True(ControlManager.IsControllerConnected);
        Assert.True(ControlManager.GetButton(ControlManager.eControlButton.LEFT, true));
        Assert.False(ControlManager.GetButton(ControlManager.eControlButton.RIGHT, true));

        // The key is still held here, so LEFT reads false only because ResetButtons cleared the
        // state from the last UpdateInput.
        ControlManager.ResetButtons();
        Assert.False(ControlManager.GetButton(ControlManager.eControlButton.LEFT, true));
    }
}
