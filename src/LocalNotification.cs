/// <summary>
/// Local notification prompt bookkeeping: notifasktimes counts the game's starts (kept in the profile
/// by User), so CGame can ask for notifications on the third start.
/// </summary>
public static class LocalNotification
{
    public static int notifasktimes;
}
