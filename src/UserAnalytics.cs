/// <summary>
/// Analytics events, recorded in the game's log.
/// </summary>
public static class UserAnalytics
{
    /// <summary>When the current play began, in ticks.</summary>
    public static long MissionPlayTime;

    /// <summary>
    /// Writes one log line per event, as "Analytics: " followed by the name and the detail. For
    /// example, Event("ShopVisited") logs "Analytics: ShopVisited".
    /// </summary>
    static void Event(string name, string detail = "")
    {
        // The space before the detail is added only when the detail is non-empty, so events
        // without a detail end at their name.
        Logger.Log("Analytics: " + name + (detail.Length > 0 ? " " + detail : string.Empty));
    }

    public static void MissionVideoAds(CGame.eApplicationLevel level, int placement)
    {
        // The level appears by its enum name, followed by "placement" and the number.
        Event("MissionVideoAds", level + " placement " + placement);
    }

    public static void ShopVisitedEvent()
    {
        Event("ShopVisited");
    }

    public static void BoughtFuelWithCoinsEvent()
    {
        Event("BoughtFuelWithCoins");
    }

    public static void MissionSuccessEvent(CGame.eApplicationLevel level)
    {
        Event("MissionSuccess", level.ToString());
    }

    public static void MissionFailedEvent(CGame.eApplicationLevel level, GameManager.eDeathType deathType)
    {
        // The level and the death type appear by their enum names, separated by one space.
        Event("MissionFailed", level + " " + deathType);
    }

    public static void Dustoff1PressedEvent()
    {
        Event("Dustoff1Pressed");
    }
}
