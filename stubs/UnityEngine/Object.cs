// Stand-in for the Unity engine (UnityEngine): Object (Unity's null rule, Destroy, Instantiate), Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        readonly int m_id = Interlocked.Increment(ref s_nextId);
        string m_name;
        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public override int GetHashCode() { return m_id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_destroyed; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return !Alive(a) && !Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj))
                Engine.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        /// <summary>
        /// Here the root of the object's hierarchy is marked, so the whole hierarchy is kept. Unity
        /// acts only on root objects and warns for any other object.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.m_keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static Object Instantiate(Object original) { return Cloner.Clone(original); }
    }

    public class Component : Object
    {
        internal GameObject m_go;
        internal bool m_awoken, m_started;

        public GameObject gameObject { get { return m_go; } }
        public Transform transform { get { return m_go?.transform; } }
        public override string name { get { return m_go != null ? m_go.name : base.name; } set { if (m_go != null) m_go.name = value; else base.name = value; } }
        public T GetComponent<T>() { return m_go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_go.GetComponent(type); }
        public T[] GetComponents<T>() { return m_go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_go.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_go.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_go.SendMessage(methodName, null, options); }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                if (m_go != null && m_awoken && !m_destroyed && m_go.activeInHierarchy)
                    Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
        internal void SetEnabledQuiet(bool value) { m_enabled = value; }
        public bool isActiveAndEnabled { get { return m_enabled && m_go != null && !m_destroyed && m_go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine) { return CoroutineRunner.Start(this, routine); }
        public void StopAllCoroutines() { CoroutineRunner.Stop(this); }

    }
}
