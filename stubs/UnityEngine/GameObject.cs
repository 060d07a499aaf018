// Stand-in for the Unity engine (UnityEngine): GameObject, a real hierarchy with components and activation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_comps = new List<Component>();
        internal bool m_activeSelf = true, m_keep;
        readonly Transform m_tr;

        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_tr = new Transform();
            m_tr.m_go = this;
            m_comps.Add(m_tr);
            Engine.objects.Add(this);
        }

        public Transform transform { get { return m_tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy { get { return m_activeSelf && (m_tr.m_parent == null || m_tr.m_parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
                return;
            List<GameObject> was = Engine.ActiveSubtree(this);
            m_activeSelf = value;
            Engine.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = AddRaw(type);
            if (activeInHierarchy)
                Engine.Wake(c);
            return c;
        }
        internal Component AddRaw(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_go = this;
            m_comps.Add(c);
            if (c is MonoBehaviour mb)
                Engine.behaviours.Add(mb);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_comps)
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(list, false, true);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
        {
            if (!selfOnly && !includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in m_comps)
                if (!c.m_destroyed && c is T t)
                    list.Add(t);
            if (!selfOnly)
                foreach (Transform child in m_tr.m_children)
                    child.gameObject.Collect(list, includeInactive, false);
        }
        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too in this stub; Unity's GetComponentInParent without
            // includeInactive returns only components on active objects.
            for (Transform t = m_tr; t != null; t = t.m_parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy && !m_destroyed)
                foreach (Component c in m_comps.ToArray())
                    if (c is MonoBehaviour mb && !c.m_destroyed)
                        received |= Engine.Call(mb, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.m_destroyed || go.name != parts[0] || !go.activeInHierarchy || (fromRoot && go.m_tr.m_parent != null))
                    continue;
                if (parts.Length == 1)
                    return go;
                Transform t = go.m_tr.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            return null;
        }
    }
}
