// The account jobs from the program's start: guide, login, register, find password, session and logout.
using System.Linq;
using System.Net;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the account screens through clicks, typed input and stepped frames, then checks
    /// prompts, scenes, login state and the cookies kept in PlayerPrefs. Members come either from
    /// the app's own register form or from NewMember, which posts straight to the server with the
    /// SMS code the server reports. Tests that need a second start keep the directory App.Start
    /// returns and pass it back, so the first run's saved settings are read again.
    /// </summary>
    public class AccountTests
    {
        const string LoginView = "UI Root/Login";
        /// <summary>
        /// The send button's label during a countdown is this prefix followed by the seconds left,
        /// so 60 seconds reads as CountDown + 60.
        /// </summary>
        static readonly string CountDown = Localization.Get("count_down") + ":";

        static bool Active(string path)
        {
            return Game.Find(path).activeInHierarchy;
        }

        /// <summary>
        /// Builds an 11-digit number: "139" plus the random value zero-padded to 8 digits. For
        /// example, Next giving 4217 yields "13900004217".
        /// </summary>
        static string NewNumber()
        {
            return "139" + new System.Random().Next(100000000).ToString("D8");
        }

        // A member made on the server directly (not through the app), password abcdef.
        static string NewMember()
        {
            // The number is first sent an SMS for the memberRegister model, then registered with
            // the code the server reports for it. The member therefore exists before the app runs,
            // with password abcdef.
            string n = NewNumber();
            Server.Backend server = App.Server; // sets the proxy on first use
            using (WebClient w = new WebClient())
            {
                w.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                w.UploadString(Config.URL + "/sms/send.jhtml", "target=" + n + "&model=memberRegister");
                w.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                w.UploadString(Config.URL + "/api/register/submit.jhtml", "username=" + n + "&password=abcdef&enPassword=abcdef&captcha=" + server.LastSmsCode(n, "memberRegister"));
            }
            return n;
        }

        // Opens a view of the login scene (register or find password) from the login view.
        static void Open(string method)
        {
            Game.Click(LoginView, method);
            // Four frames of 0.1 s let the opened view become active before the caller checks it.
            Game.Step(0.1f, 4);
        }

        // Types number and password in a code form (Register or FindPass) and asks for a code.
        static void AskCode(string form, string number, string password)
        {
            string input = "UI Root/" + form + "/" + form + "/Input/";
            Game.Type(input + "account_input", number);
            Game.Type(input + "password_input", password);
            Game.Click("UI Root/" + form, "clickSendMessage");
            // The label reading 60 proves the code request was accepted. On failure the whole
            // App.Log is shown to explain why.
            Assert.True(App.RunUntil(() => App.Text(input + "send_btn/Label") == CountDown + 60), "no countdown:\n" + string.Join("\n", App.Log));
        }

        static void AssertCookiesSaved()
        {
            // A saved session is two cookies in PlayerPrefs slots 1 and 2. The names must be
            // memberId and token, and both values must be non-empty.
            Assert.Equal("memberId", PlayerPrefs.GetString("cookieName_1"));
            Assert.Equal("token", PlayerPrefs.GetString("cookieName_2"));
            Assert.NotEqual("", PlayerPrefs.GetString("cookieValue_1"));
            Assert.NotEqual("", PlayerPrefs.GetString("cookieValue_2"));
        }

        [Fact]
        public void GuideShowsOnTheFirstStartOnly()
        {
            // The guide shows only because this start's settings hold no guide_value. Skipping the
            // guide stores "yes", and the second start with the same directory finds it and goes
            // straight to the login view.
            string dir = App.Start(false);
            Assert.True(Active("UI Root/Guide/view"));
            Assert.False(Active(LoginView));
            Game.Click("UI Root/Guide/view/skip_btn", "OnClick");
            Assert.Equal("yes", PlayerPrefs.GetString("guide_value"));
            Assert.False(Active("UI Root/Guide"));
            Assert.True(Active(LoginView));

            App.Start(false, dir);
            Assert.False(Active("UI Root/Guide"));
            Assert.True(Active(LoginView));
        }

        [Fact]
        public void LoginChecksInputThenSignsIn()
        {
            App.Start();
            string input = LoginView + "/Login/Input/";
            // Each pair breaks one check in turn: empty number, an 11-digit number that is
            // refused, empty password, then a 5-character password. They must give error prompts 1
            // to 4 in that order, with no request registered and no waiting view.
            string[][] bad = { new[] { "", "123456" }, new[] { "12345678901", "123456" }, new[] { "13800138000", "" }, new[] { "13800138000", "12345" } };
            foreach (string[] b in bad)
            {
                Game.Type(input + "account_input", b[0]);
                Game.Type(input + "password_input", b[1]);
                Game.Click(LoginView, "OnClickLogin");
            }
            Assert.Equal(new[] { "regsiter_accout_error_1", "regsiter_accout_error_2", "regsiter_accout_error_3", "regsiter_accout_error_4" }
                .Select(Localization.Get), App.Prompts());
            Assert.Empty(HttpClient.Instance().m_registerList);
            Assert.False(Active("UI Root/Waiting"));

            // A wrong password: the server's refusal, still on the login view, nothing saved.
            Game.Type(input + "password_input", "654321");
            Game.Click(LoginView, "OnClickLogin");
            Assert.True(App.WaitPrompt("用户名或密码错误"));
            Assert.Equal("UI_Login", Game.Scene());
            Assert.True(Active(LoginView));
            Assert.Equal("", PlayerPrefs.GetString("cookieValue_1"));
            Assert.False(ApplicationMain.GetManager().m_islogin);

            // App.Login completes the sign-in, after which both cookies must be stored and the
            // manager marked logged in.
            App.Login();
            AssertCookiesSaved();
            Assert.True(ApplicationMain.GetManager().m_islogin);
        }

        [Fact]
        public void DisplayPassSwitchesMasking()
        {
            App.Start();
            string pass = LoginView + "/Login/Input/password_input";
            Game.Type(pass, "abc123");
            UIInput input = Game.Find(pass).GetComponent<UIInput>();
            // Each click toggles the input type. While masked, the label shows one x per
            // character, so "abc123" appears as "xxxxxx".
            Game.Click(LoginView, "ClickDisplayPass");
            Assert.Equal(UIInput.InputType.Standard, input.inputType);
            Assert.Equal("abc123", input.label.text);
            Game.Click(LoginView, "ClickDisplayPass");
            Assert.Equal(UIInput.InputType.Password, input.inputType);
            Assert.Equal("xxxxxx", input.label.text);
        }

        [Fact]
        public void RegisterCountsDownThenSignsIn()
        {
            App.Start();
            Open("ClickRegister");
            Assert.True(Active("UI Root/Register"));
            Assert.False(Active(LoginView));
            // The password carries & = + % so that it must survive form encoding on register and
            // again on login.
            string n = NewNumber(), pass = "p&ss=w+rd%1";
            AskCode("Register", n, pass);
            string code = App.Server.LastSmsCode(n, "memberRegister");
            Assert.NotNull(code);

            // Once a second, from 60 down, then the button comes back.
            string label = "UI Root/Register/Register/Input/send_btn/Label";
            // Trace: the label starts at 60. After 0.5 s it is still 60, and after 1 s it reads
            // 59. A further 116 half-second steps (58 s) bring it to 1. Two more steps (1 s)
            // restore the get-code text.
            Game.Step(0.5f);
            Assert.Equal(CountDown + 60, App.Text(label));
            Game.Step(0.5f);
            Assert.Equal(CountDown + 59, App.Text(label));
            Game.Step(0.5f, 116);
            Assert.Equal(CountDown + 1, App.Text(label));
            Game.Step(0.5f, 2);
            Assert.Equal(Localization.Get("get_authcode"), App.Text(label));

            string codeInput = "UI Root/Register/Register/Input/authcode_input";
            // Picks a code that is certain to differ from the real one, so the server must refuse
            // it and the scene stays on UI_Login.
            Game.Type(codeInput, code == "000000" ? "111111" : "000000");
            Game.Click("UI Root/Register", "ClickRegister");
            Assert.True(App.WaitPrompt("验证码错误"));
            Assert.Equal("UI_Login", Game.Scene());

            Game.Type(codeInput, code);
            Game.Click("UI Root/Register", "ClickRegister");
            Assert.True(App.RunUntil(() => Game.Scene() == "UI_Main"));
            AssertCookiesSaved();
            // The password as typed, & = + % included, signs in on the next start.
            App.Start();
            App.Login(n, pass);
        }

        [Fact]
        public void FindPassResetsThenNewPasswordLogsIn()
        {
            // The member is made before the app starts, so the find-password form acts on an
            // existing account.
            string n = NewMember();
            App.Start();
            Open("ClickFindPass");
            Assert.True(Active("UI Root/FindPass"));
            // The new password goes into the form's password field and, like the register test's,
            // holds & = + % to test its encoding.
            AskCode("FindPass", n, "new&pass=1+2%");
            string code = App.Server.LastSmsCode(n, "findPassword");
            Assert.NotNull(code);
            Game.Type("UI Root/FindPass/FindPass/Input/authcode_input", code);
            Game.Click("UI Root/FindPass", "ClickFindPass");
            Assert.True(App.WaitPrompt("密码已重置"));
            Assert.True(Active(LoginView));
            Assert.False(Active("UI Root/FindPass"));
            App.Login(n, "new&pass=1+2%");
        }

        [Fact]
        public void SavedSessionSignsInUntilLogout()
        {
            string n = NewMember();
            // The directory is kept so that later starts read the cookies this login saves.
            string dir = App.Start();
            App.Login(n, "abcdef");

            // The next start goes on to UI_Main, and the profile request is answered for this member.
            App.Start(true, dir);
            Assert.True(App.RunUntil(() => Game.Scene() == "UI_Main"));
            Assert.True(ApplicationMain.GetManager().m_islogin);
            // The user view is filled only after the profile arrives in m_member, so the name
            // check waits for it first.
            UI_Main main = Game.Find("UI/UI_Main/Main").GetComponent<UI_Main>();
            Assert.True(App.RunUntil(() => main.m_member != null), "no profile:\n" + string.Join("\n", App.Log));
            Game.Click("UI/UI_Main/Main", "ClickDisplaySetting");
            Game.Click("UI/UI_Main/Main/setting", "ClickUser");
            Game.Step(0.1f, 4);
            Assert.Equal(n, App.Text("UI/UI_Main/UserView/button_list/offset/userName_btn/name"));

            Game.Click("UI/UI_Main/UserView", "ClickExit");
            // Three frames let the exit switch back to the login scene.
            Game.Step(Game.FrameTime, 3);
            Assert.Equal("UI_Login", Game.Scene());
            Assert.True(Active(LoginView));
            Assert.False(ApplicationMain.GetManager().m_islogin);
            // Logout must clear the name, value, path and domain of both cookie slots, not only
            // the values.
            foreach (string k in new[] { "cookieName_", "cookieValue_", "cookiePath_", "cookieDomain_" })
            {
                Assert.Equal("", PlayerPrefs.GetString(k + "1"));
                Assert.Equal("", PlayerPrefs.GetString(k + "2"));
            }

            // With the cookies gone, a start from the same directory stays on the login view
            // instead of going on to UI_Main.
            App.Start(true, dir);
            Game.Step(Game.FrameTime, 3);
            Assert.Equal("UI_Login", Game.Scene());
            Assert.True(Active(LoginView));
        }
    }
}
