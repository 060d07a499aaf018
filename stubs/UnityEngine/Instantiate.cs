// Stand-in for the Unity engine (UnityEngine): Instantiate's deep copy of a hierarchy (serialized fields copied,
// references into the copied hierarchy pointed at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            if (!Object.Alive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
                return CloneAsset(original);
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = CopyTree(src.transform, map);
            copy.name = src.name + "(Clone)";
            foreach (KeyValuePair<object, object> p in map)
                if (p.Key is Component c && !(c is Transform))
                    CopyFields(c, p.Value, c.GetType(), map, 0);
            foreach (GameObject g in Engine.ActiveSubtree(copy))
                foreach (Component c in g.m_comps.ToArray())
                    Engine.Wake(c);
            return (Object)map[original];
        }

        static GameObject CopyTree(Transform t, Dictionary<object, object> map)
        {
            GameObject s = t.gameObject, g = new GameObject(s.name);
            g.m_activeSelf = s.m_activeSelf;
            g.layer = s.layer;
            map[s] = g;
            map[t] = g.transform;
            g.transform.localPosition = t.localPosition;
            g.transform.localRotation = t.localRotation;
            g.transform.localScale = t.localScale;
            foreach (Component c in s.m_comps)
                if (!(c is Transform) && !c.m_destroyed)
                {
                    Component n = g.AddRaw(c.GetType());
                    if (c is Behaviour b)
                        ((Behaviour)n).SetEnabledQuiet(b.enabled);
                    map[c] = n;
                }
            foreach (Transform child in t.m_children)
            {
                GameObject cg = CopyTree(child, map);
                cg.transform.m_parent = g.transform;
                g.transform.m_children.Add(cg.transform);
            }
            return g;
        }

        static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, original.GetType(), new Dictionary<object, object>(), 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Unity serializes public and [SerializeField] fields of scripts; its own (engine) components keep all their state.
        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Namespace == "UnityEngine";
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
                        continue;
                    object v = Value(f.GetValue(from), map, depth, engine);
                    if (v != Skip)
                        f.SetValue(to, v);
                }
            }
        }

        static readonly object Skip = new object();

        static object Value(object v, Dictionary<object, object> map, int depth, bool shallow)
        {
            // A null field comes back null here, whatever its type; Unity's serializer gives a
            // null field of a [Serializable] class a new instance.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
                return v;
            if (v is Object o)
                return map.TryGetValue(o, out object m) ? m : o;
            Type type = v.GetType();
            // Any struct is copied whole here, private and unmarked fields included; Unity copies
            // only the serialized fields of a [Serializable] struct and leaves a struct without
            // that attribute at its default.
            if (shallow || type.IsValueType)
                return v;
            if (depth > 7 || v is Delegate)
                return Skip;
            if (v is Array a)
            {
                Array n = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    n.SetValue(Fix(Value(a.GetValue(i), map, depth + 1, false)), i);
                return n;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)v)
                    n.Add(Fix(Value(e, map, depth + 1, false)));
                return n;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false))
                return Skip;
            object copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, type, map, depth + 1);
            return copy;
        }
        static object Fix(object v) { return v == Skip ? null : v; }
    }
}
