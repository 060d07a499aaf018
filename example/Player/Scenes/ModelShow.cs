// The host's part: the scene "ModelShow" (a model shown on its own, and the hologram pyramid view).
using UnityEngine;

namespace Player.Scenes
{
    public static class ModelShow
    {
        public static void Build()
        {
            B.AppMain();
            // UI_ModelShow's back destroys the object "ModelShow": the whole scene is under it.
            GameObject root = B.UI("ModelShow");
            GameObject view = B.Go(root, "View");
            GameObject hq = B.Go(root, "HQ");
            GameObject wait = B.Waiting(root);
            B.Prompts(root);
            GameObject cam = B.Go(root, "Model3D/ModelCamera");
            cam.AddComponent<Camera>();
            GameObject hqCam = B.Go(root, "HQCamera");

            B.Label(view, "btnList/name/value");
            B.Popup(view, "btnList/featrue_list", Localization.Get("hq_name"));
            B.Sprite(view, "btnList/featrue_list/icon", "arrow");
            B.Btn(view, "btnList/featrue_list", view, "ClickPuspList");
            B.Btn(view, "btnList/share_btn", view, "ClickShare");
            B.Btn(view, "back_btn", view, "ClickBack");
            B.Off(B.Go(view, "effect"));
            UI_ModelShow ms = view.AddComponent<UI_ModelShow>();
            ms.m_Camera = cam;
            ms.m_waitingObj = wait;

            // The pyramid: four textures (left, right, up, down with their Label) and a camera
            // parent for each side.
            UI_HQWindows w = hq.AddComponent<UI_HQWindows>();
            UITexture[] tex = new UITexture[4];
            string[] sides = { "left", "right", "up", "down" };
            for (int i = 0; i < 4; i++)
            {
                tex[i] = B.Add<UITexture>(hq, "Textures/" + sides[i]);
                B.Off(B.Label(tex[i].gameObject, "Label").gameObject);
                w.m_parentlist[i] = B.Off(B.Go(hqCam, "p" + i));
            }
            w.m_Texture_left = tex[0];
            w.m_Texture_right = tex[1];
            w.m_Texture_up = tex[2];
            w.m_Texture_down = tex[3];
            w.m_cameraParent = B.Off(hqCam);
            w.m_back_btn = B.Off(B.Btn(hq, "back_btn", hq, "ClickBack"));
            w.m_screen_btn = B.Btn(hq, "screen_btn", hq, "ClickScreen");
            w.m_waitingObj = wait;
            w.logolist.Add(B.Sprite(hq, "logo", "logo").transform);
            B.Off(B.Go(hq, "effect"));
            ms.m_HQShowView = w;
            B.Off(hq);
        }
    }
}
