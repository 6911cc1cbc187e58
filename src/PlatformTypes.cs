/// <summary>
/// The platform families the game tells apart.
/// </summary>
public enum PlatformTypes
{
    PC,
    ANDROID,
    Ouya
}
