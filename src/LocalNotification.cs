/// <summary>
/// Local notification prompt bookkeeping: notifasktimes counts the prompts answered no (kept in the
/// profile by User); after the third, CGame asks again at start.
/// </summary>
public static class LocalNotification
{
    public static int notifasktimes;
}
