// Stand-in for the Unity engine (UnityEngine): the host-facing frame loop (Host) and the engine's inner bookkeeping
// (lifecycle messages, destroys, scene loads).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static event Action<string, string> LogMessage;
        public static bool QuitRequested { get; internal set; }
        public static Vector3 MousePosition { get; set; }
        public static IList<GameObject> Roots { get { return Engine.objects.Where(g => !g.m_destroyed && g.transform.m_parent == null).ToList(); } }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
        public static void KeyDown(KeyCode key) { lock (Input.s_next) Input.s_next.Add(key); }
        public static void MouseButtonDown() { lock (Input.s_next) Input.s_next.Add(Input.MouseDown); }
        public static void MouseButtonUp() { lock (Input.s_next) Input.s_next.Add(Input.MouseUp); }
        public static void LoadScene(string name) { Engine.pendingScene = name; }
        public static void Post(Action action) { lock (Engine.posted) Engine.posted.Add(action); }
        public static void UnitySendMessage(string objectName, string method, string arg)
        {
            Post(() =>
            {
                GameObject go = GameObject.Find(objectName);
                if (go != null)
                    go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
                else
                    Debug.LogWarning("UnitySendMessage: no object " + objectName);
            });
        }

        static readonly object s_logLock = new object();
        internal static void Log(string kind, string text)
        {
            lock (s_logLock)
            {
                Console.Out.WriteLine("[" + kind + "] " + text);
                LogMessage?.Invoke(kind, text);
            }
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            Action[] posted;
            lock (Engine.posted)
            {
                posted = Engine.posted.ToArray();
                Engine.posted.Clear();
            }
            foreach (Action a in posted)
                Engine.Guard(a);
            MonoBehaviour[] all = Engine.behaviours.ToArray();
            foreach (MonoBehaviour b in all)
                if (!b.m_started && b.m_awoken && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    Engine.Call(b, "Start");
                }
            // This loop sends only Start and Update; it sends no FixedUpdate or LateUpdate, which
            // Unity also calls on scripts.
            foreach (MonoBehaviour b in all)
                if (b.m_started && b.isActiveAndEnabled)
                    Engine.Call(b, "Update");
            CoroutineRunner.Run(false);
            CoroutineRunner.Run(true);
            foreach (KeyValuePair<Object, float> d in Engine.destroyQueue.ToArray())
                if (d.Value <= Time.time)
                {
                    Engine.destroyQueue.Remove(d);
                    Engine.DestroyNow(d.Key);
                }
            if (Engine.pendingScene != null)
            {
                string name = Engine.pendingScene;
                Engine.pendingScene = null;
                // Roots are destroyed and the active scene name is set before the lookup, so an
                // unregistered name still empties the scene; Unity leaves the current scene in
                // place when a name can't be loaded.
                foreach (GameObject go in Roots)
                    if (!go.m_keep)
                        Engine.DestroyNow(go);
                SceneManagement.SceneManager.s_active = name;
                if (Scenes.TryGetValue(name, out Action build))
                    Engine.Guard(build);
                else
                    Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered with the host");
            }
            Input.s_now.Clear();
        }

        public static void Reset()
        {
            foreach (GameObject go in Roots)
                Engine.DestroyNow(go);
            Engine.objects.Clear();
            Engine.behaviours.Clear();
            Engine.coroutines.Clear();
            Engine.destroyQueue.Clear();
            lock (Engine.posted)
                Engine.posted.Clear();
            lock (Input.s_next)
                Input.s_next.Clear();
            Input.s_now.Clear();
            Engine.pendingScene = null;
            SceneManagement.SceneManager.s_active = "";
            QuitRequested = false;
            MousePosition = Vector3.zero;
            Time.Reset();
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Action> posted = new List<Action>();
        internal static string pendingScene;
        static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();

        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Every method of that name with 0 or 1 parameter, the most derived first (private ones too).
        static MethodInfo[] Methods(Type type, string name)
        {
            (Type, string) key = (type, name);
            lock (s_methods)
            {
                if (!s_methods.TryGetValue(key, out MethodInfo[] found))
                {
                    List<MethodInfo> list = new List<MethodInfo>();
                    for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                        foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (m.Name == name && m.GetParameters().Length <= 1 && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                                list.Add(m);
                    s_methods[key] = found = list.ToArray();
                }
                return found;
            }
        }
        internal static bool Call(Component c, string name) { return Call(c, name, null, false); }
        // Calls the method as Unity's messages do: an IEnumerator result runs as a coroutine, an exception is logged.
        internal static bool Call(Component c, string name, object arg, bool withArg)
        {
            MethodInfo[] ms = Methods(c.GetType(), name);
            MethodInfo m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && withArg && Fits(x.GetParameters()[0].ParameterType, arg))
                ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null)
                return false;
            try
            {
                object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb)
                    mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
        static bool Fits(Type t, object arg) { return arg == null ? !t.IsValueType : t.IsInstanceOfType(arg); }

        // Awake then OnEnable, once, when the component's object is active in the hierarchy.
        internal static void Wake(Component c)
        {
            if (c.m_awoken || c.m_destroyed)
                return;
            c.m_awoken = true;
            if (c is MonoBehaviour mb)
            {
                Call(mb, "Awake");
                if (mb.enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
                    Call(mb, "OnEnable");
            }
        }

        internal static List<GameObject> ActiveSubtree(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            Walk(go.transform, t => { if (t.gameObject.activeInHierarchy) list.Add(t.gameObject); });
            return list;
        }
        static void Walk(Transform t, Action<Transform> a)
        {
            a(t);
            foreach (Transform c in t.m_children.ToArray())
                Walk(c, a);
        }

        // After SetActive or SetParent: wakes/enables what became active, disables what became inactive.
        internal static void ActivationChanged(GameObject go, List<GameObject> wasActive)
        {
            List<GameObject> now = ActiveSubtree(go);
            foreach (GameObject g in now)
                if (!wasActive.Contains(g))
                    foreach (Component c in g.m_comps.ToArray())
                    {
                        if (!c.m_awoken)
                            Wake(c);
                        else if (c is MonoBehaviour mb && mb.enabled && !c.m_destroyed && g.activeInHierarchy)
                            Call(mb, "OnEnable");
                    }
            foreach (GameObject g in wasActive)
                if (!now.Contains(g))
                    foreach (Component c in g.m_comps.ToArray())
                        if (c is MonoBehaviour mb && mb.m_awoken && !c.m_destroyed)
                        {
                            CoroutineRunner.Stop(mb);
                            if (mb.enabled)
                                Call(mb, "OnDisable");
                        }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
                return;
            if (obj is GameObject go)
            {
                List<Transform> all = new List<Transform>();
                Walk(go.transform, all.Add);
                foreach (Transform t in all)
                    foreach (Component c in t.gameObject.m_comps.ToArray())
                        if (c is MonoBehaviour mb && mb.m_awoken && mb.enabled && !mb.m_destroyed && t.gameObject.activeInHierarchy)
                            Call(mb, "OnDisable");
                foreach (Transform t in all)
                    foreach (Component c in t.gameObject.m_comps.ToArray())
                        Remove(c);
                foreach (Transform t in all)
                {
                    t.gameObject.m_destroyed = true;
                    objects.Remove(t.gameObject);
                }
                go.transform.m_parent?.m_children.Remove(go.transform);
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb && mb.m_awoken && mb.enabled && mb.gameObject.activeInHierarchy)
                    Call(mb, "OnDisable");
                Remove(comp);
                comp.gameObject.m_comps.Remove(comp);
            }
            else
                obj.m_destroyed = true;
        }
        static void Remove(Component c)
        {
            if (c.m_destroyed)
                return;
            if (c is MonoBehaviour mb)
            {
                CoroutineRunner.Stop(mb);
                if (mb.m_awoken)
                    Call(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.m_destroyed = true;
        }

        internal static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.m_destroyed && b.m_awoken)
                    Call(b, "OnApplicationQuit");
        }
    }
}
