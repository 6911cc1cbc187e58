// Stand-in for the Unity engine's Application, RuntimePlatform, Screen, SystemInfo, QualitySettings and SleepTimeout
// (not the engine itself): the platform and graphics device are host settings (Engine); Quit asks the host loop to
// end; OpenURL prints the address through Engine.Log; the rest is state.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        public static RuntimePlatform platform => Engine.Platform;

        public static void Quit() => Engine.QuitRequested = true;
        public static void OpenURL(string url) => Engine.Log("OpenURL: " + url);
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen = true;
        public static int sleepTimeout = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => Engine.GraphicsDeviceName;
    }

    public static class QualitySettings
    {
        static int level = 3;

        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
