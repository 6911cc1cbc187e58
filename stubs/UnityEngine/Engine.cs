// Stand-in for the Unity engine's player loop (not the engine itself, and not a Unity type): the only non-Unity
// surface, used by the host and the tests. It keeps the objects, calls the scripts' messages by name through
// reflection (whatever their access, base classes too), runs frames, destroys, scene loads and prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // Host settings
        public static float FrameTime = 1f / 30f;
        public static bool QuitRequested;
        public static string GraphicsDeviceName = "Stand-in Graphics Device";
        public static RuntimePlatform Platform = RuntimePlatform.WindowsPlayer;
        public static Action<string> Log = Console.WriteLine;
        /// <summary>An exception in a script is logged and the frame goes on, as in Unity; tests may ask for a throw.</summary>
        public static bool ThrowExceptions;
        public static Exception LastException;

        static string dataFolder = Path.Combine(Path.GetTempPath(), "unity-standin-data");
        /// <summary>PlayerPrefs' folder (default: "unity-standin-data" in the OS temp folder); setting it reloads them.</summary>
        public static string DataFolder
        {
            get => dataFolder;
            set { dataFolder = value; PlayerPrefs.Reload(); }
        }

        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double at;
            internal float repeat;
            internal bool done;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly SortedDictionary<int, (string name, Action build)> scenes = new SortedDictionary<int, (string, Action)>();
        internal static Scene activeScene = new Scene(-1, "");
        internal static int suppress;   // > 0 while a scene is built or a clone is made: messages wait
        static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        static int pendingScene = -1;
        static bool quitSent;

        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);
        public static void RegisterResource(string path, Object obj) => Resources.registry[path] = obj;

        /// <summary>A prefab root: in no scene (no messages, not found by Find/FindObjectsOfType, survives scene loads
        /// and Reset); Instantiate gives active, live clones. Parent children to it before adding their components.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var g = new GameObject(name);
            g.asset = true;
            return g;
        }

        /// <summary>Immediate load (host start): the current scene goes, the builder runs, then Awake/OnEnable.</summary>
        public static void LoadScene(int buildIndex)
        {
            RequestLoad(buildIndex);
            RunPendingLoad();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        public static void Frame()
        {
            Input.NextFrame();
            Time.BeginFrame(FrameTime);
            RunStarts();
            while (Time.fixedDeltaTime > 0f && Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-7)
            {
                Time.fixedTimeD += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Broadcast("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                catch (Exception e) { Report(e); }
                finally { Time.inFixedStep = false; }
            }
            Broadcast("Update");
            foreach (Coroutine c in routines.ToArray()) if (c.Ready) c.Step();
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.done || !i.owner) { i.done = true; continue; }
                if (Time.timeD < i.at) continue;
                if (i.repeat > 0f) i.at += i.repeat; else i.done = true;
                Call(i.owner, i.method);
            }
            Broadcast("LateUpdate");
            foreach (Coroutine c in routines.ToArray()) if (c.atEndOfFrame && !c.done) c.Step();
            for (int k = 0; k < destroyQueue.Count; k++)
                if (destroyQueue[k].at <= Time.timeD + 1e-7) { DestroyNow(destroyQueue[k].obj); destroyQueue.RemoveAt(k--); }
            if (QuitRequested) Quit();
            RunPendingLoad();
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            routines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.done);
        }

        /// <summary>The application gains (true) or loses (false) the focus: OnApplicationFocus(bool) on active scripts.</summary>
        public static void SetFocus(bool focus) => Broadcast("OnApplicationFocus", focus, true, false);

        /// <summary>Ends the application: OnApplicationQuit on active scripts (once) and PlayerPrefs saved.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            if (quitSent) return;
            quitSent = true;
            Broadcast("OnApplicationQuit", null, false, false);
            PlayerPrefs.Save();
        }

        /// <summary>Between tests: every scene object goes (DontDestroyOnLoad ones too, with OnDisable/OnDestroy); time,
        /// input and the quit flag are reset. Scene builders, prefabs, resources and PlayerPrefs stay.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null && !g.asset) DestroyNow(g);
            destroyQueue.Clear();
            routines.Clear();
            invokes.Clear();
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            pendingScene = -1;
            activeScene = new Scene(-1, "");
            QuitRequested = quitSent = false;
            Time.Reset();
            Input.Reset();
        }

        internal static void RequestLoad(int buildIndex)
        {
            if (scenes.ContainsKey(buildIndex)) pendingScene = buildIndex;
            else Log($"Scene with build index {buildIndex} couldn't be loaded because it has not been added to the build settings");
        }

        static void RunPendingLoad()
        {
            if (pendingScene < 0) return;
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null && !g.asset && !g.keep) DestroyNow(g);
            activeScene = new Scene(index, scenes[index].name);
            suppress++;
            try { scenes[index].build(); }
            catch (Exception e) { Report(e); }
            finally { suppress--; }
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null) Refresh(g);
        }

        internal static IEnumerable<GameObject> Live() => objects.Where(g => !g.destroyed && !g.IsAsset);

        internal static List<Object> Find(Type type, bool inactiveAndAssets)
        {
            var gos = objects.Where(g => !g.destroyed && !g.IsAsset && (inactiveAndAssets || g.activeInHierarchy)).ToList();
            if (inactiveAndAssets) gos.AddRange(objects.Where(g => !g.destroyed && g.IsAsset));
            var found = new List<Object>();
            foreach (GameObject g in gos)
            {
                if (type.IsInstanceOfType(g)) found.Add(g);
                else found.AddRange(g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
            }
            return found;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, bool hasArg)
        {
            if (methods.TryGetValue((type, name, hasArg), out MethodInfo found)) return found;
            MethodInfo fallback = null;
            for (Type k = type; k != null && k != typeof(MonoBehaviour) && found == null; k = k.BaseType)
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == (hasArg ? 1 : 0)) { found = m; break; }
                    if (n <= 1) fallback ??= m;
                }
            return methods[(type, name, hasArg)] = found ?? fallback;
        }

        /// <summary>Calls the message if the script has it; an IEnumerator result (e.g. Start) runs as a coroutine.</summary>
        internal static bool Call(MonoBehaviour b, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = FindMethod(b.GetType(), name, hasArg);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is System.Collections.IEnumerator e && b.gameObject.activeInHierarchy) b.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            catch (ArgumentException e) { Report(e); }
            return true;
        }

        internal static void Report(Exception e)
        {
            LastException = e;
            Log("Exception: " + e);
            if (ThrowExceptions) ExceptionDispatchInfo.Throw(e);
        }

        static void Broadcast(string message, object arg = null, bool hasArg = false, bool startedOnly = true)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.engOn && !b.destroyed && (b.engStarted || !startedOnly)) Call(b, message, arg, hasArg);
        }

        static void RunStarts()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (!b.engStarted && b.engOn && !b.destroyed) { b.engStarted = any = true; Call(b, "Start"); }
            }
        }

        // ---- active state ----

        internal static void Refresh(GameObject g)
        {
            if (suppress > 0 || g.destroyed) return;
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour b) Sync(b);
            foreach (Transform child in g.transform) Refresh(child.gameObject);
        }

        /// <summary>Brings one script in line with its object's active state and its enabled flag: Awake the first time
        /// the object is active, then OnEnable/OnDisable on change (not while Awake runs, as when it reparents the
        /// object: OnEnable comes after it); coroutines stop when the object goes inactive.</summary>
        internal static void Sync(MonoBehaviour b)
        {
            if (suppress > 0 || b.destroyed || b.engAwaking) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.engAwoken)
            {
                b.engAwoken = true;
                behaviours.Add(b);
                b.engAwaking = true;
                Call(b, "Awake");
                b.engAwaking = false;
                if (b.destroyed) return;
                active = b.gameObject.activeInHierarchy;
            }
            bool on = active && b.enabled;
            if (on != b.engOn)
            {
                b.engOn = on;
                Call(b, on ? "OnEnable" : "OnDisable");
            }
            if (!active) routines.ForEach(c => { if (c.owner == b) c.Stop(); });
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay) => destroyQueue.Add((obj, Time.timeD + delay));

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            foreach (Invocation i in invokes)
                if (i.owner == owner && (method == null || i.method == method)) i.done = true;
            invokes.RemoveAll(i => i.done);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject g:
                    if (g.dying) return;
                    var tree = new List<GameObject>();
                    Collect(g, tree);
                    tree.ForEach(x => x.dying = true);
                    var scripts = tree.SelectMany(x => x.components).OfType<MonoBehaviour>().ToList();
                    Unhook(scripts);
                    g.transform.parent?.children.Remove(g.transform);
                    foreach (GameObject x in tree)
                    {
                        x.destroyed = true;
                        x.components.ForEach(c => c.destroyed = true);
                    }
                    break;
                case Transform t:
                    Log($"Can't destroy Transform component of '{t.name}'. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour b) Unhook(new List<MonoBehaviour> { b });
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Collect(GameObject g, List<GameObject> tree)
        {
            tree.Add(g);
            foreach (Transform t in g.transform) Collect(t.gameObject, tree);
        }

        // OnDisable for the enabled ones, then OnDestroy for those that woke; their coroutines stop.
        static void Unhook(List<MonoBehaviour> scripts)
        {
            foreach (MonoBehaviour b in scripts)
                if (b.engOn) { b.engOn = false; Call(b, "OnDisable"); }
            foreach (MonoBehaviour b in scripts)
                if (b.engAwoken) Call(b, "OnDestroy");
            var set = new HashSet<MonoBehaviour>(scripts, ReferenceEqualityComparer.Instance);
            routines.ForEach(c => { if (set.Contains(c.owner)) c.Stop(); });
            foreach (Invocation i in invokes) if (set.Contains(i.owner)) i.done = true;
        }
    }
}
