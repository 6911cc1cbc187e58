// Stand-in for the Unity engine's Object (not the engine itself): Unity's null rules (a destroyed object == null and is
// false), names, Instantiate (Cloner.cs), Destroy at the end of the frame, DontDestroyOnLoad, FindObject(s)OfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal string m_Name = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c && !ReferenceEquals(c.go, null) ? c.go.m_Name : m_Name;
            set { if (this is Component c && !ReferenceEquals(c.go, null)) c.go.m_Name = value; else m_Name = value; }
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        // Instantiate: see Cloner.cs for what is copied and re-pointed.
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Cloner.Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        /// <summary>Carried out at the end of the frame (after t seconds of scaled time), children with it.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj)) Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            // allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it
            // is true.
            if (!IsNull(obj)) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The mark goes on the root even when target is a child; Unity accepts only root
            // objects and warns otherwise.
            if (go) go.transform.root.gameObject.keep = true;
        }

        // Components (or GameObjects) on active scene objects; disabled components are included, as in Unity.
        public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
        public static Object[] FindObjectsOfType(Type type) => Engine.Find(type, false).ToArray();
    }
}
