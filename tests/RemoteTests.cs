// The remote control: the device panel and search, connecting, commands, the joystick and
// hologram swipes, against the device stand-in on 127.0.0.150. Run inside a loopback-only namespace.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RemoteTests
    {
        /// <summary>
        /// Row is the device's row in the panel's grid, named by its address. F is one frame, used
        /// with Game.Step.
        /// </summary>
        const string Main = "UI/UI_Main/Main", R = "UI/UI_Main/Remote", Row = R + "/shezhi/scroll/Grid/127.0.0.150";
        const string Hq = Main + "/Top/scrollView/QH/person", QhRow = Hq + "/QHList/UIGride/201", Thumb = R + "/joystick/thumb";
        const float F = Game.FrameTime;

        // The search sends to .100-.210 beside the host name's first IPv4 address that is not loopback (else its
        // loopback one): only loopback may get it.
        static void Loopback()
        {
            IPAddress[] ip = Dns.GetHostAddresses(Dns.GetHostName()).Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToArray();
            // Fails with a setup hint before anything is sent if any IPv4 address of the host is
            // not loopback.
            Assert.True(ip.Length > 0 && ip.All(IPAddress.IsLoopback), "The remote's search would send to " + string.Join(", ", ip) + "'s network (.100-.210): "
                + "run the tests inside unshare -n sh -c 'ip link set lo up && ...', where the host name gives 127.x only");
        }

        // Signed in (again: the saved session signs in at start), the remote view opened from settings.
        static string Open(string again = null)
        {
            // With again set, the earlier data directory is reused and login is skipped.
            string dir = App.Start(dataDir: again);
            if (again == null)
            {
                App.Login();
            }
            // Allows up to 10 seconds because with a saved session the app reaches UI_Main by
            // itself.
            Assert.True(App.RunUntil(() => Game.Find(Main) != null, 10), "UI_Main did not load");
            Game.Step(F, 2);
            // A non-empty "username" preference shows that the profile reply has been stored.
            Assert.True(App.RunUntil(() => PlayerPrefs.GetString("username", "") != ""), "no profile");
            Game.Click(Main, "ClickDisplaySetting");
            Game.Step();
            Game.Click(Main + "/setting", "MyRemote");
            Game.Step();
            return dir;
        }

        // Opens the device panel and searches with the button of target until the device's row is there.
        static void Search(string target = R, string btn = R + "/search/search_btn")
        {
            // The loopback check comes first because searching sends packets.
            Loopback();
            Game.Click(R, "ClickShezhi");
            Game.Step(F, 2);
            Game.Click(target, "Search", btn);
            // Allows 5 seconds for the device's reply to add its row.
            Assert.True(App.RunUntil(() => Game.Find(Row) != null, 5), "the device did not answer the search");
        }

        static void Connect()
        {
            Search();
            Game.Click(R, "ClickSwitch", Row + "/state");
            // The state sprite reads "open" straight after the click, without a frame step.
            Assert.Equal("open", Sprite(Row + "/state"));
        }

        static string Sprite(string path)
        {
            return Game.Find(path).GetComponent<UISprite>().spriteName;
        }

        // The commands the device got since the n-th, waiting until there are count of them.
        static List<string> Sent(int n, int count, float wait = 3)
        {
            // Counts only commands after index n that start with the account and polls up to wait
            // seconds. The RunUntil result is ignored, so a shorter list is returned and the
            // caller's assertion catches the shortfall. For example, Sent(n, 2, 0.5f) waits half a
            // second for a second command that Assert.Single expects never to come.
            App.RunUntil(() => App.Server.DeviceCommands.Skip(n).Count(c => c.StartsWith("13800138000:")) >= count, wait);
            return App.Server.DeviceCommands.Skip(n).Where(c => c.StartsWith("13800138000:")).ToList();
        }

        // The search rings now shown (active copies of the ring sprite).
        static int Rings()
        {
            Transform t = Game.Find(R + "/search").transform;
            // Counts active children of the search object that carry a UISprite.
            return Enumerable.Range(0, t.childCount).Count(i => t.GetChild(i).gameObject.activeSelf && t.GetChild(i).GetComponent<UISprite>() != null);
        }

        [Fact]
        public void ShezhiOpensPanelOnWifiOnly()
        {
            Open();
            // Sets a non-WiFi network type, so the panel refuses to open.
            AndroidJavaObject.NetType = "4g:x";
            try
            {
                Game.Click(R, "ClickShezhi");
                Assert.True(App.WaitPrompt("请先连接WIFI", 2));
                Assert.False(Game.Find(R + "/shezhi").activeSelf);
            }
            finally
            {
                // Restores the WiFi value, so later steps and tests can open the panel.
                AndroidJavaObject.NetType = "wifi:HoloNet";
            }
            Game.Click(R, "ClickShezhi");
            Game.Step();
            Assert.True(Game.Find(R + "/shezhi").activeSelf);
        }

        [Fact]
        public void WifiAnswerRestartsSearchRingOnce()
        {
            Open();
            Loopback();
            // Starts the search from the main remote view, without the panel.
            Game.Click(R, "Search", R + "/search/search_btn");
            Game.Step(F, 3);
            Assert.Equal(1, Rings());
            Game.Click(R, "ClickShezhi");
            Game.Step(F, 2);
            // Opening the panel during the search still shows one ring, not a second one.
            Assert.Equal(1, Rings());
            // Hidden, the ring stops; the panel opened again during the search starts it again.
            Game.Click(R, "Back");
            // Hides the remote view for 40 frames and then opens it again. No ring shows until the
            // panel opens.
            Game.Step(F, 40);
            Game.Click(Main + "/setting", "MyRemote");
            Game.Step();
            Assert.Equal(0, Rings());
            Game.Click(R, "ClickShezhi");
            Game.Step(F, 2);
            Assert.Equal(1, Rings());
            // After 100 more frames the search has ended and its button is back.
            Game.Step(F, 100);
            Assert.True(Game.Find(R + "/search/search_btn").activeSelf);
        }

        /// <summary>
        /// Runs once with each of the two search buttons, each with its own percent label.
        /// </summary>
        [Theory]
        [InlineData(R, R + "/search/search_btn", R + "/search/percent")]
        [InlineData(R + "/shezhi/center/search", R + "/shezhi/center/search_btn", R + "/shezhi/center/percent")]
        public void SearchFindsDevice(string target, string btn, string percent)
        {
            Open();
            Loopback();
            Game.Click(R, "ClickShezhi");
            Game.Step(F, 2);
            Assert.Null(Game.Find(Row));
            Game.Click(target, "Search", btn);
            // The button hides as soon as the search starts.
            Assert.False(Game.Find(btn).activeSelf);
            Game.Step(F, 5);
            string p = App.Text(percent);
            Game.Step(F, 5);
            // After 5 frames the percent reads "N%" with N between 0 and 20, and it has changed 5
            // frames later.
            Assert.Matches(@"^\d+%$", p);
            Assert.InRange(int.Parse(p.TrimEnd('%')), 0, 20);
            Assert.NotEqual(p, App.Text(percent));
            Assert.True(App.RunUntil(() => Game.Find(Row) != null, 5), "no device row");
            Assert.Equal("Hologram-150", App.Text(Row + "/label"));
            Assert.Equal("发现设备：1台", App.Text(R + "/shezhi/center/num"));
            // The device got a search command that starts with "quanxi:127." and ends with the
            // account.
            Assert.Contains(App.Server.DeviceCommands, c => c.StartsWith("quanxi:127.") && c.EndsWith(":13800138000"));
            // After 120 frames the search is over: the button shows again and the percent is
            // cleared.
            Game.Step(F, 120);
            Assert.True(Game.Find(btn).activeSelf);
            Assert.Equal("", App.Text(percent));
        }

        [Fact]
        public void SwitchConnectsAndNextStartReselects()
        {
            string dir = Open();
            Connect();
            Assert.True(App.WaitPrompt("遥控已连接!", 2));
            Assert.Equal("y_link", Sprite(R + "/Title/flag"));
            Assert.Equal("已连接", App.Text(R + "/Title/name"));
            Assert.Equal("Hologram-150", App.Text(R + "/Title/desc"));
            Assert.Equal("已连接", App.Text(R + "/search/hint"));
            Game.Click(R, "ClickSwitch", Row + "/state");
            Assert.True(App.WaitPrompt("遥控已断开!", 2));
            Assert.Equal("close2", Sprite(Row + "/state"));
            Assert.Equal("y_break", Sprite(R + "/Title/flag"));
            Assert.Equal("未连接", App.Text(R + "/Title/name"));
            Assert.Equal("", App.Text(R + "/Title/desc"));
            // The next start asks the saved device and selects it when it answers.
            int n = App.Server.DeviceCommands.Count;
            Open(dir);
            Assert.True(App.RunUntil(() => App.Text(R + "/Title/name") == "已连接", 5), "the saved device was not selected");
            Assert.Equal("open", Sprite(Row + "/state"));
            Assert.Equal("y_link", Sprite(R + "/Title/flag"));
            Assert.Equal("Hologram-150", App.Text(R + "/Title/desc"));
            Assert.Contains(App.Server.DeviceCommands.Skip(n), c => c.StartsWith("quanxi:127."));
            Game.Wait(0.3f);
        }

        [Fact]
        public void ButtonsSendOncePerSecond()
        {
            Open();
            int n = App.Server.DeviceCommands.Count;
            // Before connecting, a button press shows no hint label.
            Game.Click(R, "ClickButton", R + "/buttons/0");
            Assert.Null(Game.Find(R + "/hint/Label(Clone)"));
            Connect();
            // Steps 31 frames before each press that is meant to send. Button 1, pressed right
            // after button 0, is missing from the expected commands.
            Game.Step(F, 31);
            Game.Click(R, "ClickButton", R + "/buttons/0");
            Assert.Equal("上一个", App.Text(R + "/hint/Label(Clone)"));
            Game.Click(R, "ClickButton", R + "/buttons/1");
            Game.Step(F, 31);
            // Buttons 4 and 5 swap: pressing one hides it and shows the other.
            Game.Click(R, "ClickButton", R + "/buttons/4");
            Assert.False(Game.Find(R + "/buttons/4").activeSelf);
            Assert.True(Game.Find(R + "/buttons/5").activeSelf);
            Game.Step(F, 31);
            Game.Click(R, "ClickButton", R + "/buttons/5");
            Assert.True(Game.Find(R + "/buttons/4").activeSelf);
            // Each command has the form account:button:360:0.
            Assert.Equal(new[] { "13800138000:0:360:0", "13800138000:4:360:0", "13800138000:5:360:0" }, Sent(n, 3));
        }

        [Fact]
        public void SliderAndJoystickSend()
        {
            Open();
            Connect();
            int n = App.Server.DeviceCommands.Count;
            Game.Step(F, 5);
            // The slider set to 0.25 sends "scale0.5".
            Game.Exec("type " + R + "/Title/slider 0.25");
            // (270, 360) from the centre: the knob stops at the 105 radius, at (63, 84).
            Host.MousePosition = new Vector3(Screen.width * 0.75f, Screen.height * 0.6875f, 0);
            Game.Press(Thumb, true);
            Game.Step(F, 2);
            // (270, 360) is 450 long, and 105 / 450 ≈ 0.233, which gives 270 × 0.233 = 63 and 360
            // × 0.233 = 84.
            Assert.True(Vector3.Distance(new Vector3(63, 84, 0), Game.Find(Thumb).transform.localPosition) < 0.01f);
            Game.Press(Thumb, false);
            Assert.Equal(Vector3.zero, Game.Find(Thumb).transform.localPosition);
            // The pair "-3.15,-4.2" equals the knob offset (63, 84) times -0.05. It comes between
            // "10" on press and "11" on release.
            Assert.Equal(new[] { "scale0.5", "10", "-3.15,-4.2", "11" }, Sent(n, 4).Select(c => c.Split(':')[1]));
        }

        static void Swipe(float dx, float dy)
        {
            // Presses at (100, 900), drags the hologram row by (dx, dy) and releases.
            Host.MousePosition = new Vector3(100, 900, 0);
            Game.Press(QhRow, true);
            Game.Drag(QhRow, dx, dy);
            Game.Press(QhRow, false);
        }

        [Fact]
        public void SwipeSendsHologramWhenConnected()
        {
            Open();
            Connect();
            int n = App.Server.DeviceCommands.Count;
            Game.Click(R, "Back");
            Game.Click(Main, "ClickDisplayQHList");
            Assert.True(App.RunUntil(() => Game.Find(QhRow) != null, 5), "no hologram rows");
            Game.Step(F, 2);
            // A horizontal swipe of 150 sends one command and shows a success prompt.
            Swipe(150, 0);
            Assert.True(App.WaitPrompt("发送成功", 2));
            Assert.Equal(new[] { "13800138000:1201:360:0:1" }, Sent(n, 1));
            Swipe(150, 100);
            Swipe(80, 0);
            // Disconnected from the remote view, a swipe only says so.
            Game.Click(Hq, "clickRemote");
            Game.Click(R, "ClickShezhi");
            Game.Step(F, 2);
            Game.Click(R, "ClickSwitch", Row + "/state");
            Game.Click(R, "Back");
            // Waits 31 frames after disconnecting before the next swipe.
            Game.Step(F, 31);
            Swipe(150, 0);
            Assert.True(App.WaitPrompt("遥控器未连接!", 2));
            Assert.Single(Sent(n, 2, 0.5f));
        }

        [Fact]
        public void BackAndQuitClosesSocket()
        {
            Open();
            Game.Click(R, "Back");
            Game.Step();
            // Back hides the remote view and shows the main panel again.
            Assert.False(Game.Find(R).activeSelf);
            Assert.True(Game.Find(Main).activeSelf);
            Game.Click(Main + "/setting", "MyRemote");
            Game.Step();
            // The listener's port 7789 (1E6D) is open until the app quits.
            Func<bool> open = () => File.ReadAllText("/proc/net/udp").Contains(":1E6D ");
            Assert.True(App.RunUntil(open, 2), "the remote's listener is not open");
            // Quitting must run OnApplicationQuit, which is expected to close the listener within
            // two seconds.
            Application.Quit();
            Assert.True(App.RunUntil(() => !open(), 2), "OnApplicationQuit left the listener open");
        }
    }
}
