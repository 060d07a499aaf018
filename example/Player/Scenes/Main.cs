// The host's part: the scene "UI_Main" (catalogue, holograms, settings and every view they switch to).
using UnityEngine;

namespace Player.Scenes
{
    public static class Main
    {
        public static void Build()
        {
            B.AppMain();
            // The root "UI" is the view UI_Main keeps between scenes (m_ui_MainView); its UI_Main
            // child holds the main view "Main" and, beside it, the views Main switches to.
            GameObject ui = B.UI("UI");
            // Every view is made under top before any script is added, so the references handed
            // between views below point to objects that already exist.
            GameObject top = B.Go(ui, "UI_Main");
            GameObject main = B.Go(top, "Main");
            GameObject user = B.Go(top, "UserView");
            GameObject pass = B.Go(top, "UpdatePass");
            GameObject about = B.Go(top, "About");
            GameObject feedback = B.Go(top, "Feedback");
            GameObject viewSet = B.Go(top, "ViewSet");
            GameObject exhib = B.Go(top, "Exhibition");
            GameObject webQh = B.Go(top, "WebQH");
            GameObject remote = B.Go(top, "Remote");
            GameObject editor = B.Go(top, "Editor");
            GameObject chooseModel = B.Go(top, "ChooseModel");
            GameObject chooseMusic = B.Go(top, "ChooseMusic");
            GameObject chooseEffect = B.Go(top, "ChooseEffect");
            // Two overlays: wait uses UI_Waiting with the waiting_1 icon, and webWait uses
            // UI_waitingWeb with web1 and serves the web pages and UI_Main's m_backWaitObj.
            GameObject wait = B.Waiting(top);
            GameObject webWait = B.Waiting(top, "WebWaiting", true);
            B.Prompts(ui);

            // These four scripts are added early because other views are wired to them before
            // their own objects are filled in: um by the hologram lists and user view, ed by the
            // lists and view settings, rm by the slider callback.
            UI_Main um = main.AddComponent<UI_Main>();
            UI_UserViewWIndows uv = user.AddComponent<UI_UserViewWIndows>();
            UI_EditorView ed = editor.AddComponent<UI_EditorView>();
            UI_Remote rm = remote.AddComponent<UI_Remote>();
            // Both web pages get UI_WebPublicModel and UI_ExbitionHall; only WebQH's hall is kept
            // (for the model and hologram lists), and Exhibition's UI_WebPublicModel is looked up
            // later for the settings.
            UI_ExbitionHall webQhWin = Web(webQh, main, webWait, UI_WebPublicModel.WebType.AR_Model);
            Web(exhib, main, webWait, UI_WebPublicModel.WebType.VR_Exhibition);

            // Main: top bar, menu, title tabs.
            B.Btn(main, "Top/ar_btn", main, "ClickAR");
            // This vr_btn object is what UI_Main receives as ar_btn_object.
            GameObject vr = B.Btn(main, "Top/vr_btn", main, "ClickVR");
            // The remote button carries UI_ClickRemote, holding the remote and main objects,
            // instead of a UIButtonMessage.
            UI_ClickRemote cr = B.Add<UI_ClickRemote>(main, "Top/remote_btn");
            cr.m_RemoteObj = remote;
            cr.m_MainObj = main;
            Menu(main, "qh_btn", "ClickDisplayQHList");
            Menu(main, "model_btn", "ClickDisplayModel");
            Menu(main, "self_btn", "ClickDisplaySetting");
            B.Label(main, "Top/Title/name");
            // The two tabs are one toggle group: the chosen one's Sprite shows (the web tab first).
            foreach (string tab in new[] { "web_btn", "my_btn" })
            {
                B.Label(main, "Top/Title/switchBtn/" + tab + "/Label");
                UISprite sprite = B.Sprite(main, "Top/Title/switchBtn/" + tab + "/Sprite", "tab");
                // Btn returns the button's object, so the UIToggle sits beside its
                // UIButtonMessage; web_btn sends ClickWebModel and my_btn ClickModelView.
                UIToggle toggle = B.Btn(main, "Top/Title/switchBtn/" + tab, main, tab == "web_btn" ? "ClickWebModel" : "ClickModelView").AddComponent<UIToggle>();
                // Sharing group 1 makes the two toggles exclusive in NGUI: turning one on turns
                // the other off.
                toggle.group = 1;
                toggle.activeSprite = sprite;
                toggle.startsActive = tab == "web_btn";
            }
            // UI_Main is given the root ui, not its own parent main, as the view it keeps.
            um.m_ui_MainView = ui;
            um.ar_btn_object = vr;
            um.m_backWaitObj = webWait;

            // The catalogue: the member's models (Model) and the public web page (PublicModel).
            GameObject page = B.Go(main, "Top/scrollView/page");
            GameObject model = B.Go(page, "Model");
            B.Scroll(model, "ModelList", "ModelScollBar");
            // The row template carries a UIButtonMessage sending ClickDisplay to the model object
            // (UI_ModelListView) and is switched off.
            GameObject row = B.Btn(model, "ModelList/Template", model, "ClickDisplay");
            B.Add<UITexture>(row, "icon");
            B.Off(row);
            // Rows (120 high) start at the top of the list's view (the panel's 400 less its soft edge).
            B.Add<UIGrid>(model, "ModelList/UIGride").transform.localPosition = new Vector3(0f, 136f, 0f);
            UI_ModelListView mlv = model.AddComponent<UI_ModelListView>();
            mlv.m_waitingObj = wait;
            mlv.m_MainView = main;
            mlv.m_wait_pos = B.Go(model, "wait_pos");
            mlv.m_webQhWin = webQhWin;
            B.Off(model);
            // Unity woke the page before UI_Main (whose Awake shows it), so it is woken here first,
            // under another name, as a root of its own (its OnEnable opens the page by that name).
            GameObject pub = new GameObject("PublicModel_");
            // The object is an active root when the script is added, so its Awake and OnEnable run
            // at once, under the name PublicModel_ and before m_waitingObj is set.
            UI_WebPublicModel web = pub.AddComponent<UI_WebPublicModel>();
            web.m_waitingObj = webWait;
            pub.name = "PublicModel";
            // Only after renaming is it moved under page; false keeps its local position at page's
            // origin.
            pub.transform.SetParent(page.transform, false);

            // Holograms: the member's list (person) and the public one.
            GameObject qh = B.Go(main, "Top/scrollView/QH");
            B.Label(qh, "switchBtn/public_btn/Label");
            B.Btn(qh, "switchBtn/public_btn", qh, "clickPublic");
            B.Label(qh, "switchBtn/my_btn/Label");
            B.Btn(qh, "switchBtn/my_btn", qh, "clickPerson");
            GameObject person = B.Go(qh, "person");
            GameObject pubList = B.Go(qh, "public");
            UI_QHMain qm = qh.AddComponent<UI_QHMain>();
            qm.m_qhPerson = person;
            qm.m_qhPublic = pubList;
            // With own true each row gets an editor_btn sending ClickEditorSelf to person.
            QHList(person, true);
            B.Btn(person, "editor_btn", person, "ClickEditor");
            B.Btn(person, "remote_btn", person, "clickRemote");
            UI_QHListView ql = person.AddComponent<UI_QHListView>();
            ql.m_waitObj = B.Go(person, "wait_pos");
            ql.m_editorView = ed;
            ql.UI_RemoteObj = remote;
            ql.m_MainView = um;
            ql.m_waitingObj = wait;
            ql.m_webQhWin = webQhWin;
            // The public list is built the same way without the editor button and starts off, so
            // person is the list left showing.
            QHList(pubList, false);
            UI_QHPublic qp = pubList.AddComponent<UI_QHPublic>();
            qp.m_waitObj = B.Go(pubList, "wait_pos");
            qp.m_MainView = um;
            qp.m_waitingObj = wait;
            qp.m_webQhWin = webQhWin;
            B.Off(pubList);
            // The whole hologram section starts inactive.
            B.Off(qh);

            // Settings (inside Main) and the views it opens.
            GameObject set = B.Go(main, "setting");
            B.Add<UIGrid>(set, "btn_list/offset");
            B.Sprite(set, "btn_list/back", "back");
            // items holds pairs, a button name then the function sent to set, so i steps by 2; for
            // example i = 4 makes exhib_btn send ClickExhib. The array has 14 entries, so i + 1
            // stays in range.
            string[] items = { "user_btn", "ClickUser", "qhset_btn", "ClickQHView", "exhib_btn", "ClickExhib", "remote_btn", "MyRemote",
                "feedback_btn", "ClickFankui", "about_btn", "ClickAbout", "update_btn", "ClickCheckUpdate" };
            for (int i = 0; i < items.Length; i += 2)
            {
                B.Btn(set, "btn_list/offset/" + items[i], set, items[i + 1]);
            }
            // The head texture is made under the settings view but handed to the user view script
            // as m_userHead.
            UITexture head = B.Add<UITexture>(set, "userDeatil/offset/head");
            UI_MainSetting ms = set.AddComponent<UI_MainSetting>();
            ms.m_nickName = B.Label(set, "userDeatil/offset/Label");
            // The popup's items are added in this order: 360, 270, 180.
            ms.m_popupList = B.Popup(set, "btn_list/offset/angle", "360", "270", "180");
            ms.m_mainView = main;
            ms.m_aboutView = about;
            ms.m_fankuiView = feedback;
            ms.m_userView = user;
            ms.m_QHView = viewSet;
            ms.m_webexhibObj = exhib;
            ms.m_userViewWins = uv;
            ms.m_remoteObj = remote;
            // Exhibition already got its UI_WebPublicModel from Web, so GetComponent finds it;
            // this depends on Web running first.
            ms.m_webview = exhib.GetComponent<UI_WebPublicModel>();
            B.Off(set);

            B.Label(user, "button_list/offset/userName_btn/name");
            B.Input(user, "button_list/offset/nick_btn/input");
            B.Add<UITexture>(user, "button_list/offset/head_btn/icon");
            B.Btn(user, "button_list/offset/head_btn", user, "changeIcon");
            B.Btn(user, "button_list/offset/pass_btn", user, "ClickUpdatePass");
            B.Btn(user, "button_list/offset/exit_btn", user, "ClickExit");
            // The user view gets back_btn (ClickBack) and submit_btn sending submitNick.
            Back(user, "submit_btn", "submitNick");
            // uv was added earlier, so only its fields are set here.
            uv.m_waitObj = wait;
            uv.m_userHead = head.gameObject;
            uv.m_mainView = um;
            uv.m_updatePassViw = pass;

            // The change-password view reuses the FindPass form, so its paths are
            // UpdatePass/FindPass/Input/..., and submit sends ClickFindPass to the pass object.
            B.CodeForm(pass, "FindPass", "ClickFindPass");
            UI_UpdatePassWindows up = pass.AddComponent<UI_UpdatePassWindows>();
            up.m_Waitingobj = wait;
            up.m_userViewObj = user;

            Back(about);
            about.AddComponent<UI_MainAbout>().m_mainMainView = main;

            B.Input(feedback, "Top/content");
            Back(feedback, "Top/send_btn", "ClickSend");
            feedback.AddComponent<UI_Feedback>().m_mainMainView = main;

            // The two popups are not stored in any field here; only their paths under offset place
            // them.
            B.Popup(viewSet, "offset/QH_Angle", "360", "270", "180");
            B.Popup(viewSet, "offset/QH_Dir", "0", "1");
            Back(viewSet, "yes_btn", "ClickYes");
            UI_QHViewSet vs = viewSet.AddComponent<UI_QHViewSet>();
            vs.m_editorView = ed;
            vs.m_mainMainView = main;

            // The remote: device list (shezhi), buttons 0-7, search, joystick.
            B.Off(B.Label(remote, "hint/Label").gameObject);
            GameObject sz = B.Go(remote, "shezhi");
            B.Scroll(sz, "scroll", "scrollBar");
            GameObject dev = B.Go(sz, "scroll/template");
            B.Label(dev, "label");
            B.Sprite(dev, "state", "close2");
            // The device row's state sprite is also its button, sending ClickSwitch to remote
            // rather than to shezhi.
            B.Btn(dev, "state", remote, "ClickSwitch");
            B.Off(dev);
            B.Add<UIGrid>(sz, "scroll/Grid");
            B.Label(sz, "center/num");
            // The panel's own search (UI_Researching on its label center/search).
            UI_Researching rs = B.Label(sz, "center/search").gameObject.AddComponent<UI_Researching>();
            rs.m_circleTran = B.Off(B.Sprite(sz, "center/ring", "circle").gameObject).transform;
            // Search is sent to the label object carrying UI_Researching, not to the remote.
            rs.m_btntran = B.Btn(sz, "center/search_btn", rs.gameObject, "Search").transform;
            rs.m_searchHint = B.Label(sz, "center/hint");
            rs.m_percentLab = B.Label(sz, "center/percent");
            B.Btn(sz, "close_btn", remote, "CloseShezhi");
            B.Off(sz);
            B.Btn(remote, "shezhi_btn", remote, "ClickShezhi");
            B.Btn(remote, "back_btn", remote, "Back");
            B.Label(remote, "Title/name");
            B.Label(remote, "Title/desc");
            UISlider slider = B.Add<UISlider>(remote, "Title/slider");
            // The slider's onChange calls rm.OnSliderChange directly, which needs rm to exist
            // already.
            slider.onChange.Add(new EventDelegate(rm.OnSliderChange));
            rm.m_flag_sp = B.Sprite(remote, "Title/flag", "y_break");
            // Buttons 0 to 7 are named by their index and all send ClickButton to remote; button 5
            // alone starts inactive.
            for (int i = 0; i < 8; i++)
            {
                GameObject b = B.Btn(remote, "buttons/" + i, remote, "ClickButton");
                if (i == 5)
                {
                    B.Off(b);
                }
            }
            rm.m_mainView = main;
            // The ring template is not named "circle": UI_Remote names its running copies so.
            rm.m_circleTran = B.Off(B.Sprite(remote, "search/ring", "circle").gameObject).transform;
            rm.m_btntran = B.Btn(remote, "search/search_btn", remote, "Search").transform;
            rm.m_searchHint = B.Label(remote, "search/hint");
            rm.m_percentLab = B.Label(remote, "search/percent");
            UI_DragControl dc = B.Add<UI_DragControl>(remote, "joystick/thumb");
            dc.m_test = B.Go(remote, "joystick/test").transform;
            // The joystick's camera is found by the name Camera that B.UI gives the interface
            // camera under ui.
            dc.m_camera = ui.transform.Find("Camera").GetComponent<Camera>();

            // The hologram editor and its three choosers.
            string[] choose = { "choose_model_btn", "ClickChooseModel", "choose_effect_btn", "ClickChooseEffect", "choose_backmusic_btn", "ClickChooseMusic" };
            for (int i = 0; i < choose.Length; i += 2)
            {
                B.Label(editor, "editor_list/offset/offset/" + choose[i] + "/name", Localization.Get("plz_choose"));
                B.Btn(editor, "editor_list/offset/offset/" + choose[i], editor, choose[i + 1]);
            }
            B.Input(editor, "editor_list/offset/offset/choose_customcontent_btn/input_name", Localization.Get("plz_input_custom"));
            B.Input(editor, "editor_list/offset/customName/input_name", Localization.Get("plz_input_name"));
            B.Btn(editor, "delete_btn", editor, "ClickDelete");
            Back(editor, "finish_btn", "ClickFinish");
            ed.m_mainView = um;
            ed.m_qhListView = ql;
            ed.m_waitingObjs = wait;
            // Chooser returns the script it added, so its fields are filled here after the view is
            // already off; the model chooser passes none false and so has no -1 row.
            ed.m_chooseModelView = Chooser<UI_ChooseModel>(chooseModel, "Model/ModelList", false);
            ed.m_chooseModelView.m_editorView = ed;
            ed.m_chooseModelView.m_waitingObj = wait;
            ed.m_chooseMusic = Chooser<UI_ChooseMusic>(chooseMusic, "Music/musicList", true);
            ed.m_chooseMusic.m_editorView = ed;
            ed.m_chooseMusic.m_waitingObj = wait;
            ed.m_chooseEffectView = Chooser<UI_ChooseEffect>(chooseEffect, "Effect/EffectList", true);
            ed.m_chooseEffectView.m_editorView = ed;
            ed.m_chooseEffectView.m_waitingObj = wait;

            // These views are switched off only now, after all their scripts are wired; the
            // choosers were already switched off inside Chooser, and main stays active.
            foreach (GameObject v in new[] { user, pass, about, feedback, viewSet, exhib, webQh, remote, editor })
            {
                B.Off(v);
            }
        }

