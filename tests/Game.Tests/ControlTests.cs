using System;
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

        ControlManager.ResetButtons();
        Assert.False(ControlManager.GetButton(ControlManager.eControlButton.LEFT, true));
    }

    [Fact]
    public void PluginManagerHandsOutServicesAndStoreAnswersUnpaid()
    {
        Engine.Reset();
        Assert.NotNull(PluginManager.ads);
        Assert.NotNull(PluginManager.social);
        Assert.NotNull(PluginManager.cloudSave);
        Assert.Equal("USD", PluginManager.iap.GetIAPProduct(eIAP.NoAds).currency);

        string failed = null;
        bool paid = false;
        Action<eIAP, string> onFailed = (id, error) => failed = id + ": " + error;
        Action<eIAP> onPaid = id => paid = true;
        PluginManager.iap.OnPurchaseFailed += onFailed;
        PluginManager.iap.OnPurchaseSuccess += onPaid;
        try
        {
            PluginManager.iap.PurchaseProduct(eIAP.NoAds);
            Engine.Frame();
            Assert.Equal("NoAds: Payment declined", failed);
            Assert.False(paid);
        }
        finally
        {
            PluginManager.iap.OnPurchaseFailed -= onFailed;
            PluginManager.iap.OnPurchaseSuccess -= onPaid;
        }
    }
}
