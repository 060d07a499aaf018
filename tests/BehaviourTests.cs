// The small behaviours the screens attach (movers, tweens, drags, waiting frames, test windows), each
// on objects built here as a scene would hold them, run by the engine loop.
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Builds small objects in code with the screen behaviours attached, runs them through the
    /// engine loop with Game.Step, and checks positions, sprites, tweens and log lines at chosen
    /// times. Make adds all parts while the object is inactive and only then activates it. Drag
    /// feeds mouse input through Host frame by frame. The expected values are traced from fixed
    /// step lengths, so most asserts hold only for the exact step counts shown.
    /// </summary>
    public class BehaviourTests
    {
        // Builds an inactive object, lets the caller add its parts, then activates it (as a scene loads).
        static GameObject Make(string name, System.Action<GameObject> parts)
        {
            // The object starts inactive so the behaviours find their sibling parts already added
            // when activation starts them.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            parts(go);
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Receives the DrageFinished message by name from UI_DragePlugin and counts each call, so
        /// the test can see how many drags finished.
        /// </summary>
        public class Accept : MonoBehaviour
        {
            public int finished;

            void DrageFinished()
            {
                finished++;
            }
        }

        [Fact]
        public void SpringMoveAndMoveAnimations()
        {
            App.Start();
            GameObject go = new GameObject("mover");
            SpringMove sm = SpringMove.Begin(go, new Vector3(10, 0, 0), 10f);
            // After 3 frames the mover is partway to x=10. After 30 more it is exactly there and
            // has disabled itself. A second Begin returns the same component and enables it again
            // rather than adding another.
            Game.Step(Game.FrameTime, 3);
            Assert.InRange(go.transform.position.x, 1f, 9.9f);
            Game.Step(Game.FrameTime, 30);
            Assert.Equal(new Vector3(10, 0, 0), go.transform.position);
            Assert.False(sm.enabled);
            Assert.Same(sm, SpringMove.Begin(go, Vector3.zero, 10f));
            Assert.True(sm.enabled);

            GameObject box = new GameObject("box");
            MoveAnimationManager mam = MoveAnimationManager.Instance();
            // Scaling from 0 to 1 over 1 s: after 0.5 s x lies between 0.55 and 0.99. The second
            // EnterScale must reuse the single TweenScale and end at 2.
            mam.EnterScale(box, Vector3.zero, Vector3.one, 1f);
            Game.Step(0.25f, 2);
            Assert.InRange(box.transform.localScale.x, 0.55f, 0.99f);
            mam.EnterScale(box, Vector3.zero, new Vector3(2, 2, 2), 1f);
            Game.Step(0.25f, 5);
            Assert.Single(box.GetComponents<TweenScale>());
            Assert.Equal(new Vector3(2, 2, 2), box.transform.localScale);

            box.transform.localPosition = new Vector3(5, 5, 0);
            // With a 0.5 s delay the box is still at (5,5,0) after 0.25 s. After 1.75 s in all it
            // has reached (0,100,0), and the tween has one finish handler.
            mam.EnterScrene(box, Vector3.zero, new Vector3(0, 100, 0), 1f, 0.5f);
            Game.Step(0.25f, 1);
            Assert.Equal(new Vector3(5, 5, 0), box.transform.localPosition);
            Game.Step(0.25f, 6);
            Assert.Equal(new Vector3(0, 100, 0), box.transform.localPosition);
            Assert.Single(box.GetComponent<TweenPosition>().onFinished);
        }

        [Fact]
        public void RotatePlayActionNoticeAndScanLine()
        {
            App.Start();
            GameObject spin = new GameObject("spin");
            spin.AddComponent<Rotate360>();
            // Ten steps of 0.1 s are 1 s, and the 60° result shows a turn of 60° per second about
            // y.
            Game.Step(0.1f, 10);
            Assert.Equal(60f, spin.transform.eulerAngles.y, 2);

            Animation anim = null;
            Make("model", go =>
            {
                anim = go.AddComponent<Animation>();
                anim.AddClip(new AnimationClip { length = 1.5f }, "attack1");
                anim.AddClip(new AnimationClip { length = 1f }, "idle");
                go.AddComponent<PlayAction>();
            });
            // The animation is still not playing at 2.9 s but is playing at 3.1 s.
            Game.Step(0.1f, 29);
            Assert.False(anim.isPlaying);
            Game.Step(0.1f, 2);
            Assert.True(anim.isPlaying);
            // On a model part with no animation it does nothing.
            Make("still", go => go.AddComponent<PlayAction>());
            Game.Step(0.1f, 31);
            // An object with no Animation must run past the same time without any exception being
            // logged.
            lock (App.Log) Assert.DoesNotContain(App.Log, l => l.StartsWith("Exception"));

            // A 300-wide notice runs from +250 to -250 in 30 s, again and again.
            GameObject notice = Make("notice", go =>
            {
                go.AddComponent<UILabel>().width = 300;
                go.AddComponent<ScrollNoticePrompt>();
            });
            TweenPosition tp = notice.GetComponent<TweenPosition>();
            Assert.Equal(new[] { 250f, -250f, 30f }, new[] { tp.from.x, tp.to.x, tp.duration });
            Assert.Equal(UITweener.Style.Loop, tp.style);
            // Trace: 15 s is half of the 30 s run, so x is near 0. At 30.5 s the loop has
            // restarted: 250 − 500·0.5/30 ≈ 241.7, inside 200 to 250.
            Game.Step(0.5f, 30);
            Assert.InRange(notice.transform.localPosition.x, -1f, 1f);
            Game.Step(0.5f, 31);
            Assert.InRange(notice.transform.localPosition.x, 200f, 250f);

            GameObject line = Make("line", go =>
            {
                go.AddComponent<UISprite>();
                go.AddComponent<TweenPosition>();
                go.AddComponent<UI_ResizeLine>();
            });
            // The sprite is stretched to the screen width on start. Its y is near 0 at 0.5 s and
            // reaches −Screen.height/2 at 1 s.
            Assert.Equal(Screen.width, line.GetComponent<UISprite>().width);
            Game.Step(0.5f, 1);
            Assert.InRange(line.transform.localPosition.y, -1f, 1f);
            Game.Step(0.5f, 1);
            Assert.Equal(-Screen.height / 2f, line.transform.localPosition.y);
        }

        [Fact]
        public void PullRefreshAndSidePanelDrag()
        {
            App.Start();
            GameObject list = new GameObject("list");
            UI_PullRefreshClick pull = Make("pull", go =>
            {
                UI_PullRefreshClick p = go.AddComponent<UI_PullRefreshClick>();
                p.m_rangleObj = go;
                go.AddComponent<UIWidget>().SetDimensions(200, 100);
                p.m_target = list.transform;
                p.m_dir = UI_PullRefreshClick.DragDir.Vertical;
            }).GetComponent<UI_PullRefreshClick>();
            // One frame runs first so the component has started before it gets press and drag
            // messages. In Vertical mode the drag (10,20) moves only y. In Horizontal mode the
            // same drag adds only x, giving (10,20,0).
            Game.Step();
            pull.SendMessage("OnPress", true);
            pull.SendMessage("OnDrag", new Vector2(10, 20));
            Assert.Equal(new Vector3(0, 20, 0), list.transform.localPosition);
            pull.m_dir = UI_PullRefreshClick.DragDir.Horizontal;
            pull.SendMessage("OnDrag", new Vector2(10, 20));
            Assert.Equal(new Vector3(10, 20, 0), list.transform.localPosition);

            GameObject panel = new GameObject("panel");
            Accept accept = new GameObject("accept").AddComponent<Accept>();
            Make("drag", go =>
            {
                UI_DragePlugin d = go.AddComponent<UI_DragePlugin>();
                d.m_UI = panel;
                d.m_acceptObj = accept.gameObject;
                d.m_dragLeftRect = new Rect(0, 0, 100, 1920);
            });
            // Dragged 400 of 560 to the right from the left strip: it springs fully open.
            Drag(new Vector3(50, 500, 0), 80, 5);
            Assert.Equal(400f, panel.transform.localPosition.x);
            Game.Step(Game.FrameTime, 40);
            Assert.Equal(560f, panel.transform.localPosition.x);
            Assert.Equal(1, accept.finished);
            // A short drag (under half) springs it closed; one starting outside the strip does nothing.
            Drag(new Vector3(50, 500, 0), 20, 5);
            Game.Step(Game.FrameTime, 40);
            Assert.Equal(0f, panel.transform.localPosition.x);
            Drag(new Vector3(300, 500, 0), 80, 5);
            Game.Step(Game.FrameTime, 40);
            Assert.Equal(0f, panel.transform.localPosition.x);
            Assert.Equal(2, accept.finished);
        }

        /// <summary>
        /// One frame for the press, one per move of dx, and one for the release, so each drag spans
        /// steps + 2 frames.
        /// </summary>
        static void Drag(Vector3 start, float dx, int steps)
        {
            Host.MousePosition = start;
            Host.MouseButtonDown();
            Game.Step();
            for (int i = 0; i < steps; i++)
            {
                Host.MousePosition += new Vector3(dx, 0, 0);
                Game.Step();
            }
            Host.MouseButtonUp();
            Game.Step();
        }

        [Fact]
        public void WaitingFramesCycle()
        {
            App.Start();
            UISprite plain = null, web = null;
            Make("wait", go =>
            {
                plain = go.AddComponent<UISprite>();
                go.AddComponent<UI_Waiting>().m_currentSprite = plain;
            });
            Make("webwait", go =>
            {
                web = go.AddComponent<UISprite>();
                go.AddComponent<UI_waitingWeb>().m_currentSprite = web;
            });
            // The plain sprite moves one frame per 0.1 s and wraps from waiting_6 back to
            // waiting_1. The web sprite's names are checked at the same three times.
            Game.Step(0.1f, 1);
            Assert.Equal(new[] { "waiting_2", "web2" }, new[] { plain.spriteName, web.spriteName });
            Game.Step(0.1f, 4);
            Assert.Equal(new[] { "waiting_6", "web1" }, new[] { plain.spriteName, web.spriteName });
            Game.Step(0.1f, 1);
            Assert.Equal(new[] { "waiting_1", "web2" }, new[] { plain.spriteName, web.spriteName });
        }

        [Fact]
        public void TestWindowPostAndDownloadAreRefused()
        {
            App.Start();
            GameObject win = new GameObject("test");
            win.AddComponent<UI_Test>();
            // The callback is registered under the exact URL that ClickPost posts to. The server
            // answers 404, so the error is logged, the registration is dropped and the callback
            // never runs.
            string key = Config.URL + "?username=USERNAME_PLACEHOLDER&password=PASSWORD_PLACEHOLDER";
            int replies = 0;
            HttpClient.Instance().RegisterEvent(key, m => replies++);
            win.SendMessage("ClickPost", win);
            Assert.True(App.RunUntil(() => App.Log.ToArray().Any(l => l.Contains("HttpPostCallBack error") && l.Contains("404"))));
            Assert.False(HttpClient.Instance().m_registerList.ContainsKey(key));
            Assert.Equal(0, replies);

            // The file is not on the server (404): nothing is written.
            win.SendMessage("ClickdownFile");
            // The condition never holds, so this only runs the loop until the limit of 1. That
            // gives the download its reply before the files are checked.
            App.RunUntil(() => false, 1);
            Assert.False(File.Exists("D://xx.temp") || File.Exists("D://xx.obj"));
            // Destroying the window while the download URL is pending must log an abort for it.
            Object.Destroy(win);
            Game.Step();
            Assert.Contains(App.Log.ToArray(), l => l.Contains("abort http://www.modelstore.example/upload/"));
        }

        [Fact]
        public void WebViewTestSetsMarginsAndLogsLoads()
        {
            App.Start();
            // WebViewTest finds an object named UI_Main with a UIRoot of manual height 960. After
            // one frame it has added a WebViewBehavior and logged a line ending in ": 200".
            GameObject main = new GameObject("UI_Main");
            main.AddComponent<UIRoot>().manualHeight = 960;
            GameObject web = new GameObject("web");
            web.AddComponent<WebViewTest>();
            Game.Step();
            Assert.NotNull(web.GetComponent<Valtatra.WebView.WebViewBehavior>());
            Assert.Contains(App.Log.ToArray(), l => l.EndsWith(": 200"));
            // A load-finish message is only logged with its URL, as the last check shows.
            web.SendMessage("onLoadFinish", "http://www.shop.example/");
            Assert.Contains(App.Log.ToArray(), l => l.Contains("call onLoadFinish : http://www.shop.example/"));
        }
    }
}
