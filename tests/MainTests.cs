// UI_Main: the profile and version requests at start, the tabs, and the signed-out dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MainTests
    {
        const string M = "UI/UI_Main/Main";


        // Signs the seeded member in beside the app, gives it a head picture and returns its nick.
        static string SetHead()
        {
            // A separate client with its own cookie container and no proxy. The session cookie
            // from the login request is sent again with the head upload and the profile query.
            System.Net.Http.HttpClient h = new System.Net.Http.HttpClient(new HttpClientHandler { UseProxy = false, CookieContainer = new CookieContainer() });
            string url = "http://127.0.0.1:" + App.Server.Port;
            h.PostAsync(url + "/api/login/submit.jhtml", new FormUrlEncodedContent(new Dictionary<string, string> { { "username", "13800138000" }, { "password", "123456" } })).Wait();
            MultipartFormDataContent form = new MultipartFormDataContent();
            // Uploads the cube picture from the test output folder under the file name head.png.
            form.Add(new ByteArrayContent(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data/upload/cube/cube.png"))), "file", "head.png");
            h.PostAsync(url + "/api/member/profile/head.jhtml", form).Wait();
            string profile = h.GetStringAsync(url + "/api/member/profile/query.jhtml").Result;
            // Reads data.nick from the profile JSON, so the test can compare the label to whatever
            // nick the server holds.
            return JsonDocument.Parse(profile).RootElement.GetProperty("data").GetProperty("nick").GetString();
        }

        [Fact]
        public void ProfileVersionAndTabs()
        {
            // Runs before App.Start, so the app's profile request already finds the uploaded head.
            string nick = SetHead();
            App.Start();
            App.Login();
            UITexture head = Game.Find(M + "/setting/userDeatil/offset/head").GetComponent<UITexture>();
            // Waits for both the head texture and the update URL, since each arrives with a
            // different reply.
            Assert.True(App.RunUntil(() => head.mainTexture != null && Config.updateURL != string.Empty), "no head or version");
            Assert.Equal(nick, App.Text(M + "/setting/userDeatil/offset/Label"));
            // The loaded texture is 16 wide while the widget keeps its width of 100.
            Assert.Equal(16, head.mainTexture.width);
            Assert.Equal(100, head.width);
            // Version 2 with mask "0": an update is noted but nothing opens.
            Assert.Equal("http://www.showroom.example/upload/update/showroom.apk", Config.updateURL);
            Assert.True(Config.canUpdate);
            Assert.Equal(2, Config.nowVersion);
            Assert.Equal("0", Config.mask);
            Assert.Null(Game.Find("UI/Prompt/download"));

            string page = M + "/Top/scrollView/page";
            // After sign-in the model page shows the public web list, not the member's own list.
            Assert.True(App.On(page + "/PublicModel") && !App.On(page + "/Model"));
            Game.Click(M, "ClickDisplaySetting");
            // The settings tab hides the page, the switch button and the AR button.
            Assert.True(App.On(M + "/setting") && !App.On(page) && !App.On(M + "/Top/Title/switchBtn") && !App.On(M + "/Top/ar_btn"));
            Assert.Equal("设置", App.Text(M + "/Top/Title/name"));
            Game.Click(M, "ClickDisplayQHList");
            Assert.True(App.On(M + "/Top/scrollView/QH") && !App.On(M + "/setting"));
            Assert.Equal(string.Empty, App.Text(M + "/Top/Title/name"));
            Game.Click(M, "ClickDisplayModel");
            Assert.True(App.On(page + "/PublicModel") && !App.On(M + "/Top/scrollView/QH") && App.On(M + "/Top/Title/switchBtn") && App.On(M + "/Top/ar_btn"));
            // A tap on a tab chooses it; the model tab brings back the one chosen.
            Game.Exec("click " + M + "/Top/Title/switchBtn/my_btn OnClick");
            Assert.True(App.On(page + "/Model") && !App.On(page + "/PublicModel"));
            Game.Click(M, "ClickDisplaySetting");
            // Switching to settings and back again keeps the Model choice.
            Game.Click(M, "ClickDisplayModel");
            Assert.True(App.On(page + "/Model") && !App.On(page + "/PublicModel"));
            Game.Exec("click " + M + "/Top/Title/switchBtn/web_btn OnClick");
            Assert.True(App.On(page + "/PublicModel") && !App.On(page + "/Model"));
        }

        [Fact]
        public void OnlyNewerVersionWithMask1OpensDownload()
        {
            try
            {
                // Version 1 with mask "1": no update is flagged and no download view opens.
                App.Server.SetVersion(1, "1");
                App.Start();
                App.Login();
                Assert.True(App.RunUntil(() => Config.mask == "1"), "no version reply");
                // Steps three frames after the reply, so a view opened on that reply would already
                // be there.
                Game.Step(Game.FrameTime, 3);
                Assert.False(Config.canUpdate);
                Assert.Null(Game.Find("UI/Prompt/download"));

                // Version 3 with mask "1": the download view opens and takes the place of the
                // public page.
                App.Server.SetVersion(3, "1");
                App.Start();
                App.Login();
                Assert.True(App.RunUntil(() => App.On("UI/Prompt/download")), "download view not opened");
                Assert.True(Config.canUpdate);
                Assert.Equal(3, Config.nowVersion);
                Assert.False(App.On(M + "/Top/scrollView/page/PublicModel"));
                // Let the update's download end before the next test boots the app again.
                Assert.True(App.RunUntil(() => App.Text("UI/Prompt/download/box/no") == "安装", 5), "download did not end");
            }
            finally
            {
                // Puts back version 2 and mask "0", the values ProfileVersionAndTabs expects.
                App.Server.SetVersion(2, "0");
            }
        }

        [Fact]
        public void SignedOutListsAskToLogin()
        {
            App.Start();
            App.Login();
            // Keeps UI_Main loaded but sets the manager's login flag to false, so the tabs behave
            // as if signed out.
            ApplicationMain.GetManager().m_islogin = false;
            string text = "您还未登录，是否返回登录？";
            Game.Click(M, "ClickDisplayQHList");
            // Exactly one prompt is expected, and the tab's content stays hidden.
            Assert.Equal(new[] { text }, App.Prompts());
            Assert.False(App.On(M + "/Top/scrollView/QH"));
            Game.Click("UI/Prompt/prompt", "ClickNo");
            // One step lets the closed prompt go away before the list is read again.
            Game.Step();
            Assert.Empty(App.Prompts());
            Assert.Equal("UI_Main", Game.Scene());

            Game.Click(M, "ClickModelView");
            Assert.Equal(new[] { text }, App.Prompts());
            Assert.False(App.On(M + "/Top/scrollView/page/Model"));
            Game.Click("UI/Prompt/prompt", "ClickYes");
            // Two frames let the scene change to UI_Login finish.
            Game.Step(Game.FrameTime, 2);
            Assert.Equal("UI_Login", Game.Scene());
            Assert.True(App.On("UI Root/Login"));
        }
    }
}