        static void Menu(GameObject main, string btn, string fn)
        {
            B.Label(main, "Top/Menu_down/btn_list/" + btn + "/Label");
            B.Btn(main, "Top/Menu_down/btn_list/" + btn, main, fn);
        }

        // The view's back_btn (ClickBack) and another button of it (fn on the view).
        static void Back(GameObject view, string btn = null, string fn = null)
        {
            // back_btn is always added; the second button only when btn is given.
            B.Btn(view, "back_btn", view, "ClickBack");
            if (btn != null)
            {
                B.Btn(view, btn, view, fn);
            }
        }

        // A page shown full screen (UI_WebPublicModel) with its back button (UI_ExbitionHall).
        static UI_ExbitionHall Web(GameObject go, GameObject main, GameObject wait, UI_WebPublicModel.WebType type)
        {
            UI_WebPublicModel w = go.AddComponent<UI_WebPublicModel>();
            w.m_webtype = type;
            w.m_waitingObj = wait;
            UI_ExbitionHall h = go.AddComponent<UI_ExbitionHall>();
            h.m_mainView = main;
            // UI_ExbitionHall's m_userViewWins is the page's own UI_WebPublicModel.
            h.m_userViewWins = w;
            B.Btn(go, "back_btn", go, "ClickBack");
            return h;
        }

