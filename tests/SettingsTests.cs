// The settings tab (UI_MainSetting) and the views it opens: about, feedback, viewing angle, the
// exhibition, the user view with nick and head picture, the password change, and the update download.
using System.IO;
using System.Linq;
using System.Net;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Each path is built by joining strings: Set is "UI/UI_Main/Main/setting", and Pass ends
        /// in a slash so that field names such as "account_input" can be added straight on.
        /// </summary>
        const string UM = "UI/UI_Main/", Main = UM + "Main", Set = Main + "/setting", User = UM + "UserView";
        const string Nick = User + "/button_list/offset/nick_btn/input", Pass = UM + "UpdatePass/FindPass/Input/";


        // Signed in (as user), on the settings tab with the profile reply in.
        static void OpenSettings(string user = "13800138000", string password = "123456")
        {
            App.Start();
            App.Login(user, password);
            // Waits for both the member profile in UI_Main and an update address in Config. Later
            // steps read the username, nick and update URL, and would fail if either reply were
            // still on its way.
            Assert.True(App.RunUntil(() => Game.Find(Main).GetComponent<UI_Main>().m_member != null && Config.updateURL != string.Empty), "no profile/version reply");
            Game.Click(Main, "ClickDisplaySetting");
            Assert.True(App.On(Set));
            Game.Step();
        }

        // A member of its own (registered through the server's API), so the tests that change the
        // nick, head or password leave the seeded member as it is.
        static string NewMember(string password)
        {
            // Next(100000000) gives 0 to 99,999,999, and "D8" pads the result to eight digits. For
            // example, 4321 becomes "00004321", which gives the eleven-digit number "13900004321".
            string phone = "139" + new System.Random().Next(100000000).ToString("D8");
            // The SMS code has to be requested first, because the next line reads it back from
            // App.Server for this phone and the memberRegister model.
            Post("/sms/send.jhtml", "target=" + phone + "&model=memberRegister");
            string code = App.Server.LastSmsCode(phone, "memberRegister");
            // The format uses index {1} twice, so the password is sent as both password and
            // enPassword. The check fails unless the reply contains the success text.
            Assert.Contains("注册成功", Post("/api/register/submit.jhtml", string.Format("username={0}&password={1}&enPassword={1}&captcha={2}", phone, password, code)));
            return phone;
        }

        /// <summary>
        /// The body goes out as given and is not URL-encoded here. Callers pass only phones, digits
        /// and fixed words, which need no escaping.
        /// </summary>
        static string Post(string path, string body)
        {
            using (WebClient w = new WebClient())
            {
                w.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                w.Encoding = System.Text.Encoding.UTF8;
                return w.UploadString(Config.URL + path, body);
            }
        }

        static int Frames(float seconds)
        {
            // Truncating and adding one frame makes the step cover at least the span asked for.
            // With a FrameTime of 0.25, Frames(1) is 4+1=5, Frames(59) is 236+1=237, and
            // Frames(0.1) is 0+1=1.
            return (int)(seconds / Game.FrameTime) + 1;
        }

        [Fact]
        public void SettingsOpenTheirViewsAndSaveAngle()
        {
            OpenSettings();
            // The angle popup is saved as QH_Angle.
            Game.Type(Set + "/btn_list/offset/angle", "270");
            // Typing into the popup must update both the saved preference and Config at once, with
            // no confirm step.
            Assert.Equal("270", PlayerPrefs.GetString("QH_Angle"));
            Assert.Equal("270", Config.m_angle);

            Game.Click(Set, "ClickAbout");
            // The about view replaces Main rather than opening on top of it; its back brings Main
            // back.
            Assert.True(App.On(UM + "About") && !App.On(Main));
            Game.Click(UM + "About", "ClickBack");
            Assert.True(App.On(Main) && !App.On(UM + "About"));

            // The viewing set shows the saved values; yes saves both and copies them into Config.
            Game.Click(Set, "ClickQHView");
            // The viewing set's angle popup starts from the 270 saved above, not from a default.
            Assert.Equal("270", Game.Find(UM + "ViewSet/offset/QH_Angle").GetComponent<UIPopupList>().value);
            Game.Type(UM + "ViewSet/offset/QH_Angle", "180");
            Game.Type(UM + "ViewSet/offset/QH_Dir", "1");
            Game.Click(UM + "ViewSet", "ClickYes");
            Assert.True(App.On(Main) && !App.On(UM + "ViewSet"));
            // The expected values are, in order, angle and direction from PlayerPrefs, then angle
            // and direction from Config.
            Assert.Equal(new[] { "180", "1", "180", "1" }, new[] { PlayerPrefs.GetString("QH_Angle"), PlayerPrefs.GetString("QH_Dir"), Config.m_angle, Config.m_direction });

            Game.Click(Set, "ClickExhib");
            Assert.True(App.On(UM + "Exhibition") && !App.On(Main));
            Game.Click(UM + "Exhibition", "ClickBack");
            Assert.True(App.On(Main));

            // Signed in: the user view with the profile's username and nick; the remote.
            Game.Click(Set, "ClickUser");
            Assert.True(App.On(User) && !App.On(Main));
            Game.Step();
            // These are the seeded member's username and nick, filled in from the profile reply
            // after the extra frame.
            Assert.Equal("13800138000", App.Text(User + "/button_list/offset/userName_btn/name"));
            Assert.Equal("Demo", App.Text(Nick));
            // Going back first shows Main again, so the remote button on the settings tab can be
            // clicked.
            Game.Click(User, "ClickBack");
            Game.Click(Set, "MyRemote");
            Assert.True(App.On(UM + "Remote") && !App.On(Main));
        }

        [Fact]
        public void CheckUpdateOffersNewVersionOrSaysLatest()
        {
            OpenSettings();
            // The version reply leaves canUpdate set, so the first check hands the update URL to
            // the Android side with a 0 argument and shows no prompt.
            Assert.True(Config.canUpdate);
            Game.Click(Set, "ClickCheckUpdate");
            Assert.Contains(App.Log.ToArray(), l => l.Contains("Android activity: UpdateVersion(" + Config.updateURL + ", 0)"));
            Assert.Empty(App.Prompts());
            // The same button, with canUpdate cleared, shows the latest-version prompt instead of
            // calling the Android side.
            Config.canUpdate = false;
            Game.Click(Set, "ClickCheckUpdate");
            Assert.Contains("已是最新版本", App.Prompts());
        }

        [Fact]
        public void SignedOutUserShowsDialogAndRemoteNeedsLogin()
        {
            App.Start();
            // Loading UI_Main without App.Login gives the signed-out state.
            Game.Load("UI_Main");
            Game.Click(Main, "ClickDisplaySetting");
            Game.Click(Set, "MyRemote");
            // The remote refuses with exactly one prompt and opens nothing.
            Assert.Equal(new[] { "请先登录" }, App.Prompts());
            Assert.False(App.On(UM + "Remote"));
            Game.Click(Set, "ClickUser");
            Assert.False(App.On(User));
            // Single() requires exactly one UI_Dialog under UI/Prompt, the one opened by
            // ClickUser.
            UI_Dialog dialog = Game.Find("UI/Prompt").GetComponentsInChildren<UI_Dialog>().Single();
            Assert.Equal("您还未登录，是否返回登录？", dialog.transform.Find("box/content").GetComponent<UILabel>().text);
            // Confirming the dialog leads to the UI_Login scene within two frames.
            dialog.SendMessage("ClickYes");
            Game.Step(Game.FrameTime, 2);
            Assert.Equal("UI_Login", Game.Scene());
        }

        [Fact]
        public void FeedbackRefusesShortAndSendsLong()
        {
            OpenSettings();
            Game.Click(Set, "ClickFankui");
            Assert.True(App.On(UM + "Feedback"));
            Game.Step();
            Game.Type(UM + "Feedback/Top/content", "too short");
            Game.Click(UM + "Feedback", "ClickSend");
            Assert.Equal(new[] { "反馈内容不能少于10个字" }, App.Prompts());
            string text = "Price & quality: 100% great = " + System.Guid.NewGuid();
            Game.Type(UM + "Feedback/Top/content", text);
            Game.Click(UM + "Feedback", "ClickSend");
            Assert.True(App.WaitPrompt("感谢您的反馈"), "no reply");
            Assert.Equal(text, App.Server.Feedback.Last());
            Assert.DoesNotContain("too short", App.Server.Feedback);
            // After a successful send the feedback view closes back to Main.
            Assert.True(App.On(Main) && !App.On(UM + "Feedback"));
        }

        [Fact]
        public void UserViewChangesNickAndUploadsHead()
        {
            // A fresh member is used, so that the nick, head and password changes leave the seeded
            // member untouched.
            string phone = NewMember("abc123");
            OpenSettings(phone, "abc123");
            Game.Click(Set, "ClickUser");
            Game.Step();
            Assert.Equal(phone, App.Text(User + "/button_list/offset/userName_btn/name"));

            // A changed nick is sent and shown in settings.
            Game.Type(Nick, "Holo fan");
            Game.Click(User, "submitNick");
            // Submitting closes the user view at once; the success prompt follows once the reply
            // arrives.
            Assert.True(App.On(Main));
            Assert.True(App.WaitPrompt("修改成功"), "nick not sent");
            Assert.Equal("Holo fan", App.Text(Set + "/userDeatil/offset/Label"));
            // A blank one is put back, an unchanged one sends nothing.
            Game.Click(Set, "ClickUser");
            // Text made only of spaces counts as blank, and the previous nick is put back in the
            // input.
            Game.Type(Nick, "  ");
            Game.Click(User, "submitNick");
            Assert.Equal("Holo fan", App.Text(Nick));
            Game.Click(Set, "ClickUser");
            Game.Click(User, "submitNick");
            // No key in HttpClient's m_registerList contains profile/update at this point. So
            // neither the blank submit nor the unchanged one queued an update, and the first
            // update has already finished.
            Assert.DoesNotContain(HttpClient.Instance().m_registerList.Keys, k => k.Contains("profile/update"));

            // A photo from the Android side shows in the head icon; submit uploads it.
            Game.Click(Set, "ClickUser");
            Game.Click(User, "changeIcon");
            UITexture icon = Game.Find(User + "/button_list/offset/head_btn/icon").GetComponent<UITexture>();
            // The photo comes back from the Android side asynchronously, so the test waits for the
            // texture rather than reading it straight after the click.
            Assert.True(App.RunUntil(() => icon.mainTexture != null, 5), "photo not shown");
            Assert.Equal(256, icon.mainTexture.width);
            UITexture head = Game.Find(Set + "/userDeatil/offset/head").GetComponent<UITexture>();
            // The settings head picture stays empty until the nick is submitted.
            Assert.Null(head.mainTexture);
            Game.Click(User, "submitNick");
            // After submit, the settings head uses the very same texture object as the user view's
            // icon.
            Assert.Same(icon.mainTexture, head.mainTexture);

            // The next start fetches the uploaded head picture.
            OpenSettings(phone, "abc123");
            head = Game.Find(Set + "/userDeatil/offset/head").GetComponent<UITexture>();
            Assert.True(App.RunUntil(() => head.mainTexture != null && head.mainTexture.width == 256), "head not uploaded");
            Assert.Equal("Holo fan", App.Text(Set + "/userDeatil/offset/Label"));
        }

        [Fact]
        public void UpdatePassResetsAndNewPasswordLogsIn()
        {
            string phone = NewMember("abc123");
            OpenSettings(phone, "abc123");
            Game.Click(Set, "ClickUser");
            Game.Click(User, "ClickUpdatePass");
            Assert.True(App.On(UM + "UpdatePass") && !App.On(User));
            Game.Step();
            Game.Type(Pass + "account_input", phone);
            // "new" has only three characters and is refused before any code is sent.
            Game.Type(Pass + "password_input", "new");
            Game.Click(UM + "UpdatePass", "clickSendMessage", Pass + "send_btn");
            Assert.Equal(new[] { "密码不能少于6位" }, App.Prompts());
            Game.Type(Pass + "password_input", "new456");
            Game.Click(UM + "UpdatePass", "clickSendMessage", Pass + "send_btn");
            // The countdown label starting at 60 shows that the server accepted the send.
            Assert.True(App.RunUntil(() => App.Text(Pass + "send_btn/Label") == "倒计时:60"), "no code sent");
            Game.Step(Game.FrameTime, Frames(1));
            // One second (Frames(1)) takes the countdown from 60 down to 59.
            Assert.Equal("倒计时:59", App.Text(Pass + "send_btn/Label"));
            // A wrong code is refused by the server and the view stays.
            Game.Type(Pass + "authcode_input", "0");
            Game.Click(UM + "UpdatePass", "ClickFindPass");
            Assert.True(App.WaitPrompt("验证码错误"), "no refusal");
            Assert.True(App.On(UM + "UpdatePass"));
            // The real code is the last resetPassword SMS that App.Server recorded for this phone.
            Game.Type(Pass + "authcode_input", App.Server.LastSmsCode(phone, "resetPassword"));
            Game.Click(UM + "UpdatePass", "ClickFindPass");
            Assert.True(App.WaitPrompt("密码已重置"), "no reset reply");
            // A successful reset returns to the user view, while the countdown keeps running.
            Assert.True(App.On(User) && !App.On(UM + "UpdatePass"));
            // Frames(1) plus Frames(59) together cover at least 60 seconds, so the countdown has
            // finished and the label shows the get-code text again.
            Game.Step(Game.FrameTime, Frames(59));
            Assert.Equal("获取验证码", App.Text(Pass + "send_btn/Label"));

            // The test ends by starting over and signing in with the new password.
            App.Start();
            App.Login(phone, "new456");
        }

        [Fact]
        public void DownloadFetchesUpdateAndHandsItToInstall()
        {
            OpenSettings();
            GameObject down = PromptManager.Instance().m_DownloadNew;
            UILabel no = down.transform.Find("box/no").GetComponent<UILabel>();
            PromptManager.Instance().AddDownload("ss");
            Assert.True(down.activeSelf);
            // The download dialog opens with an empty bar.
            Assert.Equal(0f, down.transform.Find("box/bar").GetComponent<UISlider>().value);
            // When the download finishes, the "no" label changes to the install text and the bar
            // is full.
            Assert.True(App.RunUntil(() => no.text == "安装"), "not downloaded");
            Assert.Equal(1f, down.transform.Find("box/bar").GetComponent<UISlider>().value);
            string file = Application.dataPath + "/res/Icon/showroom.apk";
            // The file is saved as res/Icon/showroom.apk, and its 275 bytes are checked against
            // the served file's length.
            Assert.Equal(275, new FileInfo(file).Length);
            string install = "Android activity: InstallApk(" + file + ")";
            // The finished download hands the file to InstallApk exactly once.
            Assert.Single(App.Log.ToArray(), l => l.Contains(install));
            // Mask "1": no installs again and stays; mask "0": no closes it.
            Config.mask = "1";
            down.SendMessage("ClickNo");
            Assert.True(down.activeSelf);
            // With mask "1", the "no" button installs a second time and the dialog stays open.
            Assert.Equal(2, App.Log.Count(l => l.Contains(install)));
            Config.mask = "0";
            down.SendMessage("ClickNo");
            Assert.False(down.activeSelf);
        }
    }
}
