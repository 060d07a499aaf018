// The host's part (what Unity's scene files and inspector hold): helpers the scene builders share.
using System.Collections.Generic;
using UnityEngine;

namespace Player.Scenes
{
    public static class B
    {
        static readonly List<GameObject> s_roots = new List<GameObject>();

        // A scene is built under inactive roots, so every script's references are set before its
        // Awake, as Unity loads them; End activates the roots in the order they were made.
        public static void Begin()
        {
            s_roots.Clear();
        }

        public static void End()
        {
            foreach (GameObject r in s_roots)
            {
                r.SetActive(true);
            }
            s_roots.Clear();
        }

        public static GameObject Root(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            s_roots.Add(go);
            return go;
        }

        // The object at path under parent ('/'-separated), made where missing.
        public static GameObject Go(GameObject parent, string path)
        {
            Transform t = parent.transform;
            foreach (string part in path.Split('/'))
            {
                Transform c = t.Find(part);
                if (c == null)
                {
                    c = new GameObject(part).transform;
                    c.SetParent(t, false);
                }
                t = c;
            }
            return t.gameObject;
        }

        public static GameObject Off(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        public static T Add<T>(GameObject parent, string path) where T : Component
        {
            return Go(parent, path).AddComponent<T>();
        }

        public static UILabel Label(GameObject parent, string path, string text = "")
        {
            UILabel l = Add<UILabel>(parent, path);
            l.text = text;
            return l;
        }

        public static UISprite Sprite(GameObject parent, string path, string sprite = "")
        {
            UISprite s = Add<UISprite>(parent, path);
            s.spriteName = sprite;
            return s;
        }

        public static UIInput Input(GameObject parent, string path, string hint = "", bool password = false)
        {
            UIInput i = Add<UIInput>(parent, path);
            i.label = Label(i.gameObject, "Label", hint);
            if (password)
            {
                i.inputType = UIInput.InputType.Password;
            }
            return i;
        }

        // A tapped NGUI button: its UIButtonMessage sends fn (with the button) to target.
        public static GameObject Btn(GameObject parent, string path, GameObject target, string fn)
        {
            UIButtonMessage m = Add<UIButtonMessage>(parent, path);
            m.target = target;
            m.functionName = fn;
            return m.gameObject;
        }

        // A clipped scroll view with its scroll bar at barPath (under the same parent).
        public static UIScrollView Scroll(GameObject parent, string path, string barPath)
        {
            GameObject go = Go(parent, path);
            UIPanel panel = go.AddComponent<UIPanel>();
            panel.clipping = UIDrawCall.Clipping.SoftClip;
            UIScrollView s = go.AddComponent<UIScrollView>();
            s.verticalScrollBar = Add<UIScrollBar>(parent, barPath);
            return s;
        }

        public static UIPopupList Popup(GameObject parent, string path, params string[] items)
        {
            UIPopupList p = Add<UIPopupList>(parent, path);
            foreach (string item in items)
            {
                p.AddItem(item);
            }
            return p;
        }

        // The NGUI root of a scene's interface, with its camera.
        public static GameObject UI(string name)
        {
            GameObject root = Root(name);
            root.AddComponent<UIRoot>();
            GameObject cam = Go(root, "Camera");
            // NGUI's UIRoot makes one UI unit a pixel of its 1920-high screen.
            cam.AddComponent<Camera>().orthographicSize = 960;
            cam.AddComponent<UICamera>();
            return root;
        }

        // ApplicationMain with its sound managers; kept alive from an earlier scene it is not made again.
        public static void AppMain()
        {
            foreach (GameObject g in Host.Roots)
            {
                if (g != null && g.name == "ApplicationMain")
                {
                    return;
                }
            }
            GameObject a = Root("ApplicationMain");
            a.AddComponent<ApplicationMain>();
            a.AddComponent<AudioManager>().m_showClip = new AudioClip { name = "show" };
            a.AddComponent<BtnAudioManager>();
        }

        // A waiting overlay (inactive) as WaitingManager and LoadModelZip use it: Box/icon, Box/Label.
        public static GameObject Waiting(GameObject parent, string name = "Waiting", bool web = false)
        {
            GameObject w = Go(parent, name);
            UISprite icon = Sprite(w, "Box/icon", web ? "web1" : "waiting_1");
            Label(w, "Box/Label");
            if (web)
            {
                w.AddComponent<UI_waitingWeb>().m_currentSprite = icon;
            }
            else
            {
                w.AddComponent<UI_Waiting>().m_currentSprite = icon;
            }
            return Off(w);
        }

        // The phone / password / SMS code form of register, find password and change password:
        // <form>/Input/account_input, password_input, authcode_input, send_btn (sprite) with Label.
        public static void CodeForm(GameObject view, string form, string submitFn)
        {
            Input(view, form + "/Input/account_input", Localization.Get("regsiter_accout_error_1"));
            Input(view, form + "/Input/password_input", Localization.Get("regsiter_accout_error_3"), true);
            Input(view, form + "/Input/authcode_input", Localization.Get("regsiter_accout_error_5"));
            Sprite(view, form + "/Input/send_btn", "send");
            Label(view, form + "/Input/send_btn/Label", Localization.Get("get_authcode"));
            Btn(view, form + "/Input/send_btn", view, "clickSendMessage");
            Btn(view, form + "/submit_btn", view, submitFn);
            Btn(view, form + "/back_btn", view, "ClickBack");
        }

        // PromptManager with its templates (inactive): prompt, two-button dialog, one-button dialog, update download.
        public static PromptManager Prompts(GameObject parent)
        {
            GameObject go = Go(parent, "Prompt");
            PromptManager pm = go.AddComponent<PromptManager>();

            GameObject prompt = Go(go, "PromptTemplate");
            Label(prompt, "text");
            prompt.AddComponent<UIWidget>(); // what UI_Prompt's TweenAlpha fades
            prompt.AddComponent<UI_Prompt>();
            pm.m_PromptObj = Off(prompt);

            GameObject dialog = Go(go, "DialogTemplate");
            Label(dialog, "box/content");
            Btn(dialog, "box/yes", dialog, "ClickYes");
            Btn(dialog, "box/no", dialog, "ClickNo");
            dialog.AddComponent<UI_Dialog>();
            pm.m_DialogObj = Off(dialog);

            GameObject sure = Go(go, "SureTemplate");
            Label(sure, "box/content");
            Btn(sure, "box/yes", sure, "ClickYes");
            sure.AddComponent<UI_SureDialog>();
            pm.m_SingButtonObj = Off(sure);

            GameObject down = Go(go, "DownloadTemplate");
            Label(down, "box/no");
            Btn(down, "box/no", down, "ClickNo");
            UI_Download d = down.AddComponent<UI_Download>();
            d.m_Bar = Add<UISlider>(down, "box/bar");
            d.m_Bar.value = 0f;
            pm.m_DownloadNew = Off(down);
            return pm;
        }
    }
}
