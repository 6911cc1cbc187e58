// Stand-in for the Unity engine's Instantiate (not the engine itself): clones a whole GameObject hierarchy with its
// components. Serialized fields (public or [SerializeField]; not static, readonly or [NonSerialized]; base classes
// too) of serializable types are copied: primitives, enums, strings, engine structs, Object references, [Serializable]
// plain classes/structs (deeply), and arrays / List<T> of those. References to objects inside the cloned hierarchy
// are re-pointed to the clones, others kept. Awake/OnEnable run on the clone once it is complete and active.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable SYSLIB0050 // the NotSerialized/Serializable metadata flags are what Unity's serializer reads

namespace UnityEngine
{
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<Type, bool> serializable = new ConcurrentDictionary<Type, bool>();
        static readonly ConcurrentDictionary<Type, List<FieldInfo>> fieldLists = new ConcurrentDictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Engine.suppress++;
            GameObject root;
            try
            {
                root = CloneTree(src, map);
                foreach (var kv in map)
                    if (kv.Key is Component c) CopyFields(c, kv.Value, map, 0);
                root.name = src.name + "(Clone)";
                Transform t = root.transform, s = src.transform;
                if (parent != null)
                {
                    t.AttachRaw(parent);
                    if (worldStays) { t.position = s.position; t.rotation = s.rotation; }
                }
                else
                {
                    t.localPosition = s.position;
                    t.localRotation = s.rotation;
                }
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            }
            finally { Engine.suppress--; }
            Engine.Refresh(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
            g.m_Active = src.activeSelf;
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (Component c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = g.AddRaw(c.GetType());
            foreach (Transform child in src.transform)
                CloneTree(child.gameObject, map).transform.AttachRaw(g.transform);
            return g;
        }

        static List<FieldInfo> SerializedFields(Type type) => fieldLists.GetOrAdd(type, t =>
        {
            var list = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(Component) && k != typeof(Object) && k != typeof(object) && k != typeof(ValueType); k = k.BaseType)
                foreach (FieldInfo f in k.GetFields(Fields))
                    if (!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
                        list.Add(f);
            return list;
        });

        static bool IsSerializable(Type t) => serializable.GetOrAdd(t, type =>
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            Type elem = type.IsArray && type.GetArrayRank() == 1 ? type.GetElementType()
                      : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (elem != null) return !elem.IsArray && !(elem.IsGenericType && elem.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(elem);
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly) return true;
            // Unity's serializer also copies fields whose type is a concrete generic
            // [Serializable] class; this stub skips them.
            return (type.Attributes & TypeAttributes.Serializable) != 0 && !type.IsAbstract && !type.IsGenericType && !typeof(Delegate).IsAssignableFrom(type)
                   && type.Assembly != typeof(object).Assembly && !(type.Namespace ?? "").StartsWith("System");
        });

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                // A null stays null in this stub, whereas Unity's serializer gives the clone an
                // empty array or list, or a default instance of a [Serializable] plain class, for
                // such a null field.
                case null: return null;
                case Object o: return map.TryGetValue(o, out object clone) ? clone : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) list.Add(CopyValue(e, map, depth));
                    return list;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || (t.IsValueType && t.Assembly == typeof(Object).Assembly)) return v;
            if (depth >= 10) return null; // Unity's serialization depth limit
            object copy = t.IsValueType || t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null
                ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
