// Stand-in for the Unity engine's Resources (not the engine itself): Load answers what the host registered under that
// path (Engine.RegisterResource); a registered prefab is returned as is, Instantiate clones it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        public static Object Load(string path) => registry.TryGetValue(path, out Object o) && o ? o : null;

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o = Load(path);
            if (systemTypeInstance.IsInstanceOfType(o)) return o;
            return o is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance) ? g.GetComponent(systemTypeInstance) : null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>Every loaded object, active or not: scene objects first (in creation order), then prefabs.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Find(typeof(T), true).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Engine.Find(type, true).ToArray();

        // Nothing is held here that could be unloaded.
        public static void UnloadUnusedAssets() { }
    }
}
