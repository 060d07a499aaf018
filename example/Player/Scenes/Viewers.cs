// The host's part: the scenes "VR" (the model turning), "LocalAR" (the model with screenshot and
// share), "QHVideo" (the hologram video) and "AR" (the image-recognition view and its web page).
using UnityEngine;

namespace Player.Scenes
{
    public static class Viewers
    {
        public static void VR()
        {
            B.AppMain();
            GameObject root = B.UI("VR");
            GameObject view = B.Go(root, "View");
            B.Waiting(root);
            B.Prompts(root);
            B.Go(view, "Cube");
            B.Off(B.Go(view, "effect"));
            B.Btn(view, "back_btn", view, "ClickBack");
            view.AddComponent<UI_VRWindows>();
        }

        public static void LocalAR()
        {
            B.AppMain();
            GameObject root = B.UI("LocalAR");
            GameObject view = B.Go(root, "ARModel");
            B.Waiting(root);
            B.Prompts(root);
            GameObject cam = B.Go(root, "ARCamera");
            cam.AddComponent<Camera>();

            // The screenshot preview: its tap (enabled once shown) closes it; share sends it.
            GameObject pict = B.Go(view, "pict");
            B.Add<UITexture>(pict, "Texture");
            B.Off(B.Btn(pict, "share", view, "ClickShare"));
            B.Btn(view, "pict", view, "ClosePict").GetComponent<UIButtonMessage>().enabled = false;
            B.Off(pict);
            B.Btn(view, "Sprite", view, "ClickBack");
            B.Btn(view, "TakePhone", view, "TakePhoto");
            B.Off(B.Go(view, "effect"));
            view.AddComponent<UI_ARModelWindows>().m_cameraParent = cam;
        }

        // The hologram video view, whose back destroys the object "QHVideo": four faces, the media
        // player and the effect's parent (no view of this version opens it).
        public static void QHVideo()
        {
            B.AppMain();
            GameObject root = B.UI("QHVideo");
            GameObject view = B.Go(root, "View");
            UI_HQVideos v = view.AddComponent<UI_HQVideos>();
            v.m_Obj_left = B.Add<UITexture>(view, "left");
            v.m_Obj_right = B.Add<UITexture>(view, "right");
            v.m_Obj_up = B.Add<UITexture>(view, "up");
            v.m_Obj_down = B.Add<UITexture>(view, "down");
            v.m_MediaPlayer = B.Add<RenderHeads.Media.AVProVideo.MediaPlayer>(root, "Video");
            v.m_EffectPar = B.Go(root, "Effect").transform;
        }

        public static void AR()
        {
            B.AppMain();
            // UI_HiArWindows' back destroys the objects "EasyAR_Startup" and "UI Root".
            GameObject easy = B.Root("EasyAR_Startup");
            B.Go(easy, "Camera").AddComponent<Camera>();
            B.Go(easy, "ShadowController/shadow");
            GameObject root = B.UI("UI Root");
            GameObject view = B.Go(root, "AR");
            B.Waiting(root, "WebWaiting", true);
            B.Prompts(root);

            // The scan line.
            GameObject line = B.Go(view, "line");
            line.AddComponent<UISprite>().spriteName = "line";
            line.AddComponent<TweenPosition>().style = UITweener.Style.Loop;
            line.AddComponent<UI_ResizeLine>();

            // The web page shown over the camera (hides it while shown).
            GameObject web = B.Go(view, "webview");
            UI_WebPublicModel w = web.AddComponent<UI_WebPublicModel>();
            w.m_waitingObj = root.transform.Find("WebWaiting").gameObject;
            UI_ARShowView show = web.AddComponent<UI_ARShowView>();
            show.m_arObj = easy;
            show.m_webMode = w;
            B.Off(web);
            B.Btn(view, "back_btn", view, "ClickBack");
            view.AddComponent<UI_HiArWindows>();
        }
    }
}
