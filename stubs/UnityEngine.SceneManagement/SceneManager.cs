// Stand-in for the Unity engine's Scene and SceneManager (not the engine itself): the scenes are the host's builders
// (Engine.RegisterScene); LoadScene takes effect at the end of the frame (Engine.cs).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }

        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine.activeScene;

        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);

        public static void LoadScene(string sceneName)
        {
            foreach (var kv in Engine.scenes)
                if (kv.Value.name == sceneName) { Engine.RequestLoad(kv.Key); return; }
            Engine.Log($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
        }
    }
}
