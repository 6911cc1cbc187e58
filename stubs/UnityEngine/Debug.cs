// Stand-in for the Unity engine's Debug, Gizmos and GUILayout (not the engine itself): Debug prints through Engine.Log;
// there is no scene view or immediate-mode GUI: Gizmos and GUILayout draw nothing.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Log(message == null ? "Null" : message.ToString());
        public static void LogWarning(object message) => Log("Warning: " + (message ?? "Null"));
        public static void LogError(object message) => Log("Error: " + (message ?? "Null"));
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        // Editor-only drawing: there is no scene view here to draw into.
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class GUILayout
    {
        // No immediate-mode GUI on screen.
        public static void Label(string text) { }
    }
}
