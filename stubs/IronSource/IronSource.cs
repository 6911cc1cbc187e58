// Stand-in for the IronSource ads SDK's entry points (not the SDK): init has nothing to set up, since the ads stand-in,
// Services.AdNetwork, needs no app key.
public class IronSource
{
    public static readonly IronSource Agent = new IronSource();

    public void init(string appKey, params string[] adUnits)
    {
    }
}

public static class IronSourceAdUnits
{
    public const string INTERSTITIAL = "interstitial";
}
