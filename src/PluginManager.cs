using LS.P31;

/// <summary>
/// The game's services: store, ads, sign-in and cloud save. They exist from the first use on, so every caller finds them.
/// </summary>
public static class PluginManager
{
    public static readonly IAPPlugin iap = new IAPPlugin();
    public static readonly AdsPlugin ads = new AdsPlugin();
    public static readonly SocialPlugin social = new SocialPlugin();
    public static readonly CloudSavePlugin cloudSave = new CloudSavePlugin();
}
