// Shared test setup: one in-process server stand-in (with the hologram device) for the whole run,
// reached through the proxy setting as the app keeps its real URLs; each test starts the app afresh
// through the Player's scene builders and drives it with the engine loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class App
    {
        static Server.Backend s_server;
        public static readonly List<string> Log = new List<string>();

        public static Server.Backend Server
        {
            get
            {
                if (s_server == null)
                {
                    s_server = global::Server.Backend.Start(0, true);
                    WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + s_server.Port);
                    Host.LogMessage += (kind, text) => { lock (Log) Log.Add(kind + ": " + text); };
                }
                return s_server;
            }
        }

        // A first start of the app in a new data folder; guideSeen stores guide_value as ClickSkip does.
        public static string Start(bool guideSeen = true, string dataDir = null)
        {
            _ = Server;
            dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
            Game.Boot(dataDir);
            lock (Log) Log.Clear();
            if (guideSeen)
            {
                PlayerPrefs.SetString("guide_value", "yes");
            }
            Game.Load("UI_Login");
            return dataDir;
        }

        // Signs in through the login view and waits for UI_Main to be built and started.
        public static void Login(string user = "13800138000", string password = "123456")
        {
            Game.Type("UI Root/Login/Login/Input/account_input", user);
            Game.Type("UI Root/Login/Login/Input/password_input", password);
            Game.Click("UI Root/Login", "OnClickLogin");
            Assert.True(Game.RunUntil(() => Game.Scene() == "UI_Main", 10), "UI_Main did not load after login:\n" + string.Join("\n", Log));
            Game.Step(Game.FrameTime, 2);
        }

        public static bool RunUntil(Func<bool> cond, float seconds = 10)
        {
            return Game.RunUntil(cond, seconds);
        }

        // Whether the object at a path is there and active in the hierarchy.
        public static bool On(string path)
        {
            GameObject go = Game.Find(path);
            return go != null && go.activeInHierarchy;
        }

        // The text of a label, input or other widget at a path (null when the path is not there).
        public static string Text(string path)
        {
            GameObject go = Game.Find(path);
            if (go == null) return null;
            UIInput input = go.GetComponent<UIInput>();
            if (input != null) return input.value;
            UILabel label = go.GetComponent<UILabel>();
            return label != null ? label.text : null;
        }

        // The texts of the prompts now shown (PromptManager.AddPrompt's clones named "prompt").
        public static List<string> Prompts()
        {
            List<string> texts = new List<string>();
            foreach (GameObject root in Host.Roots)
            {
                Collect(root.transform, texts);
            }
            return texts;
        }

        static void Collect(Transform t, List<string> texts)
        {
            if (t.gameObject.name == "prompt" && t.gameObject.activeInHierarchy)
            {
                Transform label = t.Find("text") ?? t.Find("box/content");
                if (label != null && label.GetComponent<UILabel>() != null) texts.Add(label.GetComponent<UILabel>().text);
            }
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), texts);
        }

        // Waits until a prompt with this text is shown.
        public static bool WaitPrompt(string text, float seconds = 10)
        {
            return RunUntil(() => Prompts().Contains(text), seconds);
        }
    }
}
