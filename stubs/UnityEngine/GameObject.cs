// Stand-in for the Unity engine's GameObject (not the engine itself): components, tag, layer, active state with
// OnEnable/OnDisable, lookups by name, path and tag (active scene objects only), SendMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true;
        internal bool asset;   // root of a prefab made by Engine.CreatePrefab: not in any scene
        internal bool keep;    // DontDestroyOnLoad
        internal bool dying;   // OnDisable/OnDestroy of its destruction are running
        Transform m_Transform;

        /// <summary>
        /// Any string is accepted here, and CompareTag only compares strings. In Unity, setting a
        /// tag that is not defined in the Tag Manager throws, and CompareTag with such a tag logs
        /// an error.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// There is no range check here; Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            m_Name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            Attach(m_Transform);
            Engine.objects.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;

        // Scene objects only: a prefab's objects are never active in the hierarchy.
        public bool activeInHierarchy
        {
            get
            {
                if (!m_Active || destroyed || dying) return false;
                Transform p = m_Transform.parent;
                return ReferenceEquals(p, null) ? !asset : p.gameObject.activeInHierarchy;
            }
        }

        internal bool IsAsset => m_Transform.root.gameObject.asset;

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Engine.Refresh(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        internal Component AddRaw(Type type)
        {
            if (type == typeof(RectTransform) && !(m_Transform is RectTransform))
            {
                var rt = new RectTransform();
                m_Transform.MoveTo(rt);
                components[components.IndexOf(m_Transform)] = rt;
                rt.go = this;
                m_Transform.destroyed = true;
                return m_Transform = rt;
            }
            // A type that is not a concrete Component throws here. Unity's AddComponent logs an
            // error and returns null instead.
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        /// <summary>Awake and OnEnable run at once when the object is active, as in Unity.</summary>
        public Component AddComponent(Type componentType)
        {
            Component c = AddRaw(componentType);
            if (c is MonoBehaviour b) Engine.Sync(b);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        // Self first, then children depth first; inactive objects only with includeInactive.
        IEnumerable<Component> InChildren(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in components.ToArray())
                if (!c.destroyed) yield return c;
            foreach (Transform child in m_Transform)
                foreach (Component c in child.gameObject.InChildren(includeInactive))
                    yield return c;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => InChildren(includeInactive).OfType<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            InChildren(includeInactive).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(includeInactive).OfType<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(InChildren(includeInactive).OfType<T>());
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is T found) return found;
            return default;
        }

        /// <summary>Calls the method on every MonoBehaviour of this object, enabled or not, whatever its access.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed)
                    received |= Engine.Call(b, methodName, value, value != null);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Engine.Log($"SendMessage {methodName} has no receiver!");
        }

        /// <summary>By name ("GameManager") or path ("/GameManager", "PopupLayer(Clone)/OptionsGUI(Clone)/btn/led"); a
        /// leading '/' asks for a root. Active scene objects only.</summary>
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/', 2);
            foreach (GameObject g in Engine.Live())
            {
                if (g.m_Name != parts[0] || !g.activeInHierarchy || (rooted && g.m_Transform.parent != null)) continue;
                if (parts.Length == 1) return g;
                Transform t = g.m_Transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that no object uses gives an empty array here, while Unity throws when the tag is
        /// not defined in the Tag Manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.Live().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }
}
