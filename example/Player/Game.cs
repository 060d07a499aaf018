// The host's part: starts the app (data folders, scene builders), runs the engine's frames and plays
// the typed commands; Program and the tests both drive it through this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using CYDAVIK_Json;
using SolJSON.Convert;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// All state here is static and shared by every caller. Boot fills Host.Scenes with the names
    /// that Load later passes to Host.LoadScene. Step runs frames without waiting, while Tick, Wait
    /// and RunUntil pace frames against the real clock.
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// One frame is 1/30 s, about 33.3 ms. Tick turns it into milliseconds, and skip divides by
        /// it: "skip 1" runs Round(1 / 0.0333) = 30 frames.
        /// </summary>
        public const float FrameTime = 1f / 30;

        /// <summary>
        /// Each assignable static field of the app's assembly is paired with the value it held when
        /// first read. The list is filled on the first ResetStatics call and replayed on every
        /// later one.
        /// </summary>
        static List<KeyValuePair<FieldInfo, object>> s_statics;
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        /// <summary>
        /// The s_clock time, in milliseconds, at which the next paced frame should start. It begins
        /// at 0.
        /// </summary>
        static double s_next;

        // A fresh start of the app: the engine emptied, the app's own static state (singletons,
        // Config) back to its first values, data and PlayerPrefs under dataDir, the scenes registered.
        public static void Boot(string dataDir)
        {
            Host.Reset();
            // On the first Boot this only records the current static values. Later Boots put those
            // recorded values back.
            ResetStatics();
            string dir = Path.GetFullPath(dataDir);
            foreach (string sub in new[] { "Icon", "Model", "Effect", "Audio" })
            {
                // CreateDirectory also creates any missing parents, and does nothing when the
                // folder already exists, so repeated Boots on the same folder work.
                Directory.CreateDirectory(Path.Combine(dir, "res", sub));
            }
            // On LinuxPlayer ResourceManager saves under dataPath/ and reads dataPath/res/.
            Application.dataPath = dir;
            Application.persistentDataPath = dir;
            Register("UI_Login", Scenes.Login.Build);
            Register("UI_Main", Scenes.Main.Build);
            Register("ModelShow", Scenes.ModelShow.Build);
            Register("VR", Scenes.Viewers.VR);
            Register("LocalAR", Scenes.Viewers.LocalAR);
            Register("AR", Scenes.Viewers.AR);
            Register("QHVideo", Scenes.Viewers.QHVideo);
        }

        static void Register(string name, Action build)
        {
            // Indexer assignment replaces any earlier builder under the same name. Wrapping the
            // builder in B.Begin and B.End keeps its roots inactive until the whole scene is
            // wired.
            Host.Scenes[name] = () =>
            {
                Scenes.B.Begin();
                build();
                Scenes.B.End();
            };
        }

        static void ResetStatics()
        {
            if (s_statics == null)
            {
                s_statics = new List<KeyValuePair<FieldInfo, object>>();
                // Every type of the assembly that declares UI_Login is scanned.
                foreach (Type t in typeof(UI_Login).Assembly.GetTypes())
                {
                    // The remote's Client keeps its UDP listener thread for the process's life.
                    if (t.ContainsGenericParameters || t.Name == "Client")
                    {
                        continue;
                    }
                    try
                    {
                        // DeclaredOnly records each field once, under the type that declares it.
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            // Const fields have no storage to set, and readonly ones are not
                            // reassigned, so only plain static fields are kept.
                            if (!f.IsLiteral && !f.IsInitOnly)
                            {
                                // GetValue can run the type's static constructor. If that
                                // constructor throws, the catch below ends that type's scan, and
                                // any of its fields not yet recorded stay out of the list.
                                s_statics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
                            }
                        }
                    }
                    catch (TypeInitializationException)
                    {
                    }
                }
                return;
            }
            // For reference types, the recorded value is the same object the field still points
            // to. Lists and dictionaries are therefore emptied in place. Arrays report
            // IsFixedSize, so they are not cleared and keep their elements.
            foreach (KeyValuePair<FieldInfo, object> p in s_statics)
            {
                if (p.Value is IList list && !list.IsFixedSize)
                {
                    list.Clear();
                }
                else if (p.Value is IDictionary dict)
                {
                    dict.Clear();
                }
                // Value-type and string fields get their first values back, and reference fields
                // point again at the recorded object.
                p.Key.SetValue(null, p.Value);
            }
        }

        // Loads a scene and runs two frames: the one that builds it and the one that starts it.
        public static void Load(string scene)
        {
            Host.LoadScene(scene);
            Step(FrameTime, 2);
        }

        public static string Scene()
        {
            // This is the name of Unity's active scene, not of the last name given to Load.
            return SceneManager.GetActiveScene().name;
        }

        // Frames of dt game seconds, at once.
        public static void Step(float dt = FrameTime, int frames = 1)
        {
            // No sleeping happens here, so game time advances by dt × frames however little real
            // time passes. A frames value of 0 or less runs no frame.
            for (int i = 0; i < frames; i++)
            {
                Host.Frame(dt);
            }
        }

        // One frame, then a sleep that keeps about 30 frames a second of real time.
        public static void Tick()
        {
            Host.Frame(FrameTime);
            // Normally the deadline moves on by 33.3 ms. It is never set earlier than 100 ms
            // before now, which limits catch-up after a stall. For example, with s_next = 1000 and
            // now = 1500, the new deadline is max(1033.3, 1400) = 1400, so this frame does not
            // sleep, and only about three more frames skip their sleep.
            s_next = Math.Max(s_next + FrameTime * 1000, s_clock.Elapsed.TotalMilliseconds - 100);
            // The cast truncates. A negative result means the frame is late, and then no sleep
            // happens.
            int ms = (int)(s_next - s_clock.Elapsed.TotalMilliseconds);
            if (ms > 0)
            {
                Thread.Sleep(ms);
            }
        }

        public static void Wait(float seconds)
        {
            // The condition never holds, so this runs paced frames for the given seconds.
            RunUntil(() => false, seconds);
        }

        // Real-time frames until cond holds (true) or the seconds have passed (false).
        public static bool RunUntil(Func<bool> cond, float seconds)
        {
            // The deadline is fixed once. The condition is checked before each frame: if it
            // already holds, the method returns true without a frame, and if seconds ≤ 0 and the
            // condition is false, it returns false without a frame.
            double end = s_clock.Elapsed.TotalSeconds + seconds;
            while (!cond())
            {
                if (s_clock.Elapsed.TotalSeconds >= end)
                {
                    return false;
                }
                Tick();
            }
            return true;
        }

        // The object at a path of names from a root ('/'-separated), inactive ones included; null if none.
        public static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            int slash = path.IndexOf('/');
            // The first segment names a root. For "UI Root/AR/back_btn", the root is "UI Root",
            // and "AR/back_btn" is looked up under it.
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject root in Host.Roots)
            {
                // Roots that share the first name are tried in order, and the first one holding
                // the rest of the path wins.
                if (root != null && root.name == first)
                {
                    Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                    if (t != null)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        static GameObject Need(string path)
        {
            GameObject go = Find(path);
            if (go == null)
            {
                // Exec prints this message as its error line.
                throw new ArgumentException("no object " + path);
            }
            return go;
        }

        // Sets an input's value (or picks a popup list's item, or moves a slider).
        public static void Type(string path, string text)
        {
            GameObject go = Need(path);
            UIInput input = go.GetComponent<UIInput>();
            UIPopupList popup = go.GetComponent<UIPopupList>();
            UISlider slider = go.GetComponent<UISlider>();
            // When an object has several of these components, the input wins over the popup, and
            // the popup over the slider.
            if (input != null)
            {
                input.value = text;
            }
            else if (popup != null)
            {
                popup.value = text;
            }
            else if (slider != null)
            {
                slider.value = Num(text);
            }
            else
            {
                throw new ArgumentException(path + " has no UIInput, UIPopupList or UISlider");
            }
        }

        // What the page that opens a viewer hands it (no file of this version does): the model,
        // effect or music (JSON as the server sends it; none clears it) or the remark.
        public static void Hand(string what, string text)
        {
            SwitchSceneManager s = SwitchSceneManager.Instance();
            switch (what)
            {
                case "model":
                    // A null text clears the field. Exec passes null when nothing follows the
                    // kind, so "hand model" alone clears the model.
                    s.m_localModelData = text == null ? null : JsonConverter.ToObject<CYDAVIK_ModelData>(text);
                    break;
                case "effect":
                    s.m_localEffect = text == null ? null : JsonConverter.ToObject<CYDAVIK_Component>(text);
                    break;
                case "audio":
                    s.m_localAudio = text == null ? null : JsonConverter.ToObject<CYDAVIK_Component>(text);
                    break;
                case "remark":
                    // A null remark becomes an empty string rather than null.
                    s.m_remark = text ?? string.Empty;
                    break;
                default:
                    throw new ArgumentException("hand model|effect|audio <json>, or hand remark <text>");
            }
        }

        // A tap on an NGUI button: method sent to the script's object at path, with the object at
        // argPath, or (for a method taking a GameObject) the object itself, as the argument.
        public static void Click(string path, string method, string argPath = null)
        {
            GameObject go = Need(path);
            // The argument is chosen in this order: the object at argPath if one is given,
            // otherwise the clicked object itself if some script method of that name takes one
            // GameObject, otherwise no argument.
            GameObject arg = argPath != null ? Need(argPath) : TakesGameObject(go, method) ? go : null;
            if (arg != null)
            {
                go.SendMessage(method, arg);
            }
            else
            {
                go.SendMessage(method);
            }
        }

        static bool TakesGameObject(GameObject go, string method)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                // Walking the base types up to MonoBehaviour counts inherited methods too,
                // including private ones, which DeclaredOnly reports only on their declaring type.
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        // Any overload with exactly one GameObject parameter is a match.
                        if (m.Name == method && ps.Length == 1 && ps[0].ParameterType == typeof(GameObject))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static void Press(string path, bool down)
        {
            GameObject go = Need(path);
            if (down)
            {
                // The host's mouse state changes before OnPress is sent, so receivers see the
                // button already in its new state.
                Host.MouseButtonDown();
            }
            else
            {
                Host.MouseButtonUp();
            }
            go.SendMessage("OnPress", down, SendMessageOptions.DontRequireReceiver);
        }

        // Moves the pointer by (dx, dy) in a few frames, sending OnDrag with each step.
        public static void Drag(string path, float dx, float dy, int steps = 5)
        {
            GameObject go = Need(path);
            // The move is split evenly: dx = 100 with 5 steps gives 20 per step. With steps = 0,
            // the loop below runs no iterations.
            Vector2 step = new Vector2(dx / steps, dy / steps);
            for (int i = 0; i < steps; i++)
            {
                Host.MousePosition += new Vector3(step.x, step.y, 0);
                go.SendMessage("OnDrag", step, SendMessageOptions.DontRequireReceiver);
                // One frame runs after each step, so handlers see the drag spread over several
                // updates.
                Step();
            }
        }

        // The objects under path (all active roots when none): each active object indented, with
        // its components and their texts.
        public static string Show(string path = null)
        {
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrEmpty(path))
            {
                foreach (GameObject root in Host.Roots)
                {
                    // Inactive roots are left out here. A path that is given explicitly is dumped
                    // even if its object is inactive.
                    if (root != null && root.activeSelf)
                    {
                        Dump(sb, root, 0);
                    }
                }
            }
            else
            {
                Dump(sb, Need(path), 0);
            }
            return sb.ToString();
        }

        static void Dump(StringBuilder sb, GameObject go, int depth)
        {
            sb.Append(' ', depth * 2).Append(go.name);
            if (!go.activeSelf)
            {
                sb.Append(" (inactive)");
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                // Transforms are omitted because every object has one. Null entries are skipped.
                if (c == null || c is Transform)
                {
                    continue;
                }
                sb.Append(" [").Append(c.GetType().Name);
                switch (c)
                {
                    case UILabel l:
                        // Newlines are escaped so each object stays on one output line.
                        sb.Append(" \"").Append(l.text.Replace("\n", "\\n")).Append('"');
                        break;
                    case UIInput i:
                        sb.Append(" \"").Append(i.value).Append('"');
                        break;
                    case UISprite s:
                        sb.Append(' ').Append(s.spriteName);
                        break;
                    case UITexture t:
                        Texture tex = t.mainTexture;
                        sb.Append(tex == null ? " none" : string.Format(" {0}x{1} {2}", tex.width, tex.height, tex.name));
                        break;
                    case UIProgressBar p:
                        // Invariant culture makes the separator a dot, for example "0.50".
                        sb.Append(' ').Append(p.value.ToString("0.00", CultureInfo.InvariantCulture));
                        break;
                    case AudioSource a:
                        sb.Append(' ').Append(a.clip != null ? a.clip.name : "none").Append(a.isPlaying ? " playing" : string.Empty);
                        break;
                    case UIToggle tg:
                        sb.Append(tg.value ? " on" : " off");
                        break;
                    case UIPopupList pl:
                        sb.Append(" \"").Append(pl.value).Append('"');
                        break;
                    case UIButtonMessage b:
                        // Without a target, the message goes to the button's own object, so that
                        // object's name is shown.
                        sb.Append(" -> ").Append(b.target != null ? b.target.name : go.name).Append('.').Append(b.functionName);
                        break;
                }
                sb.Append(']');
            }
            sb.Append('\n');
            foreach (Transform child in go.transform)
            {
                // Inactive children are not listed at all, so the "(inactive)" mark can appear
                // only on the starting object.
                if (child.gameObject.activeSelf)
                {
                    Dump(sb, child.gameObject, depth + 1);
                }
            }
        }

        // Runs one typed command; false for quit. An unknown command or path prints an error line.
        public static bool Exec(string line)
        {
            // Runs of spaces collapse here, and Join later restores single spaces, so an object
            // name containing two spaces in a row cannot be matched.
            string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                return true;
            }
            try
            {
                int n;
                switch (w[0])
                {
                    case "show":
                        Console.Out.Write(Show(Rest(w, 1)));
                        break;
                    case "type":
                        n = PathWords(w, 1);
                        // Take "type UI Root/Login/account_input hello world". PathWords returns 2
                        // unless a longer run of words names an object. The path is then "UI
                        // Root/Login/account_input" and the text is "hello world". A missing text
                        // becomes an empty string.
                        Type(Join(w, 1, n), Rest(w, 1 + n) ?? string.Empty);
                        break;
                    case "click":
                        n = PathWords(w, 1);
                        Click(Join(w, 1, n), w[1 + n], Rest(w, 2 + n));
                        break;
                    case "press":
                        n = PathWords(w, 1);
                        // bool.Parse accepts "true" or "false" in any case.
                        Press(Join(w, 1, n), bool.Parse(w[1 + n]));
                        break;
                    case "drag":
                        n = PathWords(w, 1);
                        Drag(Join(w, 1, n), Num(w[1 + n]), Num(w[2 + n]));
                        break;
                    case "hand":
                        Hand(w[1], Rest(w, 2));
                        break;
                    case "load":
                        Load(w[1]);
                        break;
                    case "key":
                        // The key name is matched without regard to case, so "escape" works.
                        Host.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                        break;
                    case "wait":
                        Wait(Num(w[1]));
                        break;
                    case "skip":
                        // The seconds are rounded to whole frames: 0.5 gives 15 frames.
                        Step(FrameTime, (int)Math.Round(Num(w[1]) / FrameTime));
                        break;
                    case "scene":
                        Console.Out.WriteLine(Scene());
                        break;
                    case "quit":
                        return false;
                    default:
                        Console.Out.WriteLine("error: unknown command " + w[0]);
                        break;
                }
            }
            catch (Exception e)
            {
                // A word read past the end of w throws IndexOutOfRangeException, which is reported
                // as a missing argument. Anything a command did before throwing stays done.
                Console.Out.WriteLine("error: " + (e is IndexOutOfRangeException ? "missing argument" : e.Message));
            }
            return true;
        }

        static float Num(string s)
        {
            // Invariant culture makes "0.5" parse the same under every locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // How many words from start make the path (names may hold spaces, as "UI Root"): at least
        // up to the first word with a '/', then the longest run that names an object.
        static int PathWords(string[] w, int start)
        {
            int least = 1;
            // The path reaches at least as far as the first word that contains a '/'.
            while (start + least <= w.Length && !w[start + least - 1].Contains("/"))
            {
                least++;
            }
            // When no word holds a '/', the minimum falls back to a single word.
            if (start + least > w.Length)
            {
                least = 1;
            }
            // Longer runs are tried first, down to least + 1, and the first run that Find resolves
            // is the path. This costs one Find per word tried.
            for (int n = w.Length - start; n > least; n--)
            {
                if (Find(Join(w, start, n)) != null)
                {
                    return n;
                }
            }
            return least;
        }

        static string Join(string[] w, int start, int count)
        {
            return string.Join(" ", w, start, count);
        }

        static string Rest(string[] w, int start)
        {
            // This returns null when no words remain, which callers treat as "no argument".
            return start < w.Length ? Join(w, start, w.Length - start) : null;
        }
    }
}
