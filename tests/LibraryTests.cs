// The library calls the screens rest on: HttpClient, the downloaders, ResourceManager, timers, waiting
// overlay, prompts, Polar, WindowsManager/WindowsBase and the platform hooks, driven in a started app.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameNet;
using GameSDK;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts the app with App.Start and drives library objects directly, pumping frames
    /// with App.RunUntil or Game.Step where callbacks are delivered from the engine loop, and
    /// waiting in real time with Until where callbacks come on other threads; PolarAndWindowSizes
    /// does its Polar checks before starting the app.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Built on Config.URL; the proxy set up in App.Server sends it to the in-process server.
        /// </summary>
        static readonly string Login = Config.URL + "/api/login/submit.jhtml";
        /// <summary>
        /// The login form body for the member account the server accepts, as the "success" check in
        /// the first test bears out.
        /// </summary>
        const string Cred = "username=13800138000&password=123456";

        /// <summary>
        /// Reads a file as the server serves it, from data/upload under the test output folder, so
        /// downloads can be compared byte for byte.
        /// </summary>
        static byte[] ServerFile(string rel)
        {
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "upload", rel));
        }

        // Real time without frames (thread-pool callbacks only).
        static bool Until(Func<bool> cond, int ms = 5000)
        {
            // SpinUntil polls without advancing the engine loop, so it only sees work done on
            // other threads; anything delivered from the engine loop needs Game.Step or
            // App.RunUntil instead.
            return SpinWait.SpinUntil(cond, ms);
        }

        // The reply HttpClient delivers to a handler registered under key (frames run until it comes).
        static HttpClient.Message Reply(string key, Action request)
        {
            // got is set by the handler; the key must match the one HttpClient delivers under,
            // which for a post carries the body after "?", as the login calls show.
            HttpClient.Message got = null;
            HttpClient.Instance().RegisterEvent(key, m => got = m);
            // The request is made only after registering, so the reply cannot come before its
            // handler is in place.
            request();
            // Frames are run rather than real time waited, since the handler is called from the
            // engine loop.
            Assert.True(App.RunUntil(() => got != null), "no reply for " + key);
            return got;
        }

        // A stand-in proxy answering each request with the next canned reply; keeps the request heads.
        sealed class FakeProxy : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, read back from LocalEndpoint in the
            /// constructor.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// The proxy in force before this one, captured at construction and put back in Dispose
            /// so later code reaches the in-process server again.
            /// </summary>
            readonly IWebProxy old = WebRequest.DefaultWebProxy;
            public readonly List<string> Heads = new List<string>();

            public FakeProxy(params string[] replies)
            {
                listener.Start();
                // Every web request made while this object lives goes to this listener instead of
                // the real host.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                // The thread accepts one connection per canned reply, in order, then ends, so any
                // request beyond the reply count finds no acceptor.
                new Thread(() =>
                {
                    // Errors such as Stop closing the listener while it waits, or a client hanging
                    // up, end the thread silently.
                    try
                    {
                        foreach (string reply in replies)
                        {
                            using (TcpClient c = listener.AcceptTcpClient())
                            using (NetworkStream s = c.GetStream())
                            {
                                StringBuilder head = new StringBuilder();
                                // Reads one byte at a time up to the blank line that ends the
                                // request head; only the head is kept, and no request body is
                                // read.
                                while (!head.ToString().EndsWith("\r\n\r\n"))
                                {
                                    head.Append((char)s.ReadByte());
                                }
                                // Heads is filled on the listener thread and read by the test, so
                                // it is locked here.
                                lock (Heads) Heads.Add(head.ToString());
                                byte[] b = Encoding.ASCII.GetBytes(reply);
                                s.Write(b, 0, b.Length);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// A raw 206 reply with the given Content-Range and a Content-Length equal to the
            /// body's character count, closing the connection after the body.
            /// </summary>
            public static string Partial(string range, string body)
            {
                return "HTTP/1.1 206 Partial Content\r\nContent-Range: bytes " + range + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
            }

            public void Dispose()
            {
                WebRequest.DefaultWebProxy = old;
                listener.Stop();
            }
        }

        // Starts a ranged download through a fake proxy that answers a plain 200, then one whose body
        // is cut short: both must end with -1.
        static void RangeLessAndCutShortEndWithMinusOne(Action<Action<int>> download)
        {
            // First reply: a 200 with no Content-Range. Second: Content-Length is raised from 5 to
            // 10 while only five bytes follow, so the connection closes mid-body. Each loop pass
            // uses up one reply, in order.
            using (new FakeProxy("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello", FakeProxy.Partial("0-9/10", "hello").Replace("Length: 5", "Length: 10")))
            {
                for (int i = 0; i < 2; i++)
                {
                    // size starts at 0 and only the end callback changes it, so any nonzero value
                    // means the download ended; it must then be -1.
                    int size = 0;
                    download(n => size = n);
                    Assert.True(Until(() => size != 0), "no end " + i);
                    Assert.Equal(-1, size);
                }
            }
        }

        [Fact]
        public void HttpClientPostGetKeysCookiesAndOneShotHandlers()
        {
            // A fresh app per test; App.Start also starts the shared server on first use.
            App.Start();
            HttpClient http = HttpClient.Instance();
            int bare = 0;
            // A handler on the bare URL: since a post's reply key carries the body, it must never
            // run.
            http.RegisterEvent(Login, m => bare++);
            // Reply's key is the URL, "?" and the form body, the key under which this post's reply
            // is delivered.
            HttpClient.Message msg = Reply(Login + "?" + Cred, () => http.AsyncHttpPost(Login, Cred));
            Assert.Contains("\"success\"", msg.s_result);
            Assert.Equal(0, bare);
            http.UnRegisterEvent(Login);
            // After login the two stored cookies are named memberId and token; sorting makes the
            // check hold whichever field holds which.
            Assert.Equal(new[] { "memberId", "token" }, new[] { http.m_userName.Name, http.m_passWord.Name }.OrderBy(x => x));

            // The cookies go with the next request: the member's own profile answers.
            string profile = Config.URL + "/api/member/profile/query.jhtml";
            int first = 0, second = 0;
            // Two registrations on one key: only the first handler is called, second never is, and
            // the key is gone after the reply.
            http.RegisterEvent(profile, m => { if (m.s_result.Contains("13800138000")) first++; });
            http.RegisterEvent(profile, m => second++);
            http.AsyncHttpGet(profile);
            Assert.True(App.RunUntil(() => first == 1));
            Assert.False(http.m_registerList.ContainsKey(profile));
            // Unregistered, a second reply goes to nobody.
            http.AsyncHttpGet(profile);
            // An always-false condition just runs frames for one second, giving a stray reply time
            // to arrive.
            App.RunUntil(() => false, 1);
            Assert.Equal(1, first);
            Assert.Equal(0, second);
        }

        [Fact]
        public void HttpUpLoadSendsFieldsAndFilesAndGetFileReadsBytes()
        {
            App.Start();
            HttpClient http = HttpClient.Instance();
            Reply(Login + "?" + Cred, () => http.AsyncHttpPost(Login, Cred));
            // Application.dataPath is the new data folder App.Start made, so the upload file
            // belongs to this run only.
            string dir = Path.Combine(Application.dataPath, "up");
            Directory.CreateDirectory(dir);
            string pic = Path.Combine(dir, "face.png");
            // The cube image with three bytes appended, so the fetched copy matches only if the
            // upload sent every byte unchanged.
            byte[] bytes = ServerFile("cube/cube.png").Concat(new byte[] { 1, 2, 3 }).ToArray();
            File.WriteAllBytes(pic, bytes);

            string answer = null;
            // answer is checked right after the call with no frames run, so HttpUpLoad calls back
            // before returning.
            http.HttpUpLoad(Config.URL + "/api/member/profile/head.jhtml", new[] { pic }, null, s => answer = s);
            Assert.Contains("\"code\":1", answer);
            // Takes the text after "data":" and trims the closing quote and brace to get the
            // stored file's URL; this rests on data being the last key in the reply.
            string url = answer.Split(new[] { "\"data\":\"" }, StringSplitOptions.None)[1].TrimEnd('}', '"');
            Assert.EndsWith(".png", url);
            // AsyncHttpGetFile replies under the URL itself, with s_result "success" and the raw
            // bytes in b_result.
            HttpClient.Message got = Reply(url, () => http.AsyncHttpGetFile(url));
            Assert.Equal("success", got.s_result);
            Assert.Equal(bytes, got.b_result);

            // Form fields with no files; the server keeps feedback text, read back through
            // App.Server.Feedback.
            NameValueCollection form = new NameValueCollection { { "question", "Fields arrive as form parts" }, { "application", "test" } };
            http.HttpUpLoad(Config.URL + "/api/member/feedback/add.jhtml", new string[0], form, s => answer = s);
            Assert.Contains("\"code\":1", answer);
            Assert.Contains("Fields arrive as form parts", App.Server.Feedback);
        }

        [Fact]
        public void RequestDownFileRangesReRequestAbortAndRefusal()
        {
            App.Start();
            HttpClient http = HttpClient.Instance();
            // Served from the in-process server's upload folder.
            string url = Config.URL + "/upload/sound/bell.wav";
            byte[] file = ServerFile("sound/bell.wav");

            // From an offset, gathered in requestData when no read callback is given.
            int size = 0;
            byte[] data = null;
            // Offset 100 with no read callback: the body gathers in requestData, and the size
            // passed to the end callback is the count received, the file length minus 100.
            http.requestDownFile(url, 100, 0, null, (s, n, md5) => { data = s.requestData.ToArray(); size = n; }, null, "m");
            Assert.True(Until(() => data != null));
            Assert.Equal(file.Length - 100, size);
            Assert.Equal(file.Skip(100).ToArray(), data);

            // An answer "bytes 0-0/N" is asked again; only the second answer completes.
            int calls = 0;
            // Two canned replies: first a one-byte range 0-0 of a five-byte file, then the full
            // range 0-4.
            using (FakeProxy proxy = new FakeProxy(FakeProxy.Partial("0-0/5", "h"), FakeProxy.Partial("0-4/5", "hello")))
            {
                data = null;
                // This host is never looked up; the fake proxy answers instead.
                http.requestDownFile("http://www.showroom.example/x.bin", 0, 0, null, (s, n, md5) => { data = s.requestData.ToArray(); size = n; calls++; }, null, "m");
                Assert.True(Until(() => data != null));
                // Waits so a second completion would be counted; calls staying 1 shows the "0-0/5"
                // answer never reached the end callback.
                Thread.Sleep(300);
                Assert.Equal(1, calls);
                Assert.Equal("hello", Encoding.ASCII.GetString(data));
                Assert.Equal(2, proxy.Heads.Count);
                // With begin 0 and end 0, both the first and the repeated request ask
                // bytes=0-1000000000.
                Assert.All(proxy.Heads, h => Assert.Contains("Range: bytes=0-1000000000", h));
            }

            // A plain 200 (no range) and a body cut short both end with -1.
            RangeLessAndCutShortEndWithMinusOne(end => http.requestDownFile("http://www.showroom.example/x.bin", 0, 0, null, (s, n, md5) => end(n), null, "m"));

            // ClearAllRequest while a chunk is being read: the download ends with -1.
            ManualResetEventSlim reading = new ManualResetEventSlim(), cleared = new ManualResetEventSlim();
            size = 0;
            // The read callback holds the download thread inside a chunk until the test has
            // cleared requests; the end callback maps any other result to 1 so only -1 and success
            // differ.
            http.requestDownFile(url, 0, 0, (s, n) => { reading.Set(); cleared.Wait(5000); }, (s, n, md5) => size = n == -1 ? -1 : 1, null, "m");
            Assert.True(reading.Wait(5000));
            // Called while the read is held, so the download meets the clear when it resumes and
            // must end with -1.
            http.ClearAllRequest();
            cleared.Set();
            Assert.True(Until(() => size != 0));
            Assert.Equal(-1, size);

            // A refused request (no such file) reports -1.
            size = 0;
            // The server has no such file, so the request is refused and the end callback gets -1.
            http.requestDownFile(Config.URL + "/upload/none.bin", 0, 0, null, (s, n, md5) => size = n, null, "m");
            Assert.True(Until(() => size != 0));
            Assert.Equal(-1, size);
        }

        [Fact]
        public void FileDownloaderProbesAbortsAndRefuses()
        {
            App.Start();
            string url = Config.URL + "/upload/sound/chime.wav";
            byte[] file = ServerFile("sound/chime.wav");

            // Begin 0 and end 0 asks one byte; the "bytes 0-0/N" answer brings the whole file.
            int size = 0, calls = 0;
            byte[] data = null;
            // Begin 0 and end 0 here too, yet FileDownloader delivers the whole file in one end
            // callback.
            FileDownloader.Request(url, 0, 0, null, (s, n, md5) => { data = s.requestData.ToArray(); size = n; calls++; }, null, "m");
            Assert.True(Until(() => data != null));
            // Extra real-time wait so a second end callback would be counted.
            Thread.Sleep(200);
            Assert.Equal(1, calls);
            Assert.Equal(file, data);

            // Range 0-9 this time; either fake answer still ends with -1.
            RangeLessAndCutShortEndWithMinusOne(end => FileDownloader.Request("http://www.showroom.example/x.bin", 0, 9, null, (s, n, md5) => end(n), null, "m"));

            ManualResetEventSlim reading = new ManualResetEventSlim(), cleared = new ManualResetEventSlim();
            size = 0;
            // A ranged request from 10 to 200, held inside the read callback while
            // FileDownloader.ClearRequests runs.
            FileDownloader.Request(url, 10, 200, (s, n) => { reading.Set(); cleared.Wait(5000); }, (s, n, md5) => size = n == -1 ? -1 : 1, null, "m");
            Assert.True(reading.Wait(5000));
            FileDownloader.ClearRequests();
            cleared.Set();
            Assert.True(Until(() => size != 0));
            Assert.Equal(-1, size);

            size = 0;
            FileDownloader.Request(Config.URL + "/upload/none.bin", 0, 0, null, (s, n, md5) => size = n, null, "m");
            Assert.True(Until(() => size != 0));
            Assert.Equal(-1, size);
        }

        [Fact]
        public void FileDownManagerResumesTempRenamesAndCallsBackOnceInUpdate()
        {
            App.Start();
            string url = Config.URL + "/upload/sound/bell.wav";
            byte[] file = ServerFile("sound/bell.wav");
            // The folder argument "Effect" below picks this subfolder under res of the save path.
            string dir = Path.Combine(ResourceManager.Instance().GetSavePath(), "res", "Effect");
            Directory.CreateDirectory(dir);
            // A partial temp holding the first 150 bytes, as an interrupted download would leave
            // it.
            File.WriteAllBytes(Path.Combine(dir, "bell.wav.temp"), file.Take(150).ToArray());

            int calls = 0;
            FileDownManager fdm = FileDownManager.Instance();
            // Resumes from offset 150; the callback also checks it is handed the URL that was
            // asked for.
            fdm.requestModelDown(url, 150, 1024, "Effect", string.Empty, u => { Assert.Equal(url, u); calls++; });
            // No frames yet: the file is whole and renamed, the sizes known, the callback waits for Update.
            Assert.True(Until(() => File.Exists(Path.Combine(dir, "bell.wav"))));
            Assert.False(File.Exists(Path.Combine(dir, "bell.wav.temp")));
            Assert.Equal(file, File.ReadAllBytes(Path.Combine(dir, "bell.wav")));
            // Both sizes count only bytes fetched in this run: the file length minus the 150
            // already on disk.
            Assert.Equal(file.Length - 150, fdm.getCurrentDownSize(url));
            Assert.Equal(file.Length - 150, fdm.getCurrentLength());
            Assert.Equal(0, calls);
            // The callback runs from the manager's Update, and once it has run the per-URL size is
            // back to 0.
            Game.Step(Game.FrameTime, 3);
            Assert.Equal(1, calls);
            Assert.Equal(0, fdm.getCurrentDownSize(url));

            // A refused download renames nothing and calls nothing.
            string none = Config.URL + "/upload/none.wav";
            // No such file on the server.
            fdm.requestModelDown(none, 0, 1024, "Effect", string.Empty, u => calls++);
            App.RunUntil(() => false, 1);
            Assert.Equal(1, calls);
            Assert.False(File.Exists(Path.Combine(dir, "none.wav")));

            // Downloaded again over the finished file: the new one replaces it and the callback comes.
            File.WriteAllBytes(Path.Combine(dir, "bell.wav"), new byte[] { 1 });
            // The existing bell.wav holds one byte; downloading from 0 overwrites it with the full
            // file.
            fdm.requestModelDown(url, 0, 1024, "Effect", string.Empty, u => calls++);
            Assert.True(App.RunUntil(() => calls == 2, 5));
            Assert.Equal(file, File.ReadAllBytes(Path.Combine(dir, "bell.wav")));
        }

        [Fact]
        public void ResourceManagerPathsTextureAndObjLoads()
        {
            App.Start();
            ResourceManager rm = ResourceManager.Instance();
            // The data path is the save path plus res/, and the save path is Application.dataPath
            // with a trailing slash.
            Assert.Equal(Application.dataPath + "/res/", rm.GetDataPath());
            Assert.Equal(Application.dataPath + "/", rm.GetSavePath());
            // Rests on the Icon and Model folders under res already existing after App.Start.
            File.WriteAllBytes(rm.GetDataPath() + "Icon/a.png", ServerFile("cube/cube.png"));
            // The coroutines below need a live MonoBehaviour to run on; the application manager
            // serves.
            MonoBehaviour host = ApplicationMain.GetManager();

            Texture2D tex = new Texture2D(2, 2);
            // The loaded texture takes the image's width of 16, while the missing path leaves the
            // second texture at its 2x2 size.
            host.StartCoroutine(rm.LoadTextureAsync("Icon/a.png", tex));
            Texture2D none = new Texture2D(2, 2);
            host.StartCoroutine(rm.LoadTextureAsync("Icon/missing.png", none));
            Game.Step(Game.FrameTime, 3);
            Assert.Equal(16, tex.width);
            Assert.Equal(2, none.width);

            // Three vertices and two groups, a and b, each with one triangle; these become the two
            // children checked below.
            File.WriteAllText(rm.GetDataPath() + "Model/m.obj", "v 0 0 0\nv 1 0 0\nv 0 1 0\ng a\nf 1 2 3\ng b\nf 3 2 1\n");
            File.WriteAllBytes(rm.GetDataPath() + "Model/m.png", ServerFile("cube/cube.png"));
            ResourceManager.GameObjectHolder plain = new ResourceManager.GameObjectHolder();
            ResourceManager.GameObjectHolder textured = new ResourceManager.GameObjectHolder();
            ResourceManager.GameObjectHolder missing = new ResourceManager.GameObjectHolder();
            // Without textures the object is named OBJ and left inactive; with a texture it is
            // active and renders with the Custom/Mirror shader and the loaded image; a missing
            // file leaves the holder's obj null.
            host.StartCoroutine(rm.CreateGameObjectAsyncAssetBundle(plain, "Model/m.obj", typeof(GameObject), null));
            host.StartCoroutine(rm.CreateGameObjectAsyncAssetBundle(textured, "Model/m.obj", typeof(GameObject), new[] { "Model/m.png" }));
            host.StartCoroutine(rm.CreateGameObjectAsyncAssetBundle(missing, "Model/x.obj", typeof(GameObject), null));
            Game.Step(Game.FrameTime, 10);

            Assert.Equal("OBJ", plain.obj.name);
            Assert.False(plain.obj.activeSelf);
            Assert.Equal(2, plain.obj.transform.childCount);
            // Each child is scaled by 0.01.
            Assert.Equal(new Vector3(0.01f, 0.01f, 0.01f), plain.obj.transform.GetChild(0).localScale);
            Assert.True(textured.obj.activeSelf);
            Material mat = textured.obj.GetComponentInChildren<MeshRenderer>().material;
            Assert.Equal("Custom/Mirror", mat.shader.name);
            Assert.Equal(16, mat.mainTexture.width);
            Assert.Null(missing.obj);
        }

        [Fact]
        public void ServerTimeTimersAndWaitingManager()
        {
            App.Start();
            ServerTime st = ServerTime.Instance();
            int once = 0, loop = 0, reset = 0;
            TimeCallBack onceCb = null;
            // The one-shot handler unregisters itself during its own call, so it is declared first
            // and then assigned to capture itself.
            onceCb = () => { once++; st.UnRegisterTriggerTime(onceCb); };
            TimeCallBack loopCb = () => loop++;
            TimeCallBack resetCb = () => reset++;
            // Three timers at time 0: one repeating every 0.5 s, a 0.5 s one and a 1 s one.
            st.RegisterTriggerTime(0.5f, true, loopCb);
            st.RegisterTriggerTime(0.5f, resetCb);
            st.RegisterTriggerTime(1f, onceCb);
            Game.Step(0.25f, 1);
            // Restarted at 0.25 s with 0.75 s: it fires at 1.0 s instead of 0.5 s.
            st.RestRegisterTime(0.75f, resetCb);
            // RestRegisterTime reuses the existing entry rather than adding one, so three timers
            // remain.
            Assert.Equal(3, st.m_triggerTimes.Count);
            Game.Step(0.25f, 2);
            // At 0.75 s only the repeating timer has fired, once at 0.5 s.
            Assert.Equal(new[] { 0, 0, 1 }, new[] { once, reset, loop });
            Game.Step(0.25f, 1);
            // At 1.0 s the one-shot, the restarted timer and the repeating timer's second tick all
            // fire.
            Assert.Equal(new[] { 1, 1, 2 }, new[] { once, reset, loop });
            Assert.False(st.IsInTriggerEvent(onceCb));
            // Fired, a one-shot timer is done: it does not fire again on the next frames.
            Game.Step(0.25f, 1);
            Assert.Equal(1, reset);
            st.UnRegisterTriggerTime(resetCb);
            Assert.True(st.IsInTriggerEvent(loopCb));
            // Four frames to 2.25 s: the repeating timer fires at 1.5 and 2.0 s, bringing loop to
            // 4.
            Game.Step(0.25f, 4);
            Assert.Equal(new[] { 1, 1, 4 }, new[] { once, reset, loop });
            st.UnRegisterTriggerTime(loopCb);
            Game.Step(0.25f, 4);
            Assert.Equal(4, loop);
            // With the last registration removed the timer list is empty.
            Assert.Empty(st.m_triggerTimes);

            GameObject wait = Game.Find("UI Root/Waiting");
            WaitingManager wm = WaitingManager.Instance();
            // Shown under key "A" with no timeout, the icon placed at the given position.
            wm.DisplayWaiting(wait, "A", 0f, new Vector3(1, 2, 0));
            Assert.True(wait.activeSelf);
            Assert.Equal(new Vector3(1, 2, 0), wait.transform.Find("Box/icon").position);
            // Hiding under another key leaves the overlay shown.
            wm.HiddenWaiting(wait, "B");
            Assert.True(wait.activeSelf);
            // With a zero timeout, 20 seconds of frames do not hide it.
            Game.Step(1f, 20);
            Assert.True(wait.activeSelf);
            wm.HiddenWaiting(wait, "A");
            Assert.False(wait.activeSelf);
            // An empty key does not show the overlay.
            wm.DisplayWaiting(wait, string.Empty, 1f);
            Assert.False(wait.activeSelf);
            // Key "C" with a 1 s timeout: still shown at 0.75 s, hidden at 1.0 s, and the timer
            // used for that is removed afterwards.
            wm.DisplayWaiting(wait, "C", 1f);
            Game.Step(0.25f, 3);
            Assert.True(wait.activeSelf);
            Game.Step(0.25f, 1);
            Assert.False(wait.activeSelf);
            Assert.False(st.IsInTriggerEvent(wm.HiddenWaiting));
        }

        [Fact]
        public void PromptsRiseFadeAndDialogsAnswer()
        {
            App.Start();
            PromptManager pm = PromptManager.Instance();
            // An empty text makes no prompt.
            pm.AddPrompt(string.Empty);
            Assert.Empty(App.Prompts());
            pm.AddPrompt("hello");
            Assert.Equal(new[] { "hello" }, App.Prompts());
            // The clone sits under UI Root/Prompt, named prompt.
            GameObject p = Game.Find("UI Root/Prompt/prompt");
            Game.Step(0.1f, 5);
            // After 0.5 s the prompt has risen to between 30 and 120 and is part faded; by 1.1 s
            // it is destroyed, so Unity's null check on p is true.
            Assert.InRange(p.transform.localPosition.y, 30f, 120f);
            Assert.InRange(p.GetComponent<UIWidget>().alpha, 0.1f, 0.9f);
            Game.Step(0.1f, 6);
            Assert.Empty(App.Prompts());
            Assert.True(p == null);

            int yes = 0, no = 0;
            // Dialog buttons: yes runs the first action, no the second, and each closes the
            // prompt.
            pm.AddDialog("sure?", () => yes++, () => no++);
            Assert.Equal(new[] { "sure?" }, App.Prompts());
            Game.Find("UI Root/Prompt/prompt/box/yes").SendMessage("OnClick");
            Game.Step();
            Assert.Empty(App.Prompts());
            pm.AddDialog("again?", () => yes++, () => no++);
            Game.Find("UI Root/Prompt/prompt/box/no").SendMessage("OnClick");
            Game.Step();
            Assert.Equal(new[] { 1, 1 }, new[] { yes, no });
            Assert.Empty(App.Prompts());

            int sure = 0;
            // A single-button prompt runs its action only on click, not on the next frame.
            pm.AddSingButton("ok", () => sure++);
            Game.Step();
            Assert.Equal(0, sure);
            Assert.Equal(new[] { "ok" }, App.Prompts());
            Game.Find("UI Root/Prompt/prompt/box/yes").SendMessage("OnClick");
            Game.Step();
            Assert.Equal(1, sure);
            Assert.Empty(App.Prompts());

            // UI_FixPrompt fades its widget out in a second and goes.
            GameObject fix = new GameObject("fix");
            // UI_FixPrompt works on the UIWidget of its object: alpha is about half after 0.5 s
            // and the object is gone by 1.5 s.
            fix.AddComponent<UIWidget>();
            fix.AddComponent<UI_FixPrompt>();
            Game.Step(0.5f, 1);
            Assert.InRange(fix.GetComponent<UIWidget>().alpha, 0.3f, 0.7f);
            Game.Step(0.5f, 2);
            Assert.True(fix == null);
        }

        [Fact]
        public void AddDownloadReplacesAStaleTempAndOffersInstall()
        {
            App.Start();
            PromptManager pm = PromptManager.Instance();
            // Before Config.updateURL is set below, AddDownload leaves the download window hidden.
            pm.AddDownload("ss");
            Assert.False(pm.m_DownloadNew.activeSelf);

            byte[] apk = ServerFile("update/showroom.apk");
            string dir = ResourceManager.Instance().GetSavePath() + "res/Icon/";
            // A 100-byte temp from an earlier try; the finished apk must still equal the whole
            // served file.
            File.WriteAllBytes(dir + "showroom.apk.temp", apk.Take(100).ToArray());
            Config.updateURL = Config.URL + "/upload/update/showroom.apk";
            pm.AddDownload("ss");
            Assert.True(pm.m_DownloadNew.activeSelf);
            // The no button's label changes to the text checked here once the download has
            // finished.
            Assert.True(App.RunUntil(() => App.Text("UI Root/Prompt/download/box/no") == "安装"));
            Assert.Equal(apk, File.ReadAllBytes(dir + "showroom.apk"));
        }

        [Fact]
        public void PolarAndWindowSizes()
        {
            // (1, 0, 0) gives distance 1, vertical angle 90 and horizontal angle 0.
            Polar p = new Polar(new Vector3(1, 0, 0));
            Assert.Equal(new[] { 1f, 90f, 0f }, new[] { p.d, p.v, p.h });
            Vector3 pos = new Vector3(2, -3, 4);
            // Converting to Polar and back recovers the point to within 1e-4.
            Assert.True((new Polar(pos).GetPos() - pos).magnitude < 1e-4f);
            // Lerp goes the short way round the horizontal angle: halfway from 350 to 10 is 0, not
            // 180, while distance and vertical angle take plain midpoints, 2 and 90.
            Polar mid = Polar.Lerp(new Polar(1, 80, 350), new Polar(3, 100, 10), 0.5f);
            Assert.Equal(2f, mid.d, 3);
            Assert.Equal(90f, mid.v, 3);
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(mid.h, 0f)) < 1e-3f);
            // Parse needs at least three comma-separated parts; fewer give null, and a fourth is
            // ignored.
            Assert.Null(Polar.Parse("1,2"));
            Assert.Equal(3f, Polar.Parse("1,2,3,4").h);

            App.Start();
            WindowsManager wm = WindowsManager.getManager();
            // With the 1080x1920 screen the host is set back to below, the scale is 0.5.
            Assert.Equal(0.5f, wm.m_screenScale, 4);
            // The 1080x2160 pixel cover in the adapted camera's 640x960 units.
            Assert.Equal(new Vector2(540, 1080), wm.GetBackSize());
            GameObject win = new GameObject("Win");
            // Built inactive and turned on only after its fields are set, so WindowsBase starts
            // with layer, depth and adapter already in place.
            win.SetActive(false);
            GameObject cam = new GameObject("Camera");
            cam.transform.SetParent(win.transform, false);
            cam.AddComponent<Camera>().orthographicSize = 5;
            cam.AddComponent<UICamera>();
            WindowsBase wb = win.AddComponent<WindowsBase>();
            wb.m_Layer = WindowsLayer.Dialog;
            wb.m_upDepth = 5;
            wb.m_isAdapter = true;
            win.SetActive(true);
            Game.Step();
            // Depth 205 for the Dialog layer with m_upDepth 5; the camera's orthographic size 5
            // becomes 0.5 with adapting on.
            Assert.Equal(205, wb.WinDepth);
            Assert.Equal(0.5f, cam.GetComponent<Camera>().orthographicSize);

            // Made once: a new screen size counts only when asked again.
            Host.SetScreen(2048, 1536);
            try
            {
                // getManager returns the same instance, so the cached scale stays 0.5 until
                // GetScreenScale recomputes it as 1/2.4.
                Assert.Equal(0.5f, WindowsManager.getManager().m_screenScale, 4);
                wm.GetScreenScale();
                Assert.Equal(1f / 2.4f, wm.m_screenScale, 4);
            }
            finally
            {
                // Set back even when an assertion fails, since later tests share the host's
                // screen.
                Host.SetScreen(1080, 1920);
            }
        }

        [Fact]
        public void PlatformVersionFileNetStateAndNotify()
        {
            App.Start();
            // Initialize gives the Android implementation on this host, the same object on each
            // call, parented under the application manager.
            GameApplication app = GameApplication.Initialize();
            Assert.IsType<AndriodApplication>(app);
            Assert.Same(app, GameApplication.Initialize());
            Assert.Same(ApplicationMain.GetManager().transform, app.transform.parent);
            string vf = Application.dataPath + "/Version.tw";
            // With no Version.tw yet, Version is empty and SetVersion creates no file.
            Assert.Equal(string.Empty, app.Version());
            app.SetVersion("9");
            Assert.False(File.Exists(vf));
            // The file holds version, update address and a third field, comma-separated;
            // SetVersion rewrites only the first.
            File.WriteAllText(vf, "1.0.2,http://update.example/,x");
            Assert.Equal("1.0.2", app.Version());
            Assert.Equal("http://update.example/", app.UpdateBagIP());
            app.SetVersion("1.0.3");
            Assert.Equal("1.0.3,http://update.example/,x", File.ReadAllText(vf));

            // "0" shows nothing; "1" twice shows the offline prompt only once.
            app.GetNetState("0");
            Assert.Empty(App.Prompts());
            app.GetNetState("1");
            app.GetNetState("1");
            Assert.Equal(new[] { "网络已离线" }, App.Prompts());
            // Lets the offline prompt fade out before the ping checks.
            Game.Step(0.5f, 3);
            NetworkReachability old = Application.internetReachability;
            try
            {
                // Reachable, two pings show the available prompt once; after reachability turns
                // NotReachable the offline prompt follows and m_NetReliable is false.
                app.PingNet();
                app.PingNet();
                Assert.Equal(new[] { "网络可用" }, App.Prompts());
                Application.internetReachability = NetworkReachability.NotReachable;
                app.PingNet();
                Assert.Equal(new[] { "网络可用", "网络已离线" }, App.Prompts());
                Assert.False(Config.m_NetReliable);
            }
            finally
            {
                // Set back so later tests see the host's own reachability.
                Application.internetReachability = old;
            }

            List<bool> wifi = new List<bool>();
            // wifi records each NetType event's value in order.
            EventDispatcher.AddEventListener<bool>(Events.CommonEvent.NetType, wifi.Add);
            // The request raises true on the next frame and leaves a nonempty wifi name.
            app.RequestNetType();
            Game.Step();
            Assert.Equal(new[] { true }, wifi);
            Assert.NotEqual(string.Empty, Config.m_wifiName);
            // "WIFI:Home" raises true and stores the name lowercased as home; "mobile" raises
            // false.
            app.ResponseNetType("WIFI:Home");
            app.ResponseNetType("mobile");
            Assert.Equal(new[] { true, true, false }, wifi);
            Assert.Equal("home", Config.m_wifiName);

            IosApplication ios = new GameObject("ios").AddComponent<IosApplication>();
            // The time is dash-separated year, month, day, hour and minute: too few parts throw
            // IndexOutOfRangeException and a part that is not a number throws FormatException.
            Assert.True(ios.setLocalNotify(1, "t", "c", "e", "2016-3-11-13-40"));
            Assert.Throws<IndexOutOfRangeException>(() => ios.setLocalNotify(1, "t", "c", "e", "2016-3-11"));
            Assert.Throws<FormatException>(() => ios.setLocalNotify(1, "t", "c", "e", "2016-3-11-13-xx"));
        }
    }
}
