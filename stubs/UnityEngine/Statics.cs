// Stand-in for the Unity engine (UnityEngine): Debug, Time, Screen, Input, KeyCode, Application, PlayerPrefs,
// SceneManager, Resources, the enums and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum KeyCode { None = 0, Escape = 27, A = 97 }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public static class Debug
    {
        public static void Log(object message) { Host.Log("Log", message?.ToString() ?? "Null"); }
        public static void LogWarning(object message) { Host.Log("Warning", message?.ToString() ?? "Null"); }
        public static void LogError(object message) { Host.Log("Error", message?.ToString() ?? "Null"); }
        public static void LogException(Exception e) { Host.Log("Exception", e?.ToString()); }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }
        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size unless the host sets it, while Unity reports the real window or
        /// display size.
        /// </summary>
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
    }

    public static class Input
    {
        internal const KeyCode MouseDown = (KeyCode)(-1), MouseUp = (KeyCode)(-2);
        internal static readonly HashSet<KeyCode> s_next = new HashSet<KeyCode>(), s_now = new HashSet<KeyCode>();
        internal static void BeginFrame()
        {
            s_now.Clear();
            lock (s_next)
            {
                s_now.UnionWith(s_next);
                s_next.Clear();
            }
        }
        public static bool GetKeyDown(KeyCode key) { return s_now.Contains(key); }
        /// <summary>
        /// Only button 0 is ever seen as pressed here, whereas Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_now.Contains(MouseDown); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_now.Contains(MouseUp); }
        /// <summary>
        /// Always 0 in this stub. Unity reads the named axis and throws for an axis that is not set
        /// up.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }
        public static Vector3 mousePosition { get { return Host.MousePosition; } }
    }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, unlike Unity, which reports the platform it actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string dataPath = Directory.GetCurrentDirectory();
        public static string persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate = -1;
        public static void Quit()
        {
            if (Host.QuitRequested)
                return;
            Host.QuitRequested = true;
            Engine.Quit();
        }
    }

    // Kept in "PlayerPrefs.txt" under Application.persistentDataPath: one "key<TAB>value" a line, both escaped;
    // read when first used after persistentDataPath is set (again if it changes), written on each Set.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> s_values = new Dictionary<string, string>();
        static string s_loaded;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_loaded != Application.persistentDataPath)
                {
                    s_loaded = Application.persistentDataPath;
                    s_values.Clear();
                    if (File.Exists(FilePath))
                        foreach (string[] f in File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(f => f.Length == 2))
                            s_values[Uri.UnescapeDataString(f[0])] = Uri.UnescapeDataString(f[1]);
                }
                return s_values;
            }
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
            Save();
        }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
    }

    public static class Resources
    {
        // Text assets from the output's Resources/ folder; prefabs and other engine assets are not there (null).
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset)))
                return null;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, path.Replace('/', Path.DirectorySeparatorChar) + ".*").FirstOrDefault() : null;
            if (file == null)
                return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Done at once here, while Unity's operations finish over later frames.
        /// </summary>
        public bool isDone { get { return true; } }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset(byte[] bytes) { m_bytes = bytes; }
        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string s_active = "";
        public static void LoadScene(string sceneName) { Host.LoadScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene { name = s_active }; }
    }
}
