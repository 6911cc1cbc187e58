// Stand-in for the IronSource ads SDK's entry points (not the SDK): init hands the app key and ad units to the ads
// stand-in, Services.AdNetwork.
public class IronSource
{
    public static readonly IronSource Agent = new IronSource();

    public void init(string appKey, params string[] adUnits)
    {
        Services.AdNetwork.Init(appKey, adUnits);
    }
}

public static class IronSourceAdUnits
{
    public const string INTERSTITIAL = "interstitial";
}
