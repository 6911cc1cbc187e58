/// <summary>
/// A weapon's place on the helicopter.
/// </summary>
public class WeaponCard
{
    public enum eWeaponSlot
    {
        Main,
        DoorGun,
        Nose,
        WingInner,
        WingMiddle,
        WingOuter
    }
}