        // QHList (scroll view) with its row Template (name, icon, back, drag hint) and UIGride.
        static void QHList(GameObject view, bool own)
        {
            // Scroll puts a soft-clipped UIPanel and a UIScrollView on QHList, with QHScrollBar
            // beside it under view.
            B.Scroll(view, "QHList", "QHScrollBar");
            GameObject row = B.Btn(view, "QHList/Template", view, "ClickDisplay");
            B.Label(row, "name");
            B.Add<UITexture>(row, "icon");
            B.Sprite(row, "back", "back");
            if (own)
            {
                B.Btn(row, "editor_btn", view, "ClickEditorSelf");
            }
            // Each row gets a UI_DragQH whose hint object and sent label both start inactive, with
            // the type QH360.
            UI_DragQH drag = row.AddComponent<UI_DragQH>();
            drag.hint_Obj = B.Off(B.Go(row, "hint"));
            drag.m_labelObj = B.Off(B.Label(row, "sent").gameObject).transform;
            drag.m_type = QHType.QH360;
            B.Off(row);
            // The grid gets the same 136 offset as the model list.
            B.Add<UIGrid>(view, "QHList/UIGride").transform.localPosition = new Vector3(0f, 136f, 0f);
        }

        // A chooser: <list> (scroll view in a UIWidget) with its row Template (title, text, gou),
        // UIGrid (with the fixed "none" row -1), currentUse/text, yes and back buttons.
        static T Chooser<T>(GameObject view, string list, bool none) where T : MonoBehaviour
        {
            // box is the part of list before its first '/': for Music/musicList it is Music, so
            // the widget is Music and the scroll bar Music/scrollBar. A list without '/' would
            // make IndexOf return -1 and Substring throw.
            string box = list.Substring(0, list.IndexOf('/'));
            B.Add<UIWidget>(view, box);
            B.Scroll(view, list, box + "/scrollBar");
            GameObject row = B.Btn(view, list + "/Template", view, "ClickChoose");
            B.Label(row, "title");
            B.Label(row, "text");
            B.Off(B.Sprite(row, "gou", "gou").gameObject);
            B.Off(row);
            B.Add<UIGrid>(view, list + "/UIGrid");
            if (none)
            {
                // The fixed none row is named -1 inside the grid, with its title showing the
                // not_have text; its gou mark is left active.
                B.Btn(view, list + "/UIGrid/-1", view, "ClickChoose");
                B.Label(view, list + "/UIGrid/-1/title", Localization.Get("not_have"));
                B.Sprite(view, list + "/UIGrid/-1/gou", "gou");
            }
            B.Label(view, "currentUse/text", Localization.Get("not_have"));
            Back(view, "yes_btn", "ClickYes");
            // The chooser's script is added last, after all its children exist, and the view is
            // then switched off.
            T t = view.AddComponent<T>();
            B.Off(view);
            return t;
        }
    }
}
