using UnityEngine;

/// <summary>
/// Tells the platform family from Application.platform; null for a platform the game does not tell apart.
/// </summary>
public static class PlatformChecker
{
    public static PlatformTypes? PlatformType
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return PlatformTypes.ANDROID;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return PlatformTypes.PC;
                default:
                    return null;
            }
        }
    }
}
