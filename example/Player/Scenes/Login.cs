// The host's part: the scene "UI_Login" (guide, login, register, find password).
using UnityEngine;

namespace Player.Scenes
{
    public static class Login
    {
        public static void Build()
        {
            // B.AppMain returns without building anything when Host.Roots already holds an
            // ApplicationMain, so a login reached from another scene keeps that one; B.UI, like
            // B.Root, leaves the new root inactive.
            B.AppMain();
            GameObject ui = B.UI("UI Root");
            GameObject login = B.Go(ui, "Login");
            GameObject register = B.Go(ui, "Register");
            GameObject find = B.Go(ui, "FindPass");
            // The one waiting overlay is shared: the login, register and find password scripts are
            // each handed this same object below.
            GameObject wait = B.Waiting(ui);
            B.Prompts(ui);

            // The guide shows on the first start only; it then opens the login view.
            GameObject guide = B.Go(ui, "Guide");
            GameObject view = B.Off(B.Go(guide, "view"));
            // The skip button sends ClickSkip to the guide object, where UI_GuideWindows is added,
            // not to the view the button sits in.
            B.Btn(view, "skip_btn", guide, "ClickSkip");
            UI_GuideWindows g = guide.AddComponent<UI_GuideWindows>();
            g.m_appMain = login;
            g.m_guidView = view;

            B.Input(login, "Login/Input/account_input", Localization.Get("regsiter_accout_error_1"));
            B.Input(login, "Login/Input/password_input", Localization.Get("regsiter_accout_error_3"), true);
            B.Btn(login, "Login/Input/display_btn", login, "ClickDisplayPass");
            B.Btn(login, "Login/login_btn", login, "OnClickLogin");
            B.Btn(login, "Login/register_btn", login, "ClickRegister");
            B.Btn(login, "Login/findpass_btn", login, "ClickFindPass");
            // UI_Login is added after its buttons exist, since their UIButtonMessage targets are
            // the login object itself; it is then handed the register and find password views it
            // switches to.
            UI_Login l = login.AddComponent<UI_Login>();
            l.m_waitingObj = wait;
            l.m_registerView = register;
            l.m_findPassView = find;
            // Login, register and find password all end inactive, so among the views only Guide is
            // left active.
            B.Off(login);

            // Register's submit sends ClickRegister to the register object (UI_Register), while
            // the login view's register_btn sends the same name to the login object (UI_Login).
            B.CodeForm(register, "Register", "ClickRegister");
            UI_Register r = register.AddComponent<UI_Register>();
            r.m_loginView = login;
            r.m_Waitingobj = wait;
            B.Off(register);

            B.CodeForm(find, "FindPass", "ClickFindPass");
            UI_FindPass f = find.AddComponent<UI_FindPass>();
            f.m_loginView = login;
            f.m_Waitingobj = wait;
            B.Off(find);
        }
    }
}
